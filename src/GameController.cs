/*
 * Runs one battle scene from start to finish. It reads the chosen fighters and background from
 * Naninovel variables and wires the player command system and the enemy cycle to shared
 * statistics, combo and title trackers. It then waits for the opening performance before the first
 * round starts. Each round runs a timer in Update; when the timer reaches battleDuration, input is
 * locked and a chain of coroutines plays TIMEUP, breaks up the command area, lets the punch marks
 * cancel each other and applies the remaining damage hit by hit. If both sides survive,
 * accumulated values are cleared and StartRound begins the next round, which goes live only once
 * the command area has finished appearing. A death reaches Win or Lose through the callbacks given
 * in LoadAndApplyCharacterData; the shared gameOver flag lets only the first of them count.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Naninovel;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ゲームシステム全体を制御するコンポーネント
/// </summary>
public class GameController : MonoBehaviour
{
    // バトル制御コンポーネント
    [Header("バトル制御コンポーネント")]
    [SerializeField] private PlayerAttackControll playerCommandControll;
    /// <summary>
    /// The enemy counterpart of playerCommandControll: the enemy's accumulated attack and defence,
    /// special gauge, damage and death callback all come from this cycle.
    /// </summary>
    [SerializeField] private YankeeAttackCycle yankeeAttackCycle;
    [SerializeField] private CommandManager commandManager;
    /// <summary>
    /// Attack/defence number displays for each side; the result sequence hides them, and StartRound
    /// shows them again with a SlideIn animation.
    /// </summary>
    [SerializeField] private KougekiChiController PlayerKougekichi;
    [SerializeField] private KougekiChiController EnemyKougekichi;
    // UI表示オブジェクト
    [Header("UI表示オブジェクト")]
    [SerializeField] private GameObject WinView;
    /// <summary>
    /// WinView and LoseView are switched on at the end of Win and Lose; WinEnd and LoseEnd then
    /// open ResultView or LoseSelectView.
    /// </summary>
    [SerializeField] private GameObject LoseView;
    /// <summary>
    /// Serihu is hidden by GameOver.
    /// </summary>
    [SerializeField] private GameObject Serihu;
    [SerializeField] private GameObject ResultView;

    // 敗北時カスタム選択肢UI
    [Header("敗北時選択肢UI")]
    [SerializeField] private GameObject LoseSelectView;
    /// <summary>
    /// Start adds a listener to each of these buttons only when the button is assigned. Retry
    /// reloads the battle scene, title resets Naninovel and returns to the title, and adv goes back
    /// to the conversation scene.
    /// </summary>
    [SerializeField] private Button retryButton;
    [SerializeField] private Button titleButton;
    [SerializeField] private Button advButton;
    /// <summary>
    /// Number of consecutive losses at which Lose switches on advButton; with 3, the third loss in
    /// a row is the first one that shows it.
    /// </summary>
    private const int ADV_BUTTON_LOSE_STREAK = 3;
    /// <summary>
    /// Naninovel integer variable holding the losing streak; Lose increments it, and both Win and
    /// OnAdvButtonClicked set it back to 0.
    /// </summary>
    private const string LOSE_STREAK_VAR_NAME = "battleLoseStreak";

    // バトルタイマー設定
    [Header("バトルタイマー設定")]
    [SerializeField] private float battleDuration = 60.0f;

    // UI演出制御コンポーネント
    [SerializeField] private TimeGuageController timeGuageController;
    /// <summary>
    /// Special gauges that UpdateBattleGauges refreshes every active frame from each side's gauge
    /// value and stock count.
    /// </summary>
    [SerializeField] private HissatuGuage playerHissatuGuage;
    [SerializeField] private HissatuGuage enemyHissatuGuage;

    // 音響制御
    [Header("音響制御")]
    [SerializeField] private SfxPlayControll sfxPlay;

    // 敵の攻撃SE候補（ランダム選択対象）
    private static readonly string[] PunchSECandidates = new string[]
    {
        "Punch", "Punch2", "Punch3", "Punch4", "Punch5"
    };
    /// <summary>
    /// currentEnemyBgmName is the track GameOver stops. pendingBgmName holds the enemy's track from
    /// character loading until Update can play it, which happens only once Naninovel is initialized
    /// and BgmPlayControll exists.
    /// </summary>
    private string currentEnemyBgmName;
    private string pendingBgmName;

    // 演出制御
    [Header("演出制御")]
    [SerializeField] private PunchMarkController punchMarkController;
    /// <summary>
    /// Fires the per-cell hit effects at round end; without it, punch-mark damage is applied in one
    /// step by ApplyDamage.
    /// </summary>
    [SerializeField] private AttackEffectController attackEffectController;
    [SerializeField] private GameObject commandAreaPlayer;
    [SerializeField] private CommandAreaController commandAreaController;  // コマンドエリア演出制御
    [SerializeField] private UIShatterEffect commandAreaShatterEffect;      // コマンドエリア粉砕演出
    /// <summary>
    /// commandInputObject and commandAreaEnemy are shown in StartRound and hidden again in
    /// ExecuteBattleResult.
    /// </summary>
    [SerializeField] private GameObject commandInputObject;
    [SerializeField] private GameObject commandAreaEnemy;

    // ゲームオーバー制御
    private bool gameWin = true;

    // バトルタイマー
    private float battleTimer = 0f;

    // バトル状態管理
    private float totalBattleTime = 0f;
    /// <summary>
    /// currentRound goes up only when a round ends with both sides alive. battleActive gates the
    /// timer and becomes true only in OnCommandAreaReady, so the clock does not run while the
    /// command area is still appearing.
    /// </summary>
    private int currentRound = 1;
    private bool battleActive = false;  // 戦闘中かどうか（UI表示との前後判定）

    // ゲーム状態管理
    [Header("ゲーム状態管理")]
    private bool gameOver = false;
    /// <summary>
    /// While waitingForResultClick is set, Update does nothing but check for a click or Enter,
    /// which loads AdvScene. While waitingForEnsyutuEnd is set, Update holds back everything until
    /// the opening performance reports that it has ended.
    /// </summary>
    private bool waitingForResultClick = false;
    private bool waitingForEnsyutuEnd = false;

    // キャラクターデータ管理
    [Header("キャラクターデータ管理")]
    [SerializeField] private BattleCharacterDataList characterDataList;

    // キャラクター名前表示
    [Header("キャラクター名前表示")]
    [SerializeField] private Image playerNameImage;
    [SerializeField] private Image enemyNameImage;

    // キャラクター顔アイコン表示
    [Header("キャラクター顔アイコン表示")]
    [SerializeField] private Image playerFaceIcon;
    [SerializeField] private Image enemyFaceIcon;

    // デバッグ用デフォルト設定
    [Header("デバッグ用デフォルト設定")]
    [Tooltip("Naninovel変数未定義時に使用するプレイヤーキャラクターID")]
    [SerializeField] private int defaultPlayerCharacterId;

    /// <summary>
    /// Either default is used on its own when that side's Naninovel variable can't be read; both
    /// are used when the variable manager is missing.
    /// </summary>
    [Tooltip("Naninovel変数未定義時に使用する敵キャラクターID")]
    [SerializeField] private int defaultEnemyCharacterId;

    // 戦闘開始演出
    [Header("戦闘開始演出")]
    [SerializeField] private BattleStartEnsyutuController battleStartEnsyutuController;

    // コンボシステム
    private ComboTracker comboTracker = new ComboTracker();
    /// <summary>
    /// comboTracker follows the player's skill successes and failures. Its progress is cleared
    /// between rounds, and ComboResultDisplay shows it after a win.
    /// </summary>
    [Header("コンボシステム")]
    [SerializeField] private ComboResultDisplay comboResultDisplay;

    // 称号システム
    [Header("称号システム")]
    [SerializeField] private TitleDataList titleDataList;
    /// <summary>
    /// titleTracker receives every skill success and failure plus each completed combo, and is
    /// handed to ComboResultDisplay together with the combo data.
    /// </summary>
    private TitleTracker titleTracker = new TitleTracker();

    // 背景・群衆
    [Header("背景・群衆")]
    [SerializeField] private BattleBGSet battleBGSet;

    // 統計データ
    [Header("統計データ")]
    private BattleStatistics battleStats = new BattleStatistics();

    // 直前に鳴った攻撃SEを記録（連続同一防止用）
    private string lastPunchSEName;
    // 攻撃アニメーター参照
    private Animator playerKougekichiAnimator;
    /// <summary>
    /// Animators looked up from the Kougekichi objects in Start; they are used only to play
    /// "SlideIn" when a round starts.
    /// </summary>
    private Animator enemyKougekichiAnimator;
    /// <summary>
    /// ゲーム開始時の初期化処理
    /// </summary>
    void Start()
    {
        // バトルシーン開始時にスキップモードを解除（NaninovelのCtrlスキップ等を防止）
        if (Engine.Initialized)
        {
            // Skip mode is turned off and Naninovel input processing is stopped for the whole
            // battle; OnDestroy turns input processing back on.
            var scriptPlayer = Engine.GetService<IScriptPlayer>();
            if (scriptPlayer != null)
                scriptPlayer.SetSkipEnabled(false);

            // InputManagerのProcessInputも無効化（Naninovelのキー入力でバトル中に会話が始まるのを防ぐ）
            var inputManager = Engine.GetService<IInputManager>();
            if (inputManager != null)
                inputManager.ProcessInput = false;
        }

        // 遷移幕を開けて戦闘開始演出を開始
        if (HensenFenseControll.Instance != null)
        {
            // When the transition curtain exists, the opening performance starts only after the
            // curtain has opened. The check at the end of Start covers the case with no curtain,
            // so exactly one of the two paths calls EnsyutuStart.
            HensenFenseControll.Instance.Open(() => battleStartEnsyutuController.EnsyutuStart());
        }

        // キャラクターデータ読み込みと適用
        LoadAndApplyCharacterData();

        // 敵のスキル成功イベントを購読（ゲージ制ラウンド終了判定より前に演出を出す）
        if (yankeeAttackCycle != null)
        {
            // Enemy hits are animated at the moment they succeed rather than at round end;
            // OnDestroy removes this handler.
            yankeeAttackCycle.SkillSucceeded += OnEnemySkillSucceeded;
        }

        // 背景読み込みと適用
        LoadAndApplyBattleBG();

        // 称号データ初期化
        titleTracker.Initialize(titleDataList);

        // コンボ完了時に称号チェック
        comboTracker.SetOnComboCompletedCallback(() => titleTracker.OnComboCompleted());

        // プレイヤーコマンドシステムの初期化
        commandManager.Init(
            command => {
                // Callback run for each completed player command. UseCommand decides success; on
                // success both trackers are told, and the number displays animate only the stats
                // that are nonzero. For example, attack 3 and defence 0 plays only the attack
                // animation. The success flag is returned to commandManager.
                BattleDebugLogController.LogValueFlow($"GameController.CommandCallback IN commandId={command.Id}, title={command.title}, attack={command.attack}, defence={command.defence}, accumulatedBefore={playerCommandControll.GetAccumulatedAttack()}/{playerCommandControll.GetAccumulatedDefense()}");
                bool used = playerCommandControll.UseCommand(command);
                BattleDebugLogController.LogValueFlow($"GameController.CommandCallback AFTER_USE commandId={command.Id}, success={used}, accumulatedAfter={playerCommandControll.GetAccumulatedAttack()}/{playerCommandControll.GetAccumulatedDefense()}");
                if (used)
                {
                    comboTracker.OnSkillUsed(command.Id);
                    titleTracker.OnSkillSuccess(command.attack, command.defence, command.isSpecialMove);
                    // UIの数値表示と攻撃演出は同時に更新する
                    RefreshBattleValueViews(command.attack != 0, command.defence != 0, false, false);
                }
                else
                {
                    comboTracker.OnSkillFailed();
                    titleTracker.OnSkillFailed();
                }
                return used;
            },
            () => {
                // Input failure resets the player's combo, reports a failure to both trackers and
                // switches the player sprite to its damage face.
                playerCommandControll.ResetCombo();
                comboTracker.OnSkillFailed();
                titleTracker.OnSkillFailed();
                playerCommandControll.UpdateCharacterSprite(true); // 入力失敗はダメージ扱い
            },
            () => playerCommandControll.GetSpecialGaugeStock(),
            () => playerCommandControll.UpdateCharacterSprite(false) // 奥義入力時はダメージ表情にしない（構え表情を維持）
        );
        // Called only after Init has handed over the four callbacks above.
        commandManager.InitializeCommands();

        // ゲーム状態初期化
        currentRound = 1;
        // Round, statistics, titles and total time are reset here, after commandManager is set up
        // and before any round has started.
        battleStats.Reset();
        titleTracker.Reset();
        totalBattleTime = 0f;

        // 統計コールバックを各コントロールに登録
        playerCommandControll.SetStatisticsCallbacks(
            battleStats.RecordPlayerDamageDealt,
            battleStats.RecordPlayerDamageReceived,
            battleStats.UpdatePlayerCombo,
            battleStats.RecordPlayerSkillUsed
        );
        // プレイヤー奥義ピック初回獲得時にコマンドエリア光演出
        if (commandAreaController != null)
            playerCommandControll.OnFirstSpecialStockGained += commandAreaController.PlaySpecialFlash;
        // The enemy reports into the same BattleStatistics instance, so damage, combos and skills
        // from both sides end up in one record that Win or Lose completes with the result.
        yankeeAttackCycle.SetStatisticsCallbacks(
            battleStats.RecordEnemyDamageDealt,
            battleStats.RecordEnemyDamageReceived,
            battleStats.UpdateEnemyCombo,
            battleStats.RecordEnemySkillUsed
        );

        // リトライボタンのクリックイベントを登録
        if (retryButton != null)
        {
            retryButton.onClick.AddListener(OnRetryButtonClicked);
        }

        // タイトルへ戻るボタンのクリックイベントを登録
        if (titleButton != null)
        {
            titleButton.onClick.AddListener(OnTitleButtonClicked);
        }
        // 会話に戻るボタンのクリックイベントを登録
        if (advButton != null)
        {
            advButton.onClick.AddListener(OnAdvButtonClicked);
        }

        // 攻撃アニメーター取得
        if (PlayerKougekichi != null)
            playerKougekichiAnimator = PlayerKougekichi.GetComponent<Animator>();
        if (EnemyKougekichi != null)
            enemyKougekichiAnimator = EnemyKougekichi.GetComponent<Animator>();

        // 戦闘開始はBattleStartEnsyutuControllerの完了に委ねる
        waitingForEnsyutuEnd = true;
        // Canvasが未設定など演出を出せない場合は即時に戦闘開始
        if (HensenFenseControll.Instance == null)
        {
            // Fallback start of the opening performance when no transition curtain exists.
            battleStartEnsyutuController.EnsyutuStart();
        }
    }

    /// <summary>
    /// 毎フレーム更新処理
    /// </summary>
    void Update()
    {
        // 戦闘開始前の遅延BGM再生
        if (!string.IsNullOrEmpty(pendingBgmName) && Engine.Initialized && BgmPlayControll.Instance != null)
        {
            // The pending name is cleared as it moves to currentEnemyBgmName, so the track is
            // started once and GameOver knows which track to stop.
            currentEnemyBgmName = pendingBgmName;
            pendingBgmName = null;
            BgmPlayControll.Instance.Play(currentEnemyBgmName);
        }

        // 戦闘開始演出終了待ち
        if (waitingForEnsyutuEnd)
        {
            // Round 1 begins here rather than in Start. While waiting, the early return keeps the
            // timer and the result-click check from running.
            if (battleStartEnsyutuController != null && battleStartEnsyutuController.isEnsyutuEnd)
            {
                waitingForEnsyutuEnd = false;
                StartRound();
            }
            return;
        }

        // クリア演出完了・クリック待ち中はクリック検出のみ行う
        if (waitingForResultClick)
        {
            // Accepts the left mouse button or either Enter key once the result display has
            // finished.
            if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                waitingForResultClick = false;
                SceneManager.LoadScene("AdvScene");
            }
            return;
        }

        // After Win or Lose, the timer and gauges stop for good.
        if (gameOver) return;

        // バトルタイマー更新
        if (battleActive)
        {
            // battleTimer restarts at each StartRound, while totalBattleTime keeps adding across
            // rounds and is the value the statistics receive.
            battleTimer += Time.deltaTime;
            totalBattleTime += Time.deltaTime;
            battleStats.UpdateBattleTime(totalBattleTime);

            // バトルタイマーが制限時間に達したら結果発表
            if (timeGuageController != null)
            {
                // Example: with battleDuration 60 and battleTimer 15, the gauge parameter is 0.25
                // and 45 seconds remain.
                float remainTime = battleDuration - battleTimer;
                timeGuageController.SetParam(battleTimer / battleDuration);
                timeGuageController.SetTime(remainTime);
            }

            // ゲージ表示更新
            UpdateBattleGauges();

            // ExecuteBattleResult clears battleActive first, so this fires once per round even
            // though Update keeps running.
            if (battleTimer >= battleDuration)
            {
                ExecuteBattleResult();
            }
        }
    }


    /// <summary>
    /// バトル統計情報の更新
    /// </summary>
    private void UpdateBattleStats()
    {
        // Refreshes the number displays with every animation turned off, then the gauges.
        RefreshBattleValueViews(false, false, false, false);
        UpdateBattleGauges();
    }

    /// <summary>
    /// Reads the four accumulated values, using 0 for a side that is missing, and pushes them to
    /// both number displays and the punch marks. The flags choose which of the four attack/defence
    /// animations play, so callers can animate only the stat that changed.
    /// </summary>
    private void RefreshBattleValueViews(bool playPlayerAttackAnimation = true, bool playPlayerDefenseAnimation = true, bool playEnemyAttackAnimation = true, bool playEnemyDefenseAnimation = true)
    {
        int playerAtk = playerCommandControll != null ? playerCommandControll.GetAccumulatedAttack() : 0;
        int playerDef = playerCommandControll != null ? playerCommandControll.GetAccumulatedDefense() : 0;
        int enemyAtk = yankeeAttackCycle != null ? yankeeAttackCycle.GetAccumulatedAttack() : 0;
        int enemyDef = yankeeAttackCycle != null ? yankeeAttackCycle.GetAccumulatedDefense() : 0;
        BattleDebugLogController.LogValueFlow($"GameController.RefreshBattleValueViews values player={playerAtk}/{playerDef}, enemy={enemyAtk}/{enemyDef}, playPlayer={playPlayerAttackAnimation}/{playPlayerDefenseAnimation}, playEnemy={playEnemyAttackAnimation}/{playEnemyDefenseAnimation}");

        if (PlayerKougekichi != null)
        {
            PlayerKougekichi.SetAttackDefense(playerAtk, playerDef, playPlayerAttackAnimation, playPlayerDefenseAnimation);
        }
        if (EnemyKougekichi != null)
        {
            EnemyKougekichi.SetAttackDefense(enemyAtk, enemyDef, playEnemyAttackAnimation, playEnemyDefenseAnimation);
        }
        if (punchMarkController != null)
        {
            punchMarkController.UpdateMarks(playerAtk, playerDef, enemyAtk, enemyDef);
        }
    }

    /// <summary>
    /// ゲージ表示の更新
    /// </summary>
    private void UpdateBattleGauges()
    {
        // プレイヤーの必殺技ゲージを更新
        if (playerHissatuGuage != null && playerCommandControll != null)
        {
            int playerGaugeValue = playerCommandControll.GetSpecialGaugeValue();
            int playerGaugeStock = playerCommandControll.GetSpecialGaugeStock();
            playerHissatuGuage.SetGuage(playerGaugeValue, playerGaugeStock);
        }

        // 敵の必殺技ゲージを更新
        if (enemyHissatuGuage != null && yankeeAttackCycle != null)
        {
            int enemyGaugeValue = yankeeAttackCycle.GetSpecialGaugeValue();
            int enemyGaugeStock = yankeeAttackCycle.GetSpecialGaugeStock();
            enemyHissatuGuage.SetGuage(enemyGaugeValue, enemyGaugeStock);
        }
    }

    /// <summary>
    /// 敵のスキル成功時にノックバック・ヒットエフェクトを発火
    /// ゲージ制ではラウンド終了のバッチ演出を待てないため、発動の瞬間に演出する
    /// </summary>
    private void OnEnemySkillSucceeded(PlayerCommand command)
    {
        // 敵奥義（command=null）のダメージは演出予約では取得不可。演出スキップはNANI調整側で。
        if (command == null)
        {
            // Enemy special moves arrive with no command, so both enemy animations play.
            RefreshBattleValueViews(false, false, true, true);
            return;
        }
        // Example: a command with attack 2 and defence 0 plays only the enemy attack animation;
        // player values are refreshed without animation.
        RefreshBattleValueViews(false, false, command.attack != 0, command.defence != 0);
    }

    /// <summary>
    /// バトル結果の実行
    /// </summary>
    private void ExecuteBattleResult()
    {
        // 戦闘停止
        battleActive = false;
        // Input is locked and enemy actions are stopped before the round-end performance begins;
        // the accumulated values are read only later, in ExecuteBattleResultCoroutine.
        commandManager.LockInput();  // コマンド入力を完全遮断
        
        // コマンドエリアを非表示にして、コマンドシステムを停止
        if (commandInputObject != null)
        {
            commandInputObject.SetActive(false);
        }
        if (commandAreaEnemy != null)
        {
            commandAreaEnemy.SetActive(false);
        }
        yankeeAttackCycle.SetActionActive(false);

        // プレイヤーの表情をreadyに戻す
        if (playerCommandControll != null)
        {
            // Returns the player to the ready face after the round has stopped.
            playerCommandControll.UpdateCharacterSprite(false);
        }

        // 敵の入力途中パネルをクリア（時間切れ時に中途半端に進捗したパネルが残らないように）
        yankeeAttackCycle.ClearEnemyCommandPanel();

        // 演出シーケンスを開始
        StartCoroutine(ExecuteBattleResultFlow());
    }

    /// <summary>
    /// バトル結果の演出フロー（TIMEUP → 使用済み割れ演出 → 対消滅 → ダメージ）
    /// </summary>
    private System.Collections.IEnumerator ExecuteBattleResultFlow()
    {
        // TIMEUPテキストアニメーション再生
        sfxPlay.Play("TIMEUP");
        if (timeGuageController != null)
        {
            // The TIMEUP animation is given a fixed one second before the sequence continues.
            timeGuageController.PlayTimeUp();
        }

        // TIMEUPアニメーションの完了を待機
        yield return new WaitForSeconds(1.0f);

        // 粉砕演出がある場合は、コマンドエリアを粉砕してから対消滅・ダメージに進む
        if (commandAreaShatterEffect != null)
        {
            // With a shatter effect, both the command area End animation and the damage coroutine
            // wait for the shatter to finish. Each branch starts ExecuteBattleResultCoroutine
            // exactly once.
            commandAreaShatterEffect.Shatter(() =>
            {
                if (commandAreaController != null)
                {
                    commandAreaController.PlayEnd();
                }
                StartCoroutine(ExecuteBattleResultCoroutine());
            });
        }
        else
        {
            // 粉砕演出がない場合はEndアニメーションを再生してから対消滅・ダメージに進む
            if (commandAreaController != null)
            {
                commandAreaController.PlayEnd();
            }
            else if (commandAreaPlayer != null)
            {
                // Without an area controller, the player command area is simply hidden.
                commandAreaPlayer.SetActive(false);
            }
            StartCoroutine(ExecuteBattleResultCoroutine());
        }
    }

    /// <summary>
    /// 戦闘結果計算と演出実行コルーチン
    /// </summary>
    private System.Collections.IEnumerator ExecuteBattleResultCoroutine()
    {
        // 累積値取得
        int playerAttack = playerCommandControll.GetAccumulatedAttack();
        // The values are read after TIMEUP and the shatter, while input is still locked.
        int playerDefense = playerCommandControll.GetAccumulatedDefense();
        int enemyAttack = yankeeAttackCycle.GetAccumulatedAttack();
        int enemyDefense = yankeeAttackCycle.GetAccumulatedDefense();

        Debug.Log($"[ラウンド終了] Round {currentRound}");
        Debug.Log($"[累積値] プレイヤー - 攻撃:{playerAttack}, 防御:{playerDefense}");
        Debug.Log($"[累積値] 敵 - 攻撃:{enemyAttack}, 防御:{enemyDefense}");

        // PunchMark演出が利用可能かチェック
        if (punchMarkController != null)
        {
            // PunchMark更新
            punchMarkController.UpdateMarks(playerAttack, playerDefense, enemyAttack, enemyDefense);

            // 線走査アニメーション完了を待つ（全マーク必ず通る）
            yield return punchMarkController.WaitForAllLineAnimations();

            // 線走査終了 → 少し見せてから対消滅
            yield return new WaitForSeconds(0.5f);

            // PunchMark衝突演出（線走査は合図、実効値で対消滅）
            bool annihilationComplete = false;
            // These lists stay empty unless the annihilation callback replaces them.
            List<PunchAttackHit> playerAttackHits = new List<PunchAttackHit>();
            List<PunchAttackHit> enemyAttackHits = new List<PunchAttackHit>();
            // StartAnnihilation reports through a callback. The loop below polls the flag once per
            // frame, so the coroutine stays here until the callback has run.
            punchMarkController.StartAnnihilation((playerHits, enemyHits) =>
            {
                playerAttackHits = playerHits;
                enemyAttackHits = enemyHits;
                annihilationComplete = true;
            });

            while (!annihilationComplete)
            {
                yield return null;
            }

            // 実ダメージは各マークの効果的中マス数の合計（攻撃値-防御値のクランプではない）
            int damageToEnemy = SumPunchHitDamage(playerAttackHits);
            // Damage is the sum of the hits, not attack minus defence; the logs below print the
            // raw values for comparison only.
            int damageToPlayer = SumPunchHitDamage(enemyAttackHits);

            Debug.Log($"[対消滅完了] 残り攻撃値 - プレイヤー:{damageToEnemy}, 敵:{damageToPlayer}");

            // KougekichiChiオブジェクトを非表示
            if (PlayerKougekichi != null)
            {
                // Both number displays are hidden until StartRound brings them back.
                PlayerKougekichi.gameObject.SetActive(false);
            }
            if (EnemyKougekichi != null)
            {
                EnemyKougekichi.gameObject.SetActive(false);
            }

            // ダメージ計算（PunchMark演出がある場合もログ出力用に計算）
            Debug.Log($"[ダメージ計算] プレイヤー→敵: {damageToEnemy} (攻撃{playerAttack} - 防御{enemyDefense})");
            Debug.Log($"[ダメージ計算] 敵→プレイヤー: {damageToPlayer} (攻撃{enemyAttack} - 防御{playerDefense})");

            // 攻撃演出はPunchMarkController側から開始される
            yield return new WaitForSeconds(0.3f);
            // The hit-by-hit path needs the effect controller and at least one hit on either side.
            // Otherwise, any nonzero damage goes through ApplyDamage.
            if (attackEffectController != null &&
                (playerAttackHits.Count > 0 || enemyAttackHits.Count > 0))
            {
                // ラウンド終了演出中は死亡コールバックを保留（両崩壊で負け判定しないように）
                playerCommandControll.SetDeferDeathCallback(true);
                // While deferred, a death during the effects is held instead of reaching Win or
                // Lose at once, so the battle does not end before the other side's hits land.
                yankeeAttackCycle.SetDeferDeathCallback(true);

                bool effectsComplete = false;
                // The arguments are: completion, removal of each side's attack mark, then per-cell
                // damage to the enemy and to the player. Each cell above zero plays a random punch
                // sound, applies the damage and records it on both sides of the statistics.
                attackEffectController.FireAttackEffectsWithHits(
                    playerAttackHits,
                    enemyAttackHits,
                    () => { effectsComplete = true; },
                    () => { punchMarkController.RemovePlayerAttackMark(); },
                    () => { punchMarkController.RemoveEnemyAttackMark(); },
                    // 各マスのダメージが当たる瞬間にノックバックとダメージを適用
                    (damage) =>
                    {
                        // Cells with zero damage make no sound and record nothing.
                        if (damage > 0)
                        {
                            PlayRandomPunchSE();
                            yankeeAttackCycle.TakeDamage(damage);
                            battleStats.RecordEnemyDamageReceived(damage);
                            battleStats.RecordPlayerDamageDealt(damage);
                        }
                    },
                    (damage) =>
                    {
                        if (damage > 0)
                        {
                            PlayRandomPunchSE();
                            playerCommandControll.TakeDamage(damage);
                            battleStats.RecordPlayerDamageReceived(damage);
                            battleStats.RecordEnemyDamageDealt(damage);
                        }
                    }
                );

                // Polled once per frame until the effect controller reports completion.
                while (!effectsComplete)
                {
                    yield return null;
                }

                // 演出終了後にゲーム終了判定（Win/Loseコールバック）を再開
                playerCommandControll.SetDeferDeathCallback(false);
                // Deferral is lifted before flushing, and the enemy is flushed first. Win and Lose
                // both return once gameOver is set, so if both flushes call back, the enemy's
                // death, which leads to Win, decides the outcome.
                yankeeAttackCycle.SetDeferDeathCallback(false);
                yankeeAttackCycle.FlushPendingDeathCallback();
                playerCommandControll.FlushPendingDeathCallback();
            }
            else if (damageToEnemy > 0 || damageToPlayer > 0)
            {
                // エフェクトなしの場合は直接ダメージ適用
                ApplyDamage(damageToPlayer, damageToEnemy);
            }
        }
        else
        {
            // PunchMark演出なし：直接ダメージ計算・適用
            int damageToEnemy = Mathf.Max(0, playerAttack - enemyDefense);
            // Example: player attack 5 against enemy defence 3 gives 2 damage to the enemy; enemy
            // attack 2 against player defence 4 clamps to 0.
            int damageToPlayer = Mathf.Max(0, enemyAttack - playerDefense);

            Debug.Log($"[ダメージ計算] プレイヤー→敵: {damageToEnemy} (攻撃{playerAttack} - 防御{enemyDefense})");
            Debug.Log($"[ダメージ計算] 敵→プレイヤー: {damageToPlayer} (攻撃{enemyAttack} - 防御{playerDefense})");

            // Without punch marks, both sides' damage is applied at once.
            ApplyDamage(damageToPlayer, damageToEnemy);
        }

        // ★ ここで ApplyDamage が終わっている前提で
        // ラウンド数を +1（終了したラウンド数をカウント）
        battleStats.IncrementRound();

        // まだ両方生きていれば、次ラウンドへ
        if (!playerCommandControll.IsDead() && !yankeeAttackCycle.IsDead())
        {
            // Both sides are alive, so after a one-second pause the round state is cleared.
            Debug.Log("[ラウンド継続] 両者生存 - 次のラウンドへ");

            // ラウンド終了演出後、少し待機して次ラウンドへ
            yield return new WaitForSeconds(1.0f);

            // 累積値をリセット
            playerCommandControll.ResetAccumulatedValues();
            // Accumulated values and combos for both sides are cleared, so the next round starts
            // counting from zero.
            playerCommandControll.ResetCombo();  // コンボ失敗リセット
            yankeeAttackCycle.ResetAccumulatedValues();
            yankeeAttackCycle.ResetCombo();

            // コンボ進捗をリセット
            comboTracker.ResetProgress();

            // 送信済みスキルのハイライトをクリア
            if (PlayerKougekichi != null)
                PlayerKougekichi.ClearSuccessfulSkills();
            if (EnemyKougekichi != null)
                EnemyKougekichi.ClearSuccessfulSkills();

            // パンチマーク演出をリセット
            if (punchMarkController != null)
            {
                // Clears the punch marks left over from this round.
                punchMarkController.ResetAll();
            }

            // 0-0表示へ戻すが、攻撃演出は次ラウンドのKCアニメーションに任せる
            RefreshBattleValueViews(true, true, true, true);

            // 次ラウンドへ移行
            currentRound++;

            // コマンド入力開始（StartCoroutineによるディレイ削除）
            StartRound();
        }
        else
        {
            // The battle's end itself arrives through Win or Lose from the death callbacks; this
            // branch only logs the statistics.
            Debug.Log("[ゲーム終了] どちらかが死亡");
            Debug.Log(battleStats.GetDebugString());
        }
    }

    /// <summary>
    /// パンチマークの実効ダメージを合計（各マークの効果的中マス数）
    /// </summary>
    private int SumPunchHitDamage(List<PunchAttackHit> hits)
    {
        // A null list gives 0; for example, hits of 2, 0 and 1 sum to 3.
        int total = 0;
        if (hits == null) return total;
        foreach (var h in hits) total += h.damage;
        return total;
    }

    /// <summary>
    /// ダメージを適用
    /// </summary>
    private void ApplyDamage(int damageToPlayer, int damageToEnemy)
    {
        // Only one "Punch" sound plays even when both sides take damage; this flag stops a second
        // one.
        bool attackSoundPlayed = false;

        // Each nonzero hit is recorded twice: as damage received by one side and as damage dealt
        // by the other.
        if (damageToPlayer > 0)
        {
            attackSoundPlayed = true;
            sfxPlay.Play("Punch");
            Debug.Log($"[ダメージ適用] プレイヤーに {damageToPlayer} ダメージ");
            playerCommandControll.TakeDamage(damageToPlayer);
            battleStats.RecordPlayerDamageReceived(damageToPlayer);
            battleStats.RecordEnemyDamageDealt(damageToPlayer);
        }
        if (damageToEnemy > 0)
        {
            if (!attackSoundPlayed)
            {
                attackSoundPlayed = true;
                sfxPlay.Play("Punch");
            }
            Debug.Log($"[ダメージ適用] 敵に {damageToEnemy} ダメージ");
            yankeeAttackCycle.TakeDamage(damageToEnemy);
            battleStats.RecordEnemyDamageReceived(damageToEnemy);
            battleStats.RecordPlayerDamageDealt(damageToEnemy);
        }
    }

    /// <summary>
    /// パンチ攻撃SE候補からランダム再生（直前と同じSEが続かないように選択）
    /// </summary>
    private void PlayRandomPunchSE()
    {
        // Without sfxPlay, nothing plays and lastPunchSEName stays unchanged.
        if (sfxPlay == null)
        {
            return;
        }

        string selected;
        // IndexOf gives -1 on the first call, when the name is still null, or for an unknown name;
        // then all five candidates are possible.
        int lastIndex = System.Array.IndexOf(PunchSECandidates, lastPunchSEName);
        if (lastIndex < 0)
        {
            selected = PunchSECandidates[UnityEngine.Random.Range(0, PunchSECandidates.Length)];
        }
        else
        {
            // 直前のSEを除いた候補から選ぶ
            int pick = UnityEngine.Random.Range(0, PunchSECandidates.Length - 1);
            // Chooses among the other four. Random.Range with int bounds excludes the upper bound,
            // so pick runs 0..3, and any pick at or after the last index shifts up by one.
            // Example: if the last index was 2, pick 2 becomes 3 and pick 1 stays 1, so index 2
            // can't repeat.
            int index = pick >= lastIndex ? pick + 1 : pick;
            selected = PunchSECandidates[index];
        }

        sfxPlay.Play(selected);

        // Remembered so that the next call can exclude this sound.
        lastPunchSEName = selected;
    }

    /// <summary>
    /// ラウンド開始処理
    /// </summary>
    private void StartRound()
    {
        // バトルタイマーリセット
        battleTimer = 0.0f;

        // ラウンド切り替え前に入力液（前ラウンドで入力中の文字）を確実にクリア
        // ラウンド終了演出中にCommonパネルで入力した状態が残ると、
        // 次ラウンドで奥義パネルを追加した瞬間に残滓パネルが完成して誤発動する
        if (commandManager != null)
        {
            commandManager.ResetInputProgress();
        }

        // コマンドエリア表示
        if (commandAreaPlayer != null)
        {
            commandAreaPlayer.SetActive(true);
        }

        // The gong sounds at the start of every round, including the first.
        sfxPlay.Play("GONG");

        // コマンド入力オブジェクト表示
        if (commandInputObject != null)
        {
            commandInputObject.SetActive(true);
        }

        // 敵のコマンド表示
        if (commandAreaEnemy != null)
        {
            commandAreaEnemy.SetActive(true);
        }
        // KougekichiChiオブジェクトを再表示
        if (PlayerKougekichi != null)
        {
            // The displays were hidden during the previous result sequence; they are re-enabled
            // here and slide in again.
            PlayerKougekichi.gameObject.SetActive(true);
            if (playerKougekichiAnimator != null)
            {
                playerKougekichiAnimator.Play("SlideIn");
            }
        }
        if (EnemyKougekichi != null)
        {
            EnemyKougekichi.gameObject.SetActive(true);
            if (enemyKougekichiAnimator != null)
            {
                enemyKougekichiAnimator.Play("SlideIn");
            }
        }
        // TIMEUPアニメーションを終了（初期テキストに戻すが、ゲージのアニメーションが終わっていなければゲージのアニメーションを継続し列レイヤーに比較的前面に出たまま放置される）
        if (timeGuageController != null)
        {
            timeGuageController.PlayTimeUpDefault();
        }
        // コマンドエリア出現演出完了後にバトル入力を開始
        // （出現中の未解錠フレームで次ラウンド開始が誘発する誤奥義を防ぐため）
        if (commandAreaController != null)
        {
            // PlayToujou calls OnCommandAreaReady when its appearance finishes; without a
            // controller, the round goes live immediately.
            commandAreaController.PlayToujou(OnCommandAreaReady);
        }
        else
        {
            OnCommandAreaReady();
        }
    }

    /// <summary>
    /// コマンドエリアの出現演出完了後にバトル入力を開始する
    /// </summary>
    private void OnCommandAreaReady()
    {
        // This is the only place battleActive becomes true, so the timer starts here. The unlock
        // reverses the LockInput from ExecuteBattleResult before input is activated.
        battleActive = true;
        commandManager.UnlockInput();
        commandManager.SetInputActive(true);

        // 相手の行動を開始
        yankeeAttackCycle.SetActionActive(true);
    }

    /// <summary>
    /// ゲーム開始処理
    /// </summary>
    public void GameStart()
    {
        // Only activates input. Unlike OnCommandAreaReady, it neither unlocks input, starts the
        // timer nor starts the enemy.
        commandManager.SetInputActive(true);
    }

    /// <summary>
    /// 勝利処理
    /// </summary>
    public void Win()
    {
        // Once either Win or Lose has run, later calls to either of them do nothing.
        if (gameOver) return;

        gameWin = true;
        
        // バトル統計に勝利情報を記録
        battleStats.playerWon = true;
        
        // Naninovel変数にバトル結果を保存（Manosabレイヤー制御用）
        var variableManager = Engine.GetService<ICustomVariableManager>();
        if (variableManager != null)
        {
            // battleResultWin is stored for the Naninovel scripts, and a win clears the losing
            // streak.
            variableManager.TrySetVariableValue<bool>("battleResultWin", true);
            // バトル勝利で負けの減数を初期化
            variableManager.TrySetVariableValue<int>(LOSE_STREAK_VAR_NAME, 0);
        }
        // GameOver runs before WinView appears, so the timer, BGM and both sides stop first.
        GameOver();
        // 勝利SE再生
        sfxPlay.Play("Win");
        
        // 勝利演出後、WinViewを表示
        WinView.SetActive(true);
    }
    /// <summary>
    /// 勝利演出終了処理
    /// </summary>
    public void WinEnd()
    {
        // ResultViewの表示（バトルシーン終了）
        if (ResultView != null)
            ResultView.SetActive(true);

        // コンボ結果を表示してからクリックを受け付ける
        if (comboResultDisplay != null)
        {
            // Waiting for the click begins only when the combo result display calls back; without
            // a display, it begins at once.
            comboResultDisplay.ShowResult(comboTracker, titleTracker, () =>
            {
                waitingForResultClick = true;
            });
        }
        else
        {
            waitingForResultClick = true;
        }
    }

    /// <summary>
    /// 敗北処理
    /// </summary>
    public void Lose()
    {
        if (gameOver) return;

        // gameWin is false from here on.
        gameWin = false;

        // バトル統計に敗北情報を記録
        battleStats.playerWon = false;

        // Naninovel変数にバトル結果を保存
        var variableManager = Engine.GetService<ICustomVariableManager>();
        if (variableManager != null)
        {
            variableManager.TrySetVariableValue<bool>("battleResultWin", false);
        }

        // 連続敗北カウンター加算
        int loseStreak = 0;
        // The previous streak is read from Naninovel; if it can't be read, counting starts from 0
        // and this loss makes it 1. Example: a stored 2 becomes 3, which shows advButton.
        if (variableManager != null && variableManager.TryGetVariableValue<int>(LOSE_STREAK_VAR_NAME, out var storedStreak))
        {
            loseStreak = storedStreak;
        }
        loseStreak++;
        if (variableManager != null)
        {
            variableManager.TrySetVariableValue<int>(LOSE_STREAK_VAR_NAME, loseStreak);
        }

        // 3回以上連続で負け中はADVボタンを表示
        if (loseStreak >= ADV_BUTTON_LOSE_STREAK && advButton != null)
        {
            advButton.gameObject.SetActive(true);
        }

        // バトル終了
        GameOver();

        // 敗北SE再生
        sfxPlay.Play("Lose");

        // LoseEnd later opens the selection view with retry, title and possibly adv.
        LoseView.SetActive(true);
    }

    /// <summary>
    /// 敗北時カスタム選択肢を表示
    /// </summary>
    public void LoseEnd()
    {
        // Shows the custom selection panel after the lose performance.
        if (LoseSelectView != null)
        {
            LoseSelectView.SetActive(true);
        }
    }

    /// <summary>
    /// ゲームオーバー処理
    /// </summary>
    public void GameOver()
    {
        // 全ての処理を停止
        battleActive = false;

        // 戦闘中BGMを停止
        if (!string.IsNullOrEmpty(currentEnemyBgmName) && BgmPlayControll.Instance != null)
        {
            // Only a track that Update actually started is stopped; if the pending BGM never
            // played, currentEnemyBgmName is empty and nothing is stopped.
            BgmPlayControll.Instance.Stop(currentEnemyBgmName);
        }
        
        Serihu.SetActive(false);
        // gameOver stops the round logic in Update and blocks repeated Win or Lose calls.
        gameOver = true;

        // Both sides are told the battle is over.
        playerCommandControll.GameOver();
        yankeeAttackCycle.GameOver();
    }

    /// <summary>
    /// リトライボタンのクリック処理
    /// </summary>
    public void OnRetryButtonClicked()
    {
        // Reloads the battle scene; the new scene runs Start again from the beginning.
        SceneManager.LoadScene("Battle");
    }
    /// <summary>
    /// 会話に戻るボタンのクリック処理
    /// </summary>
    public void OnAdvButtonClicked()
    {
        // 連続敗北カウンターをリセット
        if (Engine.Initialized)
        {
            // The losing streak is cleared only when Naninovel is initialized; the scene change
            // happens either way.
            var variableManager = Engine.GetService<ICustomVariableManager>();
            if (variableManager != null)
            {
                variableManager.TrySetVariableValue<int>(LOSE_STREAK_VAR_NAME, 0);
            }
        }
        SceneManager.LoadScene("AdvScene");
    }


    /// <summary>
    /// タイトルへ戻るボタンのクリック処理
    /// </summary>
    public async void OnTitleButtonClicked()
    {
        // Naninovelの状態をリセット（AdvScene・Script等をクリア）してからタイトルへ
        if (Engine.Initialized)
        {
            // The state reset is awaited before the title UI is shown and the scene is loaded.
            // Because the method is async void, the button's caller doesn't wait for it.
            var stateManager = Engine.GetService<IStateManager>();
            if (stateManager != null)
                await stateManager.ResetStateAsync();

            // BeginningUIの透明度をリセット（FadeOutで0になっているため）
            var uiManager = Engine.GetService<IUIManager>();
            if (uiManager != null)
            {
                // The title UI is shown again explicitly, after the state reset.
                var titleUI = uiManager.GetUI<Naninovel.UI.ITitleUI>();
                if (titleUI != null)
                    titleUI.Show();
            }
        }
        SceneManager.LoadScene("Title");
    }

    /// <summary>
    /// オブジェクト破棄時のクリーンアップ
    /// </summary>
    void OnDestroy()
    {
        // 購読解除
        if (yankeeAttackCycle != null)
        {
            // Removes the handler added in Start.
            yankeeAttackCycle.SkillSucceeded -= OnEnemySkillSucceeded;
        }

        // バトルシーン終了時にNaninovelの入力処理を再有効化（他シーンへの影響防止）
        if (Engine.Initialized)
        {
            var inputManager = Engine.GetService<IInputManager>();
            if (inputManager != null)
            {
                // Restores the input processing that Start turned off.
                inputManager.ProcessInput = true;
            }
        }
    }

    /// <summary>
    /// キャラクターデータ読み込みと適用
    /// </summary>
    private void LoadAndApplyCharacterData()
    {
        Debug.Log("[LoadAndApplyCharacterData] キャラクターデータ読み込み開始");

        // Without a character list, the method returns at once, and no ID lookup, side
        // initialization, sprites, skills or BGM are set.
        if (characterDataList == null)
        {
            Debug.LogWarning("[LoadAndApplyCharacterData] characterDataListが設定されていません");
            return;
        }

        // Naninovel変数からプレイヤーと敵のIDを取得
        int playerCharacterId = defaultPlayerCharacterId;
        int enemyCharacterId = defaultEnemyCharacterId;

        var variableManager = Engine.GetService<ICustomVariableManager>();
        if (variableManager != null)
        {
            // BattlePlayerNo and BattleEnemyNo are read independently, so a missing one falls back
            // only to its own default.
            if (variableManager.TryGetVariableValue<int>("BattlePlayerNo", out var pId))
            {
                playerCharacterId = pId;
                Debug.Log($"[LoadAndApplyCharacterData] プレイヤーID取得成功: {playerCharacterId}");
            }
            else
            {
                Debug.LogWarning($"[LoadAndApplyCharacterData] BattlePlayerNo変数が取得できません。デフォルト値{defaultPlayerCharacterId}を使用します");
            }

            if (variableManager.TryGetVariableValue<int>("BattleEnemyNo", out var eId))
            {
                enemyCharacterId = eId;
                Debug.Log($"[LoadAndApplyCharacterData] 敵ID取得成功: {enemyCharacterId}");
            }
            else
            {
                Debug.LogWarning($"[LoadAndApplyCharacterData] BattleEnemyNo変数が取得できません。デフォルト値{defaultEnemyCharacterId}を使用します");
            }
        }
        else
        {
            Debug.LogWarning($"[LoadAndApplyCharacterData] Naninovel変数マネージャーが取得できません。デフォルト値を使用します（プレイヤー:{defaultPlayerCharacterId}, 敵:{defaultEnemyCharacterId}）");
        }

        // キャラクター情報を取得
        BattleCharacterData playerCharData = characterDataList.GetCharacterById(playerCharacterId);
        // Either lookup may return null; each side is handled separately below.
        BattleCharacterData enemyCharData = characterDataList.GetCharacterById(enemyCharacterId);

        // The player is initialized with Lose as its death callback.
        if (playerCharData != null)
        {
            // プレイヤーの攻撃・防御値と体力を適用
            playerCommandControll.Initialize(() => Lose(), playerCharData);

            // プレイヤー名前アイコン設定
            if (playerNameImage != null && playerCharData.nameSprite != null)
            {
                // Sprites are replaced only when both the Image and the data sprite exist.
                playerNameImage.sprite = playerCharData.nameSprite;
            }

            // プレイヤー顔アイコン設定
            if (playerFaceIcon != null && playerCharData.faceIconSprite != null)
            {
                playerFaceIcon.sprite = playerCharData.faceIconSprite;
                Debug.Log($"[LoadAndApplyCharacterData] プレイヤー顔アイコン設定完了");
            }

            // プレイヤースキルセット・コンボ適用
            if (commandManager != null && playerCharData.skillSet != null)
            {
                commandManager.SetCharacterSkillSet(playerCharData.skillSet);
            }
            // The combo tracker gets the player's combo list and skill set even when the skill set
            // is null.
            comboTracker.Initialize(playerCharData.comboDataList, playerCharData.skillSet);
        }
        else
        {
            Debug.LogError($"[LoadAndApplyCharacterData] ID={playerCharacterId}のプレイヤーキャラクターが見つかりません");
            // デフォルト値で初期化
            playerCommandControll.Initialize(() => Lose(), null);
            // With no player data, both the player control and the combo tracker are initialized
            // with null.
            comboTracker.Initialize(null, null);
        }

        // The enemy is initialized with Win as its death callback, mirroring the player side.
        if (enemyCharData != null)
        {
            // 敵の攻撃・防御値と体力を適用
            yankeeAttackCycle.Initialize(() => Win(), enemyCharData);

            // 敵名前アイコン設定
            if (enemyNameImage != null && enemyCharData.nameSprite != null)
            {
                enemyNameImage.sprite = enemyCharData.nameSprite;
            }

            // 敵顔アイコン設定
            if (enemyFaceIcon != null && enemyCharData.faceIconSprite != null)
            {
                enemyFaceIcon.sprite = enemyCharData.faceIconSprite;
                Debug.Log($"[LoadAndApplyCharacterData] 敵顔アイコン設定完了");
            }


            // 敵スキルセット適用
            if (yankeeAttackCycle != null && enemyCharData.skillSet != null)
            {
                yankeeAttackCycle.SetCharacterSkillSet(enemyCharData.skillSet);
            }

            // 敵のバトルBGM名を保持してBGM再生
            if (!string.IsNullOrEmpty(enemyCharData.bgmName))
            {
                // Not played here; Update starts the track once the Naninovel engine and
                // BgmPlayControll are ready.
                pendingBgmName = enemyCharData.bgmName;
            }
        }
        else
        {
            Debug.LogError($"[LoadAndApplyCharacterData] ID={enemyCharacterId}の敵キャラクターが見つかりません");
            // デフォルト値で初期化
            yankeeAttackCycle.Initialize(() => Win(), null);
        }

        Debug.Log("[LoadAndApplyCharacterData] キャラクターデータ読み込み完了");
    }

    /// <summary>
    /// 背景と群衆のロードと適用
    /// </summary>
    private void LoadAndApplyBattleBG()
    {
        if (battleBGSet == null)
        {
            Debug.LogWarning("[LoadAndApplyBattleBG] battleBGSetが設定されていません");
            return;
        }

        var variableManager = Engine.GetService<ICustomVariableManager>();
        // Without the variable manager, the background and crowd are left as they are.
        if (variableManager == null)
        {
            Debug.LogWarning("[LoadAndApplyBattleBG] Naninovel変数マネージャーが取得できません");
            return;
        }

        // 背景名の取得と適用
        if (variableManager.TryGetVariableValue<string>("BattleBGName", out var bgName) && !string.IsNullOrEmpty(bgName))
        {
            // An empty background name is ignored.
            battleBGSet.SetBG(bgName);
        }

        // 群衆表示状態の取得
        if (variableManager.TryGetVariableValue<bool>("BattleGunsyuuVisible", out var visible))
        {
            // Visibility is applied whether true or false; the crowd group name is read only when
            // visible, and an empty name is ignored.
            battleBGSet.SetGunsyuuVisible(visible);
            
            // 表示が有効な場合はグループ名を取得して適用
            if (visible && variableManager.TryGetVariableValue<string>("BattleGunsyuuName", out var groupName) && !string.IsNullOrEmpty(groupName))
            {
                battleBGSet.SetGunsyuu(groupName);
            }
        }
    }
}
