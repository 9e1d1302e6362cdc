// Part of the Unity engine stand-in: assets and value-only rendering/audio components (Material, Texture, Renderer, Camera, AudioSource...).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }

    public sealed class Cubemap : Texture { }

    public sealed class Sprite : Object { }

    public sealed class AudioClip : Object
    {
        /// <summary>
        /// Every clip reports a length of one second here, unlike Unity, where length is the clip's
        /// actual duration.
        /// </summary>
        private float m_Length = 1f;
        public float length { get { return m_Length; } }
    }

    public class Material : Object
    {
        private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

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
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }

        public void SetColor(string name, Color value) { m_Colors[name] = value; }

        public Color GetColor(string name)
        {
            Color c;
            return m_Colors.TryGetValue(name, out c) ? c : new Color(0f, 0f, 0f, 0f);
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

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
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

    public sealed class Light : Behaviour { }

    public sealed class LensFlare : Behaviour { }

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
        [SerializeField] private float m_MaxDistance = 500f;

        private bool m_Playing;
        private double m_StartTime;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }
        public float maxDistance { get { return m_MaxDistance; } set { m_MaxDistance = value; } }

        internal override void OnInternalAwake()
        {
            if (m_PlayOnAwake && m_Clip != null && enabled) Play();
        }

        private float Elapsed
        {
            get
            {
                // This uses scaled game time and ignores pitch, unlike Unity, where playback runs
                // in real time at the pitch's speed regardless of Time.timeScale.
                return (float)(Time.s_Time - m_StartTime);
            }
        }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing) return false;
                if (m_Loop) return true;
                float len = m_Clip != null ? m_Clip.length : 0f;
                if (Elapsed >= len) { m_Playing = false; return false; }
                return true;
            }
        }

        public void Play()
        {
            m_Playing = true;
            m_StartTime = Time.s_Time;
        }

        public void Stop()
        {
            m_Playing = false;
        }
    }

    public sealed class ParticleSystem : Component
    {
        private bool m_Playing;

        public bool isPlaying { get { return m_Playing; } }

        internal override void OnInternalAwake()
        {
            Play();
        }

        public void Play() { m_Playing = true; }

        public void Stop() { m_Playing = false; }
    }

    public sealed class Animator : Behaviour
    {
        /// <summary>
        /// Does nothing here, unlike Unity, which switches the animator to the named state.
        /// </summary>
        public void Play(string stateName)
        {
        }
    }
}
