// Stand-in for Unity's UI: UnityEvent listeners, Button, Toggle (its event fires when isOn
// changes, and its ToggleGroup turns the others off), Image, RawImage and Text; and TextMesh
// Pro's texts and input field.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            // Only listeners added in code are called; Unity's UnityEvent also calls the
            // persistent listeners set up in the Inspector.
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    // Unity's UI event system: DragDropManager imports its namespace and uses nothing of it
    public class EventSystem : Behaviour
    {
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();

        public Image image
        {
            // Looks the Image up on the same object on each call; Unity returns the Selectable's
            // target graphic as an Image, which may sit on another object.
            get { return GetComponent<Image>(); }
        }
    }

    public class Toggle : Selectable
    {
        [SerializeField] private bool isOnValue;
        public ToggleGroup group;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get { return isOnValue; }
            set
            {
                if (isOnValue == value)
                {
                    return;
                }
                isOnValue = value;
                // A group keeps one of its toggles on, unless it allows all off
                if (group != null && gameObject.activeInHierarchy && (value || (!group.allowSwitchOff && !group.AnyTogglesOn())))
                {
                    isOnValue = true;
                    group.NotifyToggleOn(this);
                }
                if (isOnValue == value)
                {
                    onValueChanged.Invoke(isOnValue);
                }
            }
        }
    }

    public class ToggleGroup : Behaviour
    {
        public bool allowSwitchOff;

        private List<Toggle> Members()
        {
            var members = new List<Toggle>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                Toggle toggle = go.GetComponent<Toggle>();
                if (toggle != null && toggle.group == this)
                {
                    members.Add(toggle);
                }
            }
            return members;
        }

        internal bool AnyTogglesOn()
        {
            foreach (Toggle t in Members())
            {
                if (t.isOn)
                {
                    return true;
                }
            }
            return false;
        }

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle t in Members())
            {
                if (t != toggle)
                {
                    t.isOn = false;
                }
            }
        }
    }

    public class Image : Behaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class RawImage : Behaviour
    {
        public Texture texture;
    }

    public class Text : Behaviour
    {
        public string text = "";
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : Behaviour
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        private static TMP_InputField focused;
        public string text = "";

        public bool isFocused
        {
            get { return focused == this; }
        }

        public void Select()
        {
            focused = this;
        }
    }
}
