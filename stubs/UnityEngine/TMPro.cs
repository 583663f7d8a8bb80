// Stand-in for TextMesh Pro: text, input field and dropdown components keeping their state and firing
// their events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }
    public enum TextAlignmentOptions { Left = 257, Center = 514, Right = 516, Justified = 520, TopLeft = 257, Midline = 4610 }

    public class TMP_SpriteCharacter
    {
        public uint glyphIndex { get; set; }
        public string name { get; set; }
    }

    public class TMP_SpriteAsset : UnityEngine.Object
    {
        // A blank asset (the art is missing) still has a few blank glyphs, so what lists them has entries.
        public List<TMP_SpriteCharacter> spriteCharacterTable { get; } = Enumerable.Range(0, 8).Select(i => new TMP_SpriteCharacter { glyphIndex = (uint)i, name = "" }).ToList();
    }
    public class TMP_FontAsset : UnityEngine.Object { }

    public abstract class TMP_Text : MaskableGraphic
    {
        string _text = "";
        public virtual string text { get { return _text; } set { _text = value ?? ""; } }
        public float fontSize { get; set; } = 36;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public bool richText { get; set; } = true;
        public bool enableWordWrapping { get; set; } = true;
        public bool enableAutoSizing { get; set; }
        public TMP_SpriteAsset spriteAsset { get; set; }
        /// <summary>
        /// The stub estimates this from the line count and font size, unlike TextMesh Pro, which
        /// measures the laid-out glyphs; preferredWidth likewise estimates from the longest line's
        /// character count.
        /// </summary>
        public float preferredHeight { get { return text.Split('\n').Length * fontSize * 1.2f; } }
        public float preferredWidth { get { return text.Split('\n').Max(l => l.Length) * fontSize * 0.6f; } }
        public void SetText(string value) { text = value; }
        /// <summary>
        /// This stub leaves the body empty, unlike TextMesh Pro, which rebuilds the text mesh.
        /// </summary>
        public void ForceMeshUpdate() { }
        public Vector2 GetPreferredValues(string value) { return new Vector2(value.Length * fontSize * 0.6f, fontSize * 1.2f); }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        string _text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public TMP_Text textComponent { get; set; }
        // The text an empty field shows: a child of the field, as the other parts of a placeholder are.
        [SerializeField] TMP_Text Placeholder;
        public Graphic placeholder { get { return Placeholder; } set { Placeholder = value as TMP_Text; } }
        public bool readOnly { get; set; }
        public int characterLimit { get; set; }
        public ContentType contentType { get; set; }
        public LineType lineType { get; set; }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public int caretPosition { get; set; }
        public bool isFocused { get { return EventSystem.current.currentSelectedGameObject == gameObject; } }
        public string text
        {
            get { return _text; }
            set
            {
                value = value ?? "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (_text == value) return;
                _text = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }
        /// <summary>
        /// Unlike TextMesh Pro, this stub does not copy the text into textComponent, so the shown
        /// label keeps its old text.
        /// </summary>
        public void SetTextWithoutNotify(string value) { _text = value ?? ""; }
        public override void Select()
        {
            base.Select();
            onSelect.Invoke(_text);
        }
        public void ActivateInputField() { Select(); }
        public void DeactivateInputField() { }
        public void ForceLabelUpdate() { }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        int _value;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public TMP_Text captionText { get; set; }
        public int value
        {
            get { return _value; }
            set
            {
                value = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (_value == value) return;
                _value = value;
                RefreshShownValue();
                onValueChanged.Invoke(value);
            }
        }
        /// <summary>
        /// The stub does not clamp the index, unlike TextMesh Pro, which clamps it as the value
        /// setter does; an out-of-range index leaves the caption empty here.
        /// </summary>
        public void SetValueWithoutNotify(int input) { _value = input; RefreshShownValue(); }
        public void AddOptions(List<OptionData> list) { options.AddRange(list); RefreshShownValue(); }
        public void AddOptions(List<string> list) { options.AddRange(list.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); _value = 0; RefreshShownValue(); }
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = _value < options.Count ? options[_value].text : "";
        }
    }
}
