/*
 * Builds the General page of the preferences window, where each edit is written straight into
 * Preferences.Instance as it happens. Start caches the child controls, fills them from the stored
 * values, snapshots the values Cancel restores, and then wires the handlers. Because edits are
 * already live, only the window's Cancel event is handled, and HandleCancel copies the snapshot
 * back. The baseplate radios also follow BasePlate.onChangedAutoResize, so the page refreshes when
 * the auto-resize flag changes elsewhere.
 */
using UnityEngine;

public class Preference_General : MonoBehaviour {
	
	private Transform generalSettings_Tr;

	private Transform currency_DropDownMenu_Tr;

	private Transform priceGuide_currentRadio_Tr;
	private Transform priceGuide_lastSixMonthsRadio_Tr;

	private Transform baseplate_autoResizeOnRadio_Tr;
	private Transform baseplate_autoResizeChooseSizeRadio_Tr;
	private Transform baseplate_Size_Tr;
	private Transform baseplate_Size_Xvalue_Tr;
	private Transform baseplate_Size_Zvalue_Tr;

	private SBButton groundElevation_CheckBox;
	private SBButton brickInserting_CheckBox;
	private SBButton autoRecovoery_CheckBox;

	/// <summary>
	/// Values captured at the end of initComponenets, before any handler exists, so they hold the
	/// state from when the page opened.
	/// </summary>
	private CurrencyInfo m_originalDefaultCurrency;
	private bool m_originalIsAutoResizable;
	private bool m_originalPriceGuideIsUsingStock;
	private int m_originalDefaultStudSizeX;
	private int m_originalDefaultStudSizeZ;
	private bool m_originalBrickInserting;
	private bool m_originalAutoRecovery;

	/// <summary>
	/// Reverts the snapshotted settings. Edits made while the page was open are already in
	/// Preferences, so this is the only way to undo them.
	/// </summary>
	void HandleCancel() 
	{
		Preferences.Instance.BelleMexConfig.DefaultCurrency = m_originalDefaultCurrency;
		Preferences.Instance.BasePlate.IsAutoResizable = m_originalIsAutoResizable;
		Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock = m_originalPriceGuideIsUsingStock;
		Preferences.Instance.BasePlate.DefaultStudSizeX = m_originalDefaultStudSizeX;
		Preferences.Instance.BasePlate.DefaultStudSizeZ = m_originalDefaultStudSizeZ;
		Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick = m_originalBrickInserting;
		Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery = m_originalAutoRecovery;
	}

	/// <summary>
	/// getComponents must run first, because both later steps dereference the transforms it caches.
	/// </summary>
	void Start() 
	{
		getComponents();
		initComponenets();
		initEventListener();
	}

	/// <summary>
	/// Handler for BasePlate.onChangedAutoResize. It redraws the baseplate controls when the flag
	/// changes outside this page.
	/// </summary>
	void OnAutoResizeBasePlate()
	{
		updateBaseplateOption();
	}

	/// <summary>
	/// Redraws the baseplate section from the stored auto-resize flag. The two radios take opposite
	/// values. In auto mode the size controls are disabled and show the current size. In
	/// choose-size mode they are enabled and show the default size.
	/// </summary>
	void updateBaseplateOption()
	{
		baseplate_autoResizeOnRadio_Tr.Find("RadioButton").GetComponent<SBButton>().IsChecked = Preferences.Instance.BasePlate.IsAutoResizable;
		baseplate_autoResizeChooseSizeRadio_Tr.Find("RadioButton").GetComponent<SBButton>().IsChecked = !Preferences.Instance.BasePlate.IsAutoResizable;

		if (Preferences.Instance.BasePlate.IsAutoResizable) 
		{
			// GetComponents collects every SBButtonColor on the Size object itself, not on its
			// children.
			foreach(var button in baseplate_Size_Tr.GetComponents<SBButtonColor>())
			{
				button.SetState(SBButtonColor.State.Disabled, false);
			}
				
			// The current size is shown for reference only. Disabling the colliders blocks clicks
			// on the value fields.
			baseplate_Size_Xvalue_Tr.GetComponent<UILabel>().text = Preferences.Instance.BasePlate.CurrentStudSizeX.ToString();
			baseplate_Size_Zvalue_Tr.GetComponent<UILabel>().text = Preferences.Instance.BasePlate.CurrentStudSizeZ.ToString();
			baseplate_Size_Xvalue_Tr.GetComponent<BoxCollider>().enabled = false;
			baseplate_Size_Zvalue_Tr.GetComponent<BoxCollider>().enabled = false;
		}
		else 
		{
			foreach(var button in baseplate_Size_Tr.GetComponents<SBButtonColor>())
			{
				button.SetState(SBButtonColor.State.Normal, false);
			}

			// Colliders are re-enabled so the fields take input again, and the editable default
			// size is shown.
			baseplate_Size_Xvalue_Tr.GetComponent<BoxCollider>().enabled = true;
			baseplate_Size_Zvalue_Tr.GetComponent<BoxCollider>().enabled = true;

			baseplate_Size_Xvalue_Tr.GetComponent<UILabel>().text = Preferences.Instance.BasePlate.DefaultStudSizeX.ToString();
			baseplate_Size_Zvalue_Tr.GetComponent<UILabel>().text = Preferences.Instance.BasePlate.DefaultStudSizeZ.ToString();
		}
	}

	/// <summary>
	/// The two radios take opposite values of the one flag, so exactly one is checked.
	/// </summary>
	void updatePriceGuideOption()
	{
		priceGuide_currentRadio_Tr.Find("RadioButton").GetComponent<SBButton>().IsChecked = Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock;
		priceGuide_lastSixMonthsRadio_Tr.Find("RadioButton").GetComponent<SBButton>().IsChecked = !Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock;
	}

	void getComponents()
	{
		// Transform.Find returns null for a missing child, so a renamed object in the hierarchy
		// makes the chained call throw here.
		currency_DropDownMenu_Tr = transform.Find("Currency").Find("PanelforDropDownMenu").Find("DropDownMenuForCurrency");

		Transform priceGuideInfo_Table_Tr = transform.Find("PriceGuide");
		priceGuide_currentRadio_Tr = priceGuideInfo_Table_Tr.Find("Current");
		priceGuide_lastSixMonthsRadio_Tr = priceGuideInfo_Table_Tr.Find("LastSixMonths");

		Transform baseplate_Table_Tr = transform.Find("Baseplate");
		baseplate_autoResizeOnRadio_Tr =  baseplate_Table_Tr.Find("AutoResize");
		baseplate_autoResizeChooseSizeRadio_Tr = baseplate_Table_Tr.Find("ChooseSize");
		baseplate_Size_Tr = baseplate_Table_Tr.Find("Size");
		baseplate_Size_Xvalue_Tr = baseplate_Size_Tr.Find("XValue");
		baseplate_Size_Zvalue_Tr = baseplate_Size_Tr.Find("ZValue");

		groundElevation_CheckBox = transform.Find("Auto Ground Elevation").Find("CheckBox").GetComponent<SBButton>();
		brickInserting_CheckBox = transform.Find("Brick Inserting").Find("CheckBox").GetComponent<SBButton>();
		autoRecovoery_CheckBox = transform.Find("Auto Recovery").Find("CheckBox").GetComponent<SBButton>();
	}

	void initComponenets()
	{
		// When no currency is stored, the currency with id 1 is looked up, only to fill the label.
		// The stored preference stays null.
		CurrencyInfo cInfo = Preferences.Instance.BelleMexConfig.DefaultCurrency;
		if (cInfo ==null)
			cInfo = BLCurrencyInfoManager.Instacne.getCurrencyInfoById(1);
		// The lookup can also return null, in which case the label keeps its existing text.
		if(cInfo != null)
		{
			currency_DropDownMenu_Tr.Find("name").GetComponent<UILabel>().text = cInfo.name;
		}	
		
		updatePriceGuideOption();
		updateBaseplateOption();

		// The size inputs are seeded with the default sizes.
		baseplate_Size_Xvalue_Tr.GetComponent<UIInput>().value = Preferences.Instance.BasePlate.DefaultStudSizeX.ToString();
		baseplate_Size_Zvalue_Tr.GetComponent<UIInput>().value = Preferences.Instance.BasePlate.DefaultStudSizeZ.ToString();

		groundElevation_CheckBox.IsChecked = Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation;
		brickInserting_CheckBox.IsChecked= Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick;
		autoRecovoery_CheckBox.IsChecked = Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery;

		// Snapshots the raw stored currency, which may be null, so Cancel restores null rather
		// than the fallback shown in the label.
		m_originalDefaultCurrency = Preferences.Instance.BelleMexConfig.DefaultCurrency;
		m_originalIsAutoResizable = Preferences.Instance.BasePlate.IsAutoResizable;
		m_originalPriceGuideIsUsingStock = Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock;
		m_originalDefaultStudSizeX = Preferences.Instance.BasePlate.DefaultStudSizeX;
		m_originalDefaultStudSizeZ = Preferences.Instance.BasePlate.DefaultStudSizeZ;
		m_originalBrickInserting=Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick;
		m_originalAutoRecovery=Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery;
	}

	void initEventListener()
	{
		// Resolves the chosen menu item to a currency by its name and stores the result
		// immediately.
		currency_DropDownMenu_Tr.GetComponent<Preference_Currency>().onChange += (SBMenuItem menuItem) => 
		{
			Preferences.Instance.BelleMexConfig.DefaultCurrency = BLCurrencyInfoManager.Instacne.getCurrencyInfoByName(menuItem.name);
			if(PreferencesWindow.Current != null)
			{
				PreferencesWindow.Current.IsChanged = true;
			}
		};

        // Returns early when auto-resize is already on, so clicking the checked radio neither
        // redraws nor flags the window as changed. The three radio handlers below follow the same
        // pattern.
        EventDelegate.Add(baseplate_autoResizeOnRadio_Tr.Find("RadioButton").GetComponent<SBButton>().onClick, new EventDelegate.Callback(() => {
			if(Preferences.Instance.BasePlate.IsAutoResizable)
				return;

			Preferences.Instance.BasePlate.IsAutoResizable = true;
			updateBaseplateOption();

			if(PreferencesWindow.Current != null)
			{
				PreferencesWindow.Current.IsChanged = true;
			}
		}));

        EventDelegate.Add(baseplate_autoResizeChooseSizeRadio_Tr.Find("RadioButton").GetComponent<SBButton>().onClick, new EventDelegate.Callback(() => {
			if(!Preferences.Instance.BasePlate.IsAutoResizable)
				return;

			Preferences.Instance.BasePlate.IsAutoResizable = false;
			updateBaseplateOption();

			if(PreferencesWindow.Current != null)
			{
				PreferencesWindow.Current.IsChanged = true;
			}
		}));

        EventDelegate.Add(priceGuide_currentRadio_Tr.Find("RadioButton").GetComponent<SBButton>().onClick, new EventDelegate.Callback(() => {
			if(Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock)
				return;
			
			Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock = true;
			updatePriceGuideOption();

			if(PreferencesWindow.Current != null)
			{
				PreferencesWindow.Current.IsChanged = true;
			}
		}));

        EventDelegate.Add(priceGuide_lastSixMonthsRadio_Tr.Find("RadioButton").GetComponent<SBButton>().onClick, new EventDelegate.Callback(() => {
			if(!Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock)
				return;

			Preferences.Instance.BelleMexConfig.PriceGuideIsUsingStock = false;
			updatePriceGuideOption();

			if(PreferencesWindow.Current != null)
			{
				PreferencesWindow.Current.IsChanged = true;
			}
		}));

        // An empty field is skipped, so clearing the box keeps the previous size, yet it still
        // flags the window as changed. Non-numeric text such as "-" makes int.Parse throw a
        // FormatException.
        EventDelegate.Add(baseplate_Size_Xvalue_Tr.GetComponent<UIInput>().onChange, new EventDelegate.Callback(() => {
			if(baseplate_Size_Xvalue_Tr.GetComponent<UIInput>().value != string.Empty)
				Preferences.Instance.BasePlate.DefaultStudSizeX = int.Parse(baseplate_Size_Xvalue_Tr.GetComponent<UIInput>().value);

			if(PreferencesWindow.Current != null)
			{
				PreferencesWindow.Current.IsChanged = true;
			}
		}));

        EventDelegate.Add(baseplate_Size_Zvalue_Tr.GetComponent<UIInput>().onChange, new EventDelegate.Callback(() => {
			if(baseplate_Size_Zvalue_Tr.GetComponent<UIInput>().value != string.Empty)
				Preferences.Instance.BasePlate.DefaultStudSizeZ = int.Parse(baseplate_Size_Zvalue_Tr.GetComponent<UIInput>().value);

			if(PreferencesWindow.Current != null)
			{
				PreferencesWindow.Current.IsChanged = true;
			}
		}));

		// Removed again in OnDestroy, because Preferences.Instance outlives this page.
		Preferences.Instance.BasePlate.onChangedAutoResize += OnAutoResizeBasePlate;
		// These three checkboxes toggle the stored flag and redraw from it. They do not set
		// IsChanged.
		EventDelegate.Add(groundElevation_CheckBox.onClick, new EventDelegate.Callback(() => {
			Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation = !Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation;
			groundElevation_CheckBox.IsChecked = Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation;
		}));

		EventDelegate.Add(brickInserting_CheckBox.onClick, new EventDelegate.Callback(() => {
			Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick = !Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick;
			brickInserting_CheckBox.IsChecked= Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick;
		}));
		EventDelegate.Add(autoRecovoery_CheckBox.onClick, new EventDelegate.Callback(() => {
			Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery = !Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery;
			autoRecovoery_CheckBox.IsChecked = Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery;
		}));

		// Only Cancel is handled, because every edit is already in Preferences when OK is pressed.
		PreferencesWindow.onCancel += HandleCancel;
	}

	/// <summary>
	/// Removes both subscriptions so that the singleton and the static window event no longer
	/// reference this destroyed page.
	/// </summary>
	void OnDestroy()
	{
		Preferences.Instance.BasePlate.onChangedAutoResize -= OnAutoResizeBasePlate;
		PreferencesWindow.onCancel -= HandleCancel;
	}
}
