using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Toolbar button for hinge mode. It builds rotation tools at the connection points the selection
/// can turn around.
/// </summary>
public class ToolBar_Hinge : MonoBehaviour {
	private SBButton button;
	private BoxCollider boxCollider;
	private bool isPressed = false;
	private bool isHingeOn = false;
    public static ToolBar_Hinge Current = null;
    /// <summary>
    /// Set by PerformHinge and consumed in the next Update, so the rotation tool is rebuilt there
    /// rather than inside the tool mode handler.
    /// </summary>
    bool mIsNeedUpdateRotationToolItem = false;

    public bool IsHingeOn {
		get {
			return isHingeOn;
		}
		
		set {
			if (isHingeOn == value) {
				return;
			}

			isHingeOn = value;
			if (isHingeOn) {
				SetState (SBButtonColor.State.Pressed, false);
			} else {
				SetState (SBButtonColor.State.Normal, false);
			}
		}
	}



	/// <summary>
	/// A click switches hinge mode on and rebuilds the rotation tool at once rather than waiting
	/// for Update.
	/// </summary>
	private void toggleHinge ()
	{
		IsHingeOn = true;
		if (isHingeOn) {
			Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Hinge;
		} else if(Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Hinge){	// If hinge is off and now tool mode is hinge, then, switch it to select
			Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
		}

		// Trigger rotation tool, (on / off) rotation tool
		updateRotationTool();
	}


	/// <summary>
	/// Disabled also turns off the collider, so the button gets no hover or press events.
	/// </summary>
	private void SetState(SBButtonColor.State state, bool immediate)
	{
		button.SetState (state, immediate);

		if (state == SBButtonColor.State.Pressed) {
			isPressed = true;
		} else {
			isPressed = false;
		}

		if (state == SBButtonColor.State.Disabled) {
			boxCollider.enabled = false;
		} else {
			boxCollider.enabled = true;
		}
	}


	private void OnHover(bool isOver)
	{
		if (!isPressed) {
			SetState ((isOver == true) ? SBButtonColor.State.Highlight : SBButtonColor.State.Normal,
				false);
		}
	}
	/// <summary>
	/// Only a mouse release while still hovering toggles; the controller scheme does nothing here.
	/// A release elsewhere returns to Normal only while hinge mode is off.
	/// </summary>
	private void OnPress(bool isDown)
	{
		if (isDown) {
			SetState (SBButtonColor.State.Pressed, false);
		} else if(UICamera.currentTouch.current == this.gameObject) {
			if ((UICamera.currentScheme == UICamera.ControlScheme.Mouse) 
				&& (UICamera.hoveredObject == this.gameObject)) {
				toggleHinge();
			} 
		} else if(isHingeOn == false) {
			SetState (SBButtonColor.State.Normal, false);		
		}
	}


	/// <summary>
	/// Returns the connection points on selected parts whose other side lies outside the selection,
	/// with redundant points removed in the passes below. When HeaderBrick is null, the fallback
	/// needs a non-empty selection.
	/// </summary>
	private ICollection<IConnectivity> getRotatibleConnectivities ()
	{
		Dictionary<IConnectivity, ICollection<IConnectivity>> selectConnWithTargetConnCollectionDict = new Dictionary<IConnectivity, ICollection<IConnectivity>> ();

		long elasped = 0;
		Stopwatch st = Stopwatch.StartNew ();
		elasped = st.ElapsedMilliseconds;

		foreach (LDrawPart item in SelectionManager.Instance.SelectingList)
		{
			// Prepare connectivity, it's galaxy model which conn has been connected
			foreach (Connectivity conn in item.ConnectivityList)
			{
				// We only rotate connection of hinge, ball, it or unknown
				if (conn.ConnType != PhysicalT.Hinge && conn.ConnType != PhysicalT.Ball && conn.ConnType != PhysicalT.It)
				{
					continue;
				}

				// The rotible decided by hinge, if no connector can be hinged, no rotation is supported
				ICollection<IConnectivity> connectivities = GlobalConnectivityManager.Instance.getDirectlyConnectedConnectivitiesWithRotatible (conn);
				if (connectivities == null || connectivities.Count == 0)
				{
					continue;
				}

				selectConnWithTargetConnCollectionDict.Add (conn, connectivities);
			}

			// We need those connectivities if they're connected with other parts, and those parts are not this part
			foreach (MatrixItem mtx in item.StudMatrixItemList)
			{
				// Stud and hole matrix items are taken whatever their type, as long as they have a
				// direct connection.
				ICollection<IConnectivity> connectivities = GlobalConnectivityManager.Instance.getDirectlyConnectedConnectivities (mtx);
				if (connectivities == null || connectivities.Count == 0)
				{
					continue;
				}

				selectConnWithTargetConnCollectionDict.Add (mtx, connectivities);
			}
			// We need those connectivities if they're connected with other parts, and those parts are not this part
			foreach (MatrixItem mtx in item.HoleMatrixItemList)
			{
				ICollection<IConnectivity> connectivities = GlobalConnectivityManager.Instance.getDirectlyConnectedConnectivities (mtx);
				if (connectivities == null || connectivities.Count == 0)
				{
					continue;
				}

				selectConnWithTargetConnCollectionDict.Add (mtx, connectivities);
			}
		}

		// Some of the connected connectivity, which comes from different parts of galaxy model, maybe rotatiblly connected with each others
		// We need to remove these redundant connection point
		bool isFoundRerodun = false;
		Dictionary<LDrawPart, IConnectivity> partAndConnectivityDict = new Dictionary<LDrawPart, IConnectivity> ();
		List<IConnectivity> removedConnectivityList = new List<IConnectivity> ();
		IConnectivity dupConnectivity;
		Dictionary<LDrawPart, HashSet<LDrawPart>> addingDict = new Dictionary<LDrawPart, HashSet<LDrawPart>> ();
		// First pass. A key is dropped as soon as one target belongs to another selected part. The
		// first key reaching each outside part is recorded. A later key reaching the same outside
		// part, and not rotatably connected to the first, records that outside part under its own
		// part in addingDict.
		foreach (IConnectivity key in selectConnWithTargetConnCollectionDict.Keys)
		{
			foreach (IConnectivity value in selectConnWithTargetConnCollectionDict[key])
			{
				// Selection connection's host part maybe connected with other part of selecting parts, then, such connection should not be in our parts selection calculation result
				if (SelectionManager.Instance.SelectingList.Contains (value.ParentPart))
				{
					removedConnectivityList.Add (key);
					break;
				}

				// Dup parts removal in connectvities
				if (!partAndConnectivityDict.TryGetValue (value.ParentPart, out dupConnectivity))
				{
					partAndConnectivityDict.Add (value.ParentPart, key);
				}
				else
				{
					// Rotiablly conncted connectivity pair will be considered as redudant connectivity, avoiding such pair calculation later
					if (GlobalConnectivityManager.IsRotatiblyConnectedConnection (dupConnectivity, key))
					{
						continue;
					}

					HashSet<LDrawPart> ss;
					if (!addingDict.TryGetValue (key.ParentPart, out ss))
					{
						ss = new HashSet<LDrawPart> ();
						addingDict.Add (key.ParentPart, ss);
						isFoundRerodun = true;
					}

					// Redundant connectivity host part is gonna be removed
					ss.Add (value.ParentPart);
				}
			}
		}
		// Second pass. Every key whose own part is listed in addingDict is dropped if it reaches
		// one of the outside parts recorded for that part.
		foreach (IConnectivity conn in selectConnWithTargetConnCollectionDict.Keys)
		{
			if (!addingDict.ContainsKey (conn.ParentPart)) {
				continue;
			}

			HashSet<LDrawPart> lss = addingDict [conn.ParentPart];
			foreach (IConnectivity sconn in selectConnWithTargetConnCollectionDict[conn]) {
				if (lss.Contains (sconn.ParentPart)) {
					removedConnectivityList.Add (conn);
				}
			}
		}
		foreach (IConnectivity key in removedConnectivityList)
		{
			selectConnWithTargetConnCollectionDict.Remove (key);
		}
		removedConnectivityList.Clear ();

		// When nothing is left and no redundancy was found, one virtual ball at the selection's
		// center is returned. When redundancy was found, the result can stay empty and isRotatible
		// then returns false.
		if (selectConnWithTargetConnCollectionDict.Count == 0 && !isFoundRerodun)
		{
			List<IConnectivity> ls = new List<IConnectivity> ();
			Ball virtualSelectConn = new Ball ();

			// Virtual conn
			if (SelectionManager.Instance.HeaderBrick != null) {
				virtualSelectConn.ParentPart = SelectionManager.Instance.HeaderBrick;
			} else {
				virtualSelectConn.ParentPart = SelectionManager.Instance.SelectingList [0];
			}

			// We need to translate virtual conn in order to make it ok of updating connectivityOrientationinfo
			virtualSelectConn.TransformMatrix = 
				Matrix4x4.TRS (virtualSelectConn
					.ParentPart.TransformMatrix.inverse
					.MultiplyPoint3x4(SelectionManager.Instance.CenterOfSelectingList), Quaternion.identity, Vector3.one);

			ls.Add (virtualSelectConn);

			return ls;
		}

		Dictionary<IConnectivity, ICollection<LDrawPart>> connectvityAttachedPartsDict = new Dictionary<IConnectivity, ICollection<LDrawPart>> ();
		bool fIsRedundant = false;
		ICollection<LDrawPart> attachedParts;
		Dictionary<LDrawPart, bool> ddp = new Dictionary<LDrawPart, bool> ();
		// Third pass. For each target, take the parts that would turn with it. Two keys that are
		// not rotatably connected and whose part collections have the same size and share a part
		// are both queued. The earlier key's part is marked in ddp, so it is skipped in later
		// comparisons.
		foreach (IConnectivity conn in selectConnWithTargetConnCollectionDict.Keys)
		{
			foreach (IConnectivity target in selectConnWithTargetConnCollectionDict[conn])
			{
				fIsRedundant = false;

				// Here, we calculate each connectivity, to find attached parts of connectivity
				attachedParts = GlobalConnectivityManager.Instance.getConnectedPartsForRotation (target);

				// If some connectivity has no parts attached, then, try next connectivity
				if (attachedParts == null || attachedParts.Count == 0)
				{
					continue;
				}

				foreach (IConnectivity key in connectvityAttachedPartsDict.Keys)
				{
					// 2. one connectivity connected with other parts, that one is connected with this connectivity, and other one is chosen 
					// as rotiable connectivity because this connectivity has been processed, then, this connectivity has no need to be processed
					if (ddp.ContainsKey (key.ParentPart))
					{
						continue;
					}

					// We're not going to allow rotatiblly connected connectivity, because it's common convention to find only unique rotatible connectivity
					if (GlobalConnectivityManager.IsRotatiblyConnectedConnection (conn, key))
					{
						continue;
					}

					// Compare parts with other attached parts, parts of same connectivity will different
					foreach (LDrawPart part in attachedParts)
					{
						// 1. if there're rotible parts in attached parts of each connectivity, we just use any one of them as rotible connectivity
						// In other words, if attached parts of each connectivity are the same, then, we just need one of them
						// And some method should not use every attached parts, quantity consideration
						if (connectvityAttachedPartsDict [key].Contains (part) && connectvityAttachedPartsDict [key].Count == attachedParts.Count)
						{
							// Find redundant connectivity
							fIsRedundant = true;

							// Remove duplicate
							removedConnectivityList.Add (conn);
							removedConnectivityList.Add (key);

							// Done
							ddp [key.ParentPart] = true;

							break;
						}

						// quit if it is
						if (fIsRedundant)
						{
							break;
						}
					}
				}

				if (!fIsRedundant)
				{
					// Only keys not found redundant record their attached parts, so later targets
					// are compared against those alone. When a key has several targets, the last
					// one recorded wins.
					connectvityAttachedPartsDict [conn] = attachedParts;
				}
			}
		}

		foreach (IConnectivity conn in removedConnectivityList)
		{
			selectConnWithTargetConnCollectionDict.Remove (conn);
		}
		removedConnectivityList.Clear ();

		// The list was cleared above, so this pass starts empty. It queues keys that are rotatably
		// connected to a key not already queued.
		List<IConnectivity> keys = new List<IConnectivity> (selectConnWithTargetConnCollectionDict.Keys);
		for (int i = 0; i < keys.Count - 1; i++)
		{
			// If it is exist
			if (removedConnectivityList.Contains (keys [i]))
			{
				continue;
			}

			for (int j = 1; j < keys.Count; j++)
			{
				if (GlobalConnectivityManager.IsRotatiblyConnectedConnection (keys [i], keys [j]))
				{
					// If it is not there, add it, condsidering every parts of redundant
					if (!removedConnectivityList.Contains (keys [j]))
					{
						removedConnectivityList.Add (keys [j]);
					}
				}
			}
		}
		foreach (IConnectivity conn in removedConnectivityList)
		{
			selectConnWithTargetConnCollectionDict.Remove (conn);
		}

		// Returns the dictionary's live Keys view, not a copy.
		return selectConnWithTargetConnCollectionDict.Keys;
	}


	/// <summary>
	/// Always shows the direction camera and clears the action palette and any rotation tool panel
	/// children. With returnToSelectAxis false it stops there. With an empty selection it destroys
	/// the rotation tools. Given points are used as they are; otherwise they are computed.
	/// </summary>
	public void OnClickRotation (bool returnToSelectAxis = true, ICollection<IConnectivity> rotationPoints = null)
	{
		// Show target direction camera
		ViewportsManager.Instance.CurrentViewport.CameraForActionPaletteTrs.gameObject.SetActive (true);

		// Destroy Map popup
		if (ActionPalette.IsInstantiated) {
			Destroy(ActionPalette.Instace.transform.parent.gameObject);
		}

		if (ViewportsManager.Instance.CurrentViewport.RotationToolPanelTrs.childCount > 0)
		{
			NGUITools.DestroyChildren (ViewportsManager.Instance.CurrentViewport.RotationToolPanelTrs);
		}

		if (!returnToSelectAxis)
		{
			return;
		}

		if (SelectionManager.Instance.SelectingCount == 0)
		{
			RotationTool.DestroyInstances ();
			return;
		}

		RotationTool rotationTool = null;


		int i = 0;

		ICollection<IConnectivity> connectivities;
		if (rotationPoints == null)
		{
			connectivities = getRotatibleConnectivities ();
		}
		else
		{
			connectivities = rotationPoints;
		}

		foreach (IConnectivity item in connectivities)
		{
			if (item == null)
			{
				continue;
			}

			i ++;
			rotationTool = RotationTool.Instace;
			rotationTool.TargetConn = item;

			item.updateConnectivityOrientationInfo ();

			// Ball points get two extra axes, one turned 90 degrees about X and one 90 degrees
			// about Z.
			if (item.ConnType == PhysicalT.Ball)
			{
				rotationTool.AddRotationAxis (Quaternion.Euler (90, 180, 0));
				rotationTool.AddRotationAxis (Quaternion.Euler (0, 0, 90));

				rotationTool.updateTargetPositionNRotation ();
			}
		}

		// The counter skips null points, so rotationTool is set whenever it is 1. A single point
		// is confirmed at once with no choice offered.
		if (i == 1)
		{
			rotationTool.onClickConfirm (null);
		}
	}

	/// <summary>
	/// The virtual ball fallback also counts as rotatable.
	/// </summary>
	public bool isRotatible (out ICollection<IConnectivity> connectionPoints)
	{
		connectionPoints = getRotatibleConnectivities ();
		if (connectionPoints.Count == 0)
		{
			return false;
		}
		return true;
	}

	private void getComponents ()
	{
		button = gameObject.GetComponent<SBButton> ();
		boxCollider = gameObject.GetComponent<BoxCollider> ();
	}

	// This is for deferring code running
	void updateRotationTool ()
	{
		// With hinge mode off or nothing selected, the tools are destroyed rather than built.
		if (!IsHingeOn || SelectionManager.Instance.SelectingCount == 0)
		{
			RotationTool.DestroyInstances ();
			return;
		}

		OnClickRotation (true, null);
	}

	/// <summary>
	/// Keeps the button in step with the tool mode; entering Hinge defers the rebuild to the next
	/// Update.
	/// </summary>
	void HandleOnchangedToolMode ()
	{
		IsHingeOn = Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Hinge;

		if (IsHingeOn)
		{
			PerformHinge ();
		}
	}

	void initEventHandler ()
	{
		Preferences.Instance.BelleMexConfig.onChangedToolMode += HandleOnchangedToolMode;
	}

	void OnDestroy()
	{
		Preferences.Instance.BelleMexConfig.onChangedToolMode -= HandleOnchangedToolMode;
	}

	public void PerformHinge ()
	{
		mIsNeedUpdateRotationToolItem = true;
	}

	// Use this for initialization
	void Start () {
		getComponents ();
		initEventHandler ();
		IsHingeOn = false;
        Current = this;
    }

	private void Update ()
	{
		if (mIsNeedUpdateRotationToolItem)
		{
			updateRotationTool ();
			mIsNeedUpdateRotationToolItem = false;
		}
	}

	void OnTooltip (bool isShow)
	{
		if (isShow) {
			UITooltip.Show ("Hinge parts around selected connection (H)");
		}
	}
}
