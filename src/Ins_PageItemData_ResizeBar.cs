/*
 * Plain data holder for a resize bar: an orientation flag, two integer indices and a float offset,
 * all public.
 */
using UnityEngine;

public class Ins_PageItemData_ResizeBar
{
    public bool isVertical;
    public int refIndex1;
    public int refIndex2; 
    public float offset;

    /// <summary>
    /// Stores each argument unchecked in the field of the same name.
    /// </summary>
    public   Ins_PageItemData_ResizeBar(bool isVertical, int refIndex1,int refIndex2, float offset)
    {
        this.isVertical = isVertical;
        this.refIndex1 = refIndex1;
        this.refIndex2 = refIndex2;
        this.offset = offset; 
    }
}
