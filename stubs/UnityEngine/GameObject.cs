// Stand-in for Unity's UnityEngine.GameObject: a named node of the scene hierarchy holding a Transform
// and components, with SetActive / activeSelf / activeInHierarchy, AddComponent and GetComponent.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private Transform transformField;
        internal bool activeSelfField = true;
        internal bool dontDestroyOnLoad;
        /// <summary>A prefab made by Host.CreatePrefab: an asset outside every scene that never wakes.</summary>
        internal bool isPrefab;

        public GameObject() : this("New Game Object") { }

        /// <summary>A new active, empty object at the root of the current scene.</summary>
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool joinScene)
        {
            base.name = name;
            transformField = new Transform { go = this };
            components.Add(transformField);
            if (joinScene) Host.roots.Add(this);
        }

        public Transform transform => transformField;

        public bool activeSelf => activeSelfField;

        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed || !activeSelfField) return false;
                Transform parent = transformField.parentTransform;
                return parent is null ? !isPrefab : parent.go.activeInHierarchy;
            }
        }

        /// <summary>Activating wakes what becomes active (Awake, OnEnable, Start before its first Update); deactivating sends OnDisable and stops coroutines.</summary>
        public void SetActive(bool value)
        {
            if (isDestroyed || activeSelfField == value) return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            bool now = activeInHierarchy;
            if (!was && now) Host.Wake(this);
            else if (was && !now) Host.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            if (isDestroyed) throw new InvalidOperationException($"AddComponent on destroyed GameObject '{name}'");
            if (type == typeof(Transform)) return transformField;
            if (type == typeof(RectTransform))
                return transformField as RectTransform ?? ReplaceTransform(new RectTransform());
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException($"AddComponent: {type} is not a concrete Component type");

            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
                foreach (CustomAttributeData a in t.GetCustomAttributesData())
                    if (a.AttributeType == typeof(RequireComponent))
                        foreach (CustomAttributeTypedArgument arg in a.ConstructorArguments)
                            if (arg.Value is Type required && GetComponent(required) is null)
                                AddComponent(required);

            var component = (Component)Activator.CreateInstance(type, true);
            component.go = this;
            components.Add(component);
            if (component is Behaviour behaviour)
            {
                Host.behaviours.Add(behaviour);
                if (activeInHierarchy) Host.Wake(behaviour);
            }
            return component;
        }

        /// <summary>Swaps the Transform for a RectTransform in place: same parent, sibling index, children and local values.</summary>
        internal RectTransform ReplaceTransform(RectTransform rect)
        {
            Transform old = transformField;
            Vector3 local = old.localPosition;
            rect.go = this;
            rect.CopyLocal(old);
            rect.parentTransform = old.parentTransform;
            if (old.parentTransform is not null)
                old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rect;
            rect.children.AddRange(old.children);
            foreach (Transform child in rect.children) child.parentTransform = rect;
            components[components.IndexOf(old)] = rect;
            transformField = rect;
            old.children.Clear();
            old.parentTransform = null;
            old.isDestroyed = true;
            rect.localPosition = local;
            return rect;
        }

        /// <summary>The first component that is a T (class, base class or interface), or null.</summary>
        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T found) return found;
            return default;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        /// <summary>The first T on this object or the nearest ancestor that has one.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transformField; t is not null; t = t.parentTransform)
            {
                T found = t.go.GetComponent<T>();
                if (found is not null) return found;
            }
            return default;
        }
    }
}
