/// <summary>
/// 対消滅後に残った攻撃マーク1つ分のヒット情報。
/// damageがダメージ量、scaleが演出の大きさ。
/// </summary>
public struct PunchAttackHit
{
    /// <summary>
    /// AttackEffectController passes this to the hit callback, and a value above 1 picks the large
    /// kakimoji.
    /// </summary>
    public int damage;
    public float scale;

    public PunchAttackHit(int damage, float scale)
    {
        this.damage = damage;
        this.scale = scale;
    }
}
