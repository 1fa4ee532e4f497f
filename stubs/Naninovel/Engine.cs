// Stand-in for Naninovel's Engine: a static service locator that the host initializes and resets.
using System.Collections.Generic;

namespace Naninovel
{
    public static class Engine
    {
        private static readonly List<object> services = new List<object>();

        public static bool Initialized { get; private set; }

        /// <summary>Creates the services; does nothing when already initialized.</summary>
        public static void Initialize()
        {
            if (Initialized) return;
            var player = new ScriptPlayer();
            var variables = new CustomVariableManager();
            services.Add(player);
            services.Add(new InputManager());
            services.Add(variables);
            services.Add(new StateManager(player, variables));
            services.Add(new UIManager());
            services.Add(new AudioManager());
            Initialized = true;
        }

        /// <summary>Tears the services down; GetService returns null until the next Initialize.</summary>
        public static void Reset()
        {
            services.Clear();
            Initialized = false;
        }

        public static T GetService<T>() where T : class
        {
            foreach (var service in services)
                if (service is T match) return match;
            return null;
        }
    }
}
