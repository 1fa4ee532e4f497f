/// <summary>
/// コンボ評価結果
/// ComboDataの評価ロジックから算出される結果
/// </summary>
public class ComboResult
{
    public ComboData comboData;      // 該当するコンボデータ（条件を満たすもの）
    public int completionCount;      // 完成数（条件を満たした回数）

    /// <summary>
    /// 合計得点 = 完成数 × 得点
    /// </summary>
    public int TotalScore => comboData.score * completionCount;
}
