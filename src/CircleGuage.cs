/*
 * Drives a filled UI image from a 0 to 1 parameter that only SetParam changes, keeping at least a
 * quarter of the image filled.
 */
using UnityEngine;

public class CircleGuage : MonoBehaviour
{
    [Header("UI要素")]
    [SerializeField] private UnityEngine.UI.Image guage;
    [Header("状態")]
    private float nowParam;

    private void Start()
    {
        nowParam = 0f;
    }
    void Update()
    {

    }
    public void SetParam(float param)
    {
        nowParam = param;
        // Maps the parameter into the top three quarters of the fill: 0 gives 0.25, 0.5 gives
        // 0.625 and 1 gives 1.0.
        SetFill(0.25f + 0.75f * param);
    }
    private void SetFill(float fillNum)
    {
        guage.fillAmount = fillNum;
    }

}
