// The Unity stand-in's own driver, in the place of the Unity player: it sends the scripts'
// messages (Awake, OnEnable, Start, Update, OnDisable), runs coroutines and invokes, copies objects
// for Instantiate, and runs the console that a user types into (click, toggle, type, send, camera,
// wait, screen, quit).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using Vuforia;

namespace UnityEngine
{
    public static class Engine
    {
        class Routine
        {
            public MonoBehaviour owner;
            public Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Coroutine handle = new Coroutine();
            public object wait;
            public float until;
            public int frame;
            public bool stopped;
        }

        class Invocation
        {
            public MonoBehaviour target;
            public MethodInfo method;
            public float at;
        }

        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static TMP_InputField focus;
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static bool started;
        static int frame;

        static float time { get { return (float)clock.Elapsed.TotalSeconds; } }

        /// <summary>Loads the built scene: Awake and OnEnable for the active objects.</summary>
        public static void Start()
        {
            started = true;
            foreach (GameObject root in roots.ToArray())
                if (root.activeInHierarchy)
                    Enable(root);
        }

        /// <summary>Drops every object, routine and invoke (for tests).</summary>
        public static void Clear()
        {
            roots.Clear();
            routines.Clear();
            invokes.Clear();
            focus = null;
            started = false;
            CameraDevice.Instance.frame = null;
        }

        /// <summary>One frame: Starts, Updates, then the routines and the invokes that are due.</summary>
        public static void Frame()
        {
            frame++;
            List<MonoBehaviour> live = new List<MonoBehaviour>();
            foreach (GameObject root in roots.ToArray())
                CollectActive(root, live);
            foreach (MonoBehaviour mb in live)
                if (!mb.started && mb.gameObject.activeInHierarchy)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            foreach (MonoBehaviour mb in live)
                if (mb.started && mb.gameObject.activeInHierarchy)
                    Call(mb, "Update");
            foreach (Routine r in routines.ToArray())
            {
                if (!r.owner.gameObject.activeInHierarchy)
                    r.stopped = true;
                if (!r.stopped && frame > r.frame && Ready(r))
                    Step(r);
            }
            foreach (Routine r in routines.Where(r => r.stopped))
                r.handle.done = true;
            routines.RemoveAll(r => r.stopped);
            foreach (Invocation due in invokes.Where(i => i.at <= time).ToArray())
            {
                invokes.Remove(due);
                if (due.target)
                    Run(() => due.method.Invoke(due.target, null));
            }
        }

        public static void RunFor(float seconds)
        {
            RunUntil(() => false, seconds);
        }

        /// <summary>Runs frames until the condition holds (true) or the timeout passes (false).</summary>
        public static bool RunUntil(Func<bool> condition, float timeout)
        {
            float end = time + timeout;
            while (time < end)
            {
                Frame();
                if (condition())
                    return true;
                Thread.Sleep(5);
            }
            return condition();
        }

        /// <summary>The first active object of that name.</summary>
        public static GameObject Find(string name)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject root in roots)
                Walk(root, found);
            return found.FirstOrDefault(go => go.name == name);
        }

        static void Walk(GameObject go, List<GameObject> found)
        {
            if (!go.activeSelf)
                return;
            found.Add(go);
            foreach (Transform child in go.transform.children)
                Walk(child.gameObject, found);
        }

        static void CollectActive(GameObject go, List<MonoBehaviour> live)
        {
            List<GameObject> found = new List<GameObject>();
            Walk(go, found);
            live.AddRange(found.SelectMany(o => o.components.OfType<MonoBehaviour>()));
        }

        internal static void Changed(GameObject go, bool wasActive)
        {
            if (go.activeInHierarchy == wasActive)
                return;
            if (wasActive)
                Disable(go);
            else
                Enable(go);
        }

        internal static void Enable(GameObject go)
        {
            if (!started)
                return;
            foreach (Component c in go.components.ToArray())
                if (go.activeInHierarchy)
                    Enable(c);
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeInHierarchy)
                    Enable(child.gameObject);
        }

        internal static void Enable(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (!started || mb == null)
                return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            Call(mb, "OnEnable");
        }

        static void Disable(GameObject go)
        {
            if (!started)
                return;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                Call(mb, "OnDisable");
                foreach (Routine r in routines.Where(r => r.owner == mb))
                    r.stopped = true;
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    Disable(child.gameObject);
        }

        /// <summary>Sends a message: the parameterless method of that name, whatever its visibility.</summary>
        static void Call(MonoBehaviour mb, string message)
        {
            MethodInfo method = Method(mb.GetType(), message);
            if (method != null)
                Run(() => method.Invoke(mb, null));
        }

        static MethodInfo Method(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, AnyInstance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                    return m;
            }
            return null;
        }

        /// <summary>An exception is printed and ends only that call, as Unity logs it and goes on.</summary>
        internal static void Run(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                System.Console.Error.WriteLine((e is TargetInvocationException ? e.InnerException : e).ToString());
            }
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            Routine r = new Routine { owner = owner, frame = frame };
            if (!owner.gameObject.activeInHierarchy)
            {
                System.Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                r.handle.done = true;
                return r.handle;
            }
            r.stack.Push(routine);
            routines.Add(r);
            Step(r);
            return r.handle;
        }

        internal static void StopRoutine(IEnumerator routine)
        {
            foreach (Routine r in routines)
                if (r.stack.Contains(routine))
                    r.stopped = true;
        }

        /// <summary>Runs the routine up to its next yield; a yielded IEnumerator runs nested at once.</summary>
        static void Step(Routine r)
        {
            try
            {
                while (!r.stopped)
                {
                    IEnumerator top = r.stack.Peek();
                    if (!top.MoveNext())
                    {
                        r.stack.Pop();
                        r.stopped = r.stack.Count == 0;
                        continue;
                    }
                    if (top.Current is IEnumerator nested)
                    {
                        r.stack.Push(nested);
                        continue;
                    }
                    r.wait = top.Current;
                    r.frame = frame;
                    // Here the wait is measured in the Stopwatch's real elapsed seconds. Unity
                    // measures WaitForSeconds in scaled game time, so Time.timeScale slows or
                    // pauses it there but has no effect here.
                    r.until = r.wait is WaitForSeconds ? time + ((WaitForSeconds)r.wait).seconds : 0;
                    return;
                }
            }
            catch (Exception e)
            {
                System.Console.Error.WriteLine(e.ToString());
                r.stopped = true;
            }
            r.handle.done = r.stopped;
        }

        static bool Ready(Routine r)
        {
            if (r.wait is WaitForSeconds)
                return time >= r.until;
            if (r.wait is Coroutine)
                return ((Coroutine)r.wait).done;
            if (r.wait is AsyncOperation)
                return ((AsyncOperation)r.wait).isDone;
            return true;
        }

        internal static void Schedule(MonoBehaviour target, string methodName, float delay)
        {
            // The delay is counted in real seconds from the Stopwatch, while Unity's Invoke
            // follows scaled game time.
            MethodInfo method = Method(target.GetType(), methodName);
            if (method == null)
                System.Console.Error.WriteLine("Trying to Invoke method: " + target.GetType().Name + "." + methodName + " couldn't be called.");
            else
                invokes.Add(new Invocation { target = target, method = method, at = time + delay });
        }

        /// <summary>
        /// Instantiate: a copy of the tree with its components' fields; references inside the tree
        /// point at the copies and UnityEvents start empty.
        /// </summary>
        internal static GameObject Copy(GameObject original)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = Clone(original, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, map);
            if (copy.activeInHierarchy)
                Enable(copy);
            return copy;
        }

        static GameObject Clone(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.components.Skip(1))
            {
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(n);
                map[c] = n;
            }
            if (parent != null)
                copy.transform.Link(parent);
            foreach (Transform child in original.transform.children)
                Clone(child.gameObject, copy.transform, map);
            return copy;
        }

        /// <summary>
        /// Every instance field is copied, private and unserialized ones as well, and a list or
        /// array field ends up shared by the original and the copy. Unity's Instantiate copies only
        /// serialized fields and gives the copy its own lists and arrays.
        /// </summary>
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            Type[] engineTypes = { typeof(Object), typeof(Component), typeof(Transform), typeof(MonoBehaviour) };
            for (Type t = from.GetType(); !engineTypes.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(from);
                    Object inTree;
                    // A UnityEvent field gets a new empty event, so the copy loses even the
                    // persistent listeners that Unity's Instantiate would keep. References to
                    // objects outside the copied tree still point at the originals, as in Unity.
                    if (value is Object && map.TryGetValue((Object)value, out inTree))
                        value = inTree;
                    else if (value is UnityEventBase)
                        value = Activator.CreateInstance(f.FieldType);
                    f.SetValue(to, value);
                }
        }

        /// <summary>Runs one console command and returns what it prints.</summary>
        public static string Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "click":
                    return Click(rest);
                case "toggle":
                    GameObject target = Find(rest);
                    Toggle toggle = target ? target.GetComponentInChildren<Toggle>() : null;
                    if (toggle == null)
                        return "no toggle on or under an active " + rest;
                    toggle.isOn = !toggle.isOn;
                    return "";
                case "type":
                    if (focus == null || !focus.isFocused)
                        return "no input field has the focus";
                    foreach (char c in rest)
                        focus.text += c;
                    return "";
                case "send":
                    return Send(rest.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries));
                case "camera":
                    CameraDevice.Instance.frame = rest == "" ? null : CameraDevice.ReadPpm(rest);
                    return "";
                case "wait":
                    RunFor(float.Parse(rest, CultureInfo.InvariantCulture));
                    return "";
                case "screen":
                    StringBuilder screen = new StringBuilder();
                    foreach (GameObject root in roots)
                        Print(root, 0, screen);
                    return screen.ToString().TrimEnd();
                case "":
                    return "";
            }
            return "commands: click NAME, toggle NAME, type TEXT, send NAME METHOD [ARG], camera [FILE], wait SECONDS, screen, quit";
        }

        static string Click(string name)
        {
            GameObject go = Find(name);
            if (go == null)
                return "no active object " + name;
            Button button = go.GetComponent<Button>();
            TMP_InputField field = go.GetComponent<TMP_InputField>();
            Toggle toggle = go.GetComponent<Toggle>();
            if (button != null && button.interactable)
                button.onClick.Invoke();
            else if (field != null)
                field.Select();
            else if (toggle != null)
                toggle.isOn = !toggle.isOn;
            return "";
        }

        static string Send(string[] words)
        {
            GameObject go = words.Length > 1 ? Find(words[0]) : null;
            if (go == null)
                return "send NAME METHOD [ARG]: NAME must be an active object";
            GameObject arg = words.Length > 2 ? Find(words[2]) : null;
            if (words.Length > 2 && arg == null)
                return "no active object " + words[2];
            foreach (Component c in go.components)
            {
                MethodInfo method = c.GetType().GetMethods(AnyInstance).FirstOrDefault(m => m.Name == words[1] && m.GetParameters().Length == (arg ? 1 : 0));
                if (method != null)
                {
                    Run(() => method.Invoke(c, arg ? new object[] { arg } : null));
                    return "";
                }
            }
            return go.name + " has no method " + words[1];
        }

        static void Print(GameObject go, int depth, StringBuilder screen)
        {
            if (!go.activeSelf)
                return;
            screen.Append(' ', depth * 2).Append(go.name);
            foreach (Component c in go.components)
                screen.Append(c.Describe());
            screen.AppendLine();
            foreach (Transform child in go.transform.children)
                Print(child.gameObject, depth + 1, screen);
        }

        /// <summary>The player loop: about 60 frames a second, each typed command between frames.</summary>
        public static void Console(TextReader input, TextWriter output)
        {
            BlockingCollection<string> lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string read;
                while ((read = input.ReadLine()) != null)
                    lines.Add(read);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            while (!lines.IsCompleted)
            {
                Frame();
                string line;
                if (!lines.TryTake(out line, 16))
                    continue;
                if (line.Trim() == "quit")
                    return;
                string printed = Execute(line);
                if (printed != "")
                    output.WriteLine(printed);
                output.Flush();
            }
        }
    }
}
