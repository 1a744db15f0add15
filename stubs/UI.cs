// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems) and TextMeshPro (TMPro).
// A text that changes prints "[<object name>] <text>": this is the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events {
    public class UnityEvent {
        List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        internal T Copy<T>() where T : UnityEvent, new() => new T { listeners = listeners.ToList() };
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
    }

    public class UnityEvent<T> {
        List<Action<T>> listeners = new List<Action<T>>();
        public void AddListener(Action<T> call) => listeners.Add(call);
        internal E Copy<E>() where E : UnityEvent<T>, new() => new E { listeners = listeners.ToList() };
        public void Invoke(T arg) { foreach (var l in listeners.ToList()) l(arg); }
    }
}

namespace UnityEngine.UI {
    using DG.Tweening;
    using UnityEngine.Events;

    public class Graphic : Behaviour {
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>
        /// Fades color.a itself in this stub, unlike Unity UI, where CrossFadeAlpha tweens the
        /// CanvasRenderer's alpha and leaves color unchanged.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) =>
            this.DOFade(alpha, duration).SetUpdate(ignoreTimeScale);
    }

    public class Image : Graphic { }

    public class Selectable : Behaviour {
        public bool interactable { get; set; } = true;
        public Image image => GetComponent<Image>();
        public bool IsInteractable() => interactable && isActiveAndEnabled;
        public void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
    }

    public class Button : Selectable {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();
        /// <summary>
        /// A clone keeps every listener added with AddListener in this stub; Unity's Instantiate
        /// copies only persistent listeners, not ones added at runtime.
        /// </summary>
        internal override void Cloned() => onClick = onClick.Copy<ButtonClickedEvent>();
    }

    public class Slider : Selectable {
        public float value { get; set; }
    }
}

namespace UnityEngine.EventSystems {
    public class EventSystem : Behaviour {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }
        internal override void OnAwake() => current = this;
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace TMPro {
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class TMP_TextInfo {
        public int lineCount;
    }

    public class TMP_Text : Graphic {
        string value = "";
        public string text {
            get => value;
            set {
                if (this.value == value) return;
                this.value = value;
                if (!Engine.building) Engine.Print($"[{name}] {value}");
            }
        }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        public float characterSpacing { get; set; }
        // One line per line break, none for an empty text.
        public TMP_TextInfo textInfo => new TMP_TextInfo { lineCount = string.IsNullOrEmpty(value) ? 0 : value.Split('\n').Length };
    }

    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable {
        public class OnChangeEvent : UnityEvent<string> { }
        string value = "";
        public OnChangeEvent onValueChanged { get; private set; } = new OnChangeEvent();
        internal override void Cloned() => onValueChanged = onValueChanged.Copy<OnChangeEvent>();
        public string text {
            get => value;
            set {
                if (this.value == value) return;
                this.value = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
