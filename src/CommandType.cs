/// <summary>
/// スキルの攻撃タイプ。int値がタイプアイコンの番号になり、同じタイプが続くとコンボになる。
/// </summary>
public enum CommandType
{
    Punch,
    Kick,
    Guard,
    Special
}
