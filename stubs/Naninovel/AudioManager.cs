// Stand-in for Naninovel's audio manager: logs what it plays or stops and remembers it; no sound.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Naninovel
{
    public interface IAudioManager
    {
        /// <summary>Name of the BGM playing now; null when none.</summary>
        string PlayingBgm { get; }
        /// <summary>Every sound effect played, oldest first.</summary>
        IReadOnlyList<string> PlayedSfx { get; }
        Task PlaySfxAsync(string path, float volume = 1f, float fadeTime = 0f, bool loop = false);
        Task PlayBgmAsync(string path, float volume = 1f, float fadeTime = 0f, bool loop = true);
        Task StopBgmAsync(string path, float fadeTime = 0f);
    }

    internal sealed class AudioManager : IAudioManager
    {
        private readonly List<string> playedSfx = new List<string>();

        public string PlayingBgm { get; private set; }
        public IReadOnlyList<string> PlayedSfx => playedSfx;

        /// <summary>
        /// This stub only logs and records the path, ignoring volume, fade and loop, and plays no
        /// sound, unlike Naninovel, which loads and plays the clip.
        /// </summary>
        public Task PlaySfxAsync(string path, float volume = 1f, float fadeTime = 0f, bool loop = false)
        {
            UnityEngine.Debug.Log($"[Naninovel] Play SFX: {path}");
            playedSfx.Add(path);
            return Task.CompletedTask;
        }

        public Task PlayBgmAsync(string path, float volume = 1f, float fadeTime = 0f, bool loop = true)
        {
            UnityEngine.Debug.Log(FormattableString.Invariant($"[Naninovel] Play BGM: {path} (volume {volume}, fade {fadeTime}s, loop {loop})"));
            PlayingBgm = path;
            return Task.CompletedTask;
        }

        public Task StopBgmAsync(string path, float fadeTime = 0f)
        {
            if (PlayingBgm != path) return Task.CompletedTask;
            UnityEngine.Debug.Log($"[Naninovel] Stop BGM: {path}");
            PlayingBgm = null;
            return Task.CompletedTask;
        }
    }
}
