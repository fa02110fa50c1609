/*
 * Shows a summary for a selection of several bricks: the count, a combined price when every part
 * has one, and the bounding size. It also wires buttons that turn the sorted selection into a
 * submodel or paste a mirrored copy. changeInfo rebuilds the text on each call, using getInfo for
 * the count prefix.
 */
using System.Collections.Generic;
using UnityEngine;

public class BrickInfo_MultipleBricksSelection : MonoBehaviour
{
    public UILabel labelBricksInfo;
    public UIButton btnCreateIntoSubmodel;
    public UIButton btnMirroredCopy;

    string strBricksInfo = string.Empty;
    string strStepCount = string.Empty;

    private void initEventHandler()
    {
        EventDelegate.Add(btnCreateIntoSubmodel.onClick, OnClickSubmodel);
        EventDelegate.Add(btnMirroredCopy.onClick, () =>
        {
            CopyNPasteManager.Instance.mirroredPaste();
        });
    }

    // Use this for initialization
    void Awake()
    {
        initEventHandler();
    }

    public void changeInfo()
    {
        if (labelBricksInfo != null)
        {
            getInfo();
            strBricksInfo += " Parts selected";

            // add price info.
            BLBrickPriceInfo blPriceInfo = null;
            // price doubles as a flag: the loop leaves it at -1 as soon as any part lacks a price,
            // so a total is shown only when all parts are priced. An empty selection also leaves
            // it at -1.
            double price = -1;
            double totalPrice = 0;
            foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
            {
                blPriceInfo = null;
                int blColorCode = ColorLibrary.Instance.GetBLColorIdFromLDrawId(part.ColorCode);
                // User-level submodels and non-catalog items never get a price entry, so a single
                // such part hides the total.
                if (!part.Model.IsUserLevelSubModel && part.Model.IsBLItem)
                {
                    blPriceInfo = BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo(part.Model.ModelName, blColorCode);
                }

                if (blPriceInfo == null)
                {
                    price = -1;
                    break;
                }
                else
                {
                    price = blPriceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock);
                    if (price <= 0)
                    {
                        price = -1;
                        break;
                    }
                    else
                    {
                        totalPrice += price;
                    }
                }
            }
            //-if the value is not -1 then valid info. else invalid info
            CurrencyInfo ci = Preferences.Instance.BelleMexConfig.DefaultCurrency;
            if (price > 0)
            {
                // The total is converted with the currency's exchange rate and printed with up to
                // three decimals: parts at 0.1, 0.25 and 0.05 with a rate of 1.5 print 0.6.
                strBricksInfo += "    Price: " + string.Format("{0:0.###}", totalPrice * ci.exRate) + " " + ci.code;
            }

            Bounds bound = SelectionManager.Instance.getBoundsOfSelectingBricks();
            Vector3 extend = bound.extents;
            strBricksInfo += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud",
                ((extend.x - 0.1f) / 10f),
                ((extend.y - 0.1f) / 10f),
                ((extend.z - 0.1f) / 10f));

            labelBricksInfo.text = strBricksInfo;
        }
    }

    private void getInfo()
    {
        if (SelectionManager.Instance.SelectingList.Count <= 1)
            return;

        strBricksInfo = SelectionManager.Instance.SelectingList.Count.ToString();
        List<LDrawStep> uniqueStepList = new List<LDrawStep>();
        // Collects each distinct parent step once, so three parts in two steps give a step count
        // of 2.
        foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
        {
            if (!uniqueStepList.Contains(part.ParentStep))
                uniqueStepList.Add(part.ParentStep);
        }

        strStepCount = uniqueStepList.Count.ToString();
    }

    void OnClickSubmodel()
    {
        Debug.Log("MAKE a Submodel from selected bricks!!");
        BelleMexWrapper.Instance.createSubmodel(SelectionManager.Instance.SortedSelectingList);
    }
}
