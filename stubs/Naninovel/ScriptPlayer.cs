// Stand-in for Naninovel's script player: remembers which script plays and the auto-play / skip modes.
using System;
using System.Threading.Tasks;

namespace Naninovel
{
    public interface IScriptPlayer
    {
        bool Playing { get; }
        /// <summary>Name of the script started last; null when stopped.</summary>
        string PlayedScriptName { get; }
        bool AutoPlayActive { get; }
        bool SkipActive { get; }
        event Action<bool> OnAutoPlay;
        event Action<bool> OnSkip;
        void SetAutoPlayEnabled(bool enabled);
        void SetSkipEnabled(bool enabled);
        Task PreloadAndPlayAsync(string scriptName);
    }

    internal sealed class ScriptPlayer : IScriptPlayer
    {
        public bool Playing { get; private set; }
        public string PlayedScriptName { get; private set; }
        public bool AutoPlayActive { get; private set; }
        public bool SkipActive { get; private set; }
        public event Action<bool> OnAutoPlay;
        public event Action<bool> OnSkip;

        public void SetAutoPlayEnabled(bool enabled)
        {
            if (AutoPlayActive == enabled) return;
            AutoPlayActive = enabled;
            OnAutoPlay?.Invoke(enabled);
        }

        public void SetSkipEnabled(bool enabled)
        {
            if (SkipActive == enabled) return;
            SkipActive = enabled;
            OnSkip?.Invoke(enabled);
        }

        /// <summary>
        /// This stub only records the name and sets Playing, unlike Naninovel, which loads the
        /// script and starts executing its commands.
        /// </summary>
        public Task PreloadAndPlayAsync(string scriptName)
        {
            UnityEngine.Debug.Log($"[Naninovel] Play script: {scriptName}");
            PlayedScriptName = scriptName;
            Playing = true;
            return Task.CompletedTask;
        }

        internal void Stop()
        {
            Playing = false;
            PlayedScriptName = null;
        }
    }
}
