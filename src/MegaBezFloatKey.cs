/*
 * Serializable float key holding a value, in and out tangents with x values, and four
 * coefficients.
 */
using System;
using UnityEngine;

[Serializable]
public class MegaBezFloatKey
{
    public float val;
    public float intan;
    public float outtan;
    public float intanx;
    public float outtanx;
    public float coef0;
    public float coef1;
    public float coef2;
    public float coef3;
}
