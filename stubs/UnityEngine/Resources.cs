// Stand-in for the Unity engine (UnityEngine.Resources, TextAsset, ScriptableObject): text assets
// read from the Resources folder beside the program, blank placeholders for art.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static partial class Resources
    {
        /// <summary>The folder that holds the shipped resources; the program's own Resources folder unless a host points elsewhere.</summary>
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                // Only these three extensions are tried, unlike Unity, which also loads text
                // assets from files such as .xml, .csv and .html.
                foreach (string ext in new[] { ".json", ".txt", ".bytes" })
                {
                    string file = Path.Combine(root, path + ext);
                    // Each call rereads the file into a new object; Unity returns the same loaded
                    // asset on repeated loads.
                    if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                }
                return null;
            }
            if (IsArt(systemTypeInstance))
            {
                if (typeof(Component).IsAssignableFrom(systemTypeInstance))
                {
                    // Art held by a component (a UI font) comes on an inactive object of its own, kept across loads.
                    var holder = new GameObject(Path.GetFileName(path));
                    holder.SetActive(false);
                    holder.m_dontDestroyOnLoad = true;
                    return holder.AddComponent(systemTypeInstance);
                }
                var art = (Object)Activator.CreateInstance(systemTypeInstance, true);
                art.name = Path.GetFileName(path);
                return art;
            }
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_done = true, m_progress = 1f }; }
        /// <summary>
        /// Does nothing in this stub; Unity frees the asset's data here.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
    }

    public partial class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset() : this(new byte[0]) { }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
        public byte[] bytes { get { return m_bytes; } }
        public override string ToString() { return text; }
    }

    public partial class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            o.name = "";
            World.CallMethod(o, "Awake", null);
            World.CallMethod(o, "OnEnable", null);
            return o;
        }
        public static ScriptableObject CreateInstance(string className)
        {
            Type t = World.FindType(className, typeof(ScriptableObject));
            return t != null ? CreateInstance(t) : null;
        }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }
}
