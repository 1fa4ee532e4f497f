/*
 * Maps a character's own skill indices, which ComboData.skillIndexSequence uses, to global skill
 * IDs and back. Both lookups scan skillEntries in order, stop at the first match, and on a miss
 * return false with -1. A null or empty skillEntries lets every skill pass CanUseSkill. The same
 * empty setup still makes the index lookups fail, and GetSkillIdsString then reports that all
 * skills are usable.
 */
using UnityEngine;

/// <summary>
/// スキルエントリ：インデックスとスキルIDのペア
/// </summary>
[System.Serializable]
public class SkillEntry
{
    /// <summary>
    /// Need not equal the entry's array position. Combos refer to this value, so editing it changes
    /// which skill a combo step resolves to.
    /// </summary>
    [Tooltip("キャラクター固有のスキルインデックス（コンボ定義で使用）")]
    public int index;

    [Tooltip("スキルID（PlayerCommandのIdと対応）")]
    public int skillId;
}

/// <summary>
/// キャラクター固有の使用可能スキルセットを管理するScriptableObject
/// InspectorからPlayerCommandScriptableObjectのスキルを選択可能
/// </summary>
[CreateAssetMenu(fileName = "CharacterSkillSet", menuName = "ScriptableObjects/CharacterSkillSet")]
public class CharacterSkillSet : ScriptableObject
{
    [Header("キャラクター情報")]
    [Tooltip("このキャラクターの名前（識別用）")]
    public string characterName = "キャラクター";

    [Header("使用可能スキル")]
    [Tooltip("このキャラクターが使用できるスキルのリスト（インデックス＋スキルID）")]
    public SkillEntry[] skillEntries;

    // キャッシュ用（オプション）
    private int[] _cachedSkillIds;

    /// <summary>
    /// 使用可能スキルのIDリスト（読み取り専用、キャッシュ付き）
    /// </summary>
    public int[] availableSkillIds
    {
        get
        {
            // The array is built on the first read, and that same array is returned on every later
            // read.
            if (_cachedSkillIds != null) return _cachedSkillIds;
            // Returns null rather than an empty array when no entries are assigned. Nothing is
            // cached in that case, so entries assigned later are picked up on the next read.
            if (skillEntries == null) return null;
            _cachedSkillIds = new int[skillEntries.Length];
            for (int i = 0; i < skillEntries.Length; i++)
            {
                _cachedSkillIds[i] = skillEntries[i].skillId;
            }
            return _cachedSkillIds;
        }
    }

    /// <summary>
    /// 指定したスキルIDが使用可能かどうか（skillEntriesが空の場合はすべて使用可能）
    /// </summary>
    public bool CanUseSkill(int skillId)
    {
        // An empty list means no restriction: CanUseSkill is true for any ID, so a character with
        // no entries can use every skill.
        if (skillEntries == null || skillEntries.Length == 0) return true;
        for (int i = 0; i < skillEntries.Length; i++)
        {
            if (skillEntries[i].skillId == skillId) return true;
        }
        return false;
    }

    /// <summary>
    /// スキルID→インデックス逆引き
    /// </summary>
    public bool TryGetIndexBySkillId(int skillId, out int skillIndex)
    {
        if (skillEntries != null)
        {
            for (int i = 0; i < skillEntries.Length; i++)
            {
                if (skillEntries[i].skillId == skillId)
                {
                    skillIndex = skillEntries[i].index;
                    return true;
                }
            }
        }
        skillIndex = -1;
        return false;
    }

    /// <summary>
    /// インデックス→スキルID取得
    /// </summary>
    public bool TryGetSkillIdByIndex(int index, out int skillId)
    {
        if (skillEntries != null)
        {
            for (int i = 0; i < skillEntries.Length; i++)
            {
                if (skillEntries[i].index == index)
                {
                    skillId = skillEntries[i].skillId;
                    return true;
                }
            }
        }
        skillId = -1;
        return false;
    }

    /// <summary>
    /// 使用可能スキル数を取得
    /// </summary>
    public int GetAvailableSkillCount()
    {
        return skillEntries?.Length ?? 0;
    }

    /// <summary>
    /// 使用可能スキルIDのリストを取得（availableSkillIdsのラッパー）
    /// </summary>
    public int[] GetAvailableSkillIds()
    {
        return availableSkillIds;
    }
    
    /// <summary>
    /// スキル情報の文字列表現を取得（デバッグ用）
    /// </summary>
    public string GetSkillIdsString()
    {
        // For entries (index 0, id 12) and (index 1, id 7) the result is "[0]=12, [1]=7".
        if (skillEntries == null || skillEntries.Length == 0)
        {
            return "全スキル使用可能";
        }

        string[] pairs = new string[skillEntries.Length];
        for (int i = 0; i < skillEntries.Length; i++)
        {
            pairs[i] = $"[{skillEntries[i].index}]={skillEntries[i].skillId}";
        }
        return string.Join(", ", pairs);
    }
}
