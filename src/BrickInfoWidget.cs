/*
 * Shows exactly one of seven info panels, chosen by what is currently selected. The selection,
 * model, submodel-editing and flexible-brick event handlers only raise a dirty flag. Update then
 * classifies the selection at most once per frame, activates the matching panel and broadcasts
 * UpdateAnchors. Start sets Current, subscribes to the events and shows the initial view, and
 * OnDestroy removes the same subscriptions. Closing all models hides every panel at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class BrickInfoWidget : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start; OnDestroy does not clear it.
    /// </summary>
    public static BrickInfoWidget Current;
    public Situation situationVariable = Situation.StandbyView;
    /// <summary>
    /// Dirty flag set by every change handler and cleared in Update, so a burst of events within
    /// one frame produces a single recognition pass.
    /// </summary>
    private bool mChangedSelectBricks;

    public BrickInfo_StandbyView biStandbyView;
    public BrickInfo_SingleBrickSelectionView biSingleBrickSelectionView;
    public BrickInfo_MultipleBricksSelection biMultipleBricksSelectionView;
    public BrickInfo_MultipleSubmodelsSelection biMultipleSubmodelsSelectionView;
    public BrickInfo_SubModelSelectionView biSubModelSelectionView;
    public BrickInfo_AssemblySelectionView biAssemblySelectionView;
    public BrickInfo_FlexibleElementSelectionView biFlexibleElementSelectionView;

    /// <summary>
    /// setActiveView has no case for PointingBrickView, so passing it hides every panel and reaches
    /// the error log in the default branch.
    /// </summary>
    public enum Situation
    {
        None,
        StandbyView,
        SingleBrickSelectionView,
        MultipleBricksSelection,
        SubModelSelectionView,
        MultipleSubmodelsSelection,
        AssemblySelectionView,
        FlexibleElementSelectionView,
        PointingBrickView
    }

    /// <summary>
    /// The overloads exist only to match the different delegate signatures of the subscribed
    /// events; each one ignores its arguments and marks the view as dirty.
    /// </summary>
    private void HandleOnChangedSelectBrick()
    {
        mChangedSelectBricks = true;
    }

    private void HandleOnChangedSelectBrick(LDrawPrimitive part)
    {
        mChangedSelectBricks = true;
    }

    private void HandleOnChangedSelectBrick(LDrawStep step, LDrawPrimitive part)
    {
        mChangedSelectBricks = true;
    }

    private void HandleOnChangedSelectBrick(LDrawStep step)
    {
        mChangedSelectBricks = true;
    }

    private void HandleOnCloseAll()
    {
        disableAllView();
    }

    /// <summary>
    /// The overloaded method group binds to whichever HandleOnChangedSelectBrick overload matches
    /// each event's delegate type; every subscription here needs a matching removal in OnDestroy.
    /// </summary>
    private void initEventHandler()
    {
        EventDelegate.Add(SelectionManager.Instance.onChanged, OnChangedSelectBricks);

        // Remove() is executed at OnDestroy().
        BelleMex.Instance.onAddPrimitivie += HandleOnChangedSelectBrick;
        BelleMex.Instance.onRemovePrimitivie += HandleOnChangedSelectBrick;
        BelleMex.Instance.onChangeColorPrimitive += HandleOnChangedSelectBrick;
        BelleMex.Instance.onAddStep += HandleOnChangedSelectBrick;
        BelleMex.Instance.onRemoveStep += HandleOnChangedSelectBrick;
        BelleMex.Instance.onCompleteOpenModel += HandleOnChangedSelectBrick;
        BelleMex.Instance.onActiveModelChanged += HandleOnChangedSelectBrick;
        SubModelEditingManager.Instance.onPostEditingSubModelChanged += HandleOnChangedSelectBrick;
        BelleMex.Instance.onCloseAll += HandleOnCloseAll;
        FlexibleBrickManager.Instance.onActivate += HandleOnChangedSelectBrick;
        FlexibleBrickManager.Instance.onDeactivate += HandleOnChangedSelectBrick;
    }

    /// <summary>
    /// Mirrors initEventHandler line for line. A subscription left here would keep the singleton
    /// events invoking handlers on a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        // Remove listeners.
        EventDelegate.Remove(SelectionManager.Instance.onChanged, OnChangedSelectBricks);
        BelleMex.Instance.onAddPrimitivie -= HandleOnChangedSelectBrick;
        BelleMex.Instance.onRemovePrimitivie -= HandleOnChangedSelectBrick;
        BelleMex.Instance.onChangeColorPrimitive -= HandleOnChangedSelectBrick;
        BelleMex.Instance.onAddStep -= HandleOnChangedSelectBrick;
        BelleMex.Instance.onRemoveStep -= HandleOnChangedSelectBrick;
        BelleMex.Instance.onCompleteOpenModel -= HandleOnChangedSelectBrick;
        BelleMex.Instance.onActiveModelChanged -= HandleOnChangedSelectBrick;
        SubModelEditingManager.Instance.onPostEditingSubModelChanged -= HandleOnChangedSelectBrick;
        BelleMex.Instance.onCloseAll -= HandleOnCloseAll;
        FlexibleBrickManager.Instance.onActivate -= HandleOnChangedSelectBrick;
        FlexibleBrickManager.Instance.onDeactivate -= HandleOnChangedSelectBrick;
    }

    /// <summary>
    /// All panels are hidden first, so at most one is active afterwards; for None every panel stays
    /// hidden.
    /// </summary>
    private void setActiveView(Situation situ)
    {
        disableAllView();

        switch (situ)
        {
            case Situation.None:
                break;
            case Situation.StandbyView:
                biStandbyView.gameObject.SetActive(true);
                biStandbyView.changeInfo();
                break;
            case Situation.SingleBrickSelectionView:
                biSingleBrickSelectionView.gameObject.SetActive(true);
                biSingleBrickSelectionView.changeInfo();
                break;
            case Situation.MultipleBricksSelection:
                biMultipleBricksSelectionView.gameObject.SetActive(true);
                biMultipleBricksSelectionView.changeInfo();
                break;
            case Situation.MultipleSubmodelsSelection:
                biMultipleSubmodelsSelectionView.gameObject.SetActive(true);
                biMultipleSubmodelsSelectionView.changeInfo();
                break;
            case Situation.SubModelSelectionView:
                biSubModelSelectionView.gameObject.SetActive(true);
                biSubModelSelectionView.changeInfo();
                break;
            case Situation.AssemblySelectionView:
                biAssemblySelectionView.gameObject.SetActive(true);
                biAssemblySelectionView.changeInfo();
                break;
            case Situation.FlexibleElementSelectionView:
                biFlexibleElementSelectionView.gameObject.SetActive(true);
                biFlexibleElementSelectionView.changeInfo();
                break;
            default:
                Debug.LogError("This is a strange situation!! Please, check situation enum in this code.");
                break;
        }
    }

    /// <summary>
    /// Checks run in a fixed order. With no loaded file the result is None whatever is selected; a
    /// null or empty list gives Standby; one part is classified by containsSubmodelOrAssembly; more
    /// than one gives the submodel list only when every part is a user-level submodel. For example,
    /// two selected parts where one is an ordinary brick give MultipleBricksSelection.
    /// </summary>
    private void situationRecognition(List<LDrawPart> listSelection)
    {
        if (BelleMex.Instance.LoadedFile == null)
            setActiveView(Situation.None);
        else if (listSelection == null || listSelection.Count == 0)
            setActiveView(Situation.StandbyView);
        else if (listSelection.Count == 1)
        {
            // 1 gives the submodel view, 2 the assembly view and 3 the flexible element view.
            // Anything else falls to the single brick view.
            switch (containsSubmodelOrAssembly(listSelection))
            {
                case 1: setActiveView(Situation.SubModelSelectionView); break;
                case 2: setActiveView(Situation.AssemblySelectionView); break;
                case 3: setActiveView(Situation.FlexibleElementSelectionView); break;
                default: setActiveView(Situation.SingleBrickSelectionView); break;
            }
        }
        else if (listSelection.Count > 1)
        {
            if (!containsOnlySubmodels(listSelection))
                setActiveView(Situation.MultipleBricksSelection);
            else
                setActiveView(Situation.MultipleSubmodelsSelection);
        }
    }

    /// <summary>
    /// Returns true for an empty list, since the loop never finds a non-submodel; here it is only
    /// called with more than one part.
    /// </summary>
    public static bool containsOnlySubmodels(List<LDrawPart> listSelection)
    {
        for (int i = 0; i < listSelection.Count; i++)
        {
            if (!listSelection[i].Model.IsUserLevelSubModel)
                return false;
        }

        return true;
    }

    /// <summary>
    /// The checks run per element in the order flexible, submodel, assembly, and the first match
    /// returns. A part that is both flexible and a submodel therefore yields 3, and PartInfo is
    /// null-checked only for the assembly test. A 0 means none matched.
    /// </summary>
    private int containsSubmodelOrAssembly(List<LDrawPart> listSelection)
    {
        for (int i = 0; i < listSelection.Count; i++)
        {
            if (listSelection[i].Model.IsFlexibleBrick)
            {
                return 3;
            }

            if (listSelection[i].Model.IsUserLevelSubModel)
            {
                return 1;
            }

            if (listSelection[i].Model.PartInfo != null && listSelection[i].Model.PartInfo.isAssembly)
            {
                return 2;
            }
        }

        return 0;
    }

    /// <summary>
    /// BroadcastMessage reaches this object and all of its children; DontRequireReceiver avoids an
    /// error when no component implements UpdateAnchors. The flag is cleared only after the pass.
    /// </summary>
    void Update()
    {
        if (mChangedSelectBricks)
        {
            situationRecognition(SelectionManager.Instance.SelectingList);
            BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
            mChangedSelectBricks = false;
        }
    }

    void Start()
    {
        Current = this;
        initEventHandler();
        // Passing null yields None before any file is loaded and Standby otherwise.
        situationRecognition(null);
    }

    /// <summary>
    /// Parameterless form required by the SelectionManager EventDelegate callback.
    /// </summary>
    private void OnChangedSelectBricks()
    {
        mChangedSelectBricks = true;
    }

    /// <summary>
    /// Dereferences all seven panel fields, so each one must be assigned in the inspector.
    /// </summary>
    private void disableAllView()
    {
        biStandbyView.gameObject.SetActive(false);
        biSingleBrickSelectionView.gameObject.SetActive(false);
        biMultipleBricksSelectionView.gameObject.SetActive(false);
        biMultipleSubmodelsSelectionView.gameObject.SetActive(false);
        biSubModelSelectionView.gameObject.SetActive(false);
        biAssemblySelectionView.gameObject.SetActive(false);
        biFlexibleElementSelectionView.gameObject.SetActive(false);
    }
}
