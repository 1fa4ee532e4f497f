/// <summary>
/// パンチマークが並ぶ向き
/// </summary>
public enum PunchMarkGrowDirection
{
    LeftToRight,
    RightToLeft
}
