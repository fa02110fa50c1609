/*
 * Two NGUI MonoBehaviours that draw one palette cell each for a BucketItem. In BrickTexture,
 * assigning BucketItem fills the label, the flexible indicator, the quantity badge, a price-based
 * label color and the group expand/collapse visuals. Its popup-menu handlers either delete the
 * item or copy it into another palette. What deleting means depends on the current palette:
 * custom-part and submodel palettes also delete files on disk, the master palette hides the part,
 * and other non-category palettes remove it after confirmation. BrickTexture_Recent is a lighter
 * cell for the recent list, with a pin button that shows while pinned or hovered. Both classes
 * only ever set mNeedReDraw to true themselves; it is read and cleared through IsNeedReDraw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class BrickTexture : MonoBehaviour
{
    /// <summary>
    /// Shared by every BrickTexture. When true, the label shows ModelFileName on the OSX editor and
    /// ModelName elsewhere instead of Description. It is read only when a new item is assigned, so
    /// cells already showing an item keep their old text until it is reassigned.
    /// </summary>
    public static bool ShowPartId = false;

	// Private
	private bool mNeedReDraw = false;

    /// <summary>
    /// The default and group pairs use the same RGB for the cell and its label; the label variant
    /// has alpha 0.5 instead of 1.0.
    /// </summary>
    private static Color defaultBackgroundColor = new Color(33 / 255f, 35 / 255f, 40 / 255f, 1.0f);
    private static Color defaultLabelBackgroundColor = new Color(33 / 255f, 35 / 255f, 40 / 255f, 0.5f);
    private static Color groupBackgroundColor = new Color(46 / 255f, 49 / 255f, 56 / 255f, 1.0f);
    private static Color groupLabelBackgroundColor = new Color(46 / 255f, 49 / 255f, 56 / 255f, 0.5f);

    /// <summary>
    /// Null means the cell is empty, and every handler below checks for that before reading item
    /// data.
    /// </summary>
    private BucketItem bucketItem = null;

    /// <summary>
    /// These four are looked up by child name in Start and stay null if the child is missing.
    /// m_CollapsingBGSprite is used only when m_CollapsingSprite is non-null, so a prefab that has
    /// CollapsingSprite must also have CollapsingBackground.
    /// </summary>
    private UISprite m_CollapsingSprite;
    private UISprite m_CollapsingBGSprite;
    private UISprite m_backgroundSprite;
    private UISprite m_labelBackgroundSprite;
    /// <summary>
    /// Assigned in the inspector and used without a null check.
    /// </summary>
    public UISprite m_flexibleIndicatorSprite;

    public	UISprite 	blinkSprite;
    public	UILabel		m_labelDesc;
    public UILabel m_Label_Qty;
	// Property
    public bool IsBlinking
    {
        // Write-only: shows or hides blinkSprite, which must be assigned.
        set
        {
            if (value)
            {
                blinkSprite.gameObject.SetActive(true);
            }
            else
            {
                blinkSprite.gameObject.SetActive(false);
            }
        }
    }
		
	// Property
	public bool IsNeedReDraw
	{
		get { return mNeedReDraw; }
		set { mNeedReDraw = value; }
	}
	
	/*******************************
			Properties
	*******************************/	
	
	public BucketItem BucketItem
	{
		get { return bucketItem; }
		set
        {
            // Refreshes the group visuals for the item held before the assignment. Reassigning the
            // same item then only updates the quantity badge and returns, so label text, label
            // color and the flexible indicator are not recomputed.
            UpdateCollapsingSprite();

            if (bucketItem == value)
            {
                UpdateQtyInfo();
                return;
            }

			bucketItem = value;
            UpdateCollapsingSprite();

            // Clearing the item empties the label and hides the indicator. UpdateQtyInfo returns
            // early on null, so the quantity badge is left as it was.
            if (bucketItem == null)
            {
                m_labelDesc.text = string.Empty;
                m_flexibleIndicatorSprite.gameObject.SetActive(false);
            }
            else
            {
                if (BrickTexture.ShowPartId)
                {
                    if (Application.platform == RuntimePlatform.OSXEditor)
                    {
                        m_labelDesc.text = bucketItem.ModelFileName;
                    }
                    else
                    {
                        m_labelDesc.text = bucketItem.ModelName;
                    }
                }
                else
                {
                    m_labelDesc.text = bucketItem.Description;
                }

                // Update flexibile indicator
                PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);
                if (partInfo != null && partInfo.isFlexible)
                {
                    m_flexibleIndicatorSprite.gameObject.SetActive(true);
                }
                else
                {
                    m_flexibleIndicatorSprite.gameObject.SetActive(false);
                }

                UpdateQtyInfo();

                

                // Price coloring applies only to non-group items that have a part mapping. The
                // item's color must also not be 16, unless the hide-unavailable preference is on;
                // in that case 16 is replaced by PaletteColorCode before the color id is
                // converted. Example: ColorCode 16 with the preference off gives gray; with it on,
                // the price for the palette color is used.
                if (bucketItem.IsGroupRepresentative == false && partInfo != null
                    && (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette || bucketItem.ColorCode != 16))
                {
                    BLBrickPriceInfo priceInfo = BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo(partInfo.blItemNo, ColorLibrary.Instance.GetBLColorIdFromLDrawId(bucketItem.ColorCode == 16 ? Preferences.Instance.BelleMexConfig.PaletteColorCode : bucketItem.ColorCode));
                    if (priceInfo != null)
                    {
                        // The price is taken from stock or sales data depending on
                        // PriceGuideIsUsingStock, then mapped to a label color.
                        m_labelDesc.color = ColorLibrary.Instance.GetColorForPrice((float)priceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock));
                    }
                    else
                    {
                        // Neutral gray: 0.82353 is 210/255 on each channel.
                        m_labelDesc.color = new Color(0.82353f, 0.82353f, 0.82353f);
                    }
                }
                else
                {
                    m_labelDesc.color = new Color(0.82353f, 0.82353f, 0.82353f);
                }

                mNeedReDraw = true;
            }
        }
    }

    /// <summary>
    /// Sets one of three looks: empty cell (default colors, no toggle), group representative (group
    /// colors plus a plus or minus icon), or plain item (default colors, no toggle). The minus icon
    /// and its background show while IsExpanding is true. The background sprites are null-checked
    /// one by one because Start may not have found them.
    /// </summary>
    private void UpdateCollapsingSprite()
    {
        if (bucketItem == null)
        {
            if (m_CollapsingSprite != null)
            {
                m_CollapsingSprite.gameObject.SetActive(false);
                m_CollapsingBGSprite.gameObject.SetActive(false);
            }

            if (m_backgroundSprite != null)
            {
                m_backgroundSprite.color = defaultBackgroundColor;
            }

            if (m_labelBackgroundSprite != null)
            {
                m_labelBackgroundSprite.color = defaultLabelBackgroundColor;
            }
        }
        else if (m_CollapsingSprite != null)
        {
            if (bucketItem.IsGroupRepresentative == true)
            {
                if(bucketItem.IsExpanding == true)
                {
                    m_CollapsingSprite.spriteName = "collapse-minus-14px";
                    m_CollapsingBGSprite.gameObject.SetActive(true);
                }
                else
                {
                    m_CollapsingSprite.spriteName = "expand-plus-14px";
                    m_CollapsingBGSprite.gameObject.SetActive(false);
                }

                m_CollapsingSprite.gameObject.SetActive(true);

                if(m_backgroundSprite != null)
                {
                    m_backgroundSprite.color = groupBackgroundColor;
                }

                if (m_labelBackgroundSprite != null)
                {
                    m_labelBackgroundSprite.color = groupLabelBackgroundColor;
                }
            }
            else
            {
                m_CollapsingSprite.gameObject.SetActive(false);
                m_CollapsingBGSprite.gameObject.SetActive(false);

                if (m_backgroundSprite != null)
                {
                    m_backgroundSprite.color = defaultBackgroundColor;
                }

                if (m_labelBackgroundSprite != null)
                {
                    m_labelBackgroundSprite.color = defaultLabelBackgroundColor;
                }
            }
        }
    }

    /// <summary>
    /// Confirmation callback from the dialog set up in OnClickDelelete, also called directly for
    /// Shift/Command. It removes whichever item the cell holds when it runs, from whichever palette
    /// is current at that moment; strValue is ignored.
    /// </summary>
    void OnSubmit(bool result, string strValue)
	{
		if (result == true)
        {
            BucketLibrary.Instance.CurrentPalette.removeItem(bucketItem);

           
        }
	}

    /// <summary>
    /// NGUI hover-tooltip message. It uses the same eligibility test as the label color, so the
    /// price is shown only for items that are colored by price. The price is converted with exRate
    /// and formatted with at most three decimals. Example: price 0.5, exRate 1.1 gives "Price:
    /// 0.55" followed by the currency code.
    /// </summary>
    void OnTooltip(bool isShow)
    {
        if (isShow && bucketItem != null)
        {
            PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);
            if (bucketItem.IsGroupRepresentative == false && partInfo != null
                && (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette || bucketItem.ColorCode != 16))
            {
                BLBrickPriceInfo priceInfo = BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo(partInfo.blItemNo, ColorLibrary.Instance.GetBLColorIdFromLDrawId(bucketItem.ColorCode == 16 ? Preferences.Instance.BelleMexConfig.PaletteColorCode : bucketItem.ColorCode));
                if (priceInfo != null)
                {
                    CurrencyInfo currency = Preferences.Instance.BelleMexConfig.DefaultCurrency;
                    UITooltip.Show(bucketItem.ModelName + ": " + bucketItem.Description + ", Price: " + string.Format("{0:0.###}",(priceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock) * currency.exRate)) + " " + currency.code);
                }
                else
                {
                    UITooltip.Show(bucketItem.ModelName + ": " + bucketItem.Description);
                }
            }
            else
            {
                UITooltip.Show(bucketItem.ModelName + ": " + bucketItem.Description);
            }
        }
    }

    /// <summary>
    /// The order of the checks matters. Custom parts and submodel palettes are handled first and
    /// return early. The master and hidden palettes do their own step and then fall through to the
    /// category check and the general remove-from-palette step at the end.
    /// </summary>
    private void OnClickDelelete()
    {
        if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.CustomParts)
        {
            // Holding Command or Shift skips the confirmation dialog.
            if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsShift)
            {
                try
                {
                    // The path is plain string concatenation, so CustomPartsDir must end with a
                    // separator. Any exception from the delete is swallowed, and the item is still
                    // removed from the palette.
                    System.IO.File.Delete(StudioPathInfoManager.CustomPartsDir + "parts/" + this.BucketItem.ModelFileName);
                }
                catch
                {
                }
                BucketLibrary.Instance.CustomParts.removeItem(this.BucketItem);
            }
            else
            {
                // The dialog is reparented under PanelForOverlay when that object exists. Scale
                // and position are reset afterwards because SetParent keeps the world transform,
                // which would otherwise leave the dialog scaled and offset.
                var p = DeleteCancelMessageDialog.Instantiate();
                p.Text = "Are you really sure to remove this part?\r\nThis will permanantly remove the part from your disk.";
                UIWidget win = p.GetComponent<UIWidget>();
                win.width = win.width + 40;
                // The delegate reads this.BucketItem when the user confirms, not when the dialog
                // opened, so it acts on whatever the cell holds at that time.
                p.onSubmit += delegate (bool isYes, string strValue)
                {
                    if (isYes == true)
                    {
                        try
                        {
                            System.IO.File.Delete(StudioPathInfoManager.CustomPartsDir + "parts/" + this.BucketItem.ModelFileName);
                        }
                        catch
                        {
                        }
                        BucketLibrary.Instance.CustomParts.removeItem(this.BucketItem);
                    }
                };
                GameObject goForOverlay = GameObject.Find("PanelForOverlay");
                if (goForOverlay != null)
                {
                    p.transform.SetParent(goForOverlay.transform);
                }
                p.transform.localScale = Vector3.one;
                p.transform.localPosition = Vector3.zero;
            }
            return;
        }

        if (BucketLibrary.Instance.CurrentPalette.IsASubmodelPalette)
        {
            if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsShift)
            {
                try
                {
                    // If the model cannot be loaded even after a reload, the foreach throws and
                    // the catch swallows it. No files are deleted, but the item is still removed
                    // from the palette below.
                    LDrawModel model = ModelLibrary.Instance.getModelForFileName(this.BucketItem.ModelFileName);
                    if(model == null)
                    {
                        model = ModelLibrary.Instance.getModelForFileNameReload(this.BucketItem.ModelFileName);
                    }
                    // Only sub-parts whose models are generated or user-level files are deleted,
                    // from the submodel palette data directory. Regular library parts are left
                    // alone. The top-level file is deleted last.
                    foreach(LDrawPart part in model.RecursiveSubLDrawPartsSet)
                    {
                        if(part.Model.IsUserLevelSubModel || part.Model.IsFlexedFlexibleBrick || part.Model.IsModifiedAssemblyBrick || part.Model.IsModelForGeneratedMesh || part.Model.IsModelForGeneratedString)
                        {
                            System.IO.File.Delete(StudioPathInfoManager.DefaultSubmodelPaletteModelDataDirectory + part.PartName);
                        }
                    }

                    System.IO.File.Delete(StudioPathInfoManager.DefaultSubmodelPaletteModelDataDirectory + this.BucketItem.ModelFileName);
                }
                catch
                {
                }
                BucketLibrary.Instance.CurrentPalette.removeItem(this.BucketItem);
            }
            else
            {
                var p = DeleteCancelMessageDialog.Instantiate();
                p.Text = "Are you really sure to remove this part?\r\nThis will permanantly remove the part from your disk.";
                UIWidget win = p.GetComponent<UIWidget>();
                win.width = win.width + 40;
                p.onSubmit += delegate (bool isYes, string strValue)
                {
                    if (isYes == true)
                    {
                        try
                        {
                            LDrawModel model = ModelLibrary.Instance.getModelForFileName(this.BucketItem.ModelFileName);
                            if (model == null)
                            {
                                model = ModelLibrary.Instance.getModelForFileNameReload(this.BucketItem.ModelFileName);
                            }
                            foreach (LDrawPart part in model.RecursiveSubLDrawPartsSet)
                            {
                                if (part.Model.IsUserLevelSubModel || part.Model.IsFlexedFlexibleBrick || part.Model.IsModifiedAssemblyBrick || part.Model.IsModelForGeneratedMesh || part.Model.IsModelForGeneratedString)
                                {
                                    System.IO.File.Delete(StudioPathInfoManager.DefaultSubmodelPaletteModelDataDirectory + part.PartName);
                                }
                            }

                            System.IO.File.Delete(StudioPathInfoManager.DefaultSubmodelPaletteModelDataDirectory + this.BucketItem.ModelFileName);
                        }
                        catch
                        {
                        }
                        BucketLibrary.Instance.CurrentPalette.removeItem(this.BucketItem);
                    }
                };
                GameObject goForOverlay = GameObject.Find("PanelForOverlay");
                if (goForOverlay != null)
                {
                    p.transform.SetParent(goForOverlay.transform);
                }
                p.transform.localScale = Vector3.one;
                p.transform.localPosition = Vector3.zero;
            }

            return;
        }

        // The master palette hides the part rather than deleting it. The alert's checkbox value is
        // saved into the preference that suppresses the alert next time.
        if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.MasterPalette)
        {
            BucketLibrary.Instance.HidePartFromMasterPalette(this.bucketItem);
            // Show alert
            if (Preferences.Instance.BelleMexConfig.DontShowAlertOnHidePartFromMasterPalette == false)
            {
                AlertWindowWithCheckBox win = AlertWindowWithCheckBox.Instantiate("The selected part has been hidden successfully. \nYou can browse all hidden parts in \"Hidden Parts\" palette and restore", "Alert", "Don't show this again", false);
                win.onSubmit += delegate (bool isYes, bool isChecked)
                {
                    Preferences.Instance.BelleMexConfig.DontShowAlertOnHidePartFromMasterPalette = isChecked;
                };
            }
        }
        else if (BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.HiddenParts)
        {
            BucketLibrary.Instance.RemovePartFromHiddenPalette(this.bucketItem);
        }

        // Category palettes stop here, so their items are never removed.
        if (BucketLibrary.Instance.CurrentPalette.IsCategory)
        {
            return;
        }
        if (KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCommand)
        {
            OnSubmit(true, null);
        }
        else
        {
            // Generic removal from an ordinary palette. Confirming routes through OnSubmit.
            var p = DeleteCancelMessageDialog.Instantiate();
            p.Text = "Are you sure you want to remove this part from the palette?";
            UIWidget win = p.GetComponent<UIWidget>();
            win.width = win.width + 40;
            p.onSubmit += OnSubmit;
            GameObject goForOverlay = GameObject.Find("PanelForOverlay");
            if (goForOverlay != null)
            {
                p.transform.SetParent(goForOverlay.transform);
            }
            p.transform.localScale = Vector3.one;
            p.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Copies the cell's item into the palette named bucketName; an unknown name does nothing. The
    /// Debug.Log dereferences bucketItem first, so the cell must hold an item. 0x10 is the same
    /// value as 16. Palettes without colored bricks force it. Colored palettes replace it with the
    /// current building palette color, so the copy is stored with a concrete color.
    /// </summary>
    void OnClickAddToBucket(string bucketName)
    {
        Debug.Log(bucketName + ": " + bucketItem.ModelFileName);
        Bucket bucket = BucketLibrary.Instance.getPalette(bucketName);
        if (bucket == null)
            return;

        BucketItem newItem = new BucketItem(bucketItem);
        if (bucket.IsHavingColoredBricks == false)
        {
            newItem.ColorCode = 0x10;
        }
        else
        {
            if (newItem.ColorCode == 0x10)
            {
                newItem.ColorCode = BelleMex.Instance.BuildingPaletteColor.LDrawColorCode;
            }
        }

        bucket.addItem(newItem);
        
    }

    /// <summary>
    /// Re-applies NGUI anchors on three named children. Each must exist, because Find returns null
    /// and the GetComponent call would then throw.
    /// </summary>
    public void updateSize()
    {
        this.transform.Find("border").GetComponent<UIWidget>().UpdateAnchors();
        this.transform.Find("Desc").GetComponent<UIWidget>().UpdateAnchors();
        this.transform.Find("background").GetComponent<UIWidget>().UpdateAnchors();
    }


    /// <summary>
    /// Flat-menu variant: any entry other than Delete is treated as a palette name taken from
    /// OriginalText.
    /// </summary>
    void OnSelectionPopUpMenuItem(SBMenuItem menuItem)
    {
        if (menuItem.mValue != null && menuItem.mValue.Equals("Delete"))
        {
            OnClickDelelete();
        }
        else
        {
            OnClickAddToBucket(menuItem.OriginalText);
        }
    }

    /// <summary>
    /// itemHistory[0] is the picked entry and the list runs up to the top-level menu, so a count of 1
    /// means a leaf was picked at the root. Only "Delete" acts at that level; deeper picks choose a
    /// target palette.
    /// </summary>
    void OnSelectionPopUpMenuItemWithHierarchy(List<SBMenuItem> itemHistory)
    {
        SBMenuItem chosenItem = itemHistory[0];

        if (itemHistory.Count == 1)
        {
            if (chosenItem.mValue != null && chosenItem.mValue.Equals("Delete"))
            {
                OnClickDelelete();
            }
            
        }
        else
        {
            // An empty mValue marks a plain palette entry whose display text is the palette name.
            // "New Palette..." carries a value, so it reaches the next branch.
            if (String.IsNullOrEmpty(chosenItem.mValue))
            {
                OnClickAddToBucket(chosenItem.OriginalText);
            }
            else if (chosenItem.OriginalText.Equals("New Palette..."))
            {
                // Picks the first free default name. Example: if "Custom Palette 1" and "Custom
                // Palette 2" exist, the loop tries 2 and then 3, giving "Custom Palette 3".
                string paletteName = "Custom Palette 1";
                int nextIndex = 2;
                while (!BucketLibrary.Instance.isNewPaletteName(paletteName))
                {
                    paletteName = "Custom Palette " + nextIndex++;
                }
                var p = CreateNewPaletteWindow.Instantiate("Name", "Create New Palette", paletteName );
                // The same name check validates whatever the user types in the window.
                p.textChecker = BucketLibrary.Instance.isNewPaletteName;
                p.onSubmit += delegate(string newName, CreateNewPaletteWindow.PaletteTypeT type)
                {
                    // A submodel palette is flagged as such and is colorless. Listeners are
                    // notified only in that branch, and the item is then copied into the new
                    // palette through the normal add path.
                    Bucket palette = BucketLibrary.Instance.createNewPalette(newName);
                    if (type == CreateNewPaletteWindow.PaletteTypeT.Submodel)
                    {
                        palette.IsASubmodelPalette = true;
                        palette.IsHavingColoredBricks = false;
                        BucketLibrary.Instance.notifyBucketLibraryChanged();
                    }
                    OnClickAddToBucket(newName);
                };
            }
        }
    }

    #region Event Handler

    /// <summary>
    /// Records the clicked item in a static so the shared popup knows which cell it was opened for.
    /// </summary>
    void OnClick()
    {
        PopUpForBrickTexture.CurrentItem = bucketItem;
    }

    #endregion

    #region private instance methods

    /// <summary>
    /// Requires an SBPopupListRoot on the same object and a Desc child; the optional children are
    /// null-checked. Clicking the collapsing toggle flips IsExpanding on the item and redraws only
    /// the toggle visuals. The final UpdateCollapsingSprite applies the look for any item assigned
    /// before Start ran.
    /// </summary>
    void Start()
    {
        GetComponent<SBPopupListRoot>().onSelectMenuItemWithHistory += OnSelectionPopUpMenuItemWithHierarchy;
        Transform childTr = this.transform.Find("CollapsingSprite");
        if (childTr != null)
        {
            m_CollapsingSprite = childTr.GetComponent<UISprite>();

            m_CollapsingSprite.GetComponent<UIEventListener>().onClick += delegate (GameObject obj)
            {
                if (BucketItem != null)
                {
                    BucketItem.IsExpanding = !BucketItem.IsExpanding;
                }
                UpdateCollapsingSprite();
            };
        }

        childTr = this.transform.Find("CollapsingBackground");
        if (childTr != null)
        {
            m_CollapsingBGSprite = childTr.GetComponent<UISprite>();
        }

        childTr = this.transform.Find("background");
        if (childTr != null)
        {
            m_backgroundSprite = childTr.GetComponent<UISprite>();
        }

        // Only the inner Sprite is checked; a missing Desc throws here.
        childTr = this.transform.Find("Desc").Find("Sprite");
        if (childTr != null)
        {
            m_labelBackgroundSprite = childTr.GetComponent<UISprite>();
        }

        UpdateCollapsingSprite();
    }

    /// <summary>
    /// The badge shows the remaining quantity qty minus usedQty whenever it is non-zero, including
    /// negative values. Example: qty 5 with usedQty 2 shows "3x"; qty 2 with usedQty 3 shows "-1x";
    /// equal values hide it.
    /// </summary>
    public void UpdateQtyInfo()
    {
        if(bucketItem == null)
        {
            return;
        }
        if(bucketItem.qty - bucketItem.usedQty != 0)
        {
            m_Label_Qty.text = String.Empty + (bucketItem.qty - bucketItem.usedQty ) + "x";
            m_Label_Qty.gameObject.SetActive(true);
        }
        else
        {
            m_Label_Qty.gameObject.SetActive(false);
        }
    }

    #endregion
}
/// <summary>
/// Cell for the recent-parts list. It has no grouping or price color, but adds a pin toggle driven
/// by hover and IsPin.
/// </summary>
public class BrickTexture_Recent : MonoBehaviour
{
    public static bool ShowPartId = false;

    // Private
    private bool mNeedReDraw = false;

    private BucketItem bucketItem = null;

    private UISprite m_backgroundSprite;

    // Property
    public bool IsNeedReDraw
    {
        get { return mNeedReDraw; }
        set { mNeedReDraw = value; }
    }

    /*******************************
            Properties
    *******************************/

    public BucketItem BucketItem
    {
        get { return bucketItem; }
        set
        {
            // Unlike BrickTexture, there is no same-item shortcut: every assignment flags a redraw
            // and refreshes the pin button.
            bucketItem = value;
            mNeedReDraw = true;

            UpdatePinState();
        }
    }

    /// <summary>
    /// Same tooltip logic as BrickTexture, including the color 16 substitution and the currency
    /// conversion.
    /// </summary>
    void OnTooltip(bool isShow)
    {
        if (isShow && bucketItem != null)
        {
            PartInfo partInfo = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);
            if (bucketItem.IsGroupRepresentative == false && partInfo != null
                && (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette || bucketItem.ColorCode != 16))
            {
                BLBrickPriceInfo priceInfo = BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo(partInfo.blItemNo, ColorLibrary.Instance.GetBLColorIdFromLDrawId(bucketItem.ColorCode == 16 ? Preferences.Instance.BelleMexConfig.PaletteColorCode : bucketItem.ColorCode));
                if (priceInfo != null)
                {
                    CurrencyInfo currency = Preferences.Instance.BelleMexConfig.DefaultCurrency;
                    UITooltip.Show(bucketItem.ModelName + ": " + bucketItem.Description + ", Price: " + string.Format("{0:0.###}", (priceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock) * currency.exRate)) + " " + currency.code);
                }
                else
                {
                    UITooltip.Show(bucketItem.ModelName + ": " + bucketItem.Description);
                }
            }
            else
            {
                UITooltip.Show(bucketItem.ModelName + ": " + bucketItem.Description);
            }
        }
    }

    #region Event Handler
    /// <summary>
    /// Assigned in the inspector and used without null checks in Start, OnHover and UpdatePinState.
    /// </summary>
    public SBButton m_PinButton;
    void OnClick()
    {
        PopUpForBrickTexture.CurrentItem = bucketItem;
    }
    #endregion

    #region private instance methods

    void Start()
    {
        // Toggles pinning and tells the Recent palette so it can update its pin bookkeeping. The
        // button is hidden while the cell is empty.
        EventDelegate.Add(m_PinButton.onClick, () =>
        {

            bucketItem.IsPin = !bucketItem.IsPin;
            BucketLibrary.Instance.Recent.UpdatePinInfo(bucketItem);
        });
        // Hover on the pin button is forwarded to the same handler as hover on the cell. Moving
        // from the cell onto its button therefore keeps the button visible.
        m_PinButton.GetComponent<UIEventListener>().onHover+=(obj, isOver) =>
        {
            OnHover(isOver);
        };
    }
    void OnHover(bool isOver)
    {
        isHover = isOver;
        if (isOver)
        {
            if (bucketItem != null)
                m_PinButton.gameObject.SetActive(true);
        }
        else
        {
            // On hover-out, the button is hidden only if the current touch is not over this cell
            // or its pin button, and the item is not pinned. A null currentTouch counts as
            // pointing elsewhere.
            if (bucketItem == null || UICamera.currentTouch == null || (UICamera.currentTouch.current != this.gameObject && UICamera.currentTouch.current != m_PinButton.gameObject))
            {
                if (bucketItem == null || !bucketItem.IsPin)
                    m_PinButton.gameObject.SetActive(false);
            }
        }

    }
    /// <summary>
    /// Remembered so that UpdatePinState does not hide the button while the pointer is over the
    /// cell.
    /// </summary>
    bool isHover = false;
    /// <summary>
    /// A pinned item always shows the button. An unpinned one hides it unless hovered. The checked
    /// state mirrors IsPin.
    /// </summary>
    void UpdatePinState()
    {
        if (bucketItem == null)
        {
            m_PinButton.gameObject.SetActive(false);
        }
        else
        {
            if (bucketItem.IsPin)
            {
                m_PinButton.gameObject.SetActive(true);
            }
            else
            {
                if (!isHover)
                    m_PinButton.gameObject.SetActive(false);
            }
            m_PinButton.IsChecked = bucketItem.IsPin;
        }
    }
    #endregion
}
