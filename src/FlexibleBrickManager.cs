/*
 * Drives editing of one flexible part at a time (chain, hose, string or soft axle) as a rope
 * simulation. ActivateFlexibleBrick copies the part's model and runs a per-type setup that finds
 * the two end sub-parts by name prefix and configures a MegaRope on the part's drawable, then
 * hooks selection clearing and switches the tool mode. While it is active, callers pick a rope
 * mass with getMegaRopeMass, store it in DraggingMass and move it with forceAFlexibleMass or
 * translateAFlexibleMass. DeactiveFlexibleBrick, called directly, on selection clearing or on
 * leaving the flexible tool mode, disables the rope and resets the tool to Select.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlexibleBrickManager
{
	public delegate void VoidDelegate();

	public VoidDelegate onActivate;
	public VoidDelegate onDeactivate;
	public VoidDelegate onPreDeactivate;

	public MegaRope activeMegaRope;

	private static FlexibleBrickManager _instance = null;
	private static readonly object syncRoot = new object();

	private FlexibleBrickManager()
	{
		// Switching to any tool mode other than the flexible element tool ends the active edit;
		// this handler is registered once, when the singleton is first built.
		Preferences.Instance.BelleMexConfig.onChangedToolMode += () =>
		{

			if (Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.FlexibleElementTool)
			{
				DeactiveFlexibleBrick();	
			}
		};
	}

	public static FlexibleBrickManager Instance
	{
		get
		{
			lock (syncRoot)
			{
				if (_instance == null)
				{
					_instance = new FlexibleBrickManager();
				}
			}
			return _instance;
		}
	}

	private void HandleClearSelectingSubBrick()
	{
		if (ActiveFlexibleBrick != null)
		{
			DeactiveFlexibleBrick();
		}
	}



	public LDrawPart ActiveFlexibleBrick { get; set; }

	public LDrawPart HeadBrick { get; set; }

	public LDrawPart TailBrick { get; set; }

    public  LDrawPart generateNewFlexibleLDrawPart(LDrawPart part)
	{

		// The part leaves connectivity before the model swap and is added back after it, so
		// connectivity follows the copied model.
		GlobalConnectivityManager.Instance.removePart(part.ParentStep, part);

		LDrawModel newModel = generateNewFlexibleLDrawModel(part.Model);


		part.PartName = newModel.FileName;
		part.Model = newModel;

		BelleMex.Instance.LoadedFile.addSubModel(newModel, true);
        part.Model.notifyModified();
		
		GlobalConnectivityManager.Instance.addPart(part);

		return part;
	}

	public LDrawModel generateNewFlexibleLDrawModel(LDrawModel model)
	{
		// The copy takes the source's file name as OriginalFilename when it has none, along with
		// the source's description and model name.
		LDrawModel flexibleBrickModel = new LDrawModel(BelleMex.Instance.LoadedFile, model);
		flexibleBrickModel.IsSubModel = true;
		if (string.IsNullOrEmpty(flexibleBrickModel.OriginalFilename))
		{
			flexibleBrickModel.OriginalFilename = model.FileName;
		}
		flexibleBrickModel.Description = model.Description;
		flexibleBrickModel.ModelName = model.ModelName;

	
		return flexibleBrickModel;
	}

	public void ActivateFlexibleBrick(LDrawPart part)
	{
		// A different part ends the current edit first; reactivating the same part skips that step
		// but still copies its model again below.
		if (ActiveFlexibleBrick != part)
		{
			DeactiveFlexibleBrick();
		}

		part = generateNewFlexibleLDrawPart(part);
        // Shortens Unity's fixed physics step to 0.01 s while a rope is simulated;
        // DeactiveFlexibleBrick sets it back to 0.05 s.
        Time.fixedDeltaTime = 0.01f;
        ActiveFlexibleBrick = part;

		// Part types without a case here get no rope setup, but the part stays active and the
		// hooks below still run.
		switch (part.Model.PartInfo.flexiblePartType)
		{
			case FlexiblePartType.Chain:
				activateChain();
				break;
			case FlexiblePartType.Hose:
				activateHose();
				break;
			case FlexiblePartType.Hose_3mm:
				activateHose_3mm();
				break;
			case FlexiblePartType.Hose_Tab:
				activateHose_Tab();
				break;
			case FlexiblePartType.String:
				activateString();
				break;
			case FlexiblePartType.SoftAxle:
				activateSoftAxle();
				break;
		}

		// Clearing the selection ends the edit; DeactiveFlexibleBrick removes this same handler
		// again.
		EventDelegate.Add(SelectionManager.Instance.onCleared, DeactiveFlexibleBrick);

		if (onActivate != null)
		{
			onActivate();
		}

		// Set last, after ActiveFlexibleBrick is assigned; the mode-change handler deactivates
		// only for other modes, so this switch leaves the edit running.
		Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.FlexibleElementTool;
	}

	private void activateChain()
	{
		// Keeps the part's name in step with the copied model's file name.
		if (!ActiveFlexibleBrick.PartName.Equals(ActiveFlexibleBrick.Model.FileName))
		{
			ActiveFlexibleBrick.PartName = ActiveFlexibleBrick.Model.FileName;
		}
		ActiveFlexibleBrick.Model.IsUsingSubBrickControl = true;


		// Uses the dictionary indexer, so this throws if the part has no drawable element in the
		// current world.
		Transform target = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;
		activeMegaRope = target.GetComponent<MegaRope>();


		Transform head = null;
        Transform tail = null;

		// The first child whose name starts with an end-piece prefix becomes the head, and each
		// later match replaces the tail, so with three matches the third is the tail and with one
		// match the tail stays null. HeadBrick and TailBrick are written only when a match is
		// found.
		for (int i = 0; i < target.childCount; i++)
		{
			Transform child = target.GetChild(i);

			if (child.gameObject.name.StartsWith("208.dat") || child.gameObject.name.StartsWith("s/15532s01.dat"))
			{
				if (head == null)
				{
					head = child;
					HeadBrick = child.GetComponent<DrawableElement>().LDrawPart;

                    
                }
				else
				{
					tail = child;
					TailBrick = child.GetComponent<DrawableElement>().LDrawPart;
                }
			}
		}

		// An existing MegaRope on the drawable is reused, so repeated activations do not stack
		// components.
		if (activeMegaRope == null)
		{
			activeMegaRope = target.gameObject.AddComponent<MegaRope>();
		}

		activeMegaRope.type = MegaRopeType.Chain;
		activeMegaRope.head = head;
		activeMegaRope.tail = tail;

		activeMegaRope.layer = new LayerMask();
		// Collision mask holding only the Default layer bit; Default is layer 0, so the value is
		// 1.
		activeMegaRope.layer.value = 1 << LayerMask.NameToLayer("Default");
		activeMegaRope.boxsize = 1;
		activeMegaRope.fixedends = true;

		activeMegaRope.radius = 4.5f;

		activeMegaRope.timeStep = 0.01f;
		activeMegaRope.timeScale = 10;
		activeMegaRope.gravity = new Vector3(0f, 0, 0);
		activeMegaRope.Mass = 0.01f;
		activeMegaRope.spring = 1;
		activeMegaRope.damp = 1;
		activeMegaRope.DoCollide = false;
		activeMegaRope.SelfCollide = true;
		activeMegaRope.IsForStudio = true;
		activeMegaRope.solverType = MegaRopeSolverType.Verlet;
		activeMegaRope.DisplayDebug = true;

		activeMegaRope.bounce = 1;
		activeMegaRope.pointMultiplier = 1;

		// Called after every setting above is assigned, and the component is enabled only
		// afterwards.
		activeMegaRope.InitForStudio();

		activeMegaRope.enabled = true;
	}


	private void activateHose()
	{
		if (!ActiveFlexibleBrick.PartName.Equals(ActiveFlexibleBrick.Model.FileName))
		{
			ActiveFlexibleBrick.PartName = ActiveFlexibleBrick.Model.FileName;
		}
		ActiveFlexibleBrick.Model.IsUsingSubBrickControl = true;


		Transform target = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;
		activeMegaRope = target.GetComponent<MegaRope>();


		Transform head = null;
		Transform tail = null;

		for (int i = 0; i < target.childCount; i++)
		{
			Transform child = target.GetChild(i);

			if (child.gameObject.name.StartsWith("79.dat"))
			{
				if (head == null)
				{
					head = child;
					HeadBrick = child.GetComponent<DrawableElement>().LDrawPart;
				}
				else
				{
					tail = child;
					TailBrick = child.GetComponent<DrawableElement>().LDrawPart;
				}
			}
		}

		if (activeMegaRope == null)
		{
			activeMegaRope = target.gameObject.AddComponent<MegaRope>();
		}

		activeMegaRope.type = MegaRopeType.Hose;
		activeMegaRope.head = head;
		activeMegaRope.tail = tail;

		activeMegaRope.layer = new LayerMask();
		activeMegaRope.layer.value = 1 << LayerMask.NameToLayer("Default");
		activeMegaRope.boxsize = 1;
		activeMegaRope.fixedends = true;

		activeMegaRope.radius = 4.5f;

		activeMegaRope.timeStep = 0.01f;
		activeMegaRope.timeScale = 10;
		activeMegaRope.gravity = new Vector3(0f, 0, 0);
		activeMegaRope.Mass = 0.01f;
		activeMegaRope.spring = 1;
		activeMegaRope.damp = 1;
		activeMegaRope.DoCollide = false;
		activeMegaRope.SelfCollide = true;
		activeMegaRope.IsForStudio = true;
		activeMegaRope.solverType = MegaRopeSolverType.Verlet;
		activeMegaRope.DisplayDebug = true;

		activeMegaRope.bounce = 1;

		// The hose adds torque springs to the chain's settings and leaves pointMultiplier unset.
		activeMegaRope.torqueSpringK = 1;
		activeMegaRope.torqueSpringK2 = 2.5f;
		activeMegaRope.torqueSpringMax = 1;

		activeMegaRope.InitForStudio();

		activeMegaRope.enabled = true;
	}

	private void activateHose_Tab()
	{
		if (!ActiveFlexibleBrick.PartName.Equals(ActiveFlexibleBrick.Model.FileName))
		{
			ActiveFlexibleBrick.PartName = ActiveFlexibleBrick.Model.FileName;
		}
		ActiveFlexibleBrick.Model.IsUsingSubBrickControl = true;


		Transform target = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;
		activeMegaRope = target.GetComponent<MegaRope>();


		Transform head = null;
		Transform tail = null;

		for (int i = 0; i < target.childCount; i++)
		{
			Transform child = target.GetChild(i);

			if (child.gameObject.name.StartsWith("750.dat") || child.gameObject.name.StartsWith("752.dat"))
			{
				if (head == null)
				{
					head = child;
					HeadBrick = child.GetComponent<DrawableElement>().LDrawPart;
				}
				else
				{
					tail = child;
					TailBrick = child.GetComponent<DrawableElement>().LDrawPart;
				}
			}
		}

		if (activeMegaRope == null)
		{
			activeMegaRope = target.gameObject.AddComponent<MegaRope>();
		}

		activeMegaRope.type = MegaRopeType.Hose_Tab;
		activeMegaRope.head = head;
		activeMegaRope.tail = tail;

		activeMegaRope.layer = new LayerMask();
		activeMegaRope.layer.value = 1 << LayerMask.NameToLayer("Default");
		activeMegaRope.boxsize = 1;
		activeMegaRope.fixedends = true;

		// Compared with the hose, Hose_Tab uses a radius of 2, a lighter mass of 0.003 and no
		// self-collision.
		activeMegaRope.radius = 2;

		activeMegaRope.timeStep = 0.01f;
		activeMegaRope.timeScale = 10;
		activeMegaRope.gravity = new Vector3(0f, 0, 0);
		activeMegaRope.Mass = 0.003f;
		activeMegaRope.spring = 1;
		activeMegaRope.damp = 1;
		activeMegaRope.DoCollide = false;
		activeMegaRope.SelfCollide = false;
		activeMegaRope.IsForStudio = true;
		activeMegaRope.solverType = MegaRopeSolverType.Verlet;
		activeMegaRope.DisplayDebug = true;

		activeMegaRope.bounce = 1;

		activeMegaRope.torqueSpringK = 1;
		activeMegaRope.torqueSpringK2 = 2f;
		activeMegaRope.torqueSpringMax = 1;

		activeMegaRope.InitForStudio();

		activeMegaRope.enabled = true;
	}


	private void activateSoftAxle()
	{
		if (!ActiveFlexibleBrick.PartName.Equals(ActiveFlexibleBrick.Model.FileName))
		{
			ActiveFlexibleBrick.PartName = ActiveFlexibleBrick.Model.FileName;
		}
		ActiveFlexibleBrick.Model.IsUsingSubBrickControl = true;


		Transform target = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;
		activeMegaRope = target.GetComponent<MegaRope>();


		Transform head = null;
		Transform tail = null;

		for (int i = 0; i < target.childCount; i++)
		{
			Transform child = target.GetChild(i);

			if (child.gameObject.name.StartsWith("softaxleendtip.dat"))
			{
				if (head == null)
				{
					head = child;
					HeadBrick = child.GetComponent<DrawableElement>().LDrawPart;
				}
				else
				{
					tail = child;
					TailBrick = child.GetComponent<DrawableElement>().LDrawPart;
				}
			}
		}

		if (activeMegaRope == null)
		{
			activeMegaRope = target.gameObject.AddComponent<MegaRope>();
		}

		activeMegaRope.type = MegaRopeType.SoftAxle;
		activeMegaRope.head = head;
		activeMegaRope.tail = tail;

		activeMegaRope.layer = new LayerMask();
		activeMegaRope.layer.value = 1 << LayerMask.NameToLayer("Default");
		activeMegaRope.boxsize = 1;
		activeMegaRope.fixedends = true;

		activeMegaRope.radius = 4.0f;
		// SoftAxle sets an inner radius as well as the outer one, a stiffer spring of 4 and no
		// self-collision.
		activeMegaRope.innerRadius = 2.0f;

		activeMegaRope.timeStep = 0.1f;
		activeMegaRope.timeScale = 10;
		activeMegaRope.gravity = new Vector3(0f, 0, 0);
		activeMegaRope.Mass = 0.01f;
		activeMegaRope.spring = 4f;
		activeMegaRope.damp = 1;
		activeMegaRope.DoCollide = false;
		activeMegaRope.SelfCollide = false;
		activeMegaRope.IsForStudio = true;
		activeMegaRope.solverType = MegaRopeSolverType.Verlet;
		activeMegaRope.DisplayDebug = true;

		activeMegaRope.bounce = 1;

		activeMegaRope.torqueSpringK = 10;
		activeMegaRope.torqueSpringK2 = 1.23f;
		activeMegaRope.torqueSpringMax = 2;

		// Tube mesh with 16 sides and 0.5 segments per unit of length.
		activeMegaRope.softAxleMesher.sides = 16;
		activeMegaRope.softAxleMesher.SegsPerUnit = 0.5f;

		activeMegaRope.InitForStudio();

		// Replaces the 0.1 step set above, using RopeLength read after InitForStudio: 0.01 ×
		// length / 50, capped at 0.05. A length of 100 gives 0.02; a length of 300 would give 0.06
		// and is capped to 0.05.
		activeMegaRope.timeStep = Mathf.Min(0.01f * activeMegaRope.RopeLength / 50f, 0.05f);

		activeMegaRope.enabled = true;
	}
	

	private void activateString()
	{
		if (!ActiveFlexibleBrick.PartName.Equals(ActiveFlexibleBrick.Model.FileName))
		{
			ActiveFlexibleBrick.PartName = ActiveFlexibleBrick.Model.FileName;
		}
		ActiveFlexibleBrick.Model.IsUsingSubBrickControl = true;


		Transform target = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;
		activeMegaRope = target.GetComponent<MegaRope>();


		Transform head = null;
		Transform tail = null;

		for (int i = 0; i < target.childCount; i++)
		{
			Transform child = target.GetChild(i);

			if (child.gameObject.name.StartsWith("572a.dat"))
			{
				if (head == null)
				{
					head = child;
					HeadBrick = child.GetComponent<DrawableElement>().LDrawPart;
				}
				else
				{
					tail = child;
					TailBrick = child.GetComponent<DrawableElement>().LDrawPart;
				}
			}
		}

		if (activeMegaRope == null)
		{
			activeMegaRope = target.gameObject.AddComponent<MegaRope>();
		}

		// The string part is simulated with the Rope type and far weaker torque springs than the
		// hoses.
		activeMegaRope.type = MegaRopeType.Rope;
		activeMegaRope.head = head;
		activeMegaRope.tail = tail;

		activeMegaRope.layer = new LayerMask();
		activeMegaRope.layer.value = 1 << LayerMask.NameToLayer("Default");
		activeMegaRope.boxsize = 1;
		activeMegaRope.fixedends = true;

		activeMegaRope.radius = 1.5f;

		activeMegaRope.timeStep = 0.01f;
		activeMegaRope.timeScale = 10;
		activeMegaRope.gravity = new Vector3(0f, 0, 0);
		activeMegaRope.Mass = 0.01f;
		activeMegaRope.spring = 1;
		activeMegaRope.damp = 1;
		activeMegaRope.DoCollide = false;
		activeMegaRope.SelfCollide = true;
		activeMegaRope.IsForStudio = true;
		activeMegaRope.solverType = MegaRopeSolverType.Verlet;
		activeMegaRope.DisplayDebug = true;

		activeMegaRope.bounce = 1;

		activeMegaRope.torqueSpringK = 0.1f;
		activeMegaRope.torqueSpringK2 = 0.25f;
		activeMegaRope.torqueSpringMax = 0.25f;

		activeMegaRope.InitForStudio();

		activeMegaRope.enabled = true;
	}

	private void activateHose_3mm()
	{
		if (!ActiveFlexibleBrick.PartName.Equals(ActiveFlexibleBrick.Model.FileName))
		{
			ActiveFlexibleBrick.PartName = ActiveFlexibleBrick.Model.FileName;
		}
		ActiveFlexibleBrick.Model.IsUsingSubBrickControl = true;


		Transform target = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;
		activeMegaRope = target.GetComponent<MegaRope>();


		Transform head = null;
		Transform tail = null;

		for (int i = 0; i < target.childCount; i++)
		{
			Transform child = target.GetChild(i);

			if (child.gameObject.name.StartsWith("u9053.dat"))
			{
				if (head == null)
				{
					head = child;
					HeadBrick = child.GetComponent<DrawableElement>().LDrawPart;
				}
				else
				{
					tail = child;
					TailBrick = child.GetComponent<DrawableElement>().LDrawPart;
				}
			}
		}

		if (activeMegaRope == null)
		{
			activeMegaRope = target.gameObject.AddComponent<MegaRope>();
		}

		activeMegaRope.type = MegaRopeType.Hose_3mm;
		activeMegaRope.head = head;
		activeMegaRope.tail = tail;

		activeMegaRope.layer = new LayerMask();
		activeMegaRope.layer.value = 1 << LayerMask.NameToLayer("Default");
		activeMegaRope.boxsize = 1;
		activeMegaRope.fixedends = true;

		activeMegaRope.radius = 4.0f;
		activeMegaRope.innerRadius = 2.0f;

		activeMegaRope.timeStep = 0.1f;
		activeMegaRope.timeScale = 10;
		activeMegaRope.gravity = new Vector3(0f, 0, 0);
		activeMegaRope.Mass = 0.01f;
		// Same setup as the soft axle except for a spring of 2, a torqueSpringK2 of 1.2 and its
		// own mesher.
		activeMegaRope.spring = 2f;
		activeMegaRope.damp = 1;
		activeMegaRope.DoCollide = false;
		activeMegaRope.SelfCollide = false;
		activeMegaRope.IsForStudio = true;
		activeMegaRope.solverType = MegaRopeSolverType.Verlet;
		activeMegaRope.DisplayDebug = true;

		activeMegaRope.bounce = 1;

		activeMegaRope.torqueSpringK = 10;
		activeMegaRope.torqueSpringK2 = 1.2f;
		activeMegaRope.torqueSpringMax = 2;

		activeMegaRope.hose3mmMesher.sides = 16;
		activeMegaRope.hose3mmMesher.SegsPerUnit = 0.5f;

		activeMegaRope.InitForStudio();

		activeMegaRope.timeStep = Mathf.Min(0.01f * activeMegaRope.RopeLength / 50f, 0.05f);

		activeMegaRope.enabled = true;
	}

	public void DeactiveFlexibleBrick()
	{
		if (ActiveFlexibleBrick == null)
		{
			return;
		}

		// Going through the setter first drops the target-position pull on the old mass.
		if (DraggingMass != null)
		{
			DraggingMass = null;
		}

		SelectionManager.Instance.IsOnDraggingBrick = false;
		SelectionManager.Instance.DraggingBrick = null;


		// Runs while ActiveFlexibleBrick and the rope are still set, so listeners can still read
		// them.
		if (onPreDeactivate != null)
		{
			onPreDeactivate();
		}
		Time.fixedDeltaTime = 0.05f;

		ActiveFlexibleBrick.Model.IsUsingSubBrickControl = false;

		Transform target = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;
		// The component is fetched again from the drawable and only disabled, not removed, so a
		// later activation reuses it.
		activeMegaRope = target.GetComponent<MegaRope>();
		if (activeMegaRope != null)
		{
			activeMegaRope.enabled = false;
		}

		ActiveFlexibleBrick.Model.notifyModified();

		// Kept for the collaboration call at the end, after the field has been cleared.
		LDrawPart wannaClosedLDprat = ActiveFlexibleBrick;

		// Cleared before the tool mode changes, so if that change re-enters this method through
		// the constructor's handler, it returns at the null check.
		ActiveFlexibleBrick = null;
		activeMegaRope = null;


		EventDelegate.Remove(SelectionManager.Instance.onCleared, DeactiveFlexibleBrick);

		if (onDeactivate != null)
		{
			onDeactivate();
		}

		Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;

		// Collaboration is told only when its target file is the loaded file.
		if (CollaborationManager.current.TargetFile == BelleMex.Instance.LoadedFile)
		{
			CollaborationManager.current.EndEditFlexibleElement(wannaClosedLDprat);
		}
	}










	/// <summary>
	/// Rope mass currently being dragged; assigning any new value, null included, first drops the
	/// pull toward the target position on the previous mass.
	/// </summary>
	MegaRopeMass m_DraggingMass;
	public MegaRopeMass DraggingMass
	{
		get
		{
			return m_DraggingMass;
		}
		set
		{
			if (m_DraggingMass != null)
			{
				removeForceToFlexibleMass();
			}

			m_DraggingMass = value;
		}
	}



	/// <summary>
	/// Gathers the selected sub-brick's connectivity other than holes and studs, plus those of its
	/// stud and hole matrix items whose occupied area is Full. For a dragged mass that is neither
	/// end, only one entry is returned, taken at the mass's index in masses minus one, so a mass at
	/// index 3 picks results[2]. End masses get the whole list.
	/// </summary>
	public List<IConnectivity> GetConnectivityListForDraggingMass()
	{
		List<IConnectivity> results = new List<IConnectivity>();
		foreach (IConnectivity conn in SelectionManager.Instance.SelectingSubBrick.ConnectivityList)
		{
			if (conn.ConnType == PhysicalT.Hole || conn.ConnType == PhysicalT.Stud)
			{
				continue;
			}
			results.Add(conn);
		}

		foreach (MatrixItem item in SelectionManager.Instance.SelectingSubBrick.StudMatrixItemList)
		{
			if (item.OccupiedArea != (uint)MatrixItem.OccupiedAreaType.Full)
			{
				continue;
			}
			results.Add(item);
		}

		foreach (MatrixItem item in SelectionManager.Instance.SelectingSubBrick.HoleMatrixItemList)
		{
			if (item.OccupiedArea != (uint)MatrixItem.OccupiedAreaType.Full)
			{
				continue;
			}
			results.Add(item);
		}

		if (DraggingMass != activeMegaRope.massForHead && DraggingMass != activeMegaRope.massForTail)
		{
			int index = activeMegaRope.masses.IndexOf(DraggingMass) - 1;

			IConnectivity targetConn = results[index];
			results.Clear();
			results.Add(targetConn);
		}

		return results;
	}

	/// <summary>
	/// Set by getMegaRopeMass to tell whether the picked mass is the head or tail mass.
	/// </summary>
	public bool IsDraggingMassAEndNode { get; set; }

	public bool IsEndNode(LDrawPart part)
	{
		// False whenever no brick is active, even if part equals the stored HeadBrick or
		// TailBrick.
		return ActiveFlexibleBrick != null && (part == HeadBrick || part == TailBrick);
	}

	/// <summary>
	/// End parts map straight to the head or tail mass; any other part gets the mass nearest to
	/// position by straight-line distance.
	/// </summary>
	public MegaRopeMass getMegaRopeMass(LDrawPart part, Vector3 position)
	{
		if (activeMegaRope.head != null && part == activeMegaRope.head.GetComponent<DrawableElement>().LDrawPart)
		{
			IsDraggingMassAEndNode = true;
			return activeMegaRope.massForHead;
		}

		if (activeMegaRope.tail != null && part == activeMegaRope.tail.GetComponent<DrawableElement>().LDrawPart)
		{
			IsDraggingMassAEndNode = true;
			return activeMegaRope.massForTail;
		}


		IsDraggingMassAEndNode = false;
		float minDistance = float.MaxValue;
		float newDistance;

		MegaRopeMass findTarget = null;
		for (int i = 0; i < activeMegaRope.masses.Count; i++)
		{ 
			newDistance = (activeMegaRope.masses[i].pos - position).magnitude;

			// i == 0 seeds the search with the first mass, and the strict less-than keeps the
			// earlier mass on a tie. With no masses the result is null and the flag stays false.
			if (i == 0 || newDistance < minDistance)
			{
				minDistance = newDistance;
				findTarget = activeMegaRope.masses[i];

				if (findTarget == activeMegaRope.massForHead || findTarget == activeMegaRope.massForTail)
				{
					IsDraggingMassAEndNode = true;
				}
				else
				{
					IsDraggingMassAEndNode = false;
				}
			}
		}

		return findTarget;
	}

	public void removeForceToFlexibleMass()
	{
		if (DraggingMass != null)
		{
			DraggingMass.isActiveTargetPos = false;
		}
	}

	/// <summary>
	/// Only sets a target that the simulation pulls the mass toward, while translateAFlexibleMass
	/// also moves the mass at once; both need DraggingMass to be non-null.
	/// </summary>
	public void forceAFlexibleMass(Vector3 newPos)
	{
		DraggingMass.targetPos = newPos;
		DraggingMass.isActiveTargetPos = true;
	}


	public void translateAFlexibleMass(Vector3 newPos)
    {
		DraggingMass.pos = newPos;
		DraggingMass.targetPos = newPos;
		DraggingMass.isActiveTargetPos = true;
	}

    /// <summary>
    /// For Hose_3mm models with control points, replaces the connectivity of the third primitive in
    /// the first step with one bar axle of length 5 per control point.
    /// </summary>
    public void generateConnectivityForFlexibleBrick(LDrawPart part)
    {
		LDrawModel m = part.Model;
		if (m.PartInfo != null && m.PartInfo.flexiblePartType == FlexiblePartType.Hose_3mm && m.ControlPointPositionForFlexiblePart != null)
		{
			// The cast yields null when that primitive is not an LDrawPart, and then nothing is
			// generated.
			LDrawPart hose_3mm = m.Steps[0].SubPrimitives[2] as LDrawPart;
			float dist_hose_3mm = 5f;

			if (hose_3mm != null)
			{
				hose_3mm.ConnectivityList = new List<IConnectivity>();

				for (int i = 0; i < m.ControlPointPositionForFlexiblePart.Count; i++)
				{
					Axle conn_hose_3mm = new Axle();
					conn_hose_3mm.AxleType = AxleT.Bar;
					conn_hose_3mm.length = dist_hose_3mm;
					conn_hose_3mm.ParentPart = hose_3mm;
					conn_hose_3mm.OriginalParentPart = hose_3mm;
					// Each axle sits at its control point with its local down axis turned toward
					// the next point; the last axle uses the direction from the previous point.
					// With points (0,0,0) and (0,-10,0) that direction is straight down, so both
					// rotations are identity.
					if (i == m.ControlPointPositionForFlexiblePart.Count - 1)
					{
						conn_hose_3mm.TransformMatrix = Matrix4x4.TRS(m.ControlPointPositionForFlexiblePart[i], Quaternion.FromToRotation(Vector3.down, m.ControlPointPositionForFlexiblePart[i] - m.ControlPointPositionForFlexiblePart[i - 1]), Vector3.one);
					}
					else
					{
						conn_hose_3mm.TransformMatrix = Matrix4x4.TRS(m.ControlPointPositionForFlexiblePart[i], Quaternion.FromToRotation(Vector3.down, m.ControlPointPositionForFlexiblePart[i + 1] - m.ControlPointPositionForFlexiblePart[i]), Vector3.one);

					}
					hose_3mm.ConnectivityList.Add(conn_hose_3mm);
				}
			}
		}
	}
}
