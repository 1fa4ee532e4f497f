/*
 * Abstract base for a battle combatant. It tracks HP, per-turn attack and defense totals added by
 * skills, a special gauge that rolls over into up to three stocks, a konjou stock and a same-skill
 * combo count. Initialize must run first: it stores the death callback and character data, resets
 * state and registers with the AnimationEventReceiver. TakeDamage lowers HP, fills the gauge more
 * as HP falls, starts the damage animation and damaged sprite, and calls Die at zero. The
 * animation's end event returns through OnDamageAnimationEnd to restore the normal sprite, and Die
 * can hold the death callback until FlushPendingDeathCallback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// 戦闘キャラクターの基底クラス
/// 使用スキルによるステータス累積・攻撃システム、体力システム、技ゲージ、根性ストックなどを管理
/// ダメージ処理やアニメーション制御を担当
/// 
/// HIT時のダメージ) = (基礎ダメージ) +  (キルスキルによる累積ダメージ) - (相手の防御スキルによる累積回避ダメージ) 
/// </summary>
public abstract class BattleCharacterBase : MonoBehaviour
{
    [Header("ステータス")]
    [SerializeField] protected int currentHP = 50;
    /// <summary>
    /// Not serialized; set from character data in Initialize or by SetMaxHP, and used as the
    /// divisor of every HP ratio.
    /// </summary>
    protected int maxHP = 50;
    [SerializeField] protected int accumulatedAttack = 0;  // 攻撃スキルから累積された値
    [SerializeField] protected int accumulatedDefense = 0; // 防御スキルから累積された値

    // 技ゲージ☆＝☆
    [Header("必殺技ゲージシステム")]
    protected int specialGaugeValue = 0; // 技ゲージ値 (0-100)
    /// <summary>
    /// Filled when IncreaseSpecialGauge rolls the value past 100; while 3 stocks are held, the
    /// value stays pinned at 100.
    /// </summary>
    protected int specialGaugeStock = 0; // ストック数 (0-3)
    protected const int SPECIAL_GAUGE_MAX = 100;
    protected const int SPECIAL_GAUGE_STOCK_MAX = 3;

    [Header("根性ストックシステム（敵専用）")]
    protected int konjouStock = 0; // 根性ストック（戦闘開始時に敵ごとに設定）
    /// <summary>
    /// SetKonjouStock clamps to this; Initialize copies characterData.konjouStock as it is.
    /// </summary>
    protected const int KONJOU_STOCK_MAX = 2; // 根性ストック最大値

    // 必殺技ストックが初めて1になった時に呼び出されるイベント
    public event Action OnFirstSpecialStockGained;

    // ダメージエフェクト
    protected float damageTime = 0f;
    /// <summary>
    /// UpdateDamageEffect clears isDamaging once damageTime has accumulated this many seconds of
    /// deltaTime.
    /// </summary>
    protected float damageTimeMax = 1.0f; // ダメージ表示時間
    protected bool isDamaging = false;

    [Header("コンボシステム")]
    protected CommandType? lastSkillType = null;
    /// <summary>
    /// Counts consecutive uses of the same skill type from 1 up to COMBO_MAX; it is 0 only before
    /// any typed skill or after ResetCombo.
    /// </summary>
    protected int comboCount = 0;
    protected const int COMBO_MAX = 99;

    [Header("UI参照")]
    [SerializeField] protected HpGuage hpGuage;
    [SerializeField] protected Animator animator;
    [SerializeField] protected Image characterImage;
    [SerializeField] protected AnimationEventReceiver animationEventReceiver;
    [Header("エフェクト")]
    [SerializeField] protected HitEffectController effect;
    [SerializeField] protected ShakeCanvas shake;
    [SerializeField] protected SfxPlayControll sfxPlay;
    
    [Header("状態管理")]
    protected bool isDead = false;
    protected bool deferDeathCallback = false; // 死亡コールバックの発火を Die 時に行わず、FlushPendingDeathCallback で外部制御（FINISH 演出待ち用）
    /// <summary>
    /// Set by Die while deferral is on; FlushPendingDeathCallback clears it and then invokes
    /// onDeathAction.
    /// </summary>
    protected bool pendingDeathCallback = false;
    protected Action onDeathAction;

    // 統計用コールバック
    protected Action<int> onDamageDealtCallback;
    protected Action<int> onDamageReceivedCallback;
    protected Action<int> onComboUpdateCallback;
    protected Action onSkillUsedCallback;

    // 現在のキャラクターデータ（スプライト切り替え用）
    protected BattleCharacterData currentCharacterData;

    // HP状態のしきい値定数
    protected const float LOW_HP_THRESHOLD = 0.5f; // 50%以下で低HP状態
    /// <summary>
    /// Three-stage sprite bands: above 0.5 is high, above 0.01 is middle, otherwise low. For
    /// example, 1 HP out of 50 is 0.02, which is still middle.
    /// </summary>
    protected const float THREE_STAGE_HIGH_THRESHOLD = 0.5f; // 3段階設定：50%超で高HP状態
    protected const float THREE_STAGE_LOW_THRESHOLD = 0.01f; // 3段階設定：1%以下で極低HP状態

    /// <summary>
    /// キャラクターを初期化
    /// </summary>
    /// <param name="deathCallback">死亡時に呼ばれるコールバック</param>
    /// <param name="characterData">キャラクターデータ（画像・HP情報）</param>
    public virtual void Initialize(Action deathCallback, BattleCharacterData characterData)
    {
        // Stored before the null check, so a null characterData clears any earlier data, which
        // stops sprite updates, and leaves maxHP and konjouStock at their previous values.
        onDeathAction = deathCallback;
        currentCharacterData = characterData;

        // キャラクターデータからHPやストックを設定
        if (characterData != null)
        {
            maxHP = characterData.maxHP;
            konjouStock = characterData.konjouStock;

            // 初期画像を適用
            if (characterImage != null && characterData.normalSprite != null)
            {
                // Only the initial normal sprite is set here; later changes go through
                // UpdateCharacterSprite.
                SetSpriteWithFit(characterData.normalSprite);
            }

            Debug.Log($"[Initialize] {gameObject.name} - {characterData.characterName} 設定完了: maxHP={maxHP}, konjouStock={konjouStock}");
        }
        else
        {
            Debug.LogWarning($"[Initialize] {gameObject.name} - キャラクターデータがnullです");
        }

        // Runs after maxHP is set, so HP starts full; combo count and last skill type are not
        // reset here.
        currentHP = maxHP;
        accumulatedAttack = 0;
        accumulatedDefense = 0;
        specialGaugeValue = 0;
        specialGaugeStock = 0;
        isDead = false;
        deferDeathCallback = false;
        pendingDeathCallback = false;

        if (hpGuage != null)
        {
            hpGuage.SetParam(1.0f);
        }

        // AnimationEventReceiverにこのキャラクターを登録
        if (animationEventReceiver != null)
        {
            // Lets the damage-end animation event on the receiver reach this character's
            // OnDamageAnimationEnd.
            animationEventReceiver.RegisterCharacter(this);
            Debug.Log($"[Initialize] {gameObject.name} - AnimationEventReceiverに登録完了");
        }
        else
        {
            Debug.LogWarning($"[Initialize] {gameObject.name} - AnimationEventReceiverが設定されていません");
        }
    }

    /// <summary>
    /// 統計用コールバックを登録
    /// </summary>
    public void SetStatisticsCallbacks(Action<int> damageDealt, Action<int> damageReceived,
        Action<int> comboUpdate, Action skillUsed)
    {
        // Each call replaces all four; every invoke uses ?., so passing null disables that
        // statistic.
        onDamageDealtCallback = damageDealt;
        onDamageReceivedCallback = damageReceived;
        onComboUpdateCallback = comboUpdate;
        onSkillUsedCallback = skillUsed;
    }

    /// <summary>
    /// スキルを使用して攻撃値・防御値を累積（コンボ対応）
    /// </summary>
    /// <param name="attackValue">上乗せする攻撃値</param>
    /// <param name="defenseValue">上乗せする防御値</param>
    /// <param name="skillType">使用するスキルタイプ（コンボ計算用）</param>
    public virtual void AccumulateSkillValues(int attackValue, int defenseValue, int gaugeGain = 50, CommandType? skillType = null)
    {
        // A dead character accumulates nothing and gains no gauge.
        if (isDead) return;

        BattleDebugLogController.LogValueFlow(
            $"{gameObject.name}.AccumulateSkillValues IN " +
            $"add={attackValue}/{defenseValue}, accumulatedBefore={accumulatedAttack}/{accumulatedDefense}, " +
            $"skillType={(skillType.HasValue ? skillType.Value.ToString() : "None")}" );

        // Stays 1 when no skill type is given; the combo only feeds the log and the combo
        // callback.
        int combo = 1;

        // Only typed skills advance the combo; an untyped call leaves comboCount and lastSkillType
        // as they are.
        if (skillType.HasValue)
        {
            // コンボ更新（同じスキルが続けば増加）
            combo = UpdateCombo(skillType.Value);

            // コンボボーナスを計算
            float comboBonus = CalculateComboBonus(combo);

            // コンボは表示のための情報収集としてのみ使用（数値には影響しない）

            // コールバックを呼び出し
            onComboUpdateCallback?.Invoke(combo);

            Debug.Log($"[スキル累積] {gameObject.name} - タイプ:{skillType.Value}, コンボ:{combo}, 攻撃:+{attackValue}, 防御:+{defenseValue}");
        }
        else
        {
            Debug.Log($"[スキル累積] {gameObject.name} - 攻撃:+{attackValue}, 防御:+{defenseValue}");
        }

        int oldAttack = accumulatedAttack;
        int oldDefense = accumulatedDefense;
        // Plain sums with no cap or floor, so a negative value lowers the total; they last until
        // ResetAccumulatedValues.
        accumulatedAttack += attackValue;
        accumulatedDefense += defenseValue;

        Debug.Log($"[累積値更新] {gameObject.name} - 攻撃:{oldAttack}→{accumulatedAttack}, 防御:{oldDefense}→{accumulatedDefense}");

        BattleDebugLogController.LogValueFlow(
            $"{gameObject.name}.AccumulateSkillValues OUT " +
            $"add={attackValue}/{defenseValue}, old={oldAttack}/{oldDefense}, " +
            $"accumulatedAfter={accumulatedAttack}/{accumulatedDefense}");

        // 統計記録：スキル使用回数
        onSkillUsedCallback?.Invoke();

        // 必殺技ゲージ増加
        IncreaseSpecialGauge(gaugeGain);
    }

    /// <summary>
    /// 現在の累積攻撃値を取得
    /// </summary>
    public int GetAccumulatedAttack()
    {
        return accumulatedAttack;
    }

    /// <summary>
    /// 現在の累積防御値を取得
    /// </summary>
    public int GetAccumulatedDefense()
    {
        return accumulatedDefense;
    }

    /// <summary>
    /// 現在のHP値を取得
    /// </summary>
    public int GetCurrentHP()
    {
        return currentHP;
    }

    /// <summary>
    /// 最大HP値を取得
    /// </summary>
    public int GetMaxHP()
    {
        return maxHP;
    }

    /// <summary>
    /// HP割合を取得（0.0 ~ 1.0）
    /// </summary>
    public float GetHPRatio()
    {
        // Returns 0 for a maxHP of zero or less instead of dividing.
        if (maxHP <= 0) return 0f;
        return (float)currentHP / maxHP;
    }

    /// <summary>
    /// 最大HPを設定（試合ごとに変更可能）
    /// </summary>
    public virtual void SetMaxHP(int hp)
    {
        // Also refills HP and shows the gauge full, so calling it mid-battle heals the character.
        maxHP = hp;
        currentHP = hp; // HP も最大値で初期化
        if (hpGuage != null)
        {
            hpGuage.SetParam(1.0f);
        }
        Debug.Log($"[SetMaxHP] {gameObject.name} - maxHP設定: {maxHP}");
    }

    /// <summary>
    /// ダメージを受ける
    /// </summary>
    /// <param name="damage">受けるダメージ量</param>
    public virtual void TakeDamage(int damage)
    {
        // Ignored after death, so there is no gauge gain, no effect and no second Die.
        if (isDead) return;

        int oldHP = currentHP;
        currentHP -= damage;
        // Clamped at 0 so overkill damage does not push the ratio below zero.
        if (currentHP < 0) currentHP = 0;

        Debug.Log($"[TakeDamage] {gameObject.name} - ダメージ:{damage}, HP:{oldHP}→{currentHP}");

        // HP割合を計算して通知
        float hpRatio = (float)currentHP / maxHP;

        // HPを更新
        if (hpGuage != null)
        {
            hpGuage.SetParam(hpRatio);
        }

        // ゲージ増加量: [0.5 + 1.5 × (1 - 現HP / 最大HP)] × 被ダメージ量
        // 現在HPが減るほど乗数が大きくなり、受けたダメージが与える技ゲージに反映される
        float multiplier = 0.5f + 1.5f * (1f - hpRatio);
        // Example: maxHP 50, HP falls from 45 to 25, ratio 0.5, multiplier 0.5 + 1.5 × 0.5 = 1.25,
        // so 20 damage gives RoundToInt(25) = 25 gauge. The multiplier is 0.5 at full HP and 2.0
        // at zero HP.
        int gaugeGain = Mathf.RoundToInt(damage * multiplier);
        IncreaseSpecialGauge(gaugeGain);

        // ダメージエフェクト開始
        isDamaging = true;
        // Restarts the timer on every hit, so rapid hits extend the damage state.
        damageTime = 0f;

        // ダメージアニメーション再生
        if (animator != null)
        {
            animator.SetTrigger("Damage");
        }

        // Shows the damaged sprite for the new HP band; OnDamageAnimationEnd switches back to the
        // normal one.
        UpdateCharacterSprite(true);

        //エフェクト
        if(effect!=null) effect.Play();

        //シェイク
        if(shake!=null) shake.StartShake();

        // Die runs after the animation, sprite, effect and shake, so the final hit still plays
        // them.
        if (currentHP <= 0)
        {
            Debug.Log($"[TakeDamage] {gameObject.name} - HP 0 → Die()呼び出し");
            Die();
        }
    }

    /// <summary>
    /// HP回復
    /// </summary>
    public virtual void RecoverHP(int amount)
    {
        if (isDead) return;

        currentHP += amount;
        // Capped at maxHP, so any healing beyond it is discarded.
        if (currentHP > maxHP) currentHP = maxHP;

        // HP割合を計算して通知
        float hpRatio = (float)currentHP / maxHP;

        // HPを更新
        if (hpGuage != null)
        {
            hpGuage.SetParam(hpRatio);
        }
    }

    /// <summary>
    /// ダメージエフェクトの更新（Update内で呼ぶ）
    /// </summary>
    protected virtual void UpdateDamageEffect()
    {
        if (isDamaging)
        {
            // Advances only when a subclass calls this each frame; isDamaging turns false after
            // damageTimeMax seconds.
            damageTime += Time.deltaTime;

            if (damageTime >= damageTimeMax)
            {
                isDamaging = false;
            }
        }
    }

    /// <summary>
    /// 死亡処理
    /// </summary>
    protected virtual void Die()
    {
        // A second call does nothing while isDead stays true, so the callback cannot fire twice
        // from here.
        if (isDead) return;
        Debug.Log($"[Die] {gameObject.name} - 死亡処理開始");
        isDead = true;

        // 演出終了まで発火を遅らせたい場合は保留してMediatorから後で呼ぶ
        if (deferDeathCallback)
        {
            // The callback is held and nothing else happens here; the caller must later call
            // FlushPendingDeathCallback.
            pendingDeathCallback = true;
            Debug.Log($"[Die] {gameObject.name} - onDeathAction を遅延発火モードで保留");
            return;
        }

        onDeathAction?.Invoke();
    }

    /// <summary>
    /// 死亡コールバックの遅延発火を切り替える（FINISH 演出中は true）
    /// </summary>
    public void SetDeferDeathCallback(bool defer)
    {
        // Must be set before the lethal hit; turning it off later does not fire a callback that is
        // already pending.
        deferDeathCallback = defer;
    }

    /// <summary>
    /// 保留中の死亡コールバックを発火する
    /// </summary>
    public void FlushPendingDeathCallback()
    {
        // Nothing happens without a pending death; the flag is cleared before invoking, so a
        // nested call cannot fire the callback twice.
        if (!pendingDeathCallback) return;
        pendingDeathCallback = false;
        Debug.Log($"[FlushPendingDeathCallback] {gameObject.name} - 保留中の onDeathAction を発火");
        onDeathAction?.Invoke();
    }

    /// <summary>
    /// ターン終了時の累積値リセット
    /// </summary>
    public virtual void ResetAccumulatedValues()
    {
        Debug.Log($"[累積値リセット] {gameObject.name} - 攻撃:{accumulatedAttack}→0, 防御:{accumulatedDefense}→0");
        BattleDebugLogController.LogValueFlow(
            $"{gameObject.name}.ResetAccumulatedValues accumulatedBefore={accumulatedAttack}/{accumulatedDefense}");
        // Only the per-turn totals are cleared; gauge, stocks and combo carry over.
        accumulatedAttack = 0;
        accumulatedDefense = 0;
    }

    #region 必殺技ゲージシステム

    /// <summary>
    /// 必殺技ゲージを増加（自分がスキルを発動したり、攻撃を受けたりしたときに）
    /// </summary>
    public virtual void IncreaseSpecialGauge(int amount)
    {
        if (isDead) return;

        // At 3 stocks the gauge is shown full and any further gain is discarded.
        if (specialGaugeStock >= SPECIAL_GAUGE_STOCK_MAX)
        {
            specialGaugeValue = SPECIAL_GAUGE_MAX;
            return;
        }

        specialGaugeValue += amount;

        // Rolls overflow into stocks. For example, value 80 with 1 stock plus 150 gives 230, then
        // 130 with 2 stocks, then 30 with 3 stocks, which the check below pins to 100.
        while (specialGaugeValue >= SPECIAL_GAUGE_MAX && specialGaugeStock < SPECIAL_GAUGE_STOCK_MAX)
        {
            specialGaugeValue -= SPECIAL_GAUGE_MAX;
            specialGaugeStock++;

            // ストックが1になったタイミングでイベントを発火
            // 一発必殺技の発動イベント送信
            if (specialGaugeStock == 1)
            {
                // Fires on each rise from 0 to 1 stock, so it can fire again after the stocks are
                // spent back to 0.
                OnFirstSpecialStockGained?.Invoke();
            }
        }

        if (specialGaugeStock >= SPECIAL_GAUGE_STOCK_MAX)
        {
            specialGaugeValue = SPECIAL_GAUGE_MAX;
        }
    }

    /// <summary>
    /// 必殺技を使用可能かチェック
    /// </summary>
    public virtual bool CanUseSpecial(int cost)
    {
        // Compares whole stocks, not the 0-100 value.
        return specialGaugeStock >= cost;
    }

    /// <summary>
    /// 必殺技ゲージを消費
    /// </summary>
    public virtual bool ConsumeSpecialGauge(int cost)
    {
        if (!CanUseSpecial(cost)) return false;

        // Example: 3 stocks with the value pinned at 100 and a cost of 1 leave 2 stocks and a
        // value of 0, so the pinned 100 does not count as progress; below max the partial value is
        // kept.
        bool wasMax = specialGaugeStock >= SPECIAL_GAUGE_STOCK_MAX;
        specialGaugeStock -= cost;

        // MAXから消費した場合、ゲージ値を0にリセット
        if (wasMax && specialGaugeStock < SPECIAL_GAUGE_STOCK_MAX)
        {
            specialGaugeValue = 0;
        }

        return true;
    }

    /// <summary>
    /// 現在の必殺技ゲージストック数を取得
    /// </summary>
    public int GetSpecialGaugeStock()
    {
        return specialGaugeStock;
    }

    /// <summary>
    /// 現在の必殺技ゲージ値を取得 (0-100)
    /// </summary>
    public int GetSpecialGaugeValue()
    {
        return specialGaugeValue;
    }

    /// <summary>
    /// 必殺技ゲージの進捗割合を取得（0.0 ~ 1.0）
    /// </summary>
    public float GetSpecialGaugeRatio()
    {
        // Reaches 1.0 only with full stocks, because below that the value is always rolled back
        // under 100.
        return (float)specialGaugeValue / SPECIAL_GAUGE_MAX;
    }

    #endregion

    #region 根性ストックシステム（敵専用）

    /// <summary>
    /// 根性ストックを設定（敵キャラクター用）
    /// </summary>
    public virtual void SetKonjouStock(int stock)
    {
        // Clamped to the range 0 to 2.
        konjouStock = Mathf.Clamp(stock, 0, KONJOU_STOCK_MAX);
    }

    /// <summary>
    /// 現在の根性ストック数を取得
    /// </summary>
    public int GetKonjouStock()
    {
        return konjouStock;
    }

    /// <summary>
    /// HP0になった時に根性で耐えられるかチェック
    /// </summary>
    protected virtual bool TryReviveWithKonjou()
    {
        Debug.Log($"[TryReviveWithKonjou] {gameObject.name} - 現在の根性ストック:{konjouStock}");

        if (konjouStock > 0)
        {
            // Spends one stock and revives at maxHP / 2 with integer division, so 51 gives 25;
            // clearing isDead lets damage apply again.
            konjouStock--;
            int oldHP = currentHP;
            currentHP = maxHP / 2; // HP半分で復活
            isDead = false;

            Debug.Log($"[根性復活成功] {gameObject.name} - HP:{oldHP}→{currentHP}, 残り根性ストック:{konjouStock}");

            if (hpGuage != null)
            {
                // The gauge shows the fixed 0.5 constant, not a ratio computed from the new
                // currentHP.
                hpGuage.SetParam(LOW_HP_THRESHOLD);
            }

            return true;
        }

        Debug.Log($"[根性復活失敗] {gameObject.name} - 根性ストックなし");
        return false;
    }

    #endregion

    #region コンボシステム

    /// <summary>
    /// コンボを更新（スキルタイプが変わったら1にリセット、同じなら+1）
    /// </summary>
    protected virtual int UpdateCombo(CommandType skillType)
    {
        // The same type as last time adds 1, up to 99; any other type, or the first typed skill,
        // restarts at 1, so A, A, B gives 1, 2, 1.
        if (lastSkillType.HasValue && lastSkillType.Value == skillType)
        {
            comboCount = Mathf.Min(comboCount + 1, COMBO_MAX);
        }
        else
        {
            comboCount = 1;
        }

        lastSkillType = skillType;
        return comboCount;
    }

    /// <summary>
    /// コンボをリセット
    /// </summary>
    public virtual void ResetCombo()
    {
        // 0 means no combo; the next typed skill starts again at 1.
        comboCount = 0;
        lastSkillType = null;
    }

    /// <summary>
    /// 現在のコンボ数を取得
    /// </summary>
    public int GetComboCount()
    {
        return comboCount;
    }

    /// <summary>
    /// コンボ修正係数を計算（コンボが増えるほど高くなる、上限200%）
    /// </summary>
    protected virtual float CalculateComboBonus(int combo)
    {
        if (combo <= 1) return 1.0f;
        // Adds 0.1 per combo beyond the first, capped at 2.0: combo 5 gives 1.4, and combo 11 or
        // more gives 2.0.
        return Mathf.Min(1.0f + (combo - 1) * 0.1f, 2.0f);
    }

    #endregion

    /// <summary>
    /// ゲームオーバー時の処理
    /// </summary>
    public virtual void GameOver()
    {
        // Marks the character dead without Die, so no death callback fires, and later damage,
        // recovery and gauge gains are ignored.
        isDead = true;
    }

    /// <summary>
    /// 死亡状態を取得
    /// </summary>
    public bool IsDead()
    {
        return isDead;
    }

    #region アニメーションイベント (OnDamageAnimationEnd)

    public void OnDamageAnimationEnd()
    {
        Debug.Log($"[OnDamageAnimationEnd] {gameObject.name} - ダメージアニメーション終了");
        // Restores the undamaged sprite for the current HP band when the damage-end event arrives
        // through AnimationEventReceiver.
        UpdateCharacterSprite(false);
    }

    #region 画像切り替えシステム

    /// <summary>
    /// キャラクター画像を更新（HP状態とダメージ状態に応じて）
    /// </summary>
    public void UpdateCharacterSprite(bool isDamaging)
    {
        // Does nothing when no Image is assigned or Initialize has not provided character data.
        if (characterImage == null || currentCharacterData == null) return;

        // 現在のHP割合を計算
        float hpRatio = GetHPRatio();

        // キャラクター固有のスプライト選択ロジック
        Sprite spriteToUse = GetCharacterSprite(hpRatio, isDamaging);

        // A null sprite for the chosen band leaves the current image unchanged.
        if (spriteToUse != null)
        {
            SetSpriteWithFit(spriteToUse);
            Debug.Log($"[UpdateCharacterSprite] {gameObject.name} - HP率={hpRatio:F2}, ダメージ中={isDamaging}");
        }
    }

    /// <summary>
    /// 画像を差し替えて、縦横の伸びを防ぐためにネイティブサイズに合わせる
    /// </summary>
    protected void SetSpriteWithFit(Sprite sprite)
    {
        if (characterImage == null || sprite == null) return;

        characterImage.sprite = sprite;
        // Resizes the Image to the sprite's own pixel size so sprites of different proportions are
        // not stretched.
        characterImage.SetNativeSize();
    }

    /// <summary>
    /// HP状態とダメージ状態に応じてスプライトを選択
    /// 3段階設定の優先度: middleHpNormalSprite/middleHpDamageSprite → lowHpNormalSprite/lowHpDamageSprite → lowHpSprite/damageSprite（元の）
    /// </summary>
    protected Sprite GetCharacterSprite(float hpRatio, bool isDamaging)
    {
        // Three stages need both middle sprites; without them, the two-stage rules apply even when
        // the flag is set.
        if (currentCharacterData == null) return null;

        // 3段階設定が有効な場合
        if (currentCharacterData.useThreeStageHpSprite &&
            currentCharacterData.middleHpNormalSprite != null &&
            currentCharacterData.middleHpDamageSprite != null)
        {
            // 50%超：高HP状態
            if (hpRatio > THREE_STAGE_HIGH_THRESHOLD)
            {
                // The high band reuses the normal and damage sprites of the two-stage setup.
                return isDamaging ? currentCharacterData.damageSprite : currentCharacterData.normalSprite;
            }
            // 1%超@50%以下：中HP状態（3段階設定）
            else if (hpRatio > THREE_STAGE_LOW_THRESHOLD)
            {
                return isDamaging ? currentCharacterData.middleHpDamageSprite : currentCharacterData.middleHpNormalSprite;
            }
            // 1%以下：低HP状態（3段階設定）
            else
            {
                return isDamaging ? currentCharacterData.lowHpDamageSprite : currentCharacterData.lowHpNormalSprite;
            }
        }

        // 2段階設定（元の仕様）
        bool isLowHp = hpRatio <= LOW_HP_THRESHOLD;

        // Two stages split at 0.5 inclusive, so exactly half HP already counts as low.
        if (isDamaging)
        {
            return isLowHp ? currentCharacterData.lowHpDamageSprite : currentCharacterData.damageSprite;
        }
        else
        {
            return isLowHp ? currentCharacterData.lowHpNormalSprite : currentCharacterData.normalSprite;
        }
    }

    #endregion

    #endregion
}
