/*
 * Fits this object's ground mesh around the visible parts of the loaded model, or around a default
 * size from the base-plate preferences, and publishes a ground height for dragged bricks. The
 * model, preference, selection and flexible-brick event handlers only set a dirty flag. Update
 * consumes that flag at most once per frame, then OnNeedUpdate computes bounds, snaps them to
 * grids, sets position, scale and texture tiling, and writes the resulting stud counts back into
 * preferences. Subscriptions are made in Start and detached in OnDestroy.
 */
using UnityEngine;

public class Ground : MonoBehaviour {

    /// <summary>
    /// Shared height written only by the auto-resize branch of OnNeedUpdate. It is 0 whenever auto
    /// ground elevation is disabled.
    /// </summary>
    public static int GroundYForDraggingBrick = 0;
    /// <summary>
    /// Dirty flag that coalesces any number of events in one frame into a single recompute. It is
    /// cleared only in Update.
    /// </summary>
    private bool mNeedUpdate;

    private void initEventHandler()
    {
        BelleMex.Instance.onTransformPrimitive += HandleSetNeedUpdatePrimitive;
        BelleMex.Instance.onCompleteOpenModel += HandleSetNeedUpdate;
        
        GameWorld.Current.onRemovedPart += ((LDrawStep step, LDrawPart part) =>
        {
         mNeedUpdate = true;	
        });
        
        GameWorld.Current.onAddedPart += ((LDrawPart part) =>
        {
         mNeedUpdate = true;	
        });
        
        Preferences.Instance.BasePlate.onChangedCurrentBasePlateSizebyStud += HandleSetNeedUpdate;
        Preferences.Instance.BasePlate.onChangedAutoResize += HandleSetNeedUpdate;
        Preferences.Instance.BasePlate.onChangedDefaultSize += HandleSetNeedUpdate;
        Preferences.Instance.Appearance.onDuplexGroundChanged += OnDuplexGroundChanged;
        Preferences.Instance.BelleMexConfig.onChangedGroundElevation += HandleSetNeedUpdate;

        SelectionManager.Instance.onPostChangeDraggingState += HandleSetNeedUpdate;
        FlexibleBrickManager.Instance.onDeactivate += HandleSetNeedUpdate;
    }

    private void Start()
    {
        gameObject.layer = LayerMask.NameToLayer ("GameWorld");
        initEventHandler();
        // Applies the current duplex setting once, since the handler otherwise runs only on a
        // change.
        OnDuplexGroundChanged();
    }

    private void OnDestroy()
    {
        BelleMex.Instance.onTransformPrimitive -= HandleSetNeedUpdatePrimitive;
        BelleMex.Instance.onCompleteOpenModel -= HandleSetNeedUpdate;

        Preferences.Instance.BasePlate.onChangedCurrentBasePlateSizebyStud -= HandleSetNeedUpdate;
        Preferences.Instance.BasePlate.onChangedAutoResize -= HandleSetNeedUpdate;
        Preferences.Instance.BasePlate.onChangedDefaultSize -= HandleSetNeedUpdate;
        Preferences.Instance.Appearance.onDuplexGroundChanged -= OnDuplexGroundChanged;
        Preferences.Instance.BelleMexConfig.onChangedGroundElevation -= HandleSetNeedUpdate;

        SelectionManager.Instance.onPostChangeDraggingState -= HandleSetNeedUpdate;
        FlexibleBrickManager.Instance.onDeactivate -= HandleSetNeedUpdate;
    }

    void OnDuplexGroundChanged()
    {
        // Accessing material here gives this renderer its own material instance. The property is 0
        // when duplex ground is on, otherwise 1.
        GetComponent<MeshRenderer>().material.SetInt("_CULL", Preferences.Instance.Appearance.DuplexGround ? 0 : 1);
    }

    void HandleSetNeedUpdatePrimitive(LDrawPrimitive primitive)
    {
        mNeedUpdate = true;
    }

    void HandleSetNeedUpdate()
    {
        mNeedUpdate = true;
    }

    private void Update()
    {
        if (mNeedUpdate)
        {
            // Returning without clearing the flag defers the recompute until the drag ends.
            if (RotationTool.Current != null && RotationTool.Current.IsOnDrag)
            {
                return;
            }

            if (ActionPalette.IsInstantiated && ActionPalette.Instace.IsOnDrag)
            {
                return;
            }

            // A camera above y = 0 makes OnNeedUpdate keep the mesh's current height instead of
            // moving it to the drag ground height.
            OnNeedUpdate(ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.transform.position.y > 0);
            mNeedUpdate = false;
        }
    }

    void OnNeedUpdate(bool ignoreGroundElevation = false)
    {
        Vector3 minRect = new Vector3();
        Vector3 maxRect = new Vector3();
        Vector3 minCell;
        Vector3 maxCell;

        if (Preferences.Instance.BasePlate.IsAutoResizable)
        {
            // With no file loaded, nothing changes, but Update still clears the flag.
            if (BelleMex.Instance.LoadedFile == null)
            {
                return;
            }
            // The first accepted vertex seeds both corners of the rectangle, and the seeding
            // iteration skips the comparisons.
            bool isInitialized = true;
            float groundHeight = float.MinValue;
            bool isOnGroundSelectedBrick = false;
            foreach (LDrawPart part in BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList)
            {
                if (part.IsHided)
                {
                    continue;
                }
                // Selected parts being dragged still widen the rectangle but are excluded from
                // groundHeight. That way the ground does not rise to meet the dragged brick.
                isOnGroundSelectedBrick = SelectionManager.Instance.IsOnDraggingBrick && part.IsSelected;

                Vector3[] p = part.getBoundsVertices();

                if (null == p)
                {
                    continue;
                }

                // Bounds are assumed to be eight corner vertices. groundHeight ends as the highest
                // y among the parts that are not being dragged.
                for (int i = 0; i < 8; i++)
                {
                    if (isInitialized)
                    {
                        minRect = p[0];
                        maxRect = p[0];
                        if (false == isOnGroundSelectedBrick)
                        {
                            groundHeight = p[0].y;
                        }
                        isInitialized = false;
                        continue;
                    }
                    if (p[i].x < minRect.x)
                    {
                        minRect.x = p[i].x;
                    }
                    if (p[i].y < minRect.y)
                    {
                        minRect.y = p[i].y;
                    }
                    if (p[i].z < minRect.z)
                    {
                        minRect.z = p[i].z;
                    }
                    if (p[i].x > maxRect.x)
                    {
                        maxRect.x = p[i].x;
                    }
                    if (p[i].y > maxRect.y)
                    {
                        maxRect.y = p[i].y;
                    }
                    if (p[i].z > maxRect.z)
                    {
                        maxRect.z = p[i].z;
                    }

                    if (false == isOnGroundSelectedBrick && p[i].y > groundHeight)
                    {
                        groundHeight = p[i].y;
                    }
                }
            }

            // If every contributing part was being dragged, or none had bounds, the height falls
            // back to 0.
            if (groundHeight == float.MinValue)
            {
                groundHeight = 0;
            }

            // The rectangle is widened to at least [-r, r] on x and z. For example, a model
            // spanning x from -0.2r to 3r yields -r to 3r.
            int r = Extenstions.UnitValueXZ(GridType.Coarse) * 5;

            if (minRect.x > -r) minRect.x = -r;
            if (minRect.z > -r) minRect.z = -r;

            if (maxRect.x < r) maxRect.x = r;
            if (maxRect.z < r) maxRect.z = r;

            // Rounding to the fine grid first absorbs float noise before the ceiling to the medium
            // plate step. Otherwise a value a hair above a step would jump a whole step.
            GroundYForDraggingBrick = Extenstions.CeilToGridUnitY(GridType.Medium_Plate, Extenstions.RoundToGridUnitY(GridType.Fine, groundHeight));
            if(false == Preferences.Instance.BelleMexConfig.IsEnableAutoGroundElevation)
            {
                GroundYForDraggingBrick = 0;
            }

            // Snapping outward makes both extents whole CoarseX2 cells. y is zeroed because the
            // ground is flat.
            minRect = Extenstions.FloorToGridUnit(GridType.CoarseX2, minRect);
            maxRect = Extenstions.CeilToGridUnit(GridType.CoarseX2, maxRect);
            maxRect.y = minRect.y = 0;
 
            // The cell vectors are expressed in CoarseX2 cells, so deltas between them count
            // tiles.
            minCell = minRect * 1.0f;
            maxCell = maxRect * 1.0f;

            minCell.x /= Extenstions.UnitValueXZ(GridType.CoarseX2);
            minCell.z /= Extenstions.UnitValueXZ(GridType.CoarseX2);

            maxCell.x /= Extenstions.UnitValueXZ(GridType.CoarseX2);
            maxCell.z /= Extenstions.UnitValueXZ(GridType.CoarseX2);

        }
        else
        {
            // This is a centred rectangle of half the default stud count in coarse units on each
            // side. maxRect is its mirror.
            minRect = new Vector3(Preferences.Instance.BasePlate.DefaultStudSizeX / 2 * Extenstions.UnitValueXZ(GridType.Coarse) * -1, 0, Preferences.Instance.BasePlate.DefaultStudSizeZ / 2 * Extenstions.UnitValueXZ(GridType.Coarse) * -1);
            maxRect = minRect * -1;

            minCell = minRect * 1.0f;
            maxCell = maxRect * 1.0f;

            minCell.x /= Extenstions.UnitValueXZ(GridType.CoarseX2);
            minCell.z /= Extenstions.UnitValueXZ(GridType.CoarseX2);

            maxCell.x /= Extenstions.UnitValueXZ(GridType.CoarseX2);
            maxCell.z /= Extenstions.UnitValueXZ(GridType.CoarseX2);
        }

        Vector3 pos = (minRect + maxRect) / 2;
        // Scale in x and z is the extent divided by 10, and y stays 1.
        Vector3 scal = (maxRect - minRect) / 10;
        scal.y = 1;
        // The current height is kept by default.
        pos.y = transform.localPosition.y;

        if (!ignoreGroundElevation)
        {
            // The 0.1 offset places the mesh slightly above the computed ground height.
            pos.y = GroundYForDraggingBrick + 0.1f;
        }

        transform.localPosition = pos;
        transform.localScale = scal;

        Vector3 delta = maxCell - minCell;

        // The texture repeats once per CoarseX2 cell, for example 6 by 4 tiles for a 6 by 4 cell
        // rectangle.
        gameObject.GetComponent<Renderer>().material.SetTextureScale("_Texture1", new Vector2(delta.x, delta.z));

        // The cast truncates the cell difference before doubling. For example, minCell.x = -3 and
        // maxCell.x = 3 gives a stud size of 12.
        Preferences.Instance.BasePlate.CurrentStudSizeX = (int)(maxCell.x - minCell.x) * 2;
        Preferences.Instance.BasePlate.CurrentStudSizeZ = (int)(maxCell.z - minCell.z) * 2;
    }
}
