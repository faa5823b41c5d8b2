// Stand-in for the engine's UI: Text, Image, Slider, Button, InputField, ScrollRect, CanvasGroup and
// the EventSystem keep their state and draw nothing; TextMeshPro's text and gradients likewise.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> _calls = new List<Action>();
        public void AddListener(Action a) => _calls.Add(a);
        public void RemoveListener(Action a) => _calls.Remove(a);
        public void RemoveAllListeners() => _calls.Clear();
        public void Invoke() { foreach (var a in _calls.ToArray()) a(); }
    }
    public class UnityEvent<T>
    {
        readonly List<Action<T>> _calls = new List<Action<T>>();
        public void AddListener(Action<T> a) => _calls.Add(a);
        public void RemoveAllListeners() => _calls.Clear();
        public void Invoke(T v) { foreach (var a in _calls.ToArray()) a(v); }
    }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Canvas : Behaviour { public RenderMode renderMode; public int sortingOrder; public Camera worldCamera; }
    public class CanvasGroup : Component { float _alpha = 1; public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); } public bool interactable = true, blocksRaycasts = true; }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour { public Color color = Color.white; public Material material; public bool raycastTarget = true; }
    public class MaskableGraphic : Graphic { }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public class Text : MaskableGraphic { public string text = ""; public int fontSize = 14; public TextAnchor alignment; }
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite, overrideSprite;
        public Type type;
        public float fillAmount = 1;
        public bool preserveAspect;
    }
    public class RawImage : MaskableGraphic { public Texture texture; }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public virtual void Select() { if (EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject); }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : Events.UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0, maxValue = 1;
        public bool wholeNumbers;
        float _value;
        public float value
        {
            get => _value;
            set
            {
                float v = Mathf.Clamp(wholeNumbers ? Mathf.Round(value) : value, minValue, maxValue);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        float _value;
        public float value { get => _value; set => _value = Mathf.Clamp01(value); }
        public float size = 0.2f;
    }

    public class ScrollRect : MonoBehaviour
    {
        public Scrollbar verticalScrollbar, horizontalScrollbar;
        public RectTransform content;
        public float verticalNormalizedPosition { get => verticalScrollbar ? verticalScrollbar.value : 0; set { if (verticalScrollbar) verticalScrollbar.value = value; } }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : Events.UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent(), onEndEdit = new OnChangeEvent();
        public int characterLimit;
        public Text textComponent;
        public Graphic placeholder;
        string _text = "";
        public string text
        {
            get => _text;
            set { string v = value ?? ""; if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit); if (v == _text) return; _text = v; onValueChanged.Invoke(v); }
        }
        public bool isFocused { get; private set; }
        public void ActivateInputField() { if (interactable && isActiveAndEnabled) { isFocused = true; Select(); } }
        public void DeactivateInputField() => isFocused = false;
        void OnDisable() => isFocused = false;
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public GameObject firstSelectedGameObject;
        void OnEnable() { if (current == null) current = this; }
        void OnDisable() { if (current == this) current = null; }
        public void SetSelectedGameObject(GameObject go)
        {
            var old = currentSelectedGameObject ? currentSelectedGameObject.GetComponent<UI.InputField>() : null;
            currentSelectedGameObject = go;
            if (old && (go == null || old.gameObject != go)) old.DeactivateInputField();
        }
    }
}

namespace TMPro
{
    public class TMP_ColorGradient : UnityEngine.ScriptableObject
    {
        public UnityEngine.Color topLeft = UnityEngine.Color.white, topRight = UnityEngine.Color.white, bottomLeft = UnityEngine.Color.white, bottomRight = UnityEngine.Color.white;
    }
    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public string text = "";
        public float fontSize = 36;
        public TMP_ColorGradient colorGradientPreset;
        public bool enableVertexGradient;
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform;
        public float weight;
    }

    /// <summary>Keeps its transform at the offset it had from the source when it became active.</summary>
    public class ParentConstraint : Behaviour
    {
        readonly List<ConstraintSource> _sources = new List<ConstraintSource>();
        bool _active;
        Vector3 _offset;
        Quaternion _rotOffset;
        public Vector3 translationAtRest, rotationAtRest;
        public bool locked = true;
        public int sourceCount => _sources.Count;

        static ParentConstraint() { Engine.AfterUpdate += () => { foreach (var c in Object.FindObjectsOfType<ParentConstraint>()) c.Apply(); }; }

        public int AddSource(ConstraintSource s) { _sources.Add(s); return _sources.Count - 1; }
        public ConstraintSource GetSource(int i) => _sources[i];
        public void SetSource(int i, ConstraintSource s) => _sources[i] = s;
        public void RemoveSource(int i) => _sources.RemoveAt(i);
        public bool constraintActive
        {
            get => _active;
            set
            {
                if (value && !_active && _sources.Count > 0 && _sources[0].sourceTransform)
                {
                    var src = _sources[0].sourceTransform;
                    _offset = src.InverseTransformPoint(transform.position);
                    _rotOffset = Quaternion.Inverse(src.rotation) * transform.rotation;
                }
                _active = value;
            }
        }

        void Apply()
        {
            if (!_active || !enabled || _sources.Count == 0 || !_sources[0].sourceTransform) return;
            var src = _sources[0].sourceTransform;
            transform.position = src.TransformPoint(_offset);
            transform.rotation = src.rotation * _rotOffset;
        }
    }
}

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
        public void ClearCorners() => corners = new Vector3[0];
    }
    public struct NavMeshHit { public Vector3 position, normal; public float distance; public bool hit; }

    /// <summary>The navigation mesh is the ground colliders: a point samples onto the ground below or
    /// above it, and a path is the straight line between two sampled points.</summary>
    public class OffMeshLink : Behaviour { public Transform startTransform, endTransform; public bool activated = true; }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        public static bool SamplePosition(Vector3 p, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            int ground = LayerMask.GetMask("Ground", "Default");
            if (!Physics.Raycast(p + Vector3.up * maxDistance, Vector3.down, out var h, maxDistance * 2, ground, QueryTriggerInteraction.Ignore)) return false;
            hit = new NavMeshHit { position = h.point, normal = h.normal, distance = Vector3.Distance(p, h.point), hit = true };
            return true;
        }
        public static bool CalculatePath(Vector3 from, Vector3 to, int areaMask, NavMeshPath path)
        {
            bool ok = SamplePosition(from, out var a, 5, areaMask) & SamplePosition(to, out var b, 5, areaMask);
            path.corners = ok ? new[] { a.position, b.position } : new Vector3[0];
            path.status = ok ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
            return ok;
        }
    }
}
