/*
 * Gates value-flow debug logging behind one static switch that all callers share, and prefixes
 * each message that passes.
 */
using UnityEngine;

/// <summary>
/// 攻撃値・防御値の流れを追うデバッグログの切り替え（既定はオフ）
/// </summary>
public static class BattleDebugLogController
{
    public static bool IsValueFlowLogEnabled { get; set; } = false;

    public static void LogValueFlow(string message)
    {
        if (!IsValueFlowLogEnabled) return;
        Debug.Log("[ValueFlow] " + message);
    }
}
