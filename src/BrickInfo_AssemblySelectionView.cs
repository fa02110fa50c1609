/*
 * Shows the part number, description, size and, for catalog items, price of one selected brick,
 * and wires the panel's buttons to search, mirrored paste and part-out actions. Awake registers
 * every click handler once. changeInfo is the refresh entry point: it calls getInfo to rebuild two
 * cached strings from the first selected part, then copies them to the labels. When price data has
 * not arrived, getInfo subscribes to the model's price-changed event, whose handler only raises a
 * flag that Update turns into another changeInfo call.
 */
using UnityEngine;

public class BrickInfo_AssemblySelectionView : MonoBehaviour
{
    /// <summary>
    /// Cached display strings. getInfo overwrites them only when exactly one brick is selected;
    /// otherwise changeInfo shows the previous values.
    /// </summary>
    string strBricksInfo = string.Empty;
    string strBrickPartNo = string.Empty;

    public UILabel labelPartNo;
    public UILabel labelBrickInfo;

    public UIButton btnPartsOutSubmodel;
    public UIButton buttonSearchAlternatives;
    public UIButton buttonSearchCompatibles;
    public UIButton btnMirroredCopy;

    /// <summary>
    /// Set by the price-changed callback and cleared in Update, so the panel refreshes at most once
    /// per frame, however many notifications arrive.
    /// </summary>
    bool m_isNeedToUpdate;

    private void initEventHandler()
    {
        EventDelegate.Add(btnPartsOutSubmodel.onClick, OnClickPartsOutSubmodel);
        // The part number label is optional, but when present it must carry a UIEventListener to
        // receive clicks.
        if (labelPartNo != null)
            labelPartNo.GetComponent<UIEventListener>().onClick += OnClickPartNum;

        EventDelegate.Add(buttonSearchAlternatives.onClick, () =>
        {
            // Do nothing if not in main scene
            if (SearchBox.Current != null)
            {
                SearchBox.Current.SearchAlternatives();
            }
        });

        EventDelegate.Add(buttonSearchCompatibles.onClick, () =>
        {
            SearchBox.Current.Search("=compatible(\"" + SelectionManager.Instance.SelectingList[0].Model.ModelName + "\")");
        });

        EventDelegate.Add(btnMirroredCopy.onClick, () =>
        {
            CopyNPasteManager.Instance.mirroredPaste();
        });
    }

    private void OnClickPartNum(GameObject obj)
    {
        if (labelPartNo == null)
            return;

        strBrickPartNo = labelPartNo.text;
        string blstoreorderitem = "http://www.catalog.example/v2/catalog/catalogitem.page?P="
                                   + strBrickPartNo.Replace(".dat", string.Empty)
                                   + "#T=A";
        // If the label text equals the PartName of the first selected part, a search page opens
        // instead of a catalog item page. In both cases the .dat suffix is stripped, so 3001.dat
        // becomes 3001.
        if (SelectionManager.Instance.SelectingList[0].PartName == strBrickPartNo)
        {
            blstoreorderitem = "http://www.catalog.example/v2/search.page?q=" + strBrickPartNo.Replace(".dat", string.Empty) + "#T=A";
        }
        Application.OpenURL(blstoreorderitem);
    }

    void Awake()
    {
        initEventHandler(); ;
    }

    // Use this for initialization
    void Start()
    {
    }

    public void changeInfo()
    {
        LDrawPart brickUsedForEditSubmodel = SelectionManager.Instance.HeaderBrick;
        if (labelBrickInfo != null)
        {
            getInfo();

            if (labelPartNo != null)
                labelPartNo.text = strBrickPartNo;

            if (labelBrickInfo != null)
                labelBrickInfo.text = strBricksInfo;
        }
    }

    void getInfo()
    {
        if (SelectionManager.Instance.SelectingList.Count != 1)
            return;

        LDrawPart part = SelectionManager.Instance.SelectingList[0];
        strBrickPartNo = part.Model.ModelName;
        strBricksInfo = part.Model.Description;

        // Get boundary info.
        Bounds bound = SelectionManager.Instance.getBoundsOfSelectingBricks();
        Vector3 extend = bound.extents;

        // Non-catalog items show size only. Each extent is reduced by 0.1, divided by 10 and
        // printed in x, z, y order: extents of 20.1, 12.1 and 30.1 give Size: 2 x 3 x 1.2 in Stud.
        if (!part.Model.IsBLItem)
        {
            strBricksInfo += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud",
                ((extend.x - 0.1f) / 10f),
                ((extend.y - 0.1f) / 10f),
                ((extend.z - 0.1f) / 10f));
            return;
        }

        // BL item, need price info.
        int blColorCode = ColorLibrary.Instance.GetBLColorIdFromLDrawId(part.ColorCode);
        BLBrickPriceInfo blPriceInfo = BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo(part.Model.ModelName, blColorCode);
        double price = 0;
        if (blPriceInfo != null)
        {
            price = blPriceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock);
        }
        CurrencyInfo ci = Preferences.Instance.BelleMexConfig.DefaultCurrency;

        // With no price entry yet, Updating... is shown only if a color entry exists, and the
        // handler is registered so the label refreshes once the model reports new price data.
        if (blPriceInfo != null)
        {
            strBricksInfo += "    Price: " + string.Format("{0:0.###}", price) + " " + ci.code;
        }
        else
        {
            BLBrickColorInfo blColorInfo = BLBrickMetaInfoManager.Instacne.getBLBrickColorInfo(part.Model.ModelName, blColorCode);
            if (blColorInfo != null)
            {
                strBricksInfo += "    Price: " + "Updating...";
            }

            EventDelegate.Add(part.Model.onPriceInfoModified, this.handleMetaInfoModified);
        }

        strBricksInfo += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud",
            ((extend.x - 0.1f) / 10f),
            ((extend.y - 0.1f) / 10f),
            ((extend.z - 0.1f) / 10f));
    }

    void handleMetaInfoModified()
    {
        m_isNeedToUpdate = true;
    }

    void OnClickPartsOutSubmodel()
    {
        LDrawPart brickUsedForEditSubmodel = SelectionManager.Instance.SelectingList[0];

        BelleMexWrapper.Instance.partsOutSubmodel(brickUsedForEditSubmodel, true, KeyboardShortCutManager.IsShift, true);
    }

    void Update()
    {
        if (m_isNeedToUpdate)
        {
            m_isNeedToUpdate = false;
            changeInfo();
        }
    }
}
