// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour. The lifecycle messages
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) are found by reflection on the
// script's class and its base classes, private ones included, and sent by the player loop in Host.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;

        internal override string GetName() => go is null ? base.GetName() : go.name;

        internal override void SetName(string value)
        {
            if (go is null) base.SetName(value);
            else go.name = value;
        }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

        /// <summary>What the text screen shows for this component after its object's name, or null for nothing.</summary>
        internal virtual string Describe() => null;
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        internal bool awoken;
        /// <summary>OnEnable was sent and OnDisable not yet.</summary>
        internal bool onEnableSent;

        /// <summary>Enabling an awake behaviour on an active object sends OnEnable; disabling sends OnDisable (coroutines keep running, as in Unity).</summary>
        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (isDestroyed) return;
                if (value && go.activeInHierarchy) Host.Wake(this);
                else if (!value) SendDisable();
            }
        }

        internal bool IsLive => !isDestroyed && enabledField && go.activeInHierarchy;

        /// <summary>Awake once, then OnEnable if enabled; Host.Wake calls it only outside a scene build.</summary>
        internal void Activate()
        {
            if (isDestroyed || !go.activeInHierarchy) return;
            if (!awoken)
            {
                awoken = true;
                SendAwake();
            }
            if (enabledField && !onEnableSent && !isDestroyed && go.activeInHierarchy)
            {
                onEnableSent = true;
                SendOnEnable();
            }
        }

        internal void SendDisable()
        {
            if (!onEnableSent) return;
            onEnableSent = false;
            SendOnDisable();
        }

        internal virtual void SendAwake() { }
        internal virtual void SendOnEnable() { }
        internal virtual void SendOnDisable() { }
        internal virtual void SendOnDestroy() { }
    }

    public class MonoBehaviour : Behaviour
    {
        private enum Message { Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy }

        private static readonly Dictionary<Type, MethodInfo[]> messageCache = new Dictionary<Type, MethodInfo[]>();

        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Runs routine at once up to its first yield; null (with an error logged) when the object is inactive.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (isDestroyed || !go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Coroutine.Launch(this, routine);
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        internal void StopAllRoutines()
        {
            foreach (Coroutine c in coroutines.ToArray()) c.Stop();
        }

        internal override void SendAwake() => Send(Message.Awake);

        internal override void SendOnEnable()
        {
            Send(Message.OnEnable);
            if (!started) Host.QueueStart(this);
        }

        internal override void SendOnDisable() => Send(Message.OnDisable);
        internal override void SendOnDestroy() => Send(Message.OnDestroy);

        internal void SendStart()
        {
            started = true;
            if (Send(Message.Start) is IEnumerator routine && go.activeInHierarchy) StartCoroutine(routine);
        }

        internal void SendUpdate() => Send(Message.Update);
        internal void SendLateUpdate() => Send(Message.LateUpdate);

        private object Send(Message message)
        {
            MethodInfo method = Methods(GetType())[(int)message];
            return method == null ? null : Host.Call(method, this, null);
        }

        /// <summary>Per message, the most derived parameterless instance method of that name below MonoBehaviour.</summary>
        private static MethodInfo[] Methods(Type type)
        {
            if (messageCache.TryGetValue(type, out MethodInfo[] methods)) return methods;
            string[] names = Enum.GetNames<Message>();
            methods = new MethodInfo[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && methods[i] == null; t = t.BaseType)
                {
                    methods[i] = t.GetMethod(names[i],
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                }
            }
            return messageCache[type] = methods;
        }
    }
}
