/*
 * Runs direction-key command input in battle. InitializeCommands builds one CommandState and one
 * panel for each usable command, filtered by the skill set and capped at two special moves, and
 * keeps both lists index-aligned. Each key press is checked against the next expected direction of
 * every active command: a match advances it, a miss drops it for the round, and a finished
 * sequence calls the useSkill delegate. After a success, or once no command can still take input,
 * input pauses for one second and then ReactivateReadyCommands restores every command not cooling
 * down. UpdateCooldowns counts reuse timers down every frame and greys out special moves the gauge
 * cannot pay for.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// コマンドごとの入力・クールダウン状態
/// </summary>
public class CommandState
{
    public PlayerCommand command;
    /// <summary>
    /// Index into command.inputSequence of the next expected direction; it is reset to 0 on
    /// completion, miss and reactivation.
    /// </summary>
    public int currentIndex;
    public bool isActive;
    public float cooldownTimer;
    /// <summary>
    /// The gauge state last shown on a special move's panel. It starts true, so the first frame
    /// with too little gauge greys the panel out.
    /// </summary>
    public bool wasSpecialUsable;

    public CommandState(PlayerCommand command)
    {
        this.command = command;
        this.currentIndex = 0;
        this.isActive = true;
        this.cooldownTimer = 0f;
        this.wasSpecialUsable = true;
    }

    /// <summary>
    /// The cooldown ends once the timer is clamped to 0.
    /// </summary>
    public bool IsCoolingDown => cooldownTimer > 0f;
}

public class CommandManager : MonoBehaviour
{
    //=========================================================
    // Inspector設定用変数 (Header属性でグループ化)
    //=========================================================

    [Header("コマンドデータ")]
    public PlayerCommandList allCommands;
    [SerializeField]
    private CharacterSkillSet characterSkillSet; // 使用可能スキルセット

    [Header("UI制御")]
    [SerializeField]
    private CommandAreaController commandAreaController;
    [SerializeField]
    private SfxPlayControll sfxPlay;
    [SerializeField]
    private CommandInputController commandInputController;

    private List<CommandState> commandStates = new List<CommandState>();
    [Header("入力制御")]
    private bool inputActive;
    /// <summary>
    /// The lock only blocks turning input on; turning it off always works.
    /// </summary>
    private bool inputLocked;

    //=========================================================
    // 内部状態変数
    //=========================================================

    private Func<PlayerCommand, bool> useSkillAction;
    private Action resetComboAction;
    private Action onFailEndAction;
    private Func<int> getGaugeStockAction;
    private const int MAX_SPECIAL_MOVES = 2; // 必殺技は最大2つ

    //=========================================================
    // Unityライフサイクルメソッド
    //=========================================================

    void Start()
    {
        // スキルセット確認
        if (characterSkillSet != null)
        {
            // A null skill set means no filtering in InitializeCommands.
            Debug.Log($"プレイヤー: {characterSkillSet.characterName} - 使用可能スキルID: {characterSkillSet.GetSkillIdsString()}");
        }
        else
        {
            Debug.Log("CharacterSkillSetが設定されていません。全スキルが使用可能です。");
        }
    }

    // 毎フレーム更新（入力チェック、クールダウン）
    void Update()
    {
        // CheckAnyKey and CheckInput both read GetKeyDown in the same frame, so they see the same
        // key.
        if (inputActive && CheckAnyKey())
        {
            CheckInput();
        }
        // Cooldowns keep running while input is paused or locked.
        UpdateCooldowns();
    }

    //=========================================================
    // メイン機能
    //=========================================================

    // 初期化
    public void Init(Func<PlayerCommand, bool> useSkill, Action resetCombo, Func<int> getGaugeStock, Action onFailEnd = null)
    {
        useSkillAction = useSkill;
        resetComboAction = resetCombo;
        getGaugeStockAction = getGaugeStock;
        // onFailEnd is optional and runs after the failure pause.
        onFailEndAction = onFailEnd;
    }
    

    // スキルセット設定
    public void SetCharacterSkillSet(CharacterSkillSet skillSet)
    {
        characterSkillSet = skillSet;
        Debug.Log($"[CommandManager] スキルセット設定: {(skillSet != null ? skillSet.name : "null")}");
    }

    // コマンド初期化 (CharacterSkillSetフィルタリング)
    public void InitializeCommands()
    {
        // A rebuild first removes the panels of the previous list, so states and panels stay
        // aligned.
        for (int i = commandStates.Count - 1; i >= 0; i--) commandAreaController.RemovePanel(i);
        // The states are cleared after their panels are removed, so both lists restart empty and
        // in step.
        commandStates.Clear();
        int specialMoveCount = 0;

        // The order of allCommands sets both the state order and the panel order. With more than
        // two usable special moves, only the first two in this order are kept.
        foreach (PlayerCommand command in allCommands.playerCommandList)
        {
            // スキルセットフィルタリング
            if (characterSkillSet != null && !characterSkillSet.CanUseSkill(command.Id))
            {
                // 使用可能スキルのみ登録
                continue;
            }

            if (command.isSpecialMove)
            {
                // 必殺技は最大2つまで
                if (specialMoveCount >= MAX_SPECIAL_MOVES)
                {
                    // Example: with three usable special moves, the third reaches this point with
                    // specialMoveCount 2 and is skipped.
                    continue;
                }
                specialMoveCount++;
            }

            CommandState state = new CommandState(command);
            commandStates.Add(state);
            // The panel gets the same index as the state just added.
            commandAreaController.AddPanel(command);
        }
    }

    // 入力判定ロジック (内部)
    private void CheckInput()
    {
        // Stays -1 unless a command completes and useSkill returns true during this key press.
        int commandIndex = -1;
        var input = GetCurrentInput();
        if (input == null)
        {
            return;
        }
        
        // The pressed direction is shown in the input display before any command is matched.
        commandInputController.AddInputAllow((Direction)input);
        for (int i = 0; i < commandStates.Count; i++)
        {
            CommandState state = commandStates[i];
            if (!state.isActive) continue;

            // ゲージ不足チェック（必殺技のみ）
            if (state.command.isSpecialMove)
            {
                // ゲージ不足チェック: 消費ゲージ量が不足していればスキップ
                if ((getGaugeStockAction?.Invoke() ?? 0) < state.command.specialGaugeCost)
                {
                    // A special move skipped for lack of gauge is neither advanced nor reset, so
                    // it keeps its progress and stays active.
                    continue;
                }
            }

            // currentIndex is always below the sequence length here, because it is reset to 0 when
            // the sequence completes.
            if ((Direction)input == state.command.inputSequence[state.currentIndex])
            {
                commandAreaController.SetAllowHit(i, state.currentIndex);
                state.currentIndex++;

                // Example: for Up, Up, Right, the third matching key raises currentIndex to 3,
                // which equals Count.
                if (state.currentIndex == state.command.inputSequence.Count)
                {
                    BattleDebugLogController.LogValueFlow($"CommandManager.CheckInput COMPLETE index={i}, commandId={state.command.Id}, title={state.command.title}, attack={state.command.attack}, defence={state.command.defence}, input={(Direction)input}");
                    // With no delegate the result is false, and the command is handled as a failed
                    // use.
                    bool success = useSkillAction?.Invoke(state.command) ?? false;
                    BattleDebugLogController.LogValueFlow($"CommandManager.CheckInput RESULT index={i}, commandId={state.command.Id}, success={success}");
                    if (success)
                    {
                        state.isActive = false;
                        // The cooldown begins at reuseTime; UpdateCooldowns reactivates the
                        // command when it reaches 0.
                        state.cooldownTimer = state.command.reuseTime;
                        state.currentIndex = 0;
                        commandAreaController.DeactivePanel(i);
                        
                        // If several commands complete on the same key, each calls useSkill, and
                        // commandIndex keeps the last success.
                        commandIndex = i;
                    }
                    else
                    {
                        // A failed use sets no cooldown, so the command returns at the next
                        // ReactivateReadyCommands.
                        state.isActive = false;
                        state.currentIndex = 0;
                        commandAreaController.DeactivePanel(i);
                    }
                }
            }
            else
            {
                // A wrong key drops this command until the next ReactivateReadyCommands. Because
                // no cooldown is set, UpdateCooldowns does not bring it back.
                state.isActive = false;
                state.currentIndex = 0;
                commandAreaController.DeactivePanel(i);
            }
            commandStates[i] = state;
        }
        sfxPlay.Play("Click");

        if (commandIndex != -1)
        {
            // Input stays off for the one-second pause while the coroutine runs.
            SetInputActive(false);
            StartCoroutine(WaitForSuccessEffect());
        }

        // 全滅判定 (ゲージ不足を考慮)
        if (commandIndex == -1 && commandStates.TrueForAll(cs => 
        {
            // The round has failed when every command is inactive or is a special move the gauge
            // cannot pay for. TrueForAll returns true for an empty list, so with no commands every
            // key press counts as a failure.
            if (!cs.isActive) return true;
            
            // ゲージ不足の必殺技は入力不可として扱う
            if (cs.command.isSpecialMove)
            {
                if ((getGaugeStockAction?.Invoke() ?? 0) < cs.command.specialGaugeCost)
                {
                    return true;
                }
            }
            
            return false;
        }))
        {
            sfxPlay.Play("Shippai");
            commandAreaController?.PlayVibe();
            commandInputController?.PlayVibration();
            // Clears combo progress through the delegate given to Init.
            resetComboAction?.Invoke();
            SetInputActive(false);
            StartCoroutine(WaitForFailEffect());
        }
    }

    // 成功時コルーチン (1秒待機→リロード)
    private System.Collections.IEnumerator WaitForSuccessEffect()
    {
        // WaitForSeconds uses scaled time, so the pause stretches or shrinks with Time.timeScale.
        yield return new WaitForSeconds(1f);
        commandInputController.ListReset();
        ReactivateReadyCommands();
        // SetInputActive respects the lock, so input stays off if LockInput was called during the
        // wait.
        SetInputActive(true);
    }

    // 失敗時コルーチン
    private System.Collections.IEnumerator WaitForFailEffect()
    {
        yield return new WaitForSeconds(1f);
        // The failure callback runs before the commands are reactivated and input resumes.
        onFailEndAction?.Invoke();
        ReactivateReadyCommands();
        SetInputActive(true);
    }

    // クールダウン・ゲージ不足状態管理
    private void UpdateCooldowns()
    {
        // The gauge is read once per frame and the value is shared by every command.
        int currentGauge = getGaugeStockAction?.Invoke() ?? 0;
        
        for (int i = 0; i < commandStates.Count; i++)
        {
            CommandState state = commandStates[i];
            if (state.IsCoolingDown)
            {
                // Uses scaled frame time, like the coroutines' waits.
                state.cooldownTimer -= Time.deltaTime;
                // The clamp makes the panel show 00:00 and makes IsCoolingDown false on the same
                // frame.
                if (state.cooldownTimer < 0f) state.cooldownTimer = 0f;
                commandAreaController.SetRecastTimer(i, state.cooldownTimer);

                // A command whose cooldown ends during a pause becomes active here without waiting
                // for the pause to finish.
                if (!state.IsCoolingDown && !state.isActive)
                {
                    state.isActive = true;
                    state.currentIndex = 0;
                    RefreshPanelActiveView(i, state);
                }
                commandStates[i] = state;
            }

            // 必殺技でゲージ不足時にグレーアウト
            if (state.command.isSpecialMove && state.isActive)
            {
                bool isGaugeEnough = currentGauge >= state.command.specialGaugeCost;
                
                // ゲージ状態が変わったときのみUIを更新（毎フレーム呼び出さない）
                if (isGaugeEnough != state.wasSpecialUsable)
                {
                    if (!isGaugeEnough)
                    {
                        // The panel is greyed out, but isActive stays true; CheckInput skips the
                        // command through its own gauge check.
                        commandAreaController.DeactivePanel(i);
                    }
                    else
                    {
                        commandAreaController.ReactivatePanel(i);
                    }
                    state.wasSpecialUsable = isGaugeEnough;
                    commandStates[i] = state;
                }
            }
        }
    }

    // 全準備完了コマンドアクティブ化
    private void ReactivateReadyCommands()
    {
        for (int i = 0; i < commandStates.Count; i++)
        {
            CommandState state = commandStates[i];
            
            // 非アクティブ状態だがクールダウン不要 → 再アクティブ化
            if (!state.isActive)
            {
                // Commands still cooling down stay inactive; UpdateCooldowns brings them back
                // later.
                if (!state.IsCoolingDown)
                {
                    state.isActive = true;
                    state.currentIndex = 0;
                    RefreshPanelActiveView(i, state);
                    commandStates[i] = state;
                }
            }
            else
            {
                // 既にアクティブだが入力進行度リセット
                state.currentIndex = 0;
                // Active commands also lose their progress, and redrawing the panel through
                // SetActiveView(true) clears their arrow hits.
                RefreshPanelActiveView(i, state);
                commandStates[i] = state;
            }
        }

        // 入力表示をリセット
        commandInputController.ListReset();
    }

    // パネル表示更新（ゲージ状態に応じて）
    private void RefreshPanelActiveView(int index, CommandState state)
    {
        if (state.command.isSpecialMove)
        {
            // 必殺技ならゲージ状態を再確認
            bool isGaugeEnough = (getGaugeStockAction?.Invoke() ?? 0) >= state.command.specialGaugeCost;
            
            if (isGaugeEnough)
            {
                commandAreaController.ReactivatePanel(index);  // 明るく表示
            }
            else
            {
                commandAreaController.DeactivePanel(index);    // グレーアウト
            }
            // CommandState is a class, so this flag change persists in commandStates.
            state.wasSpecialUsable = isGaugeEnough;  // 状態フラグを更新
        }
        else
        {
            // 通常スキルは常に表示可能
            commandAreaController.ReactivatePanel(index);
        }
    }

    //=========================================================
    // 入力制御
    //=========================================================

    public void SetInputActive(bool flag)
    {
        // While locked, requests to turn input on are ignored.
        if (inputLocked && flag)
        {
            return;
        }
        inputActive = flag;
    }

    public void LockInput()
    {
        // 入力停止
        inputLocked = true;
        // Locking also turns input off at once.
        inputActive = false;
    }

    public void UnlockInput()
    {
        // ロック解除
        inputLocked = false;
    }

    // 外部から入力進行度をリセット（タイムオーバー時など）
    public void ResetInputProgress()
    {
        // Restores every command not cooling down and clears their progress and the input display.
        ReactivateReadyCommands();
    }

    // 入力取得 (WASDまたは方向キー)
    private Direction? GetCurrentInput()
    {
        // Checks run in the order up, down, left, right, so only the first of several keys pressed
        // in the same frame is used.
        if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W)) return Direction.Up;
        if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S)) return Direction.Down;
        if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A)) return Direction.Left;
        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D)) return Direction.Right;
        return null;
    }

    public bool CheckAnyKey()
    {
        // True only when one of the eight direction keys went down this frame.
        return GetCurrentInput() != null;
    }
}
