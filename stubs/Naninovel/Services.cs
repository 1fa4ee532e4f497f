// Stand-in for Naninovel's input, state and UI managers and its title UI.
using System.Threading.Tasks;

namespace Naninovel
{
    public interface IInputManager
    {
        /// <summary>Whether the engine reacts to player input; true at start.</summary>
        bool ProcessInput { get; set; }
    }

    internal sealed class InputManager : IInputManager
    {
        public bool ProcessInput { get; set; } = true;
    }

    public interface IStateManager
    {
        /// <summary>Stops the script player and clears the custom variables.</summary>
        Task ResetStateAsync();
    }

    internal sealed class StateManager : IStateManager
    {
        private readonly ScriptPlayer player;
        private readonly CustomVariableManager variables;

        public StateManager(ScriptPlayer player, CustomVariableManager variables)
        {
            this.player = player;
            this.variables = variables;
        }

        public Task ResetStateAsync()
        {
            UnityEngine.Debug.Log("[Naninovel] Reset state");
            player.Stop();
            variables.Clear();
            return Task.CompletedTask;
        }
    }

    public interface IUIManager
    {
        /// <summary>The UI of type T (only the title UI exists here), or null.</summary>
        T GetUI<T>() where T : class;
    }

    internal sealed class UIManager : IUIManager
    {
        private readonly UI.TitleUI titleUI = new UI.TitleUI();

        public T GetUI<T>() where T : class => titleUI as T;
    }
}

namespace Naninovel.UI
{
    public interface ITitleUI
    {
        bool Visible { get; }
        void Show();
    }

    internal sealed class TitleUI : ITitleUI
    {
        public bool Visible { get; private set; }

        public void Show()
        {
            UnityEngine.Debug.Log("[Naninovel] Show title UI");
            Visible = true;
        }
    }
}
