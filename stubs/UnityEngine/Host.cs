// Stand-in for the Unity player itself (not a Unity API): the host program and the tests drive the game
// through it. It holds the scene hierarchy, loads scenes from registered builder functions, runs the
// player loop one frame at a time (Start, pointer events and button clicks, Update, coroutines,
// animators, LateUpdate, end of frame with WaitForEndOfFrame, destroys and a pending scene load),
// feeds input, and prints the "screen" as text. An exception thrown by a script is logged (Debug.LogError)
// and the loop goes on, as in Unity.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        /// <summary>Root objects of the scene and of DontDestroyOnLoad, in hierarchy order.</summary>
        internal static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<GameObject> prefabs = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        private static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Coroutine> endOfFrameWaiters = new List<Coroutine>();
        private static readonly List<(Object target, float due)> destroyQueue = new List<(Object, float)>();
        private static readonly List<Component> hovered = new List<Component>();
        private static string pendingScene;
        private static bool building;
        internal static int frame;

        public static string ActiveSceneName { get; private set; } = "";

        /// <summary>Registers the function that builds the named scene (creates its objects and sets their fields).</summary>
        public static void RegisterScene(string name, Action build) =>
            scenes[name] = build ?? throw new ArgumentNullException(nameof(build));

        /// <summary>
        /// Loads a scene at once: destroys every object not kept by DontDestroyOnLoad, runs the builder
        /// with waking held back, then wakes the active objects (Awake and OnEnable; Start comes before
        /// their first Update).
        /// </summary>
        public static void LoadSceneNow(string name)
        {
            if (name == null || !scenes.TryGetValue(name, out Action build))
                throw new ArgumentException($"Scene '{name}' is not registered with Host.RegisterScene");
            foreach (GameObject root in roots.ToArray())
                if (!root.dontDestroyOnLoad) DestroyNow(root);
            behaviours.RemoveAll(b => b.isDestroyed);
            ActiveSceneName = name;
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject root in roots.ToArray())
                if (!root.isDestroyed) Wake(root);
        }

        /// <summary>A prefab asset: outside every scene, never awake, kept across scene loads; Instantiate it to use it.</summary>
        public static GameObject CreatePrefab(string name)
        {
            var prefab = new GameObject(name, false) { isPrefab = true };
            prefabs.Add(prefab);
            return prefab;
        }

        /// <summary>One frame of the player loop with the given delta time.</summary>
        public static void Step(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;

            RunStarts();
            PointerEvents();
            foreach (Behaviour b in behaviours.ToArray())
                if (b is MonoBehaviour mb && mb.started && mb.IsLive) mb.SendUpdate();
            foreach (Coroutine c in coroutines.ToArray())
                if (c.Due) c.Advance();
            coroutines.RemoveAll(c => c.done);
            foreach (Behaviour b in behaviours.ToArray())
                if (b is Animator animator && animator.IsLive) animator.Advance(deltaTime);
            foreach (Behaviour b in behaviours.ToArray())
                if (b is MonoBehaviour mb && mb.started && mb.IsLive) mb.SendLateUpdate();
            EndOfFrame();
            behaviours.RemoveAll(b => b.isDestroyed);
            Input.EndFrame();
        }

        /// <summary>Steps whole frames of frameTime until at least that much game time has passed.</summary>
        public static void Run(float seconds, float frameTime = 1f / 60)
        {
            if (frameTime <= 0f) throw new ArgumentOutOfRangeException(nameof(frameTime));
            int frames = (int)Math.Ceiling(seconds / frameTime - 1e-4);
            for (int i = 0; i < frames; i++) Step(frameTime);
        }

        /// <summary>The key is down (Input.GetKeyDown) during the next Step.</summary>
        public static void PressKey(KeyCode key) => Input.keysDown.Add(key);

        public static void SetMousePosition(float x, float y) => Input.mousePosition = new Vector3(x, y, 0f);

        /// <summary>Mouse button 0 is down during the next Step: the topmost clickable Button under the mouse is clicked.</summary>
        public static void Click() => Input.mouseDown[0] = true;

        /// <summary>
        /// The text screen: the scene name, then a line per active object of the scene (and of
        /// DontDestroyOnLoad), indented two spaces per level, with what its components show.
        /// </summary>
        public static string Dump()
        {
            var text = new StringBuilder();
            text.Append("Scene ").Append(ActiveSceneName).Append('\n');
            bool keptHeader = false;
            foreach (GameObject root in SceneRoots())
            {
                if (root.dontDestroyOnLoad && !keptHeader && root.activeInHierarchy)
                {
                    text.Append("DontDestroyOnLoad\n");
                    keptHeader = true;
                }
                DumpTree(root, 0, text);
            }
            return text.ToString();
        }

        /// <summary>
        /// Destroys everything at once (DontDestroyOnLoad objects and prefabs too, with OnDisable and
        /// OnDestroy), drops pending loads, destroys and coroutines, and sets time and input back to zero.
        /// Registered scenes are kept.
        /// </summary>
        public static void Reset()
        {
            pendingScene = null;
            building = false;
            foreach (GameObject root in roots.ToArray()) DestroyNow(root);
            foreach (GameObject prefab in prefabs.ToArray()) DestroyNow(prefab);
            roots.Clear();
            prefabs.Clear();
            behaviours.Clear();
            startQueue.Clear();
            coroutines.Clear();
            endOfFrameWaiters.Clear();
            destroyQueue.Clear();
            hovered.Clear();
            frame = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.unscaledDeltaTime = 0f;
            Input.EndFrame();
            Input.mousePosition = Vector3.zero;
            ActiveSceneName = "";
        }

        /// <summary>The first object, active or not, of the scene or DontDestroyOnLoad with that name, or at that path of names ("Canvas/Panel/Button").</summary>
        public static GameObject Find(string pathOrName)
        {
            string[] path = pathOrName.Split('/');
            foreach (GameObject root in SceneRoots())
            {
                GameObject found = FindIn(root, path, 0, path.Length == 1);
                if (found is not null) return found;
            }
            return null;
        }

        internal static void RequestLoad(string name)
        {
            if (name == null || !scenes.ContainsKey(name))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered with Host.RegisterScene.");
                return;
            }
            pendingScene = name;
        }

        /// <summary>Wakes what is active in the tree under go; nothing while a scene is being built.</summary>
        internal static void Wake(GameObject go)
        {
            if (building || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is Behaviour b && ReferenceEquals(b.go, go)) b.Activate();
            foreach (Transform child in go.transform.children.ToArray())
                if (ReferenceEquals(child.parentTransform, go.transform)) Wake(child.go);
        }

        internal static void Wake(Behaviour behaviour)
        {
            if (!building) behaviour.Activate();
        }

        /// <summary>The tree under go became inactive: its coroutines stop and OnDisable is sent.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) Disable(c);
            foreach (Transform child in go.transform.children.ToArray())
                if (child.go.activeSelfField) Deactivate(child.go);
        }

        /// <summary>A component goes out of play: its coroutines stop and OnDisable is sent.</summary>
        private static void Disable(Component c)
        {
            if (c is MonoBehaviour mb) mb.StopAllRoutines();
            if (c is Behaviour b) b.SendDisable();
        }

        internal static void QueueStart(MonoBehaviour behaviour)
        {
            if (!startQueue.Contains(behaviour)) startQueue.Add(behaviour);
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (target is null || target.isDestroyed) return;
            destroyQueue.Add((target, Time.time + Math.Max(0f, delay)));
        }

        /// <summary>Destroys at once: OnDisable, then OnDestroy for what was awake; a GameObject takes its children and components.</summary>
        internal static void DestroyNow(Object target)
        {
            if (target is null || target.isDestroyed) return;
            switch (target)
            {
                case GameObject go:
                    var tree = new List<GameObject>();
                    Collect(go, tree);
                    foreach (GameObject g in tree)
                        foreach (Component c in g.components.ToArray()) Disable(c);
                    foreach (GameObject g in tree)
                        foreach (Component c in g.components.ToArray())
                            if (c is Behaviour b && b.awoken && !b.isDestroyed) b.SendOnDestroy();
                    go.transform.Detach();
                    prefabs.Remove(go);
                    foreach (GameObject g in tree)
                    {
                        g.isDestroyed = true;
                        foreach (Component c in g.components) c.isDestroyed = true;
                    }
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component component:
                    Disable(component);
                    if (component is Behaviour behaviour && behaviour.awoken) behaviour.SendOnDestroy();
                    component.go.components.Remove(component);
                    component.isDestroyed = true;
                    break;
                default:
                    target.isDestroyed = true;
                    break;
            }
        }

        /// <summary>Calls a script method; an exception it throws is logged, as Unity does.</summary>
        internal static object Call(MethodInfo method, object target, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
                return null;
            }
        }

        internal static void Report(Exception e) => Debug.LogError($"{e.GetType().Name}: {e.Message}\n{e.StackTrace}");

        private static void RunStarts()
        {
            for (int pass = 0; pass < 100 && startQueue.Count > 0; pass++)
            {
                MonoBehaviour[] queued = startQueue.ToArray();
                startQueue.Clear();
                foreach (MonoBehaviour mb in queued)
                    if (!mb.started && mb.IsLive) mb.SendStart();
            }
        }

        /// <summary>Enter/exit for pointer handlers whose RectTransform gains or loses the mouse; on a press of button 0, a click on the last (topmost) active, enabled, interactable Button under it.</summary>
        private static void PointerEvents()
        {
            Vector2 mouse = Input.mousePosition;
            var active = new List<GameObject>();
            foreach (GameObject root in SceneRoots()) CollectActive(root, active);

            var seen = new List<Component>();
            Button clicked = null;
            foreach (GameObject go in active)
            {
                if (!go.activeInHierarchy) continue;
                bool inside = go.transform is RectTransform rt && rt.ScreenRect().Contains(mouse);
                foreach (Component c in go.components.ToArray())
                {
                    if (c.isDestroyed || (c is Behaviour b && !b.enabledField)) continue;
                    if (c is IPointerEnterHandler || c is IPointerExitHandler)
                    {
                        seen.Add(c);
                        bool was = hovered.Contains(c);
                        var data = new PointerEventData { position = mouse, pointerEnter = go };
                        if (inside && !was)
                        {
                            hovered.Add(c);
                            if (c is IPointerEnterHandler enter) Guard(() => enter.OnPointerEnter(data));
                        }
                        else if (!inside && was)
                        {
                            hovered.Remove(c);
                            if (c is IPointerExitHandler exit) Guard(() => exit.OnPointerExit(data));
                        }
                    }
                    if (inside && Input.mouseDown[0] && c is Button button && button.interactable) clicked = button;
                }
            }
            hovered.RemoveAll(c => !seen.Contains(c));
            if (clicked != null && clicked.IsLive && clicked.interactable) Guard(() => clicked.onClick.Invoke());
        }

        private static void EndOfFrame()
        {
            Coroutine[] waiting = endOfFrameWaiters.ToArray();
            endOfFrameWaiters.Clear();
            foreach (Coroutine c in waiting)
                if (c.WaitsForEndOfFrame) c.Advance();
            coroutines.RemoveAll(c => c.done);

            for (int pass = 0; pass < 100; pass++)
            {
                float now = Time.time + 1e-4f;
                List<(Object target, float due)> due = destroyQueue.FindAll(e => e.due <= now);
                if (due.Count == 0) break;
                destroyQueue.RemoveAll(e => e.due <= now);
                foreach (var entry in due) DestroyNow(entry.target);
            }

            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadSceneNow(scene);
            }
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        /// <summary>Scene roots first, then the DontDestroyOnLoad ones, each in hierarchy order.</summary>
        private static IEnumerable<GameObject> SceneRoots()
        {
            foreach (GameObject root in roots.ToArray())
                if (!root.dontDestroyOnLoad) yield return root;
            foreach (GameObject root in roots.ToArray())
                if (root.dontDestroyOnLoad) yield return root;
        }

        private static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.children) Collect(child.go, into);
        }

        private static void CollectActive(GameObject go, List<GameObject> into)
        {
            if (!go.activeInHierarchy) return;
            into.Add(go);
            foreach (Transform child in go.transform.children) CollectActive(child.go, into);
        }

        private static void DumpTree(GameObject go, int depth, StringBuilder text)
        {
            if (!go.activeInHierarchy) return;
            text.Append(' ', depth * 2).Append(go.name);
            foreach (Component c in go.components)
            {
                string shown = c.Describe();
                if (shown != null) text.Append("  [").Append(shown).Append(']');
            }
            text.Append('\n');
            foreach (Transform child in go.transform.children) DumpTree(child.go, depth + 1, text);
        }

        private static GameObject FindIn(GameObject go, string[] path, int index, bool anyDepth)
        {
            bool match = go.name == path[index];
            if (match && index == path.Length - 1) return go;
            foreach (Transform child in go.transform.children)
            {
                GameObject found = match ? FindIn(child.go, path, index + 1, false) : null;
                if (found is null && anyDepth) found = FindIn(child.go, path, index, true);
                if (found is not null) return found;
            }
            return null;
        }
    }
}
