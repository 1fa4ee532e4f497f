/*
 * Wraps an Inspector-filled array of BattleCharacterData in an asset and finds entries by linear
 * scan. Both lookups skip null slots, return the first match, and give null when nothing matches.
 * A null array is treated as having no characters.
 */
using UnityEngine;

/// <summary>
/// キャラクターデータをまとめて管理するコンテナScriptableObject（ID/名前検索対応）
/// </summary>
[CreateAssetMenu(fileName = "BattleCharacterDataList", menuName = "ScriptableObjects/BattleCharacterDataList")]
public class BattleCharacterDataList : ScriptableObject
{
    [Header("キャラクターデータリスト")]
    [Tooltip("登録されているキャラクターデータの配列")]
    public BattleCharacterData[] characters;

    /// <summary>
    /// IDでキャラクターデータを取得
    /// </summary>
    public BattleCharacterData GetCharacterById(int id)
    {
        if (characters == null)
        {
            Debug.LogWarning("[BattleCharacterDataList] characters配列がnullです");
            return null;
        }

        // The first match wins: if two entries both have ID 3, the one at the lower array index is
        // returned.
        foreach (var character in characters)
        {
            if (character != null && character.characterId == id)
            {
                Debug.Log($"[BattleCharacterDataList] キャラクター発見: ID={id}, Name={character.characterName}");
                return character;
            }
        }

        Debug.LogWarning($"[BattleCharacterDataList] ID={id}のキャラクターが見つかりませんでした");
        return null;
    }
    
    /// <summary>
    /// 名前でキャラクターデータを取得
    /// </summary>
    public BattleCharacterData GetCharacterByName(string name)
    {
        // A null or empty name returns null without logging, unlike a name that isn't found, which
        // logs a warning.
        if (characters == null || string.IsNullOrEmpty(name))
        {
            return null;
        }

        foreach (var character in characters)
        {
            if (character != null && character.characterName == name)
            {
                return character;
            }
        }

        Debug.LogWarning($"[BattleCharacterDataList] 名前='{name}'のキャラクターが見つかりませんでした");
        return null;
    }
    
    /// <summary>
    /// 登録されているキャラクターの数を取得
    /// </summary>
    public int GetCharacterCount()
    {
        // Counts array slots, null ones included, and gives 0 when the array is unassigned.
        return characters?.Length ?? 0;
    }
}
