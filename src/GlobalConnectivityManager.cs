using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Connections between the parts in the world (the parts GameWorld shows for the model or
/// submodel being edited), and snapping of dragged parts onto them.
/// A part's connection lists (ConnectivityList, StudMatrixItemList, HoleMatrixItemList) are built
/// here, when it is added or first met, from its model's connectivity (ConnectivityLibrary), or
/// for a submodel from the parts inside it: copies placed in the part's space, whose ParentPart is
/// the part and OriginalParentPart the part inside the submodel they come from.
/// The connection graph is rebuilt with a ConnectivityTool of its own when it is next asked for
/// after the world changed (parts added, removed or moved, another model or submodel opened).
/// Snapping works on the screen: the world's connections are indexed by their screen position,
/// and each connection of the dragged parts is tried against those near it.
/// </summary>
public class GlobalConnectivityManager
{
    private static GlobalConnectivityManager _instance = null;
    private static object syncRoot = new System.Object();

    /// <summary>
    /// Screen cells, in pixels, of m_screenPosInMediumToConnectivityInfoListMap; a dragged
    /// connection is tried against the world's connections in its own and the eight cells round
    /// it, and snaps to the nearest that joins within SNAP_DISTANCE_IN_PIXEL.
    /// </summary>
    private const float SCREEN_CELL_SIZE = 16f;
    private const float SNAP_DISTANCE_IN_PIXEL = 16f;

    public static GlobalConnectivityManager Instance
    {
        get
        {
            lock (syncRoot)
            {
                if (_instance == null)
                {
                    _instance = new GlobalConnectivityManager();
                }
            }
            return _instance;
        }
    }

    public delegate void VoidDelegate();

    /// <summary>
    /// Raised after the connection graph was rebuilt.
    /// </summary>
    public VoidDelegate onUpdated;

    /// <summary>
    /// World connections (of parts not being dragged) by screen cell: x and y are the cell's
    /// corner in pixels, z is 0.
    /// </summary>
    public Dictionary<Vector3, HashSet<ConnectivityInfo>> m_screenPosInMediumToConnectivityInfoListMap = new Dictionary<Vector3, HashSet<ConnectivityInfo>>();

    /// <summary>
    /// Connections of the dragged parts at the last snapping try, by screen position.
    /// </summary>
    public Dictionary<Vector3, HashSet<ConnectivityInfo>> m_draggingPartScreenPosToConnectivityInfoSetMap = new Dictionary<Vector3, HashSet<ConnectivityInfo>>();

    private ConnectivityTool m_connectivityTool = new ConnectivityTool();
    private bool m_isConnectionDirty = true;

    // Parts whose connection lists were built, with the model they were built from.
    private Dictionary<LDrawPart, LDrawModel> m_builtPartToModelMap = new Dictionary<LDrawPart, LDrawModel>();
    // Set when a part's model connectivity was still loading, so the lists are built again later.
    private bool m_isWaitingForConnectivity = false;

    // What the screen index was built for.
    private bool m_isScreenIndexDirty = true;
    private Matrix4x4 m_indexedWorldToCamera;
    private Matrix4x4 m_indexedProjection;
    private Matrix4x4 m_indexedParentCombined;
    private int m_indexedScreenWidth;
    private int m_indexedScreenHeight;

    /// <summary>
    /// Which connections meet which, in the world.
    /// </summary>
    public Dictionary<IConnectivity, HashSet<IConnectivity>> connectionMap
    {
        get
        {
            updateConnections();
            return m_connectivityTool.connectionMap;
        }
    }

    public void initEventListenerForGameWorld()
    {
        GameWorld.Current.onAddedPart -= addPart;
        GameWorld.Current.onAddedPart += addPart;
        GameWorld.Current.onRemovedPart -= removePart;
        GameWorld.Current.onRemovedPart += removePart;

        BelleMex.Instance.onTransformPrimitive -= handleTransformPrimitive;
        BelleMex.Instance.onTransformPrimitive += handleTransformPrimitive;
        BelleMex.Instance.onCompleteOpenModel -= handleWorldChanged;
        BelleMex.Instance.onCompleteOpenModel += handleWorldChanged;
        BelleMex.Instance.onActiveModelChanged -= handleWorldChanged;
        BelleMex.Instance.onActiveModelChanged += handleWorldChanged;
        BelleMex.Instance.onCloseAll -= handleCloseAll;
        BelleMex.Instance.onCloseAll += handleCloseAll;
        SubModelEditingManager.Instance.onPostEditingSubModelChanged -= handleWorldChanged;
        SubModelEditingManager.Instance.onPostEditingSubModelChanged += handleWorldChanged;

        EventDelegate.Remove(SelectionManager.Instance.onChanged, handleSelectionChanged);
        EventDelegate.Add(SelectionManager.Instance.onChanged, handleSelectionChanged);
        EventDelegate.Remove(SelectionManager.onChangeDraggingState, handleSelectionChanged);
        EventDelegate.Add(SelectionManager.onChangeDraggingState, handleSelectionChanged);
    }

    public void addPart(LDrawPart part)
    {
        buildConnectivityOfPart(part);
        handleWorldChanged();
    }

    public void removePart(LDrawStep step, LDrawPart part)
    {
        m_builtPartToModelMap.Remove(part);
        part.ConnectivityList = null;
        part.StudMatrixItemList = null;
        part.HoleMatrixItemList = null;
        handleWorldChanged();
    }

    void handleTransformPrimitive(LDrawPrimitive primitive)
    {
        // The moved part's connections are placed again at once, since they cache where they are.
        LDrawPart part = primitive as LDrawPart;
        if (part != null)
        {
            foreach (IConnectivity conn in part.ConnectivityList) conn.updateConnectivityOrientationInfo();
            foreach (IConnectivity conn in part.StudMatrixItemList) conn.updateConnectivityOrientationInfo();
            foreach (IConnectivity conn in part.HoleMatrixItemList) conn.updateConnectivityOrientationInfo();
        }
        handleWorldChanged();
    }

    void handleCloseAll()
    {
        // The closed files' parts are let go.
        m_builtPartToModelMap.Clear();
        handleWorldChanged();
    }

    void handleWorldChanged()
    {
        m_isConnectionDirty = true;
        m_isScreenIndexDirty = true;
    }

    void handleSelectionChanged()
    {
        // The dragged parts leave the index and the parts left behind come back into it.
        m_isScreenIndexDirty = true;
        m_draggingPartScreenPosToConnectivityInfoSetMap.Clear();
    }

    /// <summary>
    /// The parts of the world, with their connection lists built for their current models.
    /// </summary>
    List<LDrawPart> getPartsInWorld()
    {
        List<LDrawPart> parts = new List<LDrawPart>();
        if (GameWorld.Current == null || GameWorld.Current.LDrawPartToDrawableElementDic == null)
        {
            return parts;
        }

        m_isWaitingForConnectivity = false;
        foreach (LDrawPart part in GameWorld.Current.LDrawPartToDrawableElementDic.Keys)
        {
            LDrawModel builtModel;
            if (!m_builtPartToModelMap.TryGetValue(part, out builtModel) || builtModel != part.Model)
            {
                buildConnectivityOfPart(part);
            }
            parts.Add(part);
        }
        return parts;
    }

    /// <summary>
    /// Fills the part's connection lists; a part whose connectivity is still loading gets what is
    /// loaded, and is built again later.
    /// </summary>
    void buildConnectivityOfPart(LDrawPart part)
    {
        List<IConnectivity> conns = new List<IConnectivity>();
        List<IConnectivity> studItems = new List<IConnectivity>();
        List<IConnectivity> holeItems = new List<IConnectivity>();

        bool isLoaded = collectConnectivity(part, part, Matrix4x4.identity, conns, studItems, holeItems);

        part.ConnectivityList = conns;
        part.StudMatrixItemList = studItems;
        part.HoleMatrixItemList = holeItems;
        foreach (IConnectivity conn in conns) conn.updateConnectivityOrientationInfo();
        foreach (IConnectivity conn in studItems) conn.updateConnectivityOrientationInfo();
        foreach (IConnectivity conn in holeItems) conn.updateConnectivityOrientationInfo();

        if (isLoaded)
        {
            m_builtPartToModelMap[part] = part.Model;
        }
        else
        {
            m_builtPartToModelMap.Remove(part);
            m_isWaitingForConnectivity = true;
        }
    }

    /// <summary>
    /// Adds copies of part's connections, placed by toTopPart in topPart's space. A part inside a
    /// model that carries connections of its own (as flexible elements' parts do) gives those; a
    /// submodel gives its parts'; a library part gives its model's, read through
    /// ConnectivityLibrary. Returns false when some connectivity was still loading.
    /// </summary>
    bool collectConnectivity(LDrawPart topPart, LDrawPart part, Matrix4x4 toTopPart, List<IConnectivity> conns, List<IConnectivity> studItems, List<IConnectivity> holeItems)
    {
        LDrawModel model = part.Model;
        List<IConnectivity> sources;
        bool isOwnConnection = false;

        if (part != topPart && part.ConnectivityList.Count != 0)
        {
            sources = part.ConnectivityList;
            isOwnConnection = true;
        }
        else if (model == null)
        {
            return true;
        }
        else if (model.IsSubModel)
        {
            bool isLoaded = true;
            foreach (LDrawPart subPart in model.SubLDrawPartsList)
            {
                isLoaded &= collectConnectivity(topPart, subPart, toTopPart * subPart.TransformMatrix, conns, studItems, holeItems);
            }
            return isLoaded;
        }
        else
        {
            if (model.ConnectivityList.Count == 0 && model.FileName != null)
            {
                if (!ConnectivityLibrary.Instance.isConnectivityForModelLoaded(model.FileName))
                {
                    return false;
                }
                List<IConnectivity> library = ConnectivityLibrary.Instance.getConnectivityForName(model.FileName);
                if (library != null)
                {
                    model.ConnectivityList = new List<IConnectivity>(library);
                }
            }
            sources = model.ConnectivityList;
        }

        foreach (IConnectivity source in sources)
        {
            Connectivity copy = copyConnectivity(source);
            if (copy == null)
            {
                continue;
            }
            copy.TransformMatrix = toTopPart * source.TransformMatrix;
            copy.ParentPart = topPart;
            copy.OriginalParentPart = part;
            if (isOwnConnection)
            {
                copy.OriginalConn = source;
            }
            conns.Add(copy);

            if (copy is Stud)
            {
                foreach (MatrixItem item in ((Stud)copy).MatrixItems) studItems.Add(item);
            }
            else if (copy is Hole)
            {
                foreach (MatrixItem item in ((Hole)copy).MatrixItems) holeItems.Add(item);
            }
        }
        return true;
    }

    static Connectivity copyConnectivity(IConnectivity source)
    {
        switch (source.ConnType)
        {
            case PhysicalT.Axle:
                return new Axle((Axle)source);
            case PhysicalT.Ball:
                return new Ball((Ball)source);
            case PhysicalT.Hole:
                return new Hole((Hole)source);
            case PhysicalT.Stud:
                return new Stud((Stud)source);
            case PhysicalT.Fixed:
                return new Fixed((Fixed)source);
            case PhysicalT.Hinge:
                return new Hinge((Hinge)source);
            case PhysicalT.Slider:
                return new Slider((Slider)source);
        }
        return null;
    }

    void updateConnections()
    {
        if (!m_isConnectionDirty)
        {
            return;
        }

        m_connectivityTool.RebuildAll(getPartsInWorld());
        // Parts still loading their connectivity are taken in at the next request.
        m_isConnectionDirty = m_isWaitingForConnectivity;

        if (onUpdated != null)
        {
            onUpdated();
        }
    }

    /// <summary>
    /// True when the two connections can turn about one axis: parallel, and one on the other's
    /// axis line.
    /// </summary>
    public static bool IsRotatiblyConnectedConnection(IConnectivity connA, IConnectivity connB)
    {
        return Instance.m_connectivityTool.IsRotatiblyConnectedConnection(connA, connB);
    }

    public ICollection<IConnectivity> getDirectlyConnectedConnectivities(IConnectivity targetConn)
    {
        updateConnections();
        return m_connectivityTool.getDirectlyConnectedConnectivities(targetConn);
    }

    public ICollection<IConnectivity> getDirectlyConnectedConnectivitiesWithRotatible(IConnectivity targetConn)
    {
        updateConnections();
        return m_connectivityTool.getDirectlyConnectedConnectivitiesWithRotatible(targetConn);
    }

    /// <summary>
    /// The connections joined to targetConn that belong to selected parts.
    /// </summary>
    public ICollection<IConnectivity> getDirectlyConnectedConnectivitiesOfSelectingBricks(IConnectivity targetConn)
    {
        updateConnections();
        ICollection<IConnectivity> connected = m_connectivityTool.getDirectlyConnectedConnectivities(targetConn);
        if (connected == null)
        {
            return null;
        }

        List<IConnectivity> result = new List<IConnectivity>();
        foreach (IConnectivity conn in connected)
        {
            if (SelectionManager.Instance.SelectingList.Contains(conn.ParentPart))
            {
                result.Add(conn);
            }
        }
        return result;
    }

    /// <summary>
    /// Every part joined to part, directly or through others; with limitedParts, only through
    /// and to parts among them.
    /// </summary>
    public ICollection<LDrawPart> getConnectedParts(LDrawPart part, ICollection<LDrawPart> limitedParts = null)
    {
        updateConnections();
        if (limitedParts == null)
        {
            return m_connectivityTool.getConnectedParts(part);
        }

        HashSet<LDrawPart> result = new HashSet<LDrawPart>();
        Queue<LDrawPart> queue = new Queue<LDrawPart>();
        result.Add(part);
        queue.Enqueue(part);
        while (queue.Count != 0)
        {
            ICollection<KeyValuePair<LDrawPart, List<KeyValuePair<IConnectivity, IConnectivity>>>> neighbours;
            if (!m_connectivityTool.partToDirectlyConnectingPartListWithClutchPowerMap.TryGetValue(queue.Dequeue(), out neighbours))
            {
                continue;
            }
            foreach (var kv in neighbours)
            {
                if (limitedParts.Contains(kv.Key) && result.Add(kv.Key))
                {
                    queue.Enqueue(kv.Key);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// The parts that turn together with targetConn's part about targetConn; with limitedParts,
    /// only through and to parts among them, and never through or to excludedParts.
    /// </summary>
    public ICollection<LDrawPart> getConnectedPartsForRotation(IConnectivity targetConn, ICollection<LDrawPart> limitedParts = null, ICollection<LDrawPart> excludedParts = null)
    {
        updateConnections();
        if (limitedParts == null && excludedParts == null)
        {
            return m_connectivityTool.getConnectedPartsForRotation(targetConn);
        }

        LDrawPart firstPart = targetConn.ParentPart;
        HashSet<LDrawPart> result = new HashSet<LDrawPart>();
        Queue<LDrawPart> queue = new Queue<LDrawPart>();
        result.Add(firstPart);
        queue.Enqueue(firstPart);

        while (queue.Count != 0)
        {
            LDrawPart connectedPart = queue.Dequeue();
            List<IConnectivity> conns = new List<IConnectivity>();
            foreach (IConnectivity conn in connectedPart.ConnectivityList)
            {
                // As ConnectivityTool does, the joint being turned is not crossed.
                if (conn.OriginalConn == targetConn.OriginalConn && targetConn.Length == 0)
                {
                    continue;
                }
                conns.Add(conn);
            }
            conns.AddRange(connectedPart.StudMatrixItemList);
            conns.AddRange(connectedPart.HoleMatrixItemList);

            foreach (IConnectivity conn in conns)
            {
                foreach (LDrawPart part in m_connectivityTool.getDirectlyConnectedPartsForRotation(targetConn, conn))
                {
                    if ((limitedParts != null && !limitedParts.Contains(part)) || (excludedParts != null && excludedParts.Contains(part)))
                    {
                        continue;
                    }
                    if (result.Add(part))
                    {
                        queue.Enqueue(part);
                    }
                }
            }
        }

        return result;
    }

    //Snapping

    /// <summary>
    /// Indexes by screen cell the connections of the world's parts that are not selected, unless
    /// the index was built for this view and world already.
    /// </summary>
    void updateScreenIndex(Camera camera)
    {
        Matrix4x4 parentCombined = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
        if (!m_isScreenIndexDirty
            && m_indexedWorldToCamera == camera.worldToCameraMatrix
            && m_indexedProjection == camera.projectionMatrix
            && m_indexedParentCombined == parentCombined
            && m_indexedScreenWidth == Screen.width
            && m_indexedScreenHeight == Screen.height)
        {
            return;
        }
        m_isScreenIndexDirty = false;
        m_indexedWorldToCamera = camera.worldToCameraMatrix;
        m_indexedProjection = camera.projectionMatrix;
        m_indexedParentCombined = parentCombined;
        m_indexedScreenWidth = Screen.width;
        m_indexedScreenHeight = Screen.height;

        m_screenPosInMediumToConnectivityInfoListMap.Clear();
        List<LDrawPart> selectingList = SelectionManager.Instance.SelectingList;
        foreach (LDrawPart part in getPartsInWorld())
        {
            if (part.IsHided || selectingList.Contains(part))
            {
                continue;
            }

            foreach (IConnectivity conn in getConnectionsForSnapping(part.ConnectivityList, part.StudMatrixItemList, part.HoleMatrixItemList))
            {
                conn.updateConnectivityOrientationInfo();
                Vector3 screenPos = camera.WorldToScreenPoint(parentCombined.MultiplyPoint3x4(conn.Position));
                // Behind the camera.
                if (screenPos.z <= 0)
                {
                    continue;
                }

                Vector3 cell = getScreenCell(screenPos, 0, 0);
                HashSet<ConnectivityInfo> infoSet;
                if (!m_screenPosInMediumToConnectivityInfoListMap.TryGetValue(cell, out infoSet))
                {
                    infoSet = new HashSet<ConnectivityInfo>();
                    m_screenPosInMediumToConnectivityInfoListMap.Add(cell, infoSet);
                }
                infoSet.Add(new ConnectivityInfo(conn, screenPos));
            }
        }
        // Parts still loading their connectivity are taken in at the next snapping try.
        m_isScreenIndexDirty = m_isWaitingForConnectivity;
    }

    /// <summary>
    /// The connections that snap: all but the stud and hole fields, whose grid points snap one by
    /// one.
    /// </summary>
    static List<IConnectivity> getConnectionsForSnapping(IEnumerable<IConnectivity> connectivityList, IEnumerable<IConnectivity> studItems, IEnumerable<IConnectivity> holeItems)
    {
        List<IConnectivity> conns = new List<IConnectivity>();
        foreach (IConnectivity conn in connectivityList)
        {
            if (conn.ConnType == PhysicalT.Stud || conn.ConnType == PhysicalT.Hole)
            {
                continue;
            }
            conns.Add(conn);
        }
        if (studItems != null)
        {
            conns.AddRange(studItems);
        }
        if (holeItems != null)
        {
            conns.AddRange(holeItems);
        }
        return conns;
    }

    static Vector3 getScreenCell(Vector3 screenPos, int offsetX, int offsetY)
    {
        return new Vector3(
            (Mathf.Floor(screenPos.x / SCREEN_CELL_SIZE) + offsetX) * SCREEN_CELL_SIZE,
            (Mathf.Floor(screenPos.y / SCREEN_CELL_SIZE) + offsetY) * SCREEN_CELL_SIZE,
            0);
    }

    /// <summary>
    /// A connection's place in the world when its part has partTransform (in the space of the
    /// model being edited).
    /// </summary>
    static Vector3 getPositionForPartTransform(IConnectivity conn, Matrix4x4 partTransform)
    {
        MatrixItem item = conn as MatrixItem;
        if (item != null)
        {
            return partTransform.MultiplyPoint3x4(item.ParentConn.TransformMatrix.MultiplyPoint3x4(item.LocalPosition));
        }
        return partTransform.MultiplyPoint3x4(conn.LocalPosition);
    }

    /// <summary>
    /// Tries conns, whose parts have partTransform, against the indexed world connections near
    /// them on the screen, and keeps the nearest that joins in best (with its screen distance in
    /// bestDistance). Returns true when one was found.
    /// </summary>
    bool findBestConnection(Camera camera, ICollection<IConnectivity> conns, Matrix4x4 partTransform, ref ConnectivityTestResult best, ref float bestDistance)
    {
        Matrix4x4 parentCombined = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
        Quaternion partQuaternion = Matrix4x4Utility.getQuaternionFromTransformMatrix(partTransform);
        bool isFound = false;

        foreach (IConnectivity conn in conns)
        {
            Vector3 screenPos = camera.WorldToScreenPoint(parentCombined.MultiplyPoint3x4(getPositionForPartTransform(conn, partTransform)));

            HashSet<ConnectivityInfo> draggingSet;
            if (!m_draggingPartScreenPosToConnectivityInfoSetMap.TryGetValue(screenPos, out draggingSet))
            {
                draggingSet = new HashSet<ConnectivityInfo>();
                m_draggingPartScreenPosToConnectivityInfoSetMap.Add(screenPos, draggingSet);
            }
            draggingSet.Add(new ConnectivityInfo(conn, screenPos));

            for (int offsetX = -1; offsetX <= 1; offsetX++)
            {
                for (int offsetY = -1; offsetY <= 1; offsetY++)
                {
                    HashSet<ConnectivityInfo> infoSet;
                    if (!m_screenPosInMediumToConnectivityInfoListMap.TryGetValue(getScreenCell(screenPos, offsetX, offsetY), out infoSet))
                    {
                        continue;
                    }

                    foreach (ConnectivityInfo info in infoSet)
                    {
                        float distance = ((Vector2)screenPos - (Vector2)info.screenPosition).magnitude;
                        if (distance >= bestDistance)
                        {
                            continue;
                        }
                        if (!conn.isConnectableWithRotation(partQuaternion, info.connectivity))
                        {
                            continue;
                        }

                        ConnectivityTestResult result = conn.getTransformMatrixForConnection(camera, screenPos.z - info.screenPosition.z, partTransform, info.connectivity);
                        if (result == null || !result.IsSuccess)
                        {
                            continue;
                        }

                        best = result;
                        bestDistance = distance;
                        isFound = true;
                    }
                }
            }
        }

        return isFound;
    }

    /// <summary>
    /// Where the dragged part goes when one of the selection's connections snaps onto a world
    /// connection near it on the screen. The part follows targetPos (the point on the ground,
    /// when isUsing2DPos) or targetPosForOthogonal (the point on the part under the cursor), keeps
    /// its rotation, and then is moved by the nearest join. Returns false, with newTransform the
    /// identity, when snapping is off or nothing joins.
    /// </summary>
    public bool getTransformToSnapIn(out Matrix4x4 newTransform, Camera camera, bool isUsing2DPos, Vector3 targetPosForOthogonal, Vector3 targetPos, LDrawPart draggingBrick)
    {
        newTransform = Matrix4x4.identity;
        m_draggingPartScreenPosToConnectivityInfoSetMap.Clear();

        if (draggingBrick == null || !Preferences.Instance.BelleMexConfig.UseSnapIn)
        {
            return false;
        }

        SelectionManager selectionManager = SelectionManager.Instance;
        Matrix4x4 initialTransform;
        if (!selectionManager.InitialTransformMap.TryGetValue(draggingBrick, out initialTransform))
        {
            initialTransform = draggingBrick.TransformMatrix;
        }
        Matrix4x4 prevTransform;
        if (!selectionManager.DraggingTransformMap.TryGetValue(draggingBrick, out prevTransform))
        {
            prevTransform = initialTransform;
        }

        Matrix4x4 draggingTransform = Matrix4x4.TRS(isUsing2DPos ? targetPos : targetPosForOthogonal,
            Matrix4x4Utility.getQuaternionFromTransformMatrix(prevTransform), Vector3.one);

        updateScreenIndex(camera);

        ConnectivityTestResult best = null;
        float bestDistance = SNAP_DISTANCE_IN_PIXEL;
        Matrix4x4 inverseInitialTransform = initialTransform.inverse;

        foreach (LDrawPart part in selectionManager.SelectingList)
        {
            if (part.ConnectivityList == null)
            {
                continue;
            }

            // Each selected part keeps its place relative to the dragged one.
            Matrix4x4 partInitialTransform;
            if (!selectionManager.InitialTransformMap.TryGetValue(part, out partInitialTransform))
            {
                partInitialTransform = part.TransformMatrix;
            }
            Matrix4x4 partTransform = draggingTransform * (inverseInitialTransform * partInitialTransform);

            findBestConnection(camera, getConnectionsForSnapping(part.ConnectivityList, part.StudMatrixItemList, part.HoleMatrixItemList), partTransform, ref best, ref bestDistance);
        }

        if (best == null)
        {
            return false;
        }

        // The join's change applies to the whole selection, the dragged part included.
        newTransform = best.NewTransform * draggingTransform;
        return true;
    }

    /// <summary>
    /// Snapping of a part inside the active flexible element while one of its masses is dragged:
    /// the part follows the cursor (closestSnapOutInWorld, with the drag's grab offset) and is
    /// moved by the nearest join of FlexibleBrickManager's candidate connections. newTransform is
    /// the part's new transform in the space of the model being edited.
    /// </summary>
    public bool getTransformToSnapInForSubBrick(out Matrix4x4 newTransform, Camera camera, Vector3 closestSnapOutInWorld, LDrawPart subBrick, bool isHit)
    {
        newTransform = Matrix4x4.identity;
        m_draggingPartScreenPosToConnectivityInfoSetMap.Clear();

        LDrawPart flexibleBrick = FlexibleBrickManager.Instance.ActiveFlexibleBrick;
        if (subBrick == null || flexibleBrick == null || !Preferences.Instance.BelleMexConfig.UseSnapIn)
        {
            return false;
        }

        SelectionManager selectionManager = SelectionManager.Instance;
        Matrix4x4 subBrickTransform = flexibleBrick.TransformMatrix * subBrick.TransformMatrix;
        Vector3 position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyPoint3x4(closestSnapOutInWorld)
            + selectionManager.StartBrickPosInWorld - selectionManager.StartHitPosInWorld;
        Matrix4x4 draggingTransform = Matrix4x4.TRS(position, Matrix4x4Utility.getQuaternionFromTransformMatrix(subBrickTransform), Vector3.one);

        updateScreenIndex(camera);

        ConnectivityTestResult best = null;
        float bestDistance = SNAP_DISTANCE_IN_PIXEL;
        if (!findBestConnection(camera, FlexibleBrickManager.Instance.GetConnectivityListForDraggingMass(), draggingTransform, ref best, ref bestDistance))
        {
            return false;
        }

        newTransform = best.NewTransform * draggingTransform;
        return true;
    }
}
