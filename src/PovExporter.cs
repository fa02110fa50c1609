/*
 * Exports the active LDraw model to a POV-Ray scene file, then renders that file to an image by
 * running POV-Ray as a separate process. Both stages run as Unity coroutines. doPovExport drives
 * _doPovExport, which loads the optional LGEO XML mappings, writes the scene header, camera,
 * lights and colour declarations through PovWriter, then walks the model tree with writeModel so
 * that each distinct model becomes one named declaration, written after the declarations of the
 * models it references. doImageExport drives _doImageExport, which writes an INI file and starts
 * POV-Ray directly on Windows or through a generated bash script on macOS. It polls until the
 * process exits, then moves the image into place and deletes or renames the temporary files.
 * Callers read Status, Error and the progress counters to follow the work.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;
using UnityEngine;
using System.Threading;
using Debug = UnityEngine.Debug;


public class PovExporter
{

	/// <summary>
	/// Categories for log; a message is printed only when its category is in logCategory.
	/// </summary>
	public enum LogType {
		Default,
		WriteModel,
		FindGeo,
		SmoothGeo,
		SmoothGeo2,
		ColorCode,
		PrimSub,
		PrimSub2,
		Test,
	}
	/// <summary>
	/// Categories that log prints. The set is seeded lazily by log, so it is never empty once
	/// logging has started.
	/// </summary>
	static HashSet<LogType> logCategory = new HashSet<LogType>();
	/// <summary>
	/// On the first call an empty set gets Default, so by default only Default messages reach the
	/// Unity console. Any other category prints only after it has been added to logCategory.
	/// </summary>
	public static void log(LogType logType, string str) {
		if (logCategory.Count == 0)
		{
			logCategory.Add(LogType.Default);
		}
		if (logCategory.Contains(logType))
		{
			Debug.Log("[Pov:" + logType + "] " + str);
		}
	}
    
    public enum ColorType { Solid, Transparent, Chrome, Metallic, Speckle, Pearl, Glitter, Milky, Rubber };
    public enum PovStatus { None, BashCheck, PovCreating, ImageCreating, Finished, Canceled };
	public enum PovError { None, TargetDirNotExist, TargetDirPermission, NoBash, Pov, Image, Unknown };

    private float epsilon;
    /// <summary>
    /// Cached 1/epsilon. It starts at 1 so readers get a usable value before Epsilon is ever
    /// assigned.
    /// </summary>
    private float invEpsilon = 1.0f;

    public const float colorMax = 1.0f;	// Pov 3.7 color default filter threshold values
	
    /// <summary>
    /// Static, so every instance shares this path, and each constructor overwrites it. It is joined
    /// to sub-paths by plain concatenation, so it must end in a directory separator.
    /// </summary>
    public static string workingDir;	    // directory where the executables are stored
	public static string povBinPath;	    // directory where the povray executables are stored
    
	public PovConfig conf;  // save configurations for creating .pov file and image
	public PovStat povStat; // save status for interpreting .pov and image

    private PovWriter povWriter;    // create .pov file from LDrawModel
    /// <summary>
    /// Declare names already visited. The colour scan fills it, writeModelColors clears it, and
    /// writeModel then reuses it for the write pass, so the scan must run before the write.
    /// </summary>
    private HashSet<string> m_processedModels = new HashSet<string>();

	public LDrawModel m_pTopModel;
    /// <summary>
    /// Declare names whose declaration has already been emitted; HashSet.Add returning false stops
    /// a second emission.
    /// </summary>
    public HashSet<string> m_writtenModels = new HashSet<string>();
    /// <summary>
    /// Declare names found to have no geometry. They get no declaration, so writeModelLine must not
    /// reference them.
    /// </summary>
    public HashSet<string> m_emptyModels = new HashSet<string>();

    private string m_topModelName;
    public XmlNode m_dependenciesElement = null;

    /// <summary>
    /// LDraw colour codes met during the scan; writeModelColors emits one colour declaration per
    /// entry.
    /// </summary>
    HashSet<int> m_colorsUsed = new HashSet<int>();
    /// <summary>
    /// Cache from a lookup key (lowercased filename plus ":mirror", ":in_part" or ":sub_part"
    /// suffixes) to the POV identifier chosen for it.
    /// </summary>
    Dictionary<string, string> m_declareNames = new Dictionary<string, string>();

    public bool m_primSubCheck = false;
    private List<string> m_searchPath = new List<string>();

    /// <summary>
    /// World-space vertices collected by scanPoints for edge drawing; the conditional list fills
    /// only when conditional edges are enabled.
    /// </summary>
    List<Vector3> m_edgePoints = new List<Vector3>();
    List<Vector3> m_condEdgePoints = new List<Vector3>();

    /// <summary>
    /// LGEO colour mappings keyed by LDraw colour number; later XML entries with the same number
    /// overwrite earlier ones.
    /// </summary>
    public Dictionary<int, PovMapping> m_xmlColors = new Dictionary<int, PovMapping>();
    /// <summary>
    /// LGEO element mappings keyed by lowercased LDraw filename, so lookups elsewhere must
    /// lowercase too.
    /// </summary>
    public Dictionary<string, PovElement> m_xmlElements = new Dictionary<string, PovElement>();
    /// <summary>
    /// Named matrices from the XML Matrices section, referenced by Elements through MatrixRef.
    /// </summary>
    public Dictionary<string, Matrix4x4> m_xmlMatrices = new Dictionary<string, Matrix4x4>();

    /// <summary>
    /// POV version string per include filename, recorded only for includes that come from a
    /// dependency carrying a POVVersion.
    /// </summary>
    public Dictionary<string, string> m_includeVersions = new Dictionary<string, string>();
    public Dictionary<string, Matrix4x4> m_matrices = new Dictionary<string, Matrix4x4>();
    public Dictionary<string, string> m_textureImage = new Dictionary<string, string>();

	/// <summary>
	/// Maps characters that cannot appear in a POV identifier to spelled-out text, used by
	/// replaceSpecialChacters.
	/// </summary>
	Dictionary<char, string> sm_replacementChars;

	private PovStatus status = PovStatus.None;
	private PovError m_error = PovError.None;
	private int progressTotalCnt;
	private int progressCompletedCnt;
	/// <summary>
	/// Counter appended to names given to non-ASCII model filenames, so each such model gets a
	/// distinct identifier.
	/// </summary>
	private int uniqueNameGenerator;

	/// <summary>
	/// Builds the writer and stats from the shared config, resolves the POV-Ray directories and
	/// ensures the cached data directory exists before any export writes into it.
	/// </summary>
	public PovExporter(PovConfig povConf)
	{
		status = PovStatus.None;
		m_error = PovError.None;

        this.conf = povConf;
        this.povWriter = new PovWriter(this.conf, this);
		this.povStat = new PovStat(this.conf);

		workingDir = System.IO.Path.GetFullPath(StudioPathInfoManager.POVRayDirectory);
		povBinPath = System.IO.Path.GetFullPath(Preferences.Instance.PovrayPref.BinaryPath);

        // Search order for replacement .inc files: the lg folder is tried before ar, and
        // findModelInclude stops at the first file that contains a #declare.
        m_searchPath.Add(workingDir + "LGEO/lg/");
        m_searchPath.Add(workingDir + "LGEO/ar/");

		// Backslash and slash both become "_slash_", so names that differ only in that separator
		// map to the same identifier.
		sm_replacementChars = new Dictionary<char, string>();
		sm_replacementChars['.'] = "_dot_";
		sm_replacementChars['-'] = "_dash_";
		sm_replacementChars['/'] = "_slash_";
		sm_replacementChars['\\'] = "_slash_";
		sm_replacementChars['#'] = "_hash_";
		sm_replacementChars[':'] = "_colon_";
		sm_replacementChars['!'] = "_bang_";
		sm_replacementChars['('] = "_openparen_";
		sm_replacementChars[')'] = "_closeparen_";
		sm_replacementChars['['] = "_openbracket_";
		sm_replacementChars[']'] = "_closebracket_";
		sm_replacementChars['{'] = "_openbrace_";
		sm_replacementChars['}'] = "_closebrace_";
		sm_replacementChars[' '] = "_space_";
		sm_replacementChars['\t'] = "_tab_";
		sm_replacementChars['&'] = "_ampersand_";
		sm_replacementChars['~'] = "_tilde_";
		sm_replacementChars['`'] = "_backtick_";
		sm_replacementChars['@'] = "_at_";
		sm_replacementChars['$'] = "_dollar_";
		sm_replacementChars['%'] = "_percent_";
		sm_replacementChars['^'] = "_caret_";
		sm_replacementChars['*'] = "_star_";
		sm_replacementChars['+'] = "_plus_";
		sm_replacementChars['='] = "_equals_";
		sm_replacementChars['\''] = "_tick_";
		sm_replacementChars['"'] = "_quote_";
		sm_replacementChars[';'] = "_semicolon_";
		sm_replacementChars['|'] = "_pipe_";
		sm_replacementChars['?'] = "_question_";
		sm_replacementChars['<'] = "_lessthan_";
		sm_replacementChars['>'] = "_greaterthan_";
		sm_replacementChars[','] = "_comma_";

        //cached data
        string cachedDataDir = StudioPathInfoManager.POVRayCachedDataDirectory;
        // Logs, INI and temporary files all go to this directory, so it must exist before
        // rendering.
        if (!System.IO.Directory.Exists(cachedDataDir))
        {
            System.IO.Directory.CreateDirectory(cachedDataDir);
        }
	}
    public float Epsilon {
        get {return this.epsilon;}
        // A zero value leaves invEpsilon at its previous value instead of dividing by zero; for
        // example, 0.01 sets invEpsilon to 100.
        set {this.epsilon = value; if (value != 0) this.invEpsilon = 1/this.epsilon;}
    }
    public float InvEpsilon {
        get {return this.invEpsilon;}
    }
	public PovStatus Status {
		get {return this.status;}
		set {this.status = value;}
	}
	public PovError Error {
		get {return this.m_error;}
	}
    
    public string ErrorLogFileName {
        get; set;
    }

	/// <summary>
	/// Upper bound for the progress bar. _doPovExport sets it, and it is only meaningful after that
	/// call.
	/// </summary>
	public int ProgressTotalCnt {			// for progress bar
		get {return this.progressTotalCnt;}
	}
	public int ProgressCompletedCnt {			// for progress bar
		get {return this.progressCompletedCnt;}
	}
	/// <summary>
	/// Lets PovWriter or other callers add completed units during long steps.
	/// </summary>
	public void increaseCompleted(int value = 1)
	{
		progressCompletedCnt += value;
	}






	// ========================================================================
    
    bool parseStringToMatrix(string matrixString, ref Matrix4x4 matrix)
    {
        // Needs exactly 16 comma-separated entries after empty ones are dropped; any other count
        // returns false and leaves the matrix untouched. Each entry must parse as an integer or
        // Int32.Parse throws.
        string[] values = matrixString.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        if( values.Length == 16 )
        {
            // Fills by Unity's single-index order, which runs down columns, so the XML lists the
            // matrix column by column.
            for(int i = 0; i < 16; i++ )
                matrix[i] = (float)System.Int32.Parse(values[i]);
            return true;
        }
        return false;
    }
    void loadXmlMatrices(XmlNode element)
    {
        // Each child element becomes one named matrix, keyed by its element name; entries that
        // fail to parse are skipped.
        XmlNodeList matrices = element.ChildNodes;
	    foreach( XmlNode matrix in matrices )
	    {
		    string matrixString = matrix.InnerText;
            Matrix4x4 m = new Matrix4x4();
		    if( this.parseStringToMatrix(matrixString, ref m) )
			    this.m_xmlMatrices[matrix.Name] = m;
	    }
    }
    void loadPovCodes(XmlNode element, PovMapping mapping)
    {
        // Collects every POVCode child verbatim; findXmlModelInclude writes these before the
        // model's includes.
        XmlNodeList codes = element.SelectNodes("POVCode");
	    foreach( XmlNode code in codes )
	    {
		    string codeString = code.InnerText;
		    mapping.povCodes.Add(codeString);
	    }
        
    }
    /// <summary>
    /// Adds each POVFilename to the mapping. When a version is given, it also records that version
    /// for the filename, and a later mapping with the same filename overwrites it.
    /// </summary>
    void loadPovFilenames(XmlNode element, PovMapping mapping, string povVersion = "")
    {
        XmlNodeList filenames = element.SelectNodes("POVFilename");
	    foreach( XmlNode filename in filenames )
	    {
		    string filenameString = filename.InnerText;
		    mapping.povFilenames.Add(filenameString);
		    if( povVersion.Length > 0 )
                this.m_includeVersions[filenameString] = povVersion;
	    }
    }
    void loadPovDependency(XmlNode element, PovMapping mapping)
    {
		// The element's text names a child of the Dependencies section, looked up as an XPath.
		// Empty text, or a name with no match, adds nothing.
		string dependencyName = element.InnerText;
        if( dependencyName.Length > 0 )
	    {
		    XmlNode dependency = this.m_dependenciesElement.SelectSingleNode(dependencyName);
		    if( dependency != null )
		    {
			    string povVersion = string.Empty;
			    // The version comes from the referencing element, not from the dependency, so two
			    // references to one dependency can carry different versions.
			    XmlNode povVersionElement = element.SelectSingleNode("POVVersion");
			    if( povVersionElement != null )
				    povVersion = povVersionElement.InnerText;
			    this.loadPovFilenames(dependency, mapping, povVersion);
			    this.loadPovCodes(dependency, mapping);
		    }
	    }
    }
    void loadPovDependencies( XmlNode element, PovMapping mapping )
    {
	    // Dependencies are ignored when the XML had no Dependencies section, which covers
	    // documents loaded without one.
	    if( this.m_dependenciesElement != null )
	    {
		    XmlNodeList dependencies = element.SelectNodes("Dependency");
		    foreach( XmlNode dependency in dependencies )
			    this.loadPovDependency(dependency, mapping);
	    }
    }
    string loadPovMapping( XmlNode element, string ldrawElementName, PovMapping mapping )
    {
		// A mapping without any POVName is rejected by returning an empty key, and callers then
		// drop it.
		XmlNodeList names = element.SelectNodes("POVName");
		if( names.Count == 0 )
			return string.Empty;
		foreach( XmlNode name in names )
		{
			PovName povName = new PovName();
			povName.name = name.InnerText;
			// Every attribute is kept, so later lookups such as findPovName can match on names
			// like Alternate or Texture.
			foreach( XmlAttribute attribute in name.Attributes )
				povName.attributes[attribute.Name] = attribute.Value;
			mapping.names.Add(povName);
		}
        XmlNode tempElement = element.SelectSingleNode("IoR");
        if( tempElement != null )
		    mapping.ior = tempElement.InnerText;

		// ldrawElementName is the key element's tag, LDrawNumber for colours or LDrawFilename for
		// elements. Names and IoR are already in the mapping, but without the key the caller drops
		// it.
		tempElement = element.SelectSingleNode(ldrawElementName);
        if( tempElement == null )
            return string.Empty;
		string elementString = tempElement.InnerText;

		// Dependency filenames are added before the element's own filenames, so the element's own
		// files come last in povFilenames.
		this.loadPovDependencies(element, mapping);
		this.loadPovFilenames(element, mapping, string.Empty);

		return elementString;
    }
    void loadXmlColors( XmlNode colors )
    {
		XmlNodeList elements = colors.ChildNodes;
		foreach( XmlNode element in elements )
		{
			PovMapping mapping = new PovMapping();
			// Only entries with a key are kept. Int32.Parse throws on a non-numeric key, which
			// aborts the rest of the colour load.
			string ldrawNumber = this.loadPovMapping(element, "LDrawNumber", mapping);
			if( ldrawNumber.Length > 0 )
				this.m_xmlColors[System.Int32.Parse(ldrawNumber)] = mapping;
		}
    }
    void loadXmlElements( XmlNode elements )
    {
		XmlNodeList elems = elements.ChildNodes;
		foreach( XmlNode elem in elems )
		{
			PovElement povElement = new PovElement();
			// PovElement is passed as a PovMapping, so names, codes and filenames are loaded the
			// same way as for colours.
			string filename = this.loadPovMapping(elem, "LDrawFilename", povElement);
			if( filename.Length > 0 )
			{
				XmlNode matrixref = elem.SelectSingleNode("MatrixRef");
                Matrix4x4 m = Matrix4x4.identity;
                // A MatrixRef must name a matrix already loaded from Matrices, or the dictionary
                // lookup throws. An inline Matrix is used otherwise, and identity when neither
                // exists or parsing fails.
                if( matrixref != null )
					m = this.m_xmlMatrices[matrixref.InnerText];
				else
				{
					matrixref = elem.SelectSingleNode("Matrix");
					if( matrixref != null )
						this.parseStringToMatrix(matrixref.InnerText, ref m);
				}
				povElement.matrix = m;
				// Stored lowercased, matching the lowercased lookups in getDeclareName,
				// findXmlModelInclude, findModelGeometry and writeModelLine.
				this.m_xmlElements[filename.ToLower()] = povElement;
			}
		}
    }
    void loadLDrawPovXml()
    {
        // The separator follows the running platform, so the LGEO.xml path is built with "/" on
        // macOS and "\\" elsewhere.
        bool bForMac = Application.platform == RuntimePlatform.OSXPlayer ||
                       Application.platform == RuntimePlatform.OSXEditor;
        string folder = (bForMac) ? "/" : "\\";
        string lgeoPath = PovExporter.workingDir + "LGEO" + folder + "LGEO.xml";

        XmlDocument doc = new XmlDocument();
        // A missing or malformed file is only logged. The empty document then has no LDrawPOV
        // node, and the method returns without mappings.
        try
        {
            doc.Load(lgeoPath);
        }
        catch( System.Exception e )
        {
            Debug.Log(e);
        }
        XmlNodeList elements = doc.SelectNodes("LDrawPOV");
        if( elements.Count == 0 )
            return;
        XmlNode povElements = elements.Item(0);
        XmlNodeList povElementInfo = povElements.ChildNodes;

        // Read before the loop so that Colors and Elements entries can resolve their dependencies
        // wherever the section appears in the file.
        this.m_dependenciesElement = povElements.SelectSingleNode("Dependencies");

        // Sections load in document order, so Matrices must precede Elements for MatrixRef lookups
        // to succeed.
        foreach( XmlNode element in povElementInfo )
        {
            if( element.Name.Equals("Colors") )
            {
                // Colours load only when LGEO use is on, and elements only when LGEO models are
                // on; Matrices always load.
                if( conf.IsUseLgeo() )
                    loadXmlColors(element);
            }
            else if( element.Name.Equals("Matrices") )
            {
                loadXmlMatrices(element);
            }
            else if( element.Name.Equals("Elements") )
            {
                if( conf.IsUseLgeoModel() )
                    loadXmlElements(element);
            }
        }
    }

    /// <summary>
    /// Prepares mesh triangles for every submodel, records the active model as the top model with
    /// its radius, and picks a declare name for it.
    /// </summary>
    void loadTopModel( LDrawFile ldrawFile )
    {
        foreach( LDrawModel subModel in ldrawFile.SubModels )
        {
            // Run over all submodels before the write pass, which reads the generated geometry.
            subModel.GenerateTriangleForGeneratedMesh();
        }

        LDrawModel model = ldrawFile.ActiveModel;
	    this.m_pTopModel = model;
	    this.conf.m_radius = calcMaxRadius(model, true);

		// generate a model name that doesn't collide with any other model names.
		string base_ = "studio_root";
		// Tries "studio_root", then "studio_root1", "studio_root2" and so on; for example, a file
		// that has a submodel named "studio_root" gets "studio_root1". The comparison is
		// case-sensitive.
		int subscript = 0;
		string candidate = base_;
		while( true )
		{
			bool match = true;
			for( int i = 0; i < ldrawFile.SubModels.Count; i++ )
			{
				if( ldrawFile.SubModels[i].FileName.Equals(candidate) )
				{
					match = false;
					break;
				}
			}
			if( match == true )
				break;

			subscript++;
			candidate = base_ + subscript;
		}
		this.m_topModelName = candidate;
    }
    /// <summary>
    /// Returns the length of the bounding-box diagonal. For bounds of size (3, 4, 0) the result is
    /// 5.
    /// </summary>
    float calcMaxRadius(LDrawModel model, bool watchBBoxIgnore)
    {
	    return model.Bounds.size.magnitude;
    }
    /// <summary>
    /// Names match the All_File and Fatal_File values written by CreateIniFile. For an output of
    /// "scene.png" they are "log_scene.txt" and "log_scene_error.txt".
    /// </summary>
    public static string GetAllLogFileName(string povOutputPath)
    {
        return "log_" + Path.GetFileNameWithoutExtension(povOutputPath) + ".txt";
    }
    public static string GetAllLogFullPath(string povOutputPath)
    {
        return StudioPathInfoManager.POVRayCachedDataDirectory + GetAllLogFileName(povOutputPath);
    }
    public static string GetErrorLogFileName(string povOutputPath)
    {
        return "log_" + Path.GetFileNameWithoutExtension(povOutputPath) + "_error.txt";
    }
    public static string GetErrorLogFullPath(string povOutputPath)
    {
        return StudioPathInfoManager.POVRayCachedDataDirectory + GetErrorLogFileName(povOutputPath);
    }
    public static string GetExceptionLogFullPath()
    {
        return StudioPathInfoManager.POVRayCachedDataDirectory + "render_exception.txt";
    }
    /// <summary>
    /// Tests writability by actually opening the target for writing. Only an
    /// UnauthorizedAccessException is turned into TargetDirPermission; other IO failures propagate
    /// to the caller.
    /// </summary>
    public static PovError CheckDirectory(string newFilePath)
    {
		string dir = Path.GetDirectoryName(newFilePath);

        // if the folder not exist, return false
        if (!Directory.Exists(dir))
            return PovError.TargetDirNotExist;

        // check the write permission of the folder
        try
        {
            // Remembered first so that only a file created by this probe gets deleted; an existing
            // file is left in place.
            bool exists = File.Exists(newFilePath);

            try
            {
                using (File.OpenWrite(newFilePath))
                {
                }

                if (!exists && File.Exists(newFilePath))
                {
                    File.Delete(newFilePath);
                }
            }
            catch (Exception ex)
            {
                // The probe file is removed on failure too, before the exception is passed on.
                if (!exists && File.Exists(newFilePath))
                {
                    File.Delete(newFilePath);
                }
                throw ex;
            }
        }
        catch (UnauthorizedAccessException)
        {
            return PovError.TargetDirPermission;
        }
		return PovError.None;
    }
    /// <summary>
    /// Writes the POV-Ray INI that the render runs from. Log files are given as bare names, so they
    /// land in the process working directory, which _doImageExport sets to the cached data
    /// directory.
    /// </summary>
    void CreateIniFile(string iniFilePath, string inputFilePath, string outputFilePath, bool isMac)
    {
        string dirDelimitor = isMac ? "/" : "\\";
        using (StreamWriter stream = new StreamWriter(iniFilePath, false))
        {
            stream.WriteLine("Width=" + conf.ImageWidth);
            stream.WriteLine("Height=" + conf.ImageHeight);
            stream.WriteLine("Antialias=On");
            // Softness below 2 uses sampling method 1, otherwise method 2; the threshold is 0.05
            // either way.
            if (conf.m_shadowSoftness < 2)
            {
                stream.WriteLine("Antialias_Threshold=" + 0.05);
                stream.WriteLine("Sampling_Method=" + 1);
            }
            else
            {
                stream.WriteLine("Antialias_Threshold=" + 0.05);
                stream.WriteLine("Sampling_Method=" + 2);
            }
            stream.WriteLine("Bounding_Threshold=" + 3);

            // Queued renders turn POV-Ray's preview window off.
            stream.WriteLine("Display=" + (conf.IsQueueItem ? "Off" : "On"));
            stream.WriteLine("Verbose=On");
            // POV-Ray searches these directories for #include files, which is how the LGEO lg and
            // ar includes and the shared include folder are found.
            stream.WriteLine("Library_Path=\"" + workingDir + "include\"");
            stream.WriteLine("Library_Path=\"" + workingDir + "LGEO" + dirDelimitor + "ar\"");
            stream.WriteLine("Library_Path=\"" + workingDir + "LGEO" + dirDelimitor + "lg\"");

            stream.WriteLine("Output_to_File=true");
            string imageFormat = conf.ImageFormat;
            // Only .png, .jpg and .bmp are supported; any other format throws before the INI is
            // complete, and the using block still closes the file.
            if (imageFormat.Equals(".png"))
            {
                stream.WriteLine("Output_File_Type=N8");
            }
            else if (imageFormat.Equals(".jpg"))
            {
                stream.WriteLine("Output_File_Type=J");
            }
            else if (imageFormat.Equals(".bmp"))
            {
                stream.WriteLine("Output_File_Type=B");
            }
            else
            {
                throw new System.Exception("Unsupported image file format.");
            }
            // Without a floor, an alpha channel is requested so that the background can come out
            // transparent.
            if( !conf.m_floor )
                stream.WriteLine("Output_Alpha=true");

            if (isMac)
            {
                stream.WriteLine("Input_File_Name=\"" + inputFilePath + "\"");
                stream.WriteLine("Output_File_Name=\"" + outputFilePath + "\"");
            }
            else
            {
                //Window platform does not support path with '/'
                stream.WriteLine("Input_File_Name=\"" + inputFilePath.Replace("/", "\\") + "\"");
                stream.WriteLine("Output_File_Name=\"" + outputFilePath.Replace("/", "\\") + "\"");
            }


            // Both log names derive from the output image name; GetTempFileList and the error path
            // in doImageExport rebuild them the same way.
            stream.WriteLine("All_File=\"" + PovExporter.GetAllLogFileName(outputFilePath) + "\"");
            stream.WriteLine("Fatal_File=\"" + PovExporter.GetErrorLogFileName(outputFilePath) + "\"");
            stream.Flush();
        }
    }

    /// <summary>
    /// Coroutine that writes the .pov file. An existing file is deleted first, then _doPovExport is
    /// stepped manually so that each of its yields is passed on to the caller. Exceptions from the
    /// sub-coroutine are not caught here and leave Status at PovCreating.
    /// </summary>
    public IEnumerator doPovExport(LDrawFile ldrawFile)
    {
        string newFilePath = this.conf.povPath;
        this.povStat.startedAt = DateTime.UtcNow;
		this.povStat.numParts = BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList.Count;

        if (File.Exists(newFilePath))
            File.Delete(newFilePath);

        this.status = PovStatus.PovCreating;

        IEnumerator subCoroutine = _doPovExport(newFilePath, ldrawFile);
        while (subCoroutine.MoveNext())
            yield return subCoroutine.Current;

        log(LogType.Default, "pov exporting completed");
        this.status = PovStatus.Finished;
        this.povStat.finishedAt = DateTime.UtcNow;
		this.povStat.status = this.status;
		yield return null;
    }

    /// <summary>
    /// Lists every file a render may leave behind: the .pov and its state file, the macOS script,
    /// the INI, both POV-Ray logs, and any atlas textures named "&lt;pov name&gt;-Tex*.png" in the
    /// pov directory.
    /// </summary>
    public List<string> GetTempFileList()
    {
        string povFilename = conf.povPath;
        string imageTempFilename = Path.ChangeExtension(povFilename, conf.ImageFormat);

        List<string> resultList = new List<string>();
        resultList.Add(povFilename);
        resultList.Add(povFilename + "-state");
        resultList.Add(Path.ChangeExtension(povFilename, ".sh"));
        resultList.Add(Path.Combine(
            StudioPathInfoManager.POVRayCachedDataDirectory, 
            "povray_" + Path.GetFileNameWithoutExtension(povFilename) + ".ini"));
        // Logs are keyed on the temporary image name, not the final path, matching the INI's
        // output file name.
        resultList.Add(PovExporter.GetErrorLogFullPath(imageTempFilename));
        resultList.Add(PovExporter.GetAllLogFullPath(imageTempFilename));

        string texDir = Path.GetDirectoryName(povFilename);
        string texFileFilter = Path.GetFileNameWithoutExtension(povFilename) + "-Tex" + "*.png";

        foreach(string filepath in Directory.GetFiles(texDir, texFileFilter))
        {
            resultList.Add(filepath);
        }
        return resultList;
    }

    /// <summary>
    /// Coroutine that renders the .pov file. Failures are kept in exception rather than thrown at
    /// once, then rethrown in one try at the end, where they are logged and mapped to an Error
    /// value. Status passes through ImageCreating to Finished, or to Canceled on any failure.
    /// </summary>
    public IEnumerator doImageExport(LDrawFile ldrawFile)
    {
        string povFileName = conf.povPath;
        string newFilePath = conf.filePath;
        string tempImageName = string.Empty;

        Exception exception = null;

		this.povStat.startedAt = DateTime.UtcNow;
		this.povStat.numParts = BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList.Count;

        if (File.Exists(newFilePath))
            File.Delete(newFilePath);

        bool isMac = BelleMex.IsMac;
        // MAC ONLY
        if (isMac && !System.IO.File.Exists("/bin/bash"))
        {
            status = PovStatus.BashCheck;
            exception = new Exception("rendering failed. don't have bash");
        }

        if (exception == null)
        {
            // The temporary image sits beside the .pov file and takes its base name; for example,
            // ".../20xx.pov" gives ".../20xx.png" when the format is .png.
            string cachedDataPath = Path.GetDirectoryName(povFileName);
            string dateStr = Path.GetFileNameWithoutExtension(povFileName);
            string prefix = Path.Combine(cachedDataPath, dateStr);
            tempImageName = prefix + conf.ImageFormat;

            log(LogType.Default, "now starting rendering ...");

            status = PovStatus.ImageCreating;
            string newFileDir = Path.GetDirectoryName(newFilePath);
            // A failure to create the destination directory is ignored here and surfaces later as
            // a missing output file.
            if (!Directory.Exists(newFileDir))
            {
                try
                {
                    Directory.CreateDirectory(newFileDir);
                }
                catch (Exception ex)
                {

                }
            }
            IEnumerator subCoroutine = _doImageExport(cachedDataPath, dateStr, newFilePath, isMac);
            while (subCoroutine.MoveNext())
                yield return subCoroutine.Current;

            bool success = false;

            // On macOS the generated script has already moved the image to its final path; on
            // Windows this code moves it, so success is checked at different paths.
            if (isMac)
            {
                if (File.Exists(newFilePath))
                    success = true;
            }
            else
            {
                if (File.Exists(tempImageName))
                {
                    File.Move(tempImageName, newFilePath);
                    if (!conf.IsQueueItem)
                    {
                        // Opening the picture in the system's viewer may fail (none, or none that
                        // Process.Start reaches); the render has succeeded all the same.
                        try { Process.Start(newFilePath); }
                        catch (Exception ex) { log(LogType.Default, "cannot open " + newFilePath + ": " + ex.Message); }
                    }
                    success = true;
                }
            }


            // if rendering succeeded, delete temporary files.
            List<string> tempFileList = this.GetTempFileList();
            // On success every temporary file is deleted, and a file that cannot be deleted is
            // skipped. On failure each file is renamed with a ".back" suffix so that it can be
            // inspected.
            if (success)
            {
                foreach (string path in tempFileList)
                {
                    try
                    {
                        if (File.Exists(path))
                            File.Delete(path);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            else
            {
                foreach (string path in tempFileList)
                {
                    if( File.Exists(path) )
                        File.Move(path, path + ".back"); 
                }

                exception = new Exception("rendering failed. (" + newFilePath + ")");
            }




            if (exception == null)
            {
                status = PovStatus.Finished;
                log(LogType.Default, "png creation done: " + newFilePath);
            }
        }
        
        // Raised here because a C# iterator may not yield inside a try block that has a catch
        // clause, and the sub-coroutine loop above must yield.
        try
        {
            if (exception != null)
                throw exception;
        }
        catch (ThreadAbortException ex)
        {
            // A thread abort counts as a user cancel: no error is recorded.
            log(LogType.Default, "thread abort exception");
			this.m_error = PovError.None;
            status = PovStatus.Canceled;
        }
        catch (Exception ex)
        {
            log(LogType.Default, "export exception: " + ex);

            // Only the latest failure is kept: any older exception log is replaced by the status
            // and exception text.
            string logFilePath = GetExceptionLogFullPath();
            if (File.Exists(logFilePath))
                File.Delete(logFilePath);

            string str = "PovStatus=" + status + "\n" + ex;
            using (StreamWriter stream = new StreamWriter(logFilePath, false))
            {
                stream.WriteLine(str);
                stream.Flush();
            }

			// The status reached when the failure happened tells which stage failed. Image
			// failures also point ErrorLogFileName at POV-Ray's fatal log.
			switch (status)
			{
				case PovStatus.BashCheck:
					this.m_error = PovError.NoBash;
					break;
				case PovStatus.PovCreating:
					this.m_error = PovError.Pov;
					break;
				case PovStatus.ImageCreating:
					this.m_error = PovError.Image;
                    ErrorLogFileName = GetErrorLogFullPath(tempImageName);
					break;
				default:
					this.m_error = PovError.Unknown;
					break;
			}
            status = PovStatus.Canceled;
        }
		this.povStat.finishedAt = DateTime.UtcNow;
		this.povStat.status = this.status;
		yield return null;
    }
    /// <summary>
    /// Writes the scene in a fixed order: header, quality and global settings, camera, lights,
    /// macros, background, edges, colour declarations, model declarations, then the main model and
    /// floor. Each later section uses names declared earlier in the file.
    /// </summary>
    public IEnumerator _doPovExport(string newFilePath, LDrawFile ldrawFile)
    {
        this.loadTopModel( ldrawFile );

		this.progressCompletedCnt = 0;
        // Thirty units cover the fixed steps, plus one per part in the top model. writeModel adds
        // the per-part units, and the end of the method forces completion to the total.
        this.progressTotalCnt = 30 + this.m_pTopModel.SubLDrawPartsList.Count;


        // Blocks without yielding until the model loader reports that it is done.
        while (PovHelper.IsModelLoadingForRender())
        {
        }
        this.progressCompletedCnt++;

        using( StreamWriter file = new StreamWriter(newFilePath, false) )
        {
            povWriter.File = file;
			this.progressCompletedCnt++;
			yield return null;

		    // LGEO mappings must be loaded before any declare names are computed, because
		    // getDeclareName and writeModel depend on m_xmlElements.
		    if( conf.IsUseLgeo() )
			    this.loadLDrawPovXml();
			this.progressCompletedCnt++;
			yield return null;

		    if (!povWriter.writeHeader())
                throw new Exception(this.GetType() + ": writeHeader failed.");
		    this.progressCompletedCnt++;
			yield return null;

            povWriter.writeLgeoQuality(conf.m_quality);
		    povWriter.writeGlobalSettings();
		    this.progressCompletedCnt++;
			yield return null;

		    povWriter.writeCamera(conf.getAspectRatioString());
		    this.progressCompletedCnt++;
			yield return null;

		    povWriter.writeLights(conf.cameraControlInfo);
		    this.progressCompletedCnt++;
			yield return null;

            povWriter.writeSeamMacro();
            this.progressCompletedCnt++;
			yield return null;

            povWriter.writeBackgroundColor();
            this.progressCompletedCnt++;
			yield return null;

            // Edge points are gathered only when edges are enabled, so writeEdges later gets empty
            // lists otherwise.
            if (conf.m_edges)
            {
                scanPoints(m_pTopModel, Matrix4x4.identity);
                povWriter.writeEdgeLineMacro();
                povWriter.writeEdgeColor();
            }
		    this.progressCompletedCnt++;
			yield return null;

            // Colour 7 is always declared, whether or not the model uses it.
            m_colorsUsed.Add(7); //LDConfig.ldr black
		    // Must run before writeModelColors, which emits the collected colours and then clears
		    // m_processedModels for the write pass below.
		    if( !scanModelColors(m_pTopModel, false) )
                throw new Exception(this.GetType() + ": scanModelColors failed.");
		    this.progressCompletedCnt++;

            if (!writeModelColors())
                throw new Exception(this.GetType() + ": writeModelColors failed.");
            this.progressCompletedCnt++;
			yield return null;

            povWriter.writeEdges(ref m_edgePoints, ref m_condEdgePoints);
		    this.progressCompletedCnt++;
			yield return null;

		    // Recursively declares every distinct model, then writeMainModel places the top model.
		    writeModel(m_pTopModel, Matrix4x4.identity, false);
		    povWriter.writeMainModel();
		    this.progressCompletedCnt++;
			yield return null;

            // A floor is written only when the camera's y is negative.
            if (conf.cameraPosition.y < 0)
                povWriter.writeFloor();

            this.progressCompletedCnt = this.progressTotalCnt;

            povWriter.flush();
            file.Close();
        }
    }

    /// <summary>
    /// Writes the INI, starts POV-Ray and yields once per frame until the process exits. While it
    /// runs, the process is registered in BelleMex.Instance.povExportProcess under this exporter
    /// and removed afterwards.
    /// </summary>
    public IEnumerator _doImageExport(string tempDir, string tempFileNamePrefix, string finalImagePath, bool isMac)
    {
        string tempPovFileName = tempFileNamePrefix + ".pov";
        string tempImageFileName = tempFileNamePrefix + conf.ImageFormat;
        string tempScriptFullPath = Path.Combine(tempDir, tempFileNamePrefix + ".sh");

        //For clean up cached data
        string oldVersionIni = StudioPathInfoManager.DefaultCachedAppDataDirectory + "povray.ini";
        // Removes an INI left at the old shared location, since each render now writes its own
        // povray_<name>.ini.
        if (File.Exists(oldVersionIni))
        {
            File.Delete(oldVersionIni);
        }
        string iniFileName = "povray_" + tempFileNamePrefix + ".ini";
        string iniFilePath = StudioPathInfoManager.POVRayCachedDataDirectory + iniFileName;


        CreateIniFile(iniFilePath, tempPovFileName, tempImageFileName, isMac);
        yield return null;

        Process process = new Process();
        BelleMex.Instance.povExportProcess.Add(this, process);
        process.StartInfo.WorkingDirectory = Path.GetFullPath(StudioPathInfoManager.POVRayCachedDataDirectory);

        if (isMac)
        {
            finalImagePath = Path.GetFullPath(finalImagePath);
            // Escapes the path for a double-quoted bash string. Backslashes go first, so the
            // backslashes added for quotes, "$" and backticks are not doubled again.
            finalImagePath = finalImagePath.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`");
            string script = "#!/bin/bash\n\n";

            script += "export DYLD_LIBRARY_PATH=\"" + PovExporter.workingDir+ "mac/lib/\":$DYLD_LIBRARY_PATH;\n";
            script += "cd \"" + StudioPathInfoManager.POVRayCachedDataDirectory + "\";\n";

            script += "\"" + PovExporter.povBinPath + "\" \"" + iniFilePath + "\";\n";

            // The script moves the rendered image to its final path itself, which is why
            // doImageExport checks the final path on macOS.
            script += "mv \"" + Path.Combine(tempDir, tempImageFileName) + "\" \"" + finalImagePath + "\";\n";
            if( !conf.IsQueueItem )
                script += "open \"" + finalImagePath + "\"";

            //Export script
            if (File.Exists(tempScriptFullPath))
                File.Delete(tempScriptFullPath);

            using (StreamWriter stream = new StreamWriter(tempScriptFullPath, false))
            {
                stream.Write(script);
                stream.Flush();
            }

            // Interactive renders run the script in Terminal through AppleScript. The AppleScript
            // waits while the tab is busy, then quits Terminal if it was not running before and
            // this is its only window, or just closes the window otherwise.
            if (!conf.IsQueueItem)
            {
                //Have to run the script through terminal to get a permission from the os


                string activateCmd = conf.IsQueueItem ? string.Empty : "activate";
                string cmd = @"tell application ""Terminal""
					set isRunning to (application ""Terminal"" is running)
					if isRunning then
						set myTab to do script """;
                cmd += @"/bin/bash " + tempScriptFullPath;
                cmd += @"""
					else
						set myTab to do script """;
                cmd += @"/bin/bash " + tempScriptFullPath;
                cmd += @""" in window 1
					end if
					" + activateCmd + @"
					delay 1
					set myWindow to (first window whose tabs contains myTab)
					tell myWindow
						repeat while myTab is busy
							delay 0.2
						end repeat
						delay 0.3
						set numWin to the count (the windows of application ""Terminal"")
						if (not isRunning) and (number of tabs of myWindow = 1) and (numWin = 1) then
							quit
						else
							close
						end if
					end tell
				end tell";

                process.StartInfo.FileName = "/usr/bin/osascript";
                process.StartInfo.Arguments = "-e '" + cmd + "'";
            }
            else
            {
                // Queued renders run the script directly through bash with no Terminal window.
                process.StartInfo.FileName = "/bin/bash";
                process.StartInfo.Arguments = tempScriptFullPath;
            }
        }
        else	//Window
        {
            process.StartInfo.FileName = PovExporter.povBinPath;
            // On Windows POV-Ray is started directly; /EXIT makes it close when the render
            // finishes so that HasExited becomes true.
            process.StartInfo.Arguments = "/EXIT \"" + iniFilePath + "\"";
        }

        if (conf.IsQueueItem)
        {
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        }

        // Both output streams go to OutputHandler, which logs under the Test category.
        process.OutputDataReceived += new DataReceivedEventHandler(OutputHandler);
        process.ErrorDataReceived += new DataReceivedEventHandler(OutputHandler);
        process.EnableRaisingEvents = true;
        process.Start();




        // Set after Start, because a priority can only be applied to a running process.
        process.PriorityClass = RenderPref.Instance.ProcessPriority;
        while (!process.HasExited)
        {
            yield return null;
        }

        BelleMex.Instance.povExportProcess.Remove(this);
        yield break;
    }



    static void OutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
    {
		log(LogType.Test, outLine.Data);
	}
	/// <summary>
	/// Conditional-line points are kept only when conditional edges are enabled; ordinary points
	/// are always kept.
	/// </summary>
	void scanEdgePoint(Vector3 point, bool isConditionalLine = false)
	{
		if (isConditionalLine)
		{
			if( this.conf.m_conditionalEdges )
				this.m_condEdgePoints.Add(point);
		}
		else
			this.m_edgePoints.Add(point);
	}
	/// <summary>
	/// Walks the model tree and records every vertex of visible drawable primitives in world space,
	/// composing each part's transform with its parent's matrix. Comments and conditional lines add
	/// nothing.
	/// </summary>
	void scanPoints( LDrawModel model, Matrix4x4 matrix )
    {
	    LDrawModel modelToDraw = PovHelper.getModelToDraw(model);
        foreach (LDrawStep step in modelToDraw.Steps)
        {
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                if (primitive.IsHided)
                    continue;

                bool fetch = !(primitive is LDrawComment);

                if (fetch)
                {

                    if (primitive is LDrawPart)
                    {
                        // Parent matrix on the left, so the child's local transform applies first.
                        Matrix4x4 childMatrix = matrix * (primitive as LDrawPart).TransformMatrix;

                        scanPoints((primitive as LDrawPart).Model, childMatrix);
                    }
                    else
                    {
                        if (primitive is LDrawConditionalLine)
                            continue;
                        
                        foreach (Vector3 vertex in primitive.Vertices)
                        {
                            Vector3 vertex2 = matrix.MultiplyPoint3x4(vertex);
                            scanEdgePoint(vertex2, false);
                        }

                    }
                }
            }
        }
    }
    /// <summary>
    /// Records the colour codes of part references and of faces in the whole tree, skipping lines,
    /// conditional lines and comments. Each declare name is visited once, so a shared submodel is
    /// scanned only the first time it is met.
    /// </summary>
    bool scanModelColors( LDrawModel model, bool inPart )
    {
        string declareName = this.getDeclareName(model, false, inPart);
	    if (this.m_processedModels.Contains(declareName))
            return true;
	    this.m_processedModels.Add(declareName);

        LDrawModel modelToDraw = PovHelper.getModelToDraw(model);
        foreach (LDrawStep step in modelToDraw.Steps)
        {
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                if (primitive.IsHided)
                    continue;

                if (primitive is LDrawPart)
                {
                    LDrawModel submodel = (primitive as LDrawPart).Model;
                    if (submodel != null)
                    {
                        this.m_colorsUsed.Add(primitive.ColorCode);
					    // inPart stays true below the first part, so subparts get the in-part
					    // declare names that the write pass uses.
					    this.scanModelColors(submodel, PovHelper.isPart(submodel) || inPart);
                    }
                }
	            else if( !(primitive is LDrawComment) && !(primitive is LDrawLine) && !(primitive is LDrawConditionalLine) )
		            this.m_colorsUsed.Add(primitive.ColorCode);
            }
        }
        return true;
    }
    /// <summary>
    /// Emits one colour declaration per collected code, then clears the visited set so that
    /// writeModel starts its pass fresh.
    /// </summary>
    bool writeModelColors()
    {
        foreach (int colorNumber in this.m_colorsUsed )
            this.povWriter.writeColorDeclaration(colorNumber);

	    this.m_processedModels.Clear();
	    return true;

    }
    /// <summary>
    /// Builds a cache key and a POV identifier from a filename. For a plain model "3001.dat",
    /// mirrored, the key is "3001.dat:mirror" and the result is "LDX_3001_dot_dat_mirror". Keys are
    /// lowercased but the identifier keeps the original case, so the first spelling seen wins.
    /// </summary>
    public string getDeclareName( string modelFilename, bool mirrored, bool inPart = false, bool isPart = false )
    {
	    string name = modelFilename;
        modelFilename = modelFilename.ToLower();
	    bool isXmlElem = this.m_xmlElements.ContainsKey(modelFilename);
	    string key = string.Empty;
	    // LGEO elements have no mirror or in-part variants; every flag maps them to the plain
	    // filename key.
	    if( mirrored && isXmlElem == false )
		    key = modelFilename + ":mirror";
	    else
		    key = modelFilename;
	    // Variants inside parts exist only with smooth curves, because geometry inside parts is
	    // then flattened differently.
	    if( this.conf.m_smoothCurves && isXmlElem == false && inPart )
	    {
		    if( isPart == true )
			    key += ":sub_part";
		    else
			    key += ":in_part";
	    }
	    string declareName_result;
	    if( this.m_declareNames.TryGetValue(key, out declareName_result) )
            return declareName_result;

	    string sanitizedName;	// compute text that follows the declare name regardless of whether there is a collision
        // Encoding.ASCII turns non-ASCII characters into "?", so the round trip differs exactly
        // when the name is not pure ASCII. Such names get a numbered identifier instead.
        if( Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(name)) != name )
        {
		    sanitizedName = "LDX2_submodel_not_in_ascii_" + this.uniqueNameGenerator;
		    this.uniqueNameGenerator++;
	    }
	    else
            sanitizedName = "LDX_" + this.replaceSpecialChacters(name);

	    string result;
	    if( System.Char.IsDigit(sanitizedName[0]) )
		    result = "_" + sanitizedName;
	    else
		    result = sanitizedName;
	    if( mirrored && isXmlElem == false )
		    result += "_mirror";
	    if( this.conf.m_smoothCurves && isXmlElem == false && inPart )
	    {
            if (isPart == true)
                result += "_sub_part";
		    else
			    result += "_in_part";
	    }
	    // The identifier is cached under the key, so later calls with the same filename and flags
	    // return it unchanged.
	    this.m_declareNames[key] = result;
        return result;
    }
    public string getDeclareName( LDrawModel model, bool mirrored, bool inPart = false )
    {
	    // The top model always uses the collision-free name from loadTopModel, regardless of
	    // flags.
	    if (model == this.m_pTopModel)
		    return m_topModelName;
	    return this.getDeclareName(this.getModelFilename(model), mirrored, inPart, PovHelper.isPart(model));
    }
    public string getModelFilename(LDrawModel model)
    {
	    return model.FileName;
    }
    /// <summary>
    /// Replaces each mapped character with its text and copies the rest; for example, "a b.dat"
    /// becomes "a_space_b_dot_dat".
    /// </summary>
    string replaceSpecialChacters( string str )
    {
        string result = string.Empty;
	    for( int i = 0; i < str.Length; i++ )
	    {
		    string replacement;
		    if( this.sm_replacementChars.TryGetValue(str[i], out replacement) )
			    result += replacement;
		    else
			    result += str[i];
	    }
	    return result;

    }

    /// <summary>
    /// For an LGEO element, writes its POV codes and includes, then registers the element's main
    /// POV name for both plain and mirror keys, together with its matrix. Only the last include is
    /// passed the model.
    /// </summary>
    bool findXmlModelInclude( LDrawModel model )
    {
        string modelFilename = this.getModelFilename(model).ToLower();
	    PovElement po;
	    if( this.m_xmlElements.TryGetValue(modelFilename, out po) )
	    {
		    foreach( string code in po.povCodes )
			    this.povWriter.writeCode(code, true);

            int i = 0;
            foreach( string filename in po.povFilenames )
            {
                LDrawModel includeModel = null;
                if( i == po.povFilenames.Count - 1 )
                    includeModel = model;
			    this.povWriter.writeInclude(filename, true, includeModel);
                i++;
            }

			string declareName = this.povWriter.findMainPovName(po);
		    this.m_declareNames[modelFilename] = declareName;
		    this.m_declareNames[modelFilename + ":mirror"] = declareName;
		    this.m_matrices[modelFilename] = po.matrix;
		    return true;
	    }
	    return false;
    }
    bool findModelInclude( LDrawModel model )
    {
	    // LGEO XML elements take priority; searching for a replacement .inc file happens only when
	    // replacements are enabled.
	    if( this.conf.IsUseLgeoModel() && this.findXmlModelInclude(model) )
		    return true;

        if( this.conf.m_findReplacements == false )
            return false;
        
	    string modelFilename = this.getModelFilename(model);
	    // Swaps the extension for ".inc", so "3001.dat" looks for "3001.inc"; a name without a dot
	    // just gets ".inc" appended.
	    int basenameLength = modelFilename.LastIndexOf(".");
	    if( basenameLength >= 0 )
		    modelFilename = modelFilename.Substring(0, basenameLength);
	    modelFilename += ".inc";

	    foreach( string searchPath in this.m_searchPath )
	    {
		    string path = searchPath + modelFilename;
            
            if (File.Exists(path) == false)
                continue;
            using (StreamReader reader = new StreamReader(path))
            {
                bool hasDeclare = false;
                string declareName = string.Empty;
                string line;
                // Reads the whole file. The identifier after the last "#declare" that is followed
                // by a space or tab becomes the declare name.
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.TrimStart();
                    if( PovHelper.stringHasCaseInsensitivePrefix(line, "#declare" )  )
                    {
                        line = line.Substring("#declare".Length);
                        line = line.TrimStart();
                        int separatorIndex = line.IndexOfAny(new char[] { ' ', '\t' });
                        if( separatorIndex > 0 )
                            declareName = line.Substring(0, separatorIndex);
                        if( declareName.Length > 0 )
                        {
                            hasDeclare = true;
                        }
                    }
                }

                if( hasDeclare == true )
                {
				    // Only the plain lowercased filename key is set, so mirrored or in-part
				    // lookups of this model still produce generated names.
				    this.m_declareNames[this.getModelFilename(model).ToLower()] = declareName;
				    this.povWriter.writeInclude( modelFilename, true, model );
				    return true;
                }
            }
	    }
	    return false;
    }
    /// <summary>
    /// Depth-first: every referenced submodel is declared before writeModelObject declares this
    /// one, so the .pov file never uses a name before defining it. Models already visited or known
    /// to be empty are skipped.
    /// </summary>
    bool writeModel( LDrawModel model, Matrix4x4 matrix, bool inPart )
    {
        log(LogType.WriteModel, "- - - - writeModel: " + model.ModelName);
        // Mirroring is decided from the accumulated matrix, so one file can produce separate plain
        // and mirrored declarations.
        bool mirrored = PovHelper.hasMirroredStud(conf.m_unmirrorStuds, model, matrix);

	    string declareName = this.getDeclareName(model, mirrored, inPart);
	    if( this.m_processedModels.Contains(declareName) || this.m_emptyModels.Contains(declareName) )
		    return true;
	    this.m_processedModels.Add(declareName);

        log(LogType.WriteModel, "\t- - - - " + model.ModelName + " isPart=" + PovHelper.isPart(model));
        if( this.findModelInclude(model) == false )
        {
            log(LogType.WriteModel, "Steps= " + model.Steps.Count);
            LDrawModel modelToDraw = PovHelper.getModelToDraw(model);
            foreach (LDrawStep step in modelToDraw.Steps)
            {
                foreach (LDrawPrimitive primitive in step.SubPrimitives)
                {
                    if (primitive.IsHided)
                        continue;

                    if (primitive is LDrawPart)
                    {
                        LDrawPart part = primitive as LDrawPart;
                        LDrawModel submodel = part.Model;
                        if( submodel != null )
						{
							log(LogType.WriteModel, "- - - - writeModel: " + submodel.ModelName);
                            Matrix4x4 childMatrix = matrix * part.TransformMatrix;
                            this.writeModel(submodel, childMatrix, inPart || PovHelper.isPart(model));
						}
						// Each part line of the top model advances the progress bar by one,
						// matching the per-part share of progressTotalCnt.
						if (model == m_pTopModel)
							progressCompletedCnt++;
                    }
                }
            }


            return this.writeModelObject( model, mirrored, matrix, inPart );
        }
	    return true;
    }

    /// <summary>
    /// Gathers the model's faces into colorGeometryMap, grouped by colour. Colour 16 inherits
    /// colorNumber from the referencing part; for example, a part in colour 4 whose subfile faces
    /// use 16 files them under 4. Returns whether anything drawable was found, and always true for
    /// the top model.
    /// </summary>
    bool findModelGeometry( 
            LDrawModel model, 
            ref Dictionary<int, List<PovShape>> colorGeometryMap, 
            bool mirrored, 
            Matrix4x4 matrix, 
            bool inPart, 
            bool isTopCall, 
            int colorNumber = 16 )
    {
	    bool result = false;
	    bool skipping = false;	// TRUE when conditions weren't met; stop counting geometry
    
	    string modelFilename = this.getModelFilename(model);

	    log(LogType.FindGeo, "******* xml elems ******** ("+model.ModelName + "/" + model.ModelNameWOExt + "/" + model.FileName + ") " + isTopCall);
	    // LGEO elements are rendered from their include files, so no mesh geometry is gathered and
	    // they report empty.
	    if( modelFilename != null && this.m_xmlElements.ContainsKey(modelFilename.ToLower()) )
		    return false;	// .lgeo content gets used instead

	    if( this.conf.m_smoothCurves )
	    {
			log(LogType.FindGeo, model.ModelName + "] inPart: " + inPart + ", isTopCall: " + isTopCall);
		    // With smooth curves, a top call for a model already inside a part gathers no faces,
		    // but it still notes whether the model has non-empty submodels.
		    if (inPart && isTopCall)
			    skipping = true;

		    this.m_primSubCheck = true;
	    }

	    LDrawModel modelToDraw = PovHelper.getModelToDraw(model);
        foreach (LDrawStep step in modelToDraw.Steps)
        {
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                if (primitive.IsHided)
                    continue;

                if (primitive is LDrawPart)
                {
                    LDrawModel submodel = (primitive as LDrawPart).Model;
                    if (submodel != null)
                    {
                        if (skipping == false)
                        {
                            // With smooth curves, a part's subfiles are flattened into its own
                            // geometry unless primitive substitution handles them; non-part models
                            // at the top level keep references instead.
                            if (this.conf.m_smoothCurves && (PovHelper.isPart(model) || !isTopCall))
                            {
                                if (!conf.m_primSub || !performPrimitiveSubstitution(submodel, false))
                                {
                                    int childColorNumber = primitive.ColorCode;
                                    if (childColorNumber == 16)
                                        childColorNumber = colorNumber;

                                    Matrix4x4 partMatrix = (primitive as LDrawPart).TransformMatrix;
                                    // The top call works in the model's own space, so a child
                                    // starts from its own transform; deeper calls prepend the
                                    // accumulated matrix.
                                    if (!isTopCall)
                                        partMatrix = matrix * partMatrix;

                                    if (findModelGeometry(submodel, ref colorGeometryMap, mirrored, partMatrix, false, false, childColorNumber))
                                        result = true;
                                }
                            }
                        }
                        // Referencing any submodel that is not known to be empty makes this model
                        // non-empty, even when it has no faces of its own.
                        if (!this.m_emptyModels.Contains(this.getDeclareName(submodel, mirrored, inPart)))
                            result = true;
                    }
                }
                else if( primitive is LDrawTriangle || 
                        primitive is LDrawQuad ||
                        (this.conf.m_smoothCurves && primitive is LDrawLine)  )
                {
                    log(LogType.SmoothGeo, "model=" + model.ModelName + ", skipping=" + skipping + ", colorCode=" + primitive.ColorCode);
                    if( skipping == false )
                    {
                        int modelColorNumber = primitive.ColorCode;
	                    if (modelColorNumber == 16)
		                    modelColorNumber = colorNumber;

					    // A primitive whose shape cannot be built is logged and skipped, and the
					    // rest of the model is still gathered.
					    try
					    {
                            PovShape shape = new PovShape(primitive.Vertices, matrix);
						    List<PovShape> colorShapes;
						    if( colorGeometryMap.TryGetValue(modelColorNumber, out colorShapes) )
							    colorShapes.Add(shape);
						    else
							    colorGeometryMap.Add(modelColorNumber, new List<PovShape>{shape});
						    result = true;
				        }
				        catch( Exception ex )
				        {
					        log(LogType.SmoothGeo2, "\t\t WHat!!!???? ???? ---- ???? " + ex );
				        }
		            }
			    }
            }
        }

        if (isTopCall)
        {
            foreach (KeyValuePair<int, List<PovShape>> entry in colorGeometryMap)
                log(LogType.SmoothGeo2, "\tshapes: color=" + entry.Key + ", count = " + entry.Value.Count);
        }


	    // The flag is set only for smooth-curve scans and cleared at the end of each call, nested
	    // calls included.
	    this.m_primSubCheck = false;
	    if (model == this.m_pTopModel)
		    return true;

	    return result;
    }
    /// <summary>
    /// Returns the first name whose attribute attrName equals attrValue exactly, or null when none
    /// matches.
    /// </summary>
    PovName findPovName( PovMapping mapping, string attrName, string attrValue )
    {
	    foreach( PovName name in mapping.names )
	    {
		    string value;
		    if( name.attributes.TryGetValue(attrName, out value) && value.Equals(attrValue) )
			    return name;
	    }
	    return null;
    }
    float startingFraction( string filename )
    {
	    // Besides returning the fraction, this sets the writer's filename numerator and
	    // denominator, which the following substitute call reads.
	    return PovHelper.startingFraction( filename, ref povWriter.m_filenameNumerator, ref povWriter.m_filenameDenom );
    }

    /// <summary>
    /// Replaces known LDraw primitives with native POV shapes through PovWriter and returns true
    /// when something replaced the model's mesh. With primSub off, only light.dat suppression can
    /// return true.
    /// </summary>
    bool performPrimitiveSubstitution(LDrawModel model, bool bfc)
    {
        string modelFilename = model.FileName;
        povWriter.m_modelName = modelFilename;

        if (conf.m_primSub)
        {
            bool inLowRes = false;
            int numberOfSides = 0;
            bool palette = false;
            if (modelFilename == null)
                return false;


            // These low-res stud variants are never substituted and keep their mesh.
            if (modelFilename.Equals("LDL-LOWRES:stu2.dat", System.StringComparison.OrdinalIgnoreCase))
                return false;
            if (modelFilename.Equals("LDL-LOWRES:stu22.dat", System.StringComparison.OrdinalIgnoreCase))
                return false;
            if (modelFilename.Equals("LDL-LOWRES:stu22a.dat", System.StringComparison.OrdinalIgnoreCase))
                return false;
            if (modelFilename.Equals("LDL-LOWRES:stu23.dat", System.StringComparison.OrdinalIgnoreCase))
                return false;
            if (modelFilename.Equals("LDL-LOWRES:stu23a.dat", System.StringComparison.OrdinalIgnoreCase))
                return false;
            if (modelFilename.Equals("LDL-LOWRES:stu24.dat", System.StringComparison.OrdinalIgnoreCase))
                return false;
            if (modelFilename.Equals("LDL-LOWRES:stu24a.dat", System.StringComparison.OrdinalIgnoreCase))
                return false;


            if (modelFilename.Equals("stud.dat", System.StringComparison.OrdinalIgnoreCase))
            {
                return povWriter.substituteStud();
            }
            else if (modelFilename.Equals("1-8sphe.dat", System.StringComparison.OrdinalIgnoreCase))
            {
                return povWriter.substituteEighthSphere(bfc, false);
            }
            else if (modelFilename.Equals("48/1-8sphe.dat", System.StringComparison.OrdinalIgnoreCase) ||
                modelFilename.Equals("48\\1-8sphe.dat", System.StringComparison.OrdinalIgnoreCase))
            {
                return povWriter.substituteEighthSphere(bfc, true);
            }
            else if (modelFilename.Equals("1-8sphc.dat", System.StringComparison.OrdinalIgnoreCase))
            {
                return povWriter.substituteEighthSphereCorner(bfc, false);
            }
            else if (modelFilename.Equals("48/1-8sphc.dat", System.StringComparison.OrdinalIgnoreCase) ||
                modelFilename.Equals("48\\1-8sphc.dat", System.StringComparison.OrdinalIgnoreCase))
            {
                return povWriter.substituteEighthSphereCorner(bfc, true);
            }
            else if (PovHelper.isCyli(modelFilename, ref inLowRes, true))
            {
                return povWriter.substituteCylinder(startingFraction(modelFilename), bfc, inLowRes);
            }
            else if (PovHelper.isCyls(modelFilename, ref inLowRes, true))
            {
                return povWriter.substituteSlopedCylinder(startingFraction(modelFilename), bfc, inLowRes);
            }
            else if (PovHelper.isCyls2(modelFilename, ref inLowRes, true))
            {
                return povWriter.substituteSlopedCylinder2(startingFraction(modelFilename), bfc, inLowRes);
            }
            else if (PovHelper.isChrd(modelFilename, ref inLowRes, true))
            {
                return povWriter.substituteChrd(startingFraction(modelFilename), bfc, inLowRes);
            }
            else if (PovHelper.isDisc(modelFilename, ref inLowRes, true))
            {
                return povWriter.substituteDisc(startingFraction(modelFilename), bfc, inLowRes);
            }
            else if (PovHelper.isNdis(modelFilename, ref inLowRes, true))
            {
                return povWriter.substituteNotDisc(startingFraction(modelFilename), bfc, inLowRes);
            }
            else if (PovHelper.isEdge(modelFilename, ref inLowRes, true))
            {
                return povWriter.substituteCircularEdge(startingFraction(modelFilename), inLowRes);
            }
            else if (PovHelper.isCon(modelFilename, ref inLowRes, true))
            {
                int offset;

                int lowRes = 0;
                if (inLowRes)
                    lowRes = 3;
                // The text after the first six characters, or nine for low-res names, is handed to
                // startingInt; for "4-4con10.dat" that text is "10.dat".
                offset = PovHelper.startingInt(modelFilename.Substring(6 + lowRes));
                return povWriter.substituteCone(startingFraction(modelFilename), offset, bfc, inLowRes);
            }
            else if (PovHelper.isRing(modelFilename, ref numberOfSides, ref palette, ref inLowRes, true))
            {

                // Palette rings take their fraction from the filename; the rest use a full turn of
                // 1.0.
                if (palette == true)
                    return povWriter.substituteRing(startingFraction(modelFilename), numberOfSides, bfc, inLowRes, false);
                else
                    return povWriter.substituteRing(1.0f, numberOfSides, bfc, inLowRes, true);
            }
            else if (PovHelper.isTorus(modelFilename, true, ref inLowRes, true))
            {
                int twoCharOffset = 0;

                string temp = modelFilename;
                if (inLowRes)
                    temp = temp.Substring(3);

                // For a name such as "t04o1000.dat" the denominator is read from "04o1000.dat" and
                // the revolution from "1000.dat". Three leading characters are dropped first for
                // low-res names.
                povWriter.m_filenameNumerator = 1;
                povWriter.m_filenameDenom = PovHelper.startingInt(temp.Substring(1+twoCharOffset));
                int revolution = PovHelper.startingInt(temp.Substring(4+twoCharOffset));
                // The torus step is one over the denominator; a denominator of 4 gives 0.25.
                float toroidalInc = 1.0f / povWriter.m_filenameDenom;
                if (PovHelper.isTorusO(modelFilename, ref inLowRes, true))
                {
                    int lowRes = 0;
                    if (inLowRes)
                        lowRes = 3;
                    // A leading "R", after any low-res prefix, reverses the revolution's sign.
                    if (char.ToUpper(modelFilename[0 + lowRes]).Equals('R'))
                        revolution = -revolution;
                    return povWriter.substituteTorusIO(false, toroidalInc, revolution, bfc, inLowRes);
                }
                else if (PovHelper.isTorusI(modelFilename, ref inLowRes, true))
                {
                    return povWriter.substituteTorusIO(true, toroidalInc, revolution, bfc, inLowRes);
                }
                else if (PovHelper.isTorusQ(modelFilename, ref inLowRes, true))
                {
                    return povWriter.substituteTorusQ(toroidalInc, revolution, bfc, inLowRes);
                }
            }
        }

        // Runs even when primSub is off. The m_modelName check keeps Equals from being called on a
        // null filename.
        if (conf.m_noLightGeom && povWriter.m_modelName != null && modelFilename.Equals("light.dat", System.StringComparison.OrdinalIgnoreCase))
            return true; //don't emit anything for this part

        return false;
    }

    /// <summary>
    /// Declares one model. A substituted primitive or an already-written name returns at once, and
    /// a model with no geometry is marked empty without a declaration. Otherwise its part
    /// references, stud group markers and gathered faces are written between the declare's begin
    /// and end.
    /// </summary>
    bool writeModelObject( LDrawModel model, bool mirrored, Matrix4x4 matrix, bool inPart )
    {
        log(LogType.WriteModel, "- - - - writeModelObject: " + model.ModelName);
        if (this.conf.m_primSub && this.performPrimitiveSubstitution(model, false))
            return true;

        string declareName = this.getDeclareName(model, mirrored, inPart);
        log(LogType.WriteModel, "- - - - writeModelObject declareName: " + declareName);
        if (!this.m_writtenModels.Add(declareName))
            return true;
        Dictionary<int, List<PovShape>> colorGeometryMap = new Dictionary<int, List<PovShape>>();
        bool isTopCall = true;
        // Geometry is gathered first, so that an empty model adds no declaration and is added to
        // m_emptyModels for writeModelLine to skip.
        if (!this.findModelGeometry(model, ref colorGeometryMap, mirrored, Matrix4x4.identity, inPart, isTopCall, 16))
        {
            log(LogType.WriteModel, "]]]] empty - " + declareName);
            this.m_emptyModels.Add(declareName);
            return true;
        }

        bool modelBegun = false;
        bool hadMissingHeader = false;
        bool studsStarted = false;
        bool posScaleEtc = false;


        povWriter.writeModelObjectDeclareBegin(declareName, model);
        
        // Usual case
        if (model.Atlas == null)
        {
            LDrawModel modelToDraw = PovHelper.getModelToDraw(model);
            foreach (LDrawStep step in modelToDraw.Steps)
            {
                foreach (LDrawPrimitive primitive in step.SubPrimitives)
                {
                    if (primitive.IsHided)
                        continue;

                    if (primitive is LDrawPart)
                    {
                        LDrawPart part = primitive as LDrawPart;
                        // Part references become placements of their declared names; inPart turns
                        // true from here down when this model is itself a part.
                        this.writeModelLine(part, ref studsStarted, matrix, inPart || PovHelper.isPart(model));
                    }
                    else if (primitive is LDrawComment)
                    {
                        // A comment closes any open stud group, so studs are grouped only across
                        // consecutive stud lines.
                        povWriter.endStuds(ref studsStarted);
                        LDrawComment comment = primitive as LDrawComment;
                        writeCommentLine(comment, ref modelBegun, ref hadMissingHeader, ref posScaleEtc);
                    }
                }
            }

            // Closes a stud group still open after the last primitive.
            povWriter.endStuds(ref studsStarted);
            if (modelBegun)
                Debug.Log("0 L3P ENDPOV missing from file.");
        
            povWriter.writeGeometry(ref colorGeometryMap);
        }
        // Texture Atlas
        else
        {
            // The check and the add below both use model.ModelName as the key, so each model's
            // atlas image is written once even when it has several declare variants.
            if (!m_textureImage.ContainsKey(model.ModelName))
            {
                // The atlas is saved as a PNG next to the .pov file. The name pattern "<pov
                // name>-Tex*.png" is what GetTempFileList later finds and removes.
                byte[] pngData = model.Atlas.AtlasTexture.EncodeToPNG();
                string directory = System.IO.Path.GetDirectoryName(conf.povPath);
                string imageFilenameBase = System.IO.Path.GetFileNameWithoutExtension(conf.povPath) + "-Tex";
                string imageFilename = imageFilenameBase + ".png";
                string fullpath = System.IO.Path.Combine(directory, imageFilename);
                int fileDupCount = 2;
                // Never overwrites: an existing "-Tex.png" leads to "-Tex_2.png", then
                // "-Tex_3.png" and so on.
                while (System.IO.File.Exists(fullpath))
                {
                    imageFilename = imageFilenameBase + "_" + (fileDupCount++) + ".png";
                    fullpath = System.IO.Path.Combine(directory, imageFilename);
                }

                System.IO.FileStream stream = new System.IO.FileStream(fullpath, System.IO.FileMode.Create);
                stream.Write(pngData, 0, pngData.Length);
                stream.Close();
                m_textureImage.Add(model.ModelName, fullpath);
            }
            this.povWriter.writeGeometryForTexturePart( model );
        }

	    // Shared declarations are written inside the top model's declaration.
	    if( model == this.m_pTopModel )
    		this.povWriter.writeCommon();

        povWriter.writeModelObjectDeclareEnd(model);
	    return true;
    }

    /// <summary>
    /// Writes one placement of a referenced model inside the current declaration. Models recorded
    /// as empty are skipped because they were never declared, and stud lines open a stud group
    /// while other lines close it.
    /// </summary>
    void writeModelLine(
		    LDrawPart part,
		    ref bool studsStarted,
		    Matrix4x4 matrix,
            bool inPart)
    {
        log(LogType.WriteModel, "------ [WML] 0");
        LDrawModel model = part.Model;
        if(model == null)
            return;
        log(LogType.WriteModel, "------ [WML] 1 not null");
        string declareName;
        // Mirroring uses the combined parent and part transform, matching the name writeModel
        // declared for this placement.
        bool mirrored = PovHelper.hasMirroredStud(conf.m_unmirrorStuds, model, matrix * part.TransformMatrix);
	    declareName = this.getDeclareName(model, mirrored, inPart);
	    if( this.m_emptyModels.Contains(declareName) )
        {
            foreach( string temp in m_emptyModels )
            {
                log(LogType.WriteModel, "\t\t" + temp);
            }
            log(LogType.WriteModel, "------ [WML] 2 empty: " + declareName);
            return;
        }
        log(LogType.WriteModel, "------ [WML] 2 possibly not empty");
        if (PovHelper.isStud(model))
            povWriter.startStuds( ref studsStarted);
        else
            povWriter.endStuds(ref studsStarted);

        log(LogType.WriteModel, "------ [WML] 3 isStud? " + PovHelper.isStud(model));
        PovElement primaryPovElement = null;
        bool isXmlElem = false;
        if( conf.IsUseLgeoModel() )
        {
            isXmlElem = this.m_xmlElements.TryGetValue(getModelFilename(model).ToLower(), out primaryPovElement);
            log(LogType.WriteModel, "------ [WML] 4 isXml? " + isXmlElem);
		    // Transparent LGEO elements switch to the element's Alternate="Clear" name when it has
		    // one.
		    if( isXmlElem == true && PovHelper.isColorTransparent(part.ColorCode))
            {
                log(LogType.WriteModel, "------ [WML] 5 xml && transparent");
                PovName alternate = findPovName(primaryPovElement, "Alternate", "Clear");
                if( alternate != null )
                    declareName = alternate.name;
            }
        }
            
	    this.povWriter.writeInnerModelLine( declareName, part, mirrored, false, ref studsStarted, inPart );

        // LGEO elements with a Texture="Slope" name get a second placement of that texture on the
        // same transform.
        if (isXmlElem)
        {
            PovName texture = findPovName(primaryPovElement, "Texture", "Slope");
            if (texture != null)
                povWriter.writeInnerModelLine(texture.name, part, mirrored, true, ref studsStarted, inPart);
        }

    }


    void writeCommentLine(
        LDrawComment comment,
        ref bool ifStarted,
        ref bool elseStarted,
        ref bool povMode
        )
    {
    }


////////////////////////////////////////////////////////////////////////////

}
