/// <summary>
/// コマンド入力の方向。int値が矢印スプライトの番号になる。
/// 入力列の先頭がDefenceのコマンドは矢印の代わりに詳細ラベルを表示する。
/// </summary>
public enum Direction
{
    Up,
    Down,
    Left,
    Right,
    Defence
}
