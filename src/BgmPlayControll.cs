/*
 * Plays and stops Naninovel background music by name from a scene object that is reached through a
 * static instance. Play and Stop each check for a non-empty name, an initialized engine and an
 * available audio service before awaiting the audio manager call. Play logs a warning when a check
 * fails, while Stop returns silently.
 */
using System;
using UnityEngine;
using Naninovel;

/// <summary>
/// Naninovelベース画面用のBGM制御スクリプト
/// Naninovel AudioManagerを直接使用してBGM再生を管理
/// </summary>
public class BgmPlayControll : MonoBehaviour
{
    /// <summary>シングルトンインスタンス</summary>
    public static BgmPlayControll Instance { get; private set; }
    
    /// <summary>
    /// The first instance to wake claims Instance; any later instance only logs a warning and is
    /// not destroyed, so Instance keeps pointing at the first one.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogWarning("[BgmPlayControll] シングルトンが重複しています");
        }
    }
    
    /// <summary>
    /// 指定したBGMを再生
    /// </summary>
    /// <param name="bgmName">BGMのName属性値</param>
    public async void Play(string bgmName)
    {
        if (string.IsNullOrEmpty(bgmName))
        {
            Debug.LogWarning("[BgmPlayControll] BGM名が空です");
            return;
        }
        
        // GetService is only called once the engine reports it is initialized, so a request made
        // during early startup is dropped rather than queued or retried.
        if (!Engine.Initialized)
        {
            Debug.LogWarning("[BgmPlayControll] Naninovelエンジンが未初期化です");
            return;
        }
        
        var audioManager = Engine.GetService<IAudioManager>();
        if (audioManager == null)
        {
            Debug.LogWarning("[BgmPlayControll] AudioManagerが取得できません");
            return;
        }
        
        // BGMを再生（ループあり、フェードインなし）
        await audioManager.PlayBgmAsync(bgmName, 1f, 0f, true);
    }
    
    /// <summary>
    /// 指定したBGMを停止
    /// </summary>
    /// <param name="bgmName">BGMのName属性値</param>
    public async void Stop(string bgmName)
    {
        // Stop uses the same three guards as Play but returns without logging, so a stop request
        // that is skipped leaves no trace in the console.
        if (string.IsNullOrEmpty(bgmName))
        {
            return;
        }
        
        if (!Engine.Initialized)
        {
            return;
        }
        
        var audioManager = Engine.GetService<IAudioManager>();
        if (audioManager == null)
        {
            return;
        }
        
        // BGMを即座に停止
        await audioManager.StopBgmAsync(bgmName, 0f);
    }
}
