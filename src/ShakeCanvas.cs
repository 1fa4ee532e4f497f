/*
 * Shakes the object's local position by a random x and y offset within ±magnitude each frame for
 * duration seconds, then restores it. StartShake records the base position, and it first stops a
 * running shake and restores its position, so repeated hits never drift the resting position.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 被ダメージ時に自身を短時間揺らし、元の位置に戻す
/// </summary>
public class ShakeCanvas : MonoBehaviour
{
    [Header("揺れ設定")]
    [SerializeField] private float duration = 0.2f;
    [SerializeField] private float magnitude = 10f;

    private Coroutine shakeCoroutine;
    private Vector3 basePosition;

    public void StartShake()
    {
        // 揺れの途中なら元の位置に戻してからやり直す
        if (shakeCoroutine != null)
        {
            StopCoroutine(shakeCoroutine);
            transform.localPosition = basePosition;
        }
        basePosition = transform.localPosition;
        shakeCoroutine = StartCoroutine(Shake());
    }

    private IEnumerator Shake()
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            transform.localPosition = basePosition + new Vector3(
                Random.Range(-magnitude, magnitude),
                Random.Range(-magnitude, magnitude),
                0f);
            elapsed += Time.deltaTime;
            yield return null;
        }
        transform.localPosition = basePosition;
        // Cleared so that the next StartShake skips the stop-and-restore step.
        shakeCoroutine = null;
    }
}
