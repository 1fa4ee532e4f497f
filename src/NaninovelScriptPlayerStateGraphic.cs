/*
 * Keeps a set of UI Graphics tinted to match one of the script player's two flags, auto-play or
 * skip, chosen by playerState. On enable it looks up the script player service, subscribes to both
 * change events and can snap to the current state at once. Each later change of the observed flag
 * goes through ApplyState, which either sets colors directly or runs a fade coroutine. On disable
 * it unsubscribes and stops any running fade. Configure overwrites the serialized settings, and
 * they only take effect from the next enable.
 */
using System.Collections;
using Naninovel;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Naninovel の ScriptPlayer の AutoPlay / Skip 状態に合わせて Graphic の色を変えます。
/// 戦闘UIの上に置いた Button にも付与できます。
/// </summary>
[DisallowMultipleComponent]
public class NaninovelScriptPlayerStateGraphic : MonoBehaviour
{
    public enum PlayerState
    {
        AutoPlay,
        Skip
    }

    /// <summary>
    /// Selects which player flag drives the color; the handler for the other flag ignores its
    /// events.
    /// </summary>
    [SerializeField] private PlayerState playerState = PlayerState.AutoPlay;
    /// <summary>
    /// When null or empty, ResolveTargets falls back to a Graphic on this same GameObject.
    /// </summary>
    [SerializeField] private Graphic[] targetGraphics;
    [SerializeField] private Color normalColor = Color.white;
    [SerializeField] private Color activeColor = Color.red;
    /// <summary>
    /// Zero or less makes every change instant; the fade runs on unscaled time.
    /// </summary>
    [SerializeField, Min(0f)] private float fadeDuration = 0.1f;
    [SerializeField] private bool applyCurrentStateOnEnable = true;

    private IScriptPlayer scriptPlayer;
    private Coroutine colorTransitionCoroutine;
    /// <summary>
    /// Built lazily on first use and then kept, so a Graphic added to this object later is not
    /// picked up.
    /// </summary>
    private Graphic[] fallbackGraphics;

    /// <summary>
    /// SetActive(true) 前にインスペクタ設定を上書きしたい場合に呼びます。
    /// </summary>
    public void Configure(
        PlayerState observedState,
        Graphic[] graphics,
        Color normal,
        Color active,
        float fade,
        bool applyCurrentState)
    {
        // OnEnable reads these fields, so calling this while already enabled only affects later
        // events until the next enable.
        playerState = observedState;
        targetGraphics = graphics;
        normalColor = normal;
        activeColor = active;
        // Clamped here because the inspector Min attribute does not guard values set from code.
        fadeDuration = Mathf.Max(0f, fade);
        applyCurrentStateOnEnable = applyCurrentState;
    }

    private void OnEnable()
    {
        // Looked up again on every enable, so a service replaced while disabled is picked up.
        scriptPlayer = Engine.GetService<IScriptPlayer>();

        if (scriptPlayer == null)
        {
            // Without the service there are no subscriptions, so the targets are set to
            // normalColor right away and stay that way.
            ApplyState(false, true);
            return;
        }

        scriptPlayer.OnAutoPlay += HandleAutoPlayChanged;
        scriptPlayer.OnSkip += HandleSkipChanged;

        if (applyCurrentStateOnEnable)
        {
            // Instant so the object appears in the right color instead of fading in from whatever
            // it showed before.
            ApplyState(IsObservedStateActive(), true);
        }
    }

    private void OnDisable()
    {
        if (scriptPlayer != null)
        {
            // Removes the same handlers OnEnable added, so enabling again does not
            // double-subscribe.
            scriptPlayer.OnAutoPlay -= HandleAutoPlayChanged;
            scriptPlayer.OnSkip -= HandleSkipChanged;
            scriptPlayer = null;
        }

        if (colorTransitionCoroutine != null)
        {
            // A fade stopped here leaves the targets at whatever blend they had reached.
            StopCoroutine(colorTransitionCoroutine);
            colorTransitionCoroutine = null;
        }
    }

    private void HandleAutoPlayChanged(bool enabled)
    {
        if (playerState == PlayerState.AutoPlay)
        {
            // Live changes are animated, unlike the snap done on enable.
            ApplyState(enabled, false);
        }
    }

    private void HandleSkipChanged(bool enabled)
    {
        if (playerState == PlayerState.Skip)
        {
            ApplyState(enabled, false);
        }
    }

    private bool IsObservedStateActive()
    {
        if (scriptPlayer == null)
        {
            return false;
        }

        // Any value other than AutoPlay is treated as Skip.
        return playerState == PlayerState.AutoPlay
            ? scriptPlayer.AutoPlayActive
            : scriptPlayer.SkipActive;
    }

    private void ApplyState(bool active, bool instant)
    {
        var targetColor = active ? activeColor : normalColor;
        // Stops any running fade first so two coroutines never write the same colors; the new fade
        // starts from the partly blended colors.
        if (colorTransitionCoroutine != null)
        {
            StopCoroutine(colorTransitionCoroutine);
            colorTransitionCoroutine = null;
        }

        // Also covers fadeDuration of zero, which would otherwise make the division below
        // meaningless.
        if (instant || fadeDuration <= 0f)
        {
            SetTargetsColor(targetColor);
            return;
        }

        colorTransitionCoroutine = StartCoroutine(TransitionTargetsColor(targetColor));
    }

    private IEnumerator TransitionTargetsColor(Color targetColor)
    {
        var targets = ResolveTargets();
        if (targets.Length == 0)
        {
            yield break;
        }

        var elapsed = 0f;
        var startColors = new Color[targets.Length];
        for (var i = 0; i < targets.Length; i++)
        {
            // A destroyed target gets a placeholder start color; it is skipped during the blend
            // anyway.
            startColors[i] = targets[i] ? targets[i].color : Color.white;
        }

        while (elapsed < fadeDuration)
        {
            // Unscaled time keeps the fade moving while the time scale is zero. With fadeDuration
            // 0.1 and 0.03-second frames, progress goes 0.3, 0.6, 0.9 and then clamps to 1 at
            // elapsed 0.12, which ends the loop.
            elapsed += Time.unscaledDeltaTime;
            var progress = Mathf.Clamp01(elapsed / fadeDuration);
            for (var i = 0; i < targets.Length; i++)
            {
                if (targets[i])
                {
                    targets[i].color = Color.Lerp(startColors[i], targetColor, progress);
                }
            }
            yield return null;
        }

        // Writes the exact target color in case the last frame's progress stayed below 1.
        SetTargetsColor(targetColor);
        colorTransitionCoroutine = null;
    }

    private void SetTargetsColor(Color color)
    {
        foreach (var target in ResolveTargets())
        {
            if (target)
            {
                target.color = color;
            }
        }
    }

    private Graphic[] ResolveTargets()
    {
        // An explicit list wins even if some of its entries are destroyed; those are skipped at
        // write time.
        if (targetGraphics != null && targetGraphics.Length > 0)
        {
            return targetGraphics;
        }

        if (fallbackGraphics == null)
        {
            var graphic = GetComponent<Graphic>();
            // An empty array rather than null, so callers can loop or check Length without a null
            // test.
            fallbackGraphics = graphic ? new[] { graphic } : new Graphic[0];
        }

        return fallbackGraphics;
    }
}
