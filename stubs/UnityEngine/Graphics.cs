// Stand-in for Unity's renderers, materials, textures, sprites, particles, animators and audio.
// Nothing is drawn or heard: each component keeps the state the game sets (sprite, colour, enabled,
// sorting, material properties, clip/volume/pitch/playing, animator parameters and state) so the host
// can show it and tests can read it. Missing art is a blank placeholder object.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Components only store what the game sets. Each frame Host runs Advance on every active
    /// Animator, which then follows its controller's transitions, and AudioSource adds each played
    /// clip's name to Host.Sounds.
    /// </summary>
    public class Renderer : Component
    {
        private static readonly List<string> sortingLayers = new List<string> { "Default", "Grid Background", "Floor Objects", "Solid Objects", "GUI" };

        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_Material;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private int m_SortingOrder;
        private bool materialIsInstance;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material material
        {
            get
            {
                if (!materialIsInstance)
                {
                    m_Material = m_Material == null ? new Material((Shader)null) { name = "Default-Material" } : new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    materialIsInstance = true;
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                materialIsInstance = true;
            }
        }

        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }

        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }

        public int sortingLayerID
        {
            get
            {
                // Returns the name's place in a list shared by all renderers and appends a name
                // not yet listed; Unity returns the layer's unique ID, not its place.
                if (!sortingLayers.Contains(m_SortingLayerName))
                {
                    sortingLayers.Add(m_SortingLayerName);
                }
                return sortingLayers.IndexOf(m_SortingLayerName);
            }
        }

        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a new shader of that name; Unity returns null for a shader it can't find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader) { name = shader == null ? "Material" : shader.name; }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
            foreach (KeyValuePair<string, float> pair in source.floats)
            {
                floats[pair.Key] = pair.Value;
            }
        }

        public Texture mainTexture { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Vector2 mainTextureOffset { get; set; }

        public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }

        public float GetFloat(string propertyName)
        {
            float value;
            return floats.TryGetValue(propertyName, out value) ? value : 0f;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
            name = string.Empty;
        }

        public void SetPixels(Color[] colors) { pixels = colors.ToArray(); }

        /// <summary>
        /// There is no wrap mode here: an x past the width reads the next row, and an index past
        /// the array throws. Unity clamps or repeats coordinates by the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[y * width + x]; }

        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture == null ? string.Empty : texture.name };
        }
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Color32 color;
        }

        [SerializeField] private Color m_StartColor = Color.white;
        public int maxParticles;
        private Particle[] particles;

        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public bool isPlaying { get; private set; } = true;
        public bool isPaused { get; private set; }

        private Particle[] Particles
        {
            get
            {
                if (particles == null)
                {
                    // The first read makes maxParticles live particles, all of startColor; Unity's
                    // count starts at zero and grows only as the system emits.
                    particles = Enumerable.Repeat(new Particle { color = m_StartColor }, maxParticles).ToArray();
                }
                return particles;
            }
        }

        public int particleCount { get { return Particles.Length; } }

        public int GetParticles(Particle[] destination)
        {
            int count = System.Math.Min(destination.Length, Particles.Length);
            System.Array.Copy(Particles, destination, count);
            return count;
        }

        public void SetParticles(Particle[] source, int size) { particles = source.Take(size).ToArray(); }

        public void Play()
        {
            isPlaying = true;
            isPaused = false;
        }

        public void Pause()
        {
            isPlaying = false;
            isPaused = true;
        }

        public void Stop()
        {
            isPlaying = false;
            isPaused = false;
        }
    }

    /// <summary>
    /// The few transitions a prefab needs: when a parameter is set (a trigger, or a bool to a value) the
    /// animator goes to a state, as an animator controller asset would.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal class Transition
        {
            public string Parameter;
            public bool IsTrigger;
            public bool Value;
            public string ToState;
        }

        internal readonly List<Transition> transitions = new List<Transition>();
        internal readonly Dictionary<string, string> stateEvents = new Dictionary<string, string>();

        public string DefaultState = string.Empty;

        public void AddTrigger(string trigger, string toState)
        {
            transitions.Add(new Transition { Parameter = trigger, IsTrigger = true, ToState = toState });
        }

        public void AddBool(string parameter, bool value, string toState)
        {
            transitions.Add(new Transition { Parameter = parameter, Value = value, ToState = toState });
        }

        /// <summary>An animation event: the state's clip calls that function on its object when it starts.</summary>
        public void AddEvent(string state, string function)
        {
            stateEvents[state] = function;
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string state;

        internal AnimatorStateInfo(string state, float normalizedTime)
        {
            this.state = state;
            this.normalizedTime = normalizedTime;
        }

        public float normalizedTime { get; private set; }

        public bool IsName(string name) { return state == name; }
    }

    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private readonly HashSet<string> triggers = new HashSet<string>();
        private string state;
        private float stateTime;

        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                state = null;
            }
        }

        public string CurrentState
        {
            get
            {
                if (state == null)
                {
                    state = m_Controller == null ? string.Empty : m_Controller.DefaultState;
                }
                return state;
            }
        }

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { return parameters.ContainsKey(name) && (bool)parameters[name]; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public float GetFloat(string name) { return parameters.ContainsKey(name) ? (float)parameters[name] : 0f; }
        public void SetTrigger(string name) { triggers.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }

        public void Play(string stateName) { Play(stateName, 0, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            stateTime = normalizedTime;
            string function;
            if (m_Controller != null && m_Controller.stateEvents.TryGetValue(stateName, out function))
            {
                Host.SendMessage(gameObject, function);
            }
        }

        public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(CurrentState, stateTime); }

        public void Update(float deltaTime) { Advance(deltaTime); }

        internal void Advance(float deltaTime)
        {
            if (m_Controller != null)
            {
                foreach (RuntimeAnimatorController.Transition transition in m_Controller.transitions)
                {
                    // Checks every transition in list order, whatever the current state, so a set
                    // trigger always fires and several transitions can fire in one call, with the
                    // last one winning. Unity follows only transitions that leave the current
                    // state.
                    bool fires = transition.IsTrigger ? triggers.Remove(transition.Parameter) : GetBool(transition.Parameter) == transition.Value && CurrentState != transition.ToState;
                    if (fires)
                    {
                        Play(transition.ToState);
                    }
                }
            }
            // normalizedTime grows by seconds times speed, as if every clip lasted one second;
            // Unity divides elapsed time by the clip's length.
            stateTime += deltaTime * speed;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // Stays true until Stop or Pause; Unity clears it once a clip that does not loop has
            // ended.
            isPlaying = true;
            if (m_Clip != null)
            {
                Host.Sounds.Add(m_Clip.name);
            }
        }

        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = m_Clip != null; }

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (oneShot != null)
            {
                Host.Sounds.Add(oneShot.name);
            }
        }

        public void PlayOneShot(AudioClip oneShot) { PlayOneShot(oneShot, 1f); }
    }

    public class Canvas : Behaviour
    {
    }
}
