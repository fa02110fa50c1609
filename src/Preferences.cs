/*
 * Keeps one copy of every settings object and moves each one between memory and PlayerPrefs. The
 * first read of Instance builds the copy and runs LoadAll. LoadAll turns each stored string into
 * an object through load, falling back to the class's defaults when the text cannot be read. The
 * property setters and SaveAll turn the objects back into strings through write. The key-value
 * settings are only built here and flushed by SaveAll. checkFullScreen compares the screen with
 * the last state it saw and raises onScreenSizeChanged when they differ.
 */
using System;
using UnityEngine;

/// <summary>
/// Holds the program's settings objects. Each settings class keeps its own read and write code:
/// the text-form ones (BelleMexConfig, LayoutInfo, ...) are stored as one PlayerPrefs string each,
/// under the key named in this file, as the text their ToString writes and their string
/// constructor reads; the KeyValuePreferences ones read their own keys when built and write them
/// with flush. Assigning a settings object to its property stores it at once, so
/// "Preferences.Instance.X = Preferences.Instance.X" saves X.
/// </summary>
public class Preferences
{
	/// <summary>
	/// Handlers take no arguments: the change is only signalled, and the new size has to be read
	/// from Screen.
	/// </summary>
	public delegate void VoidDelegate();

	/// <summary>
	/// Raised by checkFullScreen when the screen size or full-screen state changes.
	/// </summary>
	public VoidDelegate onScreenSizeChanged;

	/// <summary>
	/// Built once by Instance and never replaced afterwards.
	/// </summary>
	private static Preferences _instance = null;
	/// <summary>
	/// The lock covers only the null check and the build; reads and writes of the settings
	/// themselves are not locked.
	/// </summary>
	private static readonly object syncRoot = new object();

	// PlayerPrefs keys of the text-form settings
	private const string KEY_BELLEMEX_CONFIG = "BelleMexConfig";
	private const string KEY_LAYOUT_INFO = "LayoutInfo";
	private const string KEY_APPEARANCE = "Appearance";
	private const string KEY_BASE_PLATE = "BasePlate";
	private const string KEY_VIEWPORTS_LAYOUT_INFO = "ViewportsLayoutInfo";
	private const string KEY_COLOR_PALETTE = "ColorPalette";
	private const string KEY_KEYBOARD_SHORTCUT = "KeyboardShortcut";
	private const string KEY_INS_KEYBOARD_SHORTCUT = "Ins_KeyboardShortcut";
	private const string KEY_TELBEVEX_RENDERER_CONFIG = "TELBEVEXRendererConfig";
	private const string KEY_RECENT_WIDGET_CONFIG = "RecentWidgetConfig";
	private const string KEY_RECENTLY_OPENED_MODELS = "RecentlyOpenedModels";
	private const string KEY_RECENTLY_OPENED_MOSAICS = "RecentlyOpenedMosaics";
	private const string KEY_IMPORT_3D_MODEL_CONFIG = "Import3DModelConfig";
	private const string KEY_BUCKETLIBRARY_FAVORITE = "BucketLibrary_Favorite";
	private const string KEY_BUCKETLIBRARY_CUSTOM_ORDER = "BucketLibrary_CustomOrder";

	/// <summary>
	/// Text-form settings. LoadAll fills each one from the key of the same name, and its setter and
	/// SaveAll write its ToString text back. A null field is never written, so its stored text
	/// stays as it was.
	/// </summary>
	private BelleMexConfig m_belleMexConfig;
	private LayoutInfo m_layoutInfo;
	private Appearance m_appearance;
	private BasePlate m_basePlate;
	private ViewportsLayoutInfo m_viewportsLayoutInfo;
	private ColorPalettePref m_colorPalette;
	private KeyboardShortcutPref m_keyboardShortcutPref;
	private KeyboardShortcutPref m_ins_KeyboardShortcutPref;
	private TELBEVEXRendererConfig m_telbevexRendererConfig;
	private RecentWidgetConfig m_recentWidgetConfig;
	private RecentlyOpenedModels m_recentlyOpenedModels;
	private RecentlyOpenedMosaics m_recentlyOpenedMosaics;
	private Import3DModelConfig m_import3DModelConfig;
	private BucketLibrary_FavoritePref m_bucketLibrary_FavoriteConfig;
	private BucketLibrary_CustomOrderPref m_bucketLibrary_CustomOrderConfig;

	/// <summary>
	/// Key-value settings. LoadAll rebuilds them and SaveAll calls their flush. They have no
	/// setters, so callers change them in place.
	/// </summary>
	private InstructionMakerPref m_instructionMakerPref;
	private RenderPref m_renderPref;
	private RenderPrefAnim m_renderPrefAnim;
	private PovrayPref m_povrayPref;
	private SketchfabPref m_sketchfabPref;
	private ContestConfig m_contestConfig;
	private NPSConfig m_npsConfig;

	// last seen screen state, compared in checkFullScreen
	private int m_screenWidth;
	private int m_screenHeight;
	private bool m_isFullScreen;

	/// <summary>
	/// Private, so Instance is the only way to get an object. The screen state at creation is the
	/// starting point, so checkFullScreen reports only changes that happen after the first read of
	/// Instance.
	/// </summary>
	private Preferences()
	{
		m_screenWidth = Screen.width;
		m_screenHeight = Screen.height;
		m_isFullScreen = Screen.fullScreen;
	}

	/// <summary>
	/// The first call reads every setting, so callers that come before GameWorld's LoadAll still
	/// see stored values. The instance is set before loading, because some settings' constructors
	/// reach other managers that read Preferences.Instance again.
	/// </summary>
	public static Preferences Instance
	{
		get
		{
			// If LoadAll on this thread reads Instance again, C#'s lock lets the same thread enter
			// again. That read finds _instance already set and gets an object holding only the
			// fields loaded so far. A read from another thread waits until the loading ends.
			lock (syncRoot)
			{
				if (_instance == null)
				{
					_instance = new Preferences();
					_instance.LoadAll();
				}
			}
			return _instance;
		}
	}

	#region text-form settings
	/// <summary>
	/// Every text-form property works the same way: the setter keeps the object and at once writes
	/// its text under its key. Setting null keeps null in memory but leaves the stored text, so the
	/// next LoadAll brings the old value back. The getter hands out the live object, so edits made
	/// on it are stored only at the next set or SaveAll.
	/// </summary>
	public BelleMexConfig BelleMexConfig
	{
		get { return m_belleMexConfig; }
		set
		{
			m_belleMexConfig = value;
			// This writes to PlayerPrefs only; SaveAll's PlayerPrefs.Save writes it to disk.
			write(KEY_BELLEMEX_CONFIG, value);
		}
	}

	public LayoutInfo LayoutInfo
	{
		get { return m_layoutInfo; }
		set
		{
			m_layoutInfo = value;
			write(KEY_LAYOUT_INFO, value);
		}
	}

	public Appearance Appearance
	{
		get { return m_appearance; }
		set
		{
			m_appearance = value;
			write(KEY_APPEARANCE, value);
		}
	}

	public BasePlate BasePlate
	{
		get { return m_basePlate; }
		set
		{
			m_basePlate = value;
			write(KEY_BASE_PLATE, value);
		}
	}

	public ViewportsLayoutInfo ViewportsLayoutInfo
	{
		get { return m_viewportsLayoutInfo; }
		set
		{
			m_viewportsLayoutInfo = value;
			write(KEY_VIEWPORTS_LAYOUT_INFO, value);
		}
	}

	public ColorPalettePref ColorPalette
	{
		get { return m_colorPalette; }
		set
		{
			m_colorPalette = value;
			write(KEY_COLOR_PALETTE, value);
		}
	}

	public KeyboardShortcutPref KeyboardShortcutPref
	{
		get { return m_keyboardShortcutPref; }
		set
		{
			m_keyboardShortcutPref = value;
			write(KEY_KEYBOARD_SHORTCUT, value);
		}
	}

	/// <summary>
	/// The instruction maker's shortcut map, stored apart from the builder's.
	/// </summary>
	public KeyboardShortcutPref Ins_KeyboardShortcutPref
	{
		get { return m_ins_KeyboardShortcutPref; }
		set
		{
			m_ins_KeyboardShortcutPref = value;
			write(KEY_INS_KEYBOARD_SHORTCUT, value);
		}
	}

	public TELBEVEXRendererConfig TELBEVEXRendererConfig
	{
		get { return m_telbevexRendererConfig; }
		set
		{
			m_telbevexRendererConfig = value;
			write(KEY_TELBEVEX_RENDERER_CONFIG, value);
		}
	}

	public RecentWidgetConfig RecentWidgetConfig
	{
		get { return m_recentWidgetConfig; }
		set
		{
			m_recentWidgetConfig = value;
			write(KEY_RECENT_WIDGET_CONFIG, value);
		}
	}

	public RecentlyOpenedModels RecentlyOpenedModels
	{
		get { return m_recentlyOpenedModels; }
		set
		{
			m_recentlyOpenedModels = value;
			write(KEY_RECENTLY_OPENED_MODELS, value);
		}
	}

	public RecentlyOpenedMosaics RecentlyOpenedMosaics
	{
		get { return m_recentlyOpenedMosaics; }
		set
		{
			m_recentlyOpenedMosaics = value;
			write(KEY_RECENTLY_OPENED_MOSAICS, value);
		}
	}

	public Import3DModelConfig Import3DModelConfig
	{
		get { return m_import3DModelConfig; }
		set
		{
			m_import3DModelConfig = value;
			write(KEY_IMPORT_3D_MODEL_CONFIG, value);
		}
	}

	public BucketLibrary_FavoritePref BucketLibrary_FavoriteConfig
	{
		get { return m_bucketLibrary_FavoriteConfig; }
		set
		{
			m_bucketLibrary_FavoriteConfig = value;
			write(KEY_BUCKETLIBRARY_FAVORITE, value);
		}
	}

	public BucketLibrary_CustomOrderPref BucketLibrary_CustomOrderConfig
	{
		get { return m_bucketLibrary_CustomOrderConfig; }
		set
		{
			m_bucketLibrary_CustomOrderConfig = value;
			write(KEY_BUCKETLIBRARY_CUSTOM_ORDER, value);
		}
	}
	#endregion

	#region key-value settings (they write their own keys)
	/// <summary>
	/// Getter only: these objects are changed through their own members, and their flush stores
	/// them.
	/// </summary>
	public InstructionMakerPref InstructionMakerPref
	{
		get { return m_instructionMakerPref; }
	}

	public RenderPref RenderPref
	{
		get { return m_renderPref; }
	}

	public RenderPrefAnim RenderPrefAnim
	{
		get { return m_renderPrefAnim; }
	}

	public PovrayPref PovrayPref
	{
		get { return m_povrayPref; }
	}

	public SketchfabPref SketchfabPref
	{
		get { return m_sketchfabPref; }
	}

	public ContestConfig ContestConfig
	{
		get { return m_contestConfig; }
	}

	public NPSConfig NPSConfig
	{
		get { return m_npsConfig; }
	}
	#endregion

	/// <summary>
	/// Rebuilds every settings object from storage. A stored text that its class cannot read is
	/// logged and replaced by that class's defaults.
	/// </summary>
	public void LoadAll()
	{
		// Each line reads one key. A key never written reads as the empty string, so each class's
		// string constructor gets that on a first run; it either accepts it or throws, and
		// throwing gives the defaults.
		m_belleMexConfig = load(KEY_BELLEMEX_CONFIG, s => new BelleMexConfig(s), () => new BelleMexConfig());
		m_layoutInfo = load(KEY_LAYOUT_INFO, s => new LayoutInfo(s), () => new LayoutInfo());
		m_appearance = load(KEY_APPEARANCE, s => new Appearance(s), () => new Appearance());
		m_basePlate = load(KEY_BASE_PLATE, s => new BasePlate(s), () => new BasePlate());
		m_viewportsLayoutInfo = load(KEY_VIEWPORTS_LAYOUT_INFO, s => new ViewportsLayoutInfo(s), () => new ViewportsLayoutInfo());
		m_colorPalette = load(KEY_COLOR_PALETTE, s => new ColorPalettePref(s), () => new ColorPalettePref());
		m_keyboardShortcutPref = load(KEY_KEYBOARD_SHORTCUT, s => new KeyboardShortcutPref(s), () => new KeyboardShortcutPref());
		// The builder and the instruction maker use the same class under two keys, so their maps
		// are read and stored separately.
		m_ins_KeyboardShortcutPref = load(KEY_INS_KEYBOARD_SHORTCUT, s => new KeyboardShortcutPref(s), () => new KeyboardShortcutPref());
		m_telbevexRendererConfig = load(KEY_TELBEVEX_RENDERER_CONFIG, s => new TELBEVEXRendererConfig(s), () => new TELBEVEXRendererConfig());
		m_recentWidgetConfig = load(KEY_RECENT_WIDGET_CONFIG, s => new RecentWidgetConfig(s), () => new RecentWidgetConfig());
		m_recentlyOpenedModels = load(KEY_RECENTLY_OPENED_MODELS, s => new RecentlyOpenedModels(s), () => new RecentlyOpenedModels());
		m_recentlyOpenedMosaics = load(KEY_RECENTLY_OPENED_MOSAICS, s => new RecentlyOpenedMosaics(s), () => new RecentlyOpenedMosaics());
		m_import3DModelConfig = load(KEY_IMPORT_3D_MODEL_CONFIG, s => new Import3DModelConfig(s), () => new Import3DModelConfig());
		m_bucketLibrary_FavoriteConfig = load(KEY_BUCKETLIBRARY_FAVORITE, s => new BucketLibrary_FavoritePref(s), () => new BucketLibrary_FavoritePref());
		m_bucketLibrary_CustomOrderConfig = load(KEY_BUCKETLIBRARY_CUSTOM_ORDER, s => new BucketLibrary_CustomOrderPref(s), () => new BucketLibrary_CustomOrderPref());

		// LoadAll creates new objects each time it runs, so a caller still holding an earlier
		// object no longer sees what Preferences holds.
		m_instructionMakerPref = new InstructionMakerPref();
		m_renderPref = new RenderPref();
		m_renderPrefAnim = new RenderPrefAnim();
		m_povrayPref = new PovrayPref();
		m_sketchfabPref = new SketchfabPref();
		m_contestConfig = new ContestConfig();
		m_npsConfig = new NPSConfig();
	}

	/// <summary>
	/// Writes every settings object and flushes PlayerPrefs to disk.
	/// </summary>
	public void SaveAll()
	{
		// Writes the same text the setters write, so edits made directly on the objects are stored
		// as well.
		write(KEY_BELLEMEX_CONFIG, m_belleMexConfig);
		write(KEY_LAYOUT_INFO, m_layoutInfo);
		write(KEY_APPEARANCE, m_appearance);
		write(KEY_BASE_PLATE, m_basePlate);
		write(KEY_VIEWPORTS_LAYOUT_INFO, m_viewportsLayoutInfo);
		write(KEY_COLOR_PALETTE, m_colorPalette);
		write(KEY_KEYBOARD_SHORTCUT, m_keyboardShortcutPref);
		write(KEY_INS_KEYBOARD_SHORTCUT, m_ins_KeyboardShortcutPref);
		write(KEY_TELBEVEX_RENDERER_CONFIG, m_telbevexRendererConfig);
		write(KEY_RECENT_WIDGET_CONFIG, m_recentWidgetConfig);
		write(KEY_RECENTLY_OPENED_MODELS, m_recentlyOpenedModels);
		write(KEY_RECENTLY_OPENED_MOSAICS, m_recentlyOpenedMosaics);
		write(KEY_IMPORT_3D_MODEL_CONFIG, m_import3DModelConfig);
		write(KEY_BUCKETLIBRARY_FAVORITE, m_bucketLibrary_FavoriteConfig);
		write(KEY_BUCKETLIBRARY_CUSTOM_ORDER, m_bucketLibrary_CustomOrderConfig);

		m_instructionMakerPref.flush();
		m_renderPref.flush();
		m_renderPrefAnim.flush();
		m_povrayPref.flush();
		m_sketchfabPref.flush();
		m_contestConfig.flush();
		m_npsConfig.flush();

		// Runs last, after every string and key is set, so the single save to disk includes all of
		// them.
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Called every frame: raises onScreenSizeChanged once when the window is resized or enters or
	/// leaves full screen.
	/// </summary>
	public void checkFullScreen()
	{
		// Width, height and full-screen state are compared together, so switching to full screen
		// at the same size still counts as a change.
		if (m_screenWidth == Screen.width && m_screenHeight == Screen.height && m_isFullScreen == Screen.fullScreen)
		{
			return;
		}
		// The new state is stored before the event is raised, so a handler that calls
		// checkFullScreen again finds nothing new and cannot raise the event twice for one change.
		m_screenWidth = Screen.width;
		m_screenHeight = Screen.height;
		m_isFullScreen = Screen.fullScreen;

		if (onScreenSizeChanged != null)
		{
			onScreenSizeChanged();
		}
	}

	private static T load<T>(string key, Func<string, T> fromString, Func<T> byDefault)
	{
		// A key never written gives the empty string, which goes to fromString like any stored
		// text.
		string contents = PlayerPrefs.GetString(key, string.Empty);
		try
		{
			// Any exception the text constructor throws, whatever its kind, is treated as
			// unreadable text.
			return fromString(contents);
		}
		catch (Exception e)
		{
			// The unreadable text stays in PlayerPrefs until the setting is next written; until
			// then the defaults exist only in memory.
			Debug.LogError("Preferences: can not read \"" + key + "\", using defaults. " + e.Message);
			return byDefault();
		}
	}

	private static void write(string key, object settings)
	{
		// Null settings are skipped, so the key keeps its old text.
		if (settings == null)
		{
			return;
		}
		// ToString is the storage format. It must give text that the class's string constructor
		// can read, or the next load falls back to the defaults.
		PlayerPrefs.SetString(key, settings.ToString());
	}
}
