/*
 * Stores titles per category, each with a threshold and a score, and picks the highest title a
 * value reaches. TitleDataList finds a category by its enum, then GetHighestAchieved scans that
 * category's entries.
 */
using UnityEngine;

/// <summary>
/// 称号エントリ
/// </summary>
[System.Serializable]
public class TitleEntry
{
    [Tooltip("称号名")]
    public string titleName = "";

    [Tooltip("達成に必要な値")]
    public int threshold;

    [Tooltip("達成時に得られるスコア")]
    public int score;

    public override string ToString()
    {
        return string.IsNullOrEmpty(titleName) ? "(未設定)" : titleName;
    }
}

/// <summary>
/// カテゴリ別の称号データ
/// </summary>
[System.Serializable]
public class TitleCategoryData
{
    [Tooltip("カテゴリ名（インスペクタ表示用）")]
    public string name = "";

    [Tooltip("カテゴリ種別")]
    public TitleCategory category;

    [Tooltip("称号エントリのリスト（閾値昇順）")]
    public TitleEntry[] entries;

    /// <summary>
    /// 指定値に達した最上位（閾値最大）の称号を返す
    /// </summary>
    public TitleEntry GetHighestAchieved(int value)
    {
        if (entries == null) return null;
        TitleEntry best = null;
        // Scans every entry and keeps the last one whose threshold the value meets, so the result
        // is the highest title only when entries are in ascending order. With thresholds 10, 20
        // and 30, a value of 25 gives the 20 entry, and a value below 10 gives null.
        for (int i = 0; i < entries.Length; i++)
        {
            if (value >= entries[i].threshold)
            {
                best = entries[i];
            }
        }
        return best;
    }
}

/// <summary>
/// 称号データリストScriptableObject
/// InspectorからWaveの称号を編集して調整可能
/// </summary>
[CreateAssetMenu(fileName = "TitleDataList", menuName = "ScriptableObjects/TitleDataList")]
public class TitleDataList : ScriptableObject
{
    [Header("カテゴリ別称号データ")]
    public TitleCategoryData[] categories;

    /// <summary>
    /// 指定カテゴリのデータを取得
    /// </summary>
    public TitleCategoryData GetCategoryData(TitleCategory category)
    {
        if (categories == null) return null;
        for (int i = 0; i < categories.Length; i++)
        {
            // Returns the first category whose enum matches, or null if none does.
            if (categories[i].category == category)
            {
                return categories[i];
            }
        }
        return null;
    }
}
