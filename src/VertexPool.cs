using UnityEngine;

/// <summary>
/// Hands out reusable Vertex objects; vertices returned before Reset are overwritten by later
/// calls, so callers must not keep them across a Reset.
/// </summary>
public class VertexPool
{
    private Vertex[] m_pool;
    private long index;
    private long initializedIndex;

    private long maxSize = 240000;

    private static VertexPool s_mainPool = new VertexPool();
    private static VertexPool s_subPool = new VertexPool();

    public VertexPool()
    {
    }

    public static VertexPool GetPool(bool main = true)
    {
        if (main)
        {
            return s_mainPool;
        }
        return s_subPool;
    }

    /// <summary>
    /// A vertex at v with the colour code, a zero normal and texture coordinate, and no mesh
    /// references.
    /// </summary>
    public Vertex GenerateVertex(ref Vector3 v, int colorCode)
    {
        if (m_pool == null)
        {
            m_pool = new Vertex[maxSize];
        }
        else if (index >= maxSize)
        {
            // On overflow the pool doubles and starts over with a fresh array, so earlier vertices
            // are no longer reused but stay valid for holders.
            maxSize *= 2;
            m_pool = new Vertex[maxSize];
            index = initializedIndex = 0;
            UnityEngine.Debug.Log("Increase VertexPool Size: " + maxSize);
        }
        if (index >= initializedIndex)
        {
            m_pool[initializedIndex++] = new Vertex();
        }
        return m_pool[index++].Set(ref v, colorCode);
    }

    /// <summary>
    /// Only rewinds the cursor; allocated vertices are kept for reuse.
    /// </summary>
    public void Reset()
    {
        index = 0;
    }
}
