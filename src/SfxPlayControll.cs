/*
 * Plays one-shot sound effects through Naninovel's audio service, reached via a static Instance
 * that the first component to wake sets. Play checks the name, then engine initialization, then
 * the service lookup, and at the first failure it logs a warning and returns. Otherwise it awaits
 * PlaySfxAsync at full volume with no fade and no loop.
 */
using UnityEngine;
using Naninovel;

/// <summary>
/// Naninovelベース画面用のSE制御スクリプト
/// Naninovel AudioManagerを直接使用してSEを単発再生する
/// </summary>
public class SfxPlayControll : MonoBehaviour
{
    /// <summary>シングルトンインスタンス</summary>
    public static SfxPlayControll Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // The duplicate stays alive and usable, and Instance keeps pointing at the first
            // component.
            Debug.LogWarning("[SfxPlayControll] シングルトンが重複しています");
        }
    }

    /// <summary>
    /// 指定したSEを再生
    /// </summary>
    /// <param name="sfxName">SEのName属性値</param>
    public async void Play(string sfxName)
    {
        if (string.IsNullOrEmpty(sfxName))
        {
            Debug.LogWarning("[SfxPlayControll] SE名が空です");
            return;
        }

        if (!Engine.Initialized)
        {
            Debug.LogWarning("[SfxPlayControll] Naninovelエンジンが未初期化です");
            return;
        }

        var audioManager = Engine.GetService<IAudioManager>();
        if (audioManager == null)
        {
            Debug.LogWarning("[SfxPlayControll] AudioManagerが取得できません");
            return;
        }

        // SEを単発再生（ループなし、フェードなし）
        await audioManager.PlaySfxAsync(sfxName, 1f, 0f, false);
    }
}
