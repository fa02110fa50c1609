/*
 * A box-shaped collider whose size is read as three floats after the base shape tokens and written
 * back after the base string in the same order.
 */
using System;
using UnityEngine;

public class ColliderBox : ColliderShape
{
    Vector3 mSize;

    public ColliderBox()
    {
        ColliderType = PhysicalT.ColliderBox;
        mSize = Vector3.zero;
    }

    public ColliderBox(ColliderBox original)
        :
        this()
    {
        this.mSize = original.mSize;
        // The transform is copied as well, so the copy keeps both its size and its placement.
        this.transformMatrix = original.transformMatrix;
    }

    public ColliderBox(string line)
        :
        this()
    {
        // parseString reports the tokens it used, so the size sits at tokenCount+1 through
        // tokenCount+3.
        int tokenCount = parseString(line);
        string[] tokens = line.Split(' ');
        mSize = new Vector3(parseFloat(tokens[1 + tokenCount]), parseFloat(tokens[2 + tokenCount]), parseFloat(tokens[3 + tokenCount]));
    }

    public Vector3 Size
    {
        get { return mSize; }
        set { mSize = value; }
    }

    public override string writeString()
    {
        return String.Format("{0} {1} {2} {3}", base.writeString(), mSize.x, mSize.y, mSize.z);
    }
}
