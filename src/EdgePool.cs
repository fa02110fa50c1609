/// <summary>
/// Hands out reusable Edge objects; edges returned before Reset are overwritten by later calls, so
/// callers must not keep them across a Reset.
/// </summary>
public class EdgePool
{
    private Edge[] m_pool;
    private long index;
    private long initializedIndex;

    private long maxSize = 80000;

    private static EdgePool s_mainPool = new EdgePool();
    private static EdgePool s_subPool = new EdgePool();

    public EdgePool()
    {
    }

    public static EdgePool GetPool(bool main = true)
    {
        if (main)
        {
            return s_mainPool;
        }
        return s_subPool;
    }

    public Edge GenerateEdge(int vIndex0, int vIndex1)
    {
        if (m_pool == null)
        {
            m_pool = new Edge[maxSize];
        }
        else if (index >= maxSize)
        {
            // On overflow the pool doubles and starts over with a fresh array, so earlier edges
            // are no longer reused but stay valid for holders.
            maxSize *= 2;
            m_pool = new Edge[maxSize];
            index = initializedIndex = 0;
            UnityEngine.Debug.Log("Increase EdgePool Size: " + maxSize);
        }
        if (index >= initializedIndex)
        {
            m_pool[initializedIndex++] = new Edge();
        }
        return m_pool[index++].Set(vIndex0, vIndex1);
    }

    /// <summary>
    /// Only rewinds the cursor; allocated edges are kept for reuse.
    /// </summary>
    public void Reset()
    {
        index = 0;
    }
}
