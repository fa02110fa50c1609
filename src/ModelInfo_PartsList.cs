/*
 * Shows a model's totals (parts, lots and price) and fills ModelInfo_PartsList_Table with one row
 * per part. A new model goes through prepareContents, which parts the model out, counts each
 * part's quantity and totals the price. When price data is missing, the price shows Updating and a
 * flag makes Update recompute through the private updateContents every frame until it succeeds.
 * Close and Add to Wanted List raise public callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModelInfo_PartsList : MonoBehaviour
{
	

	public VoidDelegate onClickClose;
	public VoidDelegate onClickAddToWantedList;

	public delegate void VoidDelegate();

	private UILabel labelTotalBricks;
	private UILabel labelTotalLots;
	private UILabel labelTotalPrice;
	private LDrawModel currentModel;

	private ModelInfo_PartsList_Table partsListTable;

	/// <summary>
	/// Maps each distinct part from the part-out to its quantity. The number of keys is the lot
	/// count, and the sum of the values is the part count.
	/// </summary>
	private Dictionary<LDrawPart, int> dictForPartQty;

	/// <summary>
	/// Set when the model changes or meta info arrives. Update clears it only after a recompute
	/// finds no missing meta info.
	/// </summary>
	bool m_isNeedUpdateContents = false;

	public void updateContents(LDrawModel model)
	{
		// Passing the same model again does nothing, so the part-out and table refresh run once
		// per model change.
		if (currentModel == model)
		{
			return;
		}

		currentModel = model;
		prepareContents();
		m_isNeedUpdateContents = true;
	}

	private void prepareContents()
	{
		if (currentModel == null)
		{
			return;
		}

		int totalQty = 0;
		int totalBricks = 0;
		double totalPrice = 0.0;

		if (dictForPartQty != null)
		{
			dictForPartQty.Clear();
		}

		List<LDrawPart> list = ModelInfoWindow.partsoutModel(currentModel);
		dictForPartQty = ModelInfoWindow.calculateQtyOfPart(list);

		foreach (LDrawPart part in dictForPartQty.Keys)
		{
			if (part.Model == null || !part.Model.IsBLItem)
			{
				continue;
			}

			int colorId = ColorLibrary.Instance.GetBLColorIdFromLDrawId(part.ColorCode);
			BLBrickPriceInfo brickPriceInfo = BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo(part.Model.ModelName, colorId);
			if (brickPriceInfo != null)
			{
				totalPrice += brickPriceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock) * dictForPartQty[part];
			}
			else 
			{
				EventDelegate.Add(part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
				// On the first part with no price info, this listens for that model's meta info
				// and marks the total unknown with -1. The loop then stops, so later parts are not
				// checked.
				totalPrice = -1;
				break;
			}
		}

		foreach (int qty in dictForPartQty.Values)
		{
			totalQty += qty;
		}
		// For example, one part keyed with 3 and another with 2 give totalQty 5 and totalBricks 2,
		// shown as Total Parts 5 and Total Lots 2.
		totalBricks = dictForPartQty.Count;

		updateBricksInfo(totalQty, totalBricks,totalPrice);
		partsListTable.updateTable(currentModel, dictForPartQty);
	}

	/// <summary>
	/// Recomputes the totals from the stored quantities without a new part-out. It returns false
	/// only when some BL part has no meta info, which leaves the flag set so Update tries again
	/// next frame.
	/// </summary>
	private bool updateContents()
	{
		if (currentModel == null)
		{
			return true;
		}

		int totalQty = 0;
		int totalBricks = 0;
		double totalPrice = 0.0;

		foreach (LDrawPart part in dictForPartQty.Keys)
		{
			if (part.Model == null || !part.Model.IsBLItem)
			{
				continue;
			}

			int colorId = ColorLibrary.Instance.GetBLColorIdFromLDrawId(part.ColorCode);

			var brickMetaInfo = BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(part.Model.ModelName);
			if (brickMetaInfo == null)
			{
				EventDelegate.Add(part.Model.onPriceInfoModified, OnHandleMetaInfoModified);
				totalPrice = -1;
				break;
			}

			BLBrickPriceInfo brickPriceInfo = BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo(part.Model.ModelName, colorId);
			if (brickPriceInfo != null)
			{
				totalPrice += brickPriceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock) * dictForPartQty[part];
			}
			else
			{
				// A missing price alone does not make the total unknown: the part adds nothing and
				// the call still reports success.
				EventDelegate.Add(part.Model.onPriceInfoModified, OnHandleMetaInfoModified);
			}
		}

		foreach (int qty in dictForPartQty.Values)
		{
			totalQty += qty;
		}
		totalBricks = dictForPartQty.Count;

		updateBricksInfo(totalQty, totalBricks, totalPrice);
		partsListTable.updateTable(currentModel, dictForPartQty);

		if (totalPrice < 0)
		{
			return false;
		}
		else 
		{
			return true;
		}		
	}

	private void OnHandleMetaInfoModified()
	{
		m_isNeedUpdateContents = true;
	}

	private void updateBricksInfo(int bricks, int lots, double price)
	{
		// The labels may be needed before Start has run, so they are looked up on first use.
		if (labelTotalBricks == null)
		{
			getChildComponents();
		}

		labelTotalBricks.text = "Total Parts: " + bricks;
		labelTotalLots.text = "Total Lots: " + lots;

		if (price < 0)
		{
			labelTotalPrice.text = "Total Price: Updating...";
		}
		else
		{
			CurrencyInfo info = Preferences.Instance.BelleMexConfig.DefaultCurrency;
			// The price is converted here at the default currency's rate and shown with three
			// decimals; for example, 2.5 at rate 1.2 gives 3.000.
			labelTotalPrice.text = "Total Price: " + String.Format("{0:f3}", price * info.exRate) + " " + info.code;
		}
	}

	private void OnClickClose()
	{
		if (onClickClose != null)
		{
			onClickClose();
		}
	}

	private void OnClickAddToWantedList()
	{
		if (onClickAddToWantedList != null)
		{
			onClickAddToWantedList();
		}

		// Needs a model already set through updateContents, since ModelName is read from it.
		string fileName = currentModel.ModelName;
		if (String.IsNullOrEmpty(fileName))
		{
			fileName = "Untitled Model";
		}

		PriviNexManager.Instance.AddToWantedList(fileName, dictForPartQty);
	}

	private void initEventHandler()
	{
		EventDelegate.Add(transform.Find("Close").GetComponent<UIButton>().onClick, OnClickClose);
		EventDelegate.Add(transform.Find("AddToWantedList").GetComponent<UIButton>().onClick, OnClickAddToWantedList);
	}

	private void getChildComponents()
	{
		Transform totalInfo = transform.Find("Total");
		labelTotalBricks = totalInfo.Find("TotalBricksLabel").GetComponent<UILabel>();
		labelTotalLots = totalInfo.Find("TotalLotsLabel").GetComponent<UILabel>();
		labelTotalPrice = totalInfo.Find("TotalPriceLabel").GetComponent<UILabel>();
		totalInfo.Find("WantToBuyHelpLink").GetComponent<UIEventListener>().onClick += delegate (GameObject obj)
		{
			if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
			{
				Application.OpenURL(("file://" + StudioPathInfoManager.ManualDirectory + "buy-creation.html").Replace(" ", "%20"));
			}
			else
			{
				Application.OpenURL("file://" + StudioPathInfoManager.ManualDirectory + "buy-creation.html");
			}

		};

		partsListTable = transform.Find("PartsListTable").GetComponent<ModelInfo_PartsList_Table>();

	}

	void Update()
	{
		if (m_isNeedUpdateContents)
		{
			if (updateContents())
			{
				m_isNeedUpdateContents = false;
			}
		}
	}

	void Start()
	{
		getChildComponents();
		initEventHandler();
	}
}
