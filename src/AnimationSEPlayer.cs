/*
 * Plays a named sound effect through Naninovel's audio manager when an animation event calls
 * PlaySE. It returns with a warning on an empty name, an uninitialized engine or a missing audio
 * manager.
 */
using Naninovel;
using UnityEngine;

// アニメーションイベントから呼び出して、AudioManagerでSEを再生するためのヘルパークラス
public class AnimationSEPlayer : MonoBehaviour
{
    // アニメーションイベント定義可にする
    public async void PlaySE(string seName)
    {
        if (string.IsNullOrEmpty(seName))
        {
            Debug.LogWarning("[AnimationSEPlayer] SE名が空です");
            return;
        }

        if (!Engine.Initialized)
        {
            Debug.LogWarning("[AnimationSEPlayer] Naninovelエンジンが未初期化です");
            return;
        }

        var audioManager = Engine.GetService<IAudioManager>();
        if (audioManager is null)
        {
            Debug.LogWarning("[AnimationSEPlayer] AudioManagerが取得できません");
            return;
        }

        // The method is async void, so its caller gets control back here without waiting for
        // playback.
        await audioManager.PlaySfxAsync(seName);
    }
}
