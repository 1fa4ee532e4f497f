/*
 * Shows an attack and a defense number in two TextMeshPro labels, keeps the same numbers in
 * currentAttack and currentDefense, and can play the "AttackParam" state on a separate animator
 * for each. Every setter writes the label first, then the field, then starts the animation, with a
 * value-flow debug log before and after. When value-flow logging is on, LateUpdate checks each
 * frame that the label text still matches the stored numbers. It logs each new differing pair
 * once. It also builds a row of skill icons from command ids found in PlayerCommandList.Instance,
 * and tracks them so they can all be destroyed together.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class KougekiChiController : MonoBehaviour
{
    [Header("UI参照")]
    [SerializeField] private TextMeshProUGUI attackText;
    [SerializeField] private TextMeshProUGUI defenseText;
    
    [Header("スキルアイコン表示")]
    [SerializeField] private GameObject commandIconPrefab;
    [SerializeField] private Transform skillIconPanel;
    
    // スキルアイコンのリストを管理
    private List<GameObject> skillIcons = new List<GameObject>();
    
    [SerializeField] private Animator animatorATK;
    [SerializeField] private Animator animatorDef;
    
    private int currentAttack;
    private int currentDefense;
    /// <summary>
    /// Remembers the last mismatching label pair that was logged, so the same mismatch is not
    /// logged again every frame; it is never reset, even after the labels match again.
    /// </summary>
    private string lastLoggedTextPair = "";
    
    private void Awake()
    {
        currentAttack = 0;
        currentDefense = 0;
        // Animations are turned off here so the startup zeroing shows "0" without playing
        // anything.
        SetAttackDefense(0, 0, false, false);
    }

    private void LateUpdate()
    {
        if (!BattleDebugLogController.IsValueFlowLogEnabled)
        {
            return;
        }

        // Example: stored values 5/3 and labels showing "5"/"4" give textPair "5/4", which is
        // logged on the first frame and skipped on later frames while it stays the same.
        string expectedAttack = currentAttack.ToString();
        string expectedDefense = currentDefense.ToString();
        string actualAttack = GetTextValue(attackText);
        string actualDefense = GetTextValue(defenseText);

        // A missing label reads as "null", which never equals a number string, so an unassigned
        // label always counts as a mismatch.
        if (actualAttack == expectedAttack && actualDefense == expectedDefense)
        {
            return;
        }

        string textPair = actualAttack + "/" + actualDefense;
        if (textPair == lastLoggedTextPair)
        {
            return;
        }

        lastLoggedTextPair = textPair;
        BattleDebugLogController.LogValueFlow(
            name
            + ".LateUpdate TEXT_MISMATCH expected="
            + expectedAttack
            + "/"
            + expectedDefense
            + ", actual="
            + actualAttack
            + "/"
            + actualDefense);
    }

    /// <summary>攻撃値と守備値の戦闘数値を同時更新し、従来の再生挙動を維持する</summary>
    public void SetAttackDefense(int attack, int defense)
    {
        // This overload always requests both animations.
        SetAttackDefense(attack, defense, true, true);
    }

    /// <summary>攻撃値と守備値の戦闘数値を同時更新し、指定に従ってアニメーションを再生する</summary>
    public void SetAttackDefense(int attack, int defense, bool playAttackAnimation, bool playDefenseAnimation)
    {
        BattleDebugLogController.LogValueFlow(
            string.Format(
                "{0}.SetAttackDefense IN value={1}/{2}, currentBefore={3}/{4}, textBefore={5}/{6}, play={7}/{8}",
                name,
                attack,
                defense,
                currentAttack,
                currentDefense,
                GetTextValue(attackText),
                GetTextValue(defenseText),
                playAttackAnimation,
                playDefenseAnimation));

        if (attackText != null)
            attackText.text = attack.ToString();

        if (defenseText != null)
            defenseText.text = defense.ToString();

        currentAttack = attack;
        currentDefense = defense;

        // The animator is skipped when its GameObject is inactive in the hierarchy, so Play is
        // never called on a disabled object.
        if (playAttackAnimation
            && animatorATK != null
            && animatorATK.gameObject.activeInHierarchy)
        {
            animatorATK.Play("AttackParam");
        }

        if (playDefenseAnimation
            && animatorDef != null
            && animatorDef.gameObject.activeInHierarchy)
        {
            // The defense animator also plays the state named "AttackParam".
            animatorDef.Play("AttackParam");
        }

        BattleDebugLogController.LogValueFlow(
            string.Format(
                "{0}.SetAttackDefense OUT currentAfter={1}/{2}, textAfter={3}/{4}",
                name,
                currentAttack,
                currentDefense,
                GetTextValue(attackText),
                GetTextValue(defenseText)));
    }

    /// <summary>攻撃値のみを更新する</summary>
    public void SetAttack(int attack)
    {
        BattleDebugLogController.LogValueFlow(
            string.Format(
                "{0}.SetAttack IN value={1}, currentBefore={2}, textBefore={3}",
                name,
                attack,
                currentAttack,
                GetTextValue(attackText)));

        if (attackText != null)
            attackText.text = attack.ToString();

        currentAttack = attack;

        // Unlike the four-argument overload, SetAttack always requests the animation when the
        // animator is active.
        if (animatorATK != null
            && animatorATK.gameObject.activeInHierarchy)
        {
            animatorATK.Play("AttackParam");
        }

        BattleDebugLogController.LogValueFlow(
            string.Format(
                "{0}.SetAttack OUT currentAfter={1}, textAfter={2}",
                name,
                currentAttack,
                GetTextValue(attackText)));
    }

    /// <summary>守備値のみを更新する</summary>
    public void SetDefense(int defense)
    {
        BattleDebugLogController.LogValueFlow(
            string.Format(
                "{0}.SetDefense IN value={1}, currentBefore={2}, textBefore={3}",
                name,
                defense,
                currentDefense,
                GetTextValue(defenseText)));

        if (defenseText != null)
            defenseText.text = defense.ToString();

        currentDefense = defense;

        if (animatorDef != null
            && animatorDef.gameObject.activeInHierarchy)
        {
            animatorDef.Play("AttackParam");
        }

        BattleDebugLogController.LogValueFlow(
            string.Format(
                "{0}.SetDefense OUT currentAfter={1}, textAfter={2}",
                name,
                currentDefense,
                GetTextValue(defenseText)));
    }
    
    // 成功したスキルを追加
    public void AddSuccessfulSkill(int skillId)
    {
        // With no prefab or panel assigned, the call does nothing and logs no warning.
        if (commandIconPrefab == null || skillIconPanel == null)
        {
            return;
        }
        
        PlayerCommandList commandList = PlayerCommandList.Instance;
        if (commandList == null)
        {
            Debug.LogWarning("PlayerCommandList.Instance が null です");
            return;
        }
        
        // ID からコマンドを取得
        PlayerCommand command = FindCommandById(commandList, skillId);
        if (command == null)
        {
            Debug.LogWarning($"スキルID {skillId} が見つかりません");
            return;
        }
        
        // アイコンを生成
        GameObject iconObj = Instantiate(commandIconPrefab, skillIconPanel);
        CommandIconControl iconControl = iconObj.GetComponent<CommandIconControl>();
        if (iconControl != null)
        {
            iconControl.Init(command);
        }
        
        skillIcons.Add(iconObj);
    }
    
    // すべてのスキルアイコンをクリア
    public void ClearSuccessfulSkills()
    {
        // Icons already destroyed elsewhere compare equal to null in Unity and are skipped.
        foreach (GameObject icon in skillIcons)
        {
            if (icon != null)
            {
                Destroy(icon);
            }
        }
        // Destroy only marks each object for removal at the end of the frame, so clearing the list
        // right away is allowed.
        skillIcons.Clear();
    }
    
    // コマンドをIDで検索するヘルパー
    private PlayerCommand FindCommandById(PlayerCommandList commandList, int skillId)
    {
        // Linear search by index. The lowest index with a matching Id wins when ids repeat, and
        // null entries are skipped.
        for (int i = 0; i < commandList.Count; i++)
        {
            PlayerCommand cmd = commandList.GetCommand(i);
            if (cmd != null && cmd.Id == skillId)
            {
                return cmd;
            }
        }
        return null;
    }

    /// <summary>戦闘値の復元診断用にTextMeshProの表示値を取得する</summary>
    private string GetTextValue(TextMeshProUGUI targetText)
    {
        // A missing reference becomes the literal text "null", so logs can tell it apart from an
        // empty label.
        if (targetText == null)
        {
            return "null";
        }

        return targetText.text;
    }
}
