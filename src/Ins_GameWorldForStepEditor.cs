/*
 * Keeps a scene object for each drawn part of the step editor's active model and loads those parts
 * over several frames. Parts arrive from BelleMex add events or from a full rebuild. For each one,
 * addPart either instantiates partPrefab and records it in the part-to-element map, or appends it
 * to waitingPartToAddList while its model library data is not ready. Update drains that queue each
 * frame, drives the shared progress box, handles an aborted load, and carries out the rebuild that
 * OnActiveModelModified only requests through a flag. While a rebuild runs,
 * m_isOpenOrLoadModelIsCompleted stays false, so onAddedPart listeners are not told of each part.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Ins_GameWorldForStepEditor : MonoBehaviour
{
    /// <summary>
    /// Template cloned for each drawn part; addPart reads an Ins_DrawableElement component and the
    /// children named face, coloredFace and edge from every clone.
    /// </summary>
    public GameObject partPrefab;

    public delegate void LDrawPartDelegate(LDrawPart part);

    public delegate void LDrawStepLDrawPartDelegate(LDrawStep step, LDrawPart part);

    public delegate void VoidDelegate();

    /// <summary>
    /// Told of an added part only while no open or reload is in progress; a part of a non-active
    /// saved submodel is passed on even though it gets no scene object.
    /// </summary>
    public LDrawPartDelegate onAddedPart;
    public LDrawStepLDrawPartDelegate onRemovedPart;

    /// <summary>
    /// Set in Awake, so it holds the most recently awakened instance.
    /// </summary>
    public static Ins_GameWorldForStepEditor Current;

    /// <summary>
    /// Default part-to-element map; close-all and active-model changes clear it and point the
    /// working map back at it.
    /// </summary>
    private Dictionary<LDrawPart, Ins_DrawableElement> ldrawPartToDrawableElementDicForFile = new Dictionary<LDrawPart, Ins_DrawableElement>();
    /// <summary>
    /// Working map used by every lookup here; the public property can swap in another dictionary,
    /// which stays in use until the next close-all or model change.
    /// </summary>
    private Dictionary<LDrawPart, Ins_DrawableElement> ldrawPartToDrawableElementDic;

    private Ins_GameWorldForStepEditor()
    {
        // Unity creates the component through this constructor, so the working map starts out as
        // the default map.
        ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;
    }

    public Dictionary<LDrawPart, Ins_DrawableElement> LDrawPartToDrawableElementDic
    {
        get
        {
            return ldrawPartToDrawableElementDic;
        }
        set
        {
            ldrawPartToDrawableElementDic = value;
        }
    }

    /// <summary>
    /// Queues each LDrawPart of a batch without drawing it and drops other primitive kinds; Update
    /// tries the queued parts on its next run, so a large batch goes through the load loop and its
    /// progress box.
    /// </summary>
    public void OnAddPrimitives(ICollection<LDrawPrimitive> primitiveList)
    {
        foreach (LDrawPrimitive primitive in primitiveList)
        {
            if (primitive is LDrawPart)
            {
                waitingPartToAddList.Add(primitive as LDrawPart);
            }
        }
    }

    /// <summary>
    /// Draws one part and returns its new scene object, or returns null when the part gets no
    /// object now: a part with no step, a part of a saved submodel other than the active model, or
    /// a part whose model data is not ready; only the last kind is queued for a retry.
    /// </summary>
    public GameObject addPart(LDrawPart part)
    {
        if (part.ParentStep == null)
        {
            return null;
        }

        // Parts inside a saved submodel that is not being edited get no scene object here;
        // listeners still hear of the add unless a load is in progress.
        if (part.ParentStep.ParentModel.IsSavedAsSubModel && part.ParentStep.ParentModel != Ins_StepEditor.Current.ActiveModel)
        {
            if (onAddedPart != null
                && m_isOpenOrLoadModelIsCompleted)
            {
                onAddedPart(part);
            }
            
            return null;
        }

        // Defers when the library model is not optimized, when the loaded model still lacks
        // physical info, or when a modified flexible or assembly brick's original file is not
        // optimized; && binds before ||, so each Model test only applies when Model is non-null.
        if (!ModelLibrary.Instance.isModelOptimized(part.PartName)
            || part.Model != null && !part.Model.IsFullyLoadedWithPhysicalInfo
            || part.Model != null && part.Model.IsModifiedFlexibleOrAssemblyBrick && !ModelLibrary.Instance.isModelOptimized(part.Model.OriginalFilename)
            )
        {
            // When Update is the caller, this goes into the queue it has just emptied, so the part
            // is tried again on the next frame.
            waitingPartToAddList.Add(part);

            return null;
        }


        // A part with no model gets an empty one, already marked parsed, before it is drawn.
        if (part.Model == null)
        {
            part.Model = new LDrawModel();
            part.Model.IsParsed = true;
        }

        GameObject rawObject = null;
        rawObject = GameObject.Instantiate(partPrefab);
        // Named from part name and color code, e.g. PartName brick.dat with ColorCode 4 gives
        // brick.dat_4.
        rawObject.name = part.PartName + "_" + part.ColorCode;
        rawObject.transform.SetParent(transform);

        Ins_DrawableElement element = (Ins_DrawableElement)rawObject.GetComponent(typeof(Ins_DrawableElement));
        element.IsForStepEditor = true;
        // Every element starts as DisableWOGhost; when the queue drains, Update calls
        // HandleCurrentStepChanged, which hands each element the current step.
        element.State = DrawableElement.DrawableElementStateT.DisableWOGhost;
        element.draw(part, rawObject.transform.Find("face"), rawObject.transform.Find("coloredFace"), rawObject.transform.Find("edge"));

        element.OnUpdatePartTransform();

        // Dictionary.Add throws if this part is already mapped, so a part must be removed before
        // it is drawn again.
        ldrawPartToDrawableElementDic.Add(part, element);

        if (onAddedPart != null
            && m_isOpenOrLoadModelIsCompleted) {
            onAddedPart(part);
        }

        // A part that was already selected before its element existed has its selection callback
        // raised again now that it has one.
        if (part.IsSelected && part.onSelectionStateChanged != null)
        {
            part.onSelectionStateChanged.Invoke(part);
        }

        return rawObject;
    }

    /// <summary>
    /// Responds to close-all: destroys every child object, empties both maps, restores the default
    /// map and resets load progress. Unity's Destroy takes effect at the end of the frame, so
    /// childCount does not shrink while this loop runs.
    /// </summary>
    private void HandleCloseAll()
    {
        if (transform.childCount != 0)
        {
            for (int i = 0; i < transform.childCount; i ++)
            {
                Destroy(transform.GetChild((i)).gameObject);
            }
            LDrawPartToDrawableElementDic.Clear();
        }

        ldrawPartToDrawableElementDicForFile.Clear();
        ldrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;

        m_loadCompletedPartsCount = 0;

        m_isOnPreparingOpenLDrawFile = false;
    }

    /// <summary>
    /// Hands the editor's current step to every drawn element; it runs on each step change and
    /// again after a queued load finishes.
    /// </summary>
    private void HandleCurrentStepChanged()
    {
        LDrawStep step = Ins_StepEditor.Current.CurrentStep;

        foreach (Ins_DrawableElement drawableElement in ldrawPartToDrawableElementDic.Values)
        {
            drawableElement.HandleCurrentStepChanged(step, false);
        }
    }

    /// <summary>
    /// Subscribes to BelleMex primitive, close-all and progress events and to the step editor's
    /// static step and active-model lists; OnDestroy removes these subscriptions.
    /// </summary>
    void initEventHandler()
    {
        BelleMex.Instance.onAddPrimitivie += OnAddPrimitive;
        BelleMex.Instance.onAddPrimitives += OnAddPrimitives;
        BelleMex.Instance.onRemovePrimitivie += OnRemovePrimitive;
        BelleMex.Instance.onCloseAll += HandleCloseAll;
        BelleMex.Instance.onProgressChanged += OnSutdioProgressChanged;

        EventDelegate.Add(Ins_StepEditor.onCurrentStepChanged, HandleCurrentStepChanged);
        EventDelegate.Add(Ins_StepEditor.onActiveModelChanged, OnActiveModelModified);
    }

    void OnDestroy()
    {
        BelleMex.Instance.onAddPrimitivie -= OnAddPrimitive;
        BelleMex.Instance.onAddPrimitives -= OnAddPrimitives;
        BelleMex.Instance.onRemovePrimitivie -= OnRemovePrimitive;
        BelleMex.Instance.onOpenLDrawFile -= OnActiveModelModified;
        BelleMex.Instance.onCloseAll -= HandleCloseAll;
        BelleMex.Instance.onProgressChanged -= OnSutdioProgressChanged;

        EventDelegate.Remove(Ins_StepEditor.onActiveModelChanged, OnActiveModelModified);
        EventDelegate.Remove(Ins_StepEditor.onCurrentStepChanged, HandleCurrentStepChanged);
    }

    /// <summary>
    /// Copies BelleMex progress into the progress box when one is shown; otherwise the report is
    /// dropped.
    /// </summary>
    void OnSutdioProgressChanged(string text, long currentCount, long totalCount)
    {
        if (ProgressBox.current != null)
        {
            ProgressBox.current.CurrentCount = currentCount;
            ProgressBox.current.TotalCount = totalCount;
            ProgressBox.current.Text = text;
        }
    }


    /// <summary>
    /// Set by OnActiveModelModified; Update carries out the rebuild on its next run and clears the
    /// flag.
    /// </summary>
    public bool m_isNeedOpenOrReLoadActiveModel;

    /// <summary>
    /// Cleared whenever a load finishes, aborts, closes all or restarts; while it is true, Update
    /// does not mark the load completed.
    /// </summary>
    public bool m_isOnPreparingOpenLDrawFile;

    /// <summary>
    /// Runs when the step editor's active model changes. It only clears the default map, points the
    /// working map back at it, drops queued parts of the old model and requests a rebuild; Update
    /// then destroys the child objects and queues the new model's parts.
    /// </summary>
    void OnActiveModelModified()
    {
        ldrawPartToDrawableElementDicForFile.Clear();
        LDrawPartToDrawableElementDic = ldrawPartToDrawableElementDicForFile;

        m_isNeedOpenOrReLoadActiveModel = true;

        waitingPartToAddList.Clear();
    }

    private void Awake()
    {
        Current = this;
    }

    // Use this for initialization
    void Start()
    {
        // Start runs after Awake, so Current is already set before any subscribed event can
        // arrive.
        initEventHandler();

        // Applies the edge colors and the transparent edge material settings once at startup.
        OnOutlineEdgeChanged();
    }

    /// <summary>
    /// False from the start of a rebuild until the queue drains or the load is aborted; while it is
    /// false, onAddedPart stays silent and part of OnRemovePrimitive's forwarding is held back.
    /// </summary>
    bool m_isOpenOrLoadModelIsCompleted = true;

    /// <summary>
    /// Sum of TotalBricks over the parts drawn since the progress box appeared; reset when a load
    /// ends, aborts or closes.
    /// </summary>
    private int m_loadCompletedPartsCount = 0;

    public List<LDrawPart> waitingPartToAddList = new List<LDrawPart>(); // 全局最重要的带加载零件队列。

    /// <summary>
    /// Objects destroyed when the user aborts a load.
    /// </summary>
    public List<GameObject> abortGameObjectList = new List<GameObject>();

    /// <summary>
    /// Reused snapshot of the queue for one Update pass.
    /// </summary>
    private List<LDrawPart> tempList = new List<LDrawPart>();

    // Update is called once per frame
    void Update()
    {
        StudioStopWatch.ShowCheckSum();

        // While no file is loaded, nothing is drawn, dequeued or rebuilt; queued parts wait.
        if (BelleMex.Instance.LoadedFile == null)
        {
            return;
        }

        // 全局加载进度条的更新

        // 加载队列中的零件，一但加载完成，就会激活，加载到全局一步环节中
        if (waitingPartToAddList.Count != 0) // 加载进度条
        {
            // Shows a progress box when queued parts appear and none is open, and restarts the
            // completed count.
            if (ProgressBox.current == null)
            {
                ProgressBox.Instance(false, false);
                m_loadCompletedPartsCount = 0;
            }

            int currentCount = m_loadCompletedPartsCount;
            int totalCount = m_loadCompletedPartsCount;

            int currentCount2 = m_loadCompletedPartsCount;

            int currentCount3 = m_loadCompletedPartsCount;

            // The queue is copied and emptied before the pass, so addPart can put deferred parts
            // into the fresh list without changing the list being walked.
            tempList.Clear();
            tempList.AddRange(waitingPartToAddList);
            waitingPartToAddList.Clear();

            for (int i = 0; i < waitingPartToAddList.Count; i ++)
            {
                if (ModelLibrary.Instance.isModelLoaded(waitingPartToAddList[i].PartName))
                {
                    
                    if (ProgressBox.current != null)
                    {
                        if (ModelLibrary.Instance.isModelLoaded(waitingPartToAddList[i].PartName))// 检查零件是否已经加载 
                        {
                            int loadProcess, loadTotal;

                            waitingPartToAddList[i].Model.GetLoadProgress(out loadProcess,out loadTotal);

                            currentCount += loadProcess;
                            totalCount += loadTotal;
                            currentCount2 += loadProcess;
                        }
                        else
                        {
                            currentCount ++;
                            currentCount2++;
                        }
                    }
                }
                else
                {
                    currentCount ++;
                    currentCount2++;
                }
            }

            // Each snapshot part is tried once; a drawn part adds its model's TotalBricks to the
            // completed count, e.g. two drawn parts with 3 and 5 bricks raise it by 8.
            for (int i = 0; i < tempList.Count; i ++)
            {
                if (addPart(tempList[i]) != null)
                {
                    if (ProgressBox.current != null)
                    {
                        m_loadCompletedPartsCount += tempList[i].Model.TotalBricks;

                        totalCount += tempList[i].Model.TotalBricks;
                        currentCount += tempList[i].Model.TotalBricks;
                        currentCount2 += tempList[i].Model.TotalBricks;

                        currentCount3 += tempList[i].Model.TotalBricks;

                    }
                }
                else
                {
                    if (ProgressBox.current != null)
                    {
                        if (ModelLibrary.Instance.isModelLoaded(tempList[i].PartName))
                        {
                            int loadProcess, loadTotal;

                            tempList[i].Model.GetLoadProgress(out loadProcess, out loadTotal);

                            currentCount += loadProcess;
                            totalCount += loadTotal;
                            currentCount2 += loadProcess;
                        }
                        else
                        {
                            currentCount ++;
                            currentCount2 ++;
                        }
                    }
                }
            }

            // If nothing was deferred in this pass, the load is over: the elements get the current
            // step, the counters reset and the progress box completes.
            if (waitingPartToAddList.Count == 0)
            {
                HandleCurrentStepChanged();

                m_loadCompletedPartsCount = 0;
                m_isOnPreparingOpenLDrawFile = false;

                if (ProgressBox.current != null)
                {
                    ProgressBox.current.Complete();
                }
            }
        }

        // Completion is declared only once the queue is empty and no file is being prepared; from
        // then on, onAddedPart fires again for each new part.
        if (m_isOpenOrLoadModelIsCompleted == false
           && waitingPartToAddList.Count == 0
           && !m_isOnPreparingOpenLDrawFile)
        {
            m_isOpenOrLoadModelIsCompleted = true;
            m_loadCompletedPartsCount = 0;
        }

        // Aborting the progress box during a load stops it: the queue is dropped, the abort
        // objects are destroyed and the tab of the most recently opened file is closed.
        if (ProgressBox.current != null && ProgressBox.current.IsAborted)
        {
            if (m_isOnPreparingOpenLDrawFile || !m_isOpenOrLoadModelIsCompleted)
            {
                m_isOpenOrLoadModelIsCompleted = true;
                waitingPartToAddList.Clear();

                // Any exception from the tab lookup or from closing is logged, and the counters
                // below are still reset.
                try
                {
                    Tabbar_TabItem tabItem = Tabbar.Current.OpenedTabMap[TabbarManager.Instance.OpenedLDrawFileList[TabbarManager.Instance.OpenedLDrawFileList.Count - 1]];
                    for (int i=0;i<abortGameObjectList.Count;i++)
                    {
                        Destroy(abortGameObjectList[i]);
                    }
                    abortGameObjectList.Clear();
                    tabItem.close(true);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }

               

                m_loadCompletedPartsCount = 0;
                m_isOnPreparingOpenLDrawFile = false;
            }
        }

        // The rest runs only in the frame after OnActiveModelModified asked for a rebuild.
        if (!m_isNeedOpenOrReLoadActiveModel)
        {
            return;
        }

        // Marks a load in progress before queuing, so listeners are not told of each re-added
        // part.
        m_isOpenOrLoadModelIsCompleted = false;
        m_isNeedOpenOrReLoadActiveModel = false;
        m_isOnPreparingOpenLDrawFile = false;

        SelectionManager.Instance.clearSelection();

        // Old objects are destroyed at the end of the frame, while the new model's parts are only
        // queued here, so they are drawn from the next Update on.
        if (transform.childCount != 0)
        {
            for (int loop = 0; loop < transform.childCount; loop ++)
            {
                Destroy(transform.GetChild(loop).gameObject);
            }
            LDrawPartToDrawableElementDic.Clear();
        }


        // Parts of every step are queued, not only those up to the current step.
        if (Ins_StepEditor.Current != null && Ins_StepEditor.Current.ActiveModel != null)
        {
            foreach (LDrawStep step in Ins_StepEditor.Current.ActiveModel.Steps)
            {
                OnAddPrimitives(step.SubPrimitives);
            }
        }

        // A rebuild with queued parts opens its own progress box right away.
        if (waitingPartToAddList.Count != 0 && ProgressBox.current == null)
        {
            ProgressBox.Instance(false, false);
            m_loadCompletedPartsCount = 0;
        }

    }

    /// <summary>
    /// True from the start of a rebuild until Update finds the queue empty, or until an abort.
    /// </summary>
    public bool IsOnOpenOrLoadingModel
    {
        get
        {
            return !m_isOpenOrLoadModelIsCompleted;
        }
    }

    void OnActiveModelChanged()
    {
        SelectionManager.Instance.clearSelection();

        if (transform.childCount != 0)
        {
            foreach (KeyValuePair<LDrawPart, Ins_DrawableElement> pair in LDrawPartToDrawableElementDic)
            {
                DestroyImmediate(pair.Value.gameObject);
            }
            LDrawPartToDrawableElementDic.Clear();
        }

        m_isNeedOpenOrReLoadActiveModel = false;

        waitingPartToAddList.Clear();

        foreach (LDrawStep step in BelleMex.Instance.LoadedFile.ActiveModel.Steps)
        {
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                if (!(primitive is LDrawPart))
                {
                    continue;
                }

                addPart((LDrawPart)primitive);    
            }
        }
    }

    /// <summary>
    /// Draws a single added part at once; if the part is not ready, addPart queues it instead.
    /// </summary>
    void OnAddPrimitive(LDrawPrimitive primitive)
    {
        if (primitive is LDrawPart)
        {
            addPart(primitive as LDrawPart);
        }
    }

    /// <summary>
    /// Removes a part's scene object and notifies listeners. A part of a non-active saved submodel
    /// has no object, so it is reported only when no load is running and a submodel part is being
    /// edited. A part with no mapped element, such as one still queued, is still reported.
    /// </summary>
    void OnRemovePrimitive(LDrawStep step, LDrawPrimitive primitive)
    {
        if (!(primitive is LDrawPart))
        {
            return;
        }

        LDrawPart part = primitive as LDrawPart;

        if (step.ParentModel.IsSavedAsSubModel && step.ParentModel != Ins_StepEditor.Current.ActiveModel)
        {
            if (onRemovedPart != null && m_isOpenOrLoadModelIsCompleted && SubModelEditingManager.Instance.IsEditingPart)
            {
                onRemovedPart(step, primitive as LDrawPart);
            }
            return;
        }

        Ins_DrawableElement drawableElement;

        if (ldrawPartToDrawableElementDic.TryGetValue(part, out drawableElement))
        {
            Destroy(drawableElement.gameObject);

            ldrawPartToDrawableElementDic.Remove(part);
        }

        if (onRemovedPart != null)
        {
            onRemovedPart(step, part);
        }
    }

    void OnOutlineEdgeChanged()
    {
        bool isUsedOutlineEdge = true;

        if (!isUsedOutlineEdge)
        {
            ColorLibrary.Instance.DefaultEdgeColor = new Color(0F, 0F, 0F, 0.05F);
            ColorLibrary.Instance.DefaultEdgeColorForBlack = new Color(0f, 0f, 0f, 0.05F);
            ColorLibrary.Instance.DefaultInsTransparentEdgeColor = new Color(0F, 0F, 0F, 0.01F);
            Ins_DrawableElement.TransparentEdgeMaterial.SetFloat("_Mode", (float)0x02);
            Ins_DrawableElement.TransparentEdgeMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            Ins_DrawableElement.TransparentEdgeMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            Ins_DrawableElement.TransparentEdgeMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            Ins_DrawableElement.TransparentEdgeMaterial.SetInt("_ZWrite", 0x00);
            Ins_DrawableElement.TransparentEdgeMaterial.color = ColorLibrary.Instance.DefaultInsTransparentEdgeColor;
            Ins_DrawableElement.TransparentEdgeMaterial.EnableKeyword("_ALPHABLEND_ON");
        }
        else
        {
            // Outline mode: black edges, light grey edges for black parts, and a premultiplied
            // transparent edge material.
            ColorLibrary.Instance.DefaultEdgeColor = Color.black;
            ColorLibrary.Instance.DefaultEdgeColorForBlack = new Color(0.7f, 0.7f, 0.7f, 1f);
            ColorLibrary.Instance.DefaultInsTransparentEdgeColor = new Color(0F, 0F, 0F, 0.6f);
            Ins_DrawableElement.TransparentEdgeMaterial.SetFloat("_Mode", (float)0x03);
            Ins_DrawableElement.TransparentEdgeMaterial.DisableKeyword("_ALPHABLEND_ON");
            Ins_DrawableElement.TransparentEdgeMaterial.color = ColorLibrary.Instance.DefaultTransparentEdgeColor;
            Ins_DrawableElement.TransparentEdgeMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");
        }

        // The tint colors chosen above are written into the shared static edge materials.
        Ins_DrawableElement.EdgeMaterial.SetColor("_TintColor", ColorLibrary.Instance.DefaultEdgeColor);
        Ins_DrawableElement.EdgeMaterialForBlack.SetColor("_TintColor", ColorLibrary.Instance.DefaultEdgeColorForBlack);
    }
}
