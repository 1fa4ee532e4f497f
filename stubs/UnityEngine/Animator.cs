// Stand-in for Unity's UnityEngine.Animator: no curves, only named states and the animation events of
// their clips. Play and SetTrigger start the state of that name at time 0; defaultState starts whenever
// the animator becomes active and enabled. The host gives the clip events (AddClipEvent); each frame the
// player loop advances the active state and fires the events whose time was reached, calling the named
// method on every MonoBehaviour of the animator's GameObject that declares it, as Unity's animation
// events do. An inactive or disabled animator fires nothing.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        /// <summary>The state started whenever the animator becomes active (null: none).</summary>
        public string defaultState;

        [SerializeField] private List<ClipEvent> clipEvents = new List<ClipEvent>();

        [Serializable]
        private class ClipEvent
        {
            public string state;
            public float time;
            public string method;
            public string argument;
        }

        private float stateTime;
        private bool stateJustStarted;
        private int starts;

        public string CurrentState { get; private set; }

        /// <summary>At time seconds after state starts, calls method (with argument when given and the method takes a string).</summary>
        public void AddClipEvent(string state, float time, string method, string argument = null) =>
            clipEvents.Add(new ClipEvent { state = state, time = time, method = method, argument = argument });

        public void Play(string stateName)
        {
            CurrentState = stateName;
            stateTime = 0f;
            stateJustStarted = true;
            starts++;
        }

        public void SetTrigger(string name) => Play(name);

        internal override void SendOnEnable() => Play(defaultState);

        /// <summary>Advances the state by deltaTime and fires, in time order, the events in (before, after]; [0, after] for a state just started.</summary>
        internal void Advance(float deltaTime)
        {
            if (CurrentState == null) return;
            string state = CurrentState;
            int start = starts;
            const float epsilon = 1e-4f;
            float from = stateTime + epsilon, to = stateTime + deltaTime + epsilon;
            bool fromIncluded = stateJustStarted;
            stateTime += deltaTime;
            stateJustStarted = false;

            var due = new List<ClipEvent>();
            foreach (ClipEvent e in clipEvents)
                if (e.state == state && (e.time > from || (fromIncluded && e.time >= 0f)) && e.time <= to) due.Add(e);
            due.Sort((a, b) => a.time.CompareTo(b.time));
            foreach (ClipEvent e in due)
            {
                if (start != starts || !IsLive) break;
                Fire(e);
            }
        }

        private void Fire(ClipEvent e)
        {
            bool received = false;
            foreach (Component c in gameObject.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.isDestroyed) continue;
                MethodInfo method = FindReceiver(mb.GetType(), e.method, e.argument != null);
                if (method == null) continue;
                received = true;
                Host.Call(method, mb, method.GetParameters().Length == 1 ? new object[] { e.argument ?? "" } : null);
            }
            if (!received) Debug.LogError($"AnimationEvent '{e.method}' on animator '{name}' has no receiver!");
        }

        /// <summary>The most derived method of that name taking nothing or one string; the string one is preferred when the event has an argument.</summary>
        private static MethodInfo FindReceiver(Type type, string name, bool hasArgument)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo none = null, withString = null;
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] p = m.GetParameters();
                    if (p.Length == 0) none = m;
                    else if (p.Length == 1 && p[0].ParameterType == typeof(string)) withString = m;
                }
                MethodInfo found = hasArgument ? withString ?? none : none ?? withString;
                if (found != null) return found;
            }
            return null;
        }
    }
}
