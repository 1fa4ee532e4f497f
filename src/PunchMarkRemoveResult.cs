/*
 * Describes one removed mark, its world position, scale factor and value, which the controller
 * uses to place and size effects.
 */
using UnityEngine;

/// <summary>
/// マークが消滅する際の情報。
/// エフェクトの位置・スケール調整に使用する。
/// </summary>
public struct PunchMarkRemoveResult
{
    public Vector3 position;
    public float scale;
    public int value;

    public PunchMarkRemoveResult(Vector3 position, float scale, int value)
    {
        this.position = position;
        this.scale = scale;
        this.value = value;
    }
}
