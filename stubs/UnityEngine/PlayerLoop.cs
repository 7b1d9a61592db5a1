// Stand-in for Unity's player loop and host: frames, messages, coroutines, time, input and host facts.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<Component> hovered = new HashSet<Component>();
        public static int frameCount { get; private set; }

        // A prefab is kept out of the scene: it gets no calls and is not found.
        public static GameObject MakePrefab(GameObject go)
        {
            go.prefab = true;
            return go;
        }

        internal static IEnumerable<GameObject> SceneObjects(bool includeInactive) =>
            roots.ToList().Where(r => !r.prefab).SelectMany(r => r.Walk(includeInactive));

        // Calls a message method (Awake, Update, ...) the component's class or a base class declares.
        static void Send(Component c, string message)
        {
            var type = c.GetType();
            if (!messages.TryGetValue((type, message), out var m))
            {
                for (var t = type; m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = m;
            }
            try
            {
                m?.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static bool Runs(MonoBehaviour b) => b.enabled && !b.destroyed && b.gameObject.activeInHierarchy;

        internal static bool Resume(Coroutine co)
        {
            try
            {
                co.lastFrame = frameCount;
                return co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        // One frame: pointer events, Awake, Start, FixedUpdate, Update, coroutines, OnPostRender, destroys.
        public static void Step()
        {
            frameCount++;
            Time.BeginFrame();
            DispatchPointer();
            var all = SceneObjects(false).SelectMany(g => g.components).ToList();
            // Awake runs here, at the start of the first frame the object is active in the scene;
            // in Unity, AddComponent on an active object calls Awake at once.
            foreach (var c in all.Where(c => !c.awoken))
            {
                c.awoken = true;
                if (c is MonoBehaviour)
                    Send(c, "Awake");
            }
            var behaviours = all.OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours.Where(b => !b.started && Runs(b)))
            {
                b.started = true;
                Send(b, "Start");
            }
            // FixedUpdate is sent once per frame; Unity sends it on a fixed timestep, zero or more
            // times per frame.
            foreach (var b in behaviours.Where(b => b.started && Runs(b)))
                Send(b, "FixedUpdate");
            foreach (var b in behaviours.Where(b => b.started && Runs(b)))
                Send(b, "Update");
            foreach (var co in coroutines.ToList().Where(co => co.lastFrame < frameCount))
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy || !Resume(co))
                    coroutines.Remove(co);
            GL.drawn.Clear();
            foreach (var b in behaviours.Where(b => b.started && Runs(b) && b.GetComponent<Camera>() != null))
                Send(b, "OnPostRender");
            foreach (var o in destroyQueue.ToList())
                DestroyNow(o);
            destroyQueue.Clear();
            Input.EndFrame();
        }

        // Steps frames at Application.targetFrameRate until the process ends.
        public static void Run(Action beforeFrame = null)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                beforeFrame?.Invoke();
                Step();
                double frameTime = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                double wait = frameTime * frameCount - clock.Elapsed.TotalSeconds;
                if (wait > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed)
                return;
            if (o is GameObject go)
            {
                foreach (var g in go.Walk(true).ToList())
                {
                    // Only OnDestroy is sent; Unity sends OnDisable first to the enabled scripts.
                    foreach (var c in g.components.Where(c => c.awoken).OfType<MonoBehaviour>())
                        Send(c, "OnDestroy");
                    g.destroyed = true;
                    g.components.ForEach(c => c.destroyed = true);
                }
                if (go.transform.parent != null)
                    go.transform.parent.children.Remove(go.transform);
                roots.Remove(go);
            }
            else if (o is Component c)
            {
                // A component destroyed by itself gets no OnDestroy here, unlike Unity, which
                // sends it to a destroyed script that had awoken.
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else
                o.destroyed = true;
        }

        static void DispatchPointer()
        {
            var handlers = SceneObjects(false).Where(g => g.transform is RectTransform).SelectMany(g => g.components)
                .Where(c => c is IPointerEnterHandler || c is IPointerExitHandler).ToList();
            foreach (var c in handlers)
            {
                // Every handler whose rect holds the pointer gets an enter event, with nothing
                // blocking it; Unity's event system raycasts and uses only the topmost hit.
                bool inside = ((RectTransform)c.transform).Contains(Input.mousePosition);
                if (inside && hovered.Add(c) && c is IPointerEnterHandler enter)
                    enter.OnPointerEnter(new PointerEventData());
                else if (!inside && hovered.Remove(c) && c is IPointerExitHandler exit)
                    exit.OnPointerExit(new PointerEventData());
            }
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; } = 1f / 60;
        internal static void BeginFrame()
        {
            float now = realtimeSinceStartup;
            // deltaTime is real elapsed time with no upper cap, unlike Unity, which caps it at
            // Time.maximumDeltaTime.
            if (PlayerLoop.frameCount > 1)
                deltaTime = Math.Max(now - time, 1e-4f);
            time = now;
        }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only these keys exist, and their numbers are not Unity's (Unity's A is 97).
        /// </summary>
        None, A, B, D, E, F, G, L, Q, R, S, T, W, Escape, Minus, Equals,
        UpArrow, DownArrow, LeftArrow, RightArrow, Keypad2, Keypad4, Keypad6, Keypad8, KeypadPlus, KeypadMinus,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    // Set by whoever drives the loop; a key or button goes down or up in the next frame only.
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly bool[] button = new bool[3], buttonDown = new bool[3], buttonUp = new bool[3];
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key))
                down.Add(key);
            else if (!pressed && held.Remove(key))
                up.Add(key);
        }
        public static void SetMouseButton(int b, bool pressed)
        {
            if (button[b] != pressed)
                (pressed ? buttonDown : buttonUp)[b] = true;
            button[b] = pressed;
        }
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int b) => button[b];
        public static bool GetMouseButtonDown(int b) => buttonDown[b];
        public static bool GetMouseButtonUp(int b) => buttonUp[b];
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            Array.Clear(buttonDown);
            Array.Clear(buttonUp);
        }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static string persistentDataPath => Directory.CreateDirectory(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Elrilor")).FullName;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        /// <summary>
        /// NextDouble is below 1, so max is never returned; Unity's float Range includes max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; } = Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(
            System.Text.Encoding.UTF8.GetBytes(File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName))).ToLowerInvariant();
    }

    public static class GUIUtility
    {
        /// <summary>
        /// The value is kept in memory only; Unity's reads and writes the system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}
