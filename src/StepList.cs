/*
 * Shows the loaded model's build steps, their parts and nested submodels as a scrolling list, and
 * turns row clicks, drags and keyboard moves into step selection, brick selection or step
 * reordering. A tree of item metas rooted at m_modelMetaForFile is flattened depth-first into
 * m_originalAllMetaList, narrowed by the search keyword into m_allMetaList, and only about one
 * screen's worth of row prefabs is ever instantiated and repositioned as the view scrolls. Events
 * from BelleMex, SelectionManager, Preferences, SubModelEditingManager and the search box mostly
 * just set dirty flags. Update consumes those flags once per frame in a fixed order: rebuild the
 * tree, reindex, refilter, redraw, then per-row state and scroll adjustments. In show-by-step mode
 * a click on a step or part changes which bricks are shown; otherwise it edits the step selection
 * set or SelectionManager according to the platform's modifier keys.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class StepList : MonoBehaviour
{
	/// <summary>
	/// Box, LineStep and LineItem are 0, 1 and 2 and double as indexes into
	/// dragDropHighlightItemList; None (-1) means no highlight sprite is showing.
	/// </summary>
	public enum DragDropHighlightType
	{
		None = -1,
		Box,
		LineStep,
		LineItem,
	}

	/// <summary>
	/// Receives the distance the scroll view moved since the previous report, computed in
	/// OnScrollViewMove as old y minus new y.
	/// </summary>
	public delegate void FloatInpuDelegate(float y);
	/// <summary>
	/// Search mode parsed in HandleFilterChanged: "=id(name)" matches a model name exactly,
	/// "=warning()" keeps flagged parts, None is plain text search.
	/// </summary>
	private enum SpecialKeywordT
	{
		ID = 0,
		Warning,
		None,
	};

	/// <summary>
	/// Set to the last StepList whose Start ran.
	/// </summary>
	public static StepList current;

	public GameObject StepItemPreFab;
	public GameObject SubModelItemPreFab;
	public GameObject BrickItemPreFab;
	public GameObject AddStepItemPreFab;
	public GameObject EmptyStepItemPreFab;
	public GameObject m_AddStepItem;
	/// <summary>
	/// Step rows in the step selection; the helpers that add or clear entries also set or clear
	/// each meta's IsSelected so the rows draw to match.
	/// </summary>
	private HashSet<StepList_StepItemMeta> m_selectedStepItemSet = new HashSet<StepList_StepItemMeta>();
	private StepList_SubModelItemMeta m_activeModelMeta;
	private bool m_isExpandingLastStep;
	private bool m_isScrollGotoBottom;
	/// <summary>
	/// Root meta for the loaded file's active model; ReBuildAll replaces it with a new tree.
	/// </summary>
	StepList_SubModelItemMeta m_modelMetaForFile = new StepList_SubModelItemMeta();
	private int m_scrollViewHeight;

	/// <summary>
	/// +1 scrolls toward the top, -1 toward the bottom, 0 stops; set by CheckAutoScrollMove and
	/// applied a step at a time in Update.
	/// </summary>
	private int m_autoScrollDirection;
	/// <summary>
	/// Scroll view local y at the last report, the baseline for the distance passed to
	/// onAutoScrollMove.
	/// </summary>
	private float m_scrollPosition;

	private DragDropHighlightType dragDropHighlightType = DragDropHighlightType.None;
	private List<UISprite> dragDropHighlightItemList = new List<UISprite>();


	/// <summary>
	/// Row count of m_allMetaList, reset by every HandleFilterChanged; all window and scrollbar
	/// math divides or clamps by it.
	/// </summary>
	private int m_numOfItems = 3;

	/// <summary>
	/// Filtered rows in display order; row i is drawn at y = -i * ItemHeight.
	/// </summary>
	private List<IStepList_ItemMeta> m_allMetaList = new List<IStepList_ItemMeta>();
	/// <summary>
	/// Unfiltered flattened tree; each meta's Index is its position in this list, which can differ
	/// from its position in m_allMetaList while a search is active.
	/// </summary>
	private List<IStepList_ItemMeta> m_originalAllMetaList = new List<IStepList_ItemMeta>();
	/// <summary>
	/// Single trailing "add step" row that CalculateIndexingOfItems appends after every rebuild of
	/// the flat list.
	/// </summary>
	private StepList_ItemMeta m_addStepMeta = new StepList_ItemMeta(MetaTypeT.AddStep);

	private LDrawStep m_CurrentStep;
	/// <summary>
	/// Holds the step of the only selected step row, or null when zero or several are selected (see
	/// handleAssignCurrentStep); assigning the same value does nothing.
	/// </summary>
	public LDrawStep CurrentStep {
		get { return m_CurrentStep; }
		set { if (m_CurrentStep == value) { return; }
			m_CurrentStep = value;
		}
	}

	public CollapsingInfoSet CollapsingHistoryForFile {
		get { return m_modelMetaForFile.collapsingHistory; }
	}

	/// <summary>
	/// Falls back to the file root meta when unset, so ReBuildAll can clear it and the next read
	/// returns the new root.
	/// </summary>
	public StepList_SubModelItemMeta ActiveModelMeta {
		get {
			if (m_activeModelMeta == null) {
				m_activeModelMeta = m_modelMetaForFile;
			}
			return m_activeModelMeta;
		}
		set { m_activeModelMeta = value; }
	}

	/// <summary>
	/// Builds a fresh set of steps on every read, so changing the returned set does not change the
	/// selection.
	/// </summary>
	public HashSet<LDrawStep> SelectedStepItemSet {
		get {  HashSet<LDrawStep> result = new HashSet<LDrawStep>();

			foreach (StepList_StepItemMeta itemMeta in m_selectedStepItemSet) {
				result.Add(itemMeta.Step);
			}
			return result;
		}
	}

	private UIFlow flowlayout;
	private UIScrollView scrollView;
	private UIWidget scrollViewWidget;
	private UIScrollBar verticalScrollBar;
	private UIPanel uiPanel;
	/// <summary>
	/// Dirty flags raised by event handlers and consumed in Update, which keeps rebuild, reindex,
	/// filter and redraw work to at most once per frame each.
	/// </summary>
	private bool m_isNeedUpdateFilteredResult;
	private bool m_isNeedExpandFilteredResult;
	private bool m_isNeedReDrawAll;
	private bool m_isNeedRebuildAll;
	private bool m_isNeedToRecalucateItemIndex;
	private bool m_isNeedAdjustScrollingToShowSelectingStep;

	/// <summary>
	/// Fixed row height in pixels; the total height, row positions and visible row counts all
	/// derive from it, e.g. 100 rows give a total height of 2200.
	/// </summary>
	private const int ItemHeight = 22;
	private float m_totalHeight;

	private bool m_isNeedAdjustScrollingToShowSelectingBrick;
	/// <summary>
	/// Reused holder for the per-row UpdateState loop in Update.
	/// </summary>
	private IStepList_ItemMeta m_tempItemMetaForUpdate;

	private event FloatInpuDelegate onAutoScrollMove;

	/// <summary>
	/// Clears IsSelected on each selected meta before emptying the set so their rows redraw as
	/// unselected, and drops CurrentStep.
	/// </summary>
	public void clearSelctingStepList() {
		foreach (StepList_StepItemMeta stepItemMeta in m_selectedStepItemSet) {
			stepItemMeta.IsSelected = false;
		}
		m_selectedStepItemSet.Clear();
		CurrentStep = null;
	}

	/// <summary>
	/// Collapses the whole tree and scrolls to the top; if nothing is selected it selects
	/// BelleMex's current step, which must be a key of the active model's step map. Scrolling to
	/// that step is deferred to Update.
	/// </summary>
	public void collapseAll() {
		collapseAll(ActiveModelMeta);
		verticalScrollBar.value = 0;
		scrollView.UpdatePosition();
		if (m_selectedStepItemSet.Count == 0) {
			AddStepItemMetaToSelectedStepItemSet(ActiveModelMeta.m_stepToStepItemMap[BelleMex.Instance.CurrentStep]);
		}
		m_isNeedAdjustScrollingToShowSelectingStep = true;
	}

	/// <summary>
	/// Collapses every step of this model, then every submodel row among its parts, recursing into
	/// each submodel; brick rows have no collapse state to change.
	/// </summary>
	private void collapseAll(StepList_SubModelItemMeta modelItemMeta) {
		foreach (StepList_StepItemMeta stepItemMeta in modelItemMeta.m_stepToStepItemMap.Values) {
			stepItemMeta.IsCollapsed = true;
		}
		foreach (StepList_PartItemMeta partItemMeta in modelItemMeta.m_partToItemMap.Values) {
			if (partItemMeta is StepList_SubModelItemMeta)
			{
				(partItemMeta as StepList_SubModelItemMeta).IsCollapsed = true;
				collapseAll(partItemMeta as StepList_SubModelItemMeta);
			}
		}
	}

	/// <summary>
	/// When a submodel is being edited, walks EditingPartHList from the root, expanding each
	/// submodel row on the path and the step containing it, so modelItemMeta ends at the edited
	/// submodel; the walk stops early at the first path entry not found in the current map. Only
	/// that model's own steps are then expanded, not nested submodels.
	/// </summary>
	public void expandAll() {
		StepList_SubModelItemMeta modelItemMeta = ActiveModelMeta;
		if (SubModelEditingManager.Instance.EditingPart != null) {
			modelItemMeta = ActiveModelMeta;

			StepList_PartItemMeta partItemMeta;
			for (int i = 0; i < SubModelEditingManager.Instance.EditingPartHList.Count; ++i) {
				if (!modelItemMeta.m_partToItemMap.TryGetValue(SubModelEditingManager.Instance.EditingPartHList[i], out partItemMeta)) {
					break;
				}
				modelItemMeta = partItemMeta as StepList_SubModelItemMeta;
				if (modelItemMeta.IsCollapsed) {
					modelItemMeta.IsCollapsed = false;
				}
				if (modelItemMeta.ParentStepItemMeta.IsCollapsed) {
					modelItemMeta.ParentStepItemMeta.IsCollapsed = false;
				}
			}
		}

		if (modelItemMeta == null) {
			return;
		}
		foreach (StepList_StepItemMeta stepItemMeta in modelItemMeta.m_stepToStepItemMap.Values) {
			stepItemMeta.IsCollapsed = false;
		}
		verticalScrollBar.value = 0;
		scrollView.UpdatePosition();
		m_isNeedAdjustScrollingToShowSelectingStep = true;
	}

	/// <summary>
	/// Works only in show-by-step mode and returns false otherwise. With no selection, a negative
	/// delta picks the last step and a positive one the first.
	/// </summary>
	public bool MoveCurrentStep(int delta)
	{
		if (Preferences.Instance.BelleMexConfig.IsShowByStep == false) {
			return false;
		}
		StepList_StepItemMeta targetStepItemMeta;
		if (SelectedStepItemSetCount() == 0) {
			if (delta < 0) {
				targetStepItemMeta = ActiveModelMeta.StepMetaList[ActiveModelMeta.StepMetaList.Count - 1];
			} else {
				targetStepItemMeta = ActiveModelMeta.StepMetaList[0];
			}
		} else {
			// Starts from the selected row with the smallest Index.
			StepList_StepItemMeta selectingMeta = null;
			foreach (StepList_StepItemMeta itemMeta in m_selectedStepItemSet) {
				if (selectingMeta == null || selectingMeta.Index > itemMeta.Index) {
					selectingMeta = itemMeta;
				}
			}
			if (selectingMeta == null) {
				return false;
			}

			int newIndex = selectingMeta.Index + delta;
			targetStepItemMeta = selectingMeta;

			// Scans from Index + delta in the direction of delta for the nearest step row,
			// skipping part rows; e.g. from Index 5 with delta +1 the scan begins at 6 and stops
			// at the next step row, say 9. If none is found the current step is kept.
			if (delta > 0) {
				for (int i = newIndex; i < m_allMetaList.Count; ++i) {
					if (m_allMetaList[i].MetaType == MetaTypeT.StepItem) {
						targetStepItemMeta = m_allMetaList[i] as StepList_StepItemMeta;
						break;
					}
				}
			} else if (delta < 0) {
				for (int i = newIndex; i >= 0; --i) {
					if (m_allMetaList[i].MetaType == MetaTypeT.StepItem) {
						targetStepItemMeta = m_allMetaList[i] as StepList_StepItemMeta;
						break;
					}
				}
			}
		}
		HandleOnClickStep(targetStepItemMeta);
		AdjustScrollBarPositionForItemMeta(targetStepItemMeta);
		return true;
	}

	/// <summary>
	/// Scrolls so the item is not at the edge of the view: an item at or above the second visible
	/// row becomes the third row from the top, and one at or below the last visible row ends one
	/// row above the bottom.
	/// </summary>
	private void AdjustScrollBarPositionForItemMeta(IStepList_ItemMeta itemMeta)
	{
		m_scrollViewHeight = scrollViewWidget.height;
		int visibleCount = Mathf.CeilToInt (m_scrollViewHeight * 1.0f / ItemHeight);
		if (visibleCount < 1) {
			visibleCount = 1;
		}
		// Number of rows that can be scrolled out of view; a scrollbar value of 1 means this many
		// rows are above the top. E.g. 50 rows with 10 visible give 40, so an item at Index 30
		// near the bottom yields (30 - 10 + 2) / 40 = 0.55.
		float numOfMaxItemOffset = m_numOfItems - visibleCount;

		int minIndex = 0, maxIndex = 0;
		// First row in view from the clip offset (negative as content scrolls down), minus one for
		// a partly visible row, clamped at 0; e.g. clipOffset.y = -110 gives 110 / 22 - 1 = 4.
		minIndex = (int)(-uiPanel.clipOffset.y) / ItemHeight - 1;
		minIndex = Mathf.Max(minIndex, 0);
		maxIndex = minIndex + m_numOfItems - 1;
		maxIndex = Mathf.Min(maxIndex, m_numOfItems-1, minIndex + visibleCount - 1);

		if (itemMeta.Index <= minIndex + 1) {
			verticalScrollBar.value = (itemMeta.Index - 2) / numOfMaxItemOffset;
		} else if (itemMeta.Index >= maxIndex) {
			verticalScrollBar.value = (itemMeta.Index - visibleCount + 2) / numOfMaxItemOffset;
		}

		// A bar that covers the whole track means everything fits, so the list stays at the top.
		if (verticalScrollBar.barSize == 1) {
			verticalScrollBar.value = 0;
		}

		// Applies the new value to the panel at once rather than waiting for the scrollbar's
		// change callback.
		OnHandleVerticalScrollBarValueChanged();
	}

	/// <summary>
	/// In show-by-step mode, shows only the parts of steps up to and including the clicked one,
	/// applies the step's saved camera unless currentTouchID is -2, and makes the clicked step the
	/// sole selection. Otherwise the modifier keys pick toggle, range or replace behaviour.
	/// </summary>
	public void HandleOnClickStep (StepList_StepItemMeta stepItemMeta)
	{
		bool _IsCommand = KeyboardShortCutManager.IsCommand;
		bool _IsShift = KeyboardShortCutManager.IsShift;
		bool _IsAlt = KeyboardShortCutManager.IsAlt;
		bool _IsCtrl = KeyboardShortCutManager.IsCtrl;
		if (Preferences.Instance.BelleMexConfig.IsShowByStep) {
			List<LDrawPart> partList = new List<LDrawPart>();
			// The part list is filled only when no submodel is being edited; otherwise an empty
			// list is passed on.
			if (SubModelEditingManager.Instance.EditingPart == null) {
				foreach (LDrawStep step in BelleMex.Instance.LoadedFile.ActiveModel.Steps) {
					foreach (LDrawPrimitive primitive in step.SubPrimitives) {
						partList.Add(primitive as LDrawPart);
					}
					if (step == stepItemMeta.Step) {
						break;
					}
				}
			}

			BelleMexWrapper.Instance.showAllBricks(false);
			BelleMexWrapper.Instance.showOnlySelectedBricks(partList);

			if (stepItemMeta.Step.CameraControlInfo != null && UICamera.currentTouchID != -2) {
				ViewportsManager.Instance.CurrentViewport.OrbitControl.apply(stepItemMeta.Step.CameraControlInfo, true, false);
			}
			clearSelctingStepList();
			SelectionManager.Instance.clearSelection();
			AddStepItemMetaToSelectedStepItemSet(stepItemMeta);
		} else {
			// On macOS Command alone toggles and Shift alone extends a range; elsewhere Ctrl
			// without Shift or Alt toggles and Shift without Ctrl or Alt extends. Any other
			// combination replaces the selection.
			if ((Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)) {
				if (_IsCommand && !_IsShift && !_IsAlt && !_IsCtrl) {
					HandleOnClickStepWithCtrlOfCommand(stepItemMeta);
				} else if (!_IsCommand && _IsShift && !_IsAlt && !_IsCtrl) {
					HandleOnClickStepWithShift(stepItemMeta);
				} else {
					HandleOnClickStepWithNoOptionKey(stepItemMeta);
				}
			} else {
				if (!_IsShift && !_IsAlt && _IsCtrl) {
					HandleOnClickStepWithCtrlOfCommand(stepItemMeta);
				} else if (_IsShift && !_IsAlt && !_IsCtrl) {
					HandleOnClickStepWithShift(stepItemMeta);
				} else {
					HandleOnClickStepWithNoOptionKey(stepItemMeta);
				}
			}
			// With currentTouchID -2 the clicked step ends up selected even if the toggle above
			// removed it.
			if (UICamera.currentTouchID == -2) {
				AddStepItemMetaToSelectedStepItemSet(stepItemMeta);
			}
		}
	}

	public bool IsStepItemMetaContainedInSelectedStepItemSet(StepList_StepItemMeta stepItemMeta)
	{
		return m_selectedStepItemSet.Contains(stepItemMeta);
	}

	public int SelectedStepItemSetCount()
	{
		return m_selectedStepItemSet.Count;
	}

	/// <summary>
	/// Sets the flag and adds to the set (adding a meta already present changes nothing), then
	/// recomputes CurrentStep from the new count.
	/// </summary>
	public void AddStepItemMetaToSelectedStepItemSet(StepList_StepItemMeta stepItemMeta)
	{
		stepItemMeta.IsSelected = true;
		m_selectedStepItemSet.Add(stepItemMeta);
		handleAssignCurrentStep();
	}

	/// <summary>
	/// CurrentStep tracks the selection only while it holds exactly one step; the loop just reads
	/// that single element.
	/// </summary>
	private void handleAssignCurrentStep()
	{
		if (m_selectedStepItemSet.Count == 1) {
			foreach (StepList_StepItemMeta itemMeta in m_selectedStepItemSet) {
				CurrentStep = itemMeta.Step;
			}
		} else {
			CurrentStep = null;
		}
	}

	private void HandleOnClickStepWithCtrlOfCommand(StepList_StepItemMeta stepItemMeta)
	{
		if (m_selectedStepItemSet.Contains(stepItemMeta)) {
			m_selectedStepItemSet.Remove(stepItemMeta);
			stepItemMeta.IsSelected = false;
		} else {
			AddStepItemMetaToSelectedStepItemSet(stepItemMeta);
		}
		handleAssignCurrentStep();
	}

	/// <summary>
	/// Takes whatever step the set enumerates first as the anchor and selects every step row
	/// between it and the clicked row by Index, re-adding the anchor first. E.g. anchor 3 and click
	/// 10 select the step rows among rows 3 to 10; clicking the anchor itself changes nothing.
	/// </summary>
	private void HandleOnClickStepWithShift(StepList_StepItemMeta stepItemMeta)
	{
		int minSelectingItemIndex = -1;
		int maxSelectingItemIndex = -1;
		if (m_selectedStepItemSet.Count > 0) {
			foreach (StepList_StepItemMeta itemMeta in m_selectedStepItemSet) {
				minSelectingItemIndex = itemMeta.Index;
				break;
			}

			maxSelectingItemIndex = stepItemMeta.Index;
			if (minSelectingItemIndex == maxSelectingItemIndex) {
				return;
			} else if (minSelectingItemIndex > maxSelectingItemIndex) {
				int temp = minSelectingItemIndex;
				minSelectingItemIndex = maxSelectingItemIndex;
				maxSelectingItemIndex = temp;
			}

			StepList_StepItemMeta tempStepItemMeta = null;
			foreach (StepList_StepItemMeta itemMeta in m_selectedStepItemSet) {
				if (tempStepItemMeta == null) {
					tempStepItemMeta = itemMeta;
				}
				itemMeta.IsSelected = false;
			}
			m_selectedStepItemSet.Clear();
			AddStepItemMetaToSelectedStepItemSet(tempStepItemMeta);
			for (int i = minSelectingItemIndex; i <= maxSelectingItemIndex; ++i) {
				IStepList_ItemMeta itemMeta = m_allMetaList[i];
				if (itemMeta.MetaType == MetaTypeT.StepItem) {
					AddStepItemMetaToSelectedStepItemSet(itemMeta as StepList_StepItemMeta);
				}
			}
		} else {
			AddStepItemMetaToSelectedStepItemSet(stepItemMeta);
		}
		handleAssignCurrentStep();
	}

	/// <summary>
	/// Replaces both the step selection and the brick selection with the clicked step.
	/// </summary>
	private void HandleOnClickStepWithNoOptionKey(StepList_StepItemMeta stepItemMeta)
	{
		foreach (StepList_StepItemMeta itemMeta in m_selectedStepItemSet) {
			itemMeta.IsSelected = false;
		}
		m_selectedStepItemSet.Clear();
		SelectionManager.Instance.clearSelection();
		AddStepItemMetaToSelectedStepItemSet(stepItemMeta);
	}

	/// <summary>
	/// Unless currentTouchID is -2 on a part that is already selected, clears brick and step
	/// selections first, then adds the part. Recomputing CurrentStep afterwards gives null once the
	/// step set is empty.
	/// </summary>
	private void HandleOnClickPartWithNoOptionKey(StepList_PartItemMeta partItemMeta)
	{
		LDrawPart part = partItemMeta.Part;
		if (UICamera.currentTouchID != -2 || (part.IsSelected == false)) {
			if (SelectionManager.Instance.SelectingCount > 0) {
				SelectionManager.Instance.clearSelection();
			}
			foreach (StepList_StepItemMeta itemMeta in m_selectedStepItemSet) {
				itemMeta.IsSelected = false;
			}
			m_selectedStepItemSet.Clear();
		}
		SelectionManager.Instance.addToSelection (part, false);
		handleAssignCurrentStep();
	}

	/// <summary>
	/// Toggles the part in SelectionManager; the step selection is left as it is.
	/// </summary>
	private void HandleOnClickPartWithCtrlOfCommand(StepList_PartItemMeta partItemMeta)
	{
		LDrawPart part = partItemMeta.Part;
		if (SelectionManager.Instance.isAlreadySelecting(part)) {
			SelectionManager.Instance.removeFromSelection(part, false);
		} else {
			SelectionManager.Instance.addToSelection (part, false);
		}
	}

	/// <summary>
	/// The anchor is SelectionManager's first selected part, looked up in the edited submodel's map
	/// when the clicked part belongs to it, else in the root's map. Positions come from IndexOf in
	/// m_allMetaList, so the range follows the filtered display order; every brick and submodel row
	/// in it is added after the anchor.
	/// </summary>
	private void HandleOnClickPartWithShift(StepList_PartItemMeta partItemMeta)
	{
		LDrawPart part = partItemMeta.Part;
		int minSelectingItemIndex = -1;
		int maxSelectingItemIndex = -1;
		if (SelectionManager.Instance.SelectingCount > 0) {
			StepList_SubModelItemMeta modelItemMeta;
			if ((SubModelEditingManager.Instance.EditingPart != null) && (SubModelEditingManager.Instance.EditingPart.Model == partItemMeta.ParentStepItemMeta.ParentModelItemMeta.Model)) {
				modelItemMeta = partItemMeta.ParentStepItemMeta.ParentModelItemMeta;
			} else {
				modelItemMeta = ActiveModelMeta;
			}
			StepList_PartItemMeta selectingPartItemMeta = modelItemMeta.m_partToItemMap [SelectionManager.Instance.SelectingList [0]];
			minSelectingItemIndex = m_allMetaList.IndexOf(selectingPartItemMeta);
			maxSelectingItemIndex = m_allMetaList.IndexOf(partItemMeta);
			if (minSelectingItemIndex == maxSelectingItemIndex) {
				return;
			} else if (minSelectingItemIndex > maxSelectingItemIndex) {
				int temp = minSelectingItemIndex;
				minSelectingItemIndex = maxSelectingItemIndex;
				maxSelectingItemIndex = temp;
			}
			SelectionManager.Instance.clearSelection();
			SelectionManager.Instance.addToSelection(selectingPartItemMeta.Part, false);
			for (int i = Mathf.Max(minSelectingItemIndex, 0); i <= maxSelectingItemIndex; ++i) {
				IStepList_ItemMeta itemMeta = m_allMetaList[i];
				if ((itemMeta.MetaType == MetaTypeT.BrickItem) || (itemMeta.MetaType == MetaTypeT.SubModelItem)) {
					SelectionManager.Instance.addToSelection((itemMeta as StepList_PartItemMeta).Part, false);
				}
			}
		} else {
			SelectionManager.Instance.addToSelection(part, false);
		}
	}

	/// <summary>
	/// In show-by-step mode a click with currentTouchID -2 adds the part to the brick selection;
	/// any other click clears bricks and behaves like a click on the part's step. Otherwise
	/// modifier keys are dispatched as for steps.
	/// </summary>
	public void HandleOnClickPart (StepList_PartItemMeta partItemMeta)
	{
		LDrawPart part = partItemMeta.Part;
		bool _IsCommand = KeyboardShortCutManager.IsCommand;
		bool _IsShift = KeyboardShortCutManager.IsShift;
		bool _IsAlt = KeyboardShortCutManager.IsAlt;
		bool _IsCtrl = KeyboardShortCutManager.IsCtrl;
		if (Preferences.Instance.BelleMexConfig.IsShowByStep) {
			if (UICamera.currentTouchID == -2) {
				SelectionManager.Instance.addToSelection(part, false);
			} else {
				if (SelectionManager.Instance.SelectingCount != 0) {
					SelectionManager.Instance.clearSelection ();
				}
				HandleOnClickStep(partItemMeta.ParentStepItemMeta);
			}
		} else {
			if ((Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)) {
				if (_IsCommand && !_IsShift && !_IsAlt && !_IsCtrl) {
					HandleOnClickPartWithCtrlOfCommand(partItemMeta);
				} else if (!_IsCommand && _IsShift && !_IsAlt && !_IsCtrl) {
					HandleOnClickPartWithShift(partItemMeta);
				} else {
					HandleOnClickPartWithNoOptionKey(partItemMeta);
				}
			} else {
				if (!_IsShift && !_IsAlt && _IsCtrl) {
					HandleOnClickPartWithCtrlOfCommand(partItemMeta);
				} else if (_IsShift && !_IsAlt && !_IsCtrl) {
					HandleOnClickPartWithShift(partItemMeta);
				} else {
					HandleOnClickPartWithNoOptionKey(partItemMeta);
				}
			}
			if (UICamera.currentTouchID == -2) {
				SelectionManager.Instance.addToSelection(part, false);
			}
		}
	}

	/// <summary>
	/// Hides the current highlight, then moves the sprite for type to y + 3 and shows it. type must
	/// not be None, since it indexes the sprite list.
	/// </summary>
	public void highlightItem(DragDropHighlightType type, float y)
	{
		UISprite highlightObject = dragDropHighlightItemList[(int)type];
		if (highlightObject == null) {
			return;
		}
		unhighlightItem ();
		dragDropHighlightType = type;
		Vector3 position = highlightObject.transform.localPosition;
		position.y = y + 3;
		highlightObject.transform.localPosition = position;
		highlightObject.transform.gameObject.SetActive (true);
	}

	/// <summary>
	/// Hides whichever highlight is showing and records that none is.
	/// </summary>
	public void unhighlightItem()
	{
		if (dragDropHighlightType == DragDropHighlightType.None) {
			return;
		}
		UISprite highlightObject = dragDropHighlightItemList [(int)dragDropHighlightType];
		highlightObject.transform.gameObject.SetActive (false);
		dragDropHighlightType = DragDropHighlightType.None;
	}

	public void SetIsNeedRebuildAllTrue()
	{
		m_isNeedRebuildAll = true;
	}

	void OnHandleChildCollapsingStateChanged ()
	{
		m_isNeedToRecalucateItemIndex = true;
	}

	void OnHandleCollapsingStateChanged (IStepList_ItemMeta meta)
	{
		m_isNeedToRecalucateItemIndex = true;
	}

	/// <summary>
	/// Detaches from the old root before replacing it so the discarded tree stops raising flags on
	/// this list. The new tree keeps the collapse history held by TabbarManager, or starts a fresh
	/// one.
	/// </summary>
	private void ReBuildAll() {
		if (m_modelMetaForFile != null) {
			m_modelMetaForFile.onCollasingStateChanged -= OnHandleCollapsingStateChanged;
			m_modelMetaForFile.onChildCollapsingStateChanged -= OnHandleChildCollapsingStateChanged;
		}
		CollapsingInfoSet collapsingHistory = TabbarManager.Instance.StepListCollapsingHistory;
		if (collapsingHistory == null) {
			collapsingHistory = new CollapsingInfoSet ();
		}
		m_modelMetaForFile = new StepList_SubModelItemMeta (BelleMex.Instance.LoadedFile.ActiveModel, collapsingHistory);
		m_modelMetaForFile.onCollasingStateChanged += OnHandleCollapsingStateChanged;
		m_modelMetaForFile.onChildCollapsingStateChanged += OnHandleChildCollapsingStateChanged;
		// Clearing this makes ActiveModelMeta fall back to the new root.
		ActiveModelMeta = null;
		// With no remembered expanded items, only the last step opens; the model must have at
		// least one step.
		if (collapsingHistory.ExpandingSet.Count == 0) {
			m_modelMetaForFile.StepMetaList [m_modelMetaForFile.StepMetaList.Count - 1].IsCollapsed = false;
		}
		// Reindexing, scrolling to the bottom and clearing CurrentStep all follow from the old
		// metas no longer being valid.
		m_isNeedToRecalucateItemIndex = true;
		m_isScrollGotoBottom = true;
		CurrentStep = null;
	}

	/// <summary>
	/// Returns null for an index at or past the end of the filtered list.
	/// </summary>
	public IStepList_ItemMeta GetItemMetaForIndex(int index)
	{
		if (m_allMetaList.Count > index) {
			return m_allMetaList[index];
		}
		return null;
	}

	/// <summary>
	/// Rebuilds the unfiltered flat list depth-first from the active model, appends the add-step
	/// row with Index equal to its position, and refilters at once so m_allMetaList matches.
	/// </summary>
	private void CalculateIndexingOfItems()
	{
		m_originalAllMetaList.Clear();
		CalculateIndexingOfItems(ActiveModelMeta);
		m_addStepMeta.Index = m_originalAllMetaList.Count;
		m_originalAllMetaList.Add(m_addStepMeta);
		HandleFilterChanged ();
	}

	/// <summary>
	/// A new search keyword both refilters and allows matching submodel rows to be expanded.
	/// </summary>
	private void OnFilterChanged()
	{
		m_isNeedUpdateFilteredResult = true;
		m_isNeedExpandFilteredResult = true;
	}

	/// <summary>
	/// Colour names are one of the plain-text match criteria, so a colour change matters only while
	/// a search is active.
	/// </summary>
	private void OnFilterChangedForColor(LDrawPrimitive p) {
		if (string.IsNullOrEmpty (StepList_SearchBox.SearchKeyword)) {
			return;
		}
		m_isNeedUpdateFilteredResult = true;
		m_isNeedExpandFilteredResult = true;
	}

	/// <summary>
	/// Rebuilds m_allMetaList from the unfiltered list and resizes the scrollbar; with no keyword
	/// every row is kept.
	/// </summary>
	private void HandleFilterChanged()
	{
		m_isNeedUpdateFilteredResult = false;
		bool isExpanded = false;

		m_allMetaList.Clear();
		if (string.IsNullOrEmpty (StepList_SearchBox.SearchKeyword)) {
			m_allMetaList.AddRange(m_originalAllMetaList);
		} else {
			// Normalises the keyword: lower case, each double space turned into one, trimmed;
			// originalKeyword also has its quotes removed.
			string keyword = StepList_SearchBox.SearchKeyword;
			keyword = keyword.ToLower();
			keyword = keyword.Replace("  ", " ");
			keyword = keyword.Trim();
			string originalKeyword = keyword.ToLower().Replace("\"", string.Empty);

			// For "=id(3001)" (length 9), Substring(4, 4) yields "3001" as the exact model name to
			// match.
			MatchCollection matches = Regex.Matches (originalKeyword, @"^=id\(\w+\)$");
			SpecialKeywordT specialKeyword = SpecialKeywordT.None;
			if (matches.Count >= 1) {
				specialKeyword = SpecialKeywordT.ID;
				keyword = originalKeyword.Substring(4, originalKeyword.Length - 5);
			}
			matches = Regex.Matches (originalKeyword, @"^=warning\(\)$");
			if (matches.Count >= 1) {
				specialKeyword = SpecialKeywordT.Warning;
			}

			string[] keywords = null;
			// Splits plain text into tokens, keeping dimensions together: "brick 2x4" becomes
			// "brick 2 x 4", then "brick 2_x_4", splitting into "brick" and "2 x 4", while keyword
			// itself ends as "brick 2x4" for whole-string description matching.
			if (specialKeyword == SpecialKeywordT.None) {
				keywords = keyword.Split (' ');
				keyword = string.Empty;
				for (int k = 0; k < keywords.Length; ++k) {
					matches = Regex.Matches(keywords[k], @"[0-9][x]");
					foreach(Match match in matches) {
						keywords[k] = keywords[k].Replace(match.Value, match.Value.Replace("x", " x "));
					}

					keyword += keywords[k];
					if (k + 1 != keywords.Length) {
						keyword += " ";
					}
				}
				keyword = keyword.Replace(" x ", "_x_");
				keywords = keyword.Split (' ');
				keyword = keyword.Replace("_x_", "x");
				for (int k = 0; k < keywords.Length; ++k) {
					keywords[k] = keywords[k].Replace("_x_", " x ");
				}
			}
			// Submodel rows are tested before plain part rows because a submodel meta is also a
			// part meta; placeholder rows have no part and drop out, while the add-step row
			// matches no branch and is always kept.
			foreach (IStepList_ItemMeta itemMeta in m_originalAllMetaList) {
				if (itemMeta is StepList_StepItemMeta) {
					if (!IsPassFilter((itemMeta as StepList_StepItemMeta).Step, specialKeyword, keyword, keywords)) {
						continue;
					}
					// Matching steps are opened so their parts can appear once the list is
					// reindexed.
					if ((itemMeta as StepList_StepItemMeta).IsCollapsed) {
						(itemMeta as StepList_StepItemMeta).IsCollapsed = false;
					}
				} else if (itemMeta is StepList_SubModelItemMeta) {
					if (!IsPassFilter((itemMeta as StepList_SubModelItemMeta).Part.Model, specialKeyword, keyword, keywords)) {
						continue;
					}
					// Matching submodels are opened only while m_isNeedExpandFilteredResult is
					// set.
					if ((m_isNeedExpandFilteredResult) && (itemMeta as StepList_SubModelItemMeta).IsCollapsed) {
						(itemMeta as StepList_SubModelItemMeta).IsCollapsed = false;
						isExpanded = true;
					}
				} else if (itemMeta is StepList_PartItemMeta) {
					if (!IsPassFilter((itemMeta as StepList_PartItemMeta).Part, specialKeyword, keyword, keywords)) {
						continue;
					}
				}
				m_allMetaList.Add(itemMeta);
			}
		}
		m_numOfItems = m_allMetaList.Count;

		// Scrollbar size is view height over content height with a floor of 0.05; e.g. 440 / 2200
		// = 0.2.
		m_totalHeight = m_numOfItems * ItemHeight;
		verticalScrollBar.barSize = Mathf.Max(scrollViewWidget.height / m_totalHeight, 0.05f);
		m_isNeedReDrawAll = true;
		// The expand flag stays set after a pass that opened a submodel, so the next pass can open
		// deeper matches; it clears after a pass that opens none.
		if (!isExpanded) {
			m_isNeedExpandFilteredResult = false;
		}
	}

	/// <summary>
	/// A step passes when any of its parts passes, or when a part's user-level submodel passes
	/// through its own steps.
	/// </summary>
	private bool IsPassFilter(LDrawStep step, SpecialKeywordT keywordType, string keyword, string[] keywords)
	{
		foreach (LDrawPart part in step.SubParts) {
			if (IsPassFilter(part, keywordType, keyword, keywords)) {
				return true;
			}
			if ((part.Model.IsUserLevelSubModel) && IsPassFilter(part.Model, keywordType, keyword, keywords)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Plain text also matches the whole keyword against the model's lower-case description;
	/// otherwise any of its steps passing is enough.
	/// </summary>
	private bool IsPassFilter(LDrawModel submodel, SpecialKeywordT keywordType, string keyword, string[] keywords) {
		if ((keywordType == SpecialKeywordT.None) && (submodel.DescriptionLowerCase.Contains(keyword))) {
			return true;
		}
		foreach (LDrawStep step in submodel.Steps) {
			if (IsPassFilter(step, keywordType, keyword, keywords)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Plain text passes when every token occurs in the part's file name (or part name), or for
	/// non-user-level models in its description, or in its colour name. "=id" needs the lower-case
	/// model name to equal the keyword; "=warning()" flags non-user-level parts that are not BL
	/// items, lack PartInfo, are null models or have no BL colour info.
	/// </summary>
	private bool IsPassFilter(LDrawPart part, SpecialKeywordT keywordType, string keyword, string[] keywords)
	{
		if (part == null) {
			return false;
		}
		if (keywordType == SpecialKeywordT.None) {
			string partName = part.PartName;
			if (!string.IsNullOrEmpty(part.Model.OriginalFilename)) {
				partName = part.Model.OriginalFilename;
			}
			bool result = true;
			foreach (string key in keywords) {
				result &= partName.Contains(key);
				if (result == false) {
					break;
				}
			}
			if (!result && !part.Model.IsUserLevelSubModel) {
				result = true;
				foreach (string key in keywords) {
					result &= part.Model.DescriptionLowerCase.Contains(key);
					if (result == false) {
						break;
					}
				}
			}
			if (!result) {
				result = true;
				string colorName = ColorLibrary.Instance.GetStudioColorForLDrawCode(part.ColorCode).ColorName.ToLower();
				foreach (string key in keywords) {
					result &= colorName.Contains(key);
					if (result == false) {
						break;
					}
				}
			}
			
			return result;
		} else if (keywordType == SpecialKeywordT.ID) {
			if (part.Model.ModelName.ToLower().Equals(keyword)) {
				return true;
			}
		} else if (keywordType == SpecialKeywordT.Warning) {
			if (part.Model.IsUserLevelSubModel) {
				return false;
			}
			if (!part.Model.IsBLItem) {
				return true;
			}
			if (part.Model.PartInfo == null) {
				return true;
			}
			if (part.Model.isNullModel) {
				return true;
			}
			if (BLBrickMetaInfoManager.Instacne.getBLBrickColorInfo(part.Model.ModelName, ColorLibrary.Instance.GetBLColorIdFromLDrawId(part.ColorCode)) == null) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Appends this model's steps to the flat list, each followed by its part rows when expanded,
	/// with an expanded submodel's own rows placed right after its row. Index is assigned as each
	/// row is added, so it always equals the position in m_originalAllMetaList.
	/// </summary>
	private void CalculateIndexingOfItems(StepList_SubModelItemMeta modelItemMeta)
	{
		if (modelItemMeta.IsNeedApplyChanges) {
			modelItemMeta.ApplyChanges();
		}
		List<StepList_StepItemMeta> stepMetaList = modelItemMeta.StepMetaList;
		StepList_StepItemMeta stepItemMeta;
		bool isEnabled = false;
		// Rows are enabled only in the model being edited: the root when nothing is edited,
		// otherwise the model whose depth equals the edit path length and whose part ends that
		// path.
		if (SubModelEditingManager.Instance.EditingPart == null) {
			if (modelItemMeta.Part == null) {
				isEnabled = true;
			}
		} else if ((SubModelEditingManager.Instance.EditingPartHList.Count == modelItemMeta.Depth) &&
			(SubModelEditingManager.Instance.EditingPartHList[(int)modelItemMeta.Depth - 1] == modelItemMeta.Part)) {
			isEnabled = true;
		}

		for (int i = 0; i < stepMetaList.Count; ++i) {
			stepItemMeta = stepMetaList[i];
			stepItemMeta.IsEnabled = isEnabled;
			stepItemMeta.Index = m_originalAllMetaList.Count;
			m_originalAllMetaList.Add(stepItemMeta);
			// A step is forced open when the edit path's entry at the step's depth sits in that
			// step, keeping the path to the edited submodel visible.
			if ((SubModelEditingManager.Instance.EditingPart != null) && (stepItemMeta.Depth > 0) &&
				((SubModelEditingManager.Instance.EditingPartHList.Count > stepItemMeta.Depth) &&
				(SubModelEditingManager.Instance.EditingPartHList[(int)stepItemMeta.Depth].ParentStep == stepItemMeta.Step))) {
				stepItemMeta.IsCollapsed = false;
			}
			if (stepItemMeta.IsNeedApplyChanges) {
				stepItemMeta.ApplyChanges ();
			}
			if (!stepItemMeta.IsCollapsed) {
				foreach (StepList_PartItemMeta childItemMeta in stepItemMeta.SubItemMetaList) {
					childItemMeta.Index = m_originalAllMetaList.Count;
					m_originalAllMetaList.Add(childItemMeta);
					if (childItemMeta is StepList_SubModelItemMeta) {
						StepList_SubModelItemMeta childModelItemMeta = childItemMeta as StepList_SubModelItemMeta;
						// Submodel rows are locked except the one being edited; rows on the edit
						// path are also forced open so the walk reaches the edited model.
						if (SubModelEditingManager.Instance.EditingPart == null) {
							childModelItemMeta.IsLock = true;
						} else if (SubModelEditingManager.Instance.EditingPartHList.Count == childModelItemMeta.Depth) {
							if (SubModelEditingManager.Instance.EditingPartHList [(int)childModelItemMeta.Depth - 1] == childModelItemMeta.Part) {
								childModelItemMeta.IsCollapsed = false;
								childModelItemMeta.IsLock = false;
							} else {
								childModelItemMeta.IsLock = true;
							}
						} else if (SubModelEditingManager.Instance.EditingPartHList.Count >= childModelItemMeta.Depth) {
							if (SubModelEditingManager.Instance.EditingPartHList [(int)childModelItemMeta.Depth - 1] == childModelItemMeta.Part) {
								childModelItemMeta.IsCollapsed = false;
							}
							childModelItemMeta.IsLock = true;
						} else {
							childModelItemMeta.IsLock = true;
						}
						// Recursion happens right after the submodel's row, so its steps and parts
						// follow it in the list.
						if (!childModelItemMeta.IsCollapsed) {
							CalculateIndexingOfItems(childModelItemMeta);
						}
					}
					childItemMeta.IsEnabled = isEnabled;
				}
				// An expanded step with no parts gets a fresh placeholder row so it still shows a
				// body.
				if (stepItemMeta.SubItemMetaList.Count == 0) {
					StepList_PartItemMeta emptyItemMeta = new StepList_PartItemMeta();
					emptyItemMeta.Index = m_originalAllMetaList.Count;
					emptyItemMeta.MetaType = MetaTypeT.EmptyStep;
					emptyItemMeta.ParentStepItemMeta = stepItemMeta;
					m_originalAllMetaList.Add(emptyItemMeta);
				}
			}
		}
	}

	/// <summary>
	/// Destroys every row object under the flow layout so the next RedrawAll creates them again at
	/// the new size.
	/// </summary>
	private void DestroyAllVisibleItem()
	{
		List<Transform> childList = flowlayout.GetChildList();
		for (int i = 0; i < childList.Count; ++i) {
			DestroyImmediate (childList[i].gameObject);
		}
	}

	/// <summary>
	/// Metas bound to rows by the last RedrawAll; Update calls UpdateState only on these.
	/// </summary>
	private List<IStepList_ItemMeta> currentVisibleMeta = new List<IStepList_ItemMeta>();
	/// <summary>
	/// Draws the visible window with visibleCount = rows that fit + 2 slot objects. Slot i shows
	/// the row in [minIndex, maxIndex] congruent to i modulo visibleCount, so a row keeps the same
	/// object while scrolling; e.g. visibleCount 12 and minIndex 15 start at 12, and slot 0 wraps
	/// from 12 to 24 while slot 3 shows 15.
	/// </summary>
	private void RedrawAll() {
		currentVisibleMeta.Clear();
		m_scrollViewHeight = scrollViewWidget.height;
		int minVisibleCount = Mathf.FloorToInt (m_scrollViewHeight * 1.0f / ItemHeight);
		int visibleCount = Mathf.CeilToInt (m_scrollViewHeight * 1.0f / ItemHeight);
		if (visibleCount < 1) {
			visibleCount = 1;
		}
		visibleCount += 2;
		int minIndex = 0, maxIndex = 0;
		minIndex = (int)(-uiPanel.clipOffset.y) / ItemHeight - 1;
		minIndex = Mathf.Max(minIndex, 0);
		maxIndex = minIndex + m_numOfItems - 1;
		maxIndex = Mathf.Min(maxIndex, m_numOfItems-1, minIndex + visibleCount - 1);

		int startIndexRow = minIndex  / visibleCount * visibleCount;
		int halfHeight = m_scrollViewHeight / 2;

		List<Transform> childList = flowlayout.GetChildList();
		Transform child = null;
		for (int i = 0; i <= visibleCount - 1; ++i) {
			int visibleIndex = startIndexRow + i;
			// Wraps the slot's row index by one visibleCount when it falls before or after the
			// window and the wrapped row exists.
			if (visibleIndex < minIndex && visibleIndex + visibleCount < m_numOfItems) {
				visibleIndex += visibleCount;
			} else if (visibleIndex > maxIndex && visibleIndex - visibleCount >= 0) {
				visibleIndex -= visibleCount;
			}

			if (i >= childList.Count) {
				child = null;
			} else {
				child = childList[i];
			}

			// A slot object is reused when it already has the component for the row's type,
			// otherwise replaced with a new instance of the matching prefab.
			IStepList_ItemMeta meta = null;
			if (m_allMetaList.Count > visibleIndex) {
				meta = m_allMetaList[visibleIndex];
				if (meta.MetaType == MetaTypeT.StepItem) {
					if ((child != null) && (child.GetComponent<StepList_StepItem>() != null)) {
					} else {
						if (child != null) {
							DestroyImmediate (child.gameObject);
						}
						child = GameObject.Instantiate (StepItemPreFab).transform;
						child.SetParent (flowlayout.transform);
						child.localScale = Vector3.one;
					}
				} else if (meta.MetaType == MetaTypeT.SubModelItem) {
					if ((child != null) && (child.GetComponent<StepList_SubModelItem>() != null)) {
					} else {
						if (child != null) {
							DestroyImmediate (child.gameObject);
						}
						child = GameObject.Instantiate (SubModelItemPreFab).transform;
						child.SetParent (flowlayout.transform);
						child.localScale = Vector3.one;
					}
				} else if (meta.MetaType == MetaTypeT.BrickItem) {
					if ((child != null) && (child.GetComponent<StepList_PartItem>() != null)) {
					} else {
						if (child != null) {
							DestroyImmediate (child.gameObject);
						}
						child = GameObject.Instantiate (BrickItemPreFab).transform;
						child.SetParent (flowlayout.transform);
						child.localScale = Vector3.one;
					}
				} else if (meta.MetaType == MetaTypeT.AddStep) {
					if ((child != null) && (child.GetComponent<StepList_AddStep>() != null)) {
					} else {
						if (child != null) {
							DestroyImmediate (child.gameObject);
						}
						child = GameObject.Instantiate (AddStepItemPreFab).transform;
						child.SetParent (flowlayout.transform);
						child.localScale = Vector3.one;
					}
				} else if (meta.MetaType == MetaTypeT.EmptyStep) {
					if ((child != null) && (child.GetComponent<StepList_ItemForEmptyStep>() != null)) {
					} else {
						if (child != null) {
							DestroyImmediate (child.gameObject);
						}
						child = GameObject.Instantiate (EmptyStepItemPreFab).transform;
						child.SetParent (flowlayout.transform);
						child.localScale = Vector3.one;
					}
				}
				// Keeps slot i at sibling position i.
				child.SetSiblingIndex(i);
				currentVisibleMeta.Add(meta);
			}
			if (meta != null) {
				if (meta.MetaType == MetaTypeT.StepItem) {
					child.GetComponent<StepList_StepItem>().StepItemMeta = meta as StepList_StepItemMeta;
				} else if (meta.MetaType == MetaTypeT.SubModelItem) {
					child.GetComponent<StepList_SubModelItem>().SubModelItemMeta = meta as StepList_SubModelItemMeta;
				} else if (meta.MetaType == MetaTypeT.BrickItem) {
					child.GetComponent<StepList_PartItem>().PartItemMeta = meta as StepList_PartItemMeta;
				} else if (meta.MetaType == MetaTypeT.EmptyStep) {
					child.GetComponent<StepList_ItemForEmptyStep>().PartItemMeta = meta as StepList_PartItemMeta;
				} else if (meta.MetaType == MetaTypeT.AddStep) {
				}
			} else {
				// A slot with no row left is destroyed, except one still being dragged, which is
				// also left where it is.
				if (child != null) {
					UIDragDropItem_StepList_Item draggingItem = child.GetComponent<UIDragDropItem_StepList_Item>();
					if ((draggingItem != null) && (draggingItem.GetIsDragging())) {
						continue;
					}
					DestroyImmediate (child.gameObject);
				}
			}
			// Places the row at y = -index * 22 - 22 + half the view height; e.g. row 3 in a 440
			// high view lands at -66 - 22 + 220 = 132.
			if (child != null) {
				child.GetComponent<UIWidget>().SetRect(-scrollViewWidget.width / 2, -visibleIndex * ItemHeight - ItemHeight + halfHeight, scrollViewWidget.width, ItemHeight);
			}
		}
		scrollView.InvalidateBounds();
		// Derives the scrollbar value from the clip offset and hides the bar when it covers nearly
		// the whole track.
		verticalScrollBar.value = -uiPanel.clipOffset.y / (m_totalHeight - scrollViewWidget.height);
		if (verticalScrollBar.barSize > 0.999f) {
			verticalScrollBar.gameObject.SetActive(false);
		} else {
			verticalScrollBar.gameObject.SetActive(true);
		}
		// When fewer rows exist than fully fit, the list is pinned to the top.
		if (m_numOfItems < minVisibleCount) {
			uiPanel.clipOffset = Vector2.zero;
			uiPanel.transform.localPosition = Vector3.zero;
			verticalScrollBar.barSize = 1;
			verticalScrollBar.value = 0;
		}
	}

	/// <summary>
	/// Called on momentum moves; reports the distance moved to auto-scroll listeners, pins the list
	/// to the top when the content is shorter than the panel, and requests a redraw.
	/// </summary>
	void OnScrollViewMove() {
		float dist = m_scrollPosition;
		m_scrollPosition = scrollView.transform.localPosition.y;
		if (onAutoScrollMove != null) {
			onAutoScrollMove(dist - m_scrollPosition);
		}
		if (scrollView.GetComponent<UIPanel>().height > m_totalHeight) {
			uiPanel.clipOffset = Vector2.zero;
			uiPanel.transform.localPosition = Vector3.zero;
			verticalScrollBar.barSize = 1;
			verticalScrollBar.value = 0;
		}
		m_isNeedReDrawAll = true;
	}

	/// <summary>
	/// Maps the bar value to a clip offset and moves the panel by the opposite amount; e.g. value
	/// 0.5 with 2200 total and 440 view gives clipOffset.y = -880 and panel y = 880.
	/// </summary>
	private void OnHandleVerticalScrollBarValueChanged() {
		uiPanel.clipOffset = new Vector2(0, - verticalScrollBar.value * (m_totalHeight - scrollViewWidget.height));
		uiPanel.transform.localPosition = new Vector3(0, -uiPanel.clipOffset.y, 0);
		m_isNeedReDrawAll = true;
	}

	/// <summary>
	/// Rewrites the target step's part order: its unselected parts before the drop row, then all
	/// selected parts in SelectionManager's sorted order, then its unselected parts from the drop
	/// row on. E.g. parts A, B, C, D with B and X selected, dropped on C, give A, B, X, C, D.
	/// Ignored while editing a different model.
	/// </summary>
	public void MoveSelectedBricksToBrick(StepList_PartItemMeta partItemMeta)
	{
		if ((SubModelEditingManager.Instance.EditingPart != null) &&
			(SubModelEditingManager.Instance.EditingPart.Model != partItemMeta.ParentStepItemMeta.ParentModelItemMeta.Model)) {
			return;
		}
		List<LDrawPart> tempList = new List<LDrawPart> ();
		List<StepList_PartItemMeta> tempMetaList = partItemMeta.ParentStepItemMeta.SubItemMetaList;
		int firstIndex = tempMetaList.Count;
		for (int i = 0; i < tempMetaList.Count; ++i) {
			if (partItemMeta == tempMetaList[i]) {
				firstIndex = i;
				break;
			} else {
				if (!SelectionManager.Instance.isAlreadySelecting (tempMetaList [i].Part)) {
					tempList.Add (tempMetaList [i].Part);
				}
			}
		} 
		tempList.AddRange(SelectionManager.Instance.SortedSelectingList);
		for (int i = firstIndex; i < tempMetaList.Count; ++i) {
			if (!SelectionManager.Instance.isAlreadySelecting (tempMetaList [i].Part)) {
				tempList.Add (tempMetaList [i].Part);
			}
		}
        BelleMexWrapper.Instance.updateStepInfo (partItemMeta.ParentStepItemMeta.Step, tempList);

		HandleOnClickPart (partItemMeta);
		m_isNeedToRecalucateItemIndex = true;
	}

	/// <summary>
	/// Same as the brick drop but the selected parts go after all of the step's unselected parts.
	/// </summary>
	public void MoveSelectedBricksToStep(StepList_StepItemMeta stepItemMeta) {
		if ((SubModelEditingManager.Instance.EditingPart != null) &&
			(SubModelEditingManager.Instance.EditingPart.Model != stepItemMeta.ParentModelItemMeta.Model)) {
			return;
		}
		List<LDrawPart> tempList = new List<LDrawPart> ();
		List<StepList_PartItemMeta> tempMetaList = stepItemMeta.SubItemMetaList;
		for (int i = 0; i < tempMetaList.Count; ++i) {
			if (!SelectionManager.Instance.isAlreadySelecting(tempMetaList[i].Part)) {
				tempList.Add (tempMetaList [i].Part);
			}
		} 
		tempList.AddRange(SelectionManager.Instance.SortedSelectingList);
		BelleMexWrapper.Instance.updateStepInfo (stepItemMeta.Step, tempList);

		m_isNeedToRecalucateItemIndex = true;
		HandleOnClickStep(stepItemMeta);
	}

	/// <summary>
	/// Moves the selected steps to just after the target step, or to the front when the target is
	/// null; nothing happens unless every selected step belongs to the target's model.
	/// </summary>
	public void MoveSelectedStepsToStep(StepList_StepItemMeta stepItemMeta) {
		List<LDrawStep> tempList = new List<LDrawStep>(SelectedStepItemSet);
		LDrawModel targetModel = null;
		if (stepItemMeta != null) {
			targetModel = stepItemMeta.ParentModelItemMeta.Model;
		} else {
			if (tempList.Count <= 0) {
				return;
			}
			targetModel = tempList[0].ParentModel;
		}
		foreach (LDrawStep step in tempList) {
			if (step.ParentModel != targetModel) {
				return;
			}
		}
		Dictionary<LDrawStep, int> ldrawStepToIndexMap = new Dictionary<LDrawStep, int>();
		foreach (LDrawStep step in tempList) {
			int index = targetModel.Steps.IndexOf(step);
			ldrawStepToIndexMap.Add(step, index);
		}
		// Sorting by current position keeps the steps' relative order after the move.
		tempList.Sort(delegate(LDrawStep x, LDrawStep y) {
			int xi = ldrawStepToIndexMap [x];
			int yi = ldrawStepToIndexMap [y];
			return xi - yi;
		});
		// The target's position is read again on each pass because earlier moves shift it. A step
		// after the target goes to target + 1 + i; one before it goes to target + i, since taking
		// it out moves the target up one. With a null target stepIndex is -1, so step i goes to
		// index i.
		for (int i = 0; i < tempList.Count; ++i) {
			LDrawStep step = tempList[i];
			int stepIndex;
			if (stepItemMeta == null) {
				stepIndex = -1;
			} else {
				stepIndex = targetModel.Steps.IndexOf(stepItemMeta.Step);
			}
			int curIndex = targetModel.Steps.IndexOf(step);
			if (curIndex > stepIndex) {
				BelleMexWrapper.Instance.changeStepIndex(step, stepIndex + 1 + i);
			} else {
				BelleMexWrapper.Instance.changeStepIndex(step, stepIndex + i);
			}
		}
		m_isNeedToRecalucateItemIndex = true;
	}

	/// <summary>
	/// Scrolling to a brick is requested only when exactly one brick is selected.
	/// </summary>
	private void HandleNeedAdjustScrollingToShowSelectingBrick ()
	{
		if (SelectionManager.Instance.SelectingCount == 1) {
			m_isNeedAdjustScrollingToShowSelectingBrick = true;
		}
	}

	private void HandleNeedRebuildAll ()
	{
		m_isNeedRebuildAll = true;
	}

	private void HandleNeedToRecalculateItemIndex (ICollection<LDrawPrimitive> parts)
	{
		m_isNeedToRecalucateItemIndex = true;
	}

	private void HandleNeedToRecalculateItemIndex (LDrawPrimitive primitive)
	{
		m_isNeedToRecalucateItemIndex = true;
	}

	private void HandleNeedToRecalculateItemIndex (LDrawStep step, LDrawPrimitive primitive)
	{
		m_isNeedToRecalucateItemIndex = true;
	}

	private void HandleNeedToRecalculateItemIndex (LDrawStep step)
	{
		m_isNeedToRecalucateItemIndex = true;
	}

	private void HandleNeedToRecalculateItemIndex ()
	{
		m_isNeedToRecalucateItemIndex = true;
	}

	private void HandleExpandingLastStep(LDrawStep step)
	{
		m_isExpandingLastStep = true;
	}

	/// <summary>
	/// Leaving show-by-step mode shows every brick again before the list is reindexed.
	/// </summary>
	private void HandleOnChangedShowByStep ()
	{
		if (Preferences.Instance.BelleMexConfig.IsShowByStep == false) {
			BelleMex.Instance.showAllBricks();
		}
		m_isNeedToRecalucateItemIndex = true;
	}

	private void HandleNeedRedrawAll()
	{
		m_isNeedReDrawAll = true;
	}

	/// <summary>
	/// Hooks scroll input and every model, selection, preference and search event; nearly all
	/// handlers only raise a flag for Update.
	/// </summary>
	private void initEventHandler ()
	{
		scrollView.onMomentumMove += OnScrollViewMove;
		EventDelegate.Add(verticalScrollBar.onChange, OnHandleVerticalScrollBarValueChanged);

		EventDelegate.Add(SelectionManager.Instance.onChanged, HandleNeedAdjustScrollingToShowSelectingBrick);

		BelleMex.Instance.onCompleteOpenModel += HandleNeedRebuildAll;
		BelleMex.Instance.onAddPrimitives += HandleNeedToRecalculateItemIndex;
		BelleMex.Instance.onAddPrimitivie += HandleNeedToRecalculateItemIndex;
		BelleMex.Instance.onChangeColorPrimitive += OnFilterChangedForColor;
		BelleMex.Instance.onRemovePrimitivie += HandleNeedToRecalculateItemIndex;
		BelleMex.Instance.onAddStep += HandleNeedToRecalculateItemIndex;
		BelleMex.Instance.onAddStep += HandleExpandingLastStep;
		BelleMex.Instance.onRemoveStep += HandleNeedToRecalculateItemIndex;
		BelleMex.Instance.onChangeIndexStep += HandleNeedToRecalculateItemIndex;

		SubModelEditingManager.Instance.onEditingSubModelChanged += HandleNeedToRecalculateItemIndex;

		EventDelegate.Add(Preferences.Instance.BelleMexConfig.onChangedShowByStep, HandleOnChangedShowByStep);

		Preferences.Instance.onScreenSizeChanged += HandleNeedRedrawAll;
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize += HandleNeedRedrawAll;

		StepList_SearchBox.onChanged += OnFilterChanged;
	}

	/// <summary>
	/// Detaches the handlers registered on the shared managers and the search box.
	/// </summary>
	void OnDestroy() {
		EventDelegate.Remove(SelectionManager.Instance.onChanged, HandleNeedAdjustScrollingToShowSelectingBrick);

		BelleMex.Instance.onCompleteOpenModel -= HandleNeedRebuildAll;
		BelleMex.Instance.onAddPrimitives -= HandleNeedToRecalculateItemIndex;
		BelleMex.Instance.onAddPrimitivie -= HandleNeedToRecalculateItemIndex;
		BelleMex.Instance.onRemovePrimitivie -= HandleNeedToRecalculateItemIndex;
		BelleMex.Instance.onAddStep -= HandleNeedToRecalculateItemIndex;
		BelleMex.Instance.onAddStep -= HandleExpandingLastStep;
		BelleMex.Instance.onRemoveStep -= HandleNeedToRecalculateItemIndex;
		BelleMex.Instance.onChangeIndexStep -= HandleNeedToRecalculateItemIndex;
		BelleMex.Instance.onChangeColorPrimitive -= OnFilterChangedForColor;

		SubModelEditingManager.Instance.onEditingSubModelChanged -= HandleNeedToRecalculateItemIndex;

		EventDelegate.Remove(Preferences.Instance.BelleMexConfig.onChangedShowByStep, HandleOnChangedShowByStep);
		Preferences.Instance.onScreenSizeChanged -= HandleNeedRedrawAll;
		Preferences.Instance.LayoutInfo.onChangedRightPanelSize -= HandleNeedRedrawAll;

		StepList_SearchBox.onChanged -= OnFilterChanged;
	}

	/// <summary>
	/// Looks up the scroll view, flow layout, scrollbar and panel by fixed child names, then fills
	/// the highlight list so entry i is the sprite for DragDropHighlightType i, each starting
	/// hidden.
	/// </summary>
	private void getComponents()
	{
		scrollView = transform.Find("Container").Find("ScrollViewArea").Find("Scroll View").GetComponent<UIScrollView>();
		scrollViewWidget = scrollView.transform.parent.GetComponent<UIWidget>();
		flowlayout = scrollView.transform.Find("Flow").GetComponent<UIFlow>();
		verticalScrollBar = scrollView.transform.parent.Find("OverlayPanelForScrollBar").Find("Scrollbar").GetComponent<UIScrollBar> ();
		uiPanel = scrollView.GetComponent<UIPanel> ();
		m_scrollPosition = scrollView.transform.localPosition.y;

		{
			dragDropHighlightItemList.Clear();
			int count = 3;
			for (int i = 0; i < count; ++i) {
				UISprite highlightGameObject = null;
				switch ((DragDropHighlightType)i) {
				case DragDropHighlightType.Box:
					highlightGameObject = scrollView.transform.Find("HighlightBox").GetComponent<UISprite>();
					break;
				case DragDropHighlightType.LineItem:
					highlightGameObject = scrollView.transform.Find("HighlightLineItem").GetComponent<UISprite>();
					break;
				case DragDropHighlightType.LineStep:
					highlightGameObject = scrollView.transform.Find("HighlightLineStep").GetComponent<UISprite>();
					break;
				}
				if (highlightGameObject == null) {
					continue;
				}
				highlightGameObject.transform.gameObject.SetActive (false);
				dragDropHighlightItemList.Insert (i, highlightGameObject);
			}
		}
	}

	/// <summary>
	/// Resolves components only if not already done, then subscribes and publishes this instance as
	/// current.
	/// </summary>
	void Start() {
		if (scrollView == null) {
			getComponents();
		}
		initEventHandler();
		current = this;
	}

	/// <summary>
	/// Does nothing until a file is loaded. A change in view height throws away all row objects so
	/// they are rebuilt at the new size.
	/// </summary>
	void Update() {
		if (BelleMex.Instance.LoadedFile == null) {
			return;
		}
		if (m_scrollViewHeight != scrollViewWidget.height) {
			DestroyAllVisibleItem();
			m_isNeedReDrawAll = true;
		}

		// Order matters: a rebuild raises the reindex flag, reindexing refilters, and filtering
		// raises the redraw flag, so one frame carries a change all the way to the screen.
		if (m_isNeedRebuildAll) {
			m_isNeedRebuildAll = false;
			ReBuildAll();
			m_isNeedReDrawAll = true;
		}

		if (m_isNeedToRecalucateItemIndex) {
			m_isNeedToRecalucateItemIndex = false;
			CalculateIndexingOfItems();
		}

		if (m_isNeedUpdateFilteredResult) {
			HandleFilterChanged();
		}

		if (m_isNeedReDrawAll) {
			m_isNeedReDrawAll = false;
			RedrawAll();
		}

		// Only rows on screen refresh their state.
		for (int i = 0; i < currentVisibleMeta.Count; ++i) {
			m_tempItemMetaForUpdate = currentVisibleMeta[i];
			if (m_tempItemMetaForUpdate.IsNeedUpdateState) {
				m_tempItemMetaForUpdate.UpdateState();
			}
		}

		// Scrolls to the single selected brick across several frames: if opening the edit path or
		// the brick's step changes the list, it waits for the next reindex before scrolling; the
		// flag stays set until the scroll happens or the selection is no longer a single brick.
		if (m_isNeedAdjustScrollingToShowSelectingBrick) {
			if (SelectionManager.Instance.SelectingCount == 1) {
				LDrawPart targetPart = SelectionManager.Instance.SelectingList[0];
				StepList_PartItemMeta itemMeta = null;
				StepList_SubModelItemMeta modelItemMeta = ActiveModelMeta;
				bool noNeedMoreScroll = true;
				if (SubModelEditingManager.Instance.EditingPart != null) {
					modelItemMeta = ActiveModelMeta;

					StepList_PartItemMeta partItemMeta;
					for (int i = 0; i < SubModelEditingManager.Instance.EditingPartHList.Count; ++i) {
						if (!modelItemMeta.m_partToItemMap.TryGetValue(SubModelEditingManager.Instance.EditingPartHList[i], out partItemMeta)) {
							break;
						}
						modelItemMeta = partItemMeta as StepList_SubModelItemMeta;
						if (modelItemMeta.IsCollapsed) {
							modelItemMeta.IsCollapsed = false;
							noNeedMoreScroll = false;
						}
						if (modelItemMeta.ParentStepItemMeta.IsCollapsed) {
							modelItemMeta.ParentStepItemMeta.IsCollapsed = false;
							noNeedMoreScroll = false;
						}
					}
				}

				// If the path walk ends without a submodel meta, it falls back to the root and
				// stops retrying after this attempt.
				if (modelItemMeta == null) {
					modelItemMeta = ActiveModelMeta;
					m_isNeedAdjustScrollingToShowSelectingBrick = false;
				}

				if (noNeedMoreScroll) {
					modelItemMeta.m_partToItemMap.TryGetValue(targetPart, out itemMeta);
					if (itemMeta != null) {
						// The meta counts as visible only if it sits at its own Index in the
						// filtered list, which excludes rows filtered out by a search.
						if (m_allMetaList.Count <= itemMeta.Index) {
							itemMeta = null;
						} else {
							IStepList_ItemMeta searchingItemMeta = m_allMetaList[itemMeta.Index];
							if (searchingItemMeta != itemMeta) {
								itemMeta = null;
							}
						}
					}
					if (itemMeta != null) {
						if (!itemMeta.ParentStepItemMeta.IsCollapsed) {
							AdjustScrollBarPositionForItemMeta (itemMeta);
							m_isNeedAdjustScrollingToShowSelectingBrick = false;
						} else {
							itemMeta.ParentStepItemMeta.IsCollapsed = true;
						}
					} else {
						// The brick's row is not in the list, so its step is opened for the next
						// frame's retry.
						StepList_StepItemMeta stepItemMeta;
						if ((targetPart.ParentStep != null) && modelItemMeta.m_stepToStepItemMap.TryGetValue(targetPart.ParentStep, out stepItemMeta)) {
							stepItemMeta.IsCollapsed = false;
						}
					}
				}
			} else {
				m_isNeedAdjustScrollingToShowSelectingBrick = false;
			}
		}

		// After a step is added, opens the last step of the root, or of the edited submodel found
		// by walking the edit path; every path entry must be in its parent's map.
		if (m_isExpandingLastStep) {
			m_isExpandingLastStep = false;
			if (SubModelEditingManager.Instance.EditingPart == null) {
				ActiveModelMeta.StepMetaList[ActiveModelMeta.StepMetaList.Count - 1].IsCollapsed = false;
			} else {
				StepList_SubModelItemMeta modelItemMeta = ActiveModelMeta;
				for (int i = 0; i < SubModelEditingManager.Instance.EditingPartHList.Count; ++i) {
					modelItemMeta = (StepList_SubModelItemMeta)modelItemMeta.m_partToItemMap[SubModelEditingManager.Instance.EditingPartHList[i]];
				}
				if (modelItemMeta != ActiveModelMeta) {
					modelItemMeta.StepMetaList[modelItemMeta.StepMetaList.Count - 1].IsCollapsed = false;
				}
			}
		}

		// After a rebuild, jumps to the bottom when the content is taller than the panel.
		if (m_isScrollGotoBottom) {
			m_isScrollGotoBottom = false;
			if (scrollView.GetComponent<UIPanel> ().height < m_totalHeight) {
                uiPanel.clipOffset = Vector2.zero;
                uiPanel.transform.localPosition = Vector3.zero;
                verticalScrollBar.value = 1;
                OnHandleVerticalScrollBarValueChanged();
			}
		}

		// Auto-scroll moves 0.04 per frame until the top (clipOffset.y above 0) or the bottom is
		// passed.
		if (m_autoScrollDirection > 0) {
			float value = uiPanel.clipOffset.y;
			if (value > 0) {
				m_autoScrollDirection = 0;
			} else {
				scrollView.Scroll(0.04f);
			}
		} else if (m_autoScrollDirection < 0) {
			// Distance still hidden below the view; e.g. 2200 total, clip -1700 and 440 view leave
			// 60, so scrolling continues.
			float value = m_totalHeight + uiPanel.clipOffset.y - scrollViewWidget.height;
			if (value < 0) {
				m_autoScrollDirection = 0;
			} else {
				scrollView.Scroll(-0.04f);
			}
		}
		// The row for BelleMex's current step must exist in the active model's step map.
		if (m_isNeedAdjustScrollingToShowSelectingStep) {
			m_isNeedAdjustScrollingToShowSelectingStep = false;
			AdjustScrollBarPositionForItemMeta(ActiveModelMeta.m_stepToStepItemMap[BelleMex.Instance.CurrentStep]);
		}
	}

	/// <summary>
	/// Centres y on the view, then starts scrolling when it is within 33 px of the top edge or of
	/// the bottom edge (11 px inside the view). E.g. view 440 and clip 0: y 200 becomes -20, 20 px
	/// from the top, so the list scrolls up.
	/// </summary>
	public void CheckAutoScrollMove(float y, bool forceStop = false) {
		if (forceStop) {
			m_autoScrollDirection = 0;
			return;
		}
		y -= 0.5f * scrollViewWidget.height;
		float top = uiPanel.clipOffset.y;
		float bottom = top - scrollViewWidget.height + 11;

		float delta = 33;
		if (Mathf.Abs(top - y) < delta) {
			m_autoScrollDirection = 1;
		} else if (Mathf.Abs(bottom - y) < delta) {
			m_autoScrollDirection = -1;
		} else {
			m_autoScrollDirection = 0;
		}
	}

	/// <summary>
	/// Resets the baseline so the first reported distance counts from when the listener was added.
	/// </summary>
	public void AddOnAutoScrollMoveEvent(FloatInpuDelegate func) {
		m_scrollPosition = scrollView.transform.localPosition.y;
		onAutoScrollMove += func;
	}

	public void RemoveOnAutoScrollMoveEvent(FloatInpuDelegate func) {
		m_scrollPosition = scrollView.transform.localPosition.y;
		onAutoScrollMove -= func;
	}

	public StepList_ItemForEmptyStep instantiateEmptyStepItem(StepList_StepItem stepItem)
	{
		return null;
	}
}
