/// <summary>
/// 称号のカテゴリ
/// </summary>
public enum TitleCategory
{
    /// <summary>
    /// The values are implicitly 0 to 5 in this order, so reordering changes their ints.
    /// </summary>
    AttackTotal,
    DefenseTotal,
    ConsecutiveSuccess,
    SpecialMoveCount,
    FailureCount,
    ComboCount
}
