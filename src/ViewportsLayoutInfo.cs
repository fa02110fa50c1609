/*
 * Describes how the screen is split into camera viewports: a count, one camera orientation and one
 * layout slot per viewport, and the split point. ToString writes four newline-separated lines, and
 * the string constructor parses them back. Parsing starts from the single free-camera default and
 * stops at the first line that does not fit. Property setters notify no one, so callers invoke
 * applyChanges to let onChanged subscribers react.
 */
using UnityEngine;

public class ViewportsLayoutInfo {
    /// <summary>
    /// These are saved as integers, so the order of the members fixes their meaning in stored
    /// layouts.
    /// </summary>
    public enum ViewportLayoutT{  Single=0, Left, LeftTop, LeftBottom, Right, RightTop, RightBottom };
    public delegate void VoidDelegate ();
    public VoidDelegate onChanged;

    /// <summary>
    /// ToString indexes both arrays up to numOfViewport, so each array must be at least that long;
    /// the setters do not check this.
    /// </summary>
    private int numOfViewport;
    private CameraOrientationT[] cameraOrientations;
    private ViewportLayoutT[] positions;

    private int splitX;
    private int splitY;

    public ViewportsLayoutInfo () {
        this.numOfViewport = 1;
        this.cameraOrientations = new CameraOrientationT[this.numOfViewport];
        this.cameraOrientations [0] = CameraOrientationT.Free;
        this.positions = new ViewportLayoutT[this.numOfViewport];
        this.positions [0] = ViewportLayoutT.Single;

        // The split defaults to the screen centre, for example 960 and 540 on a 1920 by 1080
        // screen.
        this.splitX = Screen.width / 2;
        this.splitY = Screen.height / 2;
    }

    /// <summary>
    /// Example: "2\n0, 3\n4, 1\n400:300" gives two viewports with orientations 0 and 3, positions
    /// Right and Left, and a split at 400,300. Non-numeric fields make int.Parse throw. Early
    /// returns keep whatever has been set so far. If a count passes but the orientation line does
    /// not, both arrays have already been resized and hold the value 0.
    /// </summary>
    public ViewportsLayoutInfo (string contents) : this() {
        if (string.IsNullOrEmpty (contents))
            return;
        string[] contentsByLines = contents.Split(new char[]{'\n'});
        if (contentsByLines.Length != 4)
            return;
        this.numOfViewport = int.Parse (contentsByLines [0]);
        // Counts outside 1 to 4 fall back to one viewport, and the default arrays from this() stay
        // in place.
        if (this.numOfViewport <= 0 || this.numOfViewport > 4) {
            this.numOfViewport = 1;
            return;
        }
        this.cameraOrientations = new CameraOrientationT[this.numOfViewport];
        this.positions = new ViewportLayoutT[this.numOfViewport];

        string[] tmp = contentsByLines [1].Split (new char[]{ ',' });
        if (tmp.Length != this.numOfViewport)
            return;
        for (int i = 0; i < this.numOfViewport; i++) {
            this.cameraOrientations [i] = (CameraOrientationT)int.Parse (tmp [i]);
        }

        tmp = contentsByLines [2].Split (new char[]{ ',' });
        if (tmp.Length != this.numOfViewport)
            return;
        for (int i = 0; i < this.numOfViewport; i++) {
            this.positions [i] = (ViewportLayoutT)int.Parse (tmp [i]);
        }

        tmp = contentsByLines[3].Split (new char[]{ ':' });
        if(tmp.Length != 2)
            return;
        this.SplitPosX = int.Parse(tmp [0]);
        this.SplitPosY = int.Parse(tmp [1]);
    }

    public int NumOfViewport{
        get{ return this.numOfViewport; }
        set{ this.numOfViewport = value; }
    }
    public CameraOrientationT[] CameraOrientations{
        get{ return this.cameraOrientations; }
        set{ this.cameraOrientations = value;}
    }
    public ViewportLayoutT[] Positions{
        get{ return this.positions; }
        set{ this.positions = value;}
    }
    public int SplitPosX{
        get{ return this.splitX; }
        set{ this.splitX = value;}
    }

    public int SplitPosY{
        get{ return this.splitY; }
        set{ this.splitY = value;}
    }

    /// <summary>
    /// Fires onChanged only when a handler is attached.
    /// </summary>
    public void applyChanges(){
        if (this.onChanged != null)
            this.onChanged ();
    }

    /// <summary>
    /// Writes the format that the string constructor reads. Values are separated by ", " within a
    /// line and by ":" in the split line; the constructor splits on the comma, and int.Parse
    /// ignores the leading space.
    /// </summary>
    public override string ToString(){
        string str = string.Empty;

        str += this.numOfViewport + "\n";

        for(int i=0;i<this.numOfViewport;i++){
            str+= ((int)this.cameraOrientations[i]);
            if(i+1 != this.numOfViewport)
                str += ", ";
        }
        str += "\n";

        for(int i=0;i<this.numOfViewport;i++){
            str+= ((int)this.positions[i]);
            if(i+1 != this.numOfViewport)
                str += ", ";
        }
        str += "\n";
        str += this.SplitPosX + ":" + this.SplitPosY;
        return str;
    }

    public void rearrange(){
    }
}
