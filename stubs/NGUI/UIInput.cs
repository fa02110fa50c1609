// Stands in for NGUI's UIInput: an editable text field shown by a label. It keeps the value, validates
// what is typed or set, and runs onChange and onSubmit as NGUI does. Typing comes from Insert (text) and
// from the keys UICamera sends (Return submits, Backspace and Delete erase); nothing is drawn.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public enum InputType
	{
		Standard,
		AutoCorrect,
		Password,
	}

	public enum Validation
	{
		None,
		Integer,
		Float,
		Alphanumeric,
		Username,
		Name,
		Filename,
	}

	public enum KeyboardType
	{
		Default = 0,
		ASCIICapable = 1,
		NumbersAndPunctuation = 2,
		URL = 3,
		NumberPad = 4,
		PhonePad = 5,
		NamePhonePad = 6,
		EmailAddress = 7,
	}

	public enum OnReturnKey
	{
		Default,
		Submit,
		NewLine,
	}

	public delegate char OnValidate (string text, int charIndex, char addedChar);

	/// <summary>The field whose onChange or onSubmit is running.</summary>
	static public UIInput current;

	/// <summary>The field that has the keyboard.</summary>
	static public UIInput selection;

	public UILabel label;
	public InputType inputType = InputType.Standard;
	public OnReturnKey onReturnKey = OnReturnKey.Default;
	public KeyboardType keyboardType = KeyboardType.Default;
	public bool hideInput = false;
	public bool selectAllTextOnFocus = true;
	public Validation validation = Validation.None;
	public int characterLimit = 0;
	public string savedAs;
	// Not serialized here, so that AddComponent leaves it null: NGUI reads null as none.
	[System.NonSerialized] public GameObject selectOnTab;
	public Color activeTextColor = Color.white;
	public Color caretColor = new Color(1f, 1f, 1f, 0.8f);
	public Color selectionColor = new Color(1f, 223f / 255f, 141f / 255f, 0.5f);

	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	/// <summary>Run when the field takes the keyboard.</summary>
	public List<EventDelegate> onSelected = new List<EventDelegate>();

	/// <summary>Run when the field gives the keyboard up.</summary>
	public List<EventDelegate> onDeselected = new List<EventDelegate>();

	public OnValidate onValidate;

	[SerializeField] protected string mValue;

	[System.NonSerialized] protected string mDefaultText = "";
	[System.NonSerialized] protected Color mDefaultColor = Color.white;
	[System.NonSerialized] protected bool mDoInit = true;
	[System.NonSerialized] protected int mSelectionStart = 0;
	[System.NonSerialized] protected int mSelectionEnd = 0;
	[System.NonSerialized] protected bool mStarted = false;

	/// <summary>The text shown while the field is empty.</summary>
	public string defaultText
	{
		get
		{
			if (mDoInit) Init();
			return mDefaultText;
		}
		set
		{
			if (mDoInit) Init();
			mDefaultText = value;
			UpdateLabel();
		}
	}

	/// <summary>The colour of the label while it shows the default text.</summary>
	public Color defaultColor
	{
		get
		{
			if (mDoInit) Init();
			return mDefaultColor;
		}
		set
		{
			mDefaultColor = value;
			if (string.IsNullOrEmpty(mValue) && label != null) label.color = value;
		}
	}

	public bool inputShouldBeHidden { get { return hideInput && label != null && !label.multiLine && inputType != InputType.Password; } }

	public string text { get { return value; } set { this.value = value; } }

	public string value
	{
		get
		{
			if (mDoInit) Init();
			return mValue ?? "";
		}
		set { Set(value, true); }
	}

	/// <summary>Sets the (validated) value; a change updates the label and, if notify, runs onChange.</summary>
	public void Set (string value, bool notify = true)
	{
		if (mDoInit) Init();
		if (value == this.value) return;

		value = Validate(value);

		if (mValue != value)
		{
			mValue = value;
			if (isSelected) mSelectionStart = mSelectionEnd = mValue.Length;
			UpdateLabel();
			if (notify) ExecuteOnChange();
		}
	}

	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			if (!value)
			{
				if (isSelected) UICamera.selectedObject = null;
			}
			else UICamera.selectedObject = gameObject;
		}
	}

	public int cursorPosition
	{
		get { return isSelected ? mSelectionEnd : value.Length; }
		set
		{
			if (isSelected)
			{
				mSelectionEnd = Mathf.Clamp(value, 0, this.value.Length);
				mSelectionStart = mSelectionEnd;
			}
		}
	}

	public int selectionStart
	{
		get { return isSelected ? mSelectionStart : value.Length; }
		set { if (isSelected) mSelectionStart = Mathf.Clamp(value, 0, this.value.Length); }
	}

	public int selectionEnd
	{
		get { return isSelected ? mSelectionEnd : value.Length; }
		set { if (isSelected) mSelectionEnd = Mathf.Clamp(value, 0, this.value.Length); }
	}

	/// <summary>Checks each character of val as if it were typed in turn, and cuts to the character limit.</summary>
	public string Validate (string val)
	{
		if (string.IsNullOrEmpty(val)) return "";

		StringBuilder sb = new StringBuilder(val.Length);

		for (int i = 0; i < val.Length; ++i)
		{
			char c = val[i];
			if (onValidate != null) c = onValidate(sb.ToString(), sb.Length, c);
			else if (validation != Validation.None) c = Validate(sb.ToString(), sb.Length, c);
			if (c != 0) sb.Append(c);
		}

		if (characterLimit > 0 && sb.Length > characterLimit)
			return sb.ToString(0, characterLimit);
		return sb.ToString();
	}

	/// <summary>The character to add at pos for the field's validation, or 0 to refuse it.</summary>
	protected char Validate (string text, int pos, char ch)
	{
		if (validation == Validation.None || !enabled) return ch;

		if (validation == Validation.Integer)
		{
			if (ch >= '0' && ch <= '9') return ch;
			if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
		}
		else if (validation == Validation.Float)
		{
			if (ch >= '0' && ch <= '9') return ch;
			if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
			if (ch == '.' && !text.Contains(".")) return ch;
		}
		else if (validation == Validation.Alphanumeric)
		{
			if (ch >= 'A' && ch <= 'Z') return ch;
			if (ch >= 'a' && ch <= 'z') return ch;
			if (ch >= '0' && ch <= '9') return ch;
		}
		else if (validation == Validation.Username)
		{
			if (ch >= 'A' && ch <= 'Z') return (char)(ch - 'A' + 'a');
			if (ch >= 'a' && ch <= 'z') return ch;
			if (ch >= '0' && ch <= '9') return ch;
		}
		else if (validation == Validation.Filename)
		{
			if (ch == ':') return (char)0;
			if (ch == '/') return (char)0;
			if (ch == '\\') return (char)0;
			if (ch == '<') return (char)0;
			if (ch == '>') return (char)0;
			if (ch == '|') return (char)0;
			if (ch == '^') return (char)0;
			if (ch == '*') return (char)0;
			if (ch == ';') return (char)0;
			if (ch == '"') return (char)0;
			if (ch == '`') return (char)0;
			if (ch == '\t') return (char)0;
			if (ch == '\n') return (char)0;
			return ch;
		}
		else if (validation == Validation.Name)
		{
			char lastChar = (text.Length > 0) ? text[Mathf.Clamp(pos, 0, text.Length - 1)] : ' ';
			char nextChar = (text.Length > 0) ? text[Mathf.Clamp(pos + 1, 0, text.Length - 1)] : '\n';

			if (ch >= 'a' && ch <= 'z')
			{
				// Capital letter at the start of each word.
				if (lastChar == ' ') return (char)(ch - 'a' + 'A');
				return ch;
			}
			else if (ch >= 'A' && ch <= 'Z')
			{
				if (lastChar != ' ' && lastChar != '\'') return (char)(ch - 'A' + 'a');
				return ch;
			}
			else if (ch == '\'')
			{
				if (lastChar != ' ' && lastChar != '\'' && nextChar != '\'' && !text.Contains("'")) return ch;
			}
			else if (ch == ' ')
			{
				if (lastChar != ' ' && lastChar != '\'' && nextChar != ' ' && nextChar != '\'') return ch;
			}
		}
		return (char)0;
	}

	protected void Init ()
	{
		if (mDoInit && label != null)
		{
			mDoInit = false;
			mDefaultText = label.text;
			mDefaultColor = label.color;
			if (mValue == null) mValue = "";
		}
		else if (mValue == null) mValue = "";
	}

	/// <summary>Starts the field (the engine does this before its first update).</summary>
	public void Start ()
	{
		if (mStarted) return;
		mStarted = true;
		if (mDoInit) Init();
		UpdateLabel();
	}

	protected virtual void OnDisable ()
	{
		if (isSelected) UICamera.selectedObject = null;
	}

	/// <summary>While selected, types the characters Input received this frame (keys such as Return come through OnKey).</summary>
	protected virtual void Update ()
	{
		if (!isSelected) return;

		string typed = Input.inputString;
		if (string.IsNullOrEmpty(typed)) return;

		StringBuilder sb = new StringBuilder(typed.Length);
		for (int i = 0; i < typed.Length; ++i)
			if (typed[i] >= ' ' && typed[i] != (char)127) sb.Append(typed[i]);

		if (sb.Length > 0) Insert(sb.ToString());
	}

	/// <summary>UICamera's selection: the field takes or gives up the keyboard.</summary>
	protected virtual void OnSelect (bool isSelected)
	{
		if (isSelected) OnSelectEvent();
		else OnDeselectEvent();
	}

	protected void OnSelectEvent ()
	{
		if (mDoInit) Init();
		selection = this;

		if (label != null)
		{
			mSelectionEnd = value.Length;
			mSelectionStart = selectAllTextOnFocus ? 0 : mSelectionEnd;
			UpdateLabel();
		}
		EventDelegate.Execute(onSelected);
	}

	protected void OnDeselectEvent ()
	{
		if (mDoInit) Init();

		if (selection == this) selection = null;
		mSelectionStart = mSelectionEnd = 0;
		UpdateLabel();
		EventDelegate.Execute(onDeselected);
	}

	/// <summary>Takes the keyboard away from the field.</summary>
	public void RemoveFocus ()
	{
		isSelected = false;
	}

	/// <summary>Types text at the cursor, replacing the selected part; each character is validated.</summary>
	public virtual void Insert (string text)
	{
		string left = GetLeftText();
		string right = GetRightText();
		int rlen = right.Length;

		StringBuilder sb = new StringBuilder(left.Length + right.Length + text.Length);
		sb.Append(left);

		for (int i = 0, imax = text.Length; i < imax; ++i)
		{
			char c = text[i];

			if (c == '\b')
			{
				if (sb.Length > 0) sb.Length -= 1;
				continue;
			}

			if (characterLimit > 0 && sb.Length + rlen >= characterLimit) break;

			if (onValidate != null) c = onValidate(sb.ToString(), sb.Length, c);
			else if (validation != Validation.None) c = Validate(sb.ToString(), sb.Length, c);

			if (c != 0) sb.Append(c);
		}

		mSelectionStart = sb.Length;
		mSelectionEnd = mSelectionStart;

		for (int i = 0, imax = right.Length; i < imax; ++i)
		{
			char c = right[i];
			if (onValidate != null) c = onValidate(sb.ToString(), sb.Length, c);
			else if (validation != Validation.None) c = Validate(sb.ToString(), sb.Length, c);
			if (c != 0) sb.Append(c);
		}

		mValue = sb.ToString();
		UpdateLabel();
		ExecuteOnChange();
	}

	protected string GetLeftText ()
	{
		string v = value;
		int min = Mathf.Clamp(Mathf.Min(mSelectionStart, mSelectionEnd), 0, v.Length);
		return isSelected ? v.Substring(0, min) : v;
	}

	protected string GetRightText ()
	{
		string v = value;
		int max = Mathf.Clamp(Mathf.Max(mSelectionStart, mSelectionEnd), 0, v.Length);
		return isSelected ? v.Substring(max) : "";
	}

	/// <summary>Keys sent while the field has the keyboard.</summary>
	protected virtual void OnKey (KeyCode key)
	{
		if (!isSelected) return;

		switch (key)
		{
			case KeyCode.Return:
			case KeyCode.KeypadEnter:
			{
				bool newLine = (onReturnKey == OnReturnKey.NewLine) ||
					(onReturnKey == OnReturnKey.Default && label != null && label.multiLine && label.overflowMethod != UILabel.Overflow.ClampContent && validation == Validation.None);

				if (newLine) Insert("\n");
				else
				{
					UICamera.currentScheme = UICamera.ControlScheme.Controller;
					UICamera.currentKey = key;
					Submit();
					UICamera.currentKey = KeyCode.None;
				}
				break;
			}
			case KeyCode.Backspace:
			{
				if (mSelectionStart == mSelectionEnd && mSelectionStart > 0) --mSelectionStart;
				Insert("");
				break;
			}
			case KeyCode.Delete:
			{
				if (mSelectionStart == mSelectionEnd && mSelectionEnd < value.Length) ++mSelectionEnd;
				Insert("");
				break;
			}
			case KeyCode.LeftArrow:
			{
				mSelectionStart = mSelectionEnd = Mathf.Max(0, Mathf.Min(mSelectionStart, mSelectionEnd) - 1);
				break;
			}
			case KeyCode.RightArrow:
			{
				mSelectionStart = mSelectionEnd = Mathf.Min(value.Length, Mathf.Max(mSelectionStart, mSelectionEnd) + 1);
				break;
			}
			case KeyCode.Home:
			{
				mSelectionStart = mSelectionEnd = 0;
				break;
			}
			case KeyCode.End:
			{
				mSelectionStart = mSelectionEnd = value.Length;
				break;
			}
		}
	}

	/// <summary>Runs onSubmit.</summary>
	public void Submit ()
	{
		if (NGUITools.GetActive(this))
		{
			mValue = value;

			if (current == null)
			{
				current = this;
				try
				{
					EventDelegate.Execute(onSubmit);
				}
				finally
				{
					current = null;
				}
			}
		}
	}

	/// <summary>Shows the value on the label (the default text in its colour while empty and not selected).</summary>
	public void UpdateLabel ()
	{
		if (label == null) return;
		if (mDoInit) Init();

		string fullText = value;
		bool isEmpty = string.IsNullOrEmpty(fullText);
		string processed;

		if (isEmpty && !isSelected)
		{
			processed = mDefaultText;
			label.color = mDefaultColor;
		}
		else
		{
			if (inputType == InputType.Password || inputShouldBeHidden) processed = new string('*', fullText.Length);
			else processed = fullText;
			label.color = activeTextColor;
		}
		label.text = processed;
	}

	protected void ExecuteOnChange ()
	{
		if (current == null)
		{
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = null;
			}
		}
	}
}
