/*
 * Drives a top-level menu bar whose children are SBPopupListRoot menus: clicking one opens it and
 * closes the rest, and while one is open, hovering another switches to it. Start wires press and
 * hover listeners on each child plus a global press hook through UICamera.onPress. isMenuEllapsed
 * records whether the bar is in that opened state. A chosen item's OriginalText is passed to
 * whichever menu handler exists.
 */
using UnityEngine;
public class MenubarForWindow : MonoBehaviour
{
	public static MenubarForWindow Current;

	/// <summary>
	/// True after Expand and false after Collapse or a selection; hovering opens menus only while
	/// it is true.
	/// </summary>
	bool isMenuEllapsed = false;

	void OnMenuItemSelected(SBMenuItem item)
	{
		// MenuHandler takes precedence. Ins_MenuHandler is used only when MenuHandler.Current is
		// null, and with neither present the selection is dropped.
		if (MenuHandler.Current != null)
		{
			MenuHandler.Current.handleMenuSelection(item.OriginalText, null,true);
			
		}
		else if( Ins_MenuHandler.Current != null)
		{
			Ins_MenuHandler.Current.handleMenuSelection(item.OriginalText, null, true);
		}
		isMenuEllapsed = false;
	}
	// Use this for initialization
	void Start()
	{
		UICamera.onPress += OnMousePressed;
		for (int i = 0; i < transform.childCount; i++)
		{
			UIEventListener listener;
			listener = transform.GetChild(i).GetComponent<UIEventListener>();
			SBPopupListRoot popupListRoot = transform.GetChild(i).GetComponent<SBPopupListRoot>();
			if (listener != null)
			{
				listener.onPress = OnMenuPressed;
				listener.onHover = OnMenuHovered;
			}

			if(popupListRoot != null)
			{
				popupListRoot.onSelectMenuItem = OnMenuItemSelected;
			}
		}
		Current = this;
	}

	void OnDestroy()
	{
		// Removes the handler from the static event so a destroyed bar is no longer called.
		UICamera.onPress -= OnMousePressed;
	}

	void OnMenuHovered(GameObject obj, bool isOver)
	{
		if (!isMenuEllapsed)
		{
			return;
		}
		Expand(obj);
	}
	void OnMousePressed(GameObject obj, bool isPressed)
	{
		// Presses that land on nothing or on the UI Root object close every menu; presses
		// elsewhere are left to the menus' own listeners.
		if (obj == null)
		{
			Collapse();
			return;
		}


		if (obj.name == "UI Root")
		{
			Collapse();
			return;
		}
	}
	void OnMenuPressed(GameObject obj, bool isPressed)
	{
		// Acts on release only; the press half of a click is ignored.
		if (isPressed)
		{
			return;
		}

		SBPopupListRoot popupListRoot = obj.GetComponent<SBPopupListRoot>();
		if (popupListRoot != null)
		{
			if (!popupListRoot.isOpen)
			{
				Expand(obj);
			}
			else 
			{
				Collapse();
			}
		}
		else
		{
			Collapse();
		}
	}

	void Expand(GameObject go)
	{
		isMenuEllapsed = true;
		bool isChildOpened = false;
		// open child menu that is clicked.
		for (int i = 0; i < transform.childCount; i++)
		{
			SBPopupListRoot popupListRoot = transform.GetChild(i).GetComponent<SBPopupListRoot>();

			if (popupListRoot != null && go == popupListRoot.gameObject && !popupListRoot.isOpen)
			{
				popupListRoot.Show();
				isChildOpened = true;
				break;
			}
		}


		if (isChildOpened)
		{
			for (int i = 0; i < transform.childCount; i++)
			{
				SBPopupListRoot popupListRoot = transform.GetChild(i).GetComponent<SBPopupListRoot>();

				if (popupListRoot != null && go != popupListRoot.gameObject)
				{
					popupListRoot.Hide();
				}
			}
		}
	}



	void Collapse()
	{
		isMenuEllapsed = false;

		for (int i = 0; i < transform.childCount; i++)
		{
			SBPopupListRoot popupListRoot = transform.GetChild(i).GetComponent<SBPopupListRoot>();

			if (popupListRoot != null)
			{
				popupListRoot.Hide();
			}
		}
	}
}
