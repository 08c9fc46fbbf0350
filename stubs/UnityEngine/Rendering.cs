// Stand-in for the Unity engine's cameras, renderers and art assets (Camera, Renderer, Material,
// Shader, Texture, Texture2D, AudioClip, Font, Gizmos, Screen, QualitySettings):
// state is kept and read back, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Resources
    {
        /// <summary>Art that a load by name answers with a blank placeholder.</summary>
        static bool IsArt(Type type)
        {
            return typeof(Texture).IsAssignableFrom(type) || typeof(AudioClip).IsAssignableFrom(type) || typeof(Font).IsAssignableFrom(type)
                || typeof(Material).IsAssignableFrom(type) || typeof(Shader).IsAssignableFrom(type) || typeof(UIFont).IsAssignableFrom(type);
        }
    }

    public partial class Component
    {
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
    }

    public sealed partial class GameObject
    {
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
    }

    public static partial class Screen
    {
        static int s_width = 960, s_height = 640;
        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }
        public static bool fullScreen;
        /// <summary>
        /// The new size and mode take effect at once here. Unity applies a resolution change only
        /// when the current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { s_width = width; s_height = height; fullScreen = fullscreen; }
    }

    public static partial class QualitySettings
    {
        static int s_level = 2;
        public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
        public static int GetQualityLevel() { return s_level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_level = Mathf.Clamp(index, 0, names.Length - 1); }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public partial class Camera : Behaviour
    {
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public float orthographicSize = 5f;
        public bool orthographic;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>
        /// Always null here because nothing renders; in Unity it is the camera that is rendering at
        /// that moment.
        /// </summary>
        public static Camera current { get { return null; } }
        public static Camera main
        {
            get
            {
                // Unity returns the first enabled camera tagged MainCamera, but this loop returns
                // the first tagged one whether it is enabled or not.
                foreach (Object o in World.FindAll(typeof(Camera))) if (((Camera)o).CompareTag("MainCamera")) return (Camera)o;
                return null;
            }
        }
        /// <summary>
        /// Every camera in the world is returned, including disabled ones, while Unity lists only
        /// enabled cameras.
        /// </summary>
        public static Camera[] allCameras { get { return World.FindAll(typeof(Camera)).ConvertAll(o => (Camera)o).ToArray(); } }

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
            set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }
        public float pixelWidth { get { return pixelRect.width; } }
        public float pixelHeight { get { return pixelRect.height; } }
        public float aspect { get { return pixelRect.height == 0f ? 1f : pixelRect.width / pixelRect.height; } }

        /// <summary>Half the view's height and width at a distance along the view.</summary>
        void HalfExtents(float distance, out float halfW, out float halfH)
        {
            halfH = orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            halfW = halfH * aspect;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfW, halfH;
            HalfExtents(local.z, out halfW, out halfH);
            return new Vector3(halfW == 0f ? 0.5f : 0.5f + local.x / (2f * halfW), halfH == 0f ? 0.5f : 0.5f + local.y / (2f * halfH), local.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfW, halfH;
            HalfExtents(position.z, out halfW, out halfH);
            var local = new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.width == 0f ? 0f : (position.x - r.x) / r.width, r.height == 0f ? 0f : (position.y - r.y) / r.height, position.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
            return new Ray(near, far - near);
        }
    }

    public partial class Renderer : Component
    {
        [SerializeField] Material[] m_sharedMaterials = new Material[0];
        [SerializeField] bool m_enabled = true;
        bool m_instanced;
        public int sortingLayerID;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public bool castShadows = true;
        public bool receiveShadows = true;

        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
        /// <summary>The world box of the mesh of a MeshFilter beside it; without one, the renderer's position.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null || mesh.vertexCount == 0) return new Bounds(transform.position, Vector3.zero);
                return transform.TransformBounds(mesh.bounds);
            }
        }
        /// <summary>
        /// Unity sets isVisible by whether any camera actually renders the object. Here nothing is
        /// culled, so the flag only combines the renderer's enabled state with the object's active
        /// state.
        /// </summary>
        public bool isVisible { get { return m_enabled && gameObject.activeInHierarchy; } }
        public Material sharedMaterial
        {
            get { return m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null; }
            set { if (m_sharedMaterials.Length == 0) m_sharedMaterials = new Material[1]; m_sharedMaterials[0] = value; }
        }
        public Material[] sharedMaterials { get { return m_sharedMaterials; } set { m_sharedMaterials = value ?? new Material[0]; } }
        /// <summary>The first read copies the shared materials, so changes stay with this renderer.</summary>
        public Material material { get { return materials.Length > 0 ? materials[0] : null; } set { sharedMaterial = value; m_instanced = true; } }
        public Material[] materials
        {
            get
            {
                if (!m_instanced)
                {
                    for (int ii = 0; ii < m_sharedMaterials.Length; ++ii)
                        if (m_sharedMaterials[ii] != null) m_sharedMaterials[ii] = new Material(m_sharedMaterials[ii]);
                    m_instanced = true;
                }
                return m_sharedMaterials;
            }
            set { m_sharedMaterials = value ?? new Material[0]; m_instanced = true; }
        }
    }

    public partial class Shader : Object
    {
        public int maximumLOD;
        /// <summary>The queue the shader draws in; the stand-in's shaders use the geometry queue.</summary>
        public int renderQueue { get { return 2000; } }
        /// <summary>
        /// Any name gives a new shader here, where Unity returns null for a shader name it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();
        public Shader shader;
        public int renderQueue = 2000;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            name = source.name;
            foreach (var pair in source.m_properties) m_properties[pair.Key] = pair.Value;
        }
        internal Material() { }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        /// <summary>
        /// Only properties already set on this material count here. Unity checks whether the
        /// material's shader declares the property, so a property the shader has but nobody has set
        /// gives true there and false here.
        /// </summary>
        public bool HasProperty(string propertyName) { return m_properties.ContainsKey(propertyName); }
        public void SetColor(string propertyName, Color color) { m_properties[propertyName] = color; }
        public Color GetColor(string propertyName) { object v; return m_properties.TryGetValue(propertyName, out v) ? (Color)v : Color.white; }
        public void SetFloat(string propertyName, float value) { m_properties[propertyName] = value; }
        public float GetFloat(string propertyName) { object v; return m_properties.TryGetValue(propertyName, out v) ? (float)v : 0f; }
        public void SetTexture(string propertyName, Texture texture) { m_properties[propertyName] = texture; }
        public Texture GetTexture(string propertyName) { object v; return m_properties.TryGetValue(propertyName, out v) ? (Texture)v : null; }
    }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public partial class Texture2D : Texture
    {
        Color[] m_pixels;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        internal Texture2D() { }

        Color[] Pixels
        {
            get
            {
                int n = Math.Max(0, width) * Math.Max(0, height);
                if (m_pixels == null || m_pixels.Length != n) m_pixels = new Color[n];
                return m_pixels;
            }
        }

        /// <summary>Pixels are kept (clamped to the edges when read); Apply has nothing to upload.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            Pixels[y * width + x] = color;
        }
        public Color GetPixel(int x, int y)
        {
            if (width <= 0 || height <= 0) return Color.clear;
            return Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        }
        public void Apply() { }
    }

    public partial class AudioClip : Object
    {
        public float length;
    }

    public partial class Font : Object
    {
        /// <summary>Glyphs are not rendered here, so there is nothing to prepare.</summary>
        public void RequestCharactersInTexture(string characters, int size) { }
    }

    public static partial class Gizmos
    {
        public static Color color;
        /// <summary>
        /// Each gizmo call does nothing here; Unity draws the line, ray or icon in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }
}
