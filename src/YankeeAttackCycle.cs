/*
 * Drives an enemy character that picks and performs skills on its own, on a randomized timer,
 * while it is alive. Each frame, the timer advances unless the character is taking damage or
 * actions are disabled. When the timer passes a randomly drawn interval, ExecuteRandomSkill
 * filters the shared command list by the optional skill set and the special gauge, then picks one
 * command uniformly. It applies that command's values through the base class, notifies the
 * attack-power controller and SkillSucceeded listeners, shows a command panel, and plays sound and
 * effects. On death it first tries a konjou revive before falling through to the base class's
 * death handling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// ヤンキーCPU制御クラス（自動スキル実行）
/// 攻撃タイミングごとに、PlayerCommandListからランダムでスキルを実行する
/// キャラクターごとに使用可能スキルを制限可能（CharacterSkillSet使用時）
/// </summary>
public class YankeeAttackCycle : BattleCharacterBase
{
    /// <summary>
    /// The interval is drawn with the float Random.Range, so any value from min to max can come
    /// out; equal bounds give a fixed period.
    /// </summary>
    [Header("スキル発動タイミング")]
    [SerializeField] private float minSkillInterval = 3.0f;   // スキル発動の最小間隔
    [SerializeField] private float maxSkillInterval = 5.0f;   // スキル発動の最大間隔

    [Header("UI表示")]
    [Header("エフェクト・音響")]
    [SerializeField] private GameObject AttackEffect;          // 攻撃エフェクト用オブジェクト
    [SerializeField] private GameObject AttackHukidashi;       // 攻撃吹き出し用オブジェクト

    /// <summary>
    /// Seconds the timer must reach before the next attempt; it is redrawn only after a skill
    /// actually fires.
    /// </summary>
    private float nextSkillTime;                           // 次にスキルを発動する時間
    private float skillTimer;                              // スキル発動までの経過時間
    /// <summary>
    /// While false, the skill timer does not advance, but damage effects still update.
    /// </summary>
    private bool actionActive = true;                      // アクションが有効かどうか

    [Header("UI表示コントローラー")]
    [SerializeField] private KougekiChiController kougekichiController; // 攻撃力管理（えい！RPG）

    [Header("敵コマンド表示")]
    [SerializeField] private GameObject enemyCommandPanelPrefab;  // 敵コマンド表示用プレハブ
    [SerializeField] private Transform enemyCommandParent;        // 敵コマンド表示の親
    private GameObject currentEnemyCommandPanel;                   // 現在表示中の敵コマンドパネル

    [Header("スキル設定")]
    [SerializeField] private CharacterSkillSet characterSkillSet; // キャラクターごとの使用可能スキル設定
    /// <summary>
    /// Taken from PlayerCommandList.Instance, so the enemy draws from the same command list as the
    /// player.
    /// </summary>
    private PlayerCommandList commandList;                     // プレイヤーコマンドリスト

    /// <summary>スキルが成功した時に発火するイベント（TitleTracker連携用）</summary>
    public event System.Action<PlayerCommand> SkillSucceeded;

    void Start()
    {
        // ランダムなスキル発動時間を設定
        SetNextSkillTime();
        
        // Cached once here; if the singleton does not yet exist at Start, ExecuteRandomSkill keeps
        // returning false.
        commandList = PlayerCommandList.Instance;
        
        // スキルセットの状況をログ出力
        if (characterSkillSet != null)
        {
            Debug.Log($"敵: {characterSkillSet.characterName} - 使用可能スキルID: {characterSkillSet.GetSkillIdsString()}");
        }
        else
        {
            Debug.Log("CharacterSkillSetが設定されていません。全スキルが使用可能です。");
        }
    }

    /// <summary>
    /// キャラクターごとのスキルセットを動的に設定する
    /// ステージスポナーから呼び出される
    /// </summary>
    public void SetCharacterSkillSet(CharacterSkillSet skillSet)
    {
        // The filter in ExecuteRandomSkill reads this field on every attempt, so a new set applies
        // from the next skill, and null lifts all restrictions.
        characterSkillSet = skillSet;
        Debug.Log($"[YankeeAttackCycle] スキルセット設定: {(skillSet != null ? skillSet.name : "null")}");
    }

    void Update()
    {
        // A dead character neither attacks nor updates damage effects.
        if (!isDead)
        {
            // アクションが有効な場合は一定間隔でスキルを発動
            if (actionActive)
            {
                UpdateSkillTimer();
            }
            UpdateDamageEffect();
        }
    }

    public void SetActionActive(bool active)
    {
        actionActive = active;
    }

    // スキル発動タイマーの更新
    private void UpdateSkillTimer()
    {
        // While isDamaging is set, the timer is frozen rather than reset, so counting resumes
        // where it stopped.
        if (!isDamaging)
        {
            skillTimer += Time.deltaTime;

            // If no skill is usable, the timer stays above the threshold, so an attempt repeats
            // every frame until one succeeds, for example once the gauge allows a special.
            if (skillTimer >= nextSkillTime)
            {
                // スキル実行を試行
                if (ExecuteRandomSkill())
                {
                    // スキルが実行された場合のみタイマーをリセット
                    skillTimer = 0f;
                    SetNextSkillTime();
                }
            }
        }
    }

    // ランダムで選ばれたスキルを実行（成功なら true を返す）
    private bool ExecuteRandomSkill()
    {
        if (commandList == null || commandList.Count == 0)
        {
            return false;
        }

        // 使用可能なスキルのリストを作成
        List<PlayerCommand> useableCommands = new List<PlayerCommand>();

        // A command must pass the skill-set filter first; specials must also pass the gauge check,
        // while ordinary commands are always added.
        for (int i = 0; i < commandList.Count; i++)
        {
            PlayerCommand command = commandList.GetCommand(i);

            // スキルセットが設定されている場合、許可されたスキルのみ
            if (characterSkillSet != null && !characterSkillSet.CanUseSkill(command.Id))
            {
                continue;
            }

            // スペシャル技の場合は必殺ゲージをチェック
            if (command.isSpecialMove)
            {
                if (CanUseSpecial(command.specialGaugeCost))
                {
                    useableCommands.Add(command);
                }
            }
            else
            {
                useableCommands.Add(command);
            }
        }

        if (useableCommands.Count > 0)
        {
            // The integer overload excludes the upper bound, so the index runs from 0 to Count -
            // 1; with three candidates, each has a one-in-three chance.
            int randomIndex = Random.Range(0, useableCommands.Count);
            PlayerCommand selectedCommand = useableCommands[randomIndex];
            
            // スペシャル技の場合はゲージを消費
            if (selectedCommand.isSpecialMove)
            {
                // Gauge is spent only for the selected special, after selection, so the filtering
                // step never consumes gauge.
                ConsumeSpecialGauge(selectedCommand.specialGaugeCost);
            }
            
            // Called for every executed skill, special or not, with the command's attack, defence,
            // gauge gain and type.
            AccumulateSkillValues(selectedCommand.attack, selectedCommand.defence, selectedCommand.specialGaugeGain, selectedCommand.type);
            
            // 成功したスキルを攻撃力管理に通知（誰でもチャンス対象）
            if (kougekichiController != null)
            {
                kougekichiController.AddSuccessfulSkill(selectedCommand.Id);
            }

            // TitleTracker連携: スキル成功を通知
            SkillSucceeded?.Invoke(selectedCommand);
            
            // 敵コマンドを表示
            ShowEnemyCommand(selectedCommand);

            // 効果音
            PlaySkillEffects(selectedCommand.isSpecialMove);
            
            return true;
        }
        else
        {
            // スキルが実行されなかった場合は何もしない
            // （プレイヤーに「動いていない」ように見せる）
            return false;
        }
    }

    /// <summary>
    /// 敵が使用したコマンドを表示
    /// </summary>
    private void ShowEnemyCommand(PlayerCommand command)
    {
        // Without both a prefab and a parent, no panel is shown and any earlier panel stays on
        // screen.
        if (enemyCommandPanelPrefab == null || enemyCommandParent == null)
        {
            return;
        }
        
        // 既存のパネルがあれば削除
        if (currentEnemyCommandPanel != null)
        {
            // Only one panel is kept: the previous one is destroyed before its replacement is
            // created.
            Destroy(currentEnemyCommandPanel);
        }
        
        // 新しいパネルを生成
        currentEnemyCommandPanel = Instantiate(enemyCommandPanelPrefab, enemyCommandParent);
        CommandPanelControl panelControl = currentEnemyCommandPanel.GetComponent<CommandPanelControl>();
        if (panelControl != null)
        {
            panelControl.Init(command);
        }
    }
    
    /// <summary>
    /// 現在の敵コマンドパネルをクリア
    /// </summary>
    public void ClearEnemyCommandPanel()
    {
        if (currentEnemyCommandPanel != null)
        {
            Destroy(currentEnemyCommandPanel);
            // Clearing the field keeps later calls from acting on the destroyed panel.
            currentEnemyCommandPanel = null;
        }
    }

    // スキルエフェクトの再生
    private void PlaySkillEffects(bool isSpecialMove = false)
    {
        // キャラクターデータがあれば、キャラごとのSEを使用
        if (sfxPlay != null && currentCharacterData != null)
        {
            // A per-character sound name is chosen by move kind; an empty name falls back to the
            // same two fixed sounds used when no character data is set.
            string seToUse = isSpecialMove ? currentCharacterData.specialAttackSfx : currentCharacterData.normalAttackSfx;
            
            if (!string.IsNullOrEmpty(seToUse))
            {
                // キャラクター固有のSEを再生
                sfxPlay.Play(seToUse);
            }
            else
            {
                // フォールバック: 従来のハードコードSE
                sfxPlay.Play("ChainSaw");
                sfxPlay.Play("Suburi");
            }
        }
        else if (sfxPlay != null)
        {
            // フォールバック: 従来のハードコードSE
            sfxPlay.Play("ChainSaw");
            sfxPlay.Play("Suburi");
        }

        // 攻撃エフェクト用オブジェクトを表示（一定時間経ったら非表示にする）
        if (AttackEffect != null)
        {
            AttackEffect.SetActive(true); // エフェクトオブジェクトを表示
            AttackHukidashi.SetActive(true); // 吹き出し
            // Every skill starts its own hide coroutine, so the effect is hidden one second after
            // each skill fires.
            StartCoroutine(HideAttackEffect()); // 数秒後にエフェクトオブジェクトを非表示にする
        }
    }

    // 攻撃エフェクトオブジェクトを非表示にする処理
    private IEnumerator HideAttackEffect()
    {
        yield return new WaitForSeconds(1.0f); // 指定時間待機（例：1秒後に非表示）
        if (AttackEffect != null)
        {
            AttackEffect.SetActive(false);   // エフェクトオブジェクトを非表示
            AttackHukidashi.SetActive(false); // 吹き出し
        }
    }

    // 次にスキルを発動する時間を設定
    private void SetNextSkillTime()
    {
        nextSkillTime = Random.Range(minSkillInterval, maxSkillInterval);
    }

    // ダメージエフェクトの更新
    protected override void UpdateDamageEffect()
    {
        base.UpdateDamageEffect();
    }
    
    // 死亡アニメーション処理
    protected override void Die()
    {
        Debug.Log($"[Die - YankeeAttackCycle] HP:{currentHP}, 根性ストック:{GetKonjouStock()}");
        
        // 根性スキル判定
        if (TryReviveWithKonjou())
        {
            // 復活成功
            Debug.Log($"[根性復活] ヤンキーが根性で復活！ HP:{currentHP}, 残り根性ストック:{GetKonjouStock()}");
            if (animator != null)
            {
                animator.SetTrigger("Revive"); // 復活アニメーション
            }
            if (sfxPlay != null)
            {
                sfxPlay.Play("Win");
            }
            return; // 実プロジェクトのDie()をスキップ
        }
        else
        {
            // 復活しない（死亡確定）- 通常死亡として担当action.cs等に通知
            Debug.Log("[死亡確定] 根性ストックなし - 通常の死亡処理");
            base.Die();
        }
    }

    // ゲームオーバー処理を追加
    public override void GameOver()
    {
        // Base handling runs first; then the effect and speech bubble are hidden, in case a hide
        // coroutine was still pending.
        base.GameOver();
        
        if (AttackEffect != null)
        {
            AttackEffect.SetActive(false);
            AttackHukidashi.SetActive(false);
        }
    }
}
