/*
 * Shows one shortcut action with its key combination and lets the user rebind it. Instance builds
 * a row from a prefab, labels it with the enum member's Description attribute or its name, and
 * stores the committed key string. Clicking the keys area makes this row the one editing row
 * through the static CurrentEditingItem setter. While editing, key presses from UICamera.onKey are
 * filtered and turned into a lowercase string with modifier prefixes, then handed to whichever
 * input-preferences object is current. Delete or Backspace removes the binding and Escape cancels.
 */
using UnityEngine;

public class KeyboardShortcutItem : MonoBehaviour {

	public UILabel m_ItemNameLabel;
	public UILabel m_KeysLabel;
	public UISprite m_KeysSprite;
	public UISprite m_LockSprite;

	public Color m_DefaultSpriteColor;
	public Color m_EditingSpriteColor;
	public Color m_HoverSpriteColor;

	public UIEventListener m_KeysEventListener;

	public int Y_Pos{
		get;
		set;
	}

	private KeyboardShortcutItemT m_shortCutItem;

	/// <summary>
	/// The committed key string. It is redrawn on the label whenever editing ends, and it is set to
	/// empty after a removal.
	/// </summary>
	private string m_prevKeyString;

	private bool m_isEditingKeys;

	private static KeyboardShortcutItem m_CurrentEditingItem = null;

	/// <summary>
	/// Shared by all rows, so only one row edits at a time. A new value first turns editing off on
	/// the old row, which restores its label, and then turns editing on for the new row.
	/// </summary>
	static KeyboardShortcutItem CurrentEditingItem{
		get{
			return m_CurrentEditingItem;
		}
		set{
			if(m_CurrentEditingItem == value){
				return;
			}
			if(m_CurrentEditingItem != null){
				m_CurrentEditingItem.IsEditingKeys = false;
			}
			m_CurrentEditingItem = value;
			if(m_CurrentEditingItem != null){
				m_CurrentEditingItem.IsEditingKeys = true;
			}
		}
	}


	public static KeyboardShortcutItem Instance(KeyboardShortcutItemT keyItem, string keyString){
		GameObject go = Instantiate(Resources.Load("UI Elements/KeyboardShortcut/KeyboardShortcutItem") as GameObject );
		KeyboardShortcutItem shortCutItem = go.GetComponent<KeyboardShortcutItem>();
		System.Type type = typeof(KeyboardShortcutItemT);
		// The enum member is looked up by its name so that its Description attribute can be read.
		System.Reflection.MemberInfo[] memInfo = type.GetMember(keyItem.ToString());
		var attributes = memInfo[0].GetCustomAttributes (typeof(System.ComponentModel.DescriptionAttribute), false);
		string name;
		if(attributes.Length > 0){
			name = ((System.ComponentModel.DescriptionAttribute)attributes[0]).Description;
		}else{
			name = keyItem.ToString();
		}
		shortCutItem.m_ItemNameLabel.text = "" + name;
		shortCutItem.UpdateLabelForKeyString(keyString);
		shortCutItem.m_shortCutItem = keyItem;
		shortCutItem.m_prevKeyString = keyString;

		return shortCutItem;
	}

	/// <summary>
	/// Turning editing off resets the sprite color and redraws the label from m_prevKeyString.
	/// </summary>
	bool IsEditingKeys{
		get{
			return m_isEditingKeys;
		}
		set{
			m_isEditingKeys = value;
			if(m_isEditingKeys){
				m_KeysSprite.color = m_EditingSpriteColor;
			}else{
				m_KeysSprite.color = m_DefaultSpriteColor;
				UpdateLabelForKeyString(m_prevKeyString);
			}
		}
	}

	void HandleOnKey(GameObject obj, KeyCode keycode){
		if(!IsEditingKeys){
			return;
		}
		if(keycode == KeyCode.Delete || keycode == KeyCode.Backspace){
			// Because of the short-circuit, Ins_Preferences_Input is tried only when
			// Preferences_Input is null or refuses. If both fail, the row stays in editing mode.
			if((Preferences_Input.Current != null) && Preferences_Input.Current.RemoveShortcut(m_shortCutItem, m_prevKeyString)
			   || ( (Ins_Preferences_Input.Current != null) && (Ins_Preferences_Input.Current.RemoveShortcut(m_shortCutItem, m_prevKeyString)))){
				m_prevKeyString = "";
				m_KeysLabel.color = Color.white;
				CurrentEditingItem = null;
			}
			return;
		}else if((keycode >= KeyCode.Keypad0 && keycode <= KeyCode.Keypad9)
			|| keycode == KeyCode.KeypadPeriod || keycode == KeyCode.KeypadDivide || keycode == KeyCode.KeypadMultiply || keycode == KeyCode.KeypadEquals
			|| (keycode >= KeyCode.UpArrow && keycode <= KeyCode.LeftArrow) || keycode == KeyCode.PageUp || keycode == KeyCode.PageDown
			|| (keycode >= KeyCode.Alpha0 && keycode <= KeyCode.Alpha9)
			|| keycode == KeyCode.Exclaim || keycode == KeyCode.DoubleQuote || keycode == KeyCode.Hash || keycode == KeyCode.Dollar
			|| keycode == KeyCode.Ampersand || keycode == KeyCode.Quote || keycode == KeyCode.LeftParen || keycode == KeyCode.RightParen
			|| keycode == KeyCode.Asterisk || keycode == KeyCode.Plus || keycode == KeyCode.Space || keycode == KeyCode.Tab
			|| keycode == KeyCode.Minus || keycode == KeyCode.Period || keycode == KeyCode.Slash || keycode == KeyCode.Colon
			|| keycode == KeyCode.Semicolon || keycode == KeyCode.Less || keycode == KeyCode.Equals || keycode == KeyCode.Greater
			|| keycode == KeyCode.Question || keycode == KeyCode.At || keycode == KeyCode.LeftBracket || keycode == KeyCode.RightBracket
			|| keycode == KeyCode.Caret || keycode == KeyCode.Underscore || keycode == KeyCode.BackQuote
			|| (keycode >= KeyCode.A && keycode <= KeyCode.Z) || keycode == KeyCode.Escape) {
			// enter only valid key strings.
		}else{
			// Keys outside the accepted set are ignored, and editing continues.
			return;
		}

		if(keycode != KeyCode.Escape){
			// Modifiers come in the fixed order Shift, Cmd, Ctrl, Alt. For example, Shift+Ctrl
			// with A gives "shift+ctrl+a", which the label shows as "SHIFT+CTRL+A".
			string keyString = ((KeyboardShortCutManager.IsShift?"Shift+":"")
				+ (KeyboardShortCutManager.IsCommand ? "Cmd+" : "")
				+ (KeyboardShortCutManager.IsCtrl ? "Ctrl+" : "")
			+ (KeyboardShortCutManager.IsAlt?"Alt+":"") + keycode.ToString()).ToLower();
			// If no preferences object accepts the update, the old string and the editing state
			// are kept.
			if((Preferences_Input.Current != null) && Preferences_Input.Current.UpdateShortcut(m_shortCutItem, m_prevKeyString, keyString)
				|| ( (Ins_Preferences_Input.Current != null) && (Ins_Preferences_Input.Current.UpdateShortcut(m_shortCutItem, m_prevKeyString, keyString)))){
				m_prevKeyString = keyString;
				m_KeysLabel.color = Color.white;
				CurrentEditingItem = null;
			}
		}else{
			// Escape ends editing without saving, so the label falls back to the committed string.
			m_KeysLabel.color = Color.white;
			CurrentEditingItem = null;
		}
		
	}

	/// <summary>
	/// Replaces the committed string and label without touching any preferences object.
	/// </summary>
	public void UpdateKeyString(string newKeyString){
		m_prevKeyString = newKeyString;
		UpdateLabelForKeyString(m_prevKeyString);
	}

	void UpdateLabelForKeyString(string text){
		// A null or empty string is passed to the label unchanged.
		if(string.IsNullOrEmpty(text) == false){
			text = text.ToUpper();
		}

		m_KeysLabel.text = text;
	}

	void HandleClickKeys(GameObject obj){
		CurrentEditingItem = this;
	}

	void HandleHoverKeys(GameObject obj, bool isOver){
		// Hover colors apply only when not editing, so the editing color is not overwritten.
		if(!IsEditingKeys){
			if(isOver){
				m_KeysSprite.color = m_HoverSpriteColor;
			}else{
				m_KeysSprite.color = m_DefaultSpriteColor;
			}
		}
		
	}

	void initEventHandler(){
		// Static shortcuts get no click, hover or key handlers, so they cannot be edited.
		if(!m_shortCutItem.IsStaticShortcut()){
			if(m_KeysEventListener != null){
				m_KeysEventListener.onClick += HandleClickKeys;
				m_KeysEventListener.onHover += HandleHoverKeys;
			}
			UICamera.onKey += HandleOnKey;
		}
	}

	void Start () {
		initEventHandler();

		if(m_shortCutItem.IsStaticShortcut()){
			m_LockSprite.gameObject.SetActive(true);
		}
	}

	void OnDestroy () {
		// Removes the handler from the static event so that a destroyed row is not called on later
		// key presses.
		UICamera.onKey-= HandleOnKey;
	}


}
