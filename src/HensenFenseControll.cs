using System;
using UnityEngine;

/// <summary>
/// 変身（ヘンシン）フェンスコントローラー
/// 戦闘開始時にフェンスを閉じ、演出後に開く
/// ダメージシグナルでも閉じ → ダメージ数取得 → 開く
/// </summary>
public class HensenFenseControll : MonoBehaviour
{
    /// <summary>
    /// Only the first instance to wake keeps this slot; later copies destroy themselves in Awake.
    /// </summary>
    public static HensenFenseControll Instance { get; private set; }

    [SerializeField] private Animator animator;

    /// <summary>閉じるアニメ完了コールバック（一時的）</summary>
    private Action onCloseComplete = null;

    /// <summary>
    /// 閉じるアニメが完了すると true になる
    /// </summary>
    public bool IsClosed { get; private set; } = false;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Kept across scene loads, so one fence serves every battle scene.
            DontDestroyOnLoad(gameObject);
            IsClosed = false;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 戦闘開始時用：フェンスを閉じる
    /// </summary>
    public void Close()
    {
        // Cleared before the close trigger so IsClosed reads true only once this close has
        // finished in CloseEnd.
        IsClosed = false; // 戦闘開始時はロック解除
        onCloseComplete = null;
        animator.SetTrigger("close");
    }

    /// <summary>
    /// ダメージシグナル用：フェンスを閉じ、閉じ終わったらコールバック実行
    /// </summary>
    public void Close(Action onComplete)
    {
        IsClosed = false; // ダメージ演出前に一時的にロックを外す
        // Replaces any callback still pending from an earlier close; only the latest caller is
        // notified.
        onCloseComplete = onComplete;
        animator.SetTrigger("close");
    }

    /// <summary>
    /// フェンスを開く
    /// </summary>
    public void Open()
    {
        animator.SetTrigger("open");
    }

    private Action onOpenCheck = null;

    /// <summary>
    /// ダメージ表示後のチェック付きオープン
    /// 開き終わった時点（OpenCheck）でコールバック発火
    /// </summary>
    public void Open(Action onCheck)
    {
        onOpenCheck = onCheck;
        animator.SetTrigger("open");
    }

    /// <summary>
    /// Animation Event から呼ぶ：閉じ終わったら呼ばれる
    /// </summary>
    public void CloseEnd()
    {
        IsClosed = true; // 閉じた時点で閉状態にする
        // IsClosed is set before the callback runs, so the callback already sees the fence as
        // closed.
        onCloseComplete?.Invoke();
        onCloseComplete = null;
    }

    /// <summary>
    /// Animation Event から呼ぶ：開き終わったら戦闘終了判定（ダメージ表示後に呼ぶ）
    /// </summary>
    public void OpenCheck()
    {
        // Cleared after invoking, so a repeated animation event does not fire the check twice.
        onOpenCheck?.Invoke();
        onOpenCheck = null;
    }
}
