/*
 * Fills a currency popup list with one menu item per currency from BLCurrencyInfoManager and puts
 * a checkmark on the default currency from Preferences. Start runs init, which first resolves
 * components from a fixed hierarchy. It expects SBPopUpList on this object, UIFlow at the first
 * child's first child, 'background' and 'border' children, and UIPanel on the grandparent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Currency_Popup : MonoBehaviour {

	SBPopUpList popUpList;
	UIFlow flowLayout;
	Transform trsBackGnd;
	Transform trsBorder;
	UIPanel uiPanel;
	// Use this for initialization
	void Start () {
		init();
	}
	
	private void getComponents(){
		popUpList = transform.GetComponent<SBPopUpList>();
		flowLayout = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
		trsBackGnd = transform.Find("background");
		trsBorder = transform.Find("border");
		uiPanel = transform.parent.parent.GetComponent<UIPanel>();
	}
	public void init(){
		getComponents();
		// Background and border take the popup's width, the same width given to every menu item.
		trsBackGnd.GetComponent<UISprite>().width = popUpList.mWidth;
		trsBorder.GetComponent<UISprite>().width = popUpList.mWidth;
		createMenuItemByCurrencyInfo(BLCurrencyInfoManager.Instacne.getCurrencyInfos(), popUpList.mWidth);
		uiPanel.depth = 13;
	}
	
	private void createMenuItemByCurrencyInfo (ICollection<CurrencyInfo> currencyInfos, int width) {
        CurrencyInfo aPrefCurrency = Preferences.Instance.BelleMexConfig.DefaultCurrency;
		GameObject menuItemGO = null;
        foreach (CurrencyInfo aCurrencyInfo in currencyInfos) {
            //Add MenuItem
			menuItemGO = (GameObject)Instantiate(Resources.Load("UI Elements/PopUpList/MenuItem_Style1"));
			SBMenuItem_Style1 menuItem = menuItemGO.GetComponent<SBMenuItem_Style1>() as SBMenuItem_Style1;
			menuItem.OriginalText = aCurrencyInfo.name;
			if (aPrefCurrency == aCurrencyInfo) {
				menuItem.showIcon(true, "checkmark_white");
			} else {
				menuItem.showIcon(false, null);
			}
			menuItem.showIndicator(false);
            menuItemGO.name = aCurrencyInfo.name;
				
			menuItemGO.transform.Find("name").GetComponent<UILabel>().text = aCurrencyInfo.name;
            menuItemGO.GetComponent<UIWidget>().width = width;
            menuItemGO.GetComponent<UIWidget>().depth = 250;
            // The flow layout is repositioned after each added item, and popUpList.init runs once
            // all items are in.
            popUpList.addMenuItem(menuItemGO);
			flowLayout.Reposition();
		}
        popUpList.init();
		
	}
	
	void OnDestroy(){
		// Sets the panel depth to 13, the same value init sets.
		uiPanel.depth = 13;
	}

}
