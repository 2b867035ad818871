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

    // What Animation and Animator share: their clips, and the one playing, whose events are
    // called when it ends
    public class ClipPlayer : Behaviour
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

        internal bool StartClip(string name)
        {
            AnimationClip clip = clips.Find(c => c.name == name);
            if (clip != null)
            {
                playing = clip;
                playedFor = 0f;
            }
            return clip != null;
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

    public class Animation : ClipPlayer
    {
        public bool Play(string animation)
        {
            if (!StartClip(animation))
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            return true;
        }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    // Its clips are the states the host gives the object, each named after the trigger that
    // starts it
    public class Animator : ClipPlayer
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void SetTrigger(string name)
        {
            parameters[name] = true;
            StartClip(name);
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
        public Color color = Color.white;

        internal Material()
        {
        }

        public Material(Material source)
        {
            color = source.color;
        }

        // A shader property; nothing is drawn here, so nothing reads it back
        public void SetFloat(string name, float value)
        {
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
