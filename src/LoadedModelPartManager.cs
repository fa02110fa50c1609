/*
 * Keeps a running count of parts per part name and colour for the loaded model, used while the
 * current palette has brick counting on. A lazily created singleton subscribes to model and
 * palette events in its constructor. Opening a model rebuilds the counts from scratch, while
 * adding or removing a primitive adjusts them incrementally, with user-level submodels expanded
 * into their parts. While counting is off, handlers only set IsDirty, and switching to a counting
 * palette later triggers a full rebuild. Subscribers learn of each update through onChanged.
 */
using System.Collections.Generic;

public class LoadedModelPartManager
{
    private static LoadedModelPartManager _instance;
    private BelleMex belleMex;
    public delegate void VoidDelegate();
    /// <summary>
    /// Invoked only from NotifyEvent, so listeners hear nothing while brick counting is off.
    /// </summary>
    public VoidDelegate onChanged;

    /// <summary>
    /// Keyed by GenerateKey. Removals subtract without deleting entries, so a count can remain at
    /// 0.
    /// </summary>
    public Dictionary<string, int> itemToQtyDic = new Dictionary<string, int>();

    /// <summary>
    /// Subscribes before the first build. If a model is already open, its onCompleteOpenModel has
    /// already fired, so the counts are built here directly.
    /// </summary>
    private LoadedModelPartManager()
    {
        belleMex = BelleMex.Instance;
        addEventListener();
        if (BelleMex.Instance.LoadedFile != null)
        {
            // Create the palette data if there is a model being opened.
            HandleCompleteOpenModel();
        }
    }

    private static object syncRoot = new object();
    /// <summary>
    /// The lock ensures that concurrent first accesses create a single instance.
    /// </summary>
    public static LoadedModelPartManager Instance
    {
        get
        {
            lock (syncRoot)
            {
                if (_instance == null)
                {
                    _instance = new LoadedModelPartManager();
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Rebuilds only when updates were skipped while counting was off.
    /// </summary>
    void HandleCurrentPaletteChanged()
    {
        if (BucketLibrary.Instance.CurrentPalette != null
                && BucketLibrary.Instance.CurrentPalette.IsUsingBrickCounting
                && IsDirty)
        {
            HandleCompleteOpenModel();
        }
    }

    private void addEventListener()
    {
        BucketLibrary.Instance.onCurrentPaletteChanged += HandleCurrentPaletteChanged;

        belleMex.onCompleteOpenModel += HandleCompleteOpenModel;
        belleMex.onAddPrimitivie += HandleAddPrimitive;
        belleMex.onRemovePrimitivie += HandleRemovePrimitive;
    }

    private void removeEventListener()
    {
        belleMex.onCompleteOpenModel -= HandleCompleteOpenModel;
        belleMex.onAddPrimitivie -= HandleAddPrimitive;
        belleMex.onRemovePrimitivie -= HandleRemovePrimitive;
    }

    /// <summary>
    /// For example, PartName "A" with ColorCode 4 gives "A_4".
    /// </summary>
    private string GenerateKey(LDrawPart part)
    {
        return string.Format("{0}_{1}", part.PartName, part.ColorCode);
    }

    /// <summary>
    /// Counts only the parts of SubModels[0] as returned by partsoutModel. Dictionary.Add throws on
    /// a repeated key, so this assumes calculateQtyOfPart yields at most one entry per name and
    /// colour.
    /// </summary>
    private void HandleCompleteOpenModel()
    {
        if (BucketLibrary.Instance.CurrentPalette == null
                || !BucketLibrary.Instance.CurrentPalette.IsUsingBrickCounting)
        {
            IsDirty = true; return;
        }

        itemToQtyDic.Clear();

        var modelToQtyDic = ModelInfoWindow.calculateQtyOfPart(
                ModelInfoWindow.partsoutModel(BelleMex.Instance.LoadedFile.SubModels[0]));
        foreach (var item in modelToQtyDic)
        {
            itemToQtyDic.Add(GenerateKey(item.Key), item.Value);
        }
        NotifyEvent();
    }

    /// <summary>
    /// True while counts may be stale because an event arrived with counting off; cleared by
    /// NotifyEvent.
    /// </summary>
    private bool IsDirty
    {
        get;
        set;
    }

    /// <summary>
    /// A user-level submodel adds the quantity of every part it contains; for example, a submodel
    /// holding two of "A" in colour 4 raises "A_4" by 2. Any other part adds 1. The primitive is
    /// cast with as and dereferenced, so it must be an LDrawPart.
    /// </summary>
    private void HandleAddPrimitive(LDrawPrimitive primitive)
    {
        if (BucketLibrary.Instance.CurrentPalette == null
                || !BucketLibrary.Instance.CurrentPalette.IsUsingBrickCounting)
        {
            IsDirty = true; return;
        }

        var partAdded = primitive as LDrawPart;
        if (partAdded.Model != null && partAdded.Model.IsUserLevelSubModel)
        {
            var subModelCompositeParts = ModelInfoWindow.partsoutModel(partAdded.Model);
            var subModelCompleteParts = ModelInfoWindow.calculateQtyOfPart(subModelCompositeParts);

            foreach (var item in subModelCompleteParts)
            {
                var key = GenerateKey(item.Key);
                int currentAmount = 0;
                // TryGetValue leaves currentAmount at 0 for a missing key, so a new key starts at
                // the added amount.
                itemToQtyDic.TryGetValue(key, out currentAmount);
                itemToQtyDic[key] = currentAmount + item.Value;
            }
        }
        else
        {
            var key = GenerateKey(primitive as LDrawPart);
            int currentAmount = 0;
            itemToQtyDic.TryGetValue(key, out currentAmount);
            itemToQtyDic[key] = currentAmount + 1;
        }

        NotifyEvent();
    }

    /// <summary>
    /// Same expansion as HandleAddPrimitive, but subtracting; a missing key therefore ends at a
    /// negative value.
    /// </summary>
    private void HandleRemovePrimitive(LDrawStep step, LDrawPrimitive primitive)
    {
        if (BucketLibrary.Instance.CurrentPalette == null
                || !BucketLibrary.Instance.CurrentPalette.IsUsingBrickCounting)
        {
            IsDirty = true; return;
        }

        var partRemoved = primitive as LDrawPart;
        if (partRemoved.Model != null && partRemoved.Model.IsUserLevelSubModel)
        {
            var subModelCompositeParts = ModelInfoWindow.partsoutModel(partRemoved.Model);
            var subModelCompleteParts = ModelInfoWindow.calculateQtyOfPart(subModelCompositeParts);

            foreach (var item in subModelCompleteParts)
            {
                var key = GenerateKey(item.Key);
                int currentAmount = 0;
                itemToQtyDic.TryGetValue(key, out currentAmount);
                itemToQtyDic[key] = currentAmount - item.Value;
            }
        }
        else
        {
            var key = GenerateKey(primitive as LDrawPart);
            int currentAmount = 0;
            itemToQtyDic.TryGetValue(key, out currentAmount);
            itemToQtyDic[key] = currentAmount - 1;
        }

        NotifyEvent();
    }

    /// <summary>
    /// Re-checks counting before clearing IsDirty, so a call while counting is off leaves the
    /// counts marked stale.
    /// </summary>
    private void NotifyEvent()
    {
        if (BucketLibrary.Instance.CurrentPalette != null
            && BucketLibrary.Instance.CurrentPalette.IsUsingBrickCounting)
        {
            IsDirty = false;
            if (onChanged != null)
            {
                onChanged();
            }
        }
    }
}
