/*
 * Serializable Vector3 key; MegaBezVector3KeyControl.InitKeys fills its three coefficient fields
 * from val and tangents.
 */
using System;
using UnityEngine;

[Serializable]
public class MegaBezVector3Key
{
    public Vector3 val;
    public Vector3 intan;
    public Vector3 outtan;
    public Vector3 coef1;
    public Vector3 coef2;
    public Vector3 coef3;
}
