/*
 * Loads a single PlayerCommandList asset from Resources on first access. It hands out copies of
 * commands by ID and the stored originals by list index.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// プレイヤーのコマンドリストScriptableObject
/// </summary>
[CreateAssetMenu(fileName = "PlayerCommandList", menuName = "ScriptableObjects/PlayerCommandList")]
public class PlayerCommandList : ScriptableObject
{
    [Header("コマンドリスト")]
    public List<PlayerCommand> playerCommandList;

    static PlayerCommandList instance;

    /// <summary>
    /// シングルトンインスタンスを取得
    /// Resources.Loadで取得しているのでアセットは"Project/Resources"フォルダ内で
    /// "PlayerCommandList"という名前で作成してください
    /// </summary>
    public static PlayerCommandList Instance
    {
        get
        {
            // Unity's overloaded truth test also treats a destroyed asset as missing, so the asset
            // is loaded again. If no asset is found, Instance stays null.
            if (!instance)
            {
                instance = Resources.Load<PlayerCommandList>("PlayerCommandList");
            }
            return instance;
        }
    }

    /// <summary>
    /// コマンドの総数を取得
    /// </summary>
    public int Count { get { return playerCommandList.Count; } }

    /// <summary>
    /// インデックスからコマンドを取得
    /// </summary>
    public PlayerCommand GetCommand(int index)
    {
        return playerCommandList[index];
    }

    /// <summary>
    /// IDから特定コマンドのコピーを返す
    /// </summary>
    /// <param name="id">コマンドID</param>
    /// <returns>コマンドデータの複製。存在しない場合はnull</returns>
    public PlayerCommand Get(int id)
    {
        // Find returns the first command with the ID, or null if there is none. GetCopy is a
        // memberwise clone, so the copy still shares its inputSequence list with the stored
        // command.
        return playerCommandList.Find(item => item.Id == id)?.GetCopy();
    }
}
