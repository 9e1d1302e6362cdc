// Part of the Unity engine stand-in: assets and value-only rendering/audio components (Material, Texture, Renderer, Camera, AudioSource...).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public sealed class Cubemap : Texture { }

    public sealed class Sprite : Object { }

    public sealed class AudioClip : Object
    {
        private float m_Length = 1f;
        public float length { get { return m_Length; } }
    }

    public class Material : Object
    {
        private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public Material()
        {
            m_Colors["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            if (source == null) { m_Colors["_Color"] = Color.white; return; }
            name = source.name;
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Floats = new Dictionary<string, float>(source.m_Floats);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }

        public Texture GetTexture(string name)
        {
            Texture t;
            return m_Textures.TryGetValue(name, out t) ? t : null;
        }

        public void SetColor(string name, Color value) { m_Colors[name] = value; }

        public Color GetColor(string name)
        {
            Color c;
            return m_Colors.TryGetValue(name, out c) ? c : new Color(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string name, float value) { m_Floats[name] = value; }

        public float GetFloat(string name)
        {
            float f;
            return m_Floats.TryGetValue(name, out f) ? f : 0f;
        }

        public bool HasProperty(string name)
        {
            return m_Textures.ContainsKey(name) || m_Colors.ContainsKey(name) || m_Floats.ContainsKey(name);
        }

        internal override Object CloneAsset()
        {
            return new Material(this);
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_SharedMaterial;
        private Material m_Instance;

        /// <summary>Size of the rendered box (art is missing); gives bounds.</summary>
        public Vector3 size = Vector3.one;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }

        public Material sharedMaterial
        {
            get { return m_SharedMaterial; }
            set { m_SharedMaterial = value; m_Instance = null; }
        }

        public Material material
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = m_SharedMaterial != null ? new Material(m_SharedMaterial) : new Material();
                    if (m_SharedMaterial != null) m_Instance.name = m_SharedMaterial.name + " (Instance)";
                    m_SharedMaterial = m_Instance;
                }
                return m_Instance;
            }
            set
            {
                m_Instance = value;
                m_SharedMaterial = value;
            }
        }

        public Bounds bounds
        {
            get { return new Bounds(transform.position, size); }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_Depth;

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        public float depth
        {
            get { return m_Depth; }
            set { m_Depth = value; }
        }

        public static Camera main
        {
            get
            {
                foreach (Object o in Host.FindLive(typeof(Camera)))
                {
                    Camera c = (Camera)o;
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }
    }

    public sealed class Light : Behaviour
    {
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private Color m_Color = Color.white;

        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public sealed class LensFlare : Behaviour
    {
        [SerializeField] private float m_Brightness = 1f;
        [SerializeField] private Color m_Color = Color.white;

        public float brightness { get { return m_Brightness; } set { m_Brightness = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public sealed class Projector : Behaviour { }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    // Keeps values only; isPlaying follows Play/Stop and the clip length in scaled time.
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Mute;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private float m_MinDistance = 1f;
        [SerializeField] private float m_MaxDistance = 500f;

        private bool m_Playing;
        private bool m_Paused;
        private double m_StartTime;
        private float m_PausedAt;
        private double m_OneShotEnd = double.NegativeInfinity;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }
        public float minDistance { get { return m_MinDistance; } set { m_MinDistance = value; } }
        public float maxDistance { get { return m_MaxDistance; } set { m_MaxDistance = value; } }

        internal override void OnInternalAwake()
        {
            if (m_PlayOnAwake && m_Clip != null && enabled) Play();
        }

        private float Elapsed
        {
            get
            {
                if (m_Paused) return m_PausedAt;
                return (float)(Time.s_Time - m_StartTime);
            }
        }

        public bool isPlaying
        {
            get
            {
                if (Time.s_Time < m_OneShotEnd) return true;
                if (!m_Playing || m_Paused) return false;
                if (m_Loop) return true;
                float len = m_Clip != null ? m_Clip.length : 0f;
                if (Elapsed >= len) { m_Playing = false; return false; }
                return true;
            }
        }

        public float time
        {
            get
            {
                if (!m_Playing || m_Clip == null) return 0f;
                float t = Elapsed;
                float len = m_Clip.length;
                if (len <= 0f) return 0f;
                return m_Loop ? t % len : System.Math.Min(t, len);
            }
            set
            {
                m_StartTime = Time.s_Time - value;
                m_PausedAt = value;
            }
        }

        public void Play()
        {
            m_Playing = true;
            m_Paused = false;
            m_StartTime = Time.s_Time;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_OneShotEnd = double.NegativeInfinity;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_PausedAt = Elapsed;
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            m_StartTime = Time.s_Time - m_PausedAt;
        }

        // A one-shot plays over the source's own clip; isPlaying stays true until it ends.
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) return;
            m_OneShotEnd = System.Math.Max(m_OneShotEnd, Time.s_Time + clip.length);
        }
    }

    public sealed class ParticleSystem : Component
    {
        public bool playOnAwake = true;
        private bool m_Playing;
        private int m_Particles;

        public bool isPlaying { get { return m_Playing; } }
        public bool isStopped { get { return !m_Playing; } }
        public int particleCount { get { return m_Particles; } }

        internal override void OnInternalAwake()
        {
            if (playOnAwake) Play();
        }

        public void Play() { m_Playing = true; }
        public void Play(bool withChildren)
        {
            Play();
            if (!withChildren) return;
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) ps.m_Playing = true;
        }

        public void Stop() { m_Playing = false; }
        public void Stop(bool withChildren)
        {
            Stop();
            if (!withChildren) return;
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) ps.m_Playing = false;
        }

        public void Clear() { m_Particles = 0; }
        public void Emit(int count) { m_Particles += count; }
    }

    public sealed class Animator : Behaviour
    {
        private string m_State;

        internal string state { get { return m_State; } }

        public void Play(string stateName)
        {
            m_State = stateName;
        }

        public void Play(string stateName, int layer)
        {
            m_State = stateName;
        }
    }
}
