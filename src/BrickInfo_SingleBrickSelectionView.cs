/*
 * Shows the part number, description, size and, where there is one, the price of the single
 * selected part. For items with price data, the price comes from the meta info manager, is
 * converted with the default currency's exRate, and is appended to the name label. When no price
 * is available yet, the view subscribes to the model's onPriceInfoModified. Its handler only sets
 * a flag, and Update uses that flag to rerun changeInfo. The buttons search for alternatives or
 * compatibles, or make a mirrored paste, and clicking the part number opens a web catalog page.
 */
using UnityEngine;

public class BrickInfo_SingleBrickSelectionView : MonoBehaviour
{
	
	public UILabel labelBrickPartNo;
	public UILabel labelBrickName;
	public UIButton buttonSearchAlternatives;
	public UIButton buttonSearchCompatibles;
	public UIButton buttonMirroredCopy;
	public UIEventListener eventListenerPartNo;

	private string strBrickPartNo = string.Empty;
	private string strBrickName = string.Empty;

	/// <summary>
	/// Set by the price-change event and cleared in Update, so the refresh runs in the frame loop
	/// rather than inside the event.
	/// </summary>
	private bool m_isNeedToUpdate = false;

	void initEventHandler()
	{
		eventListenerPartNo.onClick += OnClickPartNum;
		EventDelegate.Add (buttonSearchAlternatives.onClick, () => {
			if (SearchBox.Current != null) {
				SearchBox.Current.SearchAlternatives ();
			}
		});
		EventDelegate.Add (buttonSearchCompatibles.onClick, () => {
			SearchBox.Current.Search("=compatible(\"" + SelectionManager.Instance.SelectingList[0].Model.ModelName + "\")");
		});
		EventDelegate.Add (buttonMirroredCopy.onClick, ()=> {
			CopyNPasteManager.Instance.mirroredPaste();
		});
	}

	void Awake()
	{
		initEventHandler();
	}

	public void changeInfo ()
	{
		// Only one selected part can be described here.
		if(SelectionManager.Instance.SelectingList.Count != 1) { return; }

		if (strBrickPartNo != null) {
			getInfo ();
			labelBrickPartNo.text = strBrickPartNo;
			labelBrickName.text = strBrickName;
		}
	}

	private void handleMetaInfoModified()
	{
		m_isNeedToUpdate = true;
	}
	
	private void getInfo ()
	{
		LDrawPart pickedPart = SelectionManager.Instance.SelectingList[0];
		// Unsubscribes first so that a refresh does not add a second handler to the same model
		// when the price is still missing below.
		EventDelegate.Remove(pickedPart.Model.onPriceInfoModified, handleMetaInfoModified);

		strBrickPartNo = pickedPart.Model.ModelName;

		// A non-empty CustomBLItemNo replaces ModelName as the shown number.
		if (!string.IsNullOrEmpty (pickedPart.Model.CustomBLItemNo)) {
			strBrickPartNo = pickedPart.Model.CustomBLItemNo;
		}

		strBrickName = pickedPart.Model.Description;

		Vector3 exts = SelectionManager.Instance.getBoundsOfSelectingBricks().extents;
		// Parts for which IsBLItem is false get the size only and skip the price lookup.
		if (!pickedPart.Model.IsBLItem) {
			strBrickName += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (exts.x - 0.1f) / 10.0f, (exts.y - 0.1f) / 10.0f, (exts.z - 0.1f) / 10.0f);
			return;
		}

		int blColorId = ColorLibrary.Instance.GetBLColorIdFromLDrawId(pickedPart.ColorCode);
		BLBrickPriceInfo priceInfo = BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo(pickedPart.Model.ModelName, blColorId);

		double myPrice = 0;
		if (priceInfo != null) {
			// Whether the price is read with stock or not follows PriceGuideIsUsingStock.
			myPrice = priceInfo.getPrice(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock);
		}
					
		CurrencyInfo currencyInfo = Preferences.Instance.BelleMexConfig.DefaultCurrency;

		if (priceInfo != null) {
			// Example: a price of 0.5 with exRate 1.2 prints as 0.6 followed by the currency code,
			// with up to three decimals.
			strBrickName += "    Price: " + string.Format("{0:0.###}", myPrice * currencyInfo.exRate) + " " + currencyInfo.code;
		}
		else {
			// "Updating..." is shown only when color info exists, but the view subscribes for a
			// later refresh either way.
			BLBrickColorInfo colorInfo = BLBrickMetaInfoManager.Instacne.getBLBrickColorInfo(pickedPart.Model.ModelName, blColorId);
			if (colorInfo != null) {
				strBrickName += "    Price: Updating...";
			}
			EventDelegate.Add(pickedPart.Model.onPriceInfoModified, handleMetaInfoModified);
		}

		strBrickName += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (exts.x - 0.1f) / 10.0f, (exts.y - 0.1f) / 10.0f, (exts.z - 0.1f) / 10.0f);
	}
	
	/// <summary>
	/// Builds a catalog item address from the shown number with ".dat" removed. When the selected
	/// part's PartName equals the shown number, a search address is used instead.
	/// </summary>
	void OnClickPartNum(GameObject obj)
	{
		string url = "http://www.privinex.com/v2/catalog/catalogitem.page?P=" + strBrickPartNo.Replace(".dat", string.Empty) + "#T=A";
		
		if (SelectionManager.Instance.SelectingList[0].PartName == strBrickPartNo) {
			url = "http://www.privinex.com/v2/search.page?q=" + strBrickPartNo.Replace(".dat", string.Empty) + "#T=A";
		}
		
		Application.OpenURL(url);
	}

	void Update()
	{
		if (m_isNeedToUpdate) {
			// Cleared before changeInfo so that an event fired during the refresh sets it again
			// for the next frame.
			m_isNeedToUpdate = false;
			changeInfo();
		}
	}
}
