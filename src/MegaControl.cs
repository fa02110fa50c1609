/*
 * Base for keyed controls. It keeps ascending key times and the last key found, and its getters
 * return zero until a subclass overrides them.
 */
using System;
using UnityEngine;

[Serializable]
public class MegaControl
{
    public float[] Times;
    [HideInInspector]
    public int lastkey;
    [HideInInspector]
    public float lasttime;

    public virtual float GetFloat(float time)
    {
        return 0f;
    }
    public virtual Vector3 GetVector3(float time)
    {
        return Vector3.zero;
    }

    int BinSearch(float t, int low, int high)
    {
        int mid = 0;
        while ((high - low) > 1)
        {
            mid = ((high + low) >> 1);
            if (t < Times[mid])
                high = mid;
            else if (t > Times[mid + 1])
                low = mid;
            else
                break;
        }

        return (mid);
    }

    /// <summary>
    /// Returns k with Times[k] &lt;= t &lt;= Times[k+1], clamped to 0 and Length-2, and needs at
    /// least two times. For Times {0,1,3} and t=2, the cached key 0 misses and BinSearch returns 1.
    /// </summary>
    public int GetKey(float t)
    {
        if (t <= Times[1])
            return (0);
        if (t >= Times[Times.Length - 1])
            return (Times.Length - 2);

        int c = lastkey;

        if (t >= Times[c] && t < Times[c + 1])
            return c;

        return (BinSearch(t, -1, Times.Length - 1));
    }
}
