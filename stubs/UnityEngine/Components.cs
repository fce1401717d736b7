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

    public class Texture2D : Texture
    {
        byte[] m_data = new byte[0];
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// Stores the bytes only; Unity decodes them and resizes the texture. Any non-empty array
        /// succeeds here.
        /// </summary>
        public bool LoadImage(byte[] data) { m_data = data ?? new byte[0]; return m_data.Length > 0; }
        /// <summary>
        /// Gives back the loaded bytes unchanged; Unity encodes the pixels as JPEG.
        /// </summary>
        public byte[] EncodeToJPG() { return m_data; }
        public void Compress(bool highQuality) { }
    }

    public class Sprite : Object
    {
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        public Material() { }
    }

    public class AudioClip : Object
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
    }

    public class AnimationState
    {
        public string name { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float length { get; set; } = 0.5f;
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    /// <summary>Plays a named clip for its length (half a second unless set) over frames.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();
        AnimationState m_playing;
        public AnimationClip clip { get; set; }

        public AnimationState this[string name]
        {
            get
            {
                // An unknown name makes a new state here; Unity's indexer returns null.
                if (!m_states.TryGetValue(name, out var s)) m_states[name] = s = new AnimationState { name = name };
                return s;
            }
        }
        public bool isPlaying { get { return m_playing != null && IsLive(); } }
        bool IsLive() { return m_playing.wrapMode == WrapMode.Loop || m_playing.time < m_playing.length; }
        public bool Play() { return Play(clip != null ? clip.name : "default"); }
        /// <summary>
        /// Always true here, even for a name with no clip, where Unity returns false.
        /// </summary>
        public bool Play(string name)
        {
            m_playing = this[name];
            m_playing.time = 0f;
            m_playing.enabled = true;
            return true;
        }
        public void Stop() { m_playing = null; }
        public void Rewind() { if (m_playing != null) m_playing.time = 0f; }
        public IEnumerator GetEnumerator() { return m_states.Values.GetEnumerator(); }

        void Update()
        {
            if (m_playing != null) m_playing.time += Time.deltaTime * m_playing.speed;
        }
    }

    public class ParticleSystem : Component
    {
        bool m_playing;
        public void Play() { m_playing = true; }
        public void Play(bool withChildren) { m_playing = true; }
    }

    public class Light : Behaviour { }
}
