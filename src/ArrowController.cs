/*
 * Switches an Image between white, used as the hit color, and the color it had in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArrowController : MonoBehaviour
{
    [Header("色制御")]
    Image image;
    Color orgColor;

    void Awake()
    {
        this.image = GetComponent<Image>();
        // Captured before any change so SetOrgColor can restore it.
        this.orgColor = image.color;
    }

    void Start()
    {
        
    }

    void Update()
    {

    }

    public void SetHitColor()
    {
        //白に設定
        this.image.color = new Color(1f, 1f, 1f);
    }

    public void SetOrgColor()
    {
        //初期値に戻す
        this.image.color = orgColor;
    }
}
