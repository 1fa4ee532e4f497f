/*
 * Fires the Start trigger on five serialized animators for the battle-start sequence, and exposes
 * a flag that stays false until EnsyutuEnd is called, which callers can poll.
 */
using UnityEngine;

public class BattleStartEnsyutuController : MonoBehaviour
{
    [SerializeField] Animator BGFadeAnimator;
    [SerializeField] Animator UIAnimator;
    [SerializeField] Animator KenkaJoutouAnimator;
    [SerializeField] Animator PlayerAnimator;
    [SerializeField] Animator EnemyAnimator;

    public bool isEnsyutuEnd { get; private set; }

    void Start()
    {
        this.isEnsyutuEnd = false;
    }

    void Update()
    {
    }

    public void EnsyutuStart()
    {
        BGFadeAnimator.SetTrigger("Start");
        UIAnimator.SetTrigger("Start");
        KenkaJoutouAnimator.SetTrigger("Start");
        PlayerAnimator.SetTrigger("Start");
        EnemyAnimator.SetTrigger("Start");
    }

    public void EnsyutuEnd()
    {
        // Only Start clears this flag, so once set it stays true for the rest of this component's
        // life.
        this.isEnsyutuEnd = true;
    }
}
