/*
 * Limits the number of box colliders by tracking them grouped by volume in ascending order. When
 * the total reaches 220000, CanAddCollider destroys whole groups of the smallest volume until at
 * most 200000 remain, and from then on it refuses colliders smaller than the smallest remaining
 * volume. DestroyCollider lifts that floor once fewer than 100000 remain. Reset, which also runs
 * on the BelleMex file-open and close-all events, clears everything. Colliders must be added
 * through AddCollider and removed through DestroyCollider to keep the count matched.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColliderCountManager
{
    #region Constants
    private const long MAX_COLLIDER_COUNT = 220000;
    private const long COLLIDER_COUNT_FOR_DISMISSAL = 200000;
    private const long COLLIDER_COUNT_FOR_RESET_MIN_VOLUME = 100000;
    #endregion

    #region Variables
    /// <summary>
    /// The inner dictionary is used as a set of the colliders that share one truncated volume.
    /// </summary>
    private SortedDictionary<long, Dictionary<BoxCollider, bool>> m_volumeToCollidersMap;
    /// <summary>
    /// Volumes below this are refused, and 0 removes the floor.
    /// </summary>
    private long m_minVolume;
    private long m_total;
    #endregion

    #region Singleton
    private static ColliderCountManager s_instance = null;
    private static object s_syncRoot = new object();
    private ColliderCountManager()
    {
        m_volumeToCollidersMap = new SortedDictionary<long, Dictionary<BoxCollider, bool>>();
        Reset();

        BelleMex.Instance.onPrepareOpenLDrawFile += new BelleMex.VoidDelegate( Reset );
        BelleMex.Instance.onCloseAll += new BelleMex.VoidDelegate( Reset );
    }

    public static ColliderCountManager Instance
    {
        get
        {
            lock (s_syncRoot)
            {
                if (s_instance == null)
                {
                    s_instance = new ColliderCountManager();
                }
            }
            return s_instance;
        }
    }
    #endregion

    #region Methods
    public bool CanAddCollider ( long volume )
    {
        if (volume < m_minVolume)
        {
            return false;
        }

        // The floor is checked again after dismissal because it rises to the smallest volume still
        // kept; a volume equal to it is still admitted.
        if (m_total >= MAX_COLLIDER_COUNT)
        {
            DismissColliders();

            if (volume < m_minVolume)
            {
                return false;
            }
        }

        return true;
    }
    public bool AddCollider ( long volume, BoxCollider collider )
    {
        if (!CanAddCollider(volume))
        {
            return false;
        }

        Dictionary<BoxCollider, bool> map = null;
        if ( !m_volumeToCollidersMap.TryGetValue( volume, out map ) )
        {
            map = new Dictionary<BoxCollider, bool>();
            m_volumeToCollidersMap.Add( volume, map );
        }

        // Dictionary.Add throws if the same collider is registered twice under the same volume.
        map.Add( collider, true );

        ++m_total;

        return true;
    }
    public bool AddCollider ( BoxCollider collider )
    {
        long volume = GetVolume( collider );
        return AddCollider( volume, collider );
    }
    public void DestroyCollidersInGameObject (GameObject go)
    {
        BoxCollider[] colliders = go.GetComponents<BoxCollider>();

        for (int i = 0, count = colliders.Length; i < count; ++i)
        {
            DestroyCollider( colliders[i] );
        }
    }
    public void DestroyCollider ( BoxCollider collider )
    {
        // The lookup uses the current size, so a collider resized since it was added is neither
        // found, destroyed nor counted down.
        long volume = GetVolume( collider );

        Dictionary<BoxCollider, bool> map = null;
        if ( m_volumeToCollidersMap.TryGetValue(volume, out map) && map.ContainsKey(collider) )
        {
            GameObject.Destroy( collider );
            map.Remove( collider );

            --m_total;
        }

        // This check runs even when the collider was not found.
        if ( m_minVolume > 0 && m_total < COLLIDER_COUNT_FOR_RESET_MIN_VOLUME)
        {
            m_minVolume = 0;
        }
    }

    void DismissColliders()
    {
        SortedDictionary<long, Dictionary<BoxCollider, bool>>.Enumerator iter;
        while(m_total > COLLIDER_COUNT_FOR_DISMISSAL)
        {
            // A fresh enumerator is taken on each pass because removing a key invalidates the
            // previous one; the first entry is the smallest volume, and its group goes whole, so
            // the total can fall well below 200000.
            iter = m_volumeToCollidersMap.GetEnumerator();
            iter.MoveNext();

            KeyValuePair < long, Dictionary<BoxCollider, bool>> current = iter.Current;
            m_total -= current.Value.Count;

            foreach( KeyValuePair<BoxCollider, bool> pair in current.Value )
            {
                GameObject.Destroy( pair.Key );
            }

            m_volumeToCollidersMap.Remove(current.Key);
        }

        iter = m_volumeToCollidersMap.GetEnumerator();
        iter.MoveNext();
        m_minVolume = iter.Current.Key;
    }

    long GetVolume (BoxCollider collider)
    {
        // The product is truncated, so a 0.5 x 0.5 x 3 box has volume 0.
        return (long) (collider.size.x * collider.size.y * collider.size.z);
    }

    public void Reset ()
    {
        m_volumeToCollidersMap.Clear();
        m_minVolume = 0;
        m_total = 0;
    }
    #endregion
}
