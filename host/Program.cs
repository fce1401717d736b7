// The start: a console program that does the engine's part. It builds the scene objects that the
// game looks up, adds Match3Application to a GameObject, runs the frame loop through loading, then
// reads one command a line from standard input:
//   frames N | wait S | tree [PATH] | click PATH [N] | type PATH TEXT | drag X1 Y1 X2 Y2 | quit
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Program
{
    const int MaxLoadingSeconds = 60;

    public static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        string data = "save";
        for (int i = 0; i + 1 < args.Length; i++)
            if (args[i] == "--data") data = args[i + 1];
        Start(data);

        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            Execute(line);
        Console.Out.Flush();
        return 0;
    }

    /// <summary>Builds the scene, starts Match3Application and runs the frames of loading.</summary>
    public static bool Start(string dataFolder)
    {
        Application.persistentDataPath = dataFolder;
        BuildScene();
        new GameObject("Match3Application").AddComponent<Match3Application>();

        float shown = -1;
        // Loading waits for work on other threads (the statistics, the word filter), so it is given
        // real time: after the first frames each frame also lets a millisecond pass.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        for (int i = 0; clock.Elapsed.TotalSeconds < MaxLoadingSeconds && !Match3Application.Singleton.LoadingFinished && !Engine.QuitRequested; i++)
        {
            if (i > 100) System.Threading.Thread.Sleep(1);
            Engine.Frame();
            if (Match3Application.LoadingProgress != shown)
            {
                shown = Match3Application.LoadingProgress;
                Console.WriteLine("loading " + shown + "%");
            }
        }
        Console.WriteLine(Match3Application.Singleton.LoadingFinished ? "loaded" : "loading did not finish");
        return Match3Application.Singleton.LoadingFinished;
    }

    /// <summary>Runs one command line.</summary>
    public static void Execute(string line)
    {
        var parts = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts[0].StartsWith("#")) return;
        try
        {
            Run(parts, line.Trim());
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + e.Message);
        }
    }

    /// <summary>The roots, cameras, anchors and loading bar that the game finds by name.</summary>
    static void BuildScene()
    {
        foreach (var rootName in new[] { "NGUIRootGameArea", "NGUIRootUI" })
        {
            var root = new GameObject(rootName);
            root.AddComponent<UIRoot>();
            var camera = new GameObject(rootName == "NGUIRootUI" ? "CameraUI" : "Camera");
            camera.transform.parent = root.transform;
            camera.AddComponent<Camera>();
            camera.AddComponent<UICamera>();
            foreach (var anchor in new[] { "TopAnchor", "CenterAnchor", "BottomAnchor" })
                new GameObject(anchor).transform.parent = root.transform;
        }
        var panel = new GameObject("LoadingPanel");
        new GameObject("LoadingHead").transform.parent = panel.transform;
        var bar = new GameObject("LoadingBar");
        bar.transform.parent = panel.transform;
        bar.AddComponent<UISprite>().width = 600;
    }

    static void Run(string[] parts, string line)
    {
        switch (parts[0])
        {
            case "frames":
                for (int i = 0; i < int.Parse(parts[1]) && !Engine.QuitRequested; i++) Engine.Frame();
                break;
            case "wait":
                Engine.Run(float.Parse(parts[1], CultureInfo.InvariantCulture));
                break;
            case "tree":
                foreach (var root in Engine.SceneRoots)
                    Print(root.transform, "", parts.Length > 1 ? parts[1] : null);
                break;
            case "click":
                {
                    var go = FindByPath(parts[1], parts.Length > 2 ? int.Parse(parts[2]) : 1);
                    if (go == null) { Console.WriteLine("no active node " + parts[1]); return; }
                    UICamera.Notify(go, "OnClick", null);
                    Console.WriteLine("clicked " + PathOf(go.transform));
                    break;
                }
            case "type":
                {
                    var go = FindByPath(parts[1]);
                    var input = go != null ? go.GetComponent<UIInput>() : null;
                    if (input == null) { Console.WriteLine("no active input " + parts[1]); return; }
                    input.value = line.Substring(line.IndexOf(parts[1], StringComparison.Ordinal) + parts[1].Length).Trim();
                    Console.WriteLine("typed " + PathOf(go.transform));
                    break;
                }
            case "drag":
                Drag(Num(parts[1]), Num(parts[2]), Num(parts[3]), Num(parts[4]));
                break;
            case "quit":
                Engine.Pause(true);
                Application.Quit();
                Console.WriteLine("quit");
                break;
            default:
                Console.WriteLine("unknown command " + parts[0]);
                break;
        }
    }

    static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>Presses at one screen point, moves to the other over frames and releases there.</summary>
    static void Drag(float x1, float y1, float x2, float y2)
    {
        const int steps = 5;
        Input.SetMouse(new Vector3(x1, y1), true);
        Engine.Frame();
        for (int i = 1; i <= steps; i++)
        {
            Input.SetMouse(new Vector3(x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps), true);
            Engine.Frame();
        }
        Input.SetMouse(new Vector3(x2, y2), false);
        Engine.Frame();
        Console.WriteLine("dragged");
    }

    static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    /// <summary>The n-th (first by default) active node, depth first, whose path is PATH or ends with "/PATH".</summary>
    static GameObject FindByPath(string path, int n = 1)
    {
        foreach (var root in Engine.SceneRoots)
        {
            var found = Find(root.transform, path, ref n);
            if (found != null) return found;
        }
        return null;
    }

    static GameObject Find(Transform t, string path, ref int n)
    {
        if (!t.gameObject.activeInHierarchy) return null;
        var full = PathOf(t);
        if ((full == path || full.EndsWith("/" + path)) && --n == 0) return t.gameObject;
        foreach (Transform child in t)
        {
            var found = Find(child, path, ref n);
            if (found != null) return found;
        }
        return null;
    }

    static void Print(Transform t, string indent, string under)
    {
        if (!t.gameObject.activeInHierarchy) return;
        var full = PathOf(t);
        bool inside = under == null || full == under || full.EndsWith("/" + under) || full.StartsWith(under + "/") || full.Contains("/" + under + "/");
        if (inside)
        {
            var sb = new StringBuilder(indent).Append(t.name);
            var p = t.localPosition;
            sb.Append(string.Format(CultureInfo.InvariantCulture, " ({0:0.#},{1:0.#})", p.x, p.y));
            var label = t.GetComponent<UILabel>();
            if (label != null) sb.Append(" label=\"").Append(label.text).Append('"');
            foreach (var c in t.gameObject.GetComponents<Component>())
            {
                // UISprite and the game's other sprite holders (such as the map's mesh sprites).
                var sprite = c.GetType().GetProperty("spriteName")?.GetValue(c) ?? c.GetType().GetField("spriteName")?.GetValue(c);
                if (!string.IsNullOrEmpty(sprite as string)) sb.Append(" sprite=").Append(sprite);
            }
            Console.WriteLine(sb.ToString());
            indent += "  ";
        }
        foreach (Transform child in t) Print(child, indent, under);
    }
}
