// The host's scene setup and command loop (Unity's part): builds the start scene and runs typed commands between frames.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

public class HostShell
{
    /// <summary>
    /// Mirrors Engine.quitRequested; Main's read loop stops reading commands once it is true.
    /// </summary>
    public bool quit { get { return Engine.quitRequested; } }

    // Points the engine at the Resources folder and a data folder.
    public static void Setup(string resourcesRoot, string dataPath)
    {
        // A null root means "search for one", and null data uses a fixed folder under the system
        // temp path.
        Engine.ResourcesRoot = resourcesRoot ?? FindResources();
        Engine.DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "game-host-data");
        // Creating a folder that already exists does nothing, so repeated runs reuse the same data
        // folder.
        Directory.CreateDirectory(Engine.DataPath);
        // The game assembly has to be loaded here because FindType searches only assemblies
        // already loaded. If it is missing, only a warning is logged and later lookups of its
        // types return null.
        try { Assembly.Load("Game"); } catch (IOException) { Debug.LogWarning("host: Game assembly not found"); }
    }

    /// <summary>
    /// Tries Resources next to the executable first. Otherwise it climbs from the executable's
    /// folder through each parent looking for src/Resources. If neither exists, it returns the
    /// local path anyway.
    /// </summary>
    static string FindResources()
    {
        var local = Path.Combine(AppContext.BaseDirectory, "Resources");
        if (Directory.Exists(local)) return local;
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
        {
            var p = Path.Combine(d.FullName, "src", "Resources");
            if (Directory.Exists(p)) return p;
        }
        return local;
    }

    /// <summary>
    /// Needs the full, namespace-qualified name (hence "UnityEngine.BoxCollider"). The lookup is
    /// GetType with throwOnError false, and the first loaded assembly that has the type wins.
    /// </summary>
    public static Type FindType(string name)
    {
        return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null);
    }

    /// <summary>
    /// An unknown type logs a warning and returns null, so the scene is still built, just without
    /// that component.
    /// </summary>
    static Component Add(GameObject go, string typeName)
    {
        var t = FindType(typeName);
        if (t == null) { Debug.LogWarning("host: no type " + typeName); return null; }
        return go.AddComponent(t);
    }

    // What the start scene holds: /Root, /Desktop (UIRoot, UIPanel) with Camera (Camera, UICamera) and ScreenModalShade, the main camera, then GlobalManager on /Root.
    public void BuildScene()
    {
        var root = new GameObject("Root");
        var desktop = new GameObject("Desktop");
        desktop.layer = 5;
        Add(desktop, "UIRoot");
        Add(desktop, "UIPanel");
        var uiCam = new GameObject("Camera");
        uiCam.layer = 5;
        // Passing false keeps the child's local position at zero under its new parent instead of
        // keeping its world position.
        uiCam.transform.SetParent(desktop.transform, false);
        uiCam.AddComponent<Camera>();
        Add(uiCam, "UICamera");
        // The shade that modal screens clone (XScreenModalShade): a clickable full-screen texture.
        var shade = new GameObject("ScreenModalShade");
        shade.transform.SetParent(desktop.transform, false);
        // Deactivated before its components are added, so the shade sits inert as a template until
        // something activates it or a copy of it.
        shade.SetActive(false);
        foreach (var t in new[] { "XTextureWithScreenMask", "UIButton", "UnityEngine.BoxCollider", "XScreenModalShade" }) Add(shade, t);
        var main = new GameObject("Main Camera") { tag = "MainCamera" };
        main.AddComponent<Camera>();
        // Keeps the main camera alive across level loads.
        UnityEngine.Object.DontDestroyOnLoad(main);
        // GlobalManager is added last, after every other start-scene object exists.
        Add(root, "GlobalManager");
    }

    /// <summary>
    /// Returns null for blank or "#" lines, so nothing is printed for them. Failures, "screen",
    /// "wait" and "quit" return early without the trailing Engine.Step.
    /// </summary>
    public string Execute(string line)
    {
        line = (line ?? "").Trim();
        if (line.Length == 0 || line.StartsWith("#")) return null;
        int sp = line.IndexOf(' ');
        // Splits at the first space, e.g. "click /Desktop/OK" gives the command "click" and the
        // argument "/Desktop/OK".
        string cmd = sp < 0 ? line : line.Substring(0, sp), arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
        string result;
        switch (cmd)
        {
            case "click":
                {
                    var go = GameObject.Find(arg);
                    if (go == null) return "no object " + arg;
                    // Replays a tap as press down, press up, then click. OnMouseDown then reaches
                    // plain Unity mouse handlers, and DontRequireReceiver stops an error when
                    // there is none.
                    UICamera.Notify(go, "OnPress", true);
                    UICamera.Notify(go, "OnPress", false);
                    UICamera.Notify(go, "OnClick", null);
                    go.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
                    result = "ok";
                    break;
                }
            case "input":
                {
                    int s = arg.IndexOf(' ');
                    // The path ends at the first space and the text keeps everything after it,
                    // spaces included.
                    string path = s < 0 ? arg : arg.Substring(0, s), text = s < 0 ? "" : arg.Substring(s + 1);
                    var go = GameObject.Find(path);
                    if (go == null) return "no object " + path;
                    // The first component with a public string "value" property is taken to be the
                    // input field.
                    var input = go.GetComponents<Component>().FirstOrDefault(c => c.GetType().GetProperty("value")?.PropertyType == typeof(string));
                    if (input == null) return "no input on " + path;
                    input.GetType().GetProperty("value").SetValue(input, text);
                    // Submit may be of any visibility but must take no parameters; it is called
                    // only if the component has one.
                    input.GetType().GetMethod("Submit", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(input, null);
                    result = "ok";
                    break;
                }
            case "screen":
                return Screen();
            case "wait":
                // The invariant culture makes "0.5" parse the same under any locale. Text that is
                // not a number throws, which Main prints as "error ...".
                Engine.Run(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                return "ok";
            case "add":
                {
                    var t = FindType(arg);
                    if (t == null || !typeof(Component).IsAssignableFrom(t)) return "no component type " + arg;
                    // A sample's demo scene (Samples/<TYPE>.prefab) brings the objects its script finds; else a bare object.
                    if (File.Exists(Path.Combine(Engine.ResourcesRoot, "Samples", arg + ".prefab")))
                        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Samples/" + arg)).name = arg;
                    else
                        new GameObject(arg).AddComponent(t);
                    result = "ok";
                    break;
                }
            case "menu":
                {
                    // As the editor's context menu: PATH is an object of the scene, else a prefab of Resources (e.g. UI/PlaygroundUI);
                    // ITEM (the rest of the line) names the [ContextMenu] methods of its components to run.
                    GameObject go = null;
                    string item = null;
                    // Tries each space from the left as the end of the path, and the first prefix
                    // that resolves wins. For "UI/PlaygroundUI Reset All" it tries
                    // "UI/PlaygroundUI" first, leaving the item "Reset All". An argument without a
                    // space never enters the loop.
                    for (int s = arg.IndexOf(' '); s > 0 && go == null; s = arg.IndexOf(' ', s + 1))
                    {
                        string path = arg.Substring(0, s);
                        // A prefab is loaded but not instantiated, so its menu methods run on the
                        // loaded asset itself.
                        go = GameObject.Find(path) ?? (File.Exists(Path.Combine(Engine.ResourcesRoot, path + ".prefab")) ? Resources.Load<GameObject>(path) : null);
                        item = arg.Substring(s + 1).Trim();
                    }
                    if (go == null) return "no object " + arg;
                    // Only parameterless instance methods whose ContextMenu item matches the text
                    // exactly are collected, across every component of the object.
                    var run = go.GetComponents<Component>().SelectMany(c => c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Where(m => m.GetParameters().Length == 0 && m.GetCustomAttributes<ContextMenu>().Any(a => a.menuItem == item)).Select(m => (c, m))).ToList();
                    if (run.Count == 0) return "no menu " + item + " on " + arg.Substring(0, arg.Length - item.Length).Trim();
                    foreach (var (c, m) in run)
                        try { m.Invoke(c, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    result = "ok";
                    break;
                }
            case "quit":
                Application.Quit();
                return "bye";
            default:
                return "unknown command " + cmd + " (click PATH | input PATH TEXT | screen | wait SECONDS | add TYPE | menu PATH ITEM | quit)";
        }
        // Successful click, input, add and menu commands get one engine step before the reply, so
        // their effects are processed first.
        Engine.Step();
        return result;
    }

    /// <summary>
    /// Builds an absolute path such as "/Desktop/Camera", the form GameObject.Find accepts for an
    /// object under a root.
    /// </summary>
    static string PathOf(Transform t) { return t.parent == null ? "/" + t.name : PathOf(t.parent) + "/" + t.name; }

    // Each active object under /Desktop with a text (UILabel…), a UIButton or a guide point (the `point` sprite): "path: text".
    public static string Screen()
    {
        var sb = new StringBuilder();
        // The leading "/" only matches a root object named Desktop.
        var desktop = GameObject.Find("/Desktop");
        if (desktop == null) return "";
        // Inactive objects are skipped; Desktop's own components are included.
        foreach (var c in desktop.GetComponentsInChildren<Component>())
        {
            // The text property wins: a component with one is never listed as a button or point.
            // An object with several matching components gives one line per component.
            var p = c.GetType().GetProperty("text", typeof(string));
            if (p != null) sb.AppendLine(PathOf(c.transform) + ": " + p.GetValue(c));
            else if (c.GetType().Name == "UIButton") sb.AppendLine(PathOf(c.transform) + ": [button]");
            else if (c.GetType().Name == "UISprite" && c.name == "point") sb.AppendLine(PathOf(c.transform) + ": [point]");
        }
        // Drops the final newline; with no Desktop or nothing to list, the result is empty.
        return sb.ToString().TrimEnd();
    }
}
