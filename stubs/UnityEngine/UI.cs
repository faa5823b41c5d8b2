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
        public void Invoke() { foreach (var a in _calls.ToArray()) a(); }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Component { float _alpha = 1; public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); } public bool interactable = true, blocksRaycasts = true; }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour { public Color color = Color.white; public Material material; }
    public class Text : Graphic { public string text = ""; public int fontSize = 14; }
    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public virtual void Select() { if (EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject); }
    }

    public class Button : Selectable
    {
    }

    public class Slider : Selectable
    {
        public float minValue = 0, maxValue = 1;
        float _value;
        /// <summary>
        /// Setting value only clamps here; Unity's Slider also rounds when wholeNumbers is on and
        /// raises onValueChanged, which this stub lacks.
        /// </summary>
        public float value { get => _value; set => _value = Mathf.Clamp(value, minValue, maxValue); }
    }

    public class Scrollbar : Selectable
    {
        float _value;
        public float value { get => _value; set => _value = Mathf.Clamp01(value); }
    }

    public class ScrollRect : MonoBehaviour
    {
        public Scrollbar verticalScrollbar;
    }

    public class InputField : Selectable
    {
        string _text = "";
        public string text { get => _text; set => _text = value ?? ""; }
        public bool isFocused { get; private set; }
        /// <summary>
        /// Focus is granted at once here; Unity's InputField only becomes focused on its next
        /// update after ActivateInputField.
        /// </summary>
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
        void OnEnable() { if (current == null) current = this; }
        void OnDisable() { if (current == this) current = null; }
        /// <summary>
        /// Only an InputField on the previously selected object is told to deactivate; Unity's
        /// EventSystem instead sends deselect and select events to the objects involved.
        /// </summary>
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
    }
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
        public float fontSize = 36;
        public TMP_ColorGradient colorGradientPreset;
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

        static ParentConstraint() { Engine.AfterUpdate += () => { foreach (var c in Object.FindObjectsOfType<ParentConstraint>()) c.Apply(); }; }

        public int AddSource(ConstraintSource s) { _sources.Add(s); return _sources.Count - 1; }
        public void SetSource(int index, ConstraintSource s) => _sources[index] = s;
        public bool constraintActive
        {
            get => _active;
            set
            {
                // Turning the constraint on captures the current offset from the first source
                // here; Unity's ParentConstraint keeps the offsets set on it and blends all
                // sources by weight.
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
    }
    public struct NavMeshHit { public Vector3 position, normal; public float distance; public bool hit; }

    /// <summary>The navigation mesh is the ground colliders: a point samples onto the ground below or
    /// above it, and a path is the straight line between two sampled points.</summary>
    public class OffMeshLink : Behaviour { }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>
        /// areaMask is ignored here; any collider on the Ground or Default layer within maxDistance
        /// above or below the point counts as the navigation mesh.
        /// </summary>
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
