// The editor host: plays the Unity Editor for the editor assembly (hooks, menus, windows as text, input, inspector, quit).
using System;
using System.Collections.Generic;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using UnityEditor;
using UnityEditor.StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace BriraDor.Host
{
    public class EditorHost
    {
        /// <summary>
        /// Relative path, resolved against the project folder that Start makes the current
        /// directory; Quit writes the active scene's path here and ReopenLastScene reads it back on
        /// the next start.
        /// </summary>
        const string LastSceneFile = "Library/LastScene.txt";
        /// <summary>
        /// Loaded by name in LoadEditorTypes, together with each assembly it references, before the
        /// hook types are gathered.
        /// </summary>
        const string EditorAssembly = "BriraDor.Unity.Elements.Editor";

        readonly Tee m_Out;
        readonly HostContext m_Context;
        /// <summary>
        /// Inspector editors kept across commands, one per target; SyncEditors adds, destroys and
        /// orders them to match the current selection.
        /// </summary>
        readonly List<(Object target, Editor editor)> m_Editors = new List<(Object, Editor)>();
        /// <summary>
        /// Text snapshot of the loaded scenes from Tree(), compared after each command to decide
        /// whether the hierarchy-changed hook should fire.
        /// </summary>
        string m_Tree;

        public string ProjectDir { get; }
        public bool HasQuit { get; private set; }

        EditorHost(string projectDir)
        {
            ProjectDir = projectDir;
            // When an earlier host's Tee is still installed as HostIO.Out, its echo writer is
            // reused, so a second Start does not wrap one Tee inside another and echo everything
            // twice.
            var echo = HostIO.Out is Tee tee ? tee.Echo : HostIO.Out;
            HostIO.Out = m_Out = new Tee(echo);
            // Console output is routed through the same Tee, so Console.WriteLine in editor code
            // is both echoed and captured into the text Run returns.
            Console.SetOut(m_Out);
            m_Context = new HostContext();
        }

        /// <summary>Starts the editor on a project: chdir, dataPath, last scene reopened, load hooks run, one delayCall round.</summary>
        public static EditorHost Start(string projectDir)
        {
            // Measured once per process, before any editor work, so BusyWorkers can subtract pool
            // threads that were already busy at startup.
            if (s_OtherWorkers < 0)
                s_OtherWorkers = PoolThreadsBusy();
            // Watch subscribes only once (??=), so repeated starts share a single subscription.
            HttpRequests.Watch();
            var dir = Path.GetFullPath(projectDir ?? ".");
            Directory.CreateDirectory(dir);
            // Later relative paths, such as LastSceneFile, the Library folder and "Assets/..."
            // lookups, depend on this directory change.
            Directory.SetCurrentDirectory(dir);
            ProjectPaths.DataPath = Path.Combine(dir, "Assets");
            var host = new EditorHost(dir);
            // Windows left open by an earlier start in the same process are closed and the
            // selection is cleared before any load hook runs.
            foreach (var window in EditorHooks.OpenWindows())
                window.Close();
            Selection.activeObject = null;
            if (string.IsNullOrEmpty(EditorApplication.applicationPath))
                EditorApplication.applicationPath = DefaultApplicationPath();
            // The order matters: editor types are loaded before the scene is reopened and the
            // hooks run, and Drain then runs the delayCall callbacks and continuations the hooks
            // queued.
            host.Capture(() =>
            {
                var types = LoadEditorTypes();
                ReopenLastScene();
                RunLoadHooks(types);
                host.Drain();
            });
            // Baseline snapshot, so the first Run raises hierarchy-changed only when a command
            // really changes the tree.
            host.m_Tree = Tree();
            return host;
        }

        public static string DefaultApplicationPath()
        {
            var dir = Path.GetDirectoryName(typeof(EditorHost).Assembly.Location) ?? ".";
            var exe = Path.Combine(dir, "BriraDor.EditorHost" + (OperatingSystem.IsWindows() ? ".exe" : ""));
            // Prefers the host executable next to this assembly; otherwise the running process
            // path, falling back to the built path only when the process path is null.
            return File.Exists(exe) ? exe : Environment.ProcessPath ?? exe;
        }

        static void ReopenLastScene()
        {
            // A missing file gives "", so a fresh project starts with just the new empty scene.
            var path = File.Exists(LastSceneFile) ? File.ReadAllText(LastSceneFile).Trim() : "";
            // A new scene is always created first, so an open scene exists even when the
            // remembered path is gone or opening it throws, which Invoke logs.
            SceneStore.NewScene(false);
            if (path != "" && File.Exists(path))
                Invoke(() => SceneStore.Open(path, false));
        }

        static List<Type> LoadEditorTypes()
        {
            // Each referenced assembly loads under its own Invoke, so one that fails is logged and
            // the others still load.
            foreach (var name in Assembly.Load(EditorAssembly).GetReferencedAssemblies())
                Invoke(() => Assembly.Load(name));
            return EditorHooks.EditorTypes().ToList();
        }

        static void RunLoadHooks(List<Type> types)
        {
            // Static constructors of [InitializeOnLoad] types run first, then every static method
            // marked [InitializeOnLoadMethod]; DeclaredOnly keeps an inherited static method from
            // being found again on each derived type.
            foreach (var type in types.Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute), false)))
                Invoke(() => RuntimeHelpers.RunClassConstructor(type.TypeHandle));
            foreach (var method in types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                         .Where(m => m.IsDefined(typeof(InitializeOnLoadMethodAttribute), false)))
                Invoke(() => method.Invoke(null, null));
        }

        /// <summary>
        /// Keeps exceptions in editor code from ending a command: each is logged and the host
        /// carries on with the next step.
        /// </summary>
        static void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // Reflection and type-initializer wrappers are peeled away so the log shows the
                // editor code's own exception; a TargetInvocationException around a
                // TypeInitializationException around an InvalidOperationException logs the
                // InvalidOperationException.
                while ((e is TargetInvocationException || e is TypeInitializationException) && e.InnerException != null)
                    e = e.InnerException;
                // ExitGUIException is how GUI code abandons a pass early, so it is dropped without
                // a log entry.
                if (!(e is ExitGUIException))
                    Debug.LogException(e);
            }
        }

        /// <summary>Host work runs with the main-thread context installed (removed after, so callers' awaits stay out of it).</summary>
        string Capture(Action action)
        {
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(m_Context);
            // Begin starts an empty capture buffer; End returns everything written since, Console
            // output included, and stops capturing.
            m_Out.Begin();
            // The previous context is restored even when action throws.
            try { action(); }
            finally { SynchronizationContext.SetSynchronizationContext(old); }
            return m_Out.End();
        }

        /// <summary>
        /// Writes straight to the echo writer, bypassing capture, so this text is shown but is not
        /// part of what Run returns.
        /// </summary>
        public void Echo(string text) => m_Out.Echo.WriteLine(text);

        /// <summary>Runs one command line and returns what it printed (also echoed to the host's output).</summary>
        public string Run(string commandLine) => Capture(() =>
        {
            // A null line is treated as empty, which Execute ignores.
            Invoke(() => Execute((commandLine ?? "").Trim()));
            Drain();
            // Creating, renaming, reparenting, reordering or deleting objects changes the Tree
            // text; only then is the hierarchy-changed hook raised, followed by another Drain for
            // the work it queues.
            var tree = Tree();
            if (tree != m_Tree)
            {
                Invoke(EditorHooks.RaiseHierarchyChanged);
                Drain();
                m_Tree = Tree();
            }
            // Editors are synced after every command, so a selection changed by a command or by a
            // hook gets its editors created or destroyed right away.
            SyncEditors();
        });

        void Execute(string line)
        {
            var rest = line;
            // The first word picks the command case-insensitively, while rest keeps the arguments
            // in their original case.
            var command = NextArg(ref rest).ToLowerInvariant();
            switch (command)
            {
                case "":
                    break;
                case "menu":
                    // Quotes around the whole menu path are removed, so `menu "Tools/Build"` runs
                    // Tools/Build; the failure message shows rest as it was typed.
                    if (!EditorApplication.ExecuteMenuItem(Unquote(rest)))
                        HostIO.Print($"(no menu item '{rest}')");
                    break;
                case "type":
                case "choose":
                    // The first argument is the control label (quoted when it has spaces) and the
                    // remainder is the value: `type "Project name" "My App"` queues label Project
                    // name with value My App.
                    var label = NextArg(ref rest);
                    HostIO.Queue(command == "type" ? InputKind.Type : InputKind.Choose, label, Unquote(rest));
                    break;
                case "click":
                case "toggle":
                    HostIO.Queue(command == "click" ? InputKind.Click : InputKind.Toggle, Unquote(rest));
                    break;
                case "key":
                    // Key names parse case-insensitively and are queued in the enum's own
                    // spelling, so `key return` queues Return, which Draw parses back into a
                    // KeyCode.
                    if (Enum.TryParse<KeyCode>(rest, true, out var key))
                        HostIO.Queue(InputKind.Key, key.ToString());
                    else
                        HostIO.Print($"(no key '{rest}')");
                    break;
                case "dialog":
                    // Answers are queued and used in order by the dialogs that open later.
                    HostIO.DialogAnswers.Enqueue(Unquote(rest));
                    break;
                case "frame":
                    Frame();
                    break;
                case "wait":
                    Wait(TimeSpan.FromSeconds(30));
                    break;
                case "select":
                    Select(Unquote(rest));
                    break;
                case "inspector":
                    Inspector();
                    break;
                case "sceneview":
                    DrawSceneView();
                    break;
                case "hierarchy":
                    HostIO.Print(string.Join(Environment.NewLine, new[] { "=== Hierarchy ===" }.Concat(EditorHooks.HierarchyLines())));
                    break;
                case "cube":
                    Cube(NextArg(ref rest), Unquote(rest));
                    break;
                case "add":
                    Add(Unquote(rest));
                    break;
                case "quit":
                    Quit();
                    break;
                default:
                    HostIO.Print($"(unknown command '{command}')");
                    break;
            }
        }

        /// <summary>
        /// Splits the first argument off rest and leaves the trimmed remainder in rest; `"A B" C`
        /// returns A B and leaves C, while `x y z` returns x and leaves y z.
        /// </summary>
        static string NextArg(ref string rest)
        {
            rest = rest.TrimStart();
            string arg;
            if (rest.StartsWith("\""))
            {
                var end = rest.IndexOf('"', 1);
                // With no closing quote, end becomes rest.Length, so the argument is everything
                // after the opening quote and rest becomes empty.
                end = end < 0 ? rest.Length : end;
                arg = rest.Substring(1, Math.Max(0, end - 1));
                rest = end + 1 < rest.Length ? rest.Substring(end + 1) : "";
            }
            else
            {
                var end = rest.IndexOf(' ');
                arg = end < 0 ? rest : rest.Substring(0, end);
                rest = end < 0 ? "" : rest.Substring(end + 1);
            }
            rest = rest.Trim();
            return arg;
        }

        static string Unquote(string s)
        {
            s = s.Trim();
            // Only a pair of quotes wrapping the whole string is removed; a lone quote character
            // or a quote at one end only is kept.
            return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
        }

        /// <summary>
        /// Runs posted continuations and delayCall callbacks round after round, since each may
        /// queue more, until a round does nothing; at most 1000 rounds, so a callback that requeues
        /// itself cannot hang the host.
        /// </summary>
        void Drain()
        {
            for (int i = 0; i < 1000; i++)
            {
                bool ran = false;
                // A timeout of 0 makes RunOne return false at once when the queue is empty.
                while (m_Context.RunOne(0))
                    ran = true;
                ran |= EditorHooks.RunDelayCalls();
                if (!ran)
                    break;
            }
        }

        /// <summary>Pumps until idle (nothing posted, no async void or tracked task, no busy worker) for 0.5 s, or the limit.</summary>
        void Wait(TimeSpan limit)
        {
            var start = DateTime.UtcNow;
            // The half-second quiet window counts from the last loop pass that found anything
            // busy, so work that keeps restarting keeps the wait going.
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow - start < limit)
            {
                Drain();
                // Busy means queued continuations, unfinished async void methods, tasks tracked by
                // the editor hooks, pool workers beyond those busy at startup, or HTTP requests in
                // flight.
                bool busy = m_Context.Pending > 0 || m_Context.Operations > 0 || EditorHooks.HasPendingTasks || BusyWorkers() > 0 || HttpRequests.InFlight > 0;
                if (busy)
                    quietSince = DateTime.UtcNow;
                else if (DateTime.UtcNow - quietSince > TimeSpan.FromMilliseconds(500))
                    return;
                // Blocks up to 20 ms for a posted item, so the loop neither spins nor misses a
                // continuation that arrives in between.
                m_Context.RunOne(20);
            }
            // Reached only when the whole limit passes without half a second of quiet.
            HostIO.Print($"(wait: still busy after {limit.TotalSeconds:0} s)");
        }

        /// <summary>HTTP requests in flight (HttpClient's diagnostics), so `wait` also waits for work started and not awaited.</summary>
        sealed class HttpRequests : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            /// <summary>
            /// Changed with Interlocked on whatever thread the handler reports from, and read by
            /// Wait on the host thread.
            /// </summary>
            public static int InFlight;
            static IDisposable s_Subscription;

            public static void Watch() => s_Subscription ??= DiagnosticListener.AllListeners.Subscribe(new HttpRequests());

            public void OnNext(DiagnosticListener listener)
            {
                // Only the HTTP handler's listener is observed, by subscribing this same observer
                // to its events.
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                // Each request event adds one and each response event takes one away.
                if (e.Key == "System.Net.Http.Request")
                    Interlocked.Increment(ref InFlight);
                else if (e.Key == "System.Net.Http.Response")
                    Interlocked.Decrement(ref InFlight);
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        /// <summary>Workers busy before the editor started (a test runner's own), not counted as the editor's work.</summary>
        static int s_OtherWorkers = -1;

        static int BusyWorkers() => PoolThreadsBusy() - s_OtherWorkers;

        static int PoolThreadsBusy()
        {
            ThreadPool.GetMaxThreads(out var max, out _);
            ThreadPool.GetAvailableThreads(out var available, out _);
            // Busy is max minus available; when the caller is itself a pool thread it is left out,
            // so the host does not count itself as work.
            return max - available - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
        }

        void Frame()
        {
            // OpenWindows is queried again on each pass, so a window opened during another's OnGUI
            // is drawn in the same frame; the drawn set draws each window once and stops at 50.
            var drawn = new HashSet<EditorWindow>();
            EditorWindow next;
            while ((next = EditorHooks.OpenWindows().FirstOrDefault(w => !drawn.Contains(w))) != null && drawn.Count < 50)
            {
                drawn.Add(next);
                var window = next;
                var focused = EditorWindow.focusedWindow;
                // A queued key goes to the focused window; when nothing is focused or the focused
                // window has closed, any window drawn may take the next key.
                bool getsKey = focused == window || focused == null || !EditorHooks.OpenWindows().Contains(focused);
                Draw(window.titleContent.text, () => EditorHooks.Call(window, "OnGUI"),
                    () => EditorHooks.OpenWindows().Contains(window), getsKey);
            }
            if (drawn.Count == 0)
                HostIO.Print("(no open windows)");
            // Inputs no control consumed are discarded and listed, so they cannot leak into the
            // next command.
            DropUnusedInput();
        }

        /// <summary>One window's passes (KeyDown for a queued key, else Layout; then Repaint), printing the last frame.</summary>
        void Draw(string title, Action onGui, Func<bool> open, bool takesKey)
        {
            string key = null;
            // TakeKey leaves key null when no key is queued, which selects the Layout pass.
            if (takesKey)
                HostIO.TakeKey(out key);
            // A key replaces the Layout pass with KeyDown; Repaint always follows, so the printed
            // text shows the key's effect.
            var passes = key != null ? new[] { EventType.KeyDown, EventType.Repaint } : new[] { EventType.Layout, EventType.Repaint };
            string text = null;
            foreach (var pass in passes)
            {
                // Checked before each pass, so a window that closes during KeyDown skips Repaint
                // and its last frame is printed with "(closed)".
                if (!open())
                    break;
                Event.current = new Event { type = pass, keyCode = pass == EventType.KeyDown ? Enum.Parse<KeyCode>(key) : KeyCode.None };
                // GUI state is reset before every pass, so each pass starts from the same state.
                EditorHooks.ResetGUI();
                HostIO.BeginFrame(title);
                Invoke(onGui);
                text = HostIO.EndFrame();
            }
            // A plain Layout event is left current after drawing, so code reading Event.current
            // later does not see a stale KeyDown.
            Event.current = new Event { type = EventType.Layout };
            HostIO.Print(text.TrimEnd() + (open() ? "" : "\n(closed)"));
        }

        static void DropUnusedInput()
        {
            var unused = HostIO.Inputs.ToList();
            if (unused.Count == 0)
                return;
            HostIO.Inputs.Clear();
            HostIO.Print("(unused input: " + string.Join(", ", unused) + ")");
        }

        /// <summary>One editor per selected component (or asset), as the Inspector keeps them: OnEnable when selected, OnDisable when not.</summary>
        void SyncEditors()
        {
            var selected = Selection.activeObject;
            var go = selected as GameObject;
            // For a GameObject the targets are its non-null components other than Transform, which
            // the Inspector draws itself; any other selected object is its own single target; no
            // selection gives none.
            var targets = go != null ? go.GetComponents<Component>().Where(c => c != null && !(c is Transform)).Cast<Object>().ToList()
                : selected != null ? new List<Object> { selected } : new List<Object>();
            // Editors whose target left the selection or was destroyed are removed and destroyed;
            // ToList snapshots the list so it can be changed inside the loop.
            foreach (var (target, editor) in m_Editors.Where(e => !targets.Contains(e.target) || e.target == null).ToList())
            {
                m_Editors.Remove((target, editor));
                Invoke(() => Object.DestroyImmediate(editor));
            }
            // Only targets without an editor get one, so existing editors keep their state; a null
            // result is not kept and is tried again on the next sync.
            foreach (var target in targets.Where(t => m_Editors.All(e => e.target != t)))
                Invoke(() =>
                {
                    var editor = Editor.CreateEditor(target);
                    if (editor != null)
                        m_Editors.Add((target, editor));
                });
            // Editors follow the component order; with components Collider then Script, the
            // Collider's editor is drawn first.
            m_Editors.Sort((a, b) => targets.IndexOf(a.target).CompareTo(targets.IndexOf(b.target)));
        }

        void Inspector()
        {
            SyncEditors();
            var selected = Selection.activeObject;
            if (selected == null)
            {
                HostIO.Print("(nothing selected)");
                return;
            }
            // The lambda runs once per pass, so the toggles, text and choices taken during the
            // first pass are applied before Repaint prints the result.
            Draw("Inspector: " + selected.name, () =>
            {
                if (selected is GameObject go)
                {
                    if (HostIO.TakeToggle("active"))
                        go.SetActive(!go.activeSelf);
                    // Text such as "(1, 2.5, 0)" is stripped of parentheses and split on commas;
                    // only three invariant-culture numbers move the object, so "1,2" or "a,b,c"
                    // leaves the position as it was.
                    var xyz = HostIO.TakeText("position", out var typed) ? typed.Trim('(', ')').Split(',') : new string[0];
                    if (xyz.Length == 3 && xyz.All(v => float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
                        go.transform.localPosition = new Vector3(float.Parse(xyz[0], CultureInfo.InvariantCulture), float.Parse(xyz[1], CultureInfo.InvariantCulture), float.Parse(xyz[2], CultureInfo.InvariantCulture));

                    var t = go.transform;
                    if (HostIO.TakeChoice("Tag", out var tag))
                        go.tag = tag;
                    HostIO.Line($"{go.name}  [{(go.activeSelf ? "x" : " ")}] active  tag {go.tag}");
                    HostIO.Line($"-- Transform --  position {t.localPosition}  rotation {t.localEulerAngles}  scale {t.localScale}");
                }
                foreach (var (target, editor) in m_Editors.ToList())
                {
                    if (target == null || editor == null)
                        continue;
                    // Each component gets a header at indent 0 and its editor's fields at indent
                    // 1.
                    HostIO.Indent = 0;
                    HostIO.Line($"-- {target.GetType().Name} --");
                    HostIO.Indent = 1;
                    EditorHooks.ResetGUI();
                    Invoke(editor.OnInspectorGUI);
                }
            }, () => true, true);
            DropUnusedInput();
        }

        void DrawSceneView()
        {
            SyncEditors();
            var view = SceneView.lastActiveSceneView;
            // The drawing view is set for OnSceneGUI and duringSceneGui and cleared in finally,
            // even when drawing throws.
            SceneView.currentDrawingSceneView = view;
            try
            {
                Draw("Scene View", () =>
                {
                    // Each kept editor's OnSceneGUI runs before the duringSceneGui subscribers are
                    // raised.
                    foreach (var (target, editor) in m_Editors.ToList())
                        if (target != null && editor != null)
                            Invoke(() => EditorHooks.Call(editor, "OnSceneGUI"));
                    Invoke(() => SceneView.RaiseDuringSceneGui(view));
                }, () => true, true);
            }
            finally
            {
                SceneView.currentDrawingSceneView = null;
            }
            DropUnusedInput();
        }

        static Object Find(string path)
        {
            // Paths under Assets/ load an asset; any other path names a root object in a loaded
            // scene, then a child path below it.
            if (path.StartsWith("Assets/"))
                return AssetDatabase.LoadAssetAtPath<Object>(path);
            // "World/Player/Hand" looks for roots named World and then Player/Hand under each,
            // returning the first match; "World" alone returns the root itself.
            var parts = path.Trim('/').Split('/', 2);
            for (int i = 0; i < SceneManager.sceneCount; i++)
                foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects().Where(r => r.name == parts[0]))
                {
                    var found = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
                    if (found != null)
                        return found.gameObject;
                }
            return null;
        }

        /// <summary>Selects the objects at one or more paths ("A, B" as a ctrl-click would).</summary>
        static void Select(string path)
        {
            // "" clears the selection; otherwise paths are split on ", ", so "A, B" selects both
            // while "A,B" is read as one path.
            var found = path == "" ? new Object[0] : path.Split(", ").Select(Find).ToArray();
            // If any path finds nothing, the selection is left unchanged.
            if (found.Contains(null))
            {
                HostIO.Print($"(nothing at '{path}')");
                return;
            }
            Selection.objects = found;
            HostIO.Print(found.Length == 0 ? "Selection cleared" : "Selected " + path);
        }

        static void Cube(string parentPath, string name)
        {
            // "" or "/" puts the cube at the scene root; any other path must find a GameObject, so
            // a missing path or an asset is refused.
            var parent = parentPath == "" || parentPath == "/" ? null : Find(parentPath) as GameObject;
            if (parent == null && parentPath != "" && parentPath != "/")
            {
                HostIO.Print($"(no object at '{parentPath}')");
                return;
            }
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.name = name == "" ? "Cube" : name;
            if (parent != null)
                cube.transform.SetParent(parent.transform, false);
            // The new cube becomes the selection, so a following `add` puts components on it.
            Selection.activeGameObject = cube;
            HostIO.Print($"Created {(parent == null ? "" : parentPath.Trim('/') + "/")}{cube.name}");
        }

        static void Add(string typeName)
        {
            var go = Selection.activeGameObject;
            if (go == null)
            {
                HostIO.Print("(nothing selected)");
                return;
            }
            // Names that resolve to no type, or to a type that is not a Component, are refused
            // before AddComponent.
            var type = UnitySerializer.FindType(typeName);
            if (type == null || !typeof(Component).IsAssignableFrom(type))
            {
                HostIO.Print($"(no component type '{typeName}')");
                return;
            }
            go.AddComponent(type);
            HostIO.Print($"Added {type.Name} to {go.name}");
        }

        /// <summary>Fires quitting, saves PlayerPrefs and remembers the open scene for the next start.</summary>
        void Quit()
        {
            // The quitting hook runs before Save, so PlayerPrefs values set by its handlers are
            // written.
            Invoke(EditorHooks.RaiseQuitting);
            PlayerPrefs.Save();
            var path = SceneManager.GetActiveScene().path;
            Directory.CreateDirectory("Library");
            // A null scene path is written as "", which ReopenLastScene treats as no scene to
            // reopen.
            File.WriteAllText(LastSceneFile, path ?? "");
            HasQuit = true;
            HostIO.Print("Bye");
        }

        /// <summary>
        /// One line per scene path, then each object's full path: a root World with child Cube
        /// gives "World" and "World/Cube", so any structural change alters the text.
        /// </summary>
        static string Tree()
        {
            var sb = new StringBuilder();
            void Walk(Transform t, string prefix)
            {
                sb.Append(prefix).Append(t.name).Append('\n');
                for (int i = 0; i < t.childCount; i++)
                    Walk(t.GetChild(i), prefix + t.name + "/");
            }
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                sb.Append(SceneManager.GetSceneAt(i).path).Append('\n');
                foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
                    Walk(root.transform, "");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each character goes to the echo writer and, between Begin and End, into the capture
        /// buffer; the lock keeps writes from other threads whole per character.
        /// </summary>
        public sealed class Tee : TextWriter
        {
            public readonly TextWriter Echo;
            StringBuilder m_Capture;

            public Tee(TextWriter echo) { Echo = echo; }
            public override Encoding Encoding => Encoding.UTF8;
            public void Begin() { lock (this) m_Capture = new StringBuilder(); }
            /// <summary>
            /// Returns "" when Begin was never called, and stops capturing until the next Begin.
            /// </summary>
            public string End() { lock (this) { var s = m_Capture?.ToString() ?? ""; m_Capture = null; return s; } }

            /// <summary>
            /// Only the single-character Write is overridden; TextWriter's other Write overloads
            /// send their text through it.
            /// </summary>
            public override void Write(char value)
            {
                lock (this)
                {
                    Echo.Write(value);
                    m_Capture?.Append(value);
                }
            }

            public override void Flush() => Echo.Flush();
        }
    }
}
