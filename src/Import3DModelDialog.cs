/*
 * Voxelizes an OBJ or STL model picked in a file browser and previews its surface cells as 1x1
 * bricks rendered into a texture. On import it turns the voxel grid, layer by layer from the
 * lowest occupied one, into bricks added through BelleMexWrapper. Settings come from Preferences
 * in initComponents and go back in OnDestroy. With merging on, getBrickWorldFor covers weakly
 * supported cells first, tiles the remaining rows or columns by depth-first search, then repeats
 * mergeBricks until nothing joins. Placed bricks go into a shared BrickInfo grid that later layers
 * read for support, and per-layer results are dictionaries keyed by WorkInfo.EncodePos(x, z).
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Parabox.Stl;

public class Import3DModelDialog : MonoBehaviour
{
    /// <summary>
    /// Single open instance; while it is set, Instantiate hands it back instead of creating a
    /// second window.
    /// </summary>
    public static Import3DModelDialog current = null;
    /// <summary>
    /// Working copies of the dialog settings; initComponents replaces these initial values with the
    /// saved configuration before the user sees them.
    /// </summary>
    private int m_resultSize = 32;
    private int m_SkinThickness = 2;
    private int m_BaseThickness = 3;
    private bool m_MergeBricks = true;
    private bool m_FillColorsForLayers = true;
    /// <summary>
    /// Index of the up-direction tab. The same integer goes to Import3DModel.Voxelize and to
    /// SetActiveTab, so the tab order and the voxelizer's direction values must line up.
    /// </summary>
    private int m_UpDirection = 1;

    /// <summary>
    /// Called with false and null when the dialog is cancelled, and with true and the list of
    /// generated parts after an import finishes, just before the dialog destroys itself.
    /// </summary>
    public delegate void ReturnDelegate(bool value, List<LDrawPart> partList);
    public ReturnDelegate onSubmit;

    /// <summary>
    /// Text fields for the result size and the two thicknesses; each is parsed with int.Parse when
    /// it loses focus.
    /// </summary>
    public UIInput m_Input_ResultSize;
    public UIInput m_Input_SkinThickness;
    public UIInput m_Input_BaseThickness;

    /// <summary>
    /// Toggle buttons for optional brick sizes. Their IsChecked state is the only record of the
    /// choice; OnClickImport reads it and OnDestroy saves it.
    /// </summary>
    public SBButton m_Button_1x2;
    public SBButton m_Button_1x3;
    public SBButton m_Button_1x4;
    public SBButton m_Button_1x6;
    public SBButton m_Button_1x8;
    public SBButton m_Button_2x2;
    public SBButton m_Button_2x3;
    public SBButton m_Button_2x4;
    public SBButton m_Button_2x6;
    public SBButton m_Button_2x8;
    public SBButton m_Button_GenerateStep;
    public SBButton m_Button_GenerateSubModel;
    public SBTabControl m_Table_MergeBricks;
    public SBTabControl m_Table_UpDirection;
    public SBTabControl m_Table_Coloring;

    public SBButton m_Button_Cancel;
    public SBButton m_Button_Import;
    public SBButton m_Button_Close;
    public SBButton m_Button_Open;
    /// <summary>
    /// Preview camera whose target is renderTexture; Update renders it explicitly and copies the
    /// pixels whenever the preview is marked dirty.
    /// </summary>
    public Camera m_Camera;
    public UITexture m_UITexture;
    /// <summary>
    /// Off-screen target of the preview camera. m_texture2D holds a CPU-side copy of it that
    /// m_UITexture displays, and both are sized from m_UITexture in initComponents.
    /// </summary>
    private RenderTexture renderTexture;
    private Texture2D m_texture2D;

    public UILabel m_Label_Info;
    public UILabel m_Label_Dimension;

    private bool m_GenerateSteps = false;
    private bool m_GenerateSubModel = false;
    /// <summary>
    /// Voxel grid from Import3DModel.Voxelize, indexed [x, y, z]. It stays null until a model has
    /// been loaded, which makes UpdatePreview do nothing and makes OnClickImport ask for a file
    /// first.
    /// </summary>
    private WorldInfo[,,] world;
    /// <summary>
    /// Set by any change that alters the preview image. Update renders and copies once and then
    /// clears it, so several changes within one frame cost a single render.
    /// </summary>
    bool isNeedUpdatePreviewTexture = false;
    /// <summary>
    /// Color codes assigned by layer when per-layer coloring is chosen. Layer y gets entry y %
    /// Count, so with eight entries layers 0 and 8 share a color.
    /// </summary>
    private List<int> colorList;
    /// <summary>
    /// Preview piece objects built by UpdatePreview; they are destroyed and rebuilt on every
    /// preview refresh and destroyed again after import.
    /// </summary>
    private List<GameObject> gameObjectListForPreview = new List<GameObject>();
    /// <summary>
    /// Prefab for preview pieces, loaded from Resources on first use and reused after that.
    /// </summary>
    private GameObject partPrefab;
    /// <summary>
    /// Path of the last model opened through OnClickOpen. OnClickUpDirection revoxelizes from it,
    /// because a change of up direction needs the source file again.
    /// </summary>
    private string lastOpenedFilePath;
    /// <summary>
    /// Set by the progress box's abort handler; the import coroutine checks it after finishing each
    /// layer.
    /// </summary>
    private bool isAbort = false;

    /// <summary>
    /// Returns the open dialog if there is one. Otherwise it loads the window prefab and parents it
    /// under the overlay panel when that panel exists. It then resets the local scale and position
    /// so the parent's transform does not distort the window, restricts dragging to the first UI
    /// root's panel, and stores the window in current.
    /// </summary>
    public static Import3DModelDialog Instantiate()
    {
        if (current != null)
        {
            return current;
        }

        GameObject go = Object.Instantiate(Resources.Load("Import3DModelWindow")) as GameObject;
        Import3DModelDialog newWindow = go.GetComponent<Import3DModelDialog>();

        //put window to main Panel component
        GameObject panelFor_Depth1Overlay = GameObject.Find("PanelForOverlayDepth1");
        if (panelFor_Depth1Overlay != null)
        {
            go.transform.SetParent(panelFor_Depth1Overlay.transform);
        }
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;

        UIDragObject drag = go.GetComponent<UIDragObject>();
        drag.restrictWithinPanel = true;
        drag.contentRect = go.GetComponent<UIWidget>();
        drag.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
        current = newWindow;
        return newWindow;
    }


    /// <summary>
    /// Copies every working setting and brick toggle into the shared preferences object, so
    /// cancelling, closing and finishing an import all persist the last choices. It also clears the
    /// event tag filter that _Start added to, hides the overlay shadow, and releases the render
    /// texture if initComponents created it.
    /// </summary>
    void OnDestroy()
    {
        //Save configurations
        Import3DModelConfig config = Preferences.Instance.Import3DModelConfig;
        config.m_MergeBricks = m_MergeBricks;
        config.m_FillColorsForLayers = m_FillColorsForLayers;
        config.m_resultSize = m_resultSize;
        config.m_SkinThickness = m_SkinThickness;
        config.m_BaseThickness = m_BaseThickness;
        config.m_UpDirection = m_UpDirection;
        config.m_Use1x2 = m_Button_1x2.IsChecked;
        config.m_Use1x3 = m_Button_1x3.IsChecked;
        config.m_Use1x4 = m_Button_1x4.IsChecked;
        config.m_Use1x6 = m_Button_1x6.IsChecked;
        config.m_Use1x8 = m_Button_1x8.IsChecked;
        config.m_Use2x2 = m_Button_2x2.IsChecked;
        config.m_Use2x3 = m_Button_2x3.IsChecked;
        config.m_Use2x4 = m_Button_2x4.IsChecked;
        config.m_Use2x6 = m_Button_2x6.IsChecked;
        config.m_Use2x8 = m_Button_2x8.IsChecked;
        config.m_GenerateSteps = m_GenerateSteps;
        config.m_GenerateSubModel = m_GenerateSubModel;

        UICamera.filterEventNotifyByTag.Clear();
        PanelForOverlay.HideShadow();

        if (renderTexture != null)
        {
            renderTexture.Release();
        }
    }
    /// <summary>
    /// The preview is built from the 1x1 brick model, so setup waits until ModelLibrary reports
    /// that model optimized. If it is not ready yet, Prepare1x1Brick polls each frame and calls
    /// _Start afterwards.
    /// </summary>
    void Start()
    {
        if (IsReady)
        {
            _Start();
        }
        else
        {
            StartCoroutine(Prepare1x1Brick());
        }
    }
    /// <summary>
    /// Adds the PopUpDialog tag to the event filter, shows the overlay shadow, and loads settings
    /// into the controls before any handler is attached. It then opens the file browser at once, so
    /// the user starts by choosing a model.
    /// </summary>
    void _Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        PanelForOverlay.ShowShadow();
        initComponents();
        initEventListener();

        OnClickOpen();
    }

    /// <summary>
    /// Attaches every handler. Submitting a text field only removes its focus; the matching
    /// onDeselected handler parses the value. The coloring tab's onActived is assigned rather than
    /// added to, so it replaces any handler already there, while the other two tabs keep their
    /// existing handlers.
    /// </summary>
    void initEventListener()
    {
        EventDelegate.Add(m_Button_Open.onClick, OnClickOpen);
        EventDelegate.Add(m_Button_Close.onClick, OnClickCancel);
        EventDelegate.Add(m_Button_Cancel.onClick, OnClickCancel);
        EventDelegate.Add(m_Button_Import.onClick, OnClickImport);

        EventDelegate.Add(m_Input_ResultSize.onDeselected, OnDeselectedResultSize);
        EventDelegate.Add(m_Input_SkinThickness.onDeselected, OnDeselectedSkinThickness);
        EventDelegate.Add(m_Input_BaseThickness.onDeselected, OnDeselectedBaseThickness);


        EventDelegate.Add(m_Input_ResultSize.onSubmit, m_Input_ResultSize.RemoveFocus);
        EventDelegate.Add(m_Input_SkinThickness.onSubmit, m_Input_SkinThickness.RemoveFocus);
        EventDelegate.Add(m_Input_BaseThickness.onSubmit, m_Input_BaseThickness.RemoveFocus);

        EventDelegate.Add(m_Button_1x2.onClick, OnClickBricksButton_1x2);
        EventDelegate.Add(m_Button_1x3.onClick, OnClickBricksButton_1x3);
        EventDelegate.Add(m_Button_1x4.onClick, OnClickBricksButton_1x4);
        EventDelegate.Add(m_Button_1x6.onClick, OnClickBricksButton_1x6);
        EventDelegate.Add(m_Button_1x8.onClick, OnClickBricksButton_1x8);
        EventDelegate.Add(m_Button_2x2.onClick, OnClickBricksButton_2x2);
        EventDelegate.Add(m_Button_2x3.onClick, OnClickBricksButton_2x3);
        EventDelegate.Add(m_Button_2x4.onClick, OnClickBricksButton_2x4);
        EventDelegate.Add(m_Button_2x6.onClick, OnClickBricksButton_2x6);
        EventDelegate.Add(m_Button_2x8.onClick, OnClickBricksButton_2x8);

        m_Table_MergeBricks.onActived += OnClickMergeBricks;
        m_Table_Coloring.onActived = OnClickFillColorsForLayers;
        m_Table_UpDirection.onActived += OnClickUpDirection;

        // Each of the step and submodel toggles flips its field and mirrors it onto the button;
        // the import reads the fields.
        EventDelegate.Add(m_Button_GenerateStep.onClick, () =>
        {
            m_GenerateSteps = !m_GenerateSteps;
            m_Button_GenerateStep.IsChecked = m_GenerateSteps;
        });

        EventDelegate.Add(m_Button_GenerateSubModel.onClick, () =>
        {
            m_GenerateSubModel = !m_GenerateSubModel;
            m_Button_GenerateSubModel.IsChecked = m_GenerateSubModel;
        });
        // Any orbit change only marks the preview dirty; the render and the pixel copy happen in
        // Update.
        m_Camera.GetComponent<OrbitControl>().onChangeRotation = OnCameraRendered;
        m_Camera.GetComponent<OrbitControl>().onChangeZoom = OnCameraRendered;
        m_Camera.GetComponent<OrbitControl>().onSetTransform = OnCameraRendered;
        m_Camera.GetComponent<OrbitControl>().onChangePan = OnCameraRendered;
    }

    /// <summary>
    /// Loads the saved configuration into the fields and controls, creates the render target and
    /// display texture at the size of m_UITexture, and points the camera at the render target. Tab
    /// index 0 means true for both merge and coloring, matching OnClickMergeBricks and
    /// OnClickFillColorsForLayers. Panning and moving the orbit target are switched off for the
    /// preview camera.
    /// </summary>
    void initComponents()
    {
        Import3DModelConfig config = Preferences.Instance.Import3DModelConfig;
        m_MergeBricks = config.m_MergeBricks;
        m_FillColorsForLayers = config.m_FillColorsForLayers;
        m_resultSize = config.m_resultSize;
        m_SkinThickness = config.m_SkinThickness;
        m_BaseThickness = config.m_BaseThickness;
        m_UpDirection = config.m_UpDirection;
        m_GenerateSteps = config.m_GenerateSteps;
        m_GenerateSubModel = config.m_GenerateSubModel;

        // Layer palette, rebuilt in this order each time the dialog starts; its order decides
        // which layer gets which color in both the preview and the import.
        colorList = new List<int>();
        colorList.Add(1);
        colorList.Add(15);
        colorList.Add(3);
        colorList.Add(2);
        colorList.Add(19);
        colorList.Add(20);
        colorList.Add(27);
        colorList.Add(13);

        m_Button_1x2.IsChecked = config.m_Use1x2;
        m_Button_1x3.IsChecked = config.m_Use1x3;
        m_Button_1x4.IsChecked = config.m_Use1x4;
        m_Button_1x6.IsChecked = config.m_Use1x6;
        m_Button_1x8.IsChecked = config.m_Use1x8;
        m_Button_2x2.IsChecked = config.m_Use2x2;
        m_Button_2x3.IsChecked = config.m_Use2x3;
        m_Button_2x4.IsChecked = config.m_Use2x4;
        m_Button_2x6.IsChecked = config.m_Use2x6;
        m_Button_2x8.IsChecked = config.m_Use2x8;
        m_Table_MergeBricks.SetActiveTab(m_MergeBricks ? 0 : 1, false);
        m_Table_Coloring.SetActiveTab(m_FillColorsForLayers ? 0 : 1, false);

        m_Table_UpDirection.SetActiveTab(m_UpDirection, false);

        m_Input_ResultSize.Set("" + m_resultSize, false);
        m_Input_SkinThickness.Set("" + m_SkinThickness, false);
        m_Input_BaseThickness.Set("" + m_BaseThickness, false);

        m_Button_GenerateStep.IsChecked = m_GenerateSteps;
        m_Button_GenerateSubModel.IsChecked = m_GenerateSubModel;

        // The render target is created here and released in OnDestroy. The camera draws into it,
        // Update copies it into m_texture2D, and m_UITexture shows that copy.
        renderTexture = RenderTextureGenerator.generateRenderTexture(m_UITexture.width, m_UITexture.height, 8, 24);
        m_texture2D = new Texture2D(m_UITexture.width, m_UITexture.height);
        m_UITexture.mainTexture = m_texture2D;
        m_Camera.targetTexture = renderTexture;
        m_Camera.gameObject.SetActive(true);

        m_Camera.GetComponent<OrbitControl>().isAllowPanning = false;
        m_Camera.GetComponent<OrbitControl>().isAllowMoveTargetPos = false;
    }

    /// <summary>
    /// Renders on demand. The orthographic size follows the orbit zoom, and the camera is rendered
    /// explicitly. ReadPixels copies from RenderTexture.active, which is why the render target is
    /// made active first. Apply then uploads the copied pixels so m_UITexture shows them.
    /// </summary>
    void Update()
    {
        if (isNeedUpdatePreviewTexture)
        {
            m_Camera.orthographicSize = m_Camera.GetComponent<OrbitControl>().ZoomScale;
            m_Camera.Render();
            RenderTexture.active = renderTexture;
            m_texture2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0, false);
            m_texture2D.Apply();
            isNeedUpdatePreviewTexture = false;
        }
    }

    void OnCameraRendered()
    {
        isNeedUpdatePreviewTexture = true;
    }

    /// <summary>
    /// Index 0 colors by layer and any other index by each cell's own color. Only the existing
    /// preview pieces are recolored; the model is not voxelized again.
    /// </summary>
    void OnClickFillColorsForLayers(int index)
    {
        if (index == 0)
        {
            m_FillColorsForLayers = true;
        }
        else
        {
            m_FillColorsForLayers = false;
        }
        UpdatePreviewColor();
    }

    /// <summary>
    /// Stores the tab index and, when the last opened file still exists on disk, revoxelizes it
    /// with the new up direction and rebuilds the preview. Without such a file only the setting
    /// changes, and it takes effect at the next load.
    /// </summary>
    void OnClickUpDirection(int index)
    {
        m_UpDirection = index;
        if ((lastOpenedFilePath != null) && File.Exists(lastOpenedFilePath))
        {
            world = Import3DModel.Voxelize(lastOpenedFilePath, m_resultSize, m_SkinThickness, m_BaseThickness, true, m_UpDirection);
            UpdatePreview(world);
        }
    }

    /// <summary>
    /// Recolors preview pieces in place by turning each piece's local position back into grid
    /// indices, inverting the placement formula in UpdatePreview. In a grid 10 high, the cell at y
    /// 3 is placed at (3 - 5) * -24 - 24 = 24, and (24 + 24) * -1 / 24 + 5 gives 3 again. With
    /// width 10, x 7 sits at (7 - 5) * 20 = 40, and 40 / 20 + 5 returns 7.
    /// </summary>
    void UpdatePreviewColor()
    {
        bool isFillColorsForLayers = m_FillColorsForLayers;
        foreach (GameObject go in gameObjectListForPreview)
        {
            if (isFillColorsForLayers)
            {
                int y = Mathf.RoundToInt((go.transform.localPosition.y + 24) * -1 / 24 + (world.GetLength(1)) / 2f);
                go.GetComponent<Ins_DrawableElement>().LDrawPart.ColorCode = colorList[y % colorList.Count];
            }
            else
            {
                int x = Mathf.RoundToInt((go.transform.localPosition.x) / 20 + ((world.GetLength(0)) / 2f));
                int y = Mathf.RoundToInt((go.transform.localPosition.y + 24) * -1 / 24 + (world.GetLength(1)) / 2f);
                int z = Mathf.RoundToInt((go.transform.localPosition.z) / 20 + ((world.GetLength(2)) / 2f));
                go.GetComponent<Ins_DrawableElement>().LDrawPart.ColorCode =
                    ColorLibrary.Instance.getSimilarColorCodeForColor_CIE(world[x, y, z].color, false);
            }
            // After the color code changes, the element's state is set and its enable state
            // updated. The loop then moves to the next piece, and the preview is marked dirty once
            // at the end.
            go.GetComponent<Ins_DrawableElement>().State = DrawableElement.DrawableElementStateT.ExitCollision;
            go.GetComponent<Ins_DrawableElement>().UpdateEnableState(DrawableElement.DrawableElementStateT.Enable);
        }
        isNeedUpdatePreviewTexture = true;
    }

    /// <summary>
    /// Tab 0 turns merging on; the value is read only when the import starts.
    /// </summary>
    void OnClickMergeBricks(int index)
    {
        m_MergeBricks = ((index == 0) ? true : false);
    }

    /// <summary>
    /// The size toggles only flip their button; OnClickImport reads the buttons to build the
    /// candidate list.
    /// </summary>
    void OnClickBricksButton_1x2()
    {
        m_Button_1x2.IsChecked = !m_Button_1x2.IsChecked;
    }

    void OnClickBricksButton_1x3()
    {
        m_Button_1x3.IsChecked = !m_Button_1x3.IsChecked;
    }

    void OnClickBricksButton_1x4()
    {
        m_Button_1x4.IsChecked = !m_Button_1x4.IsChecked;
    }

    void OnClickBricksButton_1x6()
    {
        m_Button_1x6.IsChecked = !m_Button_1x6.IsChecked;
    }

    void OnClickBricksButton_1x8()
    {
        m_Button_1x8.IsChecked = !m_Button_1x8.IsChecked;
    }

    void OnClickBricksButton_2x2()
    {
        m_Button_2x2.IsChecked = !m_Button_2x2.IsChecked;
    }

    void OnClickBricksButton_2x3()
    {
        m_Button_2x3.IsChecked = !m_Button_2x3.IsChecked;
    }

    void OnClickBricksButton_2x4()
    {
        m_Button_2x4.IsChecked = !m_Button_2x4.IsChecked;
    }

    void OnClickBricksButton_2x6()
    {
        m_Button_2x6.IsChecked = !m_Button_2x6.IsChecked;
    }

    void OnClickBricksButton_2x8()
    {
        m_Button_2x8.IsChecked = !m_Button_2x8.IsChecked;
    }


    /// <summary>
    /// Returns at once when no model has been voxelized. A null argument makes it call Voxelize
    /// again with a null path and the current size, thickness and direction; a non-null grid is
    /// used as given. It then replaces every preview piece with one 1x1 brick per Surface or
    /// ESurface cell and updates the size label and the camera zoom.
    /// </summary>
    void UpdatePreview(WorldInfo[,,] p_world = null)
    {
        if(world == null)
        {
            return;
        }
        if (p_world == null)
        {
            world = Import3DModel.Voxelize(null, m_resultSize, m_SkinThickness, m_BaseThickness,true,m_UpDirection);
        }
        else
        {
            world = p_world;
        }


        // DestroyImmediate removes the old pieces within this call, so they are gone before the
        // new ones are created.
        foreach (GameObject go in gameObjectListForPreview)
        {
            DestroyImmediate(go);
        }
        gameObjectListForPreview.Clear();


        // Grid centre in cell units. Subtracting it centres the preview around the origin: with a
        // width of 32 the centre is 16, so cell 0 sits at -320.
        Vector3 centerPos = new Vector3(
           world.GetLength(0) / 2f,
            world.GetLength(1) / 2f,
             world.GetLength(2) / 2f);

        // Bounds of the surface cells, used for the size label. The starts begin at int.MaxValue
        // so the first surface cell sets them, and the ends begin at 0. The label counts inclusive
        // spans, so surface cells from x 3 to x 10 read as 8.
        int startX = 0, stxY = 0, startZ = 0;
        int endX = 0, endY = 0, endZ = 0;
        startX = startZ = stxY = int.MaxValue;
        for (int y = 0; y < world.GetLength(1); y++)
        {
            for (int x = 0; x < world.GetLength(0); x++)
            {
                for (int z = 0; z < world.GetLength(2); z++)
                {
                    if (world[x, y, z] != null)
                    {
                        if (world[x, y, z].state == WorldStateT.Surface || world[x, y, z].state == WorldStateT.ESurface)
                        {
                            LDrawPart part = new LDrawPart("3005.dat");
                            if (m_FillColorsForLayers)
                            {
                                // Layer palette entry y % Count, the same rule the import uses, so
                                // the preview colors match the result.
                                part.ColorCode = colorList[y % colorList.Count];
                            }
                            else
                            {
                                // Otherwise the cell's own color is mapped to the nearest library
                                // color code.
                                part.ColorCode = ColorLibrary.Instance.getSimilarColorCodeForColor_CIE(world[x, y, z].color, false);
                            }
                            // x and z step by 20 and layers by -24, the same steps the import
                            // uses. The extra -24 matches the import's y * -24 - 24; only the
                            // centring differs.
                            part.TransformMatrix = Matrix4x4.TRS(
                                        new Vector3((x - centerPos.x) * 20f,
                                        (y - centerPos.y) * -24f - 24f,
                                        (z - centerPos.z) * 20f), Quaternion.identity, Vector3.one);
                            AddBrickForPreview(part);

                            if (startX > x)
                            {
                                startX = x;
                            }
                            if (endX < x)
                            {
                                endX = x;
                            }
                            if (stxY > y)
                            {
                                stxY = y;
                            }
                            if (endY < y)
                            {
                                endY = y;
                            }
                            if(startZ > z)
                            {
                                startZ = z;
                            }
                            if(endZ<z)
                            {
                                endZ = z;
                            }
                        }
                    }
                }
            }
        }

        m_Label_Dimension.text = string.Format("{0} x {1} x {2} in Stud",  (endX - startX + 1), (endY - stxY + 1), (endZ - startZ + 1));

        m_Camera.GetComponent<OrbitControl>().reset(false);
        // Zoom is derived from the largest grid dimension. For a 32 x 40 x 32 grid it becomes 40 /
        // 22, about 1.82, which Update then uses as the orthographic size.
        m_Camera.GetComponent<OrbitControl>().ZoomScale = Mathf.Max(new int[3] { world.GetLength(0), world.GetLength(1), world.GetLength(2) }) / 22f;


        isNeedUpdatePreviewTexture = true;
    }

    /// <summary>
    /// Creates one preview piece. The prefab instance is parented to the dialog and drawn from the
    /// part through its face, coloredFace and edge children. OnUpdatePartTransform is called next,
    /// and the piece is tracked in gameObjectListForPreview so later refreshes can destroy it.
    /// </summary>
    void AddBrickForPreview(LDrawPart part)
    {
        if(partPrefab==null)
        {
            partPrefab = Resources.Load("PartForImport") as GameObject;
        }
        GameObject newPiece = GameObject.Instantiate(partPrefab) as GameObject;

        newPiece.transform.SetParent(this.transform);
        Ins_DrawableElement element = (Ins_DrawableElement)newPiece.GetComponent(typeof(Ins_DrawableElement));
        element.draw(
            part,
            newPiece.transform.Find("face"),
            newPiece.transform.Find("coloredFace"),
            newPiece.transform.Find("edge"));
        element.OnUpdatePartTransform();
        gameObjectListForPreview.Add(newPiece);
    }

    /// <summary>
    /// Applies a new base thickness when the field loses focus. int.Parse throws a FormatException
    /// on text that is not an integer, which stops the handler before anything is stored. An
    /// unchanged value skips revoxelization.
    /// </summary>
    void OnDeselectedBaseThickness()
    {
        int newValue = int.Parse(m_Input_BaseThickness.value);
        if(newValue != m_BaseThickness)
        {
            m_BaseThickness = newValue;
            UpdatePreview(null);
        }
    }

    /// <summary>
    /// Same pattern for the skin thickness: parse the field, and rebuild the preview only when the
    /// value changed.
    /// </summary>
    void OnDeselectedSkinThickness()
    {
        int newValue = int.Parse(m_Input_SkinThickness.value);
        if (newValue != m_SkinThickness)
        {
            m_SkinThickness = newValue;
            UpdatePreview(null);
        }
    }

    /// <summary>
    /// The result size is capped at 128, and the field is rewritten so it shows the capped number;
    /// there is no lower bound here. Typing 200 stores 128, and if 128 was already stored nothing
    /// is rebuilt.
    /// </summary>
    void OnDeselectedResultSize()
    {
        int newValue = int.Parse(m_Input_ResultSize.value);
        if (newValue > 128)
        {
            newValue = 128;
            m_Input_ResultSize.Set("" + newValue, false);
        }
        if (newValue != m_resultSize)
        {
            m_resultSize = newValue;
            UpdatePreview(null);
        }
    }

    /// <summary>
    /// Reports the chosen settings, then either asks for a file or starts the conversion. Without a
    /// grid, the file callback voxelizes the chosen model and calls this method again, which now
    /// takes the second branch. With a grid, BrickInfo receives the length as SizeX and the width
    /// as SizeY, so a 2x4 is SizeX 4, SizeY 2.
    /// </summary>
    void OnClickImport()
    {
        EventTrackingHelper.Instance.reportSculpture(string.Format("Size: {0}, Wall: {1}, Bottom: {2}, Merge: {3}",
            m_resultSize, m_SkinThickness, m_BaseThickness,m_MergeBricks));
        if (world == null)
        {
            FileBrowserHelper.OpenFile(new FileBrowserHelper.StringDelegator(delegate (string filePath)
            {
                world = Import3DModel.Voxelize(filePath, m_resultSize, m_SkinThickness, m_BaseThickness, true, m_UpDirection);
                OnClickImport();
            }),
            new SFB.ExtensionFilter("3d Model Files","obj","stl"));
        }
        else
        {
            List<BrickInfo> candidateBrickInfoList = new List<BrickInfo>();
            // The 1x1 is added unconditionally. After sorting it is the last entry, which the
            // non-merging import takes for every cell.
            candidateBrickInfoList.Add(new BrickInfo("3005.dat", 1, 1));
            if (m_Button_1x2.IsChecked)
                candidateBrickInfoList.Add(new BrickInfo("3004.dat", 2, 1));
            if (m_Button_1x3.IsChecked)
                candidateBrickInfoList.Add(new BrickInfo("3622.dat", 3, 1));
            if (m_Button_1x4.IsChecked)
                candidateBrickInfoList.Add(new BrickInfo("3010.dat", 4, 1));
            if (m_Button_1x6.IsChecked)
                candidateBrickInfoList.Add(new BrickInfo("3009.dat", 6, 1));
            if (m_Button_1x8.IsChecked)
                candidateBrickInfoList.Add(new BrickInfo("3008.dat", 8, 1));
            if (m_Button_2x2.IsChecked)
                candidateBrickInfoList.Add(new BrickInfo("3003.dat", 2, 2));
            if (m_Button_2x3.IsChecked)
                candidateBrickInfoList.Add(new BrickInfo("3002.dat", 3, 2));
            if (m_Button_2x4.IsChecked)
                candidateBrickInfoList.Add(new BrickInfo("3001.dat", 4, 2));
            if (m_Button_2x6.IsChecked)
                candidateBrickInfoList.Add(new BrickInfo("2456.dat", 6, 2));
            if (m_Button_2x8.IsChecked)
                candidateBrickInfoList.Add(new BrickInfo("3007.dat", 8, 2));

            StartCoroutine(HandleImportObjToGameWorld_StudUp(world, candidateBrickInfoList, m_BaseThickness));
        }
    }

    /// <summary>
    /// Opens the file browser. Once a file is chosen it shows the file name, voxelizes it with the
    /// current settings and rebuilds the preview, and only then records the path for later
    /// up-direction changes.
    /// </summary>
    void OnClickOpen()
    {
        FileBrowserHelper.OpenFile(new FileBrowserHelper.StringDelegator(delegate (string filePath)
        {
            m_Label_Info.text = Path.GetFileName(filePath);
            world = Import3DModel.Voxelize(filePath, m_resultSize, m_SkinThickness, m_BaseThickness, true, m_UpDirection);
            UpdatePreview(world);
            lastOpenedFilePath = filePath;
        }),
        new SFB.ExtensionFilter("3d Model Files", "obj", "stl"));
    }

    /// <summary>
    /// Tells the caller nothing was imported, then destroys the dialog, which saves the settings in
    /// OnDestroy.
    /// </summary>
    void OnClickCancel()
    {
        if (onSubmit != null)
        {
            onSubmit(false, null);
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Lookup table of which two adjacent bricks may be replaced by one bigger brick; it returns a
    /// new BrickInfo or null. A result is produced only when its size key is in
    /// candidateBrickInfoSet, so unchecked sizes are never created. Only the rotation is set here;
    /// mergeBricks sets the position.
    /// </summary>
    BrickInfo getBrickInfoForMerge(BrickInfo tempInfo, BrickInfo tempInfo2, HashSet<int> candidateBrickInfoSet, bool isMerging1xTo2x = false)
    {
        BrickInfo newBrickInfo = null;
        // Both bricks are width 2, and their lengths add: 6+2 or 4+4 give 8, 4+2 gives 6, 2+2
        // gives 4. Lengths 3 and 8 have no entry. Rotation is 0 when both share posZ, meaning they
        // lie next to each other along x, and 90 otherwise.
        if (tempInfo.SizeY == 2 && tempInfo2.SizeY == 2)
        {
            switch (tempInfo.SizeX)
            {
                case 8:
                    break;
                case 6:
                    switch (tempInfo2.SizeX)
                    {
                        case 2:
                            if (candidateBrickInfoSet.Contains(getKeyForBrickSize(8, 2)))
                            {
                                newBrickInfo = new BrickInfo("3007.dat", 8, 2);
                            }
                            break;
                    }
                    break;
                case 4:
                    switch (tempInfo2.SizeX)
                    {
                        case 4:
                            if (candidateBrickInfoSet.Contains(getKeyForBrickSize(8, 2)))
                            {
                                newBrickInfo = new BrickInfo("3007.dat", 8, 2);
                            }
                            break;
                        case 2:
                            if (candidateBrickInfoSet.Contains(getKeyForBrickSize(6, 2)))
                            {
                                newBrickInfo = new BrickInfo("2456.dat", 6, 2);
                            }
                            break;
                    }
                    break;
                case 3:
                    break;
                case 2:
                    switch (tempInfo2.SizeX)
                    {
                        case 6:
                            if (candidateBrickInfoSet.Contains(getKeyForBrickSize(8, 2)))
                            {
                                newBrickInfo = new BrickInfo("3007.dat", 8, 2);
                            }
                            break;
                        case 4:
                            if (candidateBrickInfoSet.Contains(getKeyForBrickSize(6, 2)))
                            {
                                newBrickInfo = new BrickInfo("2456.dat", 6, 2);
                            }
                            break;
                        case 2:
                            if (candidateBrickInfoSet.Contains(getKeyForBrickSize(4, 2)))
                            {
                                newBrickInfo = new BrickInfo("3001.dat", 4, 2);
                            }
                            break;
                    }
                    break;
            }
            if (newBrickInfo != null)
            {
                newBrickInfo.Rotation = tempInfo.posZ == tempInfo2.posZ ? 0 : 90;
            }
        }
        else if (tempInfo.SizeY == 2 && tempInfo2.SizeX == 2 && tempInfo2.SizeY == 1)
        {
            // A width-2 brick paired with a 1x2 gains one row of length: 2x3 becomes 2x4 and 2x2
            // becomes 2x3. When both share the same IsRotated value and the wide brick is longer
            // than 2, null is returned; for a 2x2 the orientation does not matter.
            if (tempInfo.IsRotated == tempInfo2.IsRotated && tempInfo.SizeX != 2)
            {
                return null;
            }
            switch (tempInfo.SizeX)
            {
                case 3:
                    if (candidateBrickInfoSet.Contains(getKeyForBrickSize(4, 2)))
                    {
                        newBrickInfo = new BrickInfo("3001.dat", 4, 2);
                    }
                    break;
                case 2:
                    if (candidateBrickInfoSet.Contains(getKeyForBrickSize(3, 2)))
                    {
                        newBrickInfo = new BrickInfo("3002.dat", 3, 2);
                    }
                    break;
            }
            if (newBrickInfo != null)
            {
                newBrickInfo.Rotation = tempInfo.posX == tempInfo2.posX ? 90 : 0;
            }
        }
        else if (tempInfo2.SizeY == 2 && tempInfo.SizeX == 2 && tempInfo.SizeY == 1)
        {
            // Mirror of the previous case with the two arguments swapped, so the caller need not
            // order them.
            if (tempInfo.IsRotated == tempInfo2.IsRotated && tempInfo2.SizeX != 2)
            {
                return null;
            }
            switch (tempInfo2.SizeX)
            {
                case 3:
                    if (candidateBrickInfoSet.Contains(getKeyForBrickSize(4, 2)))
                    {
                        newBrickInfo = new BrickInfo("3001.dat", 4, 2);
                    }
                    break;
                case 2:
                    if (candidateBrickInfoSet.Contains(getKeyForBrickSize(3, 2)))
                    {
                        newBrickInfo = new BrickInfo("3002.dat", 3, 2);
                    }
                    break;
            }
            if (newBrickInfo != null)
            {
                newBrickInfo.Rotation = tempInfo.posX == tempInfo2.posX ? 90 : 0;
            }
        }
        else if (tempInfo.SizeY == 1 && tempInfo2.SizeY == 1)
        {
            // Side-by-side mode: only equal lengths combine, into the width-2 brick of that
            // length; two 1x4 become a 2x4, for example. Length 1 has no entry, so two 1x1 never
            // combine in this mode.
            if (isMerging1xTo2x)
            {
                if (tempInfo.SizeX != tempInfo2.SizeX)
                {
                    return null;
                }
                switch (tempInfo.SizeX)
                {
                    case 8:
                        if (candidateBrickInfoSet.Contains(getKeyForBrickSize(8, 2)))
                        {
                            newBrickInfo = new BrickInfo("3007.dat", 8, 2);
                        }
                        break;
                    case 6:
                        if (candidateBrickInfoSet.Contains(getKeyForBrickSize(6, 2)))
                        {
                            newBrickInfo = new BrickInfo("2456.dat", 6, 2);
                        }
                        break;
                    case 4:
                        if (candidateBrickInfoSet.Contains(getKeyForBrickSize(4, 2)))
                        {
                            newBrickInfo = new BrickInfo("3001.dat", 4, 2);
                        }
                        break;
                    case 3:
                        if (candidateBrickInfoSet.Contains(getKeyForBrickSize(3, 2)))
                        {
                            newBrickInfo = new BrickInfo("3002.dat", 3, 2);
                        }
                        break;
                    case 2:
                        if (candidateBrickInfoSet.Contains(getKeyForBrickSize(2, 2)))
                        {
                            newBrickInfo = new BrickInfo("3003.dat", 2, 2);
                        }
                        break;

                }
                if (newBrickInfo != null)
                {
                    newBrickInfo.Rotation = tempInfo.posX == tempInfo2.posX ? 0 : 90;
                }
            }
            else
            {
                // End-to-end mode, where lengths add: 6+2 and 4+4 give 8, 4+2 gives 6, 2+2 gives
                // 4, 2+1 and 1+2 give 3, and 1+1 gives 2. Other pairs, such as 3+1 or anything
                // with 8, yield null. Sharing posX means the pair lies along z, hence rotation 90.
                switch (tempInfo.SizeX)
                {
                    case 8:
                        break;
                    case 6:
                        switch (tempInfo2.SizeX)
                        {
                            case 2:
                                if (candidateBrickInfoSet.Contains(getKeyForBrickSize(8, 1)))
                                {
                                    newBrickInfo = new BrickInfo("3008.dat", 8, 1);
                                }
                                break;
                        }
                        break;
                    case 4:
                        switch (tempInfo2.SizeX)
                        {
                            case 4:
                                if (candidateBrickInfoSet.Contains(getKeyForBrickSize(8, 1)))
                                {
                                    newBrickInfo = new BrickInfo("3008.dat", 8, 1);
                                }
                                break;
                            case 2:
                                if (candidateBrickInfoSet.Contains(getKeyForBrickSize(6, 1)))
                                {
                                    newBrickInfo = new BrickInfo("3009.dat", 6, 1);
                                }
                                break;
                        }
                        break;
                    case 2:
                        switch (tempInfo2.SizeX)
                        {
                            case 6:
                                if (candidateBrickInfoSet.Contains(getKeyForBrickSize(8, 1)))
                                {
                                    newBrickInfo = new BrickInfo("3008.dat", 8, 1);
                                }
                                break;
                            case 4:
                                if (candidateBrickInfoSet.Contains(getKeyForBrickSize(6, 1)))
                                {
                                    newBrickInfo = new BrickInfo("3009.dat", 6, 1);
                                }
                                break;
                            case 2:
                                if (candidateBrickInfoSet.Contains(getKeyForBrickSize(4, 1)))
                                {
                                    newBrickInfo = new BrickInfo("3010.dat", 4, 1);
                                }
                                break;
                            case 1:
                                if (candidateBrickInfoSet.Contains(getKeyForBrickSize(3, 1)))
                                {
                                    newBrickInfo = new BrickInfo("3622.dat", 3, 1);
                                }
                                break;
                        }
                        break;
                    case 1:
                        switch (tempInfo2.SizeX)
                        {
                            case 2:
                                if (candidateBrickInfoSet.Contains(getKeyForBrickSize(3, 1)))
                                {
                                    newBrickInfo = new BrickInfo("3622.dat", 3, 1);
                                }
                                break;
                            case 1:
                                if (candidateBrickInfoSet.Contains(getKeyForBrickSize(2, 1)))
                                {
                                    newBrickInfo = new BrickInfo("3004.dat", 2, 1);
                                }
                                break;
                        }
                        break;

                }
                if (newBrickInfo != null)
                {
                    newBrickInfo.Rotation = tempInfo.posX == tempInfo2.posX ? 90 : 0;
                }
            }
        }
        return newBrickInfo;
    }

    /// <summary>
    /// Runs one merge pass over a layer's bricks and returns how many pairs were joined;
    /// getBrickWorldFor repeats it until a pass joins nothing. Bricks are visited sorted by posX
    /// then posZ, reversed on reversed layers. Each looks for a partner just past its end or one
    /// cell across and asks getBrickInfoForMerge whether the pair can become one candidate brick.
    /// </summary>
    int mergeBricks(List<BrickInfo> candidateBrickInfoList, HashSet<int> candidateBrickInfoSet, Dictionary<int, BrickInfo> tempBrickWorld, int startY)
    {
        int mergedNum = 0;

        // Same parity rule as the tiling code: layers whose index mod 4 is 0 or 1 run forward, and
        // those with 2 or 3 run backward. Layer 6 is even and 6 % 4 is 2, so it is reversed; layer
        // 5 is odd and 4 % 4 is 0, so it runs forward.
        bool isReverseOrder = false;
        if (startY % 2 == 0)
        {
            isReverseOrder = !(startY % 4 == 0);
        }
        else
        {
            isReverseOrder = !((startY - 1) % 4 == 0);
        }

        List<BrickInfo> sortedBrickInfos = new List<BrickInfo>(tempBrickWorld.Values);
        sortedBrickInfos.Sort((BrickInfo a, BrickInfo b) =>
        {
            if (a.posX < b.posX) return -1;
            else if (a.posX > b.posX) return 1;

            if (a.posZ < b.posZ) return -1;
            else if (a.posZ > b.posZ) return 1;
            return 0;
        });
        if (isReverseOrder)
        {
            sortedBrickInfos.Reverse();
        }
        for (int i = 0; i < sortedBrickInfos.Count; i++)
        {
            BrickInfo tempInfo = sortedBrickInfos[i];
            int x = (int)tempInfo.posX;
            int z = (int)tempInfo.posZ;

            BrickInfo tempInfo2;
            // Once a brick has been absorbed earlier in this pass, its own centre cell no longer
            // maps to it, so it is skipped. The centre is cast to int: a 1x4 covering x 3 to 6 has
            // posX 4.5, which truncates to 4, a cell it covers.
            if (tempBrickWorld.TryGetValue(WorkInfo.EncodePos(x, z), out tempInfo2) && tempInfo2 != tempInfo)
            {
                continue;
            }//It already have been removed

            // Bricks flagged IsCorner are never merged.
            if (tempInfo.IsCorner || tempInfo2.IsCorner)
            {
                continue;
            }


            BrickInfo mergedBrickInfo = null;
            // A width-2 brick looks first along x, if it is not rotated or is square, and then
            // along z. It pairs only with a neighbour that shares its row or column line and has a
            // compatible orientation.
            if(tempInfo.SizeY == 2)
            {
                if (!tempInfo.IsRotated || tempInfo.SizeX == 2)
                {
                    // The neighbour key is the first cell past the brick's end: posX + ((SizeX -
                    // 1) / 2 + 1) * direction. A length-4 brick covering x 3 to 6 has posX 4.5, so
                    // forward gives 4.5 + 2.5 = 7 and backward gives 4.5 - 2.5 = 2.
                    if (tempBrickWorld.TryGetValue(
                         WorkInfo.EncodePos((int)(tempInfo.posX + ((((float)tempInfo.SizeX - 1) / 2) + 1) * (isReverseOrder ? -1 : 1)), z)
                         , out tempInfo2) &&
                         tempInfo2 != tempInfo)
                    {
                        if (tempInfo.posZ == tempInfo2.posZ)
                        {
                            if (!tempInfo2.IsRotated || tempInfo2.SizeX == 2)
                            {
                                mergedBrickInfo = getBrickInfoForMerge(tempInfo, tempInfo2, candidateBrickInfoSet);
                            }
                        }
                    }
                }

                if (mergedBrickInfo == null)
                {
                    if (tempInfo.IsRotated || tempInfo.SizeX == 2)
                    {
                        if (tempBrickWorld.TryGetValue(
                             WorkInfo.EncodePos(x, (int)(tempInfo.posZ + ((((float)tempInfo.SizeX - 1) / 2) + 1) * (isReverseOrder ? -1 : 1)))
                             , out tempInfo2) &&
                             tempInfo2 != tempInfo)
                        {
                            if (tempInfo.posX == tempInfo2.posX)
                            {
                                if (tempInfo2.IsRotated || tempInfo2.SizeX == 2)
                                {
                                    mergedBrickInfo = getBrickInfoForMerge(tempInfo, tempInfo2, candidateBrickInfoSet);
                                }
                            }
                        }
                    }
                }
                
            }
            else if (tempInfo.SizeY == 1)
            {
                // A 1x2 first tries to attach to a width-2 neighbour one cell across its length,
                // the 1x2-plus-2xN case in getBrickInfoForMerge.
                if (tempInfo.SizeX == 2)
                {
                    if ((mergedBrickInfo == null) && (!tempInfo.IsRotated))
                    {
                        if (tempBrickWorld.TryGetValue(WorkInfo.EncodePos(x, z + (!isReverseOrder ? 1 : -1)), out tempInfo2) &&
                         tempInfo2 != tempInfo)
                        {
                            if (tempInfo.posX == tempInfo2.posX)
                            {
                                if (tempInfo2.IsRotated || tempInfo2.SizeX == 2)
                                {
                                    if (tempInfo2.SizeY == 2)
                                    {
                                        mergedBrickInfo = getBrickInfoForMerge(tempInfo, tempInfo2, candidateBrickInfoSet);
                                    }
                                }
                            }
                        }
                    }
                    if ((mergedBrickInfo == null) && (tempInfo.IsRotated))
                    {
                        if (tempBrickWorld.TryGetValue(WorkInfo.EncodePos(x + (!isReverseOrder ? 1 : -1), z), out tempInfo2) &&
                         tempInfo2 != tempInfo)
                        {
                            if (tempInfo.posZ == tempInfo2.posZ)
                            {
                                if (!tempInfo2.IsRotated || tempInfo2.SizeX == 2)
                                {
                                    if (tempInfo2.SizeY == 2)
                                    {
                                        mergedBrickInfo = getBrickInfoForMerge(tempInfo, tempInfo2, candidateBrickInfoSet);
                                    }
                                }
                            }
                        }
                    }
                }


                // Next, an equal-size width-1 neighbour one cell across forms a width-2 brick of
                // the same length, with isMerging1xTo2x set.
                if ((mergedBrickInfo == null) && (!tempInfo.IsRotated))
                {
                    if (tempBrickWorld.TryGetValue(WorkInfo.EncodePos(x, z + (!isReverseOrder ? 1 : -1)), out tempInfo2) &&
                        tempInfo2 != tempInfo && tempInfo2.SizeX == tempInfo.SizeX && tempInfo2.SizeY == tempInfo.SizeY)
                    {
                        if (tempInfo.posX == tempInfo2.posX)
                        {
                            if (!tempInfo2.IsRotated || tempInfo2.SizeX == 1)
                            {
                                mergedBrickInfo = getBrickInfoForMerge(tempInfo, tempInfo2, candidateBrickInfoSet, true);
                            }
                        }
                    }
                }
                if (mergedBrickInfo == null && (tempInfo.IsRotated))
                {
                    if (tempBrickWorld.TryGetValue(WorkInfo.EncodePos(x + (!isReverseOrder ? 1 : -1), z), out tempInfo2) &&
                     tempInfo2 != tempInfo && tempInfo2.SizeX == tempInfo.SizeX && tempInfo2.SizeY == tempInfo.SizeY)
                    {
                        if (tempInfo.posZ == tempInfo2.posZ)
                        {
                            if (tempInfo2.IsRotated || tempInfo2.SizeX == 1)
                            {
                                mergedBrickInfo = getBrickInfoForMerge(tempInfo, tempInfo2, candidateBrickInfoSet, true);
                            }
                        }
                    }
                }

                // Finally, width-1 bricks look for a same-width neighbour just past their end
                // along x or z and join end to end. A 1x1 may look along either axis, because the
                // orientation test also admits SizeX 1.
                if (mergedBrickInfo == null)
                {
                    if (!tempInfo.IsRotated || tempInfo.SizeX == 1)
                    {
                        if (tempBrickWorld.TryGetValue(
                           WorkInfo.EncodePos((int)(tempInfo.posX + ((((float)tempInfo.SizeX - 1) / 2) + 1) * (isReverseOrder ? -1 : 1)), z)
                           , out tempInfo2) &&
                           tempInfo2 != tempInfo && tempInfo2.SizeY == tempInfo.SizeY)
                        {
                            if (tempInfo.posZ == tempInfo2.posZ)
                            {
                                if (!tempInfo2.IsRotated || tempInfo2.SizeX == 1)
                                {
                                    mergedBrickInfo = getBrickInfoForMerge(tempInfo, tempInfo2, candidateBrickInfoSet);
                                }
                            }
                        }
                    }
                }


                if (mergedBrickInfo == null)
                {
                    if (tempInfo.IsRotated || tempInfo.SizeX == 1)
                    {
                        if (tempBrickWorld.TryGetValue(
                           WorkInfo.EncodePos(x, (int)(tempInfo.posZ + ((((float)tempInfo.SizeX - 1) / 2) + 1) * (isReverseOrder ? -1 : 1)))
                           , out tempInfo2) &&
                           tempInfo2 != tempInfo && tempInfo2.SizeY == tempInfo.SizeY)
                        {
                            if (tempInfo.posX == tempInfo2.posX)
                            {
                                if (tempInfo2.IsRotated || tempInfo2.SizeX == 1)
                                {
                                    mergedBrickInfo = getBrickInfoForMerge(tempInfo, tempInfo2, candidateBrickInfoSet);
                                }
                            }
                        }
                    }

                }
            }
           

            // The merged centre keeps the shared coordinate and, along the joining axis, takes the
            // middle of the union of both footprints. Extent along z is SizeX when rotated and
            // SizeY otherwise; along x it is the reverse. Rotated 1x2 bricks centred at z 4.5 and
            // 6.5 span 3.5 to 5.5 and 5.5 to 7.5, giving (3.5 + 7.5) / 2 = 5.5, the middle of
            // cells 4 to 7.
            if (mergedBrickInfo != null)
            {
                if (tempInfo.posX == tempInfo2.posX)
                {
                    mergedBrickInfo.posX = (float)tempInfo.posX;
                    mergedBrickInfo.posZ = (Mathf.Min((float)tempInfo.posZ - (tempInfo.IsRotated ? ((float)tempInfo.SizeX) : ((float)tempInfo.SizeY)) / 2, (float)tempInfo2.posZ - (tempInfo2.IsRotated ? ((float)tempInfo2.SizeX) : ((float)tempInfo2.SizeY)) / 2)
                        + Mathf.Max((float)tempInfo.posZ + (tempInfo.IsRotated ? ((float)tempInfo.SizeX) : ((float)tempInfo.SizeY)) / 2, (float)tempInfo2.posZ + (tempInfo2.IsRotated ? ((float)tempInfo2.SizeX) : ((float)tempInfo2.SizeY)) / 2)) / 2;
                }
                else
                {
                    mergedBrickInfo.posX = (Mathf.Min((float)tempInfo.posX - (!tempInfo.IsRotated ? ((float)tempInfo.SizeX) : ((float)tempInfo.SizeY)) / 2, (float)tempInfo2.posX - (!tempInfo2.IsRotated ? ((float)tempInfo2.SizeX) : ((float)tempInfo2.SizeY)) / 2)
                        + Mathf.Max((float)tempInfo.posX + (!tempInfo.IsRotated ? ((float)tempInfo.SizeX) : ((float)tempInfo.SizeY)) / 2, (float)tempInfo2.posX + (!tempInfo2.IsRotated ? ((float)tempInfo2.SizeX) : ((float)tempInfo2.SizeY)) / 2)) / 2;
                    mergedBrickInfo.posZ = (float)tempInfo.posZ;
                }

                
                mergedNum++;
                // The merged brick counts as in the sky only if both parts were. Its cell list is
                // the concatenation of both, and every covered cell key is re-pointed at it, so
                // the dictionary keeps one entry per cell.
                mergedBrickInfo.isInTheSky = tempInfo.isInTheSky && tempInfo2.isInTheSky;
                mergedBrickInfo.PosesPosList.AddRange(tempInfo.PosesPosList);
                mergedBrickInfo.PosesPosList.AddRange(tempInfo2.PosesPosList);

                foreach (Vector3Int pos in tempInfo.PosesPosList)
                {
                    tempBrickWorld[WorkInfo.EncodePos(pos.x, pos.z)] = mergedBrickInfo;
                }
                foreach (Vector3Int pos in tempInfo2.PosesPosList)
                {
                    tempBrickWorld[WorkInfo.EncodePos(pos.x, pos.z)] = mergedBrickInfo;
                }
            }
        }
        return mergedNum;
    }


    /// <summary>
    /// True once the 1x1 brick model is optimized; that is the model every preview piece uses.
    /// </summary>
    bool IsReady
    {
        get
        {
            return ModelLibrary.Instance.isModelOptimized("3005.dat");
        }
    }
    /// <summary>
    /// Shows a progress indicator and yields one frame at a time until the 1x1 model is ready, then
    /// hides the indicator and continues with _Start.
    /// </summary>
    IEnumerator Prepare1x1Brick()
    {
        while (!IsReady)
        {
            ProgressCircular.Show("Preparing...");
            yield return null;
        }
        ProgressCircular.Hide();
        _Start();
        yield break;
    }

    /// <summary>
    /// Converts the voxel grid into bricks, one layer per iteration from minY upward, yielding so
    /// the UI stays live and the user can abort. If the current last step already holds parts, an
    /// empty step is added first so the generated bricks begin in a fresh step. Each layer's brick
    /// map is written into brickWorld, and each brick in it is emitted once as a colored,
    /// positioned part.
    /// </summary>
    IEnumerator HandleImportObjToGameWorld_StudUp(WorldInfo[,,] world, List<BrickInfo> candidateBrickInfoList, int floorThickness = 3)
    {
        // The dialog is made fully transparent during conversion and stays hidden until it is
        // destroyed or the user aborts.
        GetComponent<UIWidget>().alpha = 0;
        isAbort = false;
        List<LDrawPart> generatedPartsList = new List<LDrawPart>();
        if (BelleMex.Instance.LoadedFile.ActiveModel.LastStep.SubPrimitives.Count != 0)
        {
            BelleMexWrapper.Instance.addEmptyStep(false);
        }

        // Sorts candidates by length and then width, both descending, so larger bricks are tried
        // first. The 1x1 is the only entry with length 1, so it always ends up last, which is why
        // the non-merging branch takes the final entry.
        candidateBrickInfoList.Sort(
            delegate (BrickInfo x, BrickInfo y)
            {
                if (x.SizeX == y.SizeX)
                {
                    return y.SizeY - x.SizeY;
                }
                else
                {
                    return y.SizeX - x.SizeX;
                }
            });
        // Size keys of the allowed bricks, for fast membership tests in getBrickInfoForMerge.
        HashSet<int> candidateBrickInfoSet = new HashSet<int>();
        foreach (BrickInfo info in candidateBrickInfoList)
        {
            candidateBrickInfoSet.Add(getKeyForBrickSize(info.SizeX, info.SizeY));
        }
        // minY is the first layer index holding any cell that is not Outside; the search breaks
        // out of all three loops at the first hit.
        int minY = -1;
        for (int y = 0; y < world.GetLength(1); y++)
        {
            for (int x = 0; x < world.GetLength(0); x++)
            {
                for (int z = 0; z < world.GetLength(2); z++)
                {
                    if (world[x, y, z] != null && world[x, y, z].state != WorldStateT.Outside)
                    {
                        minY = y;
                        break;
                    }
                }
                if (minY >= 0)
                {
                    break;
                }
            }
            if (minY >= 0)
            {
                break;
            }
        }

        // Placed bricks by cell, across all layers; a brick covering several cells appears in each
        // of them. Support checks for a layer read the layer at index y - 1 from here.
        BrickInfo[,,] brickWorld = new BrickInfo[world.GetLength(0), world.GetLength(1), world.GetLength(2)];
        bool isHaveParts = false;
        bool isNeedGenerateStep = false;
        for (int y = minY; y < world.GetLength(1); y++)
        {
            // A step break is requested when steps are enabled and the previous layer produced
            // parts. It is carried out only when this layer emits its first part, so layers
            // without parts never create empty steps.
            if (m_GenerateSteps && isHaveParts)
            {
                isNeedGenerateStep = true;
            }
            isHaveParts = false;
            // The progress box is created on the first layer, or again if it has been closed, and
            // its abort event sets isAbort. Progress counts layers from minY: with minY 2 in a
            // grid 34 high, layer 2 shows 1 of 32.
            if (ProgressBox.current == null)
            {
                ProgressBox.Instance(true, true);
                ProgressBox.current.onAbort += delegate ()
                {
                    isAbort = true;
                };
            }
            if (ProgressBox.current != null)
            {
                ProgressBox.current.setProgressInfo(y - minY + 1, world.GetLength(1) - minY, "Converting...");
            }

            // Viewports are fitted and two frames are yielded per layer, giving the UI time to
            // update before the layer's search runs.
            foreach (Viewport viewport in ViewportsManager.Instance.ViewportList)
            {
                viewport.zoomToFit();
            }
            yield return null;
            yield return null;

            // With merging off, each surface cell gets its own clone of the last candidate, the
            // 1x1, keyed by that cell.
            Dictionary<int, BrickInfo> tempBrickWorld = null;
            if (m_MergeBricks)
            {
                tempBrickWorld = getBrickWorldFor(candidateBrickInfoList, candidateBrickInfoSet, world, brickWorld, y, minY);
            }
            else
            {
                tempBrickWorld = new Dictionary<int, BrickInfo>();
                for (int x = 0; x < world.GetLength(0); x++)
                {
                    for (int z = 0; z < world.GetLength(2); z++)
                    {
                        if (world[x, y, z] != null)
                        {
                            if (world[x, y, z].state == WorldStateT.Surface || world[x, y, z].state == WorldStateT.ESurface)
                            {
                                BrickInfo tempInfo = candidateBrickInfoList[candidateBrickInfoList.Count - 1].Clone();
                                tempInfo.posX = x;
                                tempInfo.posZ = z;
                                tempInfo.PosesPosList.Add(new Vector3Int(x, y, z));
                                tempBrickWorld.Add(WorkInfo.EncodePos(x, z), tempInfo);
                            }
                        }
                    }
                }
            }

            // Every key is written into brickWorld, so a brick covering four cells is stored four
            // times. isUsed makes sure each brick becomes only one part.
            if (tempBrickWorld != null && tempBrickWorld.Count != 0)
            {
                foreach (var kv in tempBrickWorld)
                {
                    BrickInfo info = kv.Value;
                    int x, z;
                    WorkInfo.DecodePos(kv.Key, out x, out z);
                    brickWorld[x, y, z] = info;

                    if (info != null)
                    {
                        if (!info.isUsed)
                        {
                            info.isUsed = true;
                            LDrawPart part = new LDrawPart(info.partName);
                            if (m_FillColorsForLayers)
                            {
                                part.ColorCode = colorList[y % colorList.Count];
                            }
                            else
                            {
                                // Cell-color mode averages the colors of the brick's Surface cells
                                // only, ignoring ESurface ones, and maps the average to the
                                // nearest library color. A brick with no Surface cell falls back
                                // to code 15.
                                float r = 0, g = 0, b = 0;
                                int numOfPart = 0;
                                foreach (Vector3Int posInBrick in info.PosesPosList)
                                {
                                    if (world[posInBrick.x, posInBrick.y, posInBrick.z].state != WorldStateT.Surface)
                                    {
                                        continue;
                                    }
                                    r += world[posInBrick.x, posInBrick.y, posInBrick.z].color.r;
                                    g += world[posInBrick.x, posInBrick.y, posInBrick.z].color.g;
                                    b += world[posInBrick.x, posInBrick.y, posInBrick.z].color.b;
                                    numOfPart++;
                                }
                                if (numOfPart != 0)
                                {
                                    part.ColorCode = ColorLibrary.Instance.getSimilarColorCodeForColor_CIE(new Color(r / numOfPart, g / numOfPart, b / numOfPart), false);
                                }
                                else
                                {
                                    part.ColorCode = 15;
                                }
                            }
                            if (isNeedGenerateStep)
                            {
                                isNeedGenerateStep = false;
                                BelleMexWrapper.Instance.addEmptyStep(false);
                            }
                            // Part position is the brick centre times 20 in x and z and y * -24 -
                            // 24 in height, rotated about the vertical axis by the brick's
                            // Rotation. Unlike the preview, this position is not centred on the
                            // grid.
                            Vector3 pos = new Vector3(info.posX * 20f, y * -24 - 24, info.posZ * 20f);

                            part.TransformMatrix = Matrix4x4.TRS(pos, Quaternion.Euler(0, info.Rotation, 0), Vector3.one);
                            // Waits frame by frame until the part's model is optimized before
                            // adding it.
                            while (!ModelLibrary.Instance.isModelOptimized(part.PartName))
                            {
                                yield return null;
                            }
                            BelleMexWrapper.Instance.addBrick(part, false);
                            generatedPartsList.Add(part);
                            isHaveParts = true;
                        }
                    }
                }
            }
            // Abort is checked after a whole layer. Parts already added stay in the model, the
            // dialog becomes visible again, and the coroutine ends without calling onSubmit or
            // destroying the dialog.
            if (isAbort)
            {
                GetComponent<UIWidget>().alpha = 100;
                yield break;
            }

        }
        // Paired frame yields separate the submodel creation, the progress completion and the
        // cleanup.
        yield return null;
        yield return null;
        if (m_GenerateSubModel)
        {
            // With submodel generation on, every part added by this import goes into a new
            // submodel.
            BelleMexWrapper.Instance.createSubmodel(generatedPartsList, false);
        }
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        if (ProgressBox.current != null)
        {
            ProgressBox.current.Complete();
        }
        yield return null;
        yield return null;

        // The preview pieces are destroyed before the callback. The dialog itself goes last, which
        // runs OnDestroy and saves the settings.
        if(gameObjectListForPreview.Count != 0)
        {
            foreach (GameObject go in gameObjectListForPreview)
            {
                DestroyImmediate(go);
            }
        }
        yield return null;
        yield return null;


        if (onSubmit != null)
        {
            onSubmit(true, generatedPartsList);
        }

        Destroy(this.gameObject);
    }

#region MergerBricks
    /// <summary>
    /// Builds one layer's brick map when merging is on. The layer's surface cells are bounded
    /// first. Weakly supported cells are then covered by getBrickWorldForBricksInSky and written
    /// straight into brickWorld, so the line search treats them as taken. The rest is tiled line by
    /// line, and finally mergeBricks runs until a pass merges nothing.
    /// </summary>
    Dictionary<int, BrickInfo> getBrickWorldFor(List<BrickInfo> candidateBrickInfoList, HashSet<int> candidateBrickInfoSet, WorldInfo[,,] world, BrickInfo[,,] brickWorld, int startY,int minY)
    {
        int minX = 0;
        int maxX = 0;
        int minZ = 0;
        int maxZ = 0;
        minX = minZ = int.MaxValue;
        maxX = maxZ = int.MinValue;
        for (int x = 0; x < world.GetLength(0); x++)
        {
            for (int z = 0; z < world.GetLength(2); z++)
            {
                WorldInfo info = world[x, startY, z];
                if (info == null || (!(info.state == WorldStateT.ESurface || info.state == WorldStateT.Surface)))
                {
                    continue;
                }
                if (z > maxZ)
                {
                    maxZ = z;
                }
                if (z < minZ)
                {
                    minZ = z;
                }
                if (x > maxX)
                {
                    maxX = x;
                }
                if (x < minX)
                {
                    minX = x;
                }
            }
        }
        // Inclusive size of the bounding box: surface cells from x 4 to x 11 give sizeX 8.
        int sizeX = maxX - minX + 1;
        int sizeZ = maxZ - minZ + 1;

        Dictionary<int, BrickInfo> bestResult = new Dictionary<int, BrickInfo>();

        Dictionary<int, BrickInfo> newResult = null;
        Dictionary<int, BrickInfo> preResult = null;
        // Sky bricks are placed before any line tiling, so long supporting bricks get first pick
        // of the cells.
        getBrickWorldForBricksInSky(out newResult, candidateBrickInfoList, world, brickWorld, minX, startY, minZ,minY, sizeX, sizeZ);
        if (newResult != null)
        {
            foreach (var kv in newResult)
            {
                bestResult.Add(kv.Key, kv.Value);
                int x, z;
                WorkInfo.DecodePos(kv.Key, out  x, out z);
                brickWorld[x, startY, z] = kv.Value;
            }
        }

        // Parity picks the tiling axis: even layers are tiled row by row along x for each z, and
        // odd layers column by column along z for each x, so bricks in consecutive layers run
        // crosswise.
        bool isFirtstAvailble = startY % 2 == 0;
        
        if(isFirtstAvailble)
        {
            for (int z = minZ; z < minZ + sizeZ; z++)
            {
                preResult = null;
                newResult = null;
                // Each line is solved repeatedly, passing the previous result in as the starting
                // map, until two runs in a row return the same number of cells or a run returns
                // none. The first run passes newResult while it is still null, and
                // getBrickWorldForLines replaces a null map with an empty one.
                while (newResult == null || preResult == null || newResult.Count != preResult.Count)
                {
                    preResult = newResult;
                    getBrickWorldForLines(out newResult, candidateBrickInfoList, candidateBrickInfoSet, world, brickWorld, newResult, minX, startY, z, minY, sizeX, 1);
                    if (newResult.Count == 0)
                    {
                        break;
                    }
                }

                // The line's cells are added to the layer result and to brickWorld at once, so the
                // next line's search sees them as occupied.
                foreach (var kv in newResult)
                {
                    bestResult.Add(kv.Key, kv.Value);
                    BrickInfo info = kv.Value;
                    int x, y;
                    WorkInfo.DecodePos(kv.Key, out x, out y);
                    brickWorld[x, startY, y] = info;
                }
            }
        }
        else
        {
            // Odd layers: one column per x, spanning the full z range of the bounding box.
            for (int x = minX; x < minX + sizeX; x++)
            {
                preResult = null;
                newResult = null;
                while (newResult == null || preResult == null || newResult.Count != preResult.Count)
                {
                    preResult = newResult;
                    getBrickWorldForLines(out newResult, candidateBrickInfoList, candidateBrickInfoSet, world, brickWorld, newResult, x, startY, minZ, minY,1, sizeZ);
                    if (newResult.Count == 0)
                    {
                        break;
                    }
                }

                foreach (var kv in newResult)
                {
                    bestResult.Add(kv.Key, kv.Value);
                    BrickInfo info = kv.Value;
                    int xx, zz;
                    WorkInfo.DecodePos(kv.Key, out xx, out zz);
                    brickWorld[xx, startY, zz] = info;
                }
            }
        }
        // The loop condition itself performs each merge pass; the loop ends once a pass joins
        // nothing.
        while(mergeBricks(candidateBrickInfoList, candidateBrickInfoSet, bestResult, startY) !=0)
        {

        }
        return bestResult;
    }


    /// <summary>
    /// Picks the layer's weakly supported cells, ranks them, and covers them chunk by chunk with
    /// longer bricks. Above minY a surface cell counts when the cell below is not surface or is
    /// held by a sky brick; at minY the test looks at the layer above instead. A cell's score is
    /// its distance to the nearest supported cell along x or z, 10 when none is found. Cells no
    /// chunk covered get a 1x1 flagged isInTheSky.
    /// </summary>
    bool getBrickWorldForBricksInSky(out Dictionary<int, BrickInfo> result, List<BrickInfo> candidateBrickInfoList, WorldInfo[,,] world, BrickInfo[,,] brickWorld, int startX, int startY, int startZ, int minY, int sizeX, int sizeZ)
    {
        result = new Dictionary<int, BrickInfo>();

        int stopX = startX + sizeX;
        int stopZ = startZ + sizeZ;

        Dictionary<int, float> surfaceInTheSkyDic = new Dictionary<int, float>();

        // Offsets along each axis from -8 to 7, sorted by length so the nearest cells are tried
        // first. Both loops add (0, 0) and RemoveAt drops only one copy, so the scan still begins
        // with the cell straight below or above.
        List<Vector2Int> offsetPosList = new List<Vector2Int>();
        for (int i = -8; i < 8; i++)
        {
            offsetPosList.Add(new Vector2Int(i, 0));
        }
        for (int i = -8; i < 8; i++)
        {
            offsetPosList.Add(new Vector2Int(0, i));
        }
        offsetPosList.Sort((Vector2Int a, Vector2Int b) =>
        {
            float compareValue = a.magnitude - b.magnitude;
            if(compareValue<0)
            {
                return -1;
            }
            else if(compareValue>0)
            {
                return 1;
            }
            return 0;
        });
        offsetPosList.RemoveAt(0);
        // Above the bottom layer, support means a surface cell in the layer beneath that is not
        // itself held by a sky brick.
        if (startY != minY)
        {
            for (int x = startX; x < stopX; x++)
            {
                for (int z = startZ; z < stopZ; z++)
                {
                    WorldInfo info, info2;
                    BrickInfo brickInfo2;

                    info = world[x, startY, z];
                    if (info == null || (!(info.state == WorldStateT.ESurface || info.state == WorldStateT.Surface)))
                    {
                        continue;
                    }

                    info2 = world[x, startY - 1, z];
                    brickInfo2 = brickWorld[x, startY - 1, z];

                    // Default score when no support is found among the offsets.
                    float offsetMagnitude = 10;
                    bool isNeedExtendSearch = false;
                    if (info2 == null || (!(info2.state == WorldStateT.ESurface || info2.state == WorldStateT.Surface) || (brickInfo2 != null && brickInfo2.isInTheSky)))
                    {
                        //The currently checked brick is in the sky.

                        if (brickInfo2 != null && brickInfo2.isInTheSky)
                        {
                            isNeedExtendSearch = true;
                        }
                        for (int i = 0; i < offsetPosList.Count; i++)
                        {
                            int x2 = x + offsetPosList[i].x;
                            int z2 = z + offsetPosList[i].y;

                            if (x2 < 0 || x2 >= world.GetLength(0))
                                continue;
                            if (z2 < 0 || z2 >= world.GetLength(2))
                                continue;

                            info2 = world[x2, startY - 1, z2];
                            brickInfo2 = brickWorld[x2, startY - 1, z2];
                            if (brickInfo2 != null && brickInfo2.isInTheSky && !isNeedExtendSearch)
                            {
                                isNeedExtendSearch = true;
                            }
                            if (info2 == null || (!(info2.state == WorldStateT.ESurface || info2.state == WorldStateT.Surface) || (brickInfo2 != null && brickInfo2.isInTheSky)))
                            {
                                continue;
                            }

                            offsetMagnitude = (offsetPosList[i]).magnitude;
                            break;
                        }
                        // Sky bricks under the cell or met during the scan raise the score by 2,
                        // moving the cell earlier in the ordering.
                        if (isNeedExtendSearch)
                        {
                            offsetMagnitude += 2;
                        }
                        surfaceInTheSkyDic.Add(WorkInfo.EncodePos(x, z), offsetMagnitude);
                    }
                }
            }
        }
        else if (startY < (world.GetLength(1) - 1))//Height field that can be supported by brick under.
        {
            for (int x = startX; x < stopX; x++)
            {
                for (int z = startZ; z < stopZ; z++)
                {
                    WorldInfo info, info2 ;
                    info = world[x, startY, z];
                    if(info == null || (!(info.state == WorldStateT.ESurface || info.state == WorldStateT.Surface)))
                    {
                        continue;
                    }

                    // At the bottom layer the cell above stands in for support: a cell counts when
                    // no surface cell lies over it.
                    info2 = world[x, startY + 1, z];
                    if (info2 == null || (!(info2.state == WorldStateT.ESurface || info2.state == WorldStateT.Surface)))
                    {
                        float offsetMagnitude = 10;
                        if (info2 == null || (!(info2.state == WorldStateT.ESurface || info2.state == WorldStateT.Surface)))
                        {
                            for (int i = 0; i < offsetPosList.Count; i++)
                            {
                                int x2 = x + offsetPosList[i].x;
                                int z2 = z + offsetPosList[i].y;

                                if (x2 < 0 || x2 >= world.GetLength(0))
                                    continue;
                                if (z2 < 0 || z2 >= world.GetLength(2))
                                    continue;
                                info2 = world[x2, startY + 1, z2];

                                if (info2 == null || (!(info2.state == WorldStateT.ESurface || info2.state == WorldStateT.Surface)))
                                {
                                    continue;
                                }

                                offsetMagnitude = (offsetPosList[i]).magnitude;
                                break;
                            }
                            surfaceInTheSkyDic.Add(WorkInfo.EncodePos(x, z), offsetMagnitude);
                        }

                    }
                }
            }
        }
        // Cells are sorted by score, highest first, so the least supported are handled first. The
        // method returns false at once when there are none.
        List<int> surfaceInTheSkyList = new List<int>(surfaceInTheSkyDic.Keys);
        surfaceInTheSkyList.Sort((int x, int y) =>
        {
            float compareValue = surfaceInTheSkyDic[x] - surfaceInTheSkyDic[y];
            if(compareValue>0)
            {
                return -1;
            }
            else if(compareValue<0)
            {
                return 1;
            }
            return 0;
        });

        bool returnValue = !(surfaceInTheSkyList.Count == 0);
        if (!returnValue)
            return returnValue;

        List<int> workList = new List<int>();
        // Chunk size shrinks as more sizes are allowed: 17 minus the candidate count, so 11
        // candidates give chunks of 6 and only the 1x1 gives 16. With 20 cells and chunks of 6,
        // the first loop sends cells 0 to 5 and then 6 to 11, the leftover cells 12 and 13 go
        // next, and cells 14 to 19 form the final chunk. A failed chunk leaves the result
        // unchanged but makes the method return false.
        int count = 17 - candidateBrickInfoList.Count;
        for (int i = 0; i < surfaceInTheSkyList.Count - count; i++)
        {
            workList.Add(surfaceInTheSkyList[i]);
            if (workList.Count >= count)
            {
                if (getBrickWorldForBricksInSky(out Dictionary<int, BrickInfo> tempResult, candidateBrickInfoList, world, brickWorld, result, startX, startY, startZ,minY, sizeX, sizeZ, workList))
                {
                    result = tempResult;
                }
                else
                {
                    returnValue = false;
                }
                workList.Clear();
            }
        }
        if (workList.Count > 0)
        {
            if (getBrickWorldForBricksInSky(out Dictionary<int, BrickInfo> tempResult3, candidateBrickInfoList, world, brickWorld, result, startX, startY, startZ, minY,sizeX, sizeZ, workList))
            {
                result = tempResult3;
            }
            else
            {
                returnValue = false;
            }
            workList.Clear();
        }
        for (int i = Mathf.Max(surfaceInTheSkyList.Count - count, 0); i < surfaceInTheSkyList.Count; i++)
        {
            workList.Add(surfaceInTheSkyList[i]);
        }
        if (workList.Count > 0)
        {
            if (getBrickWorldForBricksInSky(out Dictionary<int, BrickInfo> tempResult2, candidateBrickInfoList, world, brickWorld, result, startX, startY, startZ, minY, sizeX, sizeZ, workList))
            {
                result = tempResult2;
            }
            else
            {
                returnValue = false;
            }
            workList.Clear();
        }
        

        // Any ranked cell still uncovered gets a 1x1 marked isInTheSky, so every ranked cell is
        // covered on return.
        for(int i = 0; i <surfaceInTheSkyList.Count; i++)
        {
            BrickInfo info;
            if (!result.TryGetValue(surfaceInTheSkyList[i], out info))
            {
                int x, z;
                WorkInfo.DecodePos(surfaceInTheSkyList[i], out x, out z);
                info = new BrickInfo("3005.dat", 1, 1);
                info.isInTheSky = true;
                info.posX = x;
                info.posY = startY;
                info.posZ = z;
                info.PosesPosList.Add(new Vector3Int(x, startY, z));
                result.Add(surfaceInTheSkyList[i], info);
            }
        }


        return returnValue;
    }
    /// <summary>
    /// Depth-first search that covers the listed cells with candidate bricks. A stack entry without
    /// children scans the list for the next uncovered cell, succeeds when none is left, and
    /// otherwise stores that cell's candidates and is pushed back. An entry with children takes its
    /// first candidate, copies the map with that brick added, and pushes the child above itself.
    /// The best-ranked candidate is explored first; the others are tried only on backtracking.
    /// </summary>
    bool getBrickWorldForBricksInSky(out Dictionary<int, BrickInfo> result, List<BrickInfo> candidateBrickInfoList, WorldInfo[,,] world, BrickInfo[,,] brickWorld, Dictionary<int, BrickInfo> parentBrickWorld, int startX, int startY, int startZ, int minY, int sizeX, int sizeZ, List<int> surfaceInTheSkyList)
    {
        int stopX = startX + sizeX;
        int stopZ = startZ + sizeZ;
        Stack<WorkInfo> works = new Stack<WorkInfo>();


        if (parentBrickWorld == null)
        {
            parentBrickWorld = new Dictionary<int, BrickInfo>();
        }
        List<int> victimList = new List<int>();
        int x;
        int z;
        for (int i = 0; i < surfaceInTheSkyList.Count; i++)
        {
            WorkInfo.DecodePos(surfaceInTheSkyList[i], out x, out z);
            List<BrickInfo> candidateTempList = getCandidateBrickListForSky(candidateBrickInfoList, world, brickWorld, parentBrickWorld, x, startY, z, minY);
            // Cells that cannot start any brick are removed here and left to the 1x1 fallback,
            // since any branch reaching them would fail.
            if (candidateTempList == null || candidateTempList.Count == 0)
            {
                victimList.Add(surfaceInTheSkyList[i]);
            }
        }
        surfaceInTheSkyList.RemoveAll((int item) => { return victimList.Contains(item); });
        if (surfaceInTheSkyList.Count != 0)
        {
            // The root state starts at list index 0 with the given map. If no cells are left, the
            // loop is skipped and the method returns false with an empty map.
            works.Push(new WorkInfo(parentBrickWorld, 0, 0, 1));
        }
        while (works.Count != 0)
        {

            WorkInfo workInfo = works.Pop();
            x = z = 0;
            int i = workInfo.StartPos;
            parentBrickWorld = workInfo.BrickWorld;

            if (workInfo.childBrickInfoList == null)
            {
                // Skips list entries already covered in this branch's map or in brickWorld, and
                // entries that are not surface cells.
                while (i < surfaceInTheSkyList.Count)
                {
                    WorkInfo.DecodePos(surfaceInTheSkyList[i], out x, out z);
                    WorldInfo info = world[x, startY, z];
                    if (info != null && !parentBrickWorld.ContainsKey(WorkInfo.EncodePos(x, z)) && brickWorld[x, startY, z] == null &&
                        (info.state == WorldStateT.ESurface || info.state == WorldStateT.Surface))
                    {
                        break;
                    }
                    i++;
                }
                if (i >= surfaceInTheSkyList.Count)
                {
                    result = parentBrickWorld;
                    return true;
                }

                StudioStopWatch.Reset(113);
                List<BrickInfo> candidateTempList = getCandidateBrickListForSky(candidateBrickInfoList, world, brickWorld, parentBrickWorld, x, startY, z, minY);
                StudioStopWatch.CheckSum_Silent(113);
                // A cell with candidates keeps its entry on the stack. A cell with none lets the
                // entry drop, which backtracks to the previous choice.
                if (candidateTempList != null && candidateTempList.Count != 0)
                {
                    workInfo.childBrickInfoList = candidateTempList;
                    works.Push(workInfo);
                }
            }
            else
            {
                // The state goes back under its child only while it still has untried candidates,
                // so an exhausted state disappears from the stack.
                if (workInfo.childBrickInfoList.Count > 1)
                {
                    works.Push(workInfo);
                }
                BrickInfo info = workInfo.childBrickInfoList[0];
                workInfo.childBrickInfoList.RemoveAt(0);

                Dictionary<int, BrickInfo> newWorld;
                StudioStopWatch.Reset(105);
                // The map is copied so that sibling branches do not see each other's bricks.
                newWorld = new Dictionary<int, BrickInfo>(parentBrickWorld);
                StudioStopWatch.CheckSum_Silent(105);
                StudioStopWatch.Reset(106);
                foreach (Vector3Int pos in info.PosesPosList)
                {
                    newWorld[WorkInfo.EncodePos(pos.x, pos.z)] = info;
                }
                StudioStopWatch.CheckSum_Silent(106);
                works.Push(new WorkInfo(newWorld, i + 1, workInfo.TotalWall + info.NumOfWall, workInfo.Depth + 1));
            }
        }
        // Every branch failed, so an empty map and false are returned; the caller then keeps its
        // previous result.
        result = new Dictionary<int, BrickInfo>();
        return false;
    }
    /// <summary>
    /// Depth-first tiling of one row or column with width-1 candidate bricks. A state without
    /// children scans to the first uncovered surface cell and stores that cell's candidates, or is
    /// dropped when it has none. A state with children branches on its first candidate, as in the
    /// sky search. The first state that finds no uncovered cell is a complete tiling and ends the
    /// search. Above minY, a vertical-overlap walk decides the return value.
    /// </summary>
    bool getBrickWorldForLines(out Dictionary<int, BrickInfo> result, List<BrickInfo> candidateBrickInfoList, HashSet<int> candidateBrickInfoSet, WorldInfo[,,] world, BrickInfo[,,] brickWorld, Dictionary<int, BrickInfo> parentBrickWorld, int startX, int startY, int startZ, int minY, int sizeX, int sizeZ)
    {
        int stopX = startX + sizeX;
        int stopZ = startZ + sizeZ;
        Stack<WorkInfo> works = new Stack<WorkInfo>();
        int searchLine = -1;
        int lastNumOfBrickUnderLine = int.MaxValue;
        int randomPair = 0;
        if (parentBrickWorld == null)
        {
            parentBrickWorld = new Dictionary<int, BrickInfo>();
        }

        bool isFirstAvailbleColumn = startY % 2 == 0;
        bool isReverseOrder = false;
        if (isFirstAvailbleColumn)
        {
            isReverseOrder = !(startY % 4 == 0);
        }
        else
        {
            isReverseOrder = !((startY - 1) % 4 == 0);
        }
        // Starts as the given map, so a line with nothing left to place returns it unchanged.
        result = parentBrickWorld;
        bool isInitialized = false;
        // Finds the first uncovered surface cell. startX and startZ are moved there, while stopX
        // and stopZ keep the end of the original range.
        for (int x = startX; x < stopX; x++)
        {
            for (int z = startZ; z < stopZ; z++)
            {
                WorldInfo info;
                if ((info = world[x, startY, z]) != null &&
                    !parentBrickWorld.ContainsKey(WorkInfo.EncodePos(x, z)) && brickWorld[x, startY, z] == null &&
                    (info.state == WorldStateT.Surface || info.state == WorldStateT.ESurface))
                {
                    startX = x;
                    startZ = z;
                    isInitialized = true;
                    break;
                }
            }
            if (isInitialized)
            {
                break;
            }
        }
        // Nothing to place: success with the given map.
        if (!isInitialized)
        {
            return true;
        }
        // The root state starts at the cell just found.
        works.Push(new WorkInfo(parentBrickWorld, startX, startZ, 0, 1));
        bool pathingSh = true;
        #region process
        while (works.Count != 0)
        {
            WorkInfo workInfo = works.Pop();
            {
                bool isConstructing = false;
                int currentStartX = 0;
                int currentStartZ = 0;
                workInfo.GetStartPos(out currentStartX, out currentStartZ);
                parentBrickWorld = workInfo.BrickWorld;

                if (workInfo.childBrickInfoList == null)
                {
                    for (int x = currentStartX; x < stopX; x++)
                    {
                        for (int z = currentStartZ; z < stopZ; z++)
                        {
                            int x2 = x;
                            int z2 = z;
                            // On reversed layers coordinates are mirrored inside the range, so the
                            // scan walks from the far end. With startX 2 and stopX 10, x 2 maps to
                            // 9 and x 9 maps to 2.
                            if (isReverseOrder)
                            {
                                x2 = startX + stopX - x - 1;
                                z2 = startZ + stopZ - z - 1;
                            }
                            WorldInfo info;
                            if ((info = world[x2, startY, z2]) != null &&
                                !parentBrickWorld.ContainsKey(WorkInfo.EncodePos(x2, z2)) && brickWorld[x2, startY, z2] == null)
                            {
                                if (info.state == WorldStateT.ESurface || info.state == WorldStateT.Surface)
                                {
                                    StudioStopWatch.Reset(103);
                                    List<BrickInfo> candidateTempList = getCandidateBrickList(candidateBrickInfoList, candidateBrickInfoSet, world, brickWorld, parentBrickWorld, x2, startY, z2, minY);
                                    StudioStopWatch.CheckSum_Silent(103);

                                    isConstructing = true;
                                    // The resume point. Forward scans continue at the cell just
                                    // found; reversed scans restart from the range start, because
                                    // their mirrored walk begins again at the far end and skips
                                    // covered cells.
                                    if (isReverseOrder)
                                    {
                                        workInfo.StartPos = WorkInfo.EncodePos(startX, startZ);
                                    }
                                    else
                                    {
                                        workInfo.StartPos = WorkInfo.EncodePos(x, z);
                                    }

                                    workInfo.childBrickInfoList = candidateTempList;
                                    if (candidateTempList != null && candidateTempList.Count != 0)
                                    {
                                        works.Push(workInfo);
                                    }
                                    break;
                                }
                            }

                        }
                        if (isConstructing)
                        {
                            break;
                        }
                        // After the first column, the inner scan starts again at the range's first
                        // z.
                        currentStartZ = startZ;
                    }
                    if (isConstructing)
                    {
                        continue;
                    }
                }
                else
                {
                    if (workInfo.childBrickInfoList.Count > 1)
                    {
                        works.Push(workInfo);
                    }
                    BrickInfo info = workInfo.childBrickInfoList[0];
                    workInfo.childBrickInfoList.RemoveAt(0);

                    Dictionary<int, BrickInfo> newWorld;
                    StudioStopWatch.Reset(105);
                    newWorld = new Dictionary<int, BrickInfo>(parentBrickWorld);
                    StudioStopWatch.CheckSum_Silent(105);
                    foreach (Vector3Int pos in info.PosesPosList)
                    {
                        newWorld[WorkInfo.EncodePos(pos.x, pos.z)] = info;
                    }
                    StudioStopWatch.CheckSum_Silent(106);
                    // The child resumes from the parent's start position. Covered cells are
                    // skipped by the scan, so placement continues at the next gap.
                    works.Push(new WorkInfo(newWorld, currentStartX, currentStartZ, workInfo.TotalWall + info.NumOfWall, workInfo.Depth + 1));
                    continue;
                }


                // No uncovered cell remains, so this map is a complete tiling of the line.
                if (!isConstructing && parentBrickWorld.Count != 0)
                {
                    pathingSh = true;
                    if (startY > minY)
                    {
                        // Breadth-first walk from one brick of the tiling through vertical
                        // overlaps. For each covered cell of a lower layer it follows the brick
                        // one layer up, using the tiling itself for the current layer. For any
                        // cell above minY it follows the brick one layer down in brickWorld.
                        HashSet<BrickInfo> gonnaSearch = new HashSet<BrickInfo>();//Brick in Sky search
                        Queue<BrickInfo> bfsSearchQueue = new Queue<BrickInfo>();

                        foreach (var kv in parentBrickWorld)
                        {
                            bfsSearchQueue.Enqueue(kv.Value);
                            gonnaSearch.Add(kv.Value);
                            break;
                        }
                        StudioStopWatch.Reset(107);
                        while (bfsSearchQueue.Count != 0)
                        {
                            BrickInfo info = bfsSearchQueue.Dequeue();
                            for (int i = 0; i < info.PosesPosList.Count; i++)
                            {
                                BrickInfo targetBrickInfo = null;
                                Vector3Int pos = info.PosesPosList[i];
                                if (pos.y != startY)
                                {
                                    if (pos.y + 1 == startY)
                                    {
                                        parentBrickWorld.TryGetValue(WorkInfo.EncodePos(pos.x, pos.z), out targetBrickInfo);
                                    }
                                    else
                                    {
                                        targetBrickInfo = brickWorld[pos.x, pos.y + 1, pos.z];
                                    }
                                    if (targetBrickInfo != null && !gonnaSearch.Contains(targetBrickInfo))
                                    {
                                        bfsSearchQueue.Enqueue(targetBrickInfo);
                                        gonnaSearch.Add(targetBrickInfo);
                                    }
                                }
                                if (pos.y > minY)
                                {
                                    targetBrickInfo = brickWorld[pos.x, pos.y - 1, pos.z];
                                    if (targetBrickInfo != null && !gonnaSearch.Contains(targetBrickInfo))
                                    {
                                        bfsSearchQueue.Enqueue(targetBrickInfo);
                                        gonnaSearch.Add(targetBrickInfo);
                                    }
                                }
                            }
                        }

                        StudioStopWatch.CheckSum_Silent(107);

                        StudioStopWatch.Reset(108);
                        HashSet<BrickInfo> allBricksSet = new HashSet<BrickInfo>();
                        foreach (var kv in parentBrickWorld)
                        {
                            allBricksSet.Add(kv.Value);
                        }
                        StudioStopWatch.CheckSum_Silent(108);

                        // numberOfSearched is the count of distinct bricks in this tiling.
                        int numberOfSearched = allBricksSet.Count;
                        // searchLine is computed once per call. It counts the distinct bricks in
                        // the range on layers minY up to startY - 1, plus bricks already placed in
                        // this layer from one line before the range onward. When the walk reaches
                        // searchLine plus numberOfSearched bricks the call returns true; otherwise
                        // it returns false.
                        if (searchLine == -1)
                        {
                            allBricksSet.Clear();
                            //Count from MinY to startY
                            for (int y = minY; y < startY; y++)
                            {
                                for (int x = startX; x < stopX; x++)
                                {
                                    for (int z = startZ; z < stopZ; z++)
                                    {
                                        BrickInfo info = brickWorld[x, y, z];
                                        if (info != null)
                                        {
                                            allBricksSet.Add(info);
                                        }
                                    }
                                }
                            }
                            if (startY % 2 == 0)
                            {
                                if (startZ > 0)
                                {
                                    for (int x = startX; x < stopX; x++)
                                    {
                                        for (int z = startZ - 1; z < stopZ; z++)
                                        {
                                            BrickInfo info = brickWorld[x, startY, z];
                                            if (info != null)
                                            {
                                                allBricksSet.Add(info);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (startX > 0)
                                {
                                    for (int x = startX - 1; x < stopX; x++)
                                    {
                                        for (int z = startZ; z < stopZ; z++)
                                        {
                                            BrickInfo info = brickWorld[x, startY, z];
                                            if (info != null)
                                            {
                                                allBricksSet.Add(info);
                                            }
                                        }
                                    }
                                }
                            }
                            searchLine = allBricksSet.Count;
                        }
                        if (searchLine + numberOfSearched != gonnaSearch.Count)
                        {
                            pathingSh = false;
                        }
                        if (lastNumOfBrickUnderLine > searchLine + numberOfSearched - gonnaSearch.Count)
                        {
                            result = parentBrickWorld;
                            lastNumOfBrickUnderLine = searchLine + numberOfSearched - gonnaSearch.Count;
                        }
                    }
                    randomPair++;
                    result = parentBrickWorld;

                    break;
                }
            }

        }
        return pathingSh;
        #endregion
    }


    /// <summary>
    /// Packs a brick size into one int: the width shifted left by 5 bits, OR'd with the length. A
    /// 2x4 (length 4, width 2) gives 68 and a 1x8 gives 40; keys stay distinct while lengths are
    /// below 32.
    /// </summary>
    int getKeyForBrickSize(int sizeX, int sizeY)
    {
        return (sizeY << 5) | sizeX;
    }
    /// <summary>
    /// Lists the width-1 bricks that can start at cell (x, y, z) in the layer's tiling direction:
    /// along x on even layers and along z on odd ones, running backward on reversed layers. Every
    /// covered cell must lie in the grid, be a surface cell, and be free in both the current map
    /// and brickWorld. Candidates with more distinct bricks underneath come first, then those with
    /// higher NumOfWall.
    /// </summary>
    List<BrickInfo> getCandidateBrickList(List<BrickInfo> candidateBrickInfoList, HashSet<int> candidateBrickInfoSet, WorldInfo[,,] world, BrickInfo[,,] brickWorld, Dictionary<int, BrickInfo> parentBrickWorld, int x, int y, int z, int minY)
    {
        List<BrickInfo> candidateTempList = new List<BrickInfo>();
        bool isFirstAvailbleColumn = y % 2 == 0;
        bool isReverseOrder = false;
        if (isFirstAvailbleColumn)
        {
            isReverseOrder = !(y % 4 == 0);
        }
        else
        {
            isReverseOrder = !((y - 1) % 4 == 0);
        }
        // Only width-1 bricks are considered here; in the merging path, width-2 bricks come only
        // from mergeBricks.
        for (int i = 0; i < candidateBrickInfoList.Count; i++)
        {
            BrickInfo info = candidateBrickInfoList[i];
            if ((info.SizeY != 1))
            {
                continue;
            }
            // At the bottom layer a 1x1 is refused when the cell above is not surface, or when
            // both neighbours of that upper cell across the tiling direction are blank or outside
            // the grid.
            if (info.SizeX == 1)
            {

                if (y == minY)
                {
                    if (y < world.GetLength(1) - 1)
                    {
                        if (world[x, y + 1, z] == null)
                        {
                            continue;
                        }
                        else
                        {
                            if (!(world[x, y + 1, z].state == WorldStateT.ESurface || world[x, y + 1, z].state == WorldStateT.Surface))
                            {
                                continue;
                            }
                            else
                            {
                                int numberOfBlankUpbErtheBrick = 0;
                                if (isFirstAvailbleColumn)
                                {
                                    if (z > 0)
                                    {
                                        WorldInfo newInfo = world[x, y + 1, z - 1];
                                        if (newInfo == null || !(newInfo.state == WorldStateT.ESurface || newInfo.state == WorldStateT.Surface))
                                        {
                                            numberOfBlankUpbErtheBrick++;
                                        }
                                    }
                                    else
                                    {
                                        numberOfBlankUpbErtheBrick++;
                                    }

                                    if (z < world.GetLength(2) - 1)
                                    {
                                        WorldInfo newInfo = world[x, y + 1, z + 1];
                                        if (newInfo == null || !(newInfo.state == WorldStateT.ESurface || newInfo.state == WorldStateT.Surface))
                                        {
                                            numberOfBlankUpbErtheBrick++;
                                        }
                                    }
                                    else
                                    {
                                        numberOfBlankUpbErtheBrick++;
                                    }
                                }
                                else
                                {
                                    if (x > 0)
                                    {
                                        WorldInfo newInfo = world[x - 1, y + 1, z];
                                        if (newInfo == null || !(newInfo.state == WorldStateT.ESurface || newInfo.state == WorldStateT.Surface))
                                        {
                                            numberOfBlankUpbErtheBrick++;
                                        }
                                    }
                                    else
                                    {
                                        numberOfBlankUpbErtheBrick++;
                                    }

                                    if (x < world.GetLength(0) - 1)
                                    {
                                        WorldInfo newInfo = world[x + 1, y + 1, z];
                                        if (newInfo == null || !(newInfo.state == WorldStateT.ESurface || newInfo.state == WorldStateT.Surface))
                                        {
                                            numberOfBlankUpbErtheBrick++;
                                        }
                                    }
                                    else
                                    {
                                        numberOfBlankUpbErtheBrick++;
                                    }
                                }
                                if (numberOfBlankUpbErtheBrick == 2)
                                {
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
            // The footprint is length by 1 along the layer's axis; on an odd layer a 1x4 spans 1
            // cell in x and 4 in z.
            int sizeX = 1;
            int sizeY = 1;
            if (isFirstAvailbleColumn)
            {
                sizeX = info.SizeX;
            }
            else
            {
                sizeY = info.SizeX;
            }


            //Extraction size for other direction
            bool isSkip = false;
            bool isHaveUnder = false;
            HashSet<BrickInfo> haveInfos = new HashSet<BrickInfo>();

            for (int height = 0; height < sizeY; height++)
            {
                for (int width = 0; width < sizeX; width++)
                {
                    int newX = x + width;
                    int newZ = z + height;
                    if (isReverseOrder)
                    {
                        newZ = z - height;
                        newX = x - width;
                    }
                    // Any footprint cell that is outside the grid or already taken rejects the
                    // whole candidate.
                    if (newX >= world.GetLength(0) || newZ >= world.GetLength(2) || newX < 0 || newZ < 0)
                    {
                        isSkip = true;
                        break;
                    }
                    WorldInfo newInfo = world[newX, y, newZ];
                    if (newInfo == null || parentBrickWorld.ContainsKey(WorkInfo.EncodePos(newX, newZ)) || brickWorld[newX, y, newZ] != null ||
                        !(newInfo.state == WorldStateT.Surface || newInfo.state == WorldStateT.ESurface))
                    {
                        isSkip = true;
                        break;
                    }
                    if (!isHaveUnder)
                    {
                        if (y == minY)
                        {
                            if (y < world.GetLength(1) - 1)
                            {
                                newInfo = world[newX, y + 1, newZ];
                                if (newInfo != null)
                                {
                                    if (newInfo.state == WorldStateT.Surface || newInfo.state == WorldStateT.ESurface)
                                    {
                                        isHaveUnder = true;
                                    }
                                }
                            }
                        }
                    }

                    // Above the bottom layer, the distinct bricks under the footprint are
                    // collected from brickWorld.
                    if (y > minY)
                    {
                        BrickInfo brickInfo = brickWorld[newX, y - 1, newZ];
                        if (brickInfo != null)
                        {
                            haveInfos.Add(brickInfo);
                        }
                    }
                }
                if (isSkip)
                {
                    break;
                }
            }
            if (isSkip)
            {
                continue;//Skip because width is over or exist filled space
            }
            // A bottom-layer brick with no surface cell over any of its cells is skipped, unless
            // the bottom layer is also the top one.
            if (!isHaveUnder && y == minY && y != world.GetLength(1) - 1)
            {
                continue;
            }
            BrickInfo tempInfo = info.Clone();
            for (int height = 0; height < sizeX; height++)
            {
                for (int width = 0; width < sizeY; width++)
                {
                    tempInfo.PosesPosList.Add(new Vector3Int(
                        x + height * (isReverseOrder ? -1 : 1),
                        y,
                        z + width * (isReverseOrder ? -1 : 1)));
                }
            }
            // Centre of the footprint: a forward 1x4 at x 3 gives 3 + 1.5 = 4.5, and a reversed
            // one at x 6 gives 6 - 1.5 = 4.5 for cells 6 down to 3.
            tempInfo.posX = x + ((float)sizeX - 1) / 2 * (isReverseOrder ? -1 : 1);
            tempInfo.posZ = z + ((float)sizeY - 1) / 2 * (isReverseOrder ? -1 : 1);
            tempInfo.Rotation = isFirstAvailbleColumn ? 0 : 90;
            // numOfConnectedBricks counts distinct bricks directly under the footprint, so a brick
            // resting on three others ranks above one resting on a single brick.
            tempInfo.numOfConnectedBricks = haveInfos.Count;
            candidateTempList.Add(tempInfo);
        }

        candidateTempList.Sort((BrickInfo a, BrickInfo b) =>
        {
            if (a.numOfConnectedBricks != b.numOfConnectedBricks)
            {
                return b.numOfConnectedBricks - a.numOfConnectedBricks;
            }
            return b.NumOfWall - a.NumOfWall;
        });
        return candidateTempList;
    }
    /// <summary>
    /// Lists width-1 bricks of length 2 or more that can start at (x, y, z) in four placements:
    /// forward along x, forward along z, backward along x and backward along z. A placement must
    /// stay in the grid, cover only free surface cells, and have at least one cell with a surface
    /// cell beneath it, or above it on the bottom layer.
    /// </summary>
    List<BrickInfo> getCandidateBrickListForSky(List<BrickInfo> candidateBrickInfoList, WorldInfo[,,] world, BrickInfo[,,] brickWorld, Dictionary<int, BrickInfo> parentBrickWorld, int x, int y, int z, int minY)
    {
        bool isRowBase = (y % 2 == 0);
        List<BrickInfo> candidateTempList = new List<BrickInfo>();
        for (int i = 0; i < candidateBrickInfoList.Count; i++)
        {
            BrickInfo info = candidateBrickInfoList[i];
            if (info.SizeX == 1)
            {
                continue;
            }
            if (info.SizeY != 1)
            {
                continue;
            }

            for (int type = 0; type < 4; type++)
            {
                bool isSkip = false;
                int numberOfHasUnderBrick = 0;
                int sizeX = 0;
                int sizeY = 0;
                int increaseX = 1;
                int increaseY = 1;
                switch (type)
                {
                    case 0://Width Based
                        sizeX = info.SizeX;
                        sizeY = info.SizeY;
                        break;
                    case 1://Height Based
                        sizeX = info.SizeY;
                        sizeY = info.SizeX;
                        break;
                    case 2://Width Based Reverse
                        sizeX = info.SizeX;
                        sizeY = info.SizeY;
                        increaseX = -1;
                        break;
                    case 3://Height Based Reverse
                        sizeX = info.SizeY;
                        sizeY = info.SizeX;
                        increaseY = -1;
                        break;
                }


                for (int height = 0; height < sizeY; height++)
                {
                    for (int width = 0; width < sizeX; width++)
                    {
                        // For a brick flagged IsCorner, the last cell of the footprint is not
                        // checked.
                        if (info.IsCorner)
                        {
                            if (height == sizeY - 1 && width == sizeX - 1)
                            {
                                continue;//Skip
                            }
                        }
                        int newX = x + width * increaseX;
                        int newZ = z + height * increaseY;
                        if (newX >= world.GetLength(0) || newX < 0 || newZ >= world.GetLength(2) || newZ < 0)
                        {
                            isSkip = true;
                            break;
                        }
                        WorldInfo newInfo = world[newX, y, newZ];

                        if (newInfo == null || parentBrickWorld.ContainsKey(WorkInfo.EncodePos(newX, newZ)) || brickWorld[newX, y, newZ] != null ||
                            !(newInfo.state == WorldStateT.Surface || newInfo.state == WorldStateT.ESurface))
                        {
                            isSkip = true;
                            break;
                        }
                        // The bottom layer checks the cell above; the other layers check the cell
                        // below.
                        if (y == minY)
                        {
                            newInfo = world[newX, y + 1, newZ];
                        }
                        else
                        {
                            newInfo = world[newX, y - 1, newZ];
                        }

                        if (newInfo != null)
                        {
                            if (newInfo.state == WorldStateT.Surface || newInfo.state == WorldStateT.ESurface)
                            {
                                numberOfHasUnderBrick++;
                            }
                        }

                    }
                    if (isSkip)
                    {
                        break;
                    }
                }
                // A placement with no supported cell, or one that hit an edge or a taken cell, is
                // dropped.
                if (isSkip || numberOfHasUnderBrick == 0)
                {
                    continue;//Skip because width is over or exist filled space
                }

                BrickInfo tempInfo = info.Clone();
                for (int height = 0; height < sizeX; height++)
                {
                    for (int width = 0; width < sizeY; width++)
                    {
                        tempInfo.PosesPosList.Add(new Vector3Int(
                            x + height * increaseX,
                            y,
                            z + width * increaseY));
                    }
                }
                // Centre of the footprint on each axis, moving backward for the reverse types: a
                // 1x4 placed backward along x from x 9 has posX 9 - 1.5 = 7.5.
                tempInfo.posX = x + ((float)sizeX - 1) / 2 * increaseX;
                tempInfo.posZ = z + ((float)sizeY - 1) / 2 * increaseY;

                // Placements along z, types 1 and 3, get rotation 90. numOfConnectedBricks is the
                // supported-cell count minus 3, so it is negative when fewer than 3 cells are
                // supported.
                tempInfo.Rotation = (type == 1 || type == 3) ? 90 : 0;
                tempInfo.numOfConnectedBricks = numberOfHasUnderBrick - 3;
                candidateTempList.Add(tempInfo);
            }
        }

        // When either candidate has fewer than 3 supported cells, the higher count sorts first.
        // Otherwise rotation 0 comes before 90 on even layers and after it on odd ones. Among
        // equal orientations, fewer supported cells sort first.
        candidateTempList.Sort((BrickInfo a, BrickInfo b) =>
        {
            if (a.numOfConnectedBricks < 0 || b.numOfConnectedBricks < 0)
            {
                return -(a.numOfConnectedBricks - b.numOfConnectedBricks);
            }

            if (a.IsRotated != b.IsRotated)
            {
                if (isRowBase)
                {
                    return a.Rotation - b.Rotation;
                }
                else
                {
                    return -(a.Rotation - b.Rotation);
                }
            }
            return a.numOfConnectedBricks - b.numOfConnectedBricks;
        });
        return candidateTempList;
    }
    #endregion
}
