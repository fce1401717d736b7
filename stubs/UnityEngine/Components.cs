// Stand-in for Unity's art, physics and animation components. Nothing is drawn or simulated:
// they keep the state the game sets on them; an Animation plays for its clip's length, in frames.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        byte[] m_data = new byte[0];
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        public bool LoadImage(byte[] data) { m_data = data ?? new byte[0]; return m_data.Length > 0; }
        public byte[] EncodeToPNG() { return m_data; }
        public byte[] EncodeToJPG() { return m_data; }
        public void Apply() { }
        public void Compress(bool highQuality) { }
        public Color GetPixel(int x, int y) { return Color.clear; }
        public void SetPixel(int x, int y, Color c) { }
    }

    public class RenderTexture : Texture { }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source?.shader; }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; }
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        public void SetFloat(string name, float value) { m_values[name] = value; }
        public float GetFloat(string name) { return m_values.TryGetValue(name, out var v) ? (float)v : 0f; }
        public void SetColor(string name, Color value) { m_values[name] = value; }
        public void SetTexture(string name, Texture value) { m_values[name] = value; }
        public void SetVector(string name, Vector4 value) { m_values[name] = value; }
    }

    public class AudioClip : Object
    {
        public float length { get { return 0f; } }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; } = new Material();
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get; set; } = new Material[0];
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; }
        public bool isVisible { get { return enabled; } }
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
    }
    public class Collider2D : Collider { }
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; }
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 0.5f;
        public WrapMode wrapMode { get; set; }
    }

    public class AnimationState
    {
        public string name { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float length { get; set; } = 0.5f;
        public float normalizedTime { get { return length > 0 ? time / length : 1f; } set { time = value * length; } }
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationClip clip { get; set; }
    }

    /// <summary>Plays a named clip for its length (half a second unless set) over frames.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();
        AnimationState m_playing;
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public AnimationClip clip { get; set; }

        public AnimationState this[string name]
        {
            get
            {
                if (!m_states.TryGetValue(name, out var s)) m_states[name] = s = new AnimationState { name = name };
                return s;
            }
        }
        public bool isPlaying { get { return m_playing != null && IsLive(); } }
        public bool IsPlaying(string name) { return m_playing != null && m_playing.name == name && IsLive(); }
        bool IsLive() { return m_playing.wrapMode == WrapMode.Loop || m_playing.time < m_playing.length; }
        public bool Play() { return Play(clip != null ? clip.name : "default"); }
        public bool Play(string name)
        {
            m_playing = this[name];
            m_playing.time = 0f;
            m_playing.enabled = true;
            return true;
        }
        public bool Play(string name, PlayMode mode) { return Play(name); }
        public bool Play(PlayMode mode) { return Play(); }
        public void CrossFade(string name) { Play(name); }
        public AnimationState PlayQueued(string name) { Play(name); return m_playing; }
        public void Stop() { m_playing = null; }
        public void Stop(string name) { if (m_playing != null && m_playing.name == name) m_playing = null; }
        public void Sample() { }
        public void Rewind() { if (m_playing != null) m_playing.time = 0f; }
        public void AddClip(AnimationClip c, string name) { this[name].clip = c; this[name].length = c.length; }
        public AnimationClip GetClip(string name) { return m_states.TryGetValue(name, out var s) ? s.clip : null; }
        public int GetClipCount() { return m_states.Count; }
        public IEnumerator GetEnumerator() { return m_states.Values.GetEnumerator(); }

        void Update()
        {
            if (m_playing != null) m_playing.time += Time.deltaTime * m_playing.speed;
        }
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
        public void Play(string state) { }
        public void Play(string state, int layer, float normalizedTime) { }
        public void SetTrigger(string name) { }
        public void SetBool(string name, bool value) { }
        public void SetInteger(string name, int value) { }
        public void SetFloat(string name, float value) { }
    }

    public class ParticleSystem : Component
    {
        bool m_playing;
        public bool isPlaying { get { return m_playing; } }
        public bool isStopped { get { return !m_playing; } }
        public bool loop { get; set; }
        public float duration { get { return 1f; } }
        public void Play() { m_playing = true; }
        public void Play(bool withChildren) { m_playing = true; }
        public void Stop() { m_playing = false; }
        public void Stop(bool withChildren) { m_playing = false; }
        public void Pause() { m_playing = false; }
        public void Clear() { }
        public void Simulate(float t) { }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip c) { }
    }

    public class Light : Behaviour { }
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }
}
