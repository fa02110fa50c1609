using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class GameWorld : MonoBehaviour {
	public GameObject partPrefab;

    public delegate void LDrawPartDelegate(LDrawPart part);

    public LDrawPartDelegate onAddedPart;

    public delegate void LDrawStepLDrawPartDelegate(LDrawStep step, LDrawPart part);

    public LDrawStepLDrawPartDelegate onRemovedPart;

    public delegate void VoidDelegate();

    public class AsyncObject {
        public byte[] Buffer;
        public Socket WorkingSocket;

        public AsyncObject(int bufferSize) {
            Buffer = new byte[bufferSize];
        }
    }

    public static GameWorld Current = null;

	public GameObject BuildingPalette_v;
    public GameObject BuildingPalette_h;

    private Dictionary<LDrawPart, DrawableElement> ldrawPartToDrawableElementDicForFile;

    private Dictionary<LDrawPart, DrawableElement> ldrawPartToDrawableElementDic;

    public Dictionary<LDrawPart, DrawableElement> LDrawPartToDrawableElementDic {
        get { return ldrawPartToDrawableElementDic; }
        set { ldrawPartToDrawableElementDic = value; }
    }

    private bool messageCoroutineStarted = false;
	private bool waitToOpenFile = false;
    private Socket socketForFileOpen;

    private bool isReadyToShowWelcomeScreen;

    private bool m_isReadyToShowTutorialForTheFirstRun;

    private static System.Threading.Thread mainThread;

    private bool m_isNeedReLoad;
    private int m_loadCompletedPartsCount;
    private Bounds m_modelBounds = default(Bounds);
    private List<LDrawPart> tempList = new List<LDrawPart>();
    public List<LDrawPart> waitingPartToAddList = new List<LDrawPart>();
    public List<GameObject> abortGameObjectList = new List<GameObject>();

    public static bool IsMainThread {
        get { return mainThread == System.Threading.Thread.CurrentThread; }
    }

    /// <summary>
    /// update draging state change of part
    /// Only use for main thread
    /// </summary>
    private void HandleDraggingStateChangedForDE() {
        if (SelectionManager.Instance.IsOnDraggingBrick) {
            foreach (KeyValuePair<LDrawPart, DrawableElement> dicItem in ldrawPartToDrawableElementDic) {
                dicItem.Value.HandleDraggingStateChanged();
            }
        }
    }

    GameWorld() {
        ldrawPartToDrawableElementDicForFile = new Dictionary<LDrawPart, DrawableElement>();
        ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;

        m_modelBounds.size = Vector3.zero;
    }

    private List<string> filesToRecovery = new List<string>();
    private List<string> filesToOpen = new List<string>();
    private List<string> filesFromMessage = new List<string>();

    private bool isFileOpenMessageDone = true;

    public void OnAddPrimitives(ICollection<LDrawPrimitive> primitiveList) {
	    foreach (LDrawPrimitive primitive in primitiveList)
	    {
		    if (primitive is LDrawPart)
		    {
			    // optimize model ahead
			    ModelLibrary.Instance.isModelOptimized((primitive as LDrawPart).PartName);
			    waitingPartToAddList.Add((primitive as LDrawPart));
		    }
	    }
    }

    public GameObject addPart(LDrawPart part) {
        if (part.ParentStep == null) {
            return null;
        }

	    if (part.ParentStep.ParentModel.IsRenderedAsSubModel && part.ParentStep.ParentModel != BelleMex.Instance.LoadedFile.ActiveModel)
	    {
		    if (onAddedPart != null && m_isOpenOrLoadModelIsCompleted && SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
		    {
			    onAddedPart(part);
		    }
		    return null;
	    }

	    if (!ModelLibrary.Instance.isModelOptimized(part.PartName)
	        || (!part.Model.IsFullyLoadedWithPhysicalInfo || (part.Model.IsModifiedFlexibleOrAssemblyBrick && !ModelLibrary.Instance.isModelOptimized(part.Model.OriginalFilename))))
	    {
		    waitingPartToAddList.Add(part);
		    return null;
	    }

	    if (part.Model == null) {
            part.Model = new LDrawModel();
            part.Model.IsParsed = true;
        }

        GameObject newPart = null;

        if (partPrefab == null) {
            partPrefab = Resources.Load("Part") as GameObject;
        }

        newPart = GameObject.Instantiate(partPrefab) as GameObject;

        newPart.transform.name = part.PartName + "_" + part.ColorCode;

        newPart.transform.SetParent(transform);

        DrawableElement de = newPart.GetComponent(typeof(DrawableElement)) as DrawableElement;

        de.draw(part, part.ColorCode, true, true, false, true);

        de.OnUpdatePartTransform();

        ldrawPartToDrawableElementDic.Add(part, de);

        if (onAddedPart != null && m_isOpenOrLoadModelIsCompleted) {
            onAddedPart(part);
        }
		if(part.IsSelected && part.onSelectionStateChanged != null) {
			part.onSelectionStateChanged(part);
		}

	    Bounds partBounds = part.Model.Bounds;
	    Bounds transformedPartBounds = new Bounds(
		    part.TransformMatrix.MultiplyPoint(partBounds.min),
		    Vector3.zero
	    );
	    transformedPartBounds.Encapsulate(part.TransformMatrix.MultiplyPoint(partBounds.max));

	    if (m_modelBounds.size.x == 0) {
		    m_modelBounds = transformedPartBounds;
	    }
	    else {
		    m_modelBounds.Encapsulate(transformedPartBounds);
	    }
        
        return newPart;
    }

    void initEventHandler() {
        Preferences.Instance.Appearance.onBackGroundColorChanged += OnViewportBackgroundColorChanged;
        Preferences.Instance.Appearance.onOutlineEdgeChanged += this.OnOutlineEdgeChanged;
        Preferences.Instance.Appearance.onBrickRenderingQualityChanged += this.OnRenderingQualityChanged;
		Preferences.Instance.LayoutInfo.onBuildingPalettePanelStyleChanged += OnHandleBuildingPaletteStyleChanged;

        BelleMex.Instance.onAddPrimitivie += OnAddPrimitive;
	    BelleMex.Instance.onAddPrimitives += OnAddPrimitives;
	    BelleMex.Instance.onRemovePrimitivie += OnRemovePrimitive;
        BelleMex.Instance.onOpenLDrawFile += OnActiveModelModified;
        BelleMex.Instance.onActiveModelChanged += OnActiveModelModified;
	    BelleMex.Instance.onPrepareOpenLDrawFile += HandleOnPrepareOpenLDrawFile;
	    BelleMex.Instance.onCloseAll += HandleOnCloseAll;
	    BelleMex.Instance.onProgressChanged += OnSutdioProgressChanged;
        
        SubModelEditingManager.Instance.onEditingSubModelChanged += this.OnEditingSubModelChanged;

		EventDelegate.Add(SelectionManager.onChangeDraggingState, HandleDraggingStateChangedForDE);

        if(!Preferences.Instance.RecentWidgetConfig.IsHide)
		{
            if (RecentWidget.Current == null)
            {
                RecentWidget.Instance();
            }
        }
	    Preferences.Instance.Appearance.onMaxFrameRateChanged += HandleMaxFrameRateChanged;
    }

    public bool m_isNeedOpenOrReLoadActiveModel;
    public bool m_isOnPreparingOpenLDrawFile;

	void HandleOnPrepareOpenLDrawFile()
	{
		ldrawPartToDrawableElementDicForFile.Clear();
		LDrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;

        m_isOnPreparingOpenLDrawFile = true;

		ProgressBox.Instance(!m_isNeedReLoad, true);
		ProgressBox.current.Text = "Parsing a file...";
	}

	void HandleOnCloseAll()
	{
		if(transform.childCount != 0) {
			// destroy old model
			for (int i = 0; i < transform.childCount; ++i)
			{
				GameObject.Destroy(transform.GetChild(i).gameObject);
			}
			Current.LDrawPartToDrawableElementDic.Clear();
		}

		ldrawPartToDrawableElementDicForFile.Clear();
		LDrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;

        m_loadCompletedPartsCount = 0;
        m_isOnPreparingOpenLDrawFile = false;
    }

    void OnHandleBuildingPaletteStyleChanged()
	{
		BuildingPaletteSearch.Instance.SearchKeyword = string.Empty;
        if (Preferences.Instance.LayoutInfo.IsUseVerticalBuildingPalette)
        {
        	BuildingPalette_h.SetActive(false);
        	BuildingPalette_v.SetActive(true);
        }
        else {
        	BuildingPalette_v.SetActive(false);
        	BuildingPalette_h.SetActive(true);
        }
	}

    void OnDestroy() {
        Preferences.Instance.Appearance.onBackGroundColorChanged -= OnViewportBackgroundColorChanged;
        Preferences.Instance.Appearance.onOutlineEdgeChanged -= this.OnOutlineEdgeChanged;
        Preferences.Instance.Appearance.onBrickRenderingQualityChanged -= this.OnRenderingQualityChanged;
		Preferences.Instance.LayoutInfo.onBuildingPalettePanelStyleChanged -= OnHandleBuildingPaletteStyleChanged;

        BelleMex.Instance.onAddPrimitivie -= OnAddPrimitive;
	    BelleMex.Instance.onAddPrimitives -= OnAddPrimitives;
	    BelleMex.Instance.onRemovePrimitivie -= OnRemovePrimitive;
        BelleMex.Instance.onOpenLDrawFile -= OnActiveModelModified;
        BelleMex.Instance.onActiveModelChanged -= OnActiveModelModified;
	    BelleMex.Instance.onProgressChanged -= OnSutdioProgressChanged;
        
        SubModelEditingManager.Instance.onEditingSubModelChanged -= this.OnEditingSubModelChanged;

	    BelleMex.Instance.onPrepareOpenLDrawFile -= HandleOnPrepareOpenLDrawFile;
	    BelleMex.Instance.onCloseAll -= HandleOnCloseAll;
	    BelleMex.Instance.onProgressChanged -= OnSutdioProgressChanged;
        
        SubModelEditingManager.Instance.onEditingSubModelChanged -= this.OnEditingSubModelChanged;

		EventDelegate.Remove(SelectionManager.onChangeDraggingState, HandleDraggingStateChangedForDE);
	    Preferences.Instance.Appearance.onMaxFrameRateChanged -= HandleMaxFrameRateChanged;
        if (socketForFileOpen != null) {
            socketForFileOpen.Close();
            socketForFileOpen = null;
        }
    }

    void OnSutdioProgressChanged(string text, long currentCount, long totalCount)
	{
		if (ProgressBox.current != null) {
			ProgressBox.current.CurrentCount = currentCount;
			ProgressBox.current.TotalCount = totalCount;
			ProgressBox.current.Text = text;
        }
	}

    void OnActiveModelModified() {
        ldrawPartToDrawableElementDicForFile.Clear();
        LDrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
        m_isNeedOpenOrReLoadActiveModel = true;
        waitingPartToAddList.Clear();
        m_modelBounds.size = Vector3.zero;
    }

    /// <summary>
    /// Handles stuff that related to Appearance.RenderingQuality.
    /// </summary>
    public void OnRenderingQualityChanged() {
        QualitySettings.SetQualityLevel(Preferences.Instance.Appearance.RenderingQuality);
        
        LDrawPathLibrary.Instance.LibraryMode = Preferences.Instance.Appearance.RenderingQuality;
        ModelLibrary.Instance.clearModelLibrary();
        
        m_isNeedReLoad = true;
        
        if(m_isModeChange || true) 
        {
            if(BelleMex.Instance.LoadedFile != null && BelleMex.Instance.LoadedFile.ActiveModel != null)
            {
                LDrawFile file = BelleMex.Instance.LoadedFile;
                foreach(LDrawModel model in file.SubModels)
                {
                    foreach(LDrawStep step in model.Steps)
                    {
                        foreach(LDrawPrimitive primitive in step.SubPrimitives)
                        {
                            if(primitive is LDrawPart)
                            {
                                (primitive as LDrawPart).Model = null;
                            }
                        }
                    }
                }
            }
        }
        else 
        {
            foreach(LDrawPart key in ldrawPartToDrawableElementDic.Keys)
            {
                if(key.Model.IsRenderedAsSubModel)
                {
                    foreach(LDrawPart s_part in key.Model.RecursiveSubLDrawPartsSet)
                    {
                        s_part.Model = null;
                    }
                }
                key.Model = null;
            }
        }
    }

    void OnOutlineEdgeChanged(){
        bool outlineEdge = Preferences.Instance.Appearance.OutlineEdge;
        if(!outlineEdge) {
            ColorLibrary.Instance.DefaultEdgeColor = new Color(0.0f, 0.0f, 0.0f, 0.05f);
            ColorLibrary.Instance.DefaultEdgeColorForBlack = new Color(1.0f, 1.0f, 1.0f, 0.03f);
            ColorLibrary.Instance.DefaultTransparentEdgeColor = new Color(0.0f, 0.0f, 0.0f, 0.01f);

            DrawableElement.TransparentEdgeMaterial.SetFloat("_Mode", 2.0f);
            DrawableElement.TransparentEdgeMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            DrawableElement.TransparentEdgeMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            DrawableElement.TransparentEdgeMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            DrawableElement.TransparentEdgeMaterial.SetInt("_ZWrite", 0);

            DrawableElement.TransparentEdgeMaterial.color = ColorLibrary.Instance.DefaultTransparentEdgeColor;
            DrawableElement.TransparentEdgeMaterial.EnableKeyword("_ALPHABLEND_ON");
            
            Ins_DrawableElement.TransparentEdgeMaterial.SetFloat("_Mode", 2.0f);
            Ins_DrawableElement.TransparentEdgeMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            Ins_DrawableElement.TransparentEdgeMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            Ins_DrawableElement.TransparentEdgeMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            Ins_DrawableElement.TransparentEdgeMaterial.SetInt("_ZWrite", 0);

            Ins_DrawableElement.TransparentEdgeMaterial.color = ColorLibrary.Instance.DefaultTransparentEdgeColor;
            Ins_DrawableElement.TransparentEdgeMaterial.EnableKeyword("_ALPHABLEND_ON");
        }
        else {
            ColorLibrary.Instance.DefaultEdgeColor = new Color(0.1f, 0.1f, 0.1f, 0.35f);
            ColorLibrary.Instance.DefaultEdgeColorForBlack = new Color(0.2f, 0.2f, 0.2f, 0.35f);
            ColorLibrary.Instance.DefaultTransparentEdgeColor = new Color(0.0f, 0.0f, 0.0f, 0.05f);

            DrawableElement.TransparentEdgeMaterial.SetFloat("_Mode", 3.0f);
            DrawableElement.TransparentEdgeMaterial.DisableKeyword("_ALPHABLEND_ON");
            DrawableElement.TransparentEdgeMaterial.color = ColorLibrary.Instance.DefaultTransparentEdgeColor;
            DrawableElement.TransparentEdgeMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");

            Ins_DrawableElement.TransparentEdgeMaterial.SetFloat("_Mode", 3.0f);
            Ins_DrawableElement.TransparentEdgeMaterial.DisableKeyword("_ALPHABLEND_ON");
            Ins_DrawableElement.TransparentEdgeMaterial.color = ColorLibrary.Instance.DefaultTransparentEdgeColor;
            Ins_DrawableElement.TransparentEdgeMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");
        }

        DrawableElement.EdgeMaterial.SetColor("_TintColor", ColorLibrary.Instance.DefaultEdgeColor);
        DrawableElement.EdgeMaterialForBlack.SetColor("_TintColor", ColorLibrary.Instance.DefaultEdgeColorForBlack);

        Ins_DrawableElement.EdgeMaterial.SetColor("_TintColor", ColorLibrary.Instance.DefaultEdgeColor);
        Ins_DrawableElement.EdgeMaterialForBlack.SetColor("_TintColor", ColorLibrary.Instance.DefaultEdgeColorForBlack);
    }

    void OnViewportBackgroundColorChanged() {
        // Viewport gameobject is not always activated. 
        // Thus it loops through the ViewportList always
        foreach (Viewport viewport in ViewportsManager.Instance.ViewportList)
        {
            viewport.reConfigureBackgroundColor();
        }
    }

    // Use this for initialization
    void Start() {

#if UNITY_IOS
#elif UNITY_ANDROID
#else
        StudioStopWatch.Reset(1000, false);
#endif


        Debug.Log("Initializing... " +SystemInfo.operatingSystem+" "+SystemInfo.deviceUniqueIdentifier);
        Network.useProxy = true;

        int processIndex = -1;

        try {
            Ins_DrawableElement.IsForInsMode = false;

            processIndex = -2;
            BelleMex studioWrapper = BelleMex.Instance;

            processIndex = -3;
            RecentlyOpenedModels recentlyOpenedModels = Preferences.Instance.RecentlyOpenedModels;
            processIndex = -4;
            GlobalConnectivityManager gConnectivityManager = GlobalConnectivityManager.Instance;
            gConnectivityManager.initEventListenerForGameWorld();
			Ins_StepItemDataManager iSItemDataLibrary = Ins_StepItemDataManager.Instance;

            // this must be before registering any studio event listeners. 
            initEventHandler();

            OnHandleBuildingPaletteStyleChanged();

            OnRenderingQualityChanged();

            processIndex = -5;
            if (m_isModeChange)
            {
                m_isNeedReLoad = true;
            }
            else
            {
                m_isNeedReLoad = false;
            }

            OnOutlineEdgeChanged();

            processIndex = -6;
            BucketLibrary bucketLibrary = BucketLibrary.Instance;
            processIndex = -7;
            SecurityPlayerPrefs.init();
            processIndex = -8;
			PriviNexManager bLManager = PriviNexManager.Instance;
            processIndex = -9;
	        PartIdInfoManager pInfoManager = PartIdInfoManager.Instance;
	        processIndex = -10;
	        CoupledBrickManager cBrickManager = CoupledBrickManager.Instacne;
			processIndex=-11;
			BLCurrencyInfoManager bLCurrencyInfoManager = BLCurrencyInfoManager.Instacne;
	        
			processIndex=-12;
            RenderManager rManager = RenderManager.Instance;
			processIndex=-13;
            LDrawPathLibrary pLibrary = LDrawPathLibrary.Instance; // Preloading all libraries is situated in the corresponding class
			processIndex=-14;
	        ConnectivityLibrary cLibrary = ConnectivityLibrary.Instance;
			processIndex=-15;
	        ColliderLibrary colliderLibrary = ColliderLibrary.Instance;
			processIndex=-16;
            BannerInfoManager bManager = BannerInfoManager.Instance;

            processIndex = -17;
            Preferences.Instance.BelleMexConfig.lxfTemporaryCachedDir = 
                Application.temporaryCachePath + Path.DirectorySeparatorChar + "dir";

	        if (Preferences.Instance.BelleMexConfig.IsTheFirstRun) {
                Preferences.Instance.BelleMexConfig.IsTheFirstRun = false;
	            Preferences.Instance.Appearance.RenderingQuality = AutoDetectGraphicPerformance.getAutoChooseQualityLevel();
	            #if UNITY_IOS
#elif UNITY_ANDROID
#else
	            try {
	                EventTrackingHelper.Instance.reportMachineSpec();
	            } catch {}
	            #endif
                m_isReadyToShowTutorialForTheFirstRun = true;
	        }

            processIndex = -18;
			BLBrickMetaInfoManager mI = BLBrickMetaInfoManager.Instacne;

			processIndex = -19;
			IsHidedGround = Preferences.Instance.BasePlate.IsHidden;


	        #if UNITY_IOS
#elif UNITY_ANDROID
#else
	        if(Application.platform == RuntimePlatform.OSXEditor ||
					   Application.platform == RuntimePlatform.OSXPlayer) {
			    StartCoroutine(coRoutineForFileOpen());
			}
#endif

	        if (isReadyToShowWelcomeScreen) {
                StartStudio();
            }

            processIndex = 0;
        } catch (System.Exception e) {
            Debug.Log(e);
            Debug.Log(e.StackTrace);
            Debug.LogError("Failed to initialize Studio: " + processIndex);
            EventTrackingHelper.Instance.sendExceptionLog();

            YesNoWindow errorWithInitWindow = YesNoWindow.Instantiate(
                "Failed to initialize Studio.(" + processIndex + ")\r\n" +
                "Click \"Okay\" to view more information about this error.",
                "Error", "Okay", "Cancel", false, 0, 0);
            errorWithInitWindow.onSubmit += delegate(bool isYes) {
                    if (isYes) {
                        Application.OpenURL("https://www.studio-vendor.example/v3/studio/fail_initialize.page");
                    }
                    Application.Quit();
                };
        }

#if UNITY_IOS
#elif UNITY_ANDROID
#else
        StudioStopWatch.Check(1000, "Ready to Build!", 0L);
#endif
    }

    // Accept incoming message.
    void callback_AcceptFileOpenMessage(System.IAsyncResult ar) {		
        // Get the socket that handles the client request
        Socket listener = (Socket)ar.AsyncState;
        Socket handler = listener.EndAccept(ar);

        // Create the state object and start Streaming
        AsyncObject ao = new AsyncObject(1024);
        ao.WorkingSocket = handler;
        handler.BeginReceive(ao.Buffer, 0, ao.Buffer.Length, SocketFlags.None, 
                             new System.AsyncCallback(callback_ReceiveFileOpenMessage), ao);
    }

    List<string> splitFileOpenMessage(byte[] buffer) {
        List<string> fileNameList = new List<string>();

        int tempIndex;
        for(tempIndex = 0; tempIndex < buffer.Length && buffer[tempIndex] != 0; ++tempIndex) {}
        string message = Encoding.UTF8.GetString(buffer, 0, tempIndex);

        int index = 0;
        bool isOpenQuoteMark = false;
        for(int i=0; i<message.Length; ++i) {
            if(isOpenQuoteMark) {
                if(message[i].Equals('\"') && message.Length > i+1) {
                    if(message[i+1].Equals(',')) {
                        string filename = message.Substring(index+1, i-index-1);
                        fileNameList.Add(filename);
                        isOpenQuoteMark = false;
                    }
                }
            }
            else {
                if(message[i].Equals('\"')) {
                    index = i;
                    isOpenQuoteMark = true;	
                }
            }
        }

        return fileNameList;
    }

    void callback_ReceiveFileOpenMessage(System.IAsyncResult ar) {
        AsyncObject ao = (AsyncObject)ar.AsyncState;	 
        int read = ao.WorkingSocket.EndReceive(ar);

        if(read > 0) {
            List<string> filenameList = splitFileOpenMessage(ao.Buffer);
            foreach(string filename in filenameList) {
                filesFromMessage.Add(filename);
            }
        }
        isFileOpenMessageDone = true;
    }

    System.Collections.IEnumerator coRoutineForFileOpen() {
        // Find a port to use
        IPAddress ipAddress = IPAddress.Loopback;
        IPEndPoint localEndPoint = new IPEndPoint(ipAddress, 0);

        // Create a TCP/ IP socket
        socketForFileOpen = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        socketForFileOpen.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 1000);
        socketForFileOpen.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 3000);

        try {
            // Bind the socket to the local endpoint and start listening
            socketForFileOpen.Bind(localEndPoint);
            socketForFileOpen.Listen(100);
            
            int portNumber = ((IPEndPoint)(socketForFileOpen.LocalEndPoint)).Port;
		
            string foldername = "/var/tmp/bellemex/";
            string portinfoFilename = foldername + "launcherPort.txt";
            if(!Directory.Exists(foldername)) {
                Directory.CreateDirectory(foldername);
            }
            StreamWriter outputFile = new StreamWriter(portinfoFilename, false, Encoding.UTF8, 1024);
            outputFile.WriteLine(portNumber);
            outputFile.Close();

        } catch (System.Exception ex) {
            socketForFileOpen.Close();
            socketForFileOpen = null;
            Debug.Log(ex);

            throw ex;
        }
	
        // Accept file open messages continuously
        while (true) {
            if(isFileOpenMessageDone) {				
                isFileOpenMessageDone = false;	
                socketForFileOpen.BeginAccept(new System.AsyncCallback(callback_AcceptFileOpenMessage), socketForFileOpen);			
                Debug.Log("Ready to get file open requests ...");
            }
            else {
                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    public void importLegoSet() {
        SetImportWindow setImporterWnd = SetImportWindow.Instance();
        setImporterWnd.onClickImport += delegate() {
            string setNumber = setImporterWnd.SetNumber + "-" + setImporterWnd.SeqNumber;
            bool isImportToScene = setImporterWnd.IsImportToScene;

            SimpleBLSubsetsResDT[] sbrDT = PriviNexAPIForStudio.Instance.requestSubsets(BLItemType.SET, setNumber);
			if(sbrDT == null || sbrDT.Length == 0) {
				setImporterWnd.showWarningMsg(true);
				return;
			}

            Object.Destroy(setImporterWnd.gameObject);
            
            List<BucketItem> partList = new List<BucketItem>();
            List<BucketItem> errorPartList = new List<BucketItem>();

            bool isImportMinifigParts = Preferences.Instance.BelleMexConfig.IsImportMinifigParts;
            bool isImportExtraParts = Preferences.Instance.BelleMexConfig.IsImportExtraParts;

            foreach(BLSubsetsDT subsetDT in sbrDT[0].parts)
            {
                GenerateBucketItemForImportLegoSetSubParts(subsetDT.entries, partList, errorPartList, isImportMinifigParts, isImportExtraParts);
            }

            StartCoroutine(importLEGOSet_CO(partList, errorPartList, setNumber, sbrDT[0].name, isImportToScene));
        };
    }

    private void GenerateBucketItemForImportLegoSetSubParts(SimpleBLSubsetEntryDT[] subpartsDT, List<BucketItem> partList, List<BucketItem> errorPartList, bool isImportMinifig, bool isImportExtra)
    {
        foreach(SimpleBLSubsetEntryDT partDT in subpartsDT)
        {
            if(!isImportMinifig && partDT.item.type.ToLower().Equals("minifig"))
            {
                continue;
            }

            string ldrawName = PartIdInfoManager.Instance.GetLDrawItemNoFromBL(partDT.item.no);
            int colorCode = ColorLibrary.Instance.GetLDrawColorCodeFromBLId(partDT.color_id);

            BucketItem bucketItem = new BucketItem();
            if (!string.IsNullOrEmpty(partDT.item.name)) {
                partDT.item.name = partDT.item.name.Replace("&#40;", "(").Replace("&#41;", ")").Replace("&#39;", "'").Replace("&#45;", "-");
            }
            if (string.IsNullOrEmpty(ldrawName) || colorCode < 0) {
                if(colorCode < 0) {
                    colorCode = 0;
                }
                if(partDT.subparts != null && partDT.subparts.Length != 0)
                {
                    GenerateBucketItemForImportLegoSetSubParts(partDT.subparts, partList, errorPartList, isImportMinifig, isImportExtra);
                }
                else 
                {
                    bucketItem.ColorCode = colorCode;
                    bucketItem.Description = partDT.item.name;
                    if(string.IsNullOrEmpty(ldrawName))
                    {
                        bucketItem.ModelFileName = bucketItem.ModelName = partDT.item.no;
                    }
                    else 
                    {
                        bucketItem.ModelName = partDT.item.no;
                        bucketItem.ModelFileName = ldrawName;
                    }
                    bucketItem.qty = partDT.quantity;
                    errorPartList.Add(bucketItem);
                }
            }
            else {			
                bucketItem.ColorCode = colorCode;
                bucketItem.Description = partDT.item.name;
                bucketItem.ModelName = partDT.item.no;
                bucketItem.ModelFileName = ldrawName;
                bucketItem.qty = partDT.quantity;
                if(isImportExtra) 
                {
                    bucketItem.qty += partDT.extra_quantity;
                }
                partList.Add(bucketItem);
            }
        }
    }

    System.Collections.IEnumerator importLEGOSet_CO(List<BucketItem> partList, List<BucketItem> errorPartList, string setNumber, string setDesc, bool isToScene) {
        if(ProgressBox.current == null) {
            ProgressBox.Instance(true, true);
        }

		// wait loading progress panel
		yield return null;

		ProgressBox.current.TotalCount = partList.Count;
        ProgressBox.current.setProgressInfo("Importing LEGO Set: " + setNumber);

		if(isToScene) {
			partList.Sort(delegate(BucketItem x, BucketItem y) {
				int returnVal = Vertex.FastCompare(BLBrickMetaInfoManager.Instacne.getBLBrickWeightInfo(x.ModelName), BLBrickMetaInfoManager.Instacne.getBLBrickWeightInfo(y.ModelName), 1.0f);
				if(returnVal != 0) {
					return returnVal * (-1);
				}
				else {
					int colorCodeGap = x.ColorCode - y.ColorCode;
					return colorCodeGap;
				}
			});

			int posX = 0;
			int posZ = 0;
			int padding = 10;
			int maxPosX = 0;

			int totalNumOfBricks = 0;
			int numOfAddedBrick = 0;

			for(int i=0; i<partList.Count; ++i)
			{
				totalNumOfBricks += partList[i].qty;
			}

			ProgressBox.current.TotalCount = totalNumOfBricks;

			List<BucketItem> allList = new List<BucketItem>();
			allList.AddRange(partList);
			allList.AddRange(errorPartList);

			for(int i=0; i<allList.Count; ++i)
			{
				BucketItem bucketItem = allList[i];
				if(!ModelLibrary.Instance.isModelOptimized(bucketItem.ModelFileName) || !ModelLibrary.Instance.getModelForFileName(bucketItem.ModelFileName, false).IsFullyLoadedWithMetaInfo)
				{
				}
			}
			numOfAddedBrick = 0;
			for(int i=0; i<allList.Count; ++i)
			{
				if(ProgressBox.current.IsAborted) {
					ProgressBox.current.Complete();
					yield break;
				}

				BucketItem bucketItem = allList[i];
				if(!ModelLibrary.Instance.isModelOptimized(bucketItem.ModelFileName) || !ModelLibrary.Instance.getModelForFileName(bucketItem.ModelFileName, false).IsFullyLoadedWithMetaInfo)
				{
					--i;
					yield return null;
					continue;
				}

				for(int remainning=0; remainning<bucketItem.qty; ++remainning)
				{
					LDrawPart brick = new LDrawPart();

					// setData
					brick.PartName = bucketItem.ModelFileName;
					brick.Model = ModelLibrary.Instance.getModelForFileName(bucketItem.ModelFileName, false);
					if(brick.Model.isNullModel)
					{
						brick.Model.ModelName = bucketItem.ModelName;
						brick.Model.Description = bucketItem.Description;
					}
					brick.ColorCode = bucketItem.ColorCode;
					brick.Position = new Vector3(
							posX - brick.getLeftTopNearCorner().x,
							0 - brick.getRightBottomFarCorner().y,
							posZ - brick.getLeftTopNearCorner().z
					);

					if(maxPosX < brick.getRightBottomFarCorner().x)
					{
						maxPosX = (int)brick.getRightBottomFarCorner().x;
					}
					posZ = (int)brick.getRightBottomFarCorner().z + padding;

					BelleMexWrapper.Instance.addBrick(brick);

					++numOfAddedBrick;
					int approximatedSideSize = Mathf.Max(1, (int)Mathf.Sqrt(totalNumOfBricks));
					if(numOfAddedBrick != 0 && numOfAddedBrick % approximatedSideSize == 0)
					{
						posZ = 0;
						posX = maxPosX + padding;
						maxPosX = 0;
					}
				}

				ProgressBox.current.CurrentCount = numOfAddedBrick;
			}

			ViewportsManager.Instance.CurrentViewport.zoomToFit();
		}
		else {
			Bucket newBucket = new Bucket();
			newBucket.IsCategory = false;
			newBucket.IsLoaded = true;
			newBucket.IsHavingColoredBricks = true;
			newBucket.IsUsingBrickCounting = true;
			string newBucketName = setNumber + " " + setDesc;
			while(true) {
				if(BucketLibrary.Instance.isNewPaletteName(newBucketName))
				{
					break;
				}
				else {
					newBucketName += "_";
				}
			}
			newBucket.BucketName = newBucketName;
			for(int i=0; i<partList.Count; ++i) {
				BucketItem bucketItem = partList[i];
				newBucket.addItem(bucketItem, false, true);
			}
			BucketLibrary.Instance.addPalette(newBucket);
			BucketLibrary.Instance.CurrentPalette = newBucket;
			BucketLibrary.Instance.ReloadPalette();
		}

        ProgressBox.current.Complete();

        ImportLegoSetResultWindow resultWindow = ImportLegoSetResultWindow.Instantiate();
        resultWindow.initContents(setNumber, errorPartList);
    }

	public bool IsOnOpenOrLoadingModel
	{
		get { return !m_isOpenOrLoadModelIsCompleted; }
	}

    private void OnEditingSubModelChanged() {
        if (SubModelEditingManager.Instance.EditingPart == null) {
            LDrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
            if (AssemblyManager.Instance.EditingPart != null) {
	            foreach (LDrawPart key in LDrawPartToDrawableElementDic.Keys) {
		            if (key == AssemblyManager.Instance.EditingPart) {
		                LDrawPartToDrawableElementDic = LDrawPartToDrawableElementDic[key].subPartToDEMap;
		                break;
		            }
		        }
				foreach (LDrawPart key in ldrawPartToDrawableElementDicForFile.Keys) {
					DrawableElement de = ldrawPartToDrawableElementDicForFile[key];
                    if (de == null) {
                        continue;
                    }
					if (key == AssemblyManager.Instance.EditingPart) {
						de.UpdateEnableState(DrawableElement.DrawableElementStateT.Enable, null);
					}
					else {
						de.UpdateEnableState(DrawableElement.DrawableElementStateT.Disable, null);
					}
				}
			}
			else {
				foreach (DrawableElement de in LDrawPartToDrawableElementDic.Values) {
					de.UpdateEnableState(DrawableElement.DrawableElementStateT.Enable, null);
				}
			}
        }
        else {
            List<LDrawPart> editingPartHList = SubModelEditingManager.Instance.EditingPartHList;
            if (editingPartHList != null) {
                Dictionary<LDrawPart, DrawableElement> currentDicToSearch = ldrawPartToDrawableElementDicForFile;
                for (int i = 0; i < editingPartHList.Count; ++i) {
	                foreach (LDrawPart key in currentDicToSearch.Keys) {
		                if (key == editingPartHList[i]) {
			                DrawableElement existingDE = currentDicToSearch[key];
			                currentDicToSearch = existingDE.subPartToDEMap;
			                break;
		                }
	                }
	                LDrawPartToDrawableElementDic = currentDicToSearch;
                }

                if (AssemblyManager.Instance.EditingPart != null) {
	                foreach (LDrawPart key in LDrawPartToDrawableElementDic.Keys) {
		                if (key == AssemblyManager.Instance.EditingPart) {
			                LDrawPartToDrawableElementDic = LDrawPartToDrawableElementDic[key].subPartToDEMap;
			                break;
		                }
	                }
                }
            }

            foreach (LDrawPart key in ldrawPartToDrawableElementDicForFile.Keys) {
                DrawableElement de = ldrawPartToDrawableElementDicForFile[key];
                if (de == null) {
                    continue;
                }
                if (key == editingPartHList[0]) {
                    de.UpdateEnableState(DrawableElement.DrawableElementStateT.Enable, editingPartHList);
                }
                else {
                    de.UpdateEnableState(DrawableElement.DrawableElementStateT.Disable, null);
                }
            }
        }
    }
    
    private bool m_isFirstUpdate = true;
    private bool m_isOpenOrLoadModelIsCompleted = true;
    void Update() {
        m_timeFromStart = Time.time;
        
	    if (m_isFirstUpdate) {
			m_isFirstUpdate = false;
			StartCoroutine("openFileCoroutine");
		}

        Preferences.Instance.checkFullScreen();

        if (!messageCoroutineStarted && filesFromMessage.Count > 0) {
            StartCoroutine("openFileFromMessageCoroutine");
        }
        
        if(waitingPartToAddList.Count != 0)
        {
            if (ProgressBox.current == null) {
                ProgressBox.Instance(false, false);
                m_loadCompletedPartsCount = 0;
            }
	        int total = m_loadCompletedPartsCount;
	        int current = m_loadCompletedPartsCount;
	        int renderCurrent = m_loadCompletedPartsCount;
	        int renderTotal = m_loadCompletedPartsCount;

	        tempList.Clear();
			if(waitingPartToAddList.Count > 200)
			{
				tempList.AddRange(waitingPartToAddList.GetRange(0, 200));
				waitingPartToAddList.RemoveRange(0, 200);
			}
			else
			{
				tempList.AddRange(waitingPartToAddList);
				waitingPartToAddList.Clear();
			}

	        total += waitingPartToAddList.Count;
	        renderTotal += waitingPartToAddList.Count;

			for (int j = 0; j < tempList.Count; j++)
			{
				if (addPart(tempList[j]))
				{
					if (ProgressBox.current != null)
					{
						int subPartCount = tempList[j].Model.TotalBricks;
						m_loadCompletedPartsCount += subPartCount;
						current += subPartCount;
						total += subPartCount;
						renderTotal += subPartCount;
						renderCurrent += subPartCount;
					}
				}
				else if(ProgressBox.current != null)
				{
					if (ModelLibrary.Instance.isModelLoaded(tempList[j].PartName, false))
					{
						int loadedCount;
						int loadingCount;
						tempList[j].Model.GetLoadProgress(out loadedCount, out loadingCount);
						total += loadedCount;
						current += loadingCount;
						renderTotal += loadedCount;
					}
					else
					{
						total += 1;
						renderTotal += 1;
					}
				}
			}

			if (ProgressBox.current != null)
			{
				if (total > current)
				{
					ProgressBox.current.TotalCount = total;
					ProgressBox.current.CurrentCount = current;
					ProgressBox.current.Text = "Loading parts...";
				}
				else
				{
					ProgressBox.current.TotalCount = renderTotal;
					ProgressBox.current.CurrentCount = renderCurrent;
					ProgressBox.current.Text = "Rendering parts...";
				}
			}

			if (waitingPartToAddList.Count == 0)
			{
				m_loadCompletedPartsCount = 0;
                m_isOnPreparingOpenLDrawFile = false;
                if (ProgressBox.current != null)
				{
					ProgressBox.current.Complete();
				}
			}
			else {
				if(!m_isOpenOrLoadModelIsCompleted) {
					if(m_modelBounds.size.x > 0 && BelleMex.Instance.onLoadingModelBoundsUpdated != null) 
					{
						BelleMex.Instance.onLoadingModelBoundsUpdated(m_modelBounds);
					}
				}
			}
	    }

        if(m_isOpenOrLoadModelIsCompleted == false
		   && waitingPartToAddList.Count == 0
           && m_isOnPreparingOpenLDrawFile == false) 
        {
            m_isOpenOrLoadModelIsCompleted = true;
            m_loadCompletedPartsCount = 0;
			if(ProgressBox.current != null) {
				ProgressBox.current.Complete();
			}
            OnEditingSubModelChanged();

            if(BelleMex.Instance.LoadedFile != null)
			{
            	BelleMex.Instance.NotifyCompleteOpenModel();
			}

            StartCoroutine(OnAfterCompleteOpenModelCo());

			if(RenderManager.Instance.IsQueuePausedByFileLoad)
			{
				RenderManager.Instance.IsQueuePausedByFileLoad = false;
				RenderManager.Instance.CheckAndResume_PauseQueueBy();
			}
        }

        if (ProgressBox.current != null && ProgressBox.current.IsAborted) {
            if (m_isOnPreparingOpenLDrawFile 
				|| m_isOpenOrLoadModelIsCompleted == false) {
	            m_isOpenOrLoadModelIsCompleted = true;
	            waitingPartToAddList.Clear();

	            try
	            {
		            Tabbar_TabItem tabItemToClose = Tabbar.Current.OpenedTabMap[
			            TabbarManager.Instance.OpenedLDrawFileList[
				            TabbarManager.Instance.OpenedLDrawFileList.Count - 1]];

		            for (int i = 0; i < abortGameObjectList.Count; ++i)
		            {
			            GameObject.Destroy(abortGameObjectList[i]);
		            }
		            abortGameObjectList.Clear();
					tabItemToClose.close(true);
	            }
	            catch
	            {
	            	
	            }
	            
				ProgressBox.current.Complete();
				m_loadCompletedPartsCount = 0;
				m_isOnPreparingOpenLDrawFile = false;
				BelleMex.Instance.CancelFileOpen();
            }
        }

        if (!m_isNeedOpenOrReLoadActiveModel && !m_isNeedReLoad) {
            return;
        }
        
        m_isOpenOrLoadModelIsCompleted = false;
        
        m_isNeedOpenOrReLoadActiveModel = false;
        m_isOnPreparingOpenLDrawFile = false;

        ProgressBox.Instance(!m_isNeedReLoad, true);
        if (m_isNeedReLoad) {
            ProgressBox.current.Text = "Adjusting polygons...";
        }
        else {
            ProgressBox.current.Text = "Parsing a file...";
        }

        m_isNeedReLoad = false;

        SelectionManager.Instance.clearSelection();

        if (transform.childCount != 0) {
            // destroy old model
            NGUITools.DestroyChildren(transform);
            Current.LDrawPartToDrawableElementDic.Clear();
        }

        if (BelleMex.Instance.LoadedFile != null) {
			if(!RenderManager.Instance.IsQueuePausedByFileLoad)
			{
				RenderManager.Instance.PauseQueueByFileLoad();
			}

            foreach (LDrawStep step in BelleMex.Instance.LoadedFile.ActiveModel.Steps) {
                OnAddPrimitives(step.SubPrimitives);
            }
        }
    }

    private IEnumerator OnAfterCompleteOpenModelCo()
    {
        yield return null;
        yield return null;

        CheckUseCollision();
    }

    public void CheckUseCollision()
    {
		foreach (KeyValuePair<LDrawPart, DrawableElement> dicItem in ldrawPartToDrawableElementDic) {
            dicItem.Value.CheckUseCollisionRecursively(null);
        }
    }

    void OnAddPrimitive(LDrawPrimitive primitive) {
        if (primitive is LDrawPart) {
            addPart(primitive as LDrawPart);
        }
    }

    void OnRemovePrimitive(LDrawStep step, LDrawPrimitive primitive) {
        if (!(primitive is LDrawPart)) {
            return;
        }

        LDrawPart part = primitive as LDrawPart;
        if (step.ParentModel.IsRenderedAsSubModel && step.ParentModel != BelleMex.Instance.LoadedFile.ActiveModel ) {
            if (onRemovedPart != null && m_isOpenOrLoadModelIsCompleted && SubModelEditingManager.Instance.EditingPart != null) {
                onRemovedPart(step, (primitive as LDrawPart));
            }
            return;
        }

		DrawableElement de = null;
		if (ldrawPartToDrawableElementDic.TryGetValue(part, out de))
		{
			GameObject.Destroy(de.gameObject);
			if (SubModelEditingManager.Instance.EditingPart == null) {
				ldrawPartToDrawableElementDic.Remove(part);
			}
		}

		if (onRemovedPart != null) {
            onRemovedPart(step, part);
        }
    }

    // Default to false. To hide the ground
    private bool isHideGround = false;

    public bool IsHidedGround {
        get { return Preferences.Instance.BasePlate.IsHidden; }
        set {
            if (isHideGround != value) {
                isHideGround = value;
                Preferences.Instance.BasePlate.IsHidden = isHideGround;
                hideGround();
            }
        }
    }

	private bool m_isModeChange = false;
    private void hideGround() {
        if (isHideGround) {
            GameObject.Find("BasePlatePlane").GetComponent<MeshRenderer>().enabled = false;
        }
        else {
            GameObject.Find("BasePlatePlane").GetComponent<MeshRenderer>().enabled = true;
        }
    }

	private bool IsGoingToLaunchPather = false;
	private bool isAllowQuit = false;

	void OnApplicationQuit() {
		if (!isAllowQuit) {
			Application.CancelQuit();
			handApplicationExit();
			return;
		}

		Destroy (this.gameObject);

        #if UNITY_IOS
        #elif UNITY_ANDROID
        #else
            VersionInfoForClient vInfo = LocalRepository.Instance.getVersionInfo();
            if(vInfo != null)
            {
                EventTrackingHelper.Instance.reportLaunch("Quit: "+vInfo.version.ToString());
            }
            else {
                EventTrackingHelper.Instance.reportLaunch("Editor");
            }
        #endif

		Preferences.Instance.BelleMexConfig.IsCrashed = false;
		Preferences.Instance.SaveAll();
        BucketLibrary.Instance.writeFolderToLocal();

        if(CollaborationManager.current != null) {
            CollaborationManager.current.Close();
        }

        PriviNexManager.Instance.terminate();
        ModelLibrary.Instance.terminate();
        ColliderLibrary.Instance.terminate();
        BLBrickMetaInfoManager.Instacne.terminate();
#if UNITY_IOS
#elif UNITY_ANDROID
#else
        EventTrackingHelper.Instance.terminate();
#endif
        RenderManager.Instance.terminate();

        Debug.Log("Quit");
        string[] autoSaveFilePaths = Directory.Exists(StudioPathInfoManager.AutoSaveModelDirectory) ? Directory.GetFiles(StudioPathInfoManager.AutoSaveModelDirectory, "*.ldr") : new string[0];
        foreach(string filePath in autoSaveFilePaths) {
            try {
                File.Delete(filePath);
            }
            catch {
                
            }
        }
    }
    
    #region Mouse stuff
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
    private static extern System.IntPtr GetActiveWindow();

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SwitchToThisWindow")]
    private static extern void SwitchToThisWindow(System.IntPtr hWnd, bool fAltTab);

	public static void SwitchToThisWindow() {
		#if UNITY_IOS
#elif UNITY_ANDROID
#else
		if (Application.platform == RuntimePlatform.OSXEditor ||
		          Application.platform == RuntimePlatform.OSXPlayer) {
			string appleScript = 
				@"tell application ""System Events""
				tell process ""Studio""
				set frontmost to true
				end tell
				end tell";
			System.Diagnostics.Process foregroundProcess = new System.Diagnostics.Process();
			foregroundProcess.StartInfo.FileName = "/usr/bin/osascript";
			foregroundProcess.StartInfo.Arguments = "-e '" + appleScript + "'";
			foregroundProcess.Start();
		}
		else {
			SwitchToThisWindow(GetActiveWindow(), true);
		}
		#endif
	}
    #endregion

	public static bool IsFocused { get; set; }

    #region Coroutines
    void Awake() {
		mainThread = System.Threading.Thread.CurrentThread;

        if (BelleMex.Instance.LoadedFile != null) {
	        Current = this;
			m_isModeChange = true;
			return;
        }

        try {
            Preferences.Instance.LoadAll();

            #if UNITY_IOS
#elif UNITY_ANDROID
#else
            EventTrackingHelper eHelper = EventTrackingHelper.Instance;
	        #endif


			if (Application.platform != RuntimePlatform.OSXEditor
				&& Application.platform != RuntimePlatform.WindowsEditor) {
			    Preferences.Instance.BelleMexConfig.IsCrashed = true;
		    }
		    Preferences.Instance.BelleMexConfig = Preferences.Instance.BelleMexConfig;
		}
		catch (System.Exception ex) {
			Debug.LogException(ex);
		}

        Current = this;

        for (int iterate = 0; iterate < 30; ++iterate) {
	        try {
		        string patchInfoFilePath = getAppFolderPath() + "patcherUpdate.zip";
		        if (File.Exists(patchInfoFilePath)) {
			        string appFolderPath = getAppFolderPath();
			        Ionic.Zip.ZipFile zFile = new Ionic.Zip.ZipFile(patchInfoFilePath);
			        foreach (Ionic.Zip.ZipEntry ent in zFile) {
				        string entryPath = Path.GetFullPath(appFolderPath + ent.FileName);
				        if (!entryPath.StartsWith(appFolderPath, System.StringComparison.Ordinal)) {
					        continue;
				        }
				        string fileFolder = Path.GetDirectoryName(entryPath);
				        if (!Directory.Exists(fileFolder)) {
					        Directory.CreateDirectory(fileFolder);
				        }
				        if (ent.IsDirectory) { continue; }

				        FileStream writer = new FileStream(entryPath,
				                                           FileMode.Create, FileAccess.ReadWrite);
				        ent.Extract(writer);
				        writer.Close();
			        }
			        zFile.Dispose();

			        Thread.Sleep(1000);
					File.Delete(patchInfoFilePath);
					
					StudioLauncherLib.changePermissionOfExecutable();
		        }

		        break;
	        }
			catch (Ionic.Zip.ZipException) {
				Thread.Sleep(100);
			}
	        catch (System.Exception ) {
		        break;
	        }
        }

		try
		{
			 StudioLauncherLib.changePermissionOfExecutable();
		}
		catch {}
		
        SwitchToThisWindow();
        
        VersionInfoForClient vInfo = LocalRepository.Instance.getVersionInfo();
        
        if(!EventTrackingHelper.Instance.IsReportLaunch)
        {
            EventTrackingHelper.Instance.IsReportLaunch = true;
            if(vInfo != null)
            {
                EventTrackingHelper.Instance.reportLaunch("Start: "+vInfo.version.ToString().Trim()+", CategoryType: "+Preferences.Instance.BelleMexConfig.BuildingPaletteMode+", PaletteName: "+Preferences.Instance.BelleMexConfig.DefaultPalette);
            }
            else {
                EventTrackingHelper.Instance.reportLaunch("Editor");
            }
        }

		if (Application.platform == RuntimePlatform.OSXEditor ||
                        Application.platform == RuntimePlatform.WindowsEditor ||
                        ColladaExporter.IS_FOR_CATALOG) {
			isReadyToShowWelcomeScreen = true;
			return;
		}

        StudioLauncherLib.registerFileAssosiation();
        Dictionary<string, List<string>> argumentList = StudioLauncherLib.parseArguments();
        if (argumentList.ContainsKey("files")) {
            filesToOpen.AddRange(argumentList["files"]);
            waitToOpenFile = true;
        }
        if (argumentList.ContainsKey("skipupdate")) {
            waitToOpenFile = false; 
            isReadyToShowWelcomeScreen = true;
            return;
        }
        
        bool requestedExit = false;
        bool requestedUpdate = false;
        string versionString = string.Empty;
        
        VersionInfoForServer publishedVInfo = NetworkRepository.Instance.ReadVersionInfoSync();
        
        // No local version info. Means first launch.
        if (vInfo == null && publishedVInfo != null) {
            requestedExit = true;
        }
        else {
            if (publishedVInfo != null) {
                if(!publishedVInfo.isMyVersionIsValid(vInfo.version))
                {
                    requestedExit = (publishedVInfo.getNewVersionDates(vInfo.version).Count != 0);
                }
                else {
                    requestedUpdate = (publishedVInfo.getNewVersionDates(vInfo.version).Count != 0);
                    requestedExit = publishedVInfo.isHaveMandatory(vInfo.version);
                }
            }
        }
        
        if(requestedExit || requestedUpdate) {
            versionString = publishedVInfo.patchVersionList[publishedVInfo.patchVersionList.Count - 1].ToString();
        }
        
        if(requestedExit) {	
            string messageForRequest = "Studio " + versionString + " has been released and is required to run.";
            messageForRequest += "\r\n";
            messageForRequest += "Please update now to continue using the application.";

            UpdateCancelWindow updateCancelWindow = UpdateCancelWindow.Instantiate(messageForRequest, string.Empty);
            updateCancelWindow.CancelText = "Exit";
            updateCancelWindow.UpdateNowText = "Update";
            updateCancelWindow.onSubmit += launchPatcherAndExit;
            updateCancelWindow.onCancel += delegate {
                Application.Quit();
            };
        }
        else if(requestedUpdate) {
            string messageForRequest = "Studio " + versionString + " has been released.";
            messageForRequest += "\r\n";
            messageForRequest += "Would you like to update now?";

            UpdateCancelWindow updateCancelWindow = UpdateCancelWindow.Instantiate(messageForRequest, string.Empty);
            updateCancelWindow.onSubmit += launchPatcherAndExit;
            updateCancelWindow.onCancel += delegate {
                waitToOpenFile = false;
                StartStudio();
            };
        }
        else {
            waitToOpenFile = false;
            isReadyToShowWelcomeScreen = true;
        }
	}
	void StartStudio() {
		UICamera.selectedObject = null;
		if(Directory.Exists(StudioPathInfoManager.AutoSaveModelDirectory) && Preferences.Instance.BelleMexConfig.IsEnableAutoRecovery)
		{
			string[] autoSaveFilePaths = Directory.GetFiles(StudioPathInfoManager.AutoSaveModelDirectory, "*.ldr");
			if(autoSaveFilePaths.Length != 0) 
			{
				OkayWindow autoRecoveringNotificationWindow = OkayWindow.Instantiate("Studio has recovered model file(s).\nClick \"Okay\" to load them.", "Auto Recovering", false, null, 0);
				autoRecoveringNotificationWindow.onSubmit += delegate(bool isOkay) {
					if(!isOkay)
					{
						_StartStudioPreparation();
						return;
					}

					BelleMex.Instance.newEmptyModel();

					waitToOpenFile = false;
					filesToRecovery.AddRange(autoSaveFilePaths);
					StopCoroutine("openFileCoroutine");
					StartCoroutine("openFileCoroutine");
				};
			}
			else {
				_StartStudioPreparation();
			}
		}
		else {
			_StartStudioPreparation();
		}
	}

	void _StartStudioPreparation()
	{
        if(!m_isReadyToShowTutorialForTheFirstRun
		   && !Preferences.Instance.BelleMexConfig.DontShowAcceptNewSoftwareLicense_2_1_8)
        {
        	OkayWindow acceptNewSoftwareLicenseNotificationWindow = OkayWindow.Instantiate("Our Software License Agreement has been updated. We encourage you to take a few minutes to read and review this update. By continuing to use the software, you are confirming that you have read and accepted the changes.", "Update Notice of Software License Agreement", false,
			    "Review Update", 2);
			acceptNewSoftwareLicenseNotificationWindow.onSubmit += delegate(bool isOkay) {
				if(isOkay) {
					string acceptLicensePath = "file://" + StudioPathInfoManager.AppFolderPath + "Licenses/software license agreement.txt";
					if (Application.platform == RuntimePlatform.OSXEditor ||
                          Application.platform == RuntimePlatform.OSXPlayer) {
						acceptLicensePath = acceptLicensePath.Replace(" ", "%20");
					}
					Application.OpenURL(acceptLicensePath);
	            }
                Preferences.Instance.BelleMexConfig.DontShowAcceptNewSoftwareLicense_2_1_8 = true;
	            _StartStudio();
			};
        }
        else {
            Preferences.Instance.BelleMexConfig.DontShowAcceptNewSoftwareLicense_2_1_8 = true;
            _StartStudio();
        }
	}

	private void _StartStudio() 
	{
		#region Update duplicated contest pallet
		string contestPaletteName = "ADP palette";
		string lastPaletteName = Preferences.Instance.BelleMexConfig.DefaultPalette;
		string contestPaletteFilepath = StudioPathInfoManager.ContestPaletteDirectory + contestPaletteName;
		Bucket archivedContestPaletteBucket = null;
		if(Bucket.CheckShouldCopyFinishedContestToCustom(contestPaletteFilepath)) {
			archivedContestPaletteBucket = CopyContestPaletteToCustom(contestPaletteFilepath, contestPaletteName);
		}
		#endregion

		if(filesToOpen.Count == 0) {
	        if (Preferences.Instance.BelleMexConfig.ShowWelcomeScreenOnStart ||
	            m_isReadyToShowTutorialForTheFirstRun) {

				if(m_isReadyToShowTutorialForTheFirstRun) {
					StartCoroutine(StartTutorial_Co());
				}
				else {
					#region Update duplicated contest pallet
					if(archivedContestPaletteBucket != null) {
						if(archivedContestPaletteBucket != null && contestPaletteName.Equals(lastPaletteName)) {
							BucketLibrary.Instance.CurrentPalette = archivedContestPaletteBucket;
							BucketLibrary.Instance.ReloadPalette();
						}
						WelcomeScreen.Instantiate();
					}
					#endregion

					WelcomeScreen.Instantiate();
				}
	        }
	        else {
	            BelleMex.Instance.newEmptyModel();
	        }
		}
		else {
			BelleMex.Instance.newEmptyModel();
		}
	}

	private Bucket CopyContestPaletteToCustom(string filePath, string contestPaletteName) {
		string directoryName = StudioPathInfoManager.BucketFolderDirectory + "Folders/";
		string toRename = directoryName + contestPaletteName + " - archived";
		string renamed = toRename;

		int iterCount = 2;
		for(; File.Exists(renamed); ) {
			renamed = toRename + " " + iterCount++;
		}

		try {
			string[] lines = File.ReadAllLines(filePath);
			lines[0] = lines[0].Substring(1);
			File.WriteAllLines(renamed, lines);

			Bucket newBucket = new Bucket();
			newBucket.loadFromLocal(renamed);
			string newBucketName = renamed.Substring(renamed.LastIndexOf("/") + 1).Trim();
			newBucket.BucketName = newBucketName;
			newBucket.IsLoaded = true;
			newBucket.IsCategory = false;
			newBucket.CheckFileIsValid(renamed);
			BucketLibrary.Instance.addPalette(newBucket);

			Preferences.Instance.ContestConfig.SetFinishedContestCopied(filePath, true);

			return newBucket;
		}
		catch(System.Exception e) {
			Debug.Log(e);
		}
		return null;
	}

	IEnumerator StartTutorial_Co() {
		// ensure to start tutorial after WelcomeScreen
		yield return null;
		TutorialManager.Instance.StartTutorial();
	}

	private void launchPatcherAndExit() {
	    StudioLauncherLib.LaunchPatcher();
		IsGoingToLaunchPather = true;
	    Application.Quit();
	}

	private static string getAppFolderPath() {
		return System.IO.Path.GetFullPath(System.Environment.CurrentDirectory + "/");
	}

    IEnumerator openFileFromMessageCoroutine() {
        messageCoroutineStarted = true;

        while (filesToOpen.Count > 0) {
            yield return new WaitForSeconds(0.5f);
        }

        foreach (string filename in filesFromMessage) {
            filesToOpen.Add(filename);
        }
        filesFromMessage.Clear();

        StopCoroutine("openFileCoroutine");
        StartCoroutine("openFileCoroutine");

        messageCoroutineStarted = false;
    }

    IEnumerator openFileCoroutine() {
	    while (filesToRecovery.Count > 0)
	    {
			if (!waitToOpenFile && BelleMex.Instance.LoadedFile.ActiveModel.IsFullyLoaded) {
                yield return null;

				string filename = filesToRecovery[0];
				Debug.Log(filename);
				BelleMexWrapper.Instance.openModelByPath(filename, true);

				yield return null;

				filesToRecovery.RemoveAt(0);
			}
			else {
				yield return null;
			}
	    }

	    while (filesToOpen.Count > 0) {
            if (!waitToOpenFile && BelleMex.Instance.LoadedFile.ActiveModel.IsFullyLoaded) {
                yield return null;

                string filename = filesToOpen[0];
				Debug.Log(filename);
				BelleMexWrapper.Instance.openModelByPath(filename, false);

                yield return null;

                filesToOpen.RemoveAt(0);
            }
            else {
                yield return null;
            }
        }
	}

	public bool IsOnExitRoutine{ get; set; }

	public void handApplicationExit() {
		IsOnExitRoutine = true;
		StartCoroutine( ApplicationExitRoutine() );
	}

	private IEnumerator ApplicationExitRoutine()
	{
		GameObject gameObjectForOverlay = GameObject.Find("PanelForOverlay");
		if(gameObjectForOverlay != null) {
			for(int i=0; i<gameObjectForOverlay.transform.childCount; ++i) {
				GameObject.Destroy(gameObjectForOverlay.transform.GetChild(i).gameObject);
			}
		}
		gameObjectForOverlay = GameObject.Find("PanelForOverlayDepth1");
		if(gameObjectForOverlay != null) {
			for(int i=0; i<gameObjectForOverlay.transform.childCount; ++i) {
				GameObject.Destroy(gameObjectForOverlay.transform.GetChild(i).gameObject);
			}
		}

		Dictionary<LDrawFile, Tabbar_TabItem> openedTabMap = Tabbar.Current.OpenedTabMap;
		List<LDrawFile> opendLDrawFileList = TabbarManager.Instance.OpenedLDrawFileList;
		LDrawFile prevFile = null;
		LDrawFile targetFile = null;
		while(opendLDrawFileList.Count != 0 && IsOnExitRoutine)
		{
			targetFile = opendLDrawFileList[opendLDrawFileList.Count - 1];
			if(opendLDrawFileList.Count == 1 && !targetFile.IsModified)
			{
				break;
			}

			if(prevFile != null && targetFile == prevFile) {
				yield return null;
				continue;
			}

			if(!targetFile.IsModified) {
				opendLDrawFileList.Remove(targetFile);
			}
			else {
				openedTabMap[targetFile].OnClick();
				yield return null;

				openedTabMap[targetFile].close(false);
			}

			prevFile = targetFile;
			yield return null;
		}

		if(!IsOnExitRoutine) {
			yield break;
		}
		
		if (socketForFileOpen != null)
		{
			socketForFileOpen.Close();
			socketForFileOpen = null;
		}
		yield return null;

		if(Preferences.Instance.NPSConfig.IsShowInvitationDialog && !IsGoingToLaunchPather)
		{
			NPSSurveyInvitationWindow exitNPSInvitationWindow = NPSSurveyInvitationWindow.Instantiate(0);
			exitNPSInvitationWindow.onSubmit += delegate(bool isOkay) {
				if (isOkay) {
					Application.OpenURL(PriviNexManager.Instance.IsLoggedIn ? Preferences.Instance.NPSConfig.URL_LogIn : Preferences.Instance.NPSConfig.URL_LogOut);
					Preferences.Instance.NPSConfig.UpdateSurveyingDateTime();
				}

				isAllowQuit = true;
				Application.Quit();
			};
			exitNPSInvitationWindow.onCancel += delegate {
				isAllowQuit = true;
				Application.Quit();
			};
		}
		else {
			isAllowQuit = true;
			Application.Quit();
		}
	}

	void HandleMaxFrameRateChanged()
	{
		OnApplicationFocus_static(true, false);
	}

	public void OnApplicationFocus(bool isFocused){
		OnApplicationFocus_static(isFocused);
	}

	public static float TimeFromStart
	{
		get {
			if(Current == null) {
				return 0.0f;
			}
			return Current.m_timeFromStart;
		}
	}

	private float m_timeFromStart;

    public static void OnApplicationFocus_static(bool isFocused, bool updateCustomParts = true) {
        UICamera.ignoreAllEvents = !isFocused;
        IsFocused = isFocused;
        QualitySettings.vSyncCount = 0;
		#if UNITY_IOS
        Application.targetFrameRate = Preferences.Instance.Appearance.UseMaxFrameRate60 ? 60 : 30;
#elif UNITY_ANDROID
        Application.targetFrameRate = Preferences.Instance.Appearance.UseMaxFrameRate60 ? 60 : 30;
#else
        if (Application.platform == RuntimePlatform.OSXEditor) {
            Application.targetFrameRate = Preferences.Instance.Appearance.UseMaxFrameRate60 ? 60 : 30;
        }
        else {
            //no events, need 8fps to get CollaborationEventQueue
            if (!isFocused
                     && (CollaborationManager.current == null || !CollaborationManager.current.isConnected)) {
                Application.targetFrameRate = 8;
            }
            else {
                Application.targetFrameRate = Preferences.Instance.Appearance.UseMaxFrameRate60 ? 60 : 30;
            }
        }
        #endif

		if(updateCustomParts)
		{
			LDrawPathLibrary.Instance.LoadCustomParts();
			if (isFocused && BucketLibrary.Instance.CustomParts != null) {
				BucketLibrary.Instance.LoadCustomPartsPalette();
				if(BucketLibrary.Instance.CurrentPalette == BucketLibrary.Instance.CustomParts) {
					BucketLibrary.Instance.ReloadPalette();
				}
				ConnectivityLibrary.Instance.LoadCustomConnectivity();
				ColliderLibrary.Instance.ReadCustomCollider();
			}
		}
    }

    #endregion
}
