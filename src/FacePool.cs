/// <summary>
/// Hands out reusable Face objects from one of two static pools, creating each slot's Face once and
/// then rewriting its indexes. Reset only rewinds the cursor, so faces handed out before a Reset
/// get changed by later GenerateFace calls.
/// </summary>
public class FacePool
{
    private Face[] m_pool;
    private long index;
    private long initializedIndex;

    private long maxSize = 80000;

    private static FacePool s_mainPool = new FacePool();
    private static FacePool s_subPool = new FacePool();

    public FacePool()
    {
    }

    public static FacePool GetPool(bool main = true)
    {
        if (main)
        {
            return s_mainPool;
        }
        return s_subPool;
    }

    public Face GenerateFace(int vIndex0, int vIndex1, int vIndex2)
    {
        if (m_pool == null)
        {
            m_pool = new Face[maxSize];
        }
        else if (index >= maxSize)
        {
            // Past 80000 faces the capacity doubles to 160000 and a fresh, empty array is used;
            // the earlier faces are no longer in the pool.
            maxSize *= 2;
            m_pool = new Face[maxSize];
            index = initializedIndex = 0;
            UnityEngine.Debug.Log("Increase FacePool Size: " + maxSize);
        }
        if (index >= initializedIndex)
        {
            m_pool[initializedIndex++] = new Face();
        }
        return m_pool[index++].Set(vIndex0, vIndex1, vIndex2);
    }

    public void Reset()
    {
        index = 0;
    }
}
