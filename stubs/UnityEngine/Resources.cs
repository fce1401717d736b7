// Stand-in for Unity's Resources folder. Files are read from "Resources/" beside the program.
// A view "<path>.prefab" is plain text, one line per node: the node's path from the view's root
// ("." for the root itself, a leading "!" for a node that starts inactive, "%20" for a space),
// then the type names of its components, e.g. "Other/CloseBtn UIButton UISprite". It becomes a
// template GameObject that is outside the scene and never runs; Instantiate copies it into the scene.
// "<path>.txt" (or ".bytes") loads as a TextAsset. Art that is not there (textures, sprites,
// materials, sounds) loads as a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        /// <summary>The folder that stands for Unity's Resources folder.</summary>
        public static string RootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type type)
        {
            string key = type.Name + ":" + path;
            if (s_cache.TryGetValue(key, out var cached)) return cached;
            Object result = null;
            string file = Path.Combine(RootPath, path);
            if ((type == typeof(Object) || type == typeof(GameObject)) && File.Exists(file + ".prefab"))
                result = LoadView(path, File.ReadAllLines(file + ".prefab"));
            else if ((type == typeof(Object) || type == typeof(TextAsset)) && File.Exists(file + ".txt"))
                result = new TextAsset(File.ReadAllBytes(file + ".txt"));
            else if ((type == typeof(Object) || type == typeof(TextAsset)) && File.Exists(file + ".bytes"))
                result = new TextAsset(File.ReadAllBytes(file + ".bytes"));
            else if (typeof(Texture).IsAssignableFrom(type) || type == typeof(Sprite) || type == typeof(Material)
                || type == typeof(AudioClip) || type == typeof(Shader))
                result = (Object)Activator.CreateInstance(type, true);
            if (result != null)
            {
                result.name = Path.GetFileName(path);
                s_cache[key] = result;
            }
            return result;
        }

        static GameObject LoadView(string path, string[] lines)
        {
            var root = new GameObject(Path.GetFileName(path), true) { m_isAsset = true };
            foreach (var raw in lines)
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                var nodePath = tokens[0];
                bool inactive = nodePath.StartsWith("!");
                if (inactive) nodePath = nodePath.Substring(1);
                nodePath = nodePath.Replace("%20", " ");
                var node = nodePath == "." ? root : Node(root, nodePath);
                if (inactive) node.m_activeSelf = false;
                foreach (var typeName in tokens.Skip(1))
                {
                    var c = (Component)Activator.CreateInstance(FindType(typeName), true);
                    c.m_gameObject = node;
                    node.m_components.Add(c);
                }
            }
            return root;
        }

        static GameObject Node(GameObject root, string path)
        {
            var t = root.transform;
            foreach (var part in path.Split('/'))
            {
                var child = t.m_children.FirstOrDefault(c => c.name == part);
                if (child == null)
                {
                    var go = new GameObject(part, true) { m_isAsset = true };
                    go.transform.m_parent = t;
                    t.m_children.Add(go.transform);
                    child = go.transform;
                }
                t = child;
            }
            return t.gameObject;
        }

        /// <summary>A component type by its name, from the stand-ins or the game.</summary>
        public static Type FindType(string name)
        {
            if (s_types.TryGetValue(name, out var type)) return type;
            type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .Where(t => typeof(Component).IsAssignableFrom(t) && (t.Name == name || t.FullName == name))
                .OrderBy(t => t.FullName == name ? 0 : 1).FirstOrDefault();
            if (type == null) throw new InvalidOperationException("No component type named " + name);
            return s_types[name] = type;
        }
    }
}
