/*
 * Keeps a scene-side copy of the active LDraw model. For each LDrawPart it instantiates a part
 * prefab, draws it through an Ins_DrawableElement, records the pair in a dictionary and grows one
 * overall model bounds. Parts arrive through BelleMex events that Start subscribes to. Parts whose
 * models are not optimized yet are queued in waitingPartToAddList, and Update drains that queue at
 * most 100 per frame while feeding a ProgressBox, then raises onCompleteOpenModel. Opening a file
 * or changing rendering quality only sets flags, and the next Update re-queues every part of the
 * active model. On macOS a loopback TCP listener receives quoted file paths that coroutines open
 * one at a time, and quitting is held back until modified tabs have been offered for saving.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class Ins_GameWorldForRenderStepPreview : MonoBehaviour
{
	public delegate void LDrawPartDelegate( LDrawPart part );
	public delegate void LDrawStepLDrawPartDelegate( LDrawStep step, LDrawPart part );
	public delegate void VoidDelegate();
	/// <summary>
	/// Raised after a part is drawn, but only once no load is in progress; it is also raised for
	/// parts of a submodel shown inside another model, and then only while a submodel or assembly
	/// is being edited.
	/// </summary>
	public LDrawPartDelegate onAddedPart;
	/// <summary>
	/// Raised by OnRemovePrimitive whether or not a drawable existed for the removed part, except
	/// for submodel parts outside submodel or assembly editing.
	/// </summary>
	public LDrawStepLDrawPartDelegate onRemovedPart;

	/// <summary>
	/// Loaded from Resources "Part" on first use if unset; addPart expects it to carry an
	/// Ins_DrawableElement and children named face, coloredFace and edge.
	/// </summary>
	public GameObject partPrefab;

	/// <summary>
	/// Used only in Awake on non-macOS platforms, to bring the window to the front.
	/// </summary>
	[DllImport("user32.dll")]
	private static extern System.IntPtr GetActiveWindow();

	[DllImport("user32.dll")]
	private static extern void SwitchToThisWindow(System.IntPtr hWnd, bool fAltTab);


	/// <summary>
	/// Set in Awake, so the most recently awakened instance is the one reachable statically.
	/// </summary>
	static public Ins_GameWorldForRenderStepPreview Current = null;

	/// <summary>
	/// 파일에 불러온 LDrawPart, Ins_DrawableElement 쌍이 각각 저장되어 있다. 
	/// </summary>
	private Dictionary<LDrawPart, Ins_DrawableElement> ldrawPartToDrawableElementDicForFile = null;
	
	/// <summary>
	/// 실제 조작할 때는 이 Dictionary를 이용한다. 
	/// </summary>
	private Dictionary<LDrawPart, Ins_DrawableElement> ldrawPartToDrawableElementDic = null;

	/// <summary>
	/// Both fields start as the same dictionary instance, so changes through
	/// LDrawPartToDrawableElementDic reach the file dictionary until the setter swaps in another
	/// one. A zero bounds size marks "no part encapsulated yet" for addPart.
	/// </summary>
	private Ins_GameWorldForRenderStepPreview( )
	{
		this.ldrawPartToDrawableElementDicForFile = new Dictionary<LDrawPart, Ins_DrawableElement> ( );
		this.ldrawPartToDrawableElementDic = this.ldrawPartToDrawableElementDicForFile;


		m_modelBounds.size = Vector3.zero;
	}

	/// <summary>
	/// The setter lets callers swap in another dictionary; HandlePrepareOpenLDrawFile,
	/// HandleCloseAll and HandleOpenLdrawFile put the file dictionary back.
	/// </summary>
	public Dictionary<LDrawPart, Ins_DrawableElement> LDrawPartToDrawableElementDic
	{
		get
		{
			return this.ldrawPartToDrawableElementDic;
		}

		set
		{
			this.ldrawPartToDrawableElementDic = value;
		}
	}


	/// <summary>
	/// Only drawables in the currently selected dictionary are told about the new step.
	/// </summary>
	public void HandleCurrentStepChanged( LDrawStep currentStep )
	{
		foreach ( Ins_DrawableElement drawable in this.ldrawPartToDrawableElementDic.Values )
		{
			drawable.HandleCurrentStepChanged( currentStep, true );
		}
	}

	/// <summary>
	/// Only LDrawPart entries are queued; other primitive types are dropped, and nothing is drawn
	/// until Update drains the queue.
	/// </summary>
	public void OnAddPrimitives( System.Collections.Generic.ICollection < LDrawPrimitive > primitiveList )
	{
		foreach ( LDrawPrimitive primitive in primitiveList )
		{
			if ( primitive is LDrawPart )
			{
				waitingPartToAddList.Add( primitive as LDrawPart );
			}
		}
	}
	
	/// <summary>
	/// Returns the new GameObject, or null when the part is not drawn now: it has no parent step,
	/// it belongs to a submodel rendered inside another model, or its model is not optimized yet
	/// and it was queued again.
	/// </summary>
	public GameObject addPart( LDrawPart part )
	{
		if ( part.ParentStep  == null ) return null;

		// Parts of a submodel that is rendered as a submodel and is not the active model get no
		// GameObject here; listeners still hear of them during submodel or assembly editing after
		// loading completes.
		if ( part.ParentStep.ParentModel.IsRenderedAsSubModel && part.ParentStep.ParentModel != BelleMex.Instance.LoadedFile.ActiveModel )
		{
			if ( this.onAddedPart != null && m_isOpenOrLoadModelIsCompleted && SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly )
				this.onAddedPart( part );

			return null;
		}


		// A part waits if its own model is not optimized, or if it is a modified flexible or
		// assembly brick whose original file is not optimized. Update retries queued parts through
		// this method, so a part keeps cycling through the queue until its model is ready.
		if( !ModelLibrary.Instance.isModelOptimized( part.PartName ) || ( part.Model != null && part.Model.IsModifiedFlexibleOrAssemblyBrick && !ModelLibrary.Instance.isModelOptimized( part.Model.OriginalFilename ) ) )
		{
			waitingPartToAddList.Add( part );
			return null;
		}

		// A missing model is replaced by an empty parsed model, so draw and the Bounds read below
		// have something to work on.
		if( part.Model == null )
		{
			part.Model = new LDrawModel();
			part.Model.IsParsed = true;
		}

		GameObject go = null ;
	
		if ( partPrefab == null )
			partPrefab = Resources.Load( "Part" ) as GameObject;
		
		go = GameObject.Instantiate( partPrefab ) as GameObject ;
		// The object is named from part name and colour code; for example, part name P and colour
		// code 4 give "P_4".
		go.name = part.PartName + "_" + part.ColorCode;
		go.transform.SetParent( transform ) ;
		
		Ins_DrawableElement drawableElement = go.GetComponent( typeof( Ins_DrawableElement ) ) as Ins_DrawableElement;
		drawableElement.IsForStepEditor = false;
		drawableElement.draw( part, part.ColorCode, go.transform.Find( "face" ), go.transform.Find( "coloredFace" ), go.transform.Find( "edge" ), true,false );

		drawableElement.OnUpdatePartTransform( );

		// Dictionary.Add throws on a duplicate key, so a part must not be added again while it is
		// still in the dictionary.
		this.ldrawPartToDrawableElementDic.Add( part, drawableElement );

		if ( this.onAddedPart != null && m_isOpenOrLoadModelIsCompleted )
			this.onAddedPart( part );

		// Raising the selection event again lets the newly created drawable show the selected
		// state.
		if ( part.IsSelected )
		{
			if ( part.onSelectionStateChanged != null )
			{
				part.onSelectionStateChanged( part );
			}

		}

		// Only the model's min and max corners are transformed, and the new box spans their
		// images. For example, min (0,0,0) and max (20,24,20) under a pure translation of
		// (100,0,0) give a box from (100,0,0) to (120,24,20).
		var partBounds = part.Model.Bounds;

		var boundsForNewPart = new Bounds( part.TransformMatrix.MultiplyPoint( partBounds.min ), Vector3.zero );
		boundsForNewPart.Encapsulate( part.TransformMatrix.MultiplyPoint( partBounds.max ) );

		// A zero x size means empty. The first part replaces the bounds instead of encapsulating,
		// so the world origin is not pulled into the box.
		if ( m_modelBounds.size.x == 0 )
		{
			m_modelBounds = boundsForNewPart;
		}
		else
		{
			this.m_modelBounds.Encapsulate( boundsForNewPart );
		}
		return go ;
	}
	
	/// <summary>
	/// Clears and reselects the file dictionary and marks preparation. While the flag is set,
	/// Update will not report completion, even if the queue empties.
	/// </summary>
	private void HandlePrepareOpenLDrawFile( )
	{
		this.ldrawPartToDrawableElementDicForFile.Clear( );
		this.ldrawPartToDrawableElementDic = this.ldrawPartToDrawableElementDicForFile;

		m_isOnPreparingOpenLDrawFile = true;
		ProgressBox.Instance( ! m_isNeedReLoad, true );
		ProgressBox.current.Text = "Parsing a file...";
	}

	/// <summary>
	/// Tears down every drawn part, resets the dictionaries and progress counter, and ends any
	/// preparation state.
	/// </summary>
	private void HandleCloseAll( )
	{
		if ( transform.childCount != 0 )
		{
			// Destroy is deferred to the end of the frame, so childCount does not shrink during
			// the loop and every child is visited.
			for ( int i = 0 ; i < transform.childCount ; i++ )
			{
				Destroy( transform.GetChild( i ).gameObject );
			}

			// Clears whichever dictionary is current before the file dictionary is restored below.
			this.LDrawPartToDrawableElementDic.Clear( );
		}

		this.ldrawPartToDrawableElementDicForFile.Clear( );
		this.ldrawPartToDrawableElementDic = this.ldrawPartToDrawableElementDicForFile;

		m_loadCompletedPartsCount = 0;

		m_isOnPreparingOpenLDrawFile = false;
	}


	/// <summary>
	/// Every subscription here has a matching removal in OnDestroy; keep the two lists in step.
	/// </summary>
	private void initEventHandler( )
	{

		Preferences.Instance.Appearance.onBackGroundColorChanged += OnViewportBackgroundColorChanged;
		Preferences.Instance.Appearance.onBrickRenderingQualityChanged += OnRenderingQualityChanged;

		BelleMex.Instance.onAddPrimitivie += OnAddPrimitive;
		BelleMex.Instance.onAddPrimitives += OnAddPrimitives;
		BelleMex.Instance.onRemovePrimitivie += OnRemovePrimitive;

		BelleMex.Instance.onOpenLDrawFile += HandleOpenLdrawFile;
		BelleMex.Instance.onActiveModelChanged += OnActiveModelChanged;

		BelleMex.Instance.onPrepareOpenLDrawFile += HandlePrepareOpenLDrawFile;

		BelleMex.Instance.onCloseAll += HandleCloseAll;

		BelleMex.Instance.onProgressChanged += OnSutdioProgressChanged;
	}

	/// <summary>
	/// Undoes the ambient intensity set in Start, unsubscribes the handlers added in
	/// initEventHandler and closes the listening socket.
	/// </summary>
	private void OnDestroy( )
	{
		RenderSettings.ambientIntensity = 0f;

		Preferences.Instance.Appearance.onBackGroundColorChanged -= OnViewportBackgroundColorChanged;
		Preferences.Instance.Appearance.onBrickRenderingQualityChanged -= OnRenderingQualityChanged;

		BelleMex.Instance.onAddPrimitivie -= OnAddPrimitive;
		BelleMex.Instance.onAddPrimitives -= OnAddPrimitives;
		BelleMex.Instance.onRemovePrimitivie -= OnRemovePrimitive;

		BelleMex.Instance.onOpenLDrawFile -= HandleOpenLdrawFile;
		BelleMex.Instance.onActiveModelChanged -= OnActiveModelChanged;
		BelleMex.Instance.onPrepareOpenLDrawFile -= HandlePrepareOpenLDrawFile;

		BelleMex.Instance.onCloseAll -= HandleCloseAll;

		BelleMex.Instance.onProgressChanged -= OnSutdioProgressChanged;

		if ( this.socketForFileOpen != null )
		{
			this.socketForFileOpen.Close();
			this.socketForFileOpen = null;
		}
	}

	/// <summary>
	/// Copies studio progress into the open ProgressBox; does nothing when none is shown.
	/// </summary>
	private void OnSutdioProgressChanged(string text, long currentCount, long totalCount)
	{
		if (ProgressBox.current != null)
		{
			ProgressBox.current.CurrentCount = currentCount;
			ProgressBox.current.TotalCount = totalCount;
			ProgressBox.current.Text = text;
		}
	}
	
	// LDrawFile.ActiveModel이 바뀔 때 호출된다.
	private void OnActiveModelChanged( )
	{ 
		// The CMYK flag is refreshed from the page setup before any part is drawn below.
		if(Ins_InsData.Current!=null){
			Ins_DrawableElement.UseCMYKColor = Ins_InsData.Current.PageSetupData.UseCMYKColorTable;
		}

		SelectionManager.Instance.clearSelection( );

		if ( transform.childCount != 0 )
		{
			foreach ( KeyValuePair<LDrawPart, Ins_DrawableElement> pair in this.LDrawPartToDrawableElementDic )
			{
				// DestroyImmediate removes the objects at once, so they are gone before the same
				// call adds the new parts.
				DestroyImmediate( pair.Value.gameObject );
			}

			this.LDrawPartToDrawableElementDic.Clear( );
		}

		// Clearing the flag and queue means this rebuild runs here, synchronously, instead of in
		// Update; addPart still re-queues parts whose models are not ready.
		m_isNeedOpenOrReLoadActiveModel = false;
		this.waitingPartToAddList.Clear( );

		m_modelBounds.size = Vector3.zero;

		// Every part in every step of the new active model is either drawn now or queued by
		// addPart.
		foreach ( LDrawStep step in BelleMex.Instance.LoadedFile.ActiveModel.Steps )
		{
			foreach( LDrawPrimitive subPrimitive in step.SubPrimitives )
			{
				if ( ! ( subPrimitive is LDrawPart ) ) continue;

				this.addPart( subPrimitive as LDrawPart );
			}
		}
		
	}
	
	/// <summary>
	/// Builds nothing itself: it resets the file dictionary and bounds and sets
	/// m_isNeedOpenOrReLoadActiveModel, so the next Update queues the active model's parts.
	/// </summary>
	private void HandleOpenLdrawFile()
	{

		if(Ins_InsData.Current!=null){
			Ins_DrawableElement.UseCMYKColor = Ins_InsData.Current.PageSetupData.UseCMYKColorTable;
		}

		this.ldrawPartToDrawableElementDicForFile.Clear( );
		this.LDrawPartToDrawableElementDic = this.ldrawPartToDrawableElementDicForFile;

		m_isNeedOpenOrReLoadActiveModel = true;
		this.waitingPartToAddList.Clear( );
		m_modelBounds.size = Vector3.zero;

		// The loaded file is added to the tab list once; currentOpeningLDrawFile is set only when
		// it is newly added.
		if ( !TabbarManager.Instance.tabbedLDrawFileList.Contains( BelleMex.Instance.LoadedFile ) )
		{
			TabbarManager.Instance.tabbedLDrawFileList.Add( BelleMex.Instance.LoadedFile );

			TabbarManager.Instance.currentOpeningLDrawFile = BelleMex.Instance.LoadedFile;
		}
		
	}
	
	/// <summary>
	/// The same quality index drives both QualitySettings and the path library mode. Clearing the
	/// model library and nulling every part's Model forces all geometry to load again, and
	/// m_isNeedReLoad makes the next Update rebuild the scene.
	/// </summary>
	public void OnRenderingQualityChanged( )
	{
		QualitySettings.SetQualityLevel( Preferences.Instance.Appearance.RenderingQuality );

		LDrawPathLibrary.Instance.LibraryMode = Preferences.Instance.Appearance.RenderingQuality;

		ModelLibrary.Instance.clearModelLibrary( );

		m_isNeedReLoad = true;


		// Walks every submodel, not just the active one, so parts in inactive submodels are also
		// nulled.
		if ( BelleMex.Instance.LoadedFile != null && BelleMex.Instance.LoadedFile.ActiveModel != null )
		{
			var file = BelleMex.Instance.LoadedFile;
			

			// When changing rendering quality, reset all part models to null to have them reload.
			foreach ( var subModel in file.SubModels )
			{
				foreach ( var step in subModel.Steps )
				{
					foreach ( var step_sub in step.SubPrimitives )
					{
						if ( step_sub is LDrawPart )
						{
							( step_sub as LDrawPart ).Model = null;
						}
					}
				}
			}
			
		}
	}

	/// <summary>
	/// Sets the default edge colours and pushes them into the shared edge materials. Black parts
	/// get light grey (0.7) edges, and transparent parts get black edges at 0.6 alpha.
	/// </summary>
	private void OnOutlineEdgeChanged( )
	{
		ColorLibrary.Instance.DefaultEdgeColor = Color.black;

		ColorLibrary.Instance.DefaultEdgeColorForBlack = new Color( 0.7f, 0.7f, 0.7f, 1 );
		ColorLibrary.Instance.DefaultInsTransparentEdgeColor = new Color( 0, 0, 0, 0.6f );

		// The transparent edge material is switched from plain alpha blending to premultiplied
		// alpha.
		Ins_DrawableElement.TransparentEdgeMaterial.SetFloat( "_Mode", 3 );
		Ins_DrawableElement.TransparentEdgeMaterial.DisableKeyword( "_ALPHABLEND_ON" );
		Ins_DrawableElement.TransparentEdgeMaterial.color = ColorLibrary.Instance.DefaultInsTransparentEdgeColor;
		Ins_DrawableElement.TransparentEdgeMaterial.EnableKeyword( "_ALPHAPREMULTIPLY_ON" );

		Ins_DrawableElement.EdgeMaterial.SetColor( "_TintColor", ColorLibrary.Instance.DefaultEdgeColor );
		Ins_DrawableElement.EdgeMaterialForBlack.SetColor( "_TintColor", ColorLibrary.Instance.DefaultEdgeColorForBlack );
	}

	private void OnViewportBackgroundColorChanged( )
	{
		foreach ( var viewport in ViewportsManager.Instance.ViewportList )
		{
			viewport.reConfigureBackgroundColor( );
		}
	}
	
	/// <summary>
	/// Any exception during start-up is logged and reported, and an error window quits the
	/// application when submitted.
	/// </summary>
	private void	Start( )
	{
		Network.useProxy = true;

		try
		{

			BelleMex studio = BelleMex.Instance;
			RecentlyOpenedModels recentlyOpenedModels = Preferences.Instance.RecentlyOpenedModels;

			this.initEventHandler();

			// Ambient light is raised to 1.45; OnDestroy sets the intensity back to 0.
			RenderSettings.ambientLight = Color.white * 1.45f;
			RenderSettings.ambientIntensity = 1.45f;

			// Static flag, so it applies to every Ins_DrawableElement.
			Ins_DrawableElement.IsForInsMode = true;

			if(Ins_InsData.Current!=null){
				Ins_DrawableElement.UseCMYKColor = Ins_InsData.Current.PageSetupData.UseCMYKColorTable;
			}

			// Applies the saved quality once at start-up; the flag is set again below so the first
			// Update with a loaded file rebuilds the scene.
			this.OnRenderingQualityChanged( );
			
			m_isNeedReLoad = true;

			this.OnOutlineEdgeChanged( );

			SecurityPlayerPrefs.init();

			Ins_StepItemDataManager ins = Ins_StepItemDataManager.Instance;

			PriviNexManager blm = PriviNexManager.Instance;
			PartIdInfoManager pim = PartIdInfoManager.Instance;
			CoupledBrickManager cbm = CoupledBrickManager.Instacne;

			BLCurrencyInfoManager bcm = BLCurrencyInfoManager.Instacne;

			// The cache goes into a "dir" subfolder of Unity's temporary cache path.
			Preferences.Instance.BelleMexConfig.lxfTemporaryCachedDir = Application.temporaryCachePath + Path.DirectorySeparatorChar + "dir";

			BLBrickMetaInfoManager codeToDescription = BLBrickMetaInfoManager.Instacne;

			// The file-open listener is started only on macOS.
			if ( Application.platform == RuntimePlatform.OSXEditor ||
				Application.platform == RuntimePlatform.OSXPlayer )
			{
				StartCoroutine( this.coRoutineForFileOpen( ) );
			}

			// Awake sets this flag, so the welcome screen or tutorial logic in StartStudio runs
			// after a normal Awake.
			if ( this.isReadyToShowWelcomeScreen )
			{
				this.StartStudio();
			}
		}
		catch (Exception e)
		{
			UnityEngine.Debug.Log(e);
			EventTrackingHelper.Instance.sendExceptionLog();
			OkayWindow.Instantiate( "Failed to initialize Studio.\r\nPlease reports to support@studio.example", "Error", false).onSubmit += delegate(bool isSuccess)
			{
				Application.Quit();
			};
		}
	}
	
	/// <summary>
	/// Completes the accept started in coRoutineForFileOpen and issues a single receive into a
	/// fresh 1024-byte buffer. Only that one read is processed, so a message is cut at 1024 bytes.
	/// </summary>
	private void callback_AcceptFileOpenMessage( IAsyncResult ar )
	{
		Socket oldSocket = ( Socket ) ar.AsyncState;
		Socket incomingSocket = oldSocket.EndAccept( ar );

		AsyncObject newAsyncObj = new AsyncObject( 1024 );
		newAsyncObj.WorkingSocket = incomingSocket;

		incomingSocket.BeginReceive( newAsyncObj.Buffer,
			0,
			newAsyncObj.Buffer.Length,
			SocketFlags.None,
			callback_ReceiveFileOpenMessage,
			newAsyncObj );
	}

	/// <summary>
	/// Carries the receive buffer together with its socket as the async state.
	/// </summary>
	public class AsyncObject
	{
		public byte[] Buffer;
		public Socket WorkingSocket;
		public AsyncObject( int bufferSize )
		{
			this.Buffer = new byte[ bufferSize ];
		}
	}

	/// <summary>
	/// Decodes the bytes up to the first zero byte as UTF-8 and returns each double-quoted text
	/// whose closing quote is directly followed by a comma. For "a.io","b.io" the quote at index 5
	/// is followed by a comma, so Substring(1, 4) gives a.io. The closing quote of b.io ends the
	/// message, so b.io is not returned; senders must end every entry with a comma.
	/// </summary>
	private List<string> splitFileOpenMessage( byte[] buffer )
	{
		List<string> aRet = new List<string>( );

		// The buffer is new for each receive, so unused bytes are zero and the first zero marks
		// the end of the data.
		int ibufferSize = 0;
		while ( ibufferSize < buffer.Length && buffer[ ibufferSize ] != 0 ) ibufferSize++;

		string sMessage = Encoding.UTF8.GetString( buffer, 0, ibufferSize );

		int iFile = 0;
		bool isInFile = false;
		for ( int i = 0 ; i < sMessage.Length ; i++ )
		{
			if ( isInFile )
			{
				if ( sMessage[ i ].Equals( '"' ) )
				{
					if ( sMessage.Length > i + 1 )
					{
						if ( sMessage[ i + 1 ].Equals( ',' ) )
						{
							string helpString = sMessage.Substring( iFile + 1, i - iFile - 1 );
							aRet.Add( helpString );
							isInFile = false;
						}
					}
				}
			}
			else
			{
				if ( sMessage[ i ].Equals( '"' ) )
				{
					iFile = i;
					isInFile = true;
				}
			}
		}

		return aRet;
	}

	/// <summary>
	/// Adds the parsed paths to filesFromMessage. It sets the done flag even when zero bytes
	/// arrive, so coRoutineForFileOpen always arms the next accept.
	/// </summary>
	private void callback_ReceiveFileOpenMessage( IAsyncResult ar )
	{
		AsyncObject ao = ( AsyncObject ) ar.AsyncState;

		int receivedBytes = ao.WorkingSocket.EndReceive( ar );

		if ( receivedBytes > 0 )
		{
			List<string> fileList = this.splitFileOpenMessage( ao.Buffer );

			foreach ( string helpString in fileList )
			{
				this.filesFromMessage.Add( helpString );
			}
		}

		this.isFileOpenMessageDone = true;
	}
	
	/// <summary>
	/// Paths waiting to be opened; openFileCoroutine opens them from the front and removes each one
	/// after its open call.
	/// </summary>
	private List<string> filesToOpen = new List<string>( );

	/// <summary>
	/// Staging list filled by the receive callback and moved into filesToOpen by
	/// openFileFromMessageCoroutine.
	/// </summary>
	private List<string> filesFromMessage = new List<string>( );

	/// <summary>
	/// Listens on the loopback address at a port chosen by the system, and writes that port to
	/// launcherPort.txt so another process can find it. It then polls every 0.1 s. Each time a
	/// message is done, it schedules the opening and arms the next accept, so connections are
	/// handled one at a time.
	/// </summary>
	private IEnumerator coRoutineForFileOpen( )
	{
		IPAddress ipAddress = IPAddress.Loopback;
		IPEndPoint localEndPoint = new IPEndPoint( ipAddress, 0 );
		this.socketForFileOpen = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
		
		// set a hard limit on the time it takes to send or receive data over a TCP network.
		// this value is set to a arbitrary limit.
		this.socketForFileOpen.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 1000 );
		// Timeouts are in milliseconds: 1 s for sends, 3 s for receives.
		this.socketForFileOpen.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 3000 );

		try
		{
			this.socketForFileOpen.Bind( localEndPoint );
			this.socketForFileOpen.Listen( 100 );
			
			// Binding to port 0 lets the system pick a free port; the actual number is read back
			// here.
			int iPort = ( ( IPEndPoint ) this.socketForFileOpen.LocalEndPoint).Port;
			
			string sDir = "/var/tmp/bellemex/";
			string sPath = sDir + "launcherPort.txt";

			if ( !Directory.Exists( sDir ) )
			{
				Directory.CreateDirectory(sDir);
			}

			// The port is written as ASCII decimal text plus a newline, replacing any earlier
			// contents.
			StreamWriter sw = new StreamWriter( sPath, false, Encoding.ASCII, 1024 );
			sw.WriteLine(iPort);
			sw.Close();

		}
		catch(Exception e)
		{
			// On failure the socket is closed and the exception is rethrown, which ends this
			// coroutine.
			this.socketForFileOpen.Close();
			this.socketForFileOpen = null;
			
			UnityEngine.Debug.Log( e );
			
			throw e;
		}

		while ( true )
		{
			if ( this.isFileOpenMessageDone == false )
			{
				yield return new WaitForSeconds( 0.1f ) ;
				continue;
			}

			if ( this.filesFromMessage.Count > 0 )
			{
				// Stopping by name only affects coroutines started by name, which is why the
				// matching StartCoroutine also uses the string.
				this.StopCoroutine( "openFileFromMessageCoroutine" );
				this.StartCoroutine( "openFileFromMessageCoroutine" );
			}

			this.isFileOpenMessageDone = false;
			this.socketForFileOpen.BeginAccept( new AsyncCallback( callback_AcceptFileOpenMessage ), this.socketForFileOpen );
			UnityEngine.Debug.Log( "Ready to get file open requests ..." );
		}
	}

	private Socket socketForFileOpen = null;
	
	private bool isReadyToShowWelcomeScreen = false;

	// apply some splash option to first tutorial.
	private bool m_isReadyToShowTutorialForTheFirstRun = false;

	private bool waitToOpenFile = false;

	/// <summary>
	/// Starts true, so the first pass of coRoutineForFileOpen arms an accept at once.
	/// </summary>
	private bool isFileOpenMessageDone = true;

	/// <summary>
	/// A zero size marks empty bounds; see addPart.
	/// </summary>
	private Bounds m_modelBounds = new Bounds( );

	/// <summary>
	/// Reused every frame by Update to hold the current batch.
	/// </summary>
	private List<LDrawPart> tempList = new List<LDrawPart>();

	/// <summary>
	/// Set by HandleOpenLdrawFile and consumed by Update, which then queues the active model's
	/// parts.
	/// </summary>
	public bool m_isNeedOpenOrReLoadActiveModel = false ;
	public bool m_isOnPreparingOpenLDrawFile = false;
	private bool m_isNeedReLoad = false;
	/// <summary>
	/// True when idle. Update sets it false when a rebuild starts and back to true when the queue
	/// drains or the load is aborted; onAddedPart listeners are only called while it is true.
	/// </summary>
	private bool m_isOpenOrLoadModelIsCompleted = true;


	public List<LDrawPart> waitingPartToAddList = new List<LDrawPart>( );
	public List<GameObject> abortGameObjectList = new List<GameObject>( );
	/// <summary>
	/// Running total of TotalBricks for parts drawn during the current load; it is the base for
	/// every progress counter in Update.
	/// </summary>
	private int m_loadCompletedPartsCount = 0;

	/// <summary>
	/// Each frame does four things in order: drain a batch of queued parts, detect the end of a
	/// load, handle an aborted progress box, and start a rebuild when one is flagged.
	/// </summary>
	private void	Update( )
	{	
		if ( BelleMex.Instance.LoadedFile == null ) return;

		if ( this.waitingPartToAddList.Count != 0 )
		{
			if ( ProgressBox.current == null )
			{
				ProgressBox.Instance( false, false );
				this.m_loadCompletedPartsCount = 0;
			}


			// All four counters start from the bricks already drawn in this load.
			int checkedCont = this.m_loadCompletedPartsCount;
			int totalCount = this.m_loadCompletedPartsCount;
			int currentCount = this.m_loadCompletedPartsCount;
			int maxTotalCount = this.m_loadCompletedPartsCount;

			


			tempList.Clear();
			// At most 100 parts per frame. For example, 250 queued parts take three frames (100,
			// 100, 50), plus more for parts that addPart puts back because their models are not
			// ready.
			if (waitingPartToAddList.Count > 100)
			{
				tempList.AddRange(waitingPartToAddList.GetRange(0, 100));
				waitingPartToAddList.RemoveRange(0, 100);
			}
			else
			{
				tempList.AddRange(waitingPartToAddList);
				waitingPartToAddList.Clear();
			}

			// Parts left for later frames only add to the estimate: a loaded model adds its load
			// progress, and any other part counts as one.
			for ( int i = 0 ; i < waitingPartToAddList.Count ; i++ )
			{
				if ( ModelLibrary.Instance.isModelLoaded( waitingPartToAddList[i].PartName, false ))
				{
					if ( ProgressBox.current != null )
					{
						if ( ModelLibrary.Instance.isModelLoaded(waitingPartToAddList[i].PartName, false))
						{
							int count;
							int totalCount2;
							waitingPartToAddList[ i ].Model.GetLoadProgress( out count,out totalCount2 );

							checkedCont += count;
							totalCount += totalCount2;
							currentCount += count;
							
						}
						else
						{
							checkedCont++;
							currentCount++;
						}
					}
				}
				else
				{
					checkedCont++;
					currentCount++;
				}
			}

			// Each drawn part adds its TotalBricks to every counter; a part sent back to the queue
			// adds its partial load progress instead.
			for (int i = 0; i < tempList.Count;i++)
			{
				if( this.addPart( tempList[ i ] ) != null )
				{
					if (ProgressBox.current != null)
					{
						m_loadCompletedPartsCount += tempList[ i ].Model.TotalBricks;
						totalCount += tempList[ i ].Model.TotalBricks;

						checkedCont += tempList[ i ].Model.TotalBricks;
						currentCount += tempList[ i ].Model.TotalBricks;
						maxTotalCount += tempList[ i ].Model.TotalBricks;
					}
				}
				else
				{
					if ( ProgressBox.current != null )
					{
						if ( ModelLibrary.Instance.isModelLoaded( tempList[ i ].PartName, false ))
						{
							int count;
							int count2;
							tempList[ i ].Model.GetLoadProgress( out count, out count2 );

							checkedCont += count;
							totalCount += count2;

							currentCount += count;
						}
						else
						{
							checkedCont++;
							currentCount++;
						}
					}
				}
			}

			// Example: a batch of 100 one-brick parts is drawn while 2 unloaded parts remain
			// queued. That gives checkedCont 102 and totalCount 100, so "Loading parts..." shows
			// 100 of 102. When nothing is pending, the counts are equal and "Rendering parts..."
			// is shown.
			if ( ProgressBox.current != null )
			{
				if ( checkedCont > totalCount )
				{
					ProgressBox.current.TotalCount = checkedCont;
					ProgressBox.current.CurrentCount = totalCount;
					ProgressBox.current.Text = "Loading parts...";
				}
				else
				{
					ProgressBox.current.TotalCount = currentCount;
					ProgressBox.current.CurrentCount = maxTotalCount;
					ProgressBox.current.Text = "Rendering parts...";
				}
			}

			// An empty queue closes the progress box; while a load is still running, the partial
			// bounds are reported through onLoadingModelBoundsUpdated.
			if ( this.waitingPartToAddList.Count == 0 )
			{
				this.m_loadCompletedPartsCount = 0;
				this.m_isOnPreparingOpenLDrawFile = false;

				if ( ProgressBox.current != null ) ProgressBox.current.Complete( );
			}
			else
			{
				if ( !this.m_isOpenOrLoadModelIsCompleted )
				{
					if ( this.m_modelBounds.size.x > 0 & BelleMex.Instance.onLoadingModelBoundsUpdated != null )
						BelleMex.Instance.onLoadingModelBoundsUpdated( this.m_modelBounds );
				}
			}
		}

		// Completion needs a load that Update started, an empty queue and no pending preparation.
		// The flag is set first, so onCompleteOpenModel fires once per load.
		if ( !this.m_isOpenOrLoadModelIsCompleted && this.waitingPartToAddList.Count == 0 && this.m_isOnPreparingOpenLDrawFile == false )
		{
			this.m_isOpenOrLoadModelIsCompleted = true;
			this.m_loadCompletedPartsCount = 0;
			if ( ProgressBox.current != null ) ProgressBox.current.Complete( );

			if ( BelleMex.Instance.onCompleteOpenModel != null )
				BelleMex.Instance.onCompleteOpenModel();

			// This coroutine only waits two frames.
			StartCoroutine(OnAfterCompleteOpenModelCo());
		}

		// When the user aborts a preparation or load, the queue is dropped and the last opened tab
		// is closed. Any exception from the tab lookup or close is swallowed, so the progress box
		// still completes and CancelFileOpen still runs.
		if ( ProgressBox.current != null && ProgressBox.current.IsAborted )
		{
			if ( this.m_isOnPreparingOpenLDrawFile || this.m_isOpenOrLoadModelIsCompleted != true )
			{
				this.m_isOpenOrLoadModelIsCompleted = true;
				this.waitingPartToAddList.Clear( );

				try
				{
					// The last entry of OpenedLDrawFileList is taken as the file being opened.
					Tabbar_TabItem tabitem = Tabbar.Current.OpenedTabMap[TabbarManager.Instance.OpenedLDrawFileList[TabbarManager.Instance.OpenedLDrawFileList.Count-1]];
					for(int i =0; i<abortGameObjectList.Count;i++)
					{
						Destroy(abortGameObjectList[i]);
					}
					abortGameObjectList.Clear();
					tabitem.close(true);
				}
				catch
				{

				}
				ProgressBox.current.Complete();
				this.m_loadCompletedPartsCount = 0;
				this.m_isOnPreparingOpenLDrawFile = false;

				BelleMex.Instance.CancelFileOpen( );
			}
		}

		// The rest of Update runs only when an open or reload has been flagged.
		if ( ! this.m_isNeedOpenOrReLoadActiveModel && ! this.m_isNeedReLoad ) return;

		// All flags are cleared before the rebuild so it runs once; setting the completion flag
		// false starts the load tracking above.
		this.m_isOpenOrLoadModelIsCompleted = false;
		this.m_isNeedOpenOrReLoadActiveModel = false;
		this.m_isOnPreparingOpenLDrawFile = false;		
		this.m_isNeedReLoad = false;		
		ProgressBox.Instance( ! this.m_isNeedReLoad, true );

		if ( this.m_isNeedReLoad )
		{
			ProgressBox.current.Text = "Adjusting polygons...";
		}
		else
		{
			ProgressBox.current.Text = "Parsing a file...";
		}

		SelectionManager.Instance.clearSelection( );

		// Destroy is deferred, so indexing by childCount still reaches every child.
		if ( transform.childCount != 0 )
		{
			for ( int i = 0 ; i < transform.childCount ; i++ )
			{
				Destroy( transform.GetChild( i ).gameObject );
			}

			this.LDrawPartToDrawableElementDic.Clear( );
		}
		


		// Parts are queued rather than drawn here; the draining branch at the top of Update picks
		// them up from the next frame.
		foreach ( LDrawStep step in BelleMex.Instance.LoadedFile.ActiveModel.Steps )
		{
			OnAddPrimitives( step.SubPrimitives );
		}
	}

	/// <summary>
	/// True from the moment Update starts a rebuild until the queue drains or the load is aborted.
	/// </summary>
	public bool IsOnOpenOrLoadingModel
	{
		get
		{
			return ! this.m_isOpenOrLoadModelIsCompleted;
		}
	}
	
	private IEnumerator OnAfterCompleteOpenModelCo()
	{
		yield return null;
		yield return null;
	}

	/// <summary>
	/// A single added part is drawn at once, or queued by addPart if its model is not ready.
	/// </summary>
	private void OnAddPrimitive( LDrawPrimitive primitive )
	{
		if ( primitive is LDrawPart)
		{
			this.addPart( primitive as LDrawPart ) ;
		}
	}

	/// <summary>
	/// Uses the same submodel rule as addPart: parts of a submodel shown inside another model only
	/// notify listeners during submodel or assembly editing.
	/// </summary>
	private void OnRemovePrimitive( LDrawStep step, LDrawPrimitive primitive )
	{
		if ( ! ( primitive is LDrawPart ) ) return;

		LDrawPart part = primitive as LDrawPart;

		if ( step.ParentModel.IsRenderedAsSubModel && step.ParentModel != BelleMex.Instance.LoadedFile.ActiveModel )
		{
			if ( this.onRemovedPart != null && m_isOpenOrLoadModelIsCompleted && SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly )
				this.onRemovedPart( step, primitive as LDrawPart );

			return;
		}

		Ins_DrawableElement validDrawable ;

		// The GameObject is destroyed at once, but the dictionary entry is removed only outside
		// submodel or assembly editing.
		if( this.ldrawPartToDrawableElementDic.TryGetValue( part, out validDrawable ) )
		{
			DestroyImmediate( validDrawable.gameObject );

			if ( !SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly )
			{
				this.ldrawPartToDrawableElementDic.Remove( part );
			}				
		}

		if ( this.onRemovedPart != null )
			this.onRemovedPart( step, part );
	}
	
	bool isHideGround = false;
	public bool IsHidedGround
	{
		get
		{
			return isHideGround;
		}
		set
		{
			// Touches the scene only when the value actually changes.
			if ( this.isHideGround != value ) 
			{
				this.isHideGround = value;
				hideGround( );
			}
		}
	}

	/// <summary>
	/// Needs a scene object named BasePlatePlane with a MeshRenderer; its renderer is switched off
	/// to hide the ground.
	/// </summary>
	private void hideGround( )
	{
		if ( this.isHideGround )
		{
			GameObject.Find( "BasePlatePlane" ).GetComponent<MeshRenderer>( ).enabled = false;
		}
		else
		{
			GameObject.Find( "BasePlatePlane" ).GetComponent<MeshRenderer>( ).enabled = true;
		}
	}	

	/// <summary>
	/// The first quit request is cancelled and handed to the exit routine. That routine sets
	/// isAllowQuit and quits again, and this time the cleanup below runs.
	/// </summary>
	private void OnApplicationQuit( )
	{
		if ( ! this.isAllowQuit )
		{
			Application.CancelQuit( );
			this.handApplicationExit( );
			return;
		}

		if ( Ins_GameWorldForStepEditor.Current != null )
		{
			Destroy(Ins_GameWorldForStepEditor.Current.gameObject);
		}

		Destroy(gameObject);

		// Reports the quit with the client version when one is known, and "Editor" otherwise.
		VersionInfoForClient vic = LocalRepository.Instance.getVersionInfo();
        if (vic != null)
        {
            EventTrackingHelper.Instance.reportLaunch("Quit: " + vic.version.ToString());
        }
        else
        {
            EventTrackingHelper.Instance.reportLaunch("Editor");
        }	
		
		// Awake sets this flag to true in player builds; clearing it here and saving means a true
		// value at the next start shows this cleanup was not reached.
		Preferences.Instance.BelleMexConfig.IsCrashed = false;

		if ( InstructionModeUIManager.Current != null ) 
		{
			Preferences.Instance.Appearance.OutlineEdge = InstructionModeUIManager.Current.m_useOutlineEdgeOnBuildMode;
		}
		Preferences.Instance.SaveAll();
		
		BucketLibrary.Instance.writeFolderToLocal( );

		if ( CollaborationManager.current != null )
		{
			CollaborationManager.current.Close( );
		}

		// Shared libraries are shut down before the render cache files are deleted.
		PriviNexManager.Instance.terminate();
		ModelLibrary.Instance.terminate();
		ColliderLibrary.Instance.terminate( );
		BLBrickMetaInfoManager.Instacne.terminate( );
		EventTrackingHelper.Instance.terminate();

		this.DeleteRenderTempFiles();
	}

	/// <summary>
	/// Preference loading errors are logged and not rethrown, so Current is still set and the
	/// window is still raised.
	/// </summary>
	private void Awake( )
	{
		try
		{
			Preferences.Instance.LoadAll();

			EventTrackingHelper eventTrackingHelper = EventTrackingHelper.Instance;

			if ( Application.platform != RuntimePlatform.OSXEditor && 
				Application.platform != RuntimePlatform.WindowsEditor )
			{
				// Only player builds mark a possible crash; editor sessions leave the flag alone.
				Preferences.Instance.BelleMexConfig.IsCrashed = true;
			}

			// Just for saving isCrashed information.
			Preferences.Instance.BelleMexConfig = Preferences.Instance.BelleMexConfig;
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogException(e);
		}

		Current = this;

		// On macOS an AppleScript run through osascript brings the named process to the front;
		// elsewhere the Win32 calls switch to the active window.
		if ( Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer )
		{
			string appleScript = @"tell application ""System Events""
								tell process ""Studio""
									set frontmost to true
								end tell
							end tell";

			Process proc = new Process();
			proc.StartInfo.FileName = "/usr/bin/osascript";
			proc.StartInfo.Arguments = "-e '" + appleScript + "'";


			proc.Start();
		}
		else
		{
			SwitchToThisWindow(GetActiveWindow(), true);
		}

		// Editor sessions skip file-association registration.
		if ( Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor )
		{
			this.isReadyToShowWelcomeScreen = true;

			return;
		}

		StudioLauncherLib.registerFileAssosiation( );

		this.isReadyToShowWelcomeScreen = true;
	}

	/// <summary>
	/// Shows nothing when a file is already loaded or paths are queued; otherwise the tutorial flag
	/// takes priority over the welcome-screen preference.
	/// </summary>
	private void StartStudio( )
	{
		if ( BelleMex.Instance.LoadedFile == null && this.filesToOpen.Count == 0 )
		{
			if ( Preferences.Instance.BelleMexConfig.ShowWelcomeScreenOnStart || this.m_isReadyToShowTutorialForTheFirstRun )
			{
				if ( this.m_isReadyToShowTutorialForTheFirstRun )
					StartCoroutine( this.StartTutorial_Co( ) );
				else
					WelcomeScreen.Instantiate( );
			}
		}
	}

	/// <summary>
	/// Waits one frame before starting the tutorial.
	/// </summary>
	private IEnumerator StartTutorial_Co()
	{
		yield return null;

		TutorialManager.Instance.StartTutorial();
		yield break;
	}


	private void launchPatcherAndExit( )
	{
		StudioLauncherLib.LaunchPatcher( );

		Application.Quit( );
	}

	/// <summary>
	/// Returns the current directory as a full path with a trailing separator.
	/// </summary>
	static private string getAppFolderPath( )
	{
		return Path.GetFullPath( Environment.CurrentDirectory + "/" );
	}

	/// <summary>
	/// Polls every 0.5 s until the previous batch in filesToOpen has been opened. It then moves the
	/// staged paths over and restarts openFileCoroutine.
	/// </summary>
	private IEnumerator openFileFromMessageCoroutine( )
	{
		while( this.filesToOpen.Count > 0 )
		{
			yield return new WaitForSeconds( 0.5f );
		}

		foreach ( string helpString in this.filesFromMessage )
		{
			this.filesToOpen.Add( helpString );
		}

		this.filesFromMessage.Clear( );
		
		this.StopCoroutine( "openFileCoroutine" );
		this.StartCoroutine( "openFileCoroutine" );
	}

	/// <summary>
	/// Opens one queued path at a time, front first. It waits while waitToOpenFile is set or the
	/// active model is not fully loaded, and removes the path one frame after the open call.
	/// </summary>
	IEnumerator openFileCoroutine( )
	{
		while( this.filesToOpen.Count > 0 )
		{
			if (!this.waitToOpenFile && BelleMex.Instance.LoadedFile.ActiveModel.IsFullyLoaded )
			{
				yield return null;

				string filename = this.filesToOpen[ 0 ] ;

				BelleMexWrapper.Instance.openModelByPath( filename, false ) ;
				yield return null;

				this.filesToOpen.RemoveAt(0);
			}
			else
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Sets IsOnExitRoutine and starts the routine; a cancelled save dialog clears the flag and
	/// stops the quit.
	/// </summary>
	public void handApplicationExit()
	{
		this.IsOnExitRoutine = true;
		StartCoroutine(ApplicationExitRoutine());
	}
	public bool IsOnExitRoutine
	{
		get;set;
	}
	/// <summary>
	/// Destroys the overlay panels' children, then walks the opened files from the last one.
	/// Unmodified files are dropped from the list. A modified file is made active and gets a save
	/// dialog. Answering removes it from the list and saves on yes, while cancelling stops the
	/// whole exit.
	/// </summary>
	IEnumerator ApplicationExitRoutine()
	{
		// check UI managers to close all it's panels.

		GameObject gameObjectForOverlay = GameObject.Find("PanelForOverlay");
		if ( gameObjectForOverlay != null )
		{
			for ( int i = 0; i < gameObjectForOverlay.transform.childCount; ++i)
				GameObject.Destroy( gameObjectForOverlay.transform.GetChild(i).gameObject );
		}

		gameObjectForOverlay = GameObject.Find("PanelForOverlayDepth1");
		if (gameObjectForOverlay != null)
		{
			for (int i = 0; i < gameObjectForOverlay.transform.childCount; ++i)
				GameObject.Destroy(gameObjectForOverlay.transform.GetChild(i).gameObject);
		}

		List<LDrawFile> opendLDrawFileList = TabbarManager.Instance.OpenedLDrawFileList;
		LDrawFile prevFile = null;

		LDrawFile targetFile = null;
		while (opendLDrawFileList.Count != 0 && this.IsOnExitRoutine)
		{
			targetFile = opendLDrawFileList[opendLDrawFileList.Count-1];

			// A single remaining unmodified file stays in the list and the quit goes ahead.
			if ( opendLDrawFileList.Count == 1 && ! targetFile.IsModified ) break;
			// While a dialog is pending, the same file stays last, so the loop only yields each
			// frame instead of opening a second dialog.
			if (prevFile != null && targetFile == prevFile)
			{
				yield return null;
				continue;
			}


			if (targetFile.IsModified == false)
			{
				opendLDrawFileList.Remove(targetFile);
			}
			else
			{
				BelleMex.Instance.openModelByLDrawFile(targetFile);
				TabbarManager.Instance.currentOpeningLDrawFile = targetFile;
				yield return null;

				// 사용자에게 물어봄. if yes then save
				SaveNoCancelMessageDialog dialog = SaveNoCancelMessageDialog.Instantiate();
				dialog.Text = "Save changes of this model before closing?";
				dialog.onSubmit += delegate(bool isYes)
				{
					opendLDrawFileList.Remove(targetFile);
                    if (isYes)
                    {
                        // The save browser is used when the file has no path, its extension is not
                        // ".io" (in any case) or it no longer exists; otherwise the file is saved
                        // in place.
                        if (string.IsNullOrEmpty(targetFile.FilePath) ||
                            targetFile.FilePath.ToLower().EndsWith(".io") == false ||
                            File.Exists(targetFile.FilePath) == false)
                        {
                            FileBrowserHelper.SaveModel(delegate(string filePath)
                            {
                                BelleMexWrapper.Instance.saveModelToLocalFileSystem(filePath);
                            });
                        }
                        else
                        {
                            BelleMexWrapper.Instance.saveModelToLocalFileSystem();
                        }
                    }
                };

				dialog.onCancel += delegate( bool flag )
				{
					this.IsOnExitRoutine = false;
				};
			}


			prevFile = targetFile ;
			yield return null;
		}

		// A cancelled dialog ends the routine without quitting.
		if ( !this.IsOnExitRoutine ) yield break;

		if ( this.socketForFileOpen != null )
		{
			this.socketForFileOpen.Close();
			this.socketForFileOpen = null;
		}

		yield return null;

		// With isAllowQuit set, OnApplicationQuit runs its cleanup on this second quit request.
		this.isAllowQuit = true;
		Application.Quit();

		yield break;
	}

	private bool isAllowQuit = false;

	public bool IsFocused
	{ 
		get;
		set; 
	}

	private void OnApplicationFocus( bool isFocused ) 
	{
		// UI events are ignored while the window is not focused.
		UICamera.ignoreAllEvents = !isFocused;

		this.IsFocused = isFocused;
		// With vSync off, targetFrameRate governs the frame rate.
		QualitySettings.vSyncCount = 0;

		if ( Application.platform == RuntimePlatform.OSXEditor )
		{
			Application.targetFrameRate = Preferences.Instance.Appearance.UseMaxFrameRate60 ? 60 : 30;
		}
		else
		{
			// Outside the macOS editor, an unfocused window drops to 8 fps unless a collaboration
			// session is connected; otherwise the rate is 60 or 30 per preference.
			if ( !isFocused && ( CollaborationManager.current == null || !CollaborationManager.current.isConnected ) )
			{
				Application.targetFrameRate = 8; 
			}
			else
			{
				Application.targetFrameRate = Preferences.Instance.Appearance.UseMaxFrameRate60 ? 60 : 30;
			}
		}
	}

	/// <summary>
	/// Deletes the files, not subfolders, in the directory that
	/// StudioPathInfoManager.POVRayCachedDataDirectory names. The first failed delete stops the
	/// loop and is logged.
	/// </summary>
	private void DeleteRenderTempFiles( )
	{
		string temporaryDir = StudioPathInfoManager.POVRayCachedDataDirectory;

		if (Directory.Exists(temporaryDir))
		{
			string[] files = Directory.GetFiles(temporaryDir);
			try
			{
				foreach (string file in files)
				{
					File.Delete(file);

				}

			}
			catch(Exception e)
			{
				UnityEngine.Debug.Log(e);
				UnityEngine.Debug.Log(e.StackTrace);
			}
		}
	}
}
