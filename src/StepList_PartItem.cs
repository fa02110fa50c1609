/*
 * Keeps one step-list row in step with a StepList_PartItemMeta, which points back at the row
 * through PartItem. The row redraws in UpdateAll once Start has gathered its components and wired
 * its events. Hovers and clicks on the title go to SelectionManager and StepList. Drags go to the
 * row's UIDragDropItem_StepList_Item. The hide and trash buttons act on the part through
 * BelleMexWrapper.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Row view for one part (brick) in the step list. State lives in StepList_PartItemMeta; this
/// component shows it (indent, title, selected, hidden and disabled looks, warning icon) and
/// forwards clicks and drags.
/// </summary>
public class StepList_PartItem : MonoBehaviour, IStepList_PartItem
{
	bool m_isStarted = false;

	public Transform title_tr;
	public UILabel m_title_Label;
	public UISprite m_WarningIcon;
	public SBButton m_HideButton;
	public SBButton m_TrashButton;

	SBButtonColor[] buttonColors;
	UIDragDropItem_StepList_Item dragDropItem;
	StepList_PartItemMeta m_partItemMeta;
	bool m_IsHover = false;

	public Transform Transform { get { return transform; } }

	public StepList_PartItemMeta PartItemMeta
	{
		get { return m_partItemMeta; }
		set
		{
			// Assigning the same meta again does nothing, so the meta is not flagged a second
			// time.
			if (m_partItemMeta == value)
			{
				return;
			}

			// The old meta is released only if it still points here.
			if (m_partItemMeta != null && m_partItemMeta.PartItem == (IStepList_PartItem)this)
			{
				m_partItemMeta.PartItem = null;
			}

			m_partItemMeta = value;

			if (m_partItemMeta != null)
			{
				m_partItemMeta.PartItem = this;
				m_partItemMeta.IsNeedUpdateState = true;
			}
		}
	}

	public LDrawPart Part
	{
		// Throws if no meta is set. The click, hover and tooltip handlers check PartItemMeta
		// before reaching this.
		get { return PartItemMeta.Part; }
	}

	public string Title
	{
		get { return m_title_Label.text; }
		set { m_title_Label.text = value; }
	}

	private void OnClickTitle(GameObject obj)
	{
		if (StepList.current == null || PartItemMeta == null)
		{
			return;
		}
		StepList.current.HandleOnClickPart(PartItemMeta);
		// Lets a popup menu on this row open after the part has been selected.
		SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	private void OnHoverTitle(GameObject obj, bool isOver)
	{
		if (PartItemMeta == null)
		{
			return;
		}
		// The title and both action buttons share this handler. Moving from one of them onto the
		// hide or trash button still counts as hovering, so the buttons stay visible and the part
		// stays pointed at. Moving anywhere else clears the pointed brick.
		if (isOver)
		{
			SelectionManager.Instance.PointingBrick = Part;
		}
		else if (UICamera.currentTouch == null ||
			(UICamera.currentTouch.current != m_HideButton.gameObject && UICamera.currentTouch.current != m_TrashButton.gameObject))
		{
			SelectionManager.Instance.PointingBrick = null;
		}
		else
		{
			isOver = true;
		}

		m_IsHover = isOver;
		UpdateColor();
		UpdateActionIcons();
	}

	private void OnClickHide()
	{
		List<LDrawPart> target = new List<LDrawPart>();
		target.Add(Part);
		// The wrapper's calls take a list, so the single part is wrapped in one. A hidden part is
		// shown; any other part is hidden.
		if (Part.IsHided)
		{
			BelleMexWrapper.Instance.showBricks(target);
		}
		else
		{
			BelleMexWrapper.Instance.hideBricks(target);
		}
	}

	private void OnClickDelete()
	{
		if (StepList.current != null)
		{
			StepList.current.clearSelctingStepList();
		}
		SelectionManager.Instance.clearSelection();
		BelleMexWrapper.Instance.removeBrick(Part);
	}

	private void OnDrag(GameObject obj, Vector2 delta)
	{
		// The title's drag events are passed to the row's drag-drop item, so the row is dragged by
		// its title.
		dragDropItem.OnDrag(delta);
	}

	private void OnPressTitle(GameObject obj, bool isPressed)
	{
		dragDropItem.OnPress(isPressed);
	}

	private void OnDragStart(GameObject obj)
	{
		dragDropItem.OnDragStart();
	}

	private void OnDragEnd(GameObject obj)
	{
		dragDropItem.OnDragEnd();
	}

	private void OnTooltip(bool isShow)
	{
		if (isShow && PartItemMeta != null && Part != null)
		{
			UITooltip.Show(Part.PartName);
		}
	}

	private void SetState(SBButtonColor.State state)
	{
		foreach (SBButtonColor color in buttonColors)
		{
			color.SetState(state, false);
		}
	}

	private void UpdateColor()
	{
		Collider titleCollider = title_tr.GetComponent<Collider>();
		// A disabled row draws as disabled and stops taking clicks and hovers by turning the
		// title's collider off. An enabled row turns the collider back on.
		if (!PartItemMeta.IsEnabled)
		{
			SetState(SBButtonColor.State.Disabled);
			titleCollider.enabled = false;
			return;
		}

		titleCollider.enabled = true;
		// Hover takes priority over selection: a selected part under the pointer draws as hover.
		if (m_IsHover)
		{
			SetState(SBButtonColor.State.Hover);
		}
		else if (Part.IsSelected)
		{
			SetState(SBButtonColor.State.Pressed);
		}
		else
		{
			SetState(SBButtonColor.State.Normal);
		}
	}

	private void UpdateActionIcons()
	{
		bool isEnabled = PartItemMeta.IsEnabled;
		// Hide shows while hovered, and stays while the part is hidden so it can be shown again.
		m_HideButton.gameObject.SetActive(isEnabled && (Part.IsHided || m_IsHover));
		m_HideButton.IsChecked = Part.IsHided;
		m_TrashButton.gameObject.SetActive(isEnabled && m_IsHover);

		m_HideButton.GetComponent<UIWidget>().UpdateAnchors();
		m_TrashButton.GetComponent<UIWidget>().UpdateAnchors();
	}

	private void UpdateLayout()
	{
		// Each depth level indents by 15 units.
		m_title_Label.leftAnchor.absolute = 23 + PartItemMeta.Depth * 15;
		// For example, depth 2 gives 23 + 2 × 15 = 53 units from the left anchor. The anchors are
		// refreshed at once so the label moves without waiting.
		m_title_Label.UpdateAnchors();
		if (m_WarningIcon != null)
		{
			m_WarningIcon.gameObject.SetActive(PartItemMeta.IsShowWarningIcon);
		}
	}

	/// <summary>
	/// Returns false before Start, so the meta stays marked and the update is retried.
	/// </summary>
	public bool UpdateAll()
	{
		if (!m_isStarted || PartItemMeta == null)
		{
			return false;
		}

		// The title is set first, then layout, buttons and colours, all from the meta's current
		// state.
		Title = PartItemMeta.Title;
		UpdateLayout();
		UpdateActionIcons();
		UpdateColor();
		return true;
	}

	private void initEventHandler()
	{
		// The title's onClick and the buttons' onHover are added to, keeping any handler already
		// there. The other title handlers replace whatever the listener held.
		EventDelegate.Add(m_HideButton.onClick, OnClickHide);
		EventDelegate.Add(m_TrashButton.onClick, OnClickDelete);

		UIEventListener listener = title_tr.GetComponent<UIEventListener>();
		listener.onDragStart = OnDragStart;
		listener.onDragEnd = OnDragEnd;
		listener.onPress = OnPressTitle;
		listener.onDrag = OnDrag;
		listener.onClick += OnClickTitle;
		listener.onHover = OnHoverTitle;
		m_HideButton.GetComponent<UIEventListener>().onHover += OnHoverTitle;
		m_TrashButton.GetComponent<UIEventListener>().onHover += OnHoverTitle;
	}

	private void Start()
	{
		buttonColors = GetComponents<SBButtonColor>();
		dragDropItem = GetComponent<UIDragDropItem_StepList_Item>();
		initEventHandler();
		// Set last, once every component the updates use has been found and every event is wired.
		m_isStarted = true;
	}

	private void OnDestroy()
	{
		// As in the setter, the meta is released only if it still points at this row.
		if (m_partItemMeta != null && m_partItemMeta.PartItem == (IStepList_PartItem)this)
		{
			m_partItemMeta.PartItem = null;
		}
	}
}
