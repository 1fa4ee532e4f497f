/*
 * The player-side battle character that carries out completed commands. UseCommand spends special
 * gauge, plays the attack sound, adds the command's attack, defence and gauge gain to the base
 * class's accumulated values, applies HP recovery, shows the attack effect for one second and
 * reports the skill ID. It returns false only when paying for a special move fails. GameOver hides
 * the effect and turns command input off.
 */
using System.Collections;
using UnityEngine;

public class PlayerAttackControll : BattleCharacterBase
{
    [Header("エフェクト")]
    [SerializeField]
    private GameObject AttackEffect;  // スキル発動エフェクト
    [SerializeField]
    private GameObject AttackHukidashi;  // 吹き出し

    [Header("コマンドマネージャー")]
    [SerializeField]
    private CommandManager commandManager;  // 入力停止用

    [Header("UI表示")]
    [SerializeField]
    private KougekiChiController kougekichiController;

    private Coroutine hideEffectCoroutine;  // 表示中エフェクトの非表示タイマー

    // ゲーム更新処理
    void Update()
    {
        // The damage effect updates only while the character is alive.
        if (isDead== false)
        {
            UpdateDamageEffect();
        }
    }

    // スキル使用


    public bool UseCommand(PlayerCommand command)
    {
        BattleDebugLogController.LogValueFlow($"PlayerAttackControll.UseCommand IN commandId={command.Id}, title={command.title}, attack={command.attack}, defence={command.defence}, accumulatedBefore={GetAccumulatedAttack()}/{GetAccumulatedDefense()}");
        
        // 必殺技で消費ゲージ量が不足している場合は使用不可
        if (command.isSpecialMove && ConsumeSpecialGauge(command.specialGaugeCost) == false)
        {
            // When gauge payment fails, nothing is accumulated, healed or shown, and the command
            // is reported as unused.
            if (sfxPlay != null)
            {
                sfxPlay.Play("Shippai");
            }
            return false;
        }

        // 攻撃/必殺技SE再生。CharacterDataSOから取得（フォールバック: "Kettei"）
        if (sfxPlay != null && currentCharacterData != null)
        {
            // Special moves and normal skills each take their sound key from the character data.
            string seKey = command.isSpecialMove ? currentCharacterData.specialAttackSfx : currentCharacterData.normalAttackSfx;
            if (!string.IsNullOrEmpty(seKey))
            {
                sfxPlay.Play(seKey);
            }
            else
            {
                // An empty key falls back to the default decision sound.
                sfxPlay.Play("Kettei");
            }
        }
        else if (sfxPlay != null)
        {
            // characterData が未設定の場合はレガシーフォールバック
            sfxPlay.Play("Kettei");
        }

        // 攻撃値/防御値 + 属性付き累積（必殺技は独自ゲージ量を使用）
        AccumulateSkillValues(command.attack, command.defence, command.specialGaugeGain, command.type);
        BattleDebugLogController.LogValueFlow($"PlayerAttackControll.UseCommand AFTER_ACCUMULATE commandId={command.Id}, accumulatedAfter={GetAccumulatedAttack()}/{GetAccumulatedDefense()}");
        
        // スキルごとのHP回復処理
        if (command.hpRecovery > 0)
        {
            // Only positive recovery heals.
            RecoverHP(command.hpRecovery);
        }
        
        // エフェクト表示
        ShowSkillEffect();

        if (kougekichiController != null)
        {
            // Only successful uses reach this call, so failed special moves are never reported.
            kougekichiController.AddSuccessfulSkill(command.Id);
        }

        return true;
    }

    // スキルエフェクト表示
    private void ShowSkillEffect()
    {
        // エフェクト表示
        if (AttackEffect != null)
        {
            AttackEffect.SetActive(true);
            // AttackHukidashi must be assigned whenever AttackEffect is, because only AttackEffect
            // is null-checked.
            AttackHukidashi.SetActive(true);
            // 一定時間後にエフェクトを非表示
            if (hideEffectCoroutine != null) StopCoroutine(hideEffectCoroutine);
            // Restarting the timer keeps the effect visible for one second after the most recent
            // use.
            hideEffectCoroutine = StartCoroutine(HideEffectAfterDelay(1.0f));
        }
    }

    // 指定秒数後にエフェクトを非表示にするコルーチン
    private IEnumerator HideEffectAfterDelay(float delay)
    {
        // A new use before this delay ends stops this timer and starts its own.
        yield return new WaitForSeconds(delay);
        if (AttackEffect != null)
        {
            AttackEffect.SetActive(false);
            AttackHukidashi.SetActive(false);
        }
    }

    // ゲームオーバー処理
    public override void GameOver()
    {
        // Base game-over handling runs before the effect is hidden.
        base.GameOver();
        // エフェクト非表示
        if (AttackEffect != null)
        {
            AttackEffect.SetActive(false);
            AttackHukidashi.SetActive(false);
        }
        // 入力を停止
        if (commandManager != null)
        {
            // This uses SetInputActive(false) rather than LockInput, so a CommandManager pause
            // coroutine that is still waiting can turn input back on when it ends.
            commandManager.SetInputActive(false);
        }
    }
}
