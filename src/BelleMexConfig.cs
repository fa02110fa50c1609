/*
 * Holds editor preferences (collision checking, snap-in modes, grid, palette display and filters,
 * import filters, key sets, currency, dialog suppression flags and more) and persists them as one
 * comma-separated string of 31 fields. The string constructor starts from the defaults set by
 * this() and reads fields by position, so an older string with fewer fields leaves the later
 * settings at defaults or fallback values. ToString writes the same positions in the same order.
 * Some setters skip unchanged values before notifying, some notify on every assignment, and
 * several notify no one. The constructors run before any listener can be attached.
 */
using UnityEngine;
using System.Collections.Generic;

public class BelleMexConfig
{
	public delegate void VoidDelegate();

	private bool useCollisionCheck = true;

	private bool useSnapIn = true;

	private bool useAxleSnapIn = true;

	private bool showByStep = false;

	private bool hideUnavailableColor = false;

	private bool hideDecoratedInBuildingPalette;

	private bool hideUnavailableColorInBuildingPalette;

	/// <summary>
	/// mSelectionMode and m_toolMode start at their enums' zero values; only field 10 restores a
	/// selection mode.
	/// </summary>
	private SelectionModeType mSelectionMode;

	private ToolModeT m_toolMode;

	private GridType gridType = GridType.Medium;

	private int mBuildingPaletteTextureWidth = 96;

	private bool usePinSnapIn = true;

	private CurrencyInfo defaultCurrency;

	private bool useEasyModeCategory = true;

	private BuildingPaletteMode buildingPaletteMode = BuildingPaletteMode.Shape;

	public string lxfTemporaryCachedDir = null;

	//import filter setting 
	private bool m_isImportLegoSetToScene = true;
	private bool m_isImportMinifigParts = true;
	private bool m_isImportExtraParts = true;

	private bool isTheFirstRun = true;
	private bool priceGuideIsUsingStock = true;
	private bool m_showWelcomeScreenOnStart = true;

	/// <summary>
	/// These two are lists run through EventDelegate.Execute rather than plain delegates, and they
	/// start empty rather than null.
	/// </summary>
	public List<EventDelegate> onChangedCollisionCheck = new List<EventDelegate>();
	public List<EventDelegate> onChangedShowByStep = new List<EventDelegate>();
	public VoidDelegate onChangedSnapIn;
	public VoidDelegate onChangedGridType;
	public VoidDelegate onChangedBuildingPaletteTextureWidth;
	public VoidDelegate onChangedAxleSnapIn;
	public VoidDelegate onChangedSelectionMode;
	public VoidDelegate onChangedToolMode;
	public VoidDelegate onChangedHideUnAvailableColor;
	public VoidDelegate onChangedCategoryMode;
	public VoidDelegate onChangedPriceGuide;
	public VoidDelegate onChangedBuildingPaletteFilterOption;
	public VoidDelegate onChangedGroundElevation;


	/// <summary>
	/// m_keySetForArrow starts at its enum's zero value. A failed parse of field 18 or 19 instead
	/// resets it to KeySetT.Rotate.
	/// </summary>
	private KeySetT m_keySetForArrow; //for Up, Down, Left, Right
	private KeySetT m_keySetForAWSD = KeySetT.Move; //for Up, Down, Left, Right
	private string m_DefaultPalette = null;
    private int m_PaletteColorCode = 15;
	
	/// <summary>
	/// Several of these assignments repeat the field initialisers. IsEnableAutoGroundElevation goes
	/// through its setter, which moves the backing field from false to true but fires nothing,
	/// because no handler is attached yet.
	/// </summary>
	public BelleMexConfig()
	{
		useCollisionCheck = true;
		useAxleSnapIn = true;
		useSnapIn = true;
		this.IsCrashed = false;
        this.IsRepeatToInsertingBrick = true;
		this.IsEnableAutoGroundElevation = true;
        this.IsEnableAutoRecovery = true;
        this.DontShowSwitchingToInstructionModeDialog = false;
        this.DontShowSwitchingToInstructionModeDialog2 = false;
        this.DontShowAlertOnHidePartFromMasterPalette = false;
        this.DontShowAlertOnEditingSubModel = false;
	}

	public BelleMexConfig(string contents) : this()
	{
		if (string.IsNullOrEmpty(contents))
			return;

		string[] pairs = contents.Split(',');
		// With fewer than nine fields, the whole string is ignored and every default stays. Fields
		// 0 to 17 are parsed without a catch, so malformed text there throws out of the
		// constructor.
		if (pairs.Length < 9)
		{
			return;
		}
		useCollisionCheck = bool.Parse(pairs[0]);
		useSnapIn = bool.Parse(pairs[1]);
		gridType = (GridType)System.Enum.Parse(GridType.GetType(), pairs[2]);
		mBuildingPaletteTextureWidth = int.Parse(pairs[3]);
		useAxleSnapIn = bool.Parse(pairs[4]);
		hideUnavailableColor = bool.Parse(pairs[5]);
		useEasyModeCategory = bool.Parse(pairs[6]);		
		// Field 7 holds a currency id, written by ToString from defaultCurrency.id, and the
		// manager lookup turns it back into a CurrencyInfo.
		defaultCurrency = BLCurrencyInfoManager.Instacne.getCurrencyInfoById(int.Parse(pairs[7]));
		isTheFirstRun = bool.Parse(pairs[8]);

		// From here on, each field is read only when the string is long enough. A string saved
		// with fewer fields leaves the later settings at their defaults.
		if (pairs.Length > 9)
		{
			priceGuideIsUsingStock = bool.Parse(pairs[9]);
		}

		if (pairs.Length > 10)
		{
			mSelectionMode = (SelectionModeType)System.Enum.Parse(typeof(SelectionModeType), pairs[10]);
		}

		if (pairs.Length > 11)
		{
			this.IsCrashed = bool.Parse(pairs[11]);
		}

		if (pairs.Length > 12)
		{
			m_showWelcomeScreenOnStart = bool.Parse(pairs[12]);
		}
		if (pairs.Length > 13)
			m_isImportLegoSetToScene = bool.Parse(pairs[13]);

		if (pairs.Length > 14) {
			hideDecoratedInBuildingPalette = bool.Parse(pairs [14]);
		}
		if (pairs.Length > 15) {
			hideUnavailableColorInBuildingPalette = bool.Parse(pairs [15]);
		}
		if (pairs.Length > 16) {
			m_isImportMinifigParts = bool.Parse(pairs [16]);
		}
		if (pairs.Length > 17) {
			m_isImportExtraParts = bool.Parse(pairs [17]);
		}
        // A single catch covers both key sets. If either parse fails, the arrows fall back to
        // Rotate and AWSD to Move, even when field 18 itself parsed correctly.
        try
        {
            if (pairs.Length > 18)
            {
                m_keySetForArrow = (KeySetT)System.Enum.Parse(typeof(KeySetT), pairs[18]);
            }

            if (pairs.Length > 19)
            {
                m_keySetForAWSD = (KeySetT)System.Enum.Parse(typeof(KeySetT), pairs[19]);
            }
        }
        catch
        {
            m_keySetForArrow = KeySetT.Rotate;
            m_keySetForAWSD = KeySetT.Move;
        }
        try
        {
            if (pairs.Length > 20)
            {
                IsRepeatToInsertingBrick = bool.Parse(pairs[20]);
            }
            else
            {
                // A string without field 20 turns insert repetition off, whereas the parameterless
                // constructor turns it on. A new configuration and an old saved string therefore
                // differ here.
                IsRepeatToInsertingBrick = false;
            }
        }
        catch { }
        try
        {
            if (pairs.Length > 21)
            {
                buildingPaletteMode = (BuildingPaletteMode)System.Enum.Parse(typeof(BuildingPaletteMode), pairs[21]);
            }
            else
            {
                // A string without field 21 derives the palette mode from the easy-mode flag in
                // field 6: True gives Shape and False gives BL.
                if (useEasyModeCategory)
                    buildingPaletteMode = BuildingPaletteMode.Shape;
                else
                    buildingPaletteMode = BuildingPaletteMode.BL;
            }
        }
        catch { }
        if (pairs.Length > 22)
        {
            // ToString writes a null DefaultPalette as an empty field, so it comes back here as an
            // empty string rather than null.
            this.DefaultPalette = pairs[22];
        }
        // Fields 23 to 28 each have their own catch. One malformed entry keeps only its own
        // default, and the remaining fields still load.
        if (pairs.Length > 23)
        {
            try
            {
                this.IsEnableAutoRecovery = bool.Parse(pairs[23]);
            }
            catch { }
        }
        if (pairs.Length > 24)
        {
            try
            {
                this.DontShowSwitchingToInstructionModeDialog = bool.Parse(pairs[24]);
            }
            catch
            {
            }
        }
        if (pairs.Length > 25)
        {
            try
            {
                this.PaletteColorCode = int.Parse(pairs[25]);
            }
            catch
            {
            }
        }
        if (pairs.Length > 26)
        {
            try
            {
                this.DontShowSwitchingToInstructionModeDialog2 = bool.Parse(pairs[26]);
            }
            catch
            {
            }
        }
        if (pairs.Length > 27)
        {
            try
            {
                this.DontShowAlertOnHidePartFromMasterPalette = bool.Parse(pairs[27]);
            }
            catch
            {
            }
        }
        if (pairs.Length > 28)
        {
            try
            {
                this.DontShowAlertOnEditingSubModel = bool.Parse(pairs[28]);
            }
            catch
            {
            }
        }
        // Without field 29, auto ground elevation is switched on, matching the parameterless
        // constructor. A malformed field 29 leaves the value unchanged.
        try
        {
        if (pairs.Length > 29)
        {
            this.IsEnableAutoGroundElevation = bool.Parse(pairs[29]);
        }
        else
        {
            this.IsEnableAutoGroundElevation = true;
        }
        }
        catch {
        }
        // Field 30 is the last one ToString writes. Without it, the flag is false.
        try
        {
            if (pairs.Length > 30)
            {
                m_acceptNewSoftwareLicense_2_1_8 = bool.Parse(pairs[30]);
            }
            else
            {
                m_acceptNewSoftwareLicense_2_1_8 = false;
            }
        }
        catch
        {
        }
	}

	public string DefaultPalette
	{
		get
		{
			return m_DefaultPalette;
		}
		set
		{
			m_DefaultPalette = value;
		}
	}

    public int PaletteColorCode
    {
        get
        {
            return m_PaletteColorCode;
        }
        set
        {
            m_PaletteColorCode = value;
        }
    }

	#region keyset for structured wigets navigation
	public KeySetT KeysetForArrow
	{
		get
		{
			return m_keySetForArrow;
		}

		set
		{
			m_keySetForArrow = value;
		}
	}

	public KeySetT KeysetForAWSD
    {

		get
		{
			return m_keySetForAWSD;
		}

		set
		{
			m_keySetForAWSD = value;
		}
	}
    #endregion


	//import filter setting interface
	public bool IsImportLegoSetToScene
	{
		get
		{
			return m_isImportLegoSetToScene;
		}

		set
		{
			m_isImportLegoSetToScene = value;
		}
	}
	public bool IsImportMinifigParts
	{
		get
		{
			return m_isImportMinifigParts;
		}

		set
		{
			m_isImportMinifigParts = value;
		}
	}
	public bool IsImportExtraParts
	{
		get
		{
			return m_isImportExtraParts;
		}

		set
		{
			m_isImportExtraParts = value;
		}
	}

	/// <summary>
	/// Both filter setters call onChangedBuildingPaletteFilterOption on every assignment, even when
	/// the value is unchanged.
	/// </summary>
	public bool IsHideDecoratedinBuildingPalette{
		get{return hideDecoratedInBuildingPalette;}
		set{
			hideDecoratedInBuildingPalette = value;
			if(onChangedBuildingPaletteFilterOption != null)
				onChangedBuildingPaletteFilterOption();
		}
	}

	public bool IsHideUnavailableColorInBuildingPalette{
		get{return hideUnavailableColorInBuildingPalette;}
		set{
			hideUnavailableColorInBuildingPalette = value;
			if(onChangedBuildingPaletteFilterOption != null)
				onChangedBuildingPaletteFilterOption();		}
	}

	public bool IsCrashed{
		get;
		set;
	}
	bool m_isGroundElevation;
	public bool IsEnableAutoGroundElevation
	{
		get{
			return m_isGroundElevation;
		}
		set
		{
			// Unlike the plain auto-properties around it, this property skips unchanged values and
			// notifies onChangedGroundElevation only on a real change.
			if (value == m_isGroundElevation)
				return;
			this.m_isGroundElevation = value;
			if (this.onChangedGroundElevation != null)
				this.onChangedGroundElevation();
		}
	}
    public bool IsRepeatToInsertingBrick
    {
        get;
        set;
    }

    public bool IsEnableAutoRecovery
    {
        get;
        set;
    }
	public bool IsTheFirstRun
	{
		get
		{
			return isTheFirstRun;
		}
		set
		{
			isTheFirstRun = value;
		}
	}
	
	/// <summary>
	/// The getter reads currency id 1 through the manager on first access when no currency was
	/// loaded, and returns the cached object afterwards.
	/// </summary>
	public CurrencyInfo DefaultCurrency
	{
		get
		{
			if (defaultCurrency == null)
				defaultCurrency = BLCurrencyInfoManager.Instacne.getCurrencyInfoById(1); // us $
			return defaultCurrency;
		}
		set
		{
			defaultCurrency = value;
		}
	}

	public bool IsEasyModeCategory
	{
		get
		{
			return useEasyModeCategory;
		}
		set
		{
			useEasyModeCategory = value;
			// IsEasyModeCategory and BuildingPaletteMode share onChangedCategoryMode and fire it
			// on every assignment, changed or not.
			if (this.onChangedCategoryMode != null)
				this.onChangedCategoryMode();
		}
	}
	public BuildingPaletteMode BuildingPaletteMode
	{
		get
		{
			return buildingPaletteMode;
		}
		set
		{
			buildingPaletteMode = value;
            if (this.onChangedCategoryMode != null)
				this.onChangedCategoryMode();
		}
	}

	public bool IsHideUnAvailableColor
	{
		get
		{
			return hideUnavailableColor;
		}
		set
		{
			hideUnavailableColor = value;
			if (this.onChangedHideUnAvailableColor != null)
				this.onChangedHideUnAvailableColor();
		}
	}

	public bool IsShowByStep
	{
		get
		{
			return showByStep;
		}
		set
		{
			showByStep = value;
			// Runs every entry of the onChangedShowByStep list through EventDelegate.Execute on
			// each assignment, without comparing against the old value.
			if (this.onChangedShowByStep != null)
				EventDelegate.Execute(this.onChangedShowByStep);
		}
	}

	public SelectionModeType SelectionMode 
	{
		get
		{
			return mSelectionMode;
		}
		set
		{
			mSelectionMode = value;
            
			// Choosing a selection mode always switches the tool to Select. That assignment fires
			// onChangedToolMode before onChangedSelectionMode runs.
			ToolMode = ToolModeT.Select;
			
			if (this.onChangedSelectionMode != null)
				this.onChangedSelectionMode();
		}
	}

	public ToolModeT ToolMode 
	{
		get
		{
			return m_toolMode;
		}
		set
		{
			m_toolMode = value;
			
			if (this.onChangedToolMode != null)
				this.onChangedToolMode();
		}
	}

	public bool UseAxlePinSnapIn
	{
		get
		{
			return usePinSnapIn;
		}
		set
		{
			// Pin snap-in has no delegate, so a change only updates the field. The value is also
			// absent from the saved string and resets to true on each load.
			if (this.usePinSnapIn != value)
			{
				this.usePinSnapIn = value;
			}
		}
	}

	public bool UseAxleSnapIn
	{
		get
		{
			return useAxleSnapIn;
		}
		set
		{
			if (useAxleSnapIn != value)
			{
				useAxleSnapIn = value;
				if (this.onChangedAxleSnapIn != null)
					this.onChangedAxleSnapIn();
			}
		}
	}

	public int BuildingPaletteTextureWidth 
	{
		get
		{
			return mBuildingPaletteTextureWidth;
		}
		set
		{
			if (mBuildingPaletteTextureWidth == value)
			{
				return;
			}
			
			mBuildingPaletteTextureWidth = value;
			
			if (this.onChangedBuildingPaletteTextureWidth != null)
				this.onChangedBuildingPaletteTextureWidth();
		}
	}

	public GridType GridType
	{
		get { return gridType; }
		set
		{
			if (gridType == value)
			{
				return;
			}
			else
			{
				gridType = value;
				if (this.onChangedGridType != null)
				{
					this.onChangedGridType();
				}
			}
		}
	}

	public bool UseSnapIn
	{
		get { return useSnapIn; }
		set
		{
			if (useSnapIn == value)
			{
				return;
			}
			useSnapIn = value;
			if (this.onChangedSnapIn != null)
			{
				this.onChangedSnapIn();
			}
		}
	}

	public bool UseCollisionCheck
	{
		get { return useCollisionCheck; }
		set
		{
			if (useCollisionCheck == value)
			{
				return;
			}
			useCollisionCheck = value;

			// The world's CheckUseCollision is called after the field holds the new value and
			// before the onChangedCollisionCheck listeners run.
			GameWorld.Current.CheckUseCollision();

			if (this.onChangedCollisionCheck != null)
			{
				EventDelegate.Execute(onChangedCollisionCheck);
			}
		}
	}

    public bool PriceGuideIsUsingStock
    {
        get { return priceGuideIsUsingStock; }
        set
        {
            if (priceGuideIsUsingStock == value)
            {
                return;
            }
            priceGuideIsUsingStock = value;
            if (this.onChangedPriceGuide != null)
            {
                this.onChangedPriceGuide();
            }
        }
    }

	public bool ShowWelcomeScreenOnStart
	{
		get
		{
			return m_showWelcomeScreenOnStart;
		}
		set
		{
			if(m_showWelcomeScreenOnStart == value)
				return;
			
			m_showWelcomeScreenOnStart = value;
		}
	}

	private bool m_acceptNewSoftwareLicense_2_1_8 = false;
	public bool DontShowAcceptNewSoftwareLicense_2_1_8
	{
		get
		{
			return m_acceptNewSoftwareLicense_2_1_8;
		}
		set
		{
            m_acceptNewSoftwareLicense_2_1_8 = value;
		}
	}

    public bool DontShowSwitchingToInstructionModeDialog { get; set; }
    public bool DontShowSwitchingToInstructionModeDialog2 { get; set; }
    public bool DontShowAlertOnHidePartFromMasterPalette { get; set; }
    public bool DontShowAlertOnEditingSubModel { get; set; }

	/// <summary>
	/// Looks currency id 1 up (DefaultCurrency) when none is set, so the saved string always holds a
	/// currency id; a stub with id 1 stands in only should the lookup find none.
	/// </summary>
	override public string ToString()
	{
		if (DefaultCurrency == null)
		{
			defaultCurrency = new CurrencyInfo();
			defaultCurrency.id = 1;
		}
			
			
		// Field order must match the indices the string constructor reads, from 0 (collision
		// check) through 30 (the license flag). Inserting a field anywhere but the end would shift
		// every later value in strings already saved.
		string ret = this.useCollisionCheck.ToString()
			+ "," + this.useSnapIn.ToString()
			+ "," + this.gridType
			+ "," + this.mBuildingPaletteTextureWidth
			+ "," + this.useAxleSnapIn.ToString()
			+ "," + this.hideUnavailableColor
			+ "," + this.useEasyModeCategory
			+ "," + this.defaultCurrency.id
			+ "," + this.isTheFirstRun
			+ "," + this.priceGuideIsUsingStock
			+ "," + this.mSelectionMode
			+ "," + this.IsCrashed
			+ "," + this.m_showWelcomeScreenOnStart
			+ "," + this.m_isImportLegoSetToScene
			+ "," + this.hideDecoratedInBuildingPalette
			+ "," + this.hideUnavailableColorInBuildingPalette
			+ "," + this.m_isImportMinifigParts
			+ "," + this.m_isImportExtraParts
			+ "," + this.m_keySetForArrow
			+ "," + this.m_keySetForAWSD
			+ "," + this.IsRepeatToInsertingBrick
			+ "," + this.buildingPaletteMode
			+ "," + this.m_DefaultPalette
            + "," + this.IsEnableAutoRecovery
            + "," + this.DontShowSwitchingToInstructionModeDialog
            + "," + this.m_PaletteColorCode
            + "," + this.DontShowSwitchingToInstructionModeDialog2
            + "," + this.DontShowAlertOnHidePartFromMasterPalette
            + "," + this.DontShowAlertOnEditingSubModel
		+ "," + this.IsEnableAutoGroundElevation
		+ "," + this.m_acceptNewSoftwareLicense_2_1_8;
		return ret;
	}
}
