/*
 * Main menu bar of the instruction maker. It keeps the mode tabs and the enabled state of its
 * buttons in step with InstructionModeUIManager's mode, and it runs export. A click on a tab sets
 * the manager's Mode, and the manager's onModeChanged event then calls HandleModeChanged. When the
 * user moves from page design to the step editor, the step shown on the page is carried into the
 * step editor. Each frame, Update copies the render progress of RenderTextureWorld into a
 * ProgressBox. Every export renders through one hidden page item that is built in Start.
 */
using UnityEngine;

public class Ins_MainMenu : MonoBehaviour {
	
	public SBButton button_Exit;
	public SBTabControl m_TabControlForMode;
    public SBButton button_Undo;
    public SBButton button_Redo;
    public SBButton button_ZoomIn;
    public SBButton button_ZoomOut;
    public SBButton button_PageSetup;
    public SBButton button_Export;
    public SBButton button_Select;

    /// <summary>
    /// Set at the end of Start and cleared in OnDestroy, so it is null before Start has run and
    /// after the menu is destroyed.
    /// </summary>
    public static Ins_MainMenu Current = null;

    /// <summary>
    /// The hidden page item built by CreateExportPageItem, handed to every export coroutine as the
    /// page to render into.
    /// </summary>
    private Ins_PageDesign_PageItem m_pageItem;

    /// <summary>
    /// Runs on each onModeChanged event. Only the StepEditor and PageDesign modes are handled; any
    /// other mode leaves the tabs and buttons as they were.
    /// </summary>
    void HandleModeChanged() {
        if( InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor ) {
            m_TabControlForMode.SetActiveTab(0, false);

            if( InstructionModeUIManager.Current.PrevMode == InstructionModeUIManager.ModeT.PageDesign ) {
                if( Ins_StepEditor.Current != null ) {
                    LDrawStep currentStep = null;
                    Ins_SerializedLDrawStep serializedStep = null;
                    // If no step is selected on the page, the first template slot that holds a
                    // step is used. If no slot holds one, currentStep stays null and the step
                    // editor is left unchanged.
                    if( Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null ) {
                        for( int i = 0; i < Ins_PageDesign_PageView.Current.CurrentPageMeta.PageData.GetNumSlotsOfTemplate; i++ ) {
                            if( Ins_PageDesign_PageView.Current.CurrentPageMeta.PageData.SlotDataList[i].StepItemData != null ) {
                                serializedStep = Ins_PageDesign_PageView.Current.CurrentPageMeta.PageData.SlotDataList[i].StepItemData.SerializedStep;
                                currentStep = serializedStep.LDrawStep;
                                break;
                            }
                        }
                    }
                    else {
                        currentStep = Ins_PageDesign_PageView.Current.SelectingStepItemMeta.LDrawStep;
                        if( currentStep != null ) {
                            // Read only when the selected item has a step, because serializedStep
                            // is needed below for its access path.
                            serializedStep = Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData.SerializedStep;
                        }
                    }

                    if( currentStep != null ) {
                        // 前回と異なるサブモデルなら、そのサブモデルと階層情報をセレクションに復元
                        if( currentStep.ParentModel != BelleMex.Instance.LoadedFile.SubModels[0] ) {
                            // Rebuilds the submodel chain from the root, one level per part on the
                            // access path. For example, a path of two parts gives depths -1, 0 and
                            // 1, ending at the innermost model.
                            SubModelInfo subModelInfo = new SubModelInfo(null, null, BelleMex.Instance.LoadedFile.SubModels[0], -1);

                            foreach( LDrawPart lDrawPart in serializedStep.AccessPath ) {
                                subModelInfo = new SubModelInfo(subModelInfo, lDrawPart.ParentStep, lDrawPart.Model, subModelInfo.depth + 1);
                            }

                            Ins_StepEditor_SubModelSelectionDropDown.Current.m_CurrentSubModelInfo = subModelInfo;
                        }

                        // ActiveModel is set before CurrentStep, so the step is assigned while its
                        // own parent model is active.
                        Ins_StepEditor.Current.ActiveModel = currentStep.ParentModel;
                        Ins_StepEditor.Current.CurrentStep = currentStep;
                    }
                }
            }
            else {
                // Coming from any mode other than page design, the step editor starts on the root
                // submodel.
                if( BelleMex.Instance.LoadedFile != null ) {
                    BelleMex.Instance.LoadedFile.ActiveModel = BelleMex.Instance.LoadedFile.SubModels[0];
                }
            }

            // Zoom and select are enabled only in the step editor, and export only in page design.
            button_ZoomIn.isEnabled = true;
            button_ZoomOut.isEnabled = true;

            button_Export.isEnabled = false;
            button_Select.isEnabled = true;
        }
        else if( InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign ) {
            m_TabControlForMode.SetActiveTab(1, false);

            if( BelleMex.Instance.LoadedFile != null ) {
                BelleMex.Instance.LoadedFile.ActiveModel = BelleMex.Instance.LoadedFile.SubModels[0];
            }

            button_ZoomIn.isEnabled = false;
            button_ZoomOut.isEnabled = false;

            button_Export.isEnabled = true;
            button_Select.isEnabled = false;
        }
    }

    // Use this for initialization
    void Start() {
        // Export starts enabled only if the tab control already shows the page design tab. After
        // that, HandleModeChanged keeps the state up to date.
        button_Export.isEnabled = (m_TabControlForMode.ActivedTabIndex == 1);

        CreateExportPageItem();

        if( button_Exit != null )
			EventDelegate.Add( button_Exit.onClick, () => {
				if( Ins_MenuHandler.Current != null )
					Ins_MenuHandler.Current.HandleExitInstMaker();
			} );

		// Tab index 0 maps to StepEditor and 1 to PageDesign, the same indices HandleModeChanged
		// passes to SetActiveTab.
		m_TabControlForMode.onActived += delegate (int index) {
            if( index == 0 ) {
                InstructionModeUIManager.Current.Mode = InstructionModeUIManager.ModeT.StepEditor;
            }
            else if( index == 1 ) {
                InstructionModeUIManager.Current.Mode = InstructionModeUIManager.ModeT.PageDesign;
            }
		};

        if( button_Export != null ) {
            EventDelegate.Add(button_Export.onClick, OnClickExport);
        }

        if( button_Undo != null ) {
            EventDelegate.Add(button_Undo.onClick, () => {
                UndoRedoManager.Instance.Undo();
            });
        }

        if( button_Redo != null ) {
            EventDelegate.Add(button_Redo.onClick, () => {
                UndoRedoManager.Instance.Redo();
            });
        }

        if( button_ZoomIn != null ) {
            EventDelegate.Add(button_ZoomIn.onClick, () => {
                if( Ins_StepEditor_Viewport.Current != null ) {
                    Ins_StepEditor_Viewport.Current.zoomIn();
                }
            });
        }

        if( button_ZoomOut != null ) {
            EventDelegate.Add(button_ZoomOut.onClick, () => {
                if( Ins_StepEditor_Viewport.Current != null ) {
                    Ins_StepEditor_Viewport.Current.zoomOut();
                }
            });
        }

        if( button_PageSetup != null ) {
            EventDelegate.Add(button_PageSetup.onClick, () => {
                Ins_PageSetupDialog.Instantiate();
            });
        }

        // Removed again in OnDestroy, so the static event keeps no handler of a destroyed menu.
        EventDelegate.Add(InstructionModeUIManager.onModeChanged, HandleModeChanged);

        Current = this;
    }

    void OnDestroy() {
        EventDelegate.Remove(InstructionModeUIManager.onModeChanged, HandleModeChanged);

        Current = null;
    }

    // Update is called once per frame
    void Update() {
		// Polls the renderer every frame. A nonzero total means an export render is running.
		RenderTextureWorld _current = RenderTextureWorld.current;
		if( _current == null )
			return;
		
		if( _current.m_instructionRenderingTotal > 0 ) {
			if( ProgressBox.current == null )
				ProgressBox.Instance( false, true );
			
			// Completing or cancelling closes the box and zeroes the total, so later frames show
			// nothing until a new render sets a total. For example, progress 5 of 12 updates the
			// bar, while 12 of 12 completes it.
			if( ProgressBox.current.IsAborted // Canceling render IS detected.
			|| _current.m_instructionRenderingProgress == _current.m_instructionRenderingTotal ) { // Rendering completion is detected.
				ProgressBox.current.Complete();
				_current.m_instructionRenderingTotal = 0;
				return;
			} else if( ProgressBox.current != null ) {
				ProgressBox.current.setProgressInfo( _current.m_instructionRenderingProgress, _current.m_instructionRenderingTotal );
			}
		}

        // This line is skipped on frames with no RenderTextureWorld or where a render just ended,
        // so the button keeps its previous state on those frames.
        button_PageSetup.isEnabled = !(Ins_InsData.Current == null);
    }

    void CreateExportPageItem() {
        // Loaded from Resources, then placed under PanelForOverlay when that object exists, at
        // unit scale and at the origin.
        GameObject exportPageItemPrefab = Instantiate(Resources.Load<GameObject>("InstructionMaker/Ins_PageItemForRender"));

        var ui = GameObject.Find("PanelForOverlay");
        if( ui != null ) {
            exportPageItemPrefab.transform.SetParent(ui.transform);
        }

        exportPageItemPrefab.transform.localScale = Vector3.one;
        exportPageItemPrefab.transform.localPosition = Vector3.zero;

        Ins_PageDesign_PageItem exportPageItem = exportPageItemPrefab.GetComponent<Ins_PageDesign_PageItem>();
        // Set before Start is called by hand, so that Start already sees the rendering flag. Start
        // is called directly because the object is deactivated right after and Unity would not run
        // Start on an inactive object.
        exportPageItem.IsForRendering = true;
        exportPageItem.Start();
        exportPageItemPrefab.SetActive(false);

        m_pageItem = exportPageItem;
    }

    public void OnClickExport() {
        Ins_ExportDialog exportDialog = Ins_ExportDialog.Instantiate();
        // A false ret ends the callback without exporting anything.
        exportDialog.onSubmit = (bool ret, string path, System.Collections.Generic.HashSet<int> pages) => {
            if( ret == false ) {
                return;
            }

            InstructionMakerPref pref = Preferences.Instance.InstructionMakerPref;
            // The export size is capped by the maximum for the current paper size. For example,
            // ExportSize 4096 with a cap of 2048 renders at 2048.
            int renderTextureSize = Mathf.Min(pref.ExportSize, pref.MaxExportSizeForCurrentPaperSize);

            System.Collections.Generic.List<Ins_PageDesign_PageItemMeta> pageItemMetaList;
            // A null page set exports every page. Otherwise pages are collected by index in the
            // HashSet's enumeration order, and each index must lie within the full list.
            if( pages == null ) {
                pageItemMetaList = Ins_PageDesign_PageCardList.Current.PageItemMetaList;
            }
            else {
                var fullList = Ins_PageDesign_PageCardList.Current.PageItemMetaList;

                pageItemMetaList = new System.Collections.Generic.List<Ins_PageDesign_PageItemMeta>();
                foreach( var index in pages ) {
                    pageItemMetaList.Add(fullList[index]);
                }
            }

            // Any format other than exactly "pdf" is rendered as PNG, and the
            // transparent-background flag is passed only there.
            if( pref.ExportFormat.Equals("pdf") ) {
                StartCoroutine(RenderTextureWorld.current.RenderInsPagesAsPdf_CO(path, renderTextureSize, m_pageItem, pageItemMetaList));
            }
            else {
                StartCoroutine(RenderTextureWorld.current.RenderInsPagesAsPng_CO(path, renderTextureSize, pref.ExportFormatIsTransBg, m_pageItem, pageItemMetaList));
            }

        };
    }
}
