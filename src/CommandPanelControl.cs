/*
 * Shows one command on the command area: icons, title, one arrow per input direction, a recast
 * countdown and a grey overlay when inactive. Init runs once after the panel is created.
 * CommandAreaController then calls SetArrowHit, SetRecastTimer and SetActiveView by panel index.
 */
using UnityEngine;
using TMPro;
public class CommandPanelControl : MonoBehaviour
{
    //=========================================================
    // Inspector設定用変数 (Header属性でグループ化)
    //=========================================================

    [Header("アイコン表示用コントロール")]
    [SerializeField]
    private CommandIconControl commandIconControl;

    [Header("テキスト表示")]
    [SerializeField]
    private TextMeshProUGUI skillName;
    [SerializeField]
    private TextMeshProUGUI recastTime;

    [Header("UI要素")]
    [SerializeField]
    private CommandPanelArrowControll allowPanel;
    [SerializeField]
    private GameObject syousaiLabel;
    [SerializeField]
    private UnityEngine.UI.Image notActive;

    //=========================================================
    // 内部状態変数
    //=========================================================

    [Header("内部状態")]
    private float recastTimer;

    //=========================================================
    // Unityライフサイクルメソッド
    //=========================================================

    // 初期化 (未実装)
    void Start()
    {
    }

    // フレーム更新 (未実装)
    void Update()
    {
    }

    //=========================================================
    // メイン機能
    //=========================================================

    // パネル初期化 (コマンドデータに基づく)
    public void Init(PlayerCommand command)
    {
        // The input sequence must have at least one element, because its first entry decides the
        // layout below.
        commandIconControl.Init(command);
        skillName.text = command.title;

        // 防御コマンドは矢印を出さず詳細ラベルを表示
        if (command.inputSequence[0] == Direction.Defence)
        {
            // A sequence whose first entry is Defence shows the detail label instead of arrows.
            syousaiLabel.SetActive(true);
            allowPanel.gameObject.SetActive(false);
            // A timer of 0 hides the recast text.
            SetRecastTimer(0);
            return;
        }

        // 入力シーケンス分の矢印を生成
        foreach (Direction item in command.inputSequence)
        {
            // Each call appends arrows, so Init should run only once per panel.
            allowPanel.AddArrow((int)item);
        }
    }

    // クールダウンタイマー更新
    public void SetRecastTimer(float timer)
    {
        recastTimer = timer;
        // The recast text is visible only while time remains.
        recastTime.gameObject.SetActive(recastTimer > 0);

        // 秒:1/100秒形式でフォーマット
        int seconds = (int)recastTimer;
        // Example: 3.5 seconds gives 3 and 50, shown as 03:50. PadLeft never truncates, so 100
        // seconds or more shows three digits.
        int hundredths = (int)((recastTimer - seconds) * 100);
        recastTime.text = seconds.ToString().PadLeft(2, '0') + ":" + hundredths.ToString().PadLeft(2, '0');
    }

    // 矢印ヒット状態設定
    public void SetArrowHit(int index)
    {
        allowPanel.SetHit(index);
    }

    // 矢印状態リセット
    public void ResetAllArrow()
    {
        allowPanel.ResetAllAllow();
    }

    // アクティブ状態設定 (非アクティブ時はグレーアウト)
    public void SetActiveView(bool flag)
    {
        if (flag)
        {
            // Activating clears the hit colours from the previous attempt; deactivating leaves
            // them as they are.
            ResetAllArrow();
        }
        // The overlay is shown exactly while the panel is inactive.
        notActive.gameObject.SetActive(!flag);
    }
}
