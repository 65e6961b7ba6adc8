// Stand-in for Unity's rendering, camera, animation, audio, particle and Android bridge
// components (UnityEngine), plus UnityEngine.Events and UnityEngine.UI. There is no device here:
// they hold their values, and what the player would see or hear is recorded for the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Texture : Object { }

    public enum TextureFormat { RGB24 }

    /// <summary>Keeps its pixels. ReadPixels has no rendered frame to read, so they stay blank.</summary>
    public class Texture2D : Texture
    {
        private Color[] m_pixels;

        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { Resize(width, height); }

        public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }
        public void SetPixels(Color[] colors) { m_pixels = (Color[])colors.Clone(); }

        public bool Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            m_pixels = new Color[newWidth * newHeight];
            return true;
        }

        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Material : Object
    {
        public Color color = Color.white;

        public Material(string name) { this.name = name; }
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] m_materials = new Material[0];
        [NonSerialized] private bool m_instanced;

        /// <summary>The first read gives this renderer its own copies of its materials, as in Unity.</summary>
        public Material[] materials
        {
            get
            {
                if (!m_instanced)
                {
                    m_instanced = true;
                    m_materials = Array.ConvertAll(m_materials, m => m == null ? null : new Material(m.name + " (Instance)") { color = m.color });
                }
                return (Material[])m_materials.Clone();
            }
            set { m_materials = value; }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    /// <summary>An orthographic camera looking down +z.</summary>
    public sealed class Camera : Behaviour
    {
        [SerializeField] private float m_orthographicSize = 5f;
        [SerializeField] private Rect m_rect = new Rect(0, 0, 1, 1);

        public float orthographicSize { get { return m_orthographicSize; } set { m_orthographicSize = value; } }
        public Rect rect { get { return m_rect; } set { m_rect = value; } }

        private float Aspect { get { return (m_rect.width * Screen.width) / (m_rect.height * Screen.height); } }

        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            return new Vector3((local.x / (m_orthographicSize * Aspect) + 1) / 2, (local.y / m_orthographicSize + 1) / 2, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 v = WorldToViewportPoint(world);
            return new Vector3((m_rect.x + v.x * m_rect.width) * Screen.width, (m_rect.y + v.y * m_rect.height) * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            float vx = (screen.x / Screen.width - m_rect.x) / m_rect.width;
            float vy = (screen.y / Screen.height - m_rect.y) / m_rect.height;
            Vector3 local = new Vector3((vx * 2 - 1) * m_orthographicSize * Aspect, (vy * 2 - 1) * m_orthographicSize, screen.z);
            return transform.position + transform.rotation * local;
        }
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera;
        public float planeDistance = 100;
    }

    /// <summary>Holds its speed and records its triggers; the host ends a state through one of
    /// its StateMachineBehaviours (OnStateExit).</summary>
    public sealed class Animator : Behaviour
    {
        public float speed = 1;
        public List<StateMachineBehaviour> m_behaviours = new List<StateMachineBehaviour>();

        public void SetTrigger(string name)
        {
            EngineHost.Record("anim", gameObject.name + " " + name);
        }

        public void Play(string stateName, int layer, float normalizedTime) { }
    }

    public sealed class AudioSource : Behaviour
    {
        public float volume = 1;
        public float pitch = 1;
        public float time;
        public bool isPaused { get; private set; }

        public void Pause() { isPaused = true; }
        public void UnPause() { isPaused = false; }

        internal override void OnLiveChanged(bool live)
        {
            if (live && GetComponent<DarkTonic.MasterAudio.SoundGroupVariation>() == null) EngineHost.Record("sound", gameObject.name);
        }
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    /// <summary>There is no Java VM: each call is recorded and answers a default.</summary>
    public class AndroidJavaObject : IDisposable
    {
        internal readonly string m_name;

        public AndroidJavaObject(string name) { m_name = name; }

        public void Call(string methodName, params object[] args) { Record(methodName, args); }

        public T Call<T>(string methodName, params object[] args)
        {
            Record(methodName, args);
            return default(T);
        }

        protected void Record(string methodName, object[] args)
        {
            EngineHost.Record("android", m_name + "." + methodName + "(" + string.Join(", ", args) + ")");
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Record(methodName, args);
            return (T)(object)new AndroidJavaObject(m_name + "." + methodName + "()");
        }

        public T GetStatic<T>(string fieldName) { return (T)(object)new AndroidJavaObject(m_name + "." + fieldName); }
    }
}

namespace UnityEngine.Events
{
    /// <summary>A call set in the editor: a target, one of its methods, and an optional argument.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object m_target;
        public string m_methodName;
        public Object m_objectArgument;
        public string m_stringArgument;
        public float m_floatArgument;
        public int m_intArgument;
        public bool m_boolArgument;
        public int m_argumentKind;
    }

    [Serializable]
    public class UnityEvent
    {
        [SerializeField] private List<PersistentCall> m_calls = new List<PersistentCall>();

        public UnityEvent() { }

        /// <summary>Host-side: what the scene's editor would have set.</summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            var call = new PersistentCall { m_target = target, m_methodName = methodName };
            if (argument is Object) { call.m_objectArgument = (Object)argument; call.m_argumentKind = 1; }
            else if (argument is string) { call.m_stringArgument = (string)argument; call.m_argumentKind = 2; }
            else if (argument is float) { call.m_floatArgument = (float)argument; call.m_argumentKind = 3; }
            else if (argument is int) { call.m_intArgument = (int)argument; call.m_argumentKind = 4; }
            else if (argument is bool) { call.m_boolArgument = (bool)argument; call.m_argumentKind = 5; }
            m_calls.Add(call);
        }

        public void Invoke()
        {
            foreach (PersistentCall call in m_calls.ToArray())
            {
                if (call.m_target == null) continue;
                object[] args = call.m_argumentKind == 0 ? new object[0] : new object[] {
                    call.m_argumentKind == 1 ? call.m_objectArgument : call.m_argumentKind == 2 ? call.m_stringArgument :
                    call.m_argumentKind == 3 ? call.m_floatArgument : call.m_argumentKind == 4 ? (object)call.m_intArgument : call.m_boolArgument };
                MethodInfo method = call.m_target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .First(m => m.Name == call.m_methodName && m.GetParameters().Length == args.Length);
                method.Invoke(call.m_target, args);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_color = Color.white;
        [SerializeField] private Material m_material;

        public Color color { get { return m_color; } set { m_color = value; } }
        public Material material { get { return m_material; } set { m_material = value; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_text = "";

        /// <summary>A new text is what the player sees: it is recorded for the host.</summary>
        public string text
        {
            get { return m_text; }
            set
            {
                if (value != m_text) EngineHost.Record("text", name + ": " + value);
                m_text = value;
            }
        }
    }

    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool m_interactable = true;

        public bool interactable { get { return m_interactable; } set { m_interactable = value; } }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_onClick; } }
    }
}
