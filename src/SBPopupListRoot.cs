using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A button that opens a popup list: either the prefab named by subPopUpListPreFabName, or a
/// list built from subItems (one SBMenuItem_Style4 a text, carrying the matching subDatas entry
/// in mData). The chosen item comes back through onSelectMenuItem and
/// onSelectMenuItemWithHistory, and the list closes. A press outside the list closes it too and
/// calls onCancel.
/// </summary>
[AddComponentMenu("SB/PopUp List Root")]
public class SBPopupListRoot : MonoBehaviour
{
	public enum OpenOn
	{
		ClickOrTap,
		RightClick,
		DoubleClick,
		Manual,
	}

	public delegate void SBMenuItemDelegate(SBMenuItem menuItem);
	public delegate void SBMenuItemListDelegate(List<SBMenuItem> menuItemHistory);
	public delegate void VoidDelegate();

	public SBMenuItemDelegate onSelectMenuItem;
	public SBMenuItemListDelegate onSelectMenuItemWithHistory;
	/// <summary>
	/// Called right after the list is made, before its own Start runs (PopUpGO is set).
	/// </summary>
	public VoidDelegate onPopup;
	/// <summary>
	/// Called when the list closes without a choice.
	/// </summary>
	public VoidDelegate onCancel;

	public OpenOn openOn = OpenOn.ClickOrTap;
	public SBMenuItem.Position position = SBMenuItem.Position.LeftBottom;
	public string subPopUpListPreFabName = string.Empty;
	public string menuItemPrefabName = "UI Elements/PopUpList/MenuItem_Style4";
	public bool UseNewPanel = false;
	/// <summary>
	/// Width of the list; zero or below takes this object's widget width.
	/// </summary>
	public int childWidth = -1;

	public List<string> subItems = new List<string>();
	/// <summary>
	/// One entry per subItems text, handed to the item as mData.
	/// </summary>
	public List<object> subDatas = new List<object>();
	/// <summary>
	/// Label that shows the current value; its owner writes it.
	/// </summary>
	public UILabel valueLabel;
	/// <summary>
	/// Panel that the list is moved under once placed; when null, a list built from subItems goes
	/// under "PanelForOverlay" and a custom prefab stays under this object.
	/// </summary>
	public GameObject ParentPanelGo { get; set; }

	protected string defaultPrefabName = "UI Elements/PopUpList/PopUpList";
	protected string defaultPrefabName_NewPanel = "UI Elements/PopUpList/PopUpListWithPanel";

	GameObject mChild;
	int mOpenFrame = -1;
	int mCloseFrame = -1;
	bool mIsCloseRequested = false;

	/// <summary>
	/// The open list, null while closed.
	/// </summary>
	public GameObject PopUpGO
	{
		get { return mChild; }
	}

	public bool isOpen
	{
		get { return mChild != null; }
	}

	/// <summary>
	/// Opens the list; does nothing while it is open or when there is nothing to show.
	/// </summary>
	public void Show()
	{
		if (mChild != null)
		{
			return;
		}

		SBPopUpList popUpList = null;
		UIWidget widget = GetComponent<UIWidget>();
		int w = (childWidth > 0 || widget == null) ? childWidth : widget.width;
		bool isCustom = !string.IsNullOrEmpty(subPopUpListPreFabName);

		if (isCustom)
		{
			mChild = (GameObject)GameObject.Instantiate(Resources.Load(subPopUpListPreFabName));
			popUpList = mChild.GetComponent<SBPopUpList>();
			if (popUpList != null && w > 0)
			{
				popUpList.mWidth = w;
			}
		}
		else if (subItems.Count > 0)
		{
			mChild = (GameObject)GameObject.Instantiate(Resources.Load(UseNewPanel ? defaultPrefabName_NewPanel : defaultPrefabName));
			popUpList = mChild.GetComponent<SBPopUpList>();
			if (w > 0)
			{
				popUpList.mWidth = w;
			}

			for (int i = 0; i < subItems.Count; ++i)
			{
				GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load(menuItemPrefabName));
				SBMenuItem item = obj.GetComponent<SBMenuItem>();
				item.OriginalText = subItems[i];
				item.mValue = subItems[i];
				item.mData = (i < subDatas.Count) ? subDatas[i] : null;
				SBMenuItem_Style4 style4 = item as SBMenuItem_Style4;
				if (style4 != null)
				{
					style4.MainText = subItems[i];
				}
				obj.name = subItems[i];
				UIWidget itemWidget = obj.GetComponent<UIWidget>();
				if (itemWidget != null && w > 0)
				{
					itemWidget.width = w;
				}
				popUpList.addMenuItem(obj);
			}
			popUpList.init();
		}
		else
		{
			return;
		}

		mOpenFrame = Time.frameCount;
		mChild.name = name + "_PopUp";

		// Placed at a corner of this widget (LocalCorners: LB, LT, RT, RB).
		mChild.transform.SetParent(transform);
		mChild.transform.localScale = Vector3.one;
		if (widget != null)
		{
			Vector3[] corners = widget.localCorners;
			if (position == SBMenuItem.Position.RightBottom) mChild.transform.localPosition = corners[3];
			else if (position == SBMenuItem.Position.RightTop) mChild.transform.localPosition = corners[2];
			else mChild.transform.localPosition = corners[0];
		}
		else
		{
			mChild.transform.localPosition = Vector3.zero;
		}

		GameObject panelGo = ParentPanelGo;
		if (panelGo == null && !isCustom)
		{
			panelGo = GameObject.Find("PanelForOverlay");
		}
		if (panelGo != null)
		{
			mChild.transform.SetParent(panelGo.transform);
		}

		UIPanel myPanel = GetComponentInParent<UIPanel>();
		UIPanel childPanel = mChild.GetComponent<UIPanel>();
		if (childPanel != null && myPanel != null)
		{
			childPanel.depth = myPanel.depth + 1;
		}

		if (popUpList != null)
		{
			popUpList.Parent = gameObject;
			popUpList.onClickItem += OnClickItem;
			popUpList.onClickItemWithHistory += OnClickItemWithHistory;
		}

		if (onPopup != null)
		{
			onPopup();
		}
	}

	/// <summary>
	/// Closes the list without a choice.
	/// </summary>
	public void Hide()
	{
		if (mChild == null)
		{
			return;
		}
		Close();
		if (onCancel != null)
		{
			onCancel();
		}
	}

	void Close()
	{
		foreach (SBMenuItem item in mChild.GetComponentsInChildren<SBMenuItem>(true))
		{
			item.HideChild();
		}
		Destroy(mChild);
		mChild = null;
		mCloseFrame = Time.frameCount;
	}

	void OnClickItem(SBMenuItem item)
	{
		if (onSelectMenuItem != null)
		{
			onSelectMenuItem(item);
		}
		// The history call of the same click follows; the list closes at the end of the frame.
		mIsCloseRequested = true;
	}

	void OnClickItemWithHistory(List<SBMenuItem> history)
	{
		if (onSelectMenuItemWithHistory != null)
		{
			onSelectMenuItemWithHistory(history);
		}
		mIsCloseRequested = true;
	}

	void LateUpdate()
	{
		if (mIsCloseRequested)
		{
			mIsCloseRequested = false;
			if (mChild != null)
			{
				Close();
			}
		}
	}

	void OnClick()
	{
		if (mOpenFrame == Time.frameCount || mCloseFrame == Time.frameCount)
		{
			return;
		}
		if (mChild == null)
		{
			if (openOn == OpenOn.ClickOrTap || (openOn == OpenOn.RightClick && UICamera.currentTouchID == -2))
			{
				Show();
			}
		}
		else if (openOn != OpenOn.Manual)
		{
			Hide();
		}
	}

	void OnDoubleClick()
	{
		if (openOn == OpenOn.DoubleClick && mChild == null && mCloseFrame != Time.frameCount)
		{
			Show();
		}
	}

	void Update()
	{
		if (mChild == null)
		{
			// The list may have closed itself.
			return;
		}
		if (mOpenFrame == Time.frameCount)
		{
			return;
		}
		if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
		{
			GameObject hovered = UICamera.hoveredObject;
			bool inside = hovered != null &&
				(hovered == gameObject || hovered.transform.IsChildOf(transform) || hovered.GetComponentInParent<SBPopUpList>() != null);
			if (!inside)
			{
				Hide();
			}
		}
	}

	void OnDisable()
	{
		if (mChild != null)
		{
			Hide();
		}
	}

	void OnDestroy()
	{
		if (mChild != null)
		{
			Destroy(mChild);
			mChild = null;
		}
	}
}
