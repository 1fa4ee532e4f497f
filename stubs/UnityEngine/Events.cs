// Stand-in for Unity's UnityEngine.Events: UnityEvent with runtime listeners (AddListener, Invoke).
// Listeners added in code are not serialized, so a cloned object's event starts with none, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> listeners;

        public void AddListener(UnityAction call)
        {
            if (call == null) throw new ArgumentNullException(nameof(call));
            (listeners ??= new List<UnityAction>()).Add(call);
        }

        /// <summary>Calls the listeners in the order they were added; one added during the call waits for the next Invoke.</summary>
        public void Invoke()
        {
            if (listeners == null) return;
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}
