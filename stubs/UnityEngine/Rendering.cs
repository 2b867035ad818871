// Stand-in for Unity's animation, rendering and sound parts: Animation plays named clips whose
// events call the object's behaviours when the clip ends, Animator keeps its parameters, plays the
// clip named after a trigger (with its events) and reports its state finished, a particle system
// plays for a second, and the rest hold plain values (there is no art here).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationEvent
    {
        public string functionName;
    }

    public class AnimationClip : Object
    {
        public float length;
        internal readonly List<AnimationEvent> events = new List<AnimationEvent>();

        public void AddEvent(AnimationEvent evt)
        {
            events.Add(evt);
        }

        // At the clip's end: each event calls its method on the object's behaviours
        internal void CallEvents(GameObject go)
        {
            foreach (AnimationEvent evt in events)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour)
                    {
                        Engine.SendMessage(c, evt.functionName);
                    }
                }
            }
        }
    }

    public class Animation : Behaviour
    {
        [SerializeField] private List<AnimationClip> clips = new List<AnimationClip>();
        private AnimationClip playing;
        private float playedFor;

        public bool isPlaying
        {
            get { return playing != null; }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            clip.name = newName;
            clips.Add(clip);
        }

        public bool Play(string animation)
        {
            AnimationClip clip = clips.Find(c => c.name == animation);
            if (clip == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            playing = clip;
            playedFor = 0f;
            return true;
        }

        internal override void Tick()
        {
            if (playing != null && (playedFor += Time.deltaTime) >= playing.length)
            {
                AnimationClip ended = playing;
                playing = null;
                ended.CallEvents(gameObject);
            }
        }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        // The states the host gives the object, each named after the trigger that starts it
        [SerializeField] private List<AnimationClip> clips = new List<AnimationClip>();
        private AnimationClip playing;
        private float playedFor;

        public void SetTrigger(string name)
        {
            parameters[name] = true;
            AnimationClip clip = clips.Find(c => c.name == name);
            if (clip != null)
            {
                playing = clip;
                playedFor = 0f;
            }
        }

        public void SetBool(string name, bool value)
        {
            parameters[name] = value;
        }

        public bool GetBool(string name)
        {
            return parameters.TryGetValue(name, out object value) && value is bool b && b;
        }

        public void SetInteger(string name, int value)
        {
            parameters[name] = value;
        }

        public int GetInteger(string name)
        {
            return parameters.TryGetValue(name, out object value) && value is int i ? i : 0;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { normalizedTime = 1f };
        }

        internal override void Tick()
        {
            if (playing != null && (playedFor += Time.deltaTime) >= playing.length)
            {
                AnimationClip ended = playing;
                playing = null;
                ended.CallEvents(gameObject);
            }
        }
    }

    public class Texture : Object
    {
    }

    public class Sprite : Object
    {
        public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Color color = Color.white;

        internal Material()
        {
        }

        public Material(Material source)
        {
            color = source.color;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;

        public Material material
        {
            get { return sharedMaterial ?? (sharedMaterial = new Material()); }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class ParticleSystem : Component
    {
        private float stopsAt = -1f;

        // A burst lasts a second of game time
        public bool isPlaying
        {
            get { return Time.time < stopsAt; }
        }

        public void Play()
        {
            stopsAt = Time.time + 1f;
        }
    }

    public class AudioSource : Behaviour
    {
        public bool mute;
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }
}
