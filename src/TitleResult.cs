using UnityEngine;

/// <summary>
/// 称号成立結果を保持するクラス。
/// </summary>
public class TitleResult
{
    /// <summary>称号の種別</summary>
    public TitleCategory category;

    /// <summary>成立した称号データ</summary>
    public TitleEntry titleEntry;

    /// <summary>
    /// 成立した際の実測値
    /// </summary>
    public int achievedValue;

    /// <summary>加算スコア</summary>
    public int Score => titleEntry?.score ?? 0;

    /// <summary>称号名</summary>
    public string TitleName => titleEntry?.titleName ?? "";
}
