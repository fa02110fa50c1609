/*
 * Wraps the native file and folder dialogs from StandaloneFileBrowser for every model, image,
 * export and instruction file choice the application makes. Each public method builds its
 * extension filters, and many export methods pre-fill the dialog from the currently loaded model's
 * directory and name. They then route through a small set of shared helpers that show the panel,
 * clear Unity input state, call GameWorld.OnApplicationFocus_static(true), and pass a chosen path
 * on. Results reach callers through callbacks, except the open-model methods, which load the file
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SFB;
using UnityEngine;

public class FileBrowserHelper : MonoBehaviour
{
	public GameObject AlertWindowWithCheckBoxPrefab;
	public delegate void BoolDelegator(bool value);
    public delegate void StringDelegator(string filePath);
    public delegate void PovConfigDelegator(PovConfig povConf);
    public delegate void VoidDelegator();

    static Dictionary<StringDelegator, string> callbackResultDic = new Dictionary<StringDelegator, string>();
    static Dictionary<PovConfigDelegator, PovConfig> callbackResultDic_temp = new Dictionary<PovConfigDelegator, PovConfig>();

    private static StringDelegator callback;

    /// <summary>
    /// Shows a single-selection open panel with the given formats plus an "All Files" fallback, and
    /// loads the first chosen path through BelleMexWrapper. The callback runs only after a load has
    /// been requested, so it is skipped when the dialog is cancelled.
    /// </summary>
    public static void _OpenModel(string[] formats, VoidDelegator callback = null)
    {
        var extensions = new[] {
                new ExtensionFilter("Model Files", formats ),
                new ExtensionFilter("All Files", "*" ),
            };
        string[] path = StandaloneFileBrowser.OpenFilePanel("Open File", string.Empty, extensions, false);
        // The native panel blocks the frame, so Unity input is reset once it returns; afterwards
        // all axes and buttons read as released for a frame instead of keeping a state from before
        // the dialog.
        Input.ResetInputAxes();
        GameWorld.OnApplicationFocus_static(true);
        // A cancelled panel gives null, an empty array or an empty first entry; all three skip
        // loading.
        if (path != null && path.Length > 0 && !string.IsNullOrEmpty(path[0]))
        {
            BelleMexWrapper.Instance.openModelByPath(path[0]);
            if( callback != null) callback();
        }
    }

    public static void OpenModel(VoidDelegator callback = null)
    {
        // The combined list is the union of the three narrower open methods below.
        _OpenModel(new string[] { "io", "mo", "ldr", "mpd", "lxf", "lxfml" }, callback);
    }

    public static void OpenModelIO(VoidDelegator callback = null)
    {
        _OpenModel(new string[] { "io", "mo" }, callback);
    }

    public static void OpenModelLDD(VoidDelegator callback = null)
    {
        _OpenModel(new string[] { "lxf", "lxfml" }, callback);
    }

    public static void OpenModelLDraw(VoidDelegator callback = null)
    {
        _OpenModel(new string[] { "ldr", "mpd" }, callback);
    }
    
    /// <summary>
    /// Default save action: the chosen path goes straight to BelleMexWrapper for writing the model.
    /// </summary>
    public static void SaveModel()
    {
        SaveModel(
            (filePath) =>
            {
                BelleMexWrapper.Instance.saveModelToLocalFileSystem(filePath);
            });
    }
    
    /// <summary>
    /// Pre-fills the save panel from the loaded file, e.g. "/models/car.io" gives directory
    /// "/models" and name "car_Copy". When no file path is loaded, both stay null. The callback
    /// runs only for a non-empty path, so cancelling the panel does nothing.
    /// </summary>
    public static void SaveModel(StringDelegator callback)
    {
        string defaultName = null;
        string starting_directory = null;
        if (BelleMex.Instance.LoadedFile.FilePath != null)
        {
            defaultName = Path.GetFileNameWithoutExtension(BelleMex.Instance.LoadedFile.FilePath) + "_Copy";
            starting_directory = System.IO.Path.GetDirectoryName(BelleMex.Instance.LoadedFile.FilePath);
        }
        // This overload takes a single extension string ("io") rather than a filter array.
        string path = StandaloneFileBrowser.SaveFilePanel("Save File", starting_directory, defaultName, "io");
        Input.ResetInputAxes();
        GameWorld.OnApplicationFocus_static(true);

        if (callback != null && !string.IsNullOrEmpty(path))
        {
            callback(path);
        }
    }
	/// <summary>
	/// Shared open helper used by every import and selection method: shows a single-selection
	/// panel, resets input, and hands the first path to the callback if one was chosen and the
	/// callback is not null.
	/// </summary>
	public static void OpenFile(FileBrowserHelper.StringDelegator callback, params ExtensionFilter[] extensionFilters)
	{
		string[] path = StandaloneFileBrowser.OpenFilePanel("Open File", string.Empty, extensionFilters, false);
		Input.ResetInputAxes();
		GameWorld.OnApplicationFocus_static(true);
        
		if (path != null && path.Length > 0 && !string.IsNullOrEmpty(path[0]))
		{
            if (callback != null)
                callback(path[0]);
        }
	}
	public static void ImportModel( FileBrowserHelper.StringDelegator callback )
	{
		var extensions = new[] {
		                new ExtensionFilter("Model Files", 
		                	"io", "mo", "ldr", "mpd", "lxf", "lxfml" ),
		                new ExtensionFilter("All Files", "*" ),
		                };
		
		OpenFile (callback, extensions);
	}

	public static void ImportModelLDD( FileBrowserHelper.StringDelegator callback )
	{
		var extensions = new[] {
		                new ExtensionFilter("Model Files", 
		                	"lxf", "lxfml" ),
		                new ExtensionFilter("All Files", "*" ),
		                };
		OpenFile (callback, extensions);
	}
	
	public static void ImportModelLDraw( FileBrowserHelper.StringDelegator callback )
	{
		var extensions = new[] {
		                new ExtensionFilter("Model Files", 
		                	"ldr", "mpd" ),
		                new ExtensionFilter("All Files", "*" ),
		                };
		OpenFile (callback, extensions);
	}

	public static void ImportImage( FileBrowserHelper.StringDelegator callback )
	{
		var extensions = new[] {
		                new ExtensionFilter("Image Files", 
		                	"png", "jpg", "jpeg", "bmp" ),
		                new ExtensionFilter("All Files", "*" ),
		                };
		OpenFile (callback, extensions);
	}

	/// <summary>
	/// Shared save helper behind most export methods. An empty path from a cancelled panel and a
	/// null callback both skip the call.
	/// </summary>
	static void SaveFile( FileBrowserHelper.StringDelegator callback, string startingDirectory, string defaultName, ExtensionFilter[] extensionFilters)
	{
        string path = StandaloneFileBrowser.SaveFilePanel("Save File", startingDirectory, defaultName, extensionFilters);
        Input.ResetInputAxes();
        GameWorld.OnApplicationFocus_static(true);

        if (!string.IsNullOrEmpty(path) && callback != null)
        {
            callback(path);
        }
    }

    static void SaveFile(FileBrowserHelper.StringDelegator callback, string defaultName, ExtensionFilter[] extensionFilters)
    {
        // Passes String.Empty as the starting directory, so callers of this overload cannot
        // pre-select a folder.
        SaveFile(callback, String.Empty, defaultName, extensionFilters);
    }
    /// <summary>
    /// 選んだ時の挙動をコールバックで指定する
    /// </summary>
    static void SaveFileAsync(FileBrowserHelper.StringDelegator callback, string startingDirectory, string defaultName, ExtensionFilter[] extensionFilters)
    {
        // The panel returns at once and the lambda fires later with the selected path; unlike
        // SaveFile, the path is forwarded without an empty check, so the callback has to handle a
        // cancelled choice itself.
        StandaloneFileBrowser.SaveFilePanelAsync("Save File", startingDirectory, defaultName, extensionFilters, path =>
        {
            if (callback != null)
            {
                callback(path);
            }
        });
        // These run right after the panel is opened, not after the user picks a path.
        Input.ResetInputAxes();
        GameWorld.OnApplicationFocus_static(true);
    }

    /// <summary>
    /// Splits the loaded model's path into folder and name without extension, e.g. "/models/car.io"
    /// gives "/models" and "car". Both outputs are null when no file path is loaded.
    /// </summary>
    static void ExtractDirectoryAndFileNameOfLoadedFile(out string directoryPath, out string filename)
    {
        filename = null;
        directoryPath = null;
        if (BelleMex.Instance.LoadedFile.FilePath != null)
        {
            filename = Path.GetFileNameWithoutExtension(BelleMex.Instance.LoadedFile.FilePath);
            directoryPath = System.IO.Path.GetDirectoryName(BelleMex.Instance.LoadedFile.FilePath);
        }
    }

    /// <summary>
    /// Unlike SaveModel, the export methods suggest the loaded file's bare name with no "_Copy"
    /// suffix.
    /// </summary>
    public static void ExportAsLDraw(StringDelegator callback)
    {
        string defaultName = null;
        string starting_directory = null;
        ExtractDirectoryAndFileNameOfLoadedFile(out starting_directory, out defaultName);

        var extensions = new[]
        {
            new ExtensionFilter("Model Files", "ldr", "mpd"),
            new ExtensionFilter("All Files", "*"),
        };
        SaveFile(callback, starting_directory, defaultName, extensions);
    }

    public static void ExportAsLxf(StringDelegator callback)
    {
        string defaultName = null;
        string starting_directory = null;
        ExtractDirectoryAndFileNameOfLoadedFile(out starting_directory, out defaultName);

        var extensions = new[] {
            new ExtensionFilter("Model Files", "lxfml"),
            new ExtensionFilter("All Files", "*"),
        };
        SaveFile(callback, starting_directory, defaultName, extensions);
    }

    public static void ExportAsMosic(StringDelegator callback)
    {
        string defaultName = null;
        string starting_directory = null;
        ExtractDirectoryAndFileNameOfLoadedFile(out starting_directory, out defaultName);

        var extensions = new[]
        {
            new ExtensionFilter("Mosaick Files", "mo"),
            new ExtensionFilter("All Files", "*"),
        };
        SaveFile(callback, starting_directory, defaultName, extensions);
    }

    public static void ExportAsCollada(FileBrowserHelper.StringDelegator callback)
    {
        string defaultName = null;
        string starting_directory = null;
        ExtractDirectoryAndFileNameOfLoadedFile(out starting_directory, out defaultName);

        var extensions = new[] {
            new ExtensionFilter("Collada File", "dae"),
            new ExtensionFilter("All Files", "*"),
        };
        SaveFile(callback, starting_directory, defaultName, extensions);
    }

    /// <summary>
    /// The first entry of ext labels the filter, so ext must hold at least one element; e.g. {
    /// "csv", "tsv" } gives a "csv Files" filter accepting both. title and buttonText do not reach
    /// the dialog.
    /// </summary>
    public static void OpenDialog(string title, string[] ext, string buttonText, StringDelegator callback)
    {
        var extensions = new[] {
        new ExtensionFilter(ext[0] + " Files", ext ),
        new ExtensionFilter("All Files", "*" ),
        };

        OpenFile(callback, extensions);
    }

    /// <summary>
    /// Same filter construction as OpenDialog, with ext needing at least one element. The save
    /// panel opens with an empty starting directory and the given default name.
    /// </summary>
    public static void SaveAsDialog(string title, string[] ext, string buttonText, string defaultName, StringDelegator callback)
    {
        var extensions = new[] {
        new ExtensionFilter(ext[0] +" Files", ext ),
        new ExtensionFilter("All Files", "*" ),
        };

        SaveFile(callback, defaultName, extensions);
    }

    public static void ExportAsCSV(StringDelegator callback)
    {
        string defaultName = null;
        string starting_directory = null;
        ExtractDirectoryAndFileNameOfLoadedFile(out starting_directory, out defaultName);

        // CSV comes first, so it is the filter the panel lists first; TSV is offered as a second
        // choice.
        var extensions = new[] {
            new ExtensionFilter("CSV Files", "csv"),
            new ExtensionFilter("TSV Files", "tsv"),
            new ExtensionFilter("All Files", "*"),
        };
        SaveFile(callback, starting_directory, defaultName, extensions);
    }

	public static void ExportAsXML( FileBrowserHelper.StringDelegator callback )
	{
		string defaultName = null;
		string starting_directory = null;
		ExtractDirectoryAndFileNameOfLoadedFile(out starting_directory, out defaultName);
		
		var extensions = new[] {
		                new ExtensionFilter("XML Files", "xml" ),
		                new ExtensionFilter("All Files", "*" ),
		                };
		SaveFile( callback, starting_directory, defaultName, extensions );
	}

    public static void ExportAsTSV(StringDelegator callback)
    {
        string defaultName = null;
        string starting_directory = null;
        ExtractDirectoryAndFileNameOfLoadedFile(out starting_directory, out defaultName);

        var extensions = new[] {
                new ExtensionFilter("TSV Files", "tsv"),
                new ExtensionFilter("All Files", "*"),
            };
        SaveFile(callback, starting_directory, defaultName, extensions);
    }

    /// <summary>
    /// The caller receives a finished PovConfig rather than a path. The inner callback first checks
    /// the chosen path's directory and only builds the configuration when PovExporter reports no
    /// error.
    /// </summary>
    public static void ExportAsPovRay(PovConfigDelegator callback)
    {
        string defaultName = null;
        string starting_directory = null;
        ExtractDirectoryAndFileNameOfLoadedFile(out starting_directory, out defaultName);

        var extensions = new[] {
            new ExtensionFilter("POV Files", "pov"),
            new ExtensionFilter("All Files", "*"),
        };

        // This wrapper runs only after SaveFile has a non-empty path, so directory checks never
        // see a cancelled dialog.
        var cbg = new StringDelegator(filePath =>
        {
            var je = PovExporter.CheckDirectory(filePath);
            if (je == PovExporter.PovError.None)
            {
                var pov = Preferences.Instance.PovrayPref;
                //create PovConfig
                var c = new PovConfig();
                c.povPath = filePath;
                c.ImageFormat = ".pov";
                // Output size comes from the custom width and height when IsCustomSize is set,
                // otherwise from the preset ImageWidth and ImageHeight.
                if (RenderPref.Instance.IsCustomSize)
                {
                    c.ImageWidth = RenderPref.Instance.CustomWidth;
                    c.ImageHeight = RenderPref.Instance.CustomHeight;
                }
                else
                {
                    c.ImageWidth = RenderPref.Instance.ImageWidth;
                    c.ImageHeight = RenderPref.Instance.ImageHeight;
                }
                c.SetCameraSetting();
                c.RenderQuality = pov.RenderQuality;
                // Detail options, render quality and light position come from the stored
                // preferences, while the floor colour comes from RenderPref.
                c.SetDetails(pov.IsUseLgeo, pov.IsStudLogo, pov.ShadowSoftness, pov.MaxTraceLevel);
                c.LightPositionType = pov.LightPositionType;
                c.m_floorColor = RenderPref.Instance.Eyesight_FloorColor;
                callback(c);
            }
            else
            {
                // Only the missing-directory and permission errors show a message; any other error
                // value ends silently without calling back.
                if (je == PovExporter.PovError.TargetDirNotExist)
                {
                    OkayWindow.Instantiate("The directory does not exist. Please check again.",
                        "No such directory", false);
                }
                else if (je == PovExporter.PovError.TargetDirPermission)
                {
                    OkayWindow.Instantiate("You don't have permission to save in this directory.", "Access Denied", false);
                }
            }
        });

        SaveFile(cbg, starting_directory, defaultName, extensions);
    }


    /// <summary>
    /// Splits the suggested path into folder and file name, e.g. "/out/render.png" gives "/out" and
    /// "render.png", then offers one filter matching the output format. This is the only caller of
    /// the asynchronous save panel.
    /// </summary>
    public static void GetInputImagePath(string path, RenderPref.ImageFormatT format, StringDelegator callback)
    {
        string starting_directory = Path.GetDirectoryName(path);
        string defaultName = Path.GetFileName(path);
        ExtensionFilter[] extensions;
        switch (format)
        {
            // Both PNG bit depths share the same "png" filter.
            case RenderPref.ImageFormatT.PNG_8_BIT_RGBA:
            case RenderPref.ImageFormatT.PNG_16_BIT_RGBA:
                extensions = new[] { new ExtensionFilter("PNG", "png") };
                break;
            case RenderPref.ImageFormatT.JPG:
                extensions = new[] { new ExtensionFilter("JPEG", "jpg") };
                break;
            case RenderPref.ImageFormatT.BMP:
                extensions = new[] { new ExtensionFilter("Bitmap", "bmp") };
                break;
            case RenderPref.ImageFormatT.GIF:
                extensions = new[] { new ExtensionFilter("GIF", "gif") };
                break;
            case RenderPref.ImageFormatT.MP4:
                extensions = new[] { new ExtensionFilter("MP4", "mp4") };
                break;
            case RenderPref.ImageFormatT.MOV:
                extensions = new[] { new ExtensionFilter("MOV", "mov") };
                break;
            default:
                // Format values without a case throw before any dialog opens.
                throw new ArgumentOutOfRangeException();
        }
        SaveFileAsync(callback, starting_directory, defaultName, extensions);
    }

    /// <summary>
    /// Unlike the file helpers, the callback is always invoked: with the chosen folder, or with
    /// null when the panel is cancelled. Input is reset only after the callback returns.
    /// </summary>
    public static void GetInputImageFolder(string startingFolder, StringDelegator callback)
    {
        string[] path = StandaloneFileBrowser.OpenFolderPanel("Save Images", startingFolder, false);
        if (path != null && path.Length > 0 && !string.IsNullOrEmpty(path[0]))
        {
            callback(path[0]);
        }
        else
        {
            callback(null);
        }
        Input.ResetInputAxes();
        GameWorld.OnApplicationFocus_static(true);
    }

    /// <summary>
    /// Folder picker whose callback runs only when a folder is chosen. This method neither resets
    /// input nor calls GameWorld.
    /// </summary>
    public static void ExportInstructionAsPng(string startingDirectory, StringDelegator callback)
    {
        string[] paths = StandaloneFileBrowser.OpenFolderPanel("Export Instruction", startingDirectory, false);
        if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
        {
            callback(paths[0]);
        }
    }

    /// <summary>
    /// The caller supplies both the starting directory and the default name; nothing is taken from
    /// the loaded model.
    /// </summary>
    public static void ExportInstructionAsPdf(string startingDirectory, string defaultFileName, StringDelegator callback)
    {
        var extensions = new[] {
                new ExtensionFilter("PDF Files", "pdf"),
                new ExtensionFilter("All Files", "*"),
            };
        SaveFile(callback, startingDirectory, defaultFileName, extensions);
    }

    /// <summary>
    /// Uses the same image filter list as ImportImage.
    /// </summary>
    public static void SelectInstructionBackgroundImage(StringDelegator callback)
    {
        var extensions = new[] {
                new ExtensionFilter("Image Files",
                    "png", "jpg", "jpeg", "bmp" ),
                new ExtensionFilter("All Files", "*" ),
            };
        OpenFile(callback, extensions);
    }
}
