/*
 * Defines per-character combos as ordered sequences of CharacterSkillSet indices, each with an ID
 * and a score. The combos are grouped in an asset that is searched linearly by comboId.
 */
using UnityEngine;

/// <summary>
/// コンボデータ
/// </summary>
[System.Serializable]
public class ComboData
{
    [Tooltip("コンボ名")]
    public string comboName = "";

    [Tooltip("コンボID")]
    public int comboId;

    [Tooltip("コンボ成立時のスコア")]
    public int score;

    /// <summary>
    /// Holds SkillEntry.index values, not skill IDs. CharacterSkillSet.TryGetSkillIdByIndex turns
    /// each one into an ID.
    /// </summary>
    [Tooltip("コンボを構成するスキルインデックスの順序リスト（CharacterSkillSetのindexと対応）")]
    public int[] skillIndexSequence;

    public override string ToString()
    {
        return string.IsNullOrEmpty(comboName) ? "(未設定)" : comboName;
    }
}

/// <summary>
/// コンボデータリストScriptableObject
/// 称号と同じパターンでInspectorからコンボ定義を管理する
/// </summary>
[CreateAssetMenu(fileName = "ComboDataList", menuName = "ScriptableObjects/ComboDataList")]
public class ComboDataList : ScriptableObject
{
    [Header("キャラクター情報")]
    [Tooltip("このコンボリストが属するキャラクター名")]
    public string characterName = "";

    [Header("コンボデータリスト")]
    [Tooltip("登録されているコンボデータの配列")]
    public ComboData[] combos;

    /// <summary>
    /// IDでコンボデータを取得（Naninovel呼び出しなし、単純検索）
    /// </summary>
    public ComboData GetComboById(int id)
    {
        if (combos == null) return null;
        foreach (var combo in combos)
        {
            // Null slots are skipped and the first combo with the ID is returned. No match, or a
            // null array, gives null.
            if (combo != null && combo.comboId == id) return combo;
        }
        return null;
    }

    /// <summary>
    /// 登録されているコンボの数を取得
    /// </summary>
    public int GetComboCount()
    {
        return combos?.Length ?? 0;
    }
}
