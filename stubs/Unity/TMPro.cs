// Stand-in for TextMesh Pro (TMPro): text, input field and dropdown state and events; nothing is
// drawn. The dropdown makes a "Dropdown List" object when clicked, as TMP does.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public bool enableVertexGradient { get; set; }
        public Material fontSharedMaterial { get; set; }
        /// <summary>
        /// Does nothing in this stub; in TextMesh Pro it regenerates the text mesh at once.
        /// </summary>
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        [SerializeField] string m_Text = "";
        [NonSerialized] public OnChangeEvent onValueChanged = new OnChangeEvent();
        [NonSerialized] public SubmitEvent onEndEdit = new SubmitEvent();

        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>Ends editing, as losing focus or pressing Return does.</summary>
        internal void EndEdit() => onEndEdit.Invoke(m_Text);
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }
        [NonSerialized] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [NonSerialized] public DropdownEvent onValueChanged = new DropdownEvent();
        GameObject list;

        public List<OptionData> options { get => m_Options; set => m_Options = value; }

        public int value
        {
            get => m_Value;
            set
            {
                int v = m_Options.Count == 0 ? 0 : Mathf.Clamp(value, 0, m_Options.Count - 1);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        public void ClearOptions() { m_Options.Clear(); m_Value = 0; }
        public void AddOptions(List<string> texts) { foreach (var t in texts) m_Options.Add(new OptionData(t)); }
        /// <summary>
        /// Empty here, so no caption changes; TextMesh Pro's version updates the caption text and
        /// image to show the current value.
        /// </summary>
        public void RefreshShownValue() { }

        /// <summary>Opens the list: a child named "Dropdown List" with a RectTransform.</summary>
        public void Show()
        {
            if (list) return;
            // Only an empty, sized child is made here, with no item for any option; TextMesh Pro
            // builds the list from the dropdown's template.
            list = new GameObject("Dropdown List", typeof(RectTransform));
            list.transform.SetParent(transform, false);
            ((RectTransform)list.transform).sizeDelta = new Vector2(160, 30 * Math.Max(1, m_Options.Count));
        }
    }
}

namespace Shapes2D
{
    /// <summary>Stand-in for the Shapes2D asset's Shape component: only the angles the samples set.</summary>
    public class Shape : MonoBehaviour
    {
        public class UserProps
        {
            public float startAngle;
            public float endAngle = 360f;
        }

        public UserProps settings = new UserProps();
    }
}
