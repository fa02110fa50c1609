using UnityEngine;

/// <summary>
/// A drop-down button: its SBPopupListRoot (on the same object) opens the list; the chosen item
/// comes out through onItemSelect, a list closed without a choice through onCancel. The button
/// shows the current choice as a text (SetText) or an icon (SetSpriteByName).
/// </summary>
public class DropDownList : MonoBehaviour
{
	public delegate void ItemDelegate(SBMenuItem item);
	public delegate void VoidDelegate();

	public ItemDelegate onItemSelect;
	public VoidDelegate onCancel;

	/// <summary>
	/// Label showing the current choice.
	/// </summary>
	public UILabel targetLabel;
	/// <summary>
	/// Sprite showing the current choice.
	/// </summary>
	public UISprite targetSprite;

	private SBPopupListRoot m_popupListRoot;

	public void SetText(string text)
	{
		if (targetLabel != null)
		{
			targetLabel.text = text;
		}
	}

	public void SetSpriteByName(string spriteName)
	{
		if (targetSprite != null)
		{
			targetSprite.spriteName = spriteName;
		}
	}

	private void OnSelectMenuItem(SBMenuItem item)
	{
		if (onItemSelect != null)
		{
			onItemSelect(item);
		}
	}

	private void OnCancel()
	{
		if (onCancel != null)
		{
			onCancel();
		}
	}

	private void Start()
	{
		m_popupListRoot = GetComponent<SBPopupListRoot>();
		if (m_popupListRoot != null)
		{
			m_popupListRoot.onSelectMenuItem += OnSelectMenuItem;
			m_popupListRoot.onCancel += OnCancel;
		}
	}

	private void OnDestroy()
	{
		if (m_popupListRoot != null)
		{
			m_popupListRoot.onSelectMenuItem -= OnSelectMenuItem;
			m_popupListRoot.onCancel -= OnCancel;
		}
	}
}
