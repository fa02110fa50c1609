/*
 * Stores Vector3 keys against the inherited Times array and evaluates one cubic Bezier segment
 * between each pair of neighbouring keys. Scale, Move and Rotate change key values and tangents,
 * then call InitKeys so the cached coefficients match the new keys. GetVector3 finds the segment
 * through GetKey, turns t into a clamped 0..1 alpha, and lets Interp write the point into the
 * shared field f. Times must hold at least as many entries as Keys.
 */
using System;
using UnityEngine;

[Serializable]
public class MegaBezVector3KeyControl : MegaControl
{
    public MegaBezVector3Key[] Keys;

    private const float SCALE = 4800;
    public void Scale(float scl)
    {
        for (int i = 0; i < Keys.Length; i++)
        {
            Keys[i].val *= scl;
            Keys[i].intan *= scl;
            Keys[i].outtan *= scl;
        }

        InitKeys();
    }

    public void Scale(Vector3 scl)
    {
        for (int i = 0; i < Keys.Length; i++)
        {
            Keys[i].val.x *= scl.x;
            Keys[i].val.y *= scl.y;
            Keys[i].val.z *= scl.z;
            Keys[i].intan.x *= scl.x;
            Keys[i].intan.y *= scl.y;
            Keys[i].intan.z *= scl.z;
            Keys[i].outtan.x *= scl.x;
            Keys[i].outtan.y *= scl.y;
            Keys[i].outtan.z *= scl.z;
        }
        InitKeys();
    }

    public void Move(Vector3 scl)
    {
        for (int i = 0; i < Keys.Length; i++)
        {
            Keys[i].val += scl;
        }
        InitKeys();
    }

    /// <summary>
    /// Values go through MultiplyPoint3x4, so the matrix translation applies; tangents go through
    /// MultiplyVector, so they only turn and scale.
    /// </summary>
    public void Rotate(Matrix4x4 tm)
    {
        for (int i = 0; i < Keys.Length; i++)
        {
            Keys[i].val = tm.MultiplyPoint3x4(Keys[i].val);
            Keys[i].intan = tm.MultiplyVector(Keys[i].intan);
            Keys[i].outtan = tm.MultiplyVector(Keys[i].outtan);
        }
        InitKeys();
    }

    /// <summary>
    /// Builds the Bezier control points p1 and p2 from the tangents and rewrites the curve as val +
    /// coef3*a + coef2*a^2 + coef1*a^3. For example, dt = 0.5 and outtan = (1,0,0) give p1 = val +
    /// (800,0,0), since 4800 * 0.5 / 3 = 800. The last key gets no coefficients because no segment
    /// starts there.
    /// </summary>
    public void InitKeys()
    {
        for (int i = 0; i < Keys.Length - 1; ++i)
        {
            float dt = Times[i + 1] - Times[i];

            Vector3 p1 = Keys[i].val + Keys[i].outtan * SCALE * (dt / 3.0f);
            Vector3 p2 = Keys[i + 1].val + Keys[i + 1].intan * SCALE * (dt / 3.0f);

            Keys[i].coef1 = Keys[i + 1].val + 3 * (p1 - p2) - Keys[i].val;
            Keys[i].coef2 = 3 * (p2 - 2 * p1 + Keys[i].val);
            Keys[i].coef3 = 3 * (p1 - Keys[i].val);
        }
    }

    public Vector3 f;
    /// <summary>
    /// Alpha 0 and 1 return the key values exactly; f is one shared field that the next call
    /// overwrites.
    /// </summary>
    public void Interp(float alpha, int key)
    {
        if (alpha == 0)
        {
            f = Keys[key].val;
        }
        else if (alpha == 1.0f)
        {
            f = Keys[key + 1].val;
        }
        else
        {
            float s = alpha * alpha;
            float v = s * alpha;
            f.x = Keys[key].coef1.x * v + Keys[key].coef2.x * s + Keys[key].coef3.x * alpha + Keys[key].val.x;
            f.y = Keys[key].coef1.y * v + Keys[key].coef2.y * s + Keys[key].coef3.y * alpha + Keys[key].val.y;
            f.z = Keys[key].coef1.z * v + Keys[key].coef2.z * s + Keys[key].coef3.z * alpha + Keys[key].val.z;
        }
    }

    public override Vector3 GetVector3(float t)
    {
        if (Times.Length == 1)
        {
            return Keys[0].val;
        }

        int k = GetKey(t);
        float alpha = (t - Times[k]) / (Times[k + 1] - Times[k]);

        // A t before the first time or after the last one lands outside 0..1 and is clamped to the
        // nearest end point.
        if (alpha < 0)
        {
            alpha = 0;
        }
        else if (alpha > 1.0f)
        {
            alpha = 1.0f;
        }

        Interp(alpha, k);
        lastkey = k;
        lasttime = t;
        return f;
    }
}
