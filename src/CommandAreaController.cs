/*
 * Drives the command area UI: it fires intro, end and shake animations and owns the command panels
 * created from a prefab. Panels are appended in the order AddPanel is called and addressed by that
 * list index afterwards, so the caller must keep its own list aligned with this one. RemovePanel
 * shifts every later index down by one. PlayToujou stores a callback that the animation event
 * OnToujouAnimationEnd invokes once.
 */
using UnityEngine;
using System.Collections.Generic;

public class CommandAreaController : MonoBehaviour
{
    //=========================================================
    // Inspector設定用変数 (Header属性でグループ化)
    //=========================================================

    [Header("パネル設定")]
    [SerializeField]
    private GameObject commandPanel;      // 個別コマンドパネルのプレハブ
    [SerializeField]
    private Transform normalSkillParent;  // 通常スキルパネルの親（生成先）
    [SerializeField]
    private Transform specialSkillParent; // 必殺スキルパネルの親（生成先）

    [Header("アニメーション")]
    [SerializeField]
    private Animator animator;            // アニメーター参照
    [SerializeField]
    private Animator specialFlashAnimetor;
    //=========================================================
    // 内部状態変数
    //=========================================================

    [Header("管理リスト")]
    private List<CommandPanelControl> commandPanelList = new List<CommandPanelControl>();
    
    // 登場アニメーション完了時のコールバック
    private System.Action onToujouEndCallback;

    //=========================================================
    // Unityライフサイクルメソッド
    //=========================================================

    // 初期化
    private void Start()
    {
        // Animator未設定なら自分自身から取得
        if (animator == null)
        {
            // Falls back to an Animator on this object. Every animation method checks for null, so
            // with no Animator they do nothing.
            animator = GetComponent<Animator>();
        }
    }

    // 毎フレーム更新
    private void Update()
    {
    }

    //=========================================================
    // メイン機能 (アニメーション制御)
    //=========================================================

    // 「闘譜」登場演出
    public void PlayToujou(System.Action onComplete)
    {
        // Only one callback can wait at a time; a second PlayToujou before the event replaces the
        // first.
        onToujouEndCallback = onComplete;
        if (animator != null)
        {
            // The trigger name must match a parameter in the Animator controller.
            animator.SetTrigger("toujou");
        }
    }

    // 「終了」演出
    public void PlayEnd()
    {
        if (animator != null)
        {
            animator.SetTrigger("end");
        }
    }

    // 開始動作完了イベント (アニメーションから呼ばれる)
    public void OnToujouAnimationEnd()
    {
        // Called by an animation event. The callback is cleared after it runs, so a repeated event
        // does not run it twice.
        onToujouEndCallback?.Invoke();
        onToujouEndCallback = null;
    }

    //=========================================================
    // メイン機能 (パネル操作)
    //=========================================================

    // パネルの追加 (コマンドデータに基づく)
    public void AddPanel(PlayerCommand command)
    {
        // Special moves and normal skills go into separate containers, but they share one index
        // sequence in commandPanelList.
        Transform parent = command.isSpecialMove ? specialSkillParent : normalSkillParent;
        GameObject newPanel = Instantiate(commandPanel, parent);
        // The prefab root must carry CommandPanelControl; otherwise GetComponent returns null and
        // Init throws.
        CommandPanelControl panelControl = newPanel.GetComponent<CommandPanelControl>();
        
        panelControl.Init(command);
        commandPanelList.Add(panelControl);
    }

    // パネルの削除
    public void RemovePanel(int index)
    {
        CommandPanelControl panel = commandPanelList[index];
        // Later panels move down one index; removing from the end, as
        // CommandManager.InitializeCommands does, avoids disturbing indices still to be removed.
        commandPanelList.RemoveAt(index);
        Destroy(panel.gameObject);
    }

    // パネルの再アクティブ化 (クールダウン終了時)
    public void ReactivatePanel(int index)
    {
        // The index must be in range, or the list indexer throws ArgumentOutOfRangeException.
        commandPanelList[index].SetActiveView(true);
    }

    // パネルの非アクティブ化
    public void DeactivePanel(int index)
    {
        commandPanelList[index].SetActiveView(false);
    }

    //=========================================================
    // UI/エフェクト演出
    //=========================================================

    // 個別パネル：矢印ヒット演出
    public void SetAllowHit(int panelIndex, int allowIndex)
    {
        // allowIndex is the arrow's position in that panel's input sequence.
        commandPanelList[panelIndex].SetArrowHit(allowIndex);
    }

    // 個別パネル：リキャストタイマー更新
    public void SetRecastTimer(int panelIndex, float timer)
    {
        commandPanelList[panelIndex].SetRecastTimer(timer);
    }

    // 必殺技演出：画面フラッシュ
    public void PlaySpecialFlash()
    {
        if (specialFlashAnimetor != null)
        {
            // The state name must exist in that Animator's controller.
            specialFlashAnimetor.Play("SpecialFlash");
        }
    }

    // UI揺れ演出
    public void PlayVibe()
    {
        if (animator != null)
        {
            // The shake runs on the main animator, not on the flash animator.
            animator.Play("CommandAreaVibe");
        }
    }
}
