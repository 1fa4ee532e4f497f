using UnityEngine;
using UnityEngine.UI;

public class HitEffectController : MonoBehaviour
{
    [Header("エフェクト設定")]
    [SerializeField] private GameObject effectObject;  // エフェクトのオブジェクト
    [SerializeField] private Animator animator;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Play()
    {
        // Restarts the "HitEffect" state by name; the Animator must contain a state with exactly
        // that name.
        animator.Play("HitEffect");
    }
}
