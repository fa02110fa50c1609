/*
 * Keeps a single shared index of which connectivity points of the building's parts can join, and
 * answers neighbour and reachability queries from it. RebuildAll first clears every map. It then
 * puts each part's connectivities into medium-grid cells, sampling lengthened ones along their
 * direction. Every pair in a shared cell that isConnectableWithTransform accepts is linked in both
 * directions in connectionMap, and those links are then grouped per part pair for clutch-power
 * checks. The query methods only read these maps, so they show the state at the last RebuildAll
 * and must run after it. The breadth-first searches are built on the direct-neighbour lookups;
 * their variants stop at hidden parts, avoid a given part, require more link pairs than a clutch
 * power, or leave out joints that turn about a connectivity's axis.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 건물 전체에 대한 부품 연결 관련 정보를 가지고 있는 클래스.
/// <br />Instance는 동시에 하나만 있다고 가정함
/// </summary>
public class ConnectivityTool
{
    /// <summary>
    /// Created lazily by Instance; the lock around creation makes concurrent first calls build one
    /// object.
    /// </summary>
    private static ConnectivityTool _instance = null;
    private static object syncRoot = new System.Object();
    /// <summary>
    /// Tolerances used by IsRotatiblyConnectedConnection. Positions closer than
    /// PRECISION_FLOAT_ZERO count as equal, an absolute dot product above PRECISION_FLOAT_ONE
    /// counts as parallel, and an off-axis distance below PRECISION_Brick_SnapIn counts as lying on
    /// the same axis.
    /// </summary>
    private const float PRECISION_FLOAT_ZERO = 0.02f;
    private const float PRECISION_FLOAT_ONE = 0.98f;
    private const float PRECISION_Brick_SnapIn = 2f;
    /// <summary>
    /// Creates the single instance on first access; the queries still return nothing useful until
    /// RebuildAll has run.
    /// </summary>
    public static ConnectivityTool Instance
    {
        get
        {
            lock(syncRoot)
            {
                if (_instance == null)
                {
                    _instance = new ConnectivityTool();
                }
            }
            return _instance;
        }
    }


    /// <summary>
    /// 어떤 connectivity가 연결될 수 있는지를 가지고 있음
    /// </summary>
    public Dictionary<IConnectivity, HashSet<IConnectivity>> connectionMap = new Dictionary<IConnectivity, HashSet<IConnectivity>>();
    /// <summary>
    /// Spatial index from a medium-grid cell to every connectivity registered there. A point
    /// connectivity occupies one cell, and a lengthened one occupies every cell its sampled span
    /// rounds into. It holds candidates only; connectionMap keeps the pairs that passed
    /// isConnectableWithTransform.
    /// </summary>
    public Dictionary<Vector3, HashSet<IConnectivity>> posInMediumToConnectivitySet = new Dictionary<Vector3, HashSet<IConnectivity>>();
    /// <summary>
    /// Cells covered by each lengthened (Length &gt; 0) entry of a part's ConnectivityList;
    /// updateConnection walks these sets to find candidates.
    /// </summary>
    private Dictionary<IConnectivity, HashSet<Vector3>> connectivityToPosSetInMediumMap = new Dictionary<IConnectivity, HashSet<Vector3>>();
    /// <summary>
    /// Single cell of each point connectivity: the Length-0 entries of ConnectivityList plus every
    /// stud and hole matrix item.
    /// </summary>
    private Dictionary<IConnectivity, Vector3> connectivityToPosInMedium = new Dictionary<IConnectivity, Vector3>();

    /// <summary>
    /// key: 부품A, value: 부품A와 직접 연결되어있는 부품과 그 연결에 쓰인 connectivity 쌍 목록.
    /// connectivity 쌍의 개수가 clutch power보다 크면 연결된 것으로 본다.
    /// </summary>
    public Dictionary<LDrawPart, ICollection<KeyValuePair<LDrawPart, List<KeyValuePair<IConnectivity, IConnectivity>>>>> partToDirectlyConnectingPartListWithClutchPowerMap = new Dictionary<LDrawPart, ICollection<KeyValuePair<LDrawPart, List<KeyValuePair<IConnectivity, IConnectivity>>>>>();
    

    /// <summary>
    /// 모든 부품의 연결 정보를 다시 구성
    /// </summary>
    public void RebuildAll(List<LDrawPart> partList)
    {
        // Clearing first drops links to parts that are no longer in the list; every map is rebuilt
        // from scratch.
        clear();
        // Phase one: each part registers its positions and then links to parts already registered.
        // A part registered later links back to the earlier ones, and because connectionMap
        // records both directions, the map is complete once this loop ends.
        foreach(LDrawPart partItem in partList)
        {
            updateConnectivityPosMapNConnections(partItem);
        }

        Dictionary<LDrawPart, List<KeyValuePair<IConnectivity, IConnectivity>>> connectionInfoDic;

        ICollection<KeyValuePair<LDrawPart, IConnectivity>> connectingParts;
        List<KeyValuePair<IConnectivity, IConnectivity>> connectionInfoList;

        LDrawPart part;
        // Phase two groups each part's links by partner part. The value is a list of (own
        // connectivity, partner connectivity) pairs, and its Count is what
        // getConnectedPartsWithClutchPower compares with the clutch power. For example, if three
        // of this part's studs each link to one hole of part B, the entry for B holds three pairs.
        for (int i = 0; i < partList.Count; i++)
        {
            part = partList[i];
            connectionInfoDic = new Dictionary<LDrawPart, List<KeyValuePair<IConnectivity, IConnectivity>>>();
            foreach (IConnectivity conn in part.ConnectivityList)
            {
                // Stud and Hole entries of ConnectivityList are never registered, so they have no
                // links. Rail and Slider entries are linked in connectionMap but are not counted
                // in these pair lists.
                if (conn.ConnType == PhysicalT.Stud || conn.ConnType == PhysicalT.Hole || conn.ConnType == PhysicalT.Rail || conn.ConnType == PhysicalT.Slider)
                {
                    continue;
                }

                connectingParts = getDirectlyConnectedPartsWithConnectivity(conn);
                foreach (var kv in connectingParts)
                {
                    if (connectionInfoDic.TryGetValue(kv.Key, out connectionInfoList) == false)
                    {
                        connectionInfoList = new List<KeyValuePair<IConnectivity, IConnectivity>>();
                        connectionInfoDic.Add(kv.Key, connectionInfoList);
                    }
                    connectionInfoList.Add(new KeyValuePair<IConnectivity, IConnectivity>(conn, kv.Value));
                }
            }

            // Stud and hole matrix items add to the same per-partner lists, so a part pair joined
            // through several kinds of connectivity gets all its pairs in one list.
            foreach (IConnectivity conn in part.StudMatrixItemList)
            {
                connectingParts = getDirectlyConnectedPartsWithConnectivity(conn);
                foreach (var kv in connectingParts)
                {
                    if (connectionInfoDic.TryGetValue(kv.Key, out connectionInfoList) == false)
                    {
                        connectionInfoList = new List<KeyValuePair<IConnectivity, IConnectivity>>();
                        connectionInfoDic.Add(kv.Key, connectionInfoList);
                    }
                    connectionInfoList.Add(new KeyValuePair<IConnectivity, IConnectivity>(conn, kv.Value));
                }
            }

            foreach (IConnectivity conn in part.HoleMatrixItemList)
            {
                connectingParts = getDirectlyConnectedPartsWithConnectivity(conn);
                foreach (var kv in connectingParts)
                {
                    if (connectionInfoDic.TryGetValue(kv.Key, out connectionInfoList) == false)
                    {
                        connectionInfoList = new List<KeyValuePair<IConnectivity, IConnectivity>>();
                        connectionInfoDic.Add(kv.Key, connectionInfoList);
                    }
                    connectionInfoList.Add(new KeyValuePair<IConnectivity, IConnectivity>(conn, kv.Value));
                }
            }

            // Add throws if the same part appears twice in partList, so the list must hold each
            // part once.
            partToDirectlyConnectingPartListWithClutchPowerMap.Add(part, connectionInfoDic);
        }
    }

    /// <summary>
    /// initialization
    /// </summary>
    public void clear()
    {
        // Empties all five maps. Until RebuildAll runs again, getDirectlyConnectedConnectivities
        // returns null and the other lookups return empty results.
        connectionMap.Clear();
        posInMediumToConnectivitySet.Clear();
        connectivityToPosSetInMediumMap.Clear();
        connectivityToPosInMedium.Clear();
        partToDirectlyConnectingPartListWithClutchPowerMap.Clear();
    }

    /// <summary>
    /// pos가 갱신되었을 때 pos map 업데이트
    /// </summary>
    private void updateConnectivityPosMapNConnections(LDrawPart part)
    {
        // All of this part's positions are registered before any of its links are made. Only
        // connectivities already in posInMediumToConnectivitySet, that is this part's and those of
        // earlier parts, can be found as candidates.
        Vector3 roundUpedPosInMedium;
        HashSet<Vector3> posSetInMedium;
        HashSet<IConnectivity> connectivitySet;

        #region update pos map
        // update pos map
        if (part.ConnectivityList != null)
        {
            // The foreach casts each entry to Connectivity, so any ConnectivityList item of
            // another type throws InvalidCastException. Stud and Hole entries are not registered
            // here.
            foreach (Connectivity conn in part.ConnectivityList)
            {
                if (conn.ConnType == PhysicalT.Stud || conn.ConnType == PhysicalT.Hole)
                {
                    continue;
                }

                // Orientation info is updated before Position, Length and DirectionVector are read
                // for the grid lookup.
                conn.updateConnectivityOrientationInfo();
                // A zero-length connectivity is a single point. It is snapped to one medium cell
                // and stored in connectivityToPosInMedium so that updateConnection can find that
                // cell again.
                if (conn.Length == 0)
                {
                    roundUpedPosInMedium = Extenstions.RoundToGridUnit(GridType.Medium, conn.Position);
                    connectivityToPosInMedium[conn] = roundUpedPosInMedium;

                    if (posInMediumToConnectivitySet.TryGetValue(roundUpedPosInMedium, out connectivitySet) == false)
                    {
                        connectivitySet = new HashSet<IConnectivity>();
                        posInMediumToConnectivitySet.Add(roundUpedPosInMedium, connectivitySet);
                    }
                    connectivitySet.Add(conn);
                }
                else
                {
                    // A lengthened connectivity is sampled along its span at fine steps, and each
                    // sample is snapped to the medium grid. Samples that land in the same cell
                    // collapse into one entry because both targets are sets.
                    posSetInMedium = getPosListForAxleNSlider(conn, true);
                    foreach (Vector3 pos in posSetInMedium)
                    {
                        roundUpedPosInMedium = Extenstions.RoundToGridUnit(GridType.Medium, pos);

                        if (posInMediumToConnectivitySet.TryGetValue(roundUpedPosInMedium, out connectivitySet) == false)
                        {
                            connectivitySet = new HashSet<IConnectivity>();
                            posInMediumToConnectivitySet.Add(roundUpedPosInMedium, connectivitySet);
                        }
                        connectivitySet.Add(conn);

                        /// update CONNECTIVITY POS SET IN MEDIUM MAP
                        HashSet<Vector3> connectivityRelatedPosInMediumSet;
                        if (connectivityToPosSetInMediumMap.TryGetValue(conn, out connectivityRelatedPosInMediumSet) == false)
                        {
                            connectivityRelatedPosInMediumSet = new HashSet<Vector3>();
                            connectivityToPosSetInMediumMap.Add(conn, connectivityRelatedPosInMediumSet);
                        }
                        connectivityRelatedPosInMediumSet.Add(roundUpedPosInMedium);
                    }
                }
            }
        }
        // Every stud and hole matrix item is registered as a point in one medium cell.
        if (part.StudMatrixItemList != null)
        {
            foreach (IConnectivity conn in part.StudMatrixItemList)
            {
                conn.updateConnectivityOrientationInfo();
                roundUpedPosInMedium = Extenstions.RoundToGridUnit(GridType.Medium, conn.Position);
                connectivityToPosInMedium[conn] = roundUpedPosInMedium;

                if (posInMediumToConnectivitySet.TryGetValue(roundUpedPosInMedium, out connectivitySet) == false)
                {
                    connectivitySet = new HashSet<IConnectivity>();
                    posInMediumToConnectivitySet.Add(roundUpedPosInMedium, connectivitySet);
                }
                connectivitySet.Add(conn);
            }
        }

        if (part.HoleMatrixItemList != null)
        {
            foreach (IConnectivity conn in part.HoleMatrixItemList)
            {
                conn.updateConnectivityOrientationInfo();
                roundUpedPosInMedium = Extenstions.RoundToGridUnit(GridType.Medium, conn.Position);
                connectivityToPosInMedium[conn] = roundUpedPosInMedium;

                if (posInMediumToConnectivitySet.TryGetValue(roundUpedPosInMedium, out connectivitySet) == false)
                {
                    connectivitySet = new HashSet<IConnectivity>();
                    posInMediumToConnectivitySet.Add(roundUpedPosInMedium, connectivitySet);
                }
                connectivitySet.Add(conn);
            }
        }
#endregion

        #region update connections
        // update connections
        if (part.ConnectivityList != null)
        {
            // Links are built with the same type filter as registration, so every connectivity
            // linked here has stored cells to search.
            foreach (Connectivity conn in part.ConnectivityList)
            {
                if (conn.ConnType == PhysicalT.Stud || conn.ConnType == PhysicalT.Hole)
                {
                    continue;
                }

                updateConnection(conn);
            }
        }
        if (part.StudMatrixItemList != null)
        {
            foreach (IConnectivity conn in part.StudMatrixItemList)
            {
                updateConnection(conn);
            }
        }

        if (part.HoleMatrixItemList != null)
        {
            foreach (IConnectivity conn in part.HoleMatrixItemList)
            {
                updateConnection(conn);
            }
        }

        #endregion
    }

    /// <summary>
    /// pos가 같은 요소끼리 connection의 가능성을 갖는다.
    /// </summary>
    private void updateConnection(IConnectivity conn)
    {
        // temp_connSet is created on the first accepted candidate. A connectivity with no partner
        // gets no connectionMap entry of its own unless another connectivity later links to it.
        HashSet<IConnectivity> temp_connSet = null;
        HashSet<IConnectivity> another_temp_connSet = null;
        HashSet<Vector3> connectivityRelatedPosInMediumSet;
        // A point connectivity searches its one cell; a lengthened one searches every cell in its
        // span.
        if (conn.Length == 0)
        {
            Vector3 roundUpedPosInMedium;
            // Returns without linking when the connectivity has no stored cell.
            if (connectivityToPosInMedium.TryGetValue(conn, out roundUpedPosInMedium) == false)
            {
                return;
            }

            // for connection
            foreach (IConnectivity possiblyConnectedConn in posInMediumToConnectivitySet[roundUpedPosInMedium])
            {
                // Candidates on the same part are skipped, including conn itself, which sits in
                // its own cell; so a part never links to itself.
                if (possiblyConnectedConn.ParentPart == conn.ParentPart)
                {
                    continue;
                }

                // Sharing a cell only makes a candidate; isConnectableWithTransform decides.
                // Accepted pairs are written both ways, so if A is in B's set, B is in A's set.
                if (conn.isConnectableWithTransform(possiblyConnectedConn))
                {
                    if (temp_connSet == null)
                    {
                        temp_connSet = new HashSet<IConnectivity>();
                        connectionMap.Add(conn, temp_connSet);
                    }
                    temp_connSet.Add(possiblyConnectedConn);

                    if (connectionMap.TryGetValue(possiblyConnectedConn, out another_temp_connSet) == false)
                    {
                        another_temp_connSet = new HashSet<IConnectivity>();
                        connectionMap.Add(possiblyConnectedConn, another_temp_connSet);
                    }
                    another_temp_connSet.Add(conn);
                }
            }
        }
        else
        {
            // A lengthened connectivity with no sampled cells is left unlinked.
            if (connectivityToPosSetInMediumMap.TryGetValue(conn, out connectivityRelatedPosInMediumSet))
            {
                foreach (Vector3 posInMedium in connectivityRelatedPosInMediumSet)
                {
                    // for connection
                    foreach (IConnectivity possiblyConnectedConn in posInMediumToConnectivitySet[posInMedium])
                    {
                        if (possiblyConnectedConn.ParentPart == conn.ParentPart)
                        {
                            continue;
                        }

                        if (conn.isConnectableWithTransform(possiblyConnectedConn))
                        {
                            if (temp_connSet == null)
                            {
                                temp_connSet = new HashSet<IConnectivity>();
                                connectionMap.Add(conn, temp_connSet);
                            }
                            temp_connSet.Add(possiblyConnectedConn);

                            if (connectionMap.TryGetValue(possiblyConnectedConn, out another_temp_connSet) == false)
                            {
                                another_temp_connSet = new HashSet<IConnectivity>();
                                connectionMap.Add(possiblyConnectedConn, another_temp_connSet);
                            }
                            another_temp_connSet.Add(conn);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Samples a lengthened connectivity, starting at Position and moving backwards along
    /// DirectionVector one grid step at a time while the distance walked is under Length; it then
    /// adds the far end exactly. With a unit DirectionVector, a step of 1 and Length 2.5, samples
    /// lie at distances 0, 1 and 2, plus the end at 2.5. isUsingFine selects the fine grid step
    /// instead of the medium one; the points are not rounded here.
    /// </summary>
    private HashSet<Vector3> getPosListForAxleNSlider(IConnectivity conn, bool isUsingFine = false)
    {
        GridType snap = GridType.Medium;
        if (isUsingFine)
            snap = GridType.Fine;

        HashSet<Vector3> posSet = new HashSet<Vector3>();

        Vector3 position = conn.Position;
        // Distance is measured from Position, so the loop runs about Length divided by the step
        // size times. When the end lands exactly on a step, the final Add repeats the last sample
        // and the set absorbs it.
        while ((position - conn.Position).magnitude < conn.Length)
        {
            posSet.Add(position);
            position -= snap.UnitValue().magnitude * conn.DirectionVector;
        }
        posSet.Add(conn.Position - conn.DirectionVector * conn.Length);

        return posSet;
    }


    /// <summary>
    /// 직접 연결된 모든 connectivity 리스트 반환
    /// </summary>
    public ICollection<IConnectivity> getDirectlyConnectedConnectivities(IConnectivity targetConn)
    {
        HashSet<IConnectivity> connectingConnSet;

        // TryGetValue leaves the out value null on a miss, so this returns null for a connectivity
        // with no links. On a hit it returns the set held in connectionMap itself, so a caller
        // that changes it changes the map.
        connectionMap.TryGetValue(targetConn, out connectingConnSet);

        return connectingConnSet;
    }

    /// <summary>
    /// 직접 연결된 parts 반환
    /// key: connecting 부품
    /// value: 연결되어진 위치 목록
    /// 연결 여부만 중요한 게 아니라 어디서 연결되어진지도 리턴 값에 포함되어있음
    /// </summary>
    public void getDirectlyConnectedPartsWithConnectionPoints(LDrawPart part, out Dictionary<LDrawPart, List<Vector3>> connectingInfoDic)
    {
        // Each partner part gets a list of the positions of this part's studs and holes that link
        // to it. A stud linked to several partners adds its position to each partner's list. Only
        // matrix items are examined, not ConnectivityList.
        connectingInfoDic = new Dictionary<LDrawPart, List<Vector3>>();

        ICollection<LDrawPart> connectingParts;
        List<Vector3> connctionPoints = null;
        foreach (IConnectivity stud in part.StudMatrixItemList)
        {
            connectingParts = getDirectlyConnectedParts(stud);
            foreach (LDrawPart connectingPart in connectingParts)
            {
                if (connectingInfoDic.TryGetValue(connectingPart, out connctionPoints) == false)
                {
                    connctionPoints = new List<Vector3>();
                    connectingInfoDic.Add(connectingPart, connctionPoints);
                }
                connectingInfoDic[connectingPart].Add(stud.Position);
            }
        }

        foreach (IConnectivity hole in part.HoleMatrixItemList)
        {
            connectingParts = getDirectlyConnectedParts(hole);
            foreach (LDrawPart connectingPart in connectingParts)
            {
                if (connectingInfoDic.TryGetValue(connectingPart, out connctionPoints) == false)
                {
                    connctionPoints = new List<Vector3>();
                    connectingInfoDic.Add(connectingPart, connctionPoints);
                }
                connectingInfoDic[connectingPart].Add(hole.Position);
            }
        }
    }

    /// <summary>
    /// Sorts partner parts by direction. Every ConnectivityList neighbour goes to upwardList. A
    /// stud goes to downwardList when its direction points against world up, and a hole when its
    /// direction points against world down; the sign flips when isCameraInverted is true. The lists
    /// are not deduplicated, so a part reached through several connectivities appears several
    /// times.
    /// </summary>
    public void getDirectlyConnectedParts(LDrawPart part, bool isCameraInverted, out List<LDrawPart> upwardList, out List<LDrawPart> downwardList)
    {
        upwardList = new List<LDrawPart>();
        downwardList = new List<LDrawPart>();
        ICollection<LDrawPart> connectingParts;
        foreach (IConnectivity conn in part.ConnectivityList)
        {
            connectingParts = getDirectlyConnectedParts(conn);
            foreach (LDrawPart connectingPart in connectingParts)
            {
                // ConnectivityList neighbours count as upward without any direction test.
                upwardList.Add(connectingPart);
            }
        }

        List<LDrawPart> tempList;
        foreach (IConnectivity stud in part.StudMatrixItemList)
        {
            // Example: a stud facing (0,-1,0) gives dot -1, so its partners go down. With
            // isCameraInverted the product is +1 and they go up. A dot of exactly 0 counts as up.
            if (Vector3.Dot(stud.DirectionVector, Vector3.up) * (isCameraInverted ? -1 : 1) < 0)
            {
                tempList = downwardList;
            }
            else
            {
                tempList = upwardList;
            }

            connectingParts = getDirectlyConnectedParts(stud);
            foreach (LDrawPart connectingPart in connectingParts)
            {
                tempList.Add(connectingPart);
            }

        }
        foreach (IConnectivity hole in part.HoleMatrixItemList)
        {
            if (Vector3.Dot(hole.DirectionVector, Vector3.down) * (isCameraInverted ? -1 : 1) < 0)
            {
                tempList = downwardList;
            }
            else
            {
                tempList = upwardList;
            }

            connectingParts = getDirectlyConnectedParts(hole);
            foreach (LDrawPart connectingPart in connectingParts)
            {
                tempList.Add(connectingPart);
            }
        }

    }

    /// <summary>
    /// Uses the same direction test as the overload above, but keeps only the upward side, and a
    /// HashSet removes repeats.
    /// </summary>
    public ICollection<LDrawPart> getDirectlyConnectedPartsWithOnlyUpward(LDrawPart part, bool isCameraInverted)
    {
        HashSet<LDrawPart> hashSet = new HashSet<LDrawPart>();
        ICollection<LDrawPart> connectingParts;
        foreach (IConnectivity conn in part.ConnectivityList)
        {
            connectingParts = getDirectlyConnectedParts(conn);
            foreach (LDrawPart connectingPart in connectingParts)
            {
                hashSet.Add(connectingPart);
            }
        }

        foreach (IConnectivity stud in part.StudMatrixItemList)
        {
            if (Vector3.Dot(stud.DirectionVector, Vector3.up) * (isCameraInverted ? -1 : 1) < 0)
            {
                continue;
            }

            connectingParts = getDirectlyConnectedParts(stud);
            foreach (LDrawPart connectingPart in connectingParts)
            {
                hashSet.Add(connectingPart);
            }

        }
        foreach (IConnectivity hole in part.HoleMatrixItemList)
        {
            if (Vector3.Dot(hole.DirectionVector, Vector3.down) * (isCameraInverted ? -1 : 1) < 0)
            {
                continue;
            }

            connectingParts = getDirectlyConnectedParts(hole);
            foreach (LDrawPart connectingPart in connectingParts)
            {
                hashSet.Add(connectingPart);
            }
        }

        return hashSet;
    }


    /// <summary>
    /// 직접 연결된 모든 parts 리스트 반환
    /// </summary>
    public ICollection<LDrawPart> getDirectlyConnectedParts(IConnectivity targetConn)
    {
        // Never returns null: a connectivity with no links gives an empty set. Several partner
        // connectivities on one part collapse into one entry.
        HashSet<LDrawPart> connectingPartSet = new HashSet<LDrawPart>();

        ICollection<IConnectivity> connectingConnectivities = getDirectlyConnectedConnectivities(targetConn);
        if (connectingConnectivities == null)
        {
            return connectingPartSet;
        }

        foreach (IConnectivity conn in connectingConnectivities)
        {
            connectingPartSet.Add(conn.ParentPart);
        }

        return connectingPartSet;
    }

    /// <summary>
    /// 직접 연결된 모든 parts 리스트를 connectivity 각각에 대해 리턴
    /// </summary>
    public ICollection<KeyValuePair<LDrawPart, IConnectivity>> getDirectlyConnectedPartsWithConnectivity(LDrawPart targetPart)
    {
        // Stud and Hole entries of ConnectivityList are skipped because they were never
        // registered; studs and holes come from the matrix lists. Identical (part, connectivity)
        // pairs are stored once.
        HashSet<KeyValuePair<LDrawPart, IConnectivity>> connectingPartSet = new HashSet<KeyValuePair<LDrawPart, IConnectivity>>();
        foreach (IConnectivity conn in targetPart.ConnectivityList)
        {
            if (conn.ConnType == PhysicalT.Stud || conn.ConnType == PhysicalT.Hole)
            {
                continue;
            }

            ICollection<IConnectivity> connectingConnectivities = getDirectlyConnectedConnectivities(conn);
            if (connectingConnectivities != null)
            {
                foreach (IConnectivity connectingConn in connectingConnectivities)
                {
                    connectingPartSet.Add(new KeyValuePair<LDrawPart, IConnectivity>(connectingConn.ParentPart, connectingConn));
                }
            }
        }

        foreach (IConnectivity conn in targetPart.StudMatrixItemList)
        {
            ICollection<IConnectivity> connectingConnectivities = getDirectlyConnectedConnectivities(conn);
            if (connectingConnectivities != null)
            {
                foreach (IConnectivity connectingConn in connectingConnectivities)
                {
                    connectingPartSet.Add(new KeyValuePair<LDrawPart, IConnectivity>(connectingConn.ParentPart, connectingConn));
                }
            }
        }

        foreach (IConnectivity conn in targetPart.HoleMatrixItemList)
        {
            ICollection<IConnectivity> connectingConnectivities = getDirectlyConnectedConnectivities(conn);
            if (connectingConnectivities != null)
            {
                foreach (IConnectivity connectingConn in connectingConnectivities)
                {
                    connectingPartSet.Add(new KeyValuePair<LDrawPart, IConnectivity>(connectingConn.ParentPart, connectingConn));
                }
            }
        }

        return connectingPartSet;
    }

    /// <summary>
    /// direct하게 연결된 connectivities 리턴
    /// </summary>
    public ICollection<KeyValuePair<LDrawPart, IConnectivity>> getDirectlyConnectedPartsWithConnectivity(IConnectivity targetConn)
    {
        // Unlike getDirectlyConnectedConnectivities, a connectivity with no links yields an empty
        // set rather than null.
        HashSet<KeyValuePair<LDrawPart, IConnectivity>> connectingPartSet = new HashSet<KeyValuePair<LDrawPart, IConnectivity>>();

        ICollection<IConnectivity> connectingConnectivities = getDirectlyConnectedConnectivities(targetConn);
        if (connectingConnectivities == null)
        {
            return connectingPartSet;
        }
        foreach (IConnectivity conn in connectingConnectivities)
        {
            connectingPartSet.Add(new KeyValuePair<LDrawPart, IConnectivity>(conn.ParentPart, conn));
        }

        return connectingPartSet;
    }

    /// <summary>
    /// rotation link까지 포함한 direct한 연결을 connectivity 단위까지 리턴 + rotation(회전가능)에 대한 처리
    /// </summary>
    public ICollection<IConnectivity> getDirectlyConnectedConnectivitiesWithRotatible(IConnectivity targetConn)
    {
        // Returns null when targetConn has no links. A neighbour is dropped when it and targetConn
        // are both cross-type axles. targetConn is cast to Axle whenever the neighbour is an axle,
        // so in that case it must be one.
        HashSet<IConnectivity> connSet;
        HashSet<IConnectivity> resultSet = new HashSet<IConnectivity>();

        if (connectionMap.TryGetValue(targetConn, out connSet) == false)
        {
            return null;
        }

        foreach (IConnectivity conn in connSet)
        {
            /// axle-axle(cross)만 hole-axle-round형의 어셈블리가 회전하도록 하는 패치를 적용함. 나머지는 한쪽이 멈춤. 왜 이런지 원인을 파악했으나 배보다 배꼽이 커서 여기서 땜빵.

            if (conn.ConnType == PhysicalT.Axle && ((Axle)targetConn).IsCrossType && ((Axle)conn).IsCrossType)
            {
                continue;
            }

            resultSet.Add(conn);
        }

        return resultSet;
    }

    
    /// <summary>
    /// 회전 가능하게 연결된 connectivity를 제외한 직접 연결 connectivity 리스트 반환
    /// </summary>
    public ICollection<IConnectivity> getDirectlyConnectedConnectivitiesForRotation(IConnectivity originalConn, IConnectivity targetConn)
    {
        // Returns null when targetConn has no links, and targetConn itself is never returned. A
        // neighbour is dropped when it lies on originalConn's axis and is either an axle (unless
        // both axles are cross-type) or a stud, hole, ball or hinge. This keeps searches from
        // crossing the joint that turns about that axis. Other neighbours are always kept.
        HashSet<IConnectivity> connSet;
        HashSet<IConnectivity> resultSet = new HashSet<IConnectivity>();
        if (connectionMap.TryGetValue(targetConn, out connSet) == false)
        {
            return null;
        }

        foreach (IConnectivity conn in connSet)
        {
            if (conn == targetConn)
            {
                continue;
            }

            if (conn.ConnType == PhysicalT.Axle)
            {
                // Between two cross-type axles the link is kept whatever the alignment; any other
                // axle pair is tested for rotation.
                if (((Axle)targetConn).IsCrossType == false || ((Axle)conn).IsCrossType == false)
                {
                    if (IsRotatiblyConnectedConnection(originalConn, conn))
                    {
                        continue;
                    }
                }
            }
            else if (conn.ConnType == PhysicalT.Stud || conn.ConnType == PhysicalT.Hole || conn.ConnType == PhysicalT.Ball || conn.ConnType == PhysicalT.Hinge)
            {
                if (IsRotatiblyConnectedConnection(originalConn, conn))
                {
                    continue;
                }
            }
            resultSet.Add(conn);
        }

        return resultSet;
    }



    /// <summary>
    /// 두 connectivity가 같은 축 위에서 회전 가능하게 연결되어 있는지 판단
    /// </summary>
    public bool IsRotatiblyConnectedConnection(IConnectivity connA, IConnectivity connB)
    {
        /// dot product를 정확히 계산하는 것으로는 동일 방향 판단이 불가능하다. 따라서 Mathf.Abs()를 사용한다.
        if (Mathf.Abs(Vector3.Dot(connA.DirectionVector, connB.DirectionVector)) > PRECISION_FLOAT_ONE)
        {
            Vector3 displacement = connA.Position - connB.Position;
            // Positions closer than 0.02 count as on the same axis without the distance test.
            if (displacement.magnitude < PRECISION_FLOAT_ZERO)
            {
                return true;
            }
            // This is the off-axis distance of connB from the line through connA. With a unit
            // direction it is sqrt(|d|² - (d·dir)²). For d = (1,0,5) and dir = (0,0,1) that is
            // sqrt(26 - 25) = 1, which is under 2, so the result is true; for d = (3,0,1) it is
            // sqrt(10 - 1) = 3, so false. Abs stops rounding from producing the square root of a
            // small negative number.
            if (Mathf.Sqrt(Mathf.Abs(displacement.sqrMagnitude - Mathf.Pow(Vector3.Dot(displacement, connA.DirectionVector), 2))) < PRECISION_Brick_SnapIn)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// 회전 가능하게 연결된 connectivity를 제외한 직접 연결 parts 리스트 반환
    /// </summary>
    public ICollection<LDrawPart> getDirectlyConnectedPartsForRotation(IConnectivity originalConn, IConnectivity targetConn)
    {
        // Returns an empty set instead of null when targetConn has no links.
        HashSet<LDrawPart> connectingPartSet = new HashSet<LDrawPart>();

        ICollection<IConnectivity> connectingConnectivities = getDirectlyConnectedConnectivitiesForRotation(originalConn, targetConn);
        if (connectingConnectivities == null)
        {
            return connectingPartSet;
        }

        foreach (IConnectivity conn in connectingConnectivities)
        {
            connectingPartSet.Add(conn.ParentPart);
        }

        return connectingPartSet;
    }

    /// <summary>
    /// clutch power보다 많은 connectivity 쌍으로 연결된 모든 parts 리스트 반환
    /// </summary>
    public ICollection<LDrawPart> getConnectedPartsWithClutchPower(LDrawPart targetPart, int clutchPower)
    {
        // Breadth-first search over the per-part pair lists built by RebuildAll; an edge is
        // followed only when its pair count exceeds clutchPower. With clutchPower 2, a partner
        // joined by three pairs is followed and one joined by two is not. The starting part is
        // always in the result, even when it has no entry in the map.
        ICollection<KeyValuePair<LDrawPart, List<KeyValuePair<IConnectivity, IConnectivity>>>> directlyConnectedPartToConnectivityList;
        List<LDrawPart> representativePartList = new List<LDrawPart>();
        HashSet<LDrawPart> connectedPartSet = new HashSet<LDrawPart>();

        representativePartList.Add(targetPart);
        while (representativePartList.Count != 0)
        {
            targetPart = representativePartList[0];
            representativePartList.RemoveAt(0);
            // A part can be queued more than once before it is visited; this check turns the
            // repeat into a no-op.
            if (connectedPartSet.Contains(targetPart))
            {
                continue;
            }
            connectedPartSet.Add(targetPart);
            if (partToDirectlyConnectingPartListWithClutchPowerMap.TryGetValue(targetPart, out directlyConnectedPartToConnectivityList))
            {
                foreach (KeyValuePair<LDrawPart, List<KeyValuePair<IConnectivity, IConnectivity>>> kv in directlyConnectedPartToConnectivityList)
                {
                    if (connectedPartSet.Contains(kv.Key))
                    {
                        continue;
                    }
                    // The comparison is strictly greater, so a count equal to clutchPower does not
                    // connect.
                    if (kv.Value.Count > clutchPower)
                    {
                        representativePartList.Add(kv.Key);
                    }
                }
            }
        }
        return connectedPartSet;
    }

    /// <summary>
    /// Clutch power 0 follows every partner with at least one pair.
    /// </summary>
    public ICollection<LDrawPart> getConnectedParts(LDrawPart targetPart)
    {
        return getConnectedPartsWithClutchPower(targetPart, 0);
    }


    /// <summary>
    /// 연결된 모든 parts 리스트 반환. rotation을 위한 변종
    /// </summary>
    public ICollection<LDrawPart> getConnectedPartsForRotation(IConnectivity targetConn)
    {
        // Breadth-first search from targetConn's own part that expands through
        // getDirectlyConnectedPartsForRotation. Parts joined only through links that turn about
        // targetConn's axis are therefore not reached.
        LDrawPart firstPart = targetConn.ParentPart;
        HashSet<LDrawPart> result = new HashSet<LDrawPart>();
        Queue<LDrawPart> bQueue = new Queue<LDrawPart>();
        bQueue.Enqueue(firstPart);

        /// 2. bfs 과정
        while (bQueue.Count != 0)
        {
            LDrawPart connectedPart = bQueue.Dequeue();
            result.Add(connectedPart);

            ICollection<LDrawPart> directConnectedParts;

            foreach (IConnectivity conn in connectedPart.ConnectivityList)
            {
                // For a point targetConn, a connectivity that shares its OriginalConn is not
                // expanded, so the joint at targetConn itself is not followed.
                if (conn.OriginalConn == targetConn.OriginalConn && targetConn.Length == 0)
                {
                    continue;
                }

                directConnectedParts = getDirectlyConnectedPartsForRotation(targetConn, conn);

                if (directConnectedParts == null)
                {
                    continue;
                }

                if (directConnectedParts.Count == 0)
                {
                    continue;
                }

                foreach (LDrawPart part in directConnectedParts)
                {
                    // firstPart is never queued again; it is already in result from the first
                    // iteration.
                    if (firstPart == part)
                    {
                        continue;
                    }

                    // Checking both result and the queue keeps each part queued at most once.
                    // Queue.Contains is a linear scan, so large assemblies cost more.
                    if (result.Contains(part) == false && bQueue.Contains(part) == false)
                    {
                        bQueue.Enqueue(part);
                    }
                }
            }

            // Stud and hole matrix items are expanded with the same rotation filter.
            foreach (IConnectivity conn in connectedPart.StudMatrixItemList)
            {
                directConnectedParts = getDirectlyConnectedPartsForRotation(targetConn, conn);

                if (directConnectedParts == null)
                {
                    continue;
                }

                if (directConnectedParts.Count == 0)
                {
                    continue;
                }

                foreach (LDrawPart part in directConnectedParts)
                {
                    if (firstPart == part)
                    {
                        continue;
                    }

                    if (result.Contains(part) == false && bQueue.Contains(part) == false)
                    {
                        bQueue.Enqueue(part);
                    }
                }
            }

            foreach (IConnectivity conn in connectedPart.HoleMatrixItemList)
            {
                directConnectedParts = getDirectlyConnectedPartsForRotation(targetConn, conn);

                if (directConnectedParts == null)
                {
                    continue;
                }

                if (directConnectedParts.Count == 0)
                {
                    continue;
                }

                foreach (LDrawPart part in directConnectedParts)
                {
                    if (firstPart == part)
                    {
                        continue;
                    }

                    if (result.Contains(part) == false && bQueue.Contains(part) == false)
                    {
                        bQueue.Enqueue(part);
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Breadth-first search seeded with targetConn's partner parts, not its own part; that part is
    /// in the result only if the search reaches it again. Hidden parts are neither added nor
    /// expanded, so they cut the search.
    /// </summary>
    public ICollection<LDrawPart> getConnectedParts(IConnectivity targetConn)
    {       
        // Only the keys matter; every value is true.
        Dictionary<LDrawPart, bool> result = new Dictionary<LDrawPart, bool>();
        Queue<LDrawPart> bQueue = new Queue<LDrawPart>();
        ICollection<LDrawPart> directConnectedParts = getDirectlyConnectedParts(targetConn);

        /// 1. 지정 connectivity의 본체를 큐에 넣는 과정
        foreach (LDrawPart part in directConnectedParts)
        {
            bQueue.Enqueue(part);
        }

        /// 2. bfs 과정
        while (bQueue.Count != 0)
        {
            LDrawPart connectedPart = bQueue.Dequeue();
            // A hidden part is dropped after it is dequeued, so nothing behind it is reached
            // through it.
            if (connectedPart.IsHided)
            {
                continue;
            }

            result[connectedPart] = true;

            foreach (IConnectivity conn in connectedPart.ConnectivityList)
            {
                // Stud and Hole entries of ConnectivityList have no links; studs and holes are
                // reached through the matrix lists below.
                if (conn.ConnType == PhysicalT.Stud || conn.ConnType == PhysicalT.Hole)
                {
                    continue;
                }

                directConnectedParts = getDirectlyConnectedParts(conn);

                if (directConnectedParts == null)
                {
                    continue;
                }

                foreach (LDrawPart part in directConnectedParts)
                {
                    if (result.ContainsKey(part) == false && bQueue.Contains(part) == false)
                    {
                        bQueue.Enqueue(part);
                    }
                }
            }

            foreach (IConnectivity conn in connectedPart.StudMatrixItemList)
            {
                directConnectedParts = getDirectlyConnectedParts(conn);

                if (directConnectedParts == null)
                {
                    continue;
                }

                foreach (LDrawPart part in directConnectedParts)
                {
                    if (result.ContainsKey(part) == false && bQueue.Contains(part) == false)
                    {
                        bQueue.Enqueue(part);
                    }
                }
            }

            foreach (IConnectivity conn in connectedPart.HoleMatrixItemList)
            {
                directConnectedParts = getDirectlyConnectedParts(conn);

                if (directConnectedParts == null)
                {
                    continue;
                }

                foreach (LDrawPart part in directConnectedParts)
                {
                    if (result.ContainsKey(part) == false && bQueue.Contains(part) == false)
                    {
                        bQueue.Enqueue(part);
                    }
                }
            }
        }

        return result.Keys;
    }

    /// <summary>
    /// 연결된 모든 parts 리스트 반환.
    /// 단 targetPart는 제외
    /// </summary>
    /// <returns>연결된 모든 parts 리스트</returns>
    public ICollection<LDrawPart> getConnectedPartsWOTargetPart(LDrawPart targetPart, IConnectivity targetConn)
    {

        // Same search as getConnectedParts(IConnectivity), except that targetPart is never queued
        // from the second level on, so the search cannot pass through it. The seed parts come from
        // targetConn's partners without that check. When targetConn belongs to targetPart the
        // seeds cannot include it, because links never join a part to itself.
        Dictionary<LDrawPart, bool> result = new Dictionary<LDrawPart, bool>();
        Queue<LDrawPart> bQueue = new Queue<LDrawPart>();
        ICollection<LDrawPart> directConnectedParts = getDirectlyConnectedParts(targetConn);

        /// 1. 지정 connectivity의 본체를 큐에 넣는 과정
        foreach (LDrawPart part in directConnectedParts)
        {
            bQueue.Enqueue(part);
        }

        /// 2. bfs 과정
        while (bQueue.Count != 0)
        {
            LDrawPart connectedPart = bQueue.Dequeue();

            if (connectedPart.IsHided)
                continue;

            result[connectedPart] = true;

            foreach (IConnectivity conn in connectedPart.ConnectivityList)
            {
                if (conn.ConnType == PhysicalT.Stud || conn.ConnType == PhysicalT.Hole)
                {
                    continue;
                }

                directConnectedParts = getDirectlyConnectedParts(conn);

                if (directConnectedParts == null)
                {
                    continue;
                }

                foreach (LDrawPart part in directConnectedParts)
                {
                    // Skipping targetPart here keeps it out of the result, together with every
                    // part that is reachable only through it.
                    if (part == targetPart)
                    {
                        continue;
                    }

                    if (result.ContainsKey(part) == false && bQueue.Contains(part) == false)
                    {
                        bQueue.Enqueue(part);
                    }
                }
            }

            foreach (IConnectivity conn in connectedPart.StudMatrixItemList)
            {
                directConnectedParts = getDirectlyConnectedParts(conn);

                if (directConnectedParts == null)
                {
                    continue;
                }

                foreach (LDrawPart part in directConnectedParts)
                {
                    if (part == targetPart)
                    {
                        continue;
                    }

                    if (result.ContainsKey(part) == false && bQueue.Contains(part) == false)
                    {
                        bQueue.Enqueue(part);
                    }
                }
            }

            foreach (IConnectivity conn in connectedPart.HoleMatrixItemList)
            {
                directConnectedParts = getDirectlyConnectedParts(conn);

                if (directConnectedParts == null)
                {
                    continue;
                }

                foreach (LDrawPart part in directConnectedParts)
                {
                    if (part == targetPart)
                    {
                        continue;
                    }

                    if (result.ContainsKey(part) == false && bQueue.Contains(part) == false)
                    {
                        bQueue.Enqueue(part);
                    }
                }
            }
        }

        return result.Keys;
    }
}
