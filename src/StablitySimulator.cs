using System.Collections.Generic;

/// <summary>
/// The stability test of the parts in the world, from the connections GlobalConnectivityManager
/// finds:
/// - clutch power: two parts held only by studs, by one stud (an issue), two (a warning) or
///   three (a caution);
/// - stability: a part whose joins all lie on one axis of rotation (hinges, balls, round axles,
///   studs), so it can swing;
/// - detached sections: groups of joined parts besides the largest.
/// LastTestIndex is the result tab the test was run for.
/// </summary>
public class StablitySimulator
{
    private static StablitySimulator _instance = null;

    public delegate void VoidDelegate();

    /// <summary>
    /// Raised when a test ran or ended.
    /// </summary>
    public static VoidDelegate onChanged;

    public static StablitySimulator Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new StablitySimulator();
            }
            return _instance;
        }
    }

    public bool IsSimulationOn { get; private set; }

    public int LastTestIndex { get; private set; }

    public int NumOfClutchPowerIssues { get; private set; }

    public int NumOfClutchPowerWarnings { get; private set; }

    public int NumOfClutchPowerCautions { get; private set; }

    public int NumOfStablityIssues { get; private set; }

    public int NumOfDetachedSections { get; private set; }

    public void SimulateStablity(int testIndex)
    {
        LastTestIndex = testIndex;
        IsSimulationOn = true;

        NumOfClutchPowerIssues = 0;
        NumOfClutchPowerWarnings = 0;
        NumOfClutchPowerCautions = 0;
        NumOfStablityIssues = 0;
        NumOfDetachedSections = 0;

        List<LDrawPart> parts = new List<LDrawPart>();
        if (GameWorld.Current != null && GameWorld.Current.LDrawPartToDrawableElementDic != null)
        {
            foreach (LDrawPart part in GameWorld.Current.LDrawPartToDrawableElementDic.Keys)
            {
                if (!part.IsHided && part.ConnectivityList != null && part.StudMatrixItemList != null && part.HoleMatrixItemList != null)
                {
                    parts.Add(part);
                }
            }
        }

        GlobalConnectivityManager manager = GlobalConnectivityManager.Instance;
        HashSet<LDrawPart> partSet = new HashSet<LDrawPart>(parts);
        Dictionary<LDrawPart, int> partIndex = new Dictionary<LDrawPart, int>();
        for (int i = 0; i < parts.Count; i++)
        {
            partIndex[parts[i]] = i;
        }

        foreach (LDrawPart part in parts)
        {
            // Joins of this part with the other parts: stud joins and other joins per part, and
            // every join for the rotation check.
            Dictionary<LDrawPart, int> studJoinCount = new Dictionary<LDrawPart, int>();
            HashSet<LDrawPart> otherJoinParts = new HashSet<LDrawPart>();
            List<KeyValuePair<IConnectivity, IConnectivity>> joins = new List<KeyValuePair<IConnectivity, IConnectivity>>();

            List<IConnectivity> conns = new List<IConnectivity>();
            foreach (IConnectivity conn in part.ConnectivityList)
            {
                if (conn.ConnType != PhysicalT.Stud && conn.ConnType != PhysicalT.Hole)
                {
                    conns.Add(conn);
                }
            }
            conns.AddRange(part.StudMatrixItemList);
            conns.AddRange(part.HoleMatrixItemList);

            foreach (IConnectivity conn in conns)
            {
                ICollection<IConnectivity> connected = manager.getDirectlyConnectedConnectivities(conn);
                if (connected == null)
                {
                    continue;
                }
                foreach (IConnectivity toConn in connected)
                {
                    if (toConn.ParentPart == part || !partSet.Contains(toConn.ParentPart))
                    {
                        continue;
                    }
                    joins.Add(new KeyValuePair<IConnectivity, IConnectivity>(conn, toConn));
                    if (conn is MatrixItem)
                    {
                        int count;
                        studJoinCount.TryGetValue(toConn.ParentPart, out count);
                        studJoinCount[toConn.ParentPart] = count + 1;
                    }
                    else
                    {
                        otherJoinParts.Add(toConn.ParentPart);
                    }
                }
            }

            // Each pair of parts is counted once, from the part that comes first in the list.
            foreach (var kv in studJoinCount)
            {
                if (partIndex[kv.Key] < partIndex[part] || otherJoinParts.Contains(kv.Key))
                {
                    continue;
                }
                if (kv.Value == 1) NumOfClutchPowerIssues++;
                else if (kv.Value == 2) NumOfClutchPowerWarnings++;
                else if (kv.Value == 3) NumOfClutchPowerCautions++;
            }

            if (joins.Count != 0 && isSwinging(joins))
            {
                NumOfStablityIssues++;
            }
        }

        // Groups of joined parts; all but the largest are detached.
        HashSet<LDrawPart> visited = new HashSet<LDrawPart>();
        int numOfSections = 0;
        foreach (LDrawPart part in parts)
        {
            if (visited.Contains(part))
            {
                continue;
            }
            numOfSections++;
            foreach (LDrawPart connectedPart in manager.getConnectedParts(part, partSet))
            {
                visited.Add(connectedPart);
            }
        }
        NumOfDetachedSections = numOfSections > 0 ? numOfSections - 1 : 0;

        if (onChanged != null)
        {
            onChanged();
        }
    }

    /// <summary>
    /// True when every join turns (hinge, ball, round axle, stud) and all lie on one axis.
    /// </summary>
    private bool isSwinging(List<KeyValuePair<IConnectivity, IConnectivity>> joins)
    {
        IConnectivity first = joins[0].Key;
        foreach (var join in joins)
        {
            IConnectivity conn = join.Key;
            switch (conn.ConnType)
            {
                case PhysicalT.Axle:
                    // Two cross axles lock.
                    if (((Axle)conn).IsCrossType && join.Value is Axle && ((Axle)join.Value).IsCrossType)
                    {
                        return false;
                    }
                    break;
                case PhysicalT.Stud:
                case PhysicalT.Hole:
                case PhysicalT.Ball:
                case PhysicalT.Hinge:
                    break;
                default:
                    return false;
            }

            if (!GlobalConnectivityManager.IsRotatiblyConnectedConnection(first, conn))
            {
                return false;
            }
        }
        return true;
    }

    public void TerminateSimulation()
    {
        if (!IsSimulationOn)
        {
            return;
        }
        IsSimulationOn = false;

        if (onChanged != null)
        {
            onChanged();
        }
    }
}
