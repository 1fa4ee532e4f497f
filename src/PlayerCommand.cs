using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// プレイヤーが使用できるコマンドのデータ定義
/// </summary>
[Serializable]
public class PlayerCommand
{
    [Header("基本情報")]
    public string title;            // コマンド名
    public int Id;                  // コマンドID
    public CommandType type;        // 攻撃タイプ

    [Header("ステータス")]
    [Range(0, 999)]
    public int attack;              // 攻撃値

    [Range(0, 999)]
    public int defence;             // 防御値

    [Header("必殺技システム")]
    public bool isSpecialMove;      // 必殺技かどうか

    /// <summary>
    /// 必殺技のゲージ消費数（0-3）
    /// 通常技は0、必殺技は1/2/3のいずれか
    /// </summary>
    [Range(0, 3)]
    [Tooltip("必殺技の場合：消費ゲージ数（1/2/3）、通常技の場合：0")]
    public int specialGaugeCost;    // 必殺技ゲージ消費数

    /// <summary>
    /// この技を使用した時にプレイヤーの必殺技ゲージが増加する量
    /// 通常技/必殺技の両方で設定可能
    /// </summary>
    [Range(0, 1000)]
    [Tooltip("この技を使用した時の必殺技ゲージ増加量")]
    public int specialGaugeGain = 50; // 必殺技ゲージ増加量

    [Header("追加効果")]
    [Range(0, 1000)]
    public int hpRecovery;          // HP回復量

    /// <summary>
    /// 入力失敗後、再度この技を使用可能になるまでの時間（秒）
    /// </summary>
    [Range(0, 99.99f)]
    [Tooltip("入力失敗後、再度入力可能になるまでの時間（秒）")]
    public float reuseTime = 3.0f;        // 入力失敗後の再入力可能時間

    [Header("入力シーケンス")]
    public List<Direction> inputSequence;  // 必要なキー入力順序

    /// <summary>
    /// このインスタンスのコピーを返す
    /// </summary>
    public PlayerCommand GetCopy()
    {
        // Member-by-member copy; reference fields such as inputSequence are shared with the
        // source.
        return (PlayerCommand)MemberwiseClone();
    }

    /// <summary>
    /// 現在のゲージ状況でこのコマンドが使用可能かをチェック
    /// </summary>
    /// <param name="availableGaugeStock">現在利用可能なゲージ数（0-3）</param>
    /// <returns>使用可能な場合true</returns>
    public bool CanUse(int availableGaugeStock)
    {
        // 通常技なら常に使用可能
        if (!isSpecialMove) return true;
        
        // 必殺技の場合、ゲージが足りているかチェック
        return availableGaugeStock >= specialGaugeCost;
    }
}
