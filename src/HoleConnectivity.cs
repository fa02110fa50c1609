/*
 * Defines the connectors used when snapping parts together. Fixed and Hinge are single-point
 * connectors; Hole is a grid of MatrixItem points, and each point acts as a connector of its own
 * while taking its direction and transform from its parent Connectivity. Each type reads itself
 * from a space-separated text line or a BinaryReader and writes the same layout back. Fit checks
 * test direction against the current pose, direction under a trial rotation, and direction plus
 * distance under the current or a trial transform. getTransformMatrixForConnection uses
 * getRotationForConnection to turn the moving part so its connector direction, and where used its
 * front direction, matches the target, then translates it so the connector lands on the target
 * position.
 */
using System;
using UnityEngine;

/// <summary>
/// Rigid connector: it accepts a target only when the directions agree, and on placement it matches
/// both its direction and its front vector to the target's.
/// </summary>
public class Fixed : Connectivity
{
    /// <summary>
    /// Kept in both the text and binary layouts, but as an int16 in binary, so values outside
    /// -32768..32767 change when written by writeBytes.
    /// </summary>
    private int axes = 0;
    /// <summary>
    /// Appears only in the text layout; the binary layout carries axes alone.
    /// </summary>
    private string tag = string.Empty;

    /// <summary>
    /// Creates an empty connector without setting ConnType or parsing anything.
    /// </summary>
    public Fixed()
    {

    }

    public Fixed(string line)
    {
        ConnType = PhysicalT.Fixed;
        parseString(line);
    }

    public Fixed(Fixed original) : base(original)
    {
        this.axes = original.axes;
        this.tag = original.tag;
    }

    public Fixed(System.IO.BinaryReader br)
    {
        ConnType = PhysicalT.Fixed;
        parseBytes(br);
    }

    private int parseString(string line)
    {
        // base.parseString returns an index i, and this connector's own tokens sit at i + 1 (axes)
        // and i + 2 (tag). The line must therefore hold at least i + 3 space-separated tokens, or
        // the indexing throws.
        int i = base.parseString(line);
        string[] splitted = line.Split(' ');

        axes = int.Parse(splitted[i + 1]);
        tag = splitted[i + 2];

        return 0;
    }

    private void parseBytes(System.IO.BinaryReader br)
    {
        // Field order must mirror writeBytes: base fields first, then axes as an int16.
        base.parseBytes(br);
        axes = br.ReadInt16();
    }



    /// <summary>
    /// check connectable to toConn with rotation.
    /// it means that player drag part, but don't need to release the part.
    /// if player releases the part, release the part and then check connectable with transform
    /// </summary>
    public override bool isConnectableWithRotation(IConnectivity toConn)
    {
        if (!isConnectable(toConn))
        {
            return false;
        }

        float dot = Vector3.Dot(this.DirectionVector, toConn.DirectionVector);
        // dot < 0.000001 rejects perpendicular or opposed directions, so only angles under about
        // 90 degrees pass. For example, dot 0.5 (60 degrees) passes and dot 0 fails.
        if (dot < 0.000001f)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// check connectable to toConn with rotation.
    /// it means that player drag part, but don't need to release the part.
    /// if player releases the part, release the part and then check connectable with transform
    /// </summary>
    public override bool isConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn)
    {
        if (!isConnectable(toConn))
        {
            return false;
        }

        // The trial rotation is applied to the local direction instead of reading DirectionVector,
        // so the test reflects the pose being tried rather than the part's current pose.
        float dot = Vector3.Dot(testQuaternionOfPart * this.LocalDirectionVector, toConn.DirectionVector);
        if (dot < 0.000001f)
        {
            return false;
        }

        return true;
    }

    public override bool isConnectableWithTransform(IConnectivity toConn)
    {
        if (!isConnectable(toConn))
        {
            return false;
        }

        float dot = Vector3.Dot(this.DirectionVector, toConn.DirectionVector);
        // The directions must agree to within about 0.81 degrees, because acos(0.9999) ≈ 0.81°.
        if (dot < 0.9999f)
        {
            return false;
        }

        float dist = (toConn.Position - Position).magnitude;
        // The two connector positions must lie within one fine-grid XZ unit of each other, as
        // given by Extenstions.UnitValueXZ(GridType.Fine).
        if (dist > Extenstions.UnitValueXZ(GridType.Fine)) 
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// judging under the current part matrix transformation
    /// the side of the connectable area exists yet
    /// need to consider whether the toConn and the fromConn's position is same.
    /// </summary>
    public override bool isConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn)
    {
        if (!isConnectable(toConn))
        {
            return false;
        }

        float dot = Vector3.Dot(testTransformOfPart.MultiplyVector(this.LocalDirectionVector), toConn.DirectionVector);
        if (dot < 0.9999f)
        {
            return false;
        }

        // MultiplyPoint3x4 applies the trial transform's rotation and translation to the local
        // position, giving where this connector would sit in that pose.
        float dist = (toConn.Position - testTransformOfPart.MultiplyPoint3x4(this.LocalPosition)).magnitude;
        if (dist > Extenstions.UnitValueXZ(GridType.Fine))
        {
            return false;
        }

        return true;
    }

    public override ConnectivityTestResult getTransformMatrixForConnection(
        Camera camera,
        float screenDepthOfToConn,
        Matrix4x4 parentPartTransform,
        IConnectivity toConn)
    {
        // IsSuccess starts true and is cleared only if the final transform test fails.
        ConnectivityTestResult ret = new ConnectivityTestResult();
        ret.ConnFrom = this;
        ret.ConnTo = toConn;
        ret.IsSuccess = true;

        // The cast result is dereferenced below, so toConn must be a Fixed here; any other type
        // leaves fixedConnTo null.
        Fixed fixedConnTo = toConn as Fixed;

        Quaternion quatOfInitialPart = Matrix4x4Utility.getQuaternionFromTransformMatrix(parentPartTransform);

        // Returns only the extra rotation, not the full orientation, so it is composed with the
        // initial rotation on the next line.
        Quaternion quatOfRotationForConnection = getRotationForConnection(quatOfInitialPart, fixedConnTo);

        // 先にパーツを子全体まで含めて回転を適用する
        Quaternion quatAppliedPartInitial = quatOfRotationForConnection * quatOfInitialPart;

        // fromConnはもとの回転変換の影響を受けて位置がずれて居るので、quatAppliedPartInitialを適用して個々のパーツの回転を姿勢を考慮して位置を計算する。
        Vector3 moveOffset = fixedConnTo.Position - quatAppliedPartInitial * this.LocalPosition;
        // moveOffset puts the rotated local position exactly on the target. For a local position
        // (10,0,0) rotated 90 degrees about Y to (0,0,-10) and a target at (5,0,5), moveOffset is
        // (5,0,15), and TRS maps the local point to (5,0,5).
        ret.NewTransform = Matrix4x4.TRS(moveOffset, quatAppliedPartInitial, Vector3.one);
        // Re-checks the proposed pose with the strict 0.9999 direction test and the fine-unit
        // distance test.
        if (!isConnectableWithTransform(ret.NewTransform, toConn))
        {
            ret.IsSuccess = false;
        } else {
            // On success the absolute pose becomes a delta D for which D * parentPartTransform
            // equals the new pose. On failure, NewTransform keeps the absolute pose.
            ret.NewTransform = ret.NewTransform * parentPartTransform.inverse;
        }

        return ret;
    }


    public override Quaternion getRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn)
    {
        Vector3 appliedInitialPartDirection = initialPartQuaternion * this.LocalDirectionVector;
        // The first rotation turns the connector's direction, as posed by the initial rotation,
        // onto the target's direction.
        Quaternion quatOfRotation = Quaternion.FromToRotation(appliedInitialPartDirection, toConn.DirectionVector);
        Vector3 quatAppliedFrontDirection = quatOfRotation * initialPartQuaternion * this.LocalFrontDirectionVector;
        // The second rotation is applied after the first and turns the resulting front vector onto
        // the target's front, which fixes the spin about the direction axis. The result excludes
        // initialPartQuaternion, so callers multiply it in.
        quatOfRotation = Quaternion.FromToRotation(quatAppliedFrontDirection, toConn.FrontDirectionVector) * quatOfRotation;

        return quatOfRotation;
    }

    public override string write()
    {
        // Produces "axes tag"; for example, axes 2 and tag abc give "2 abc". This suffix is passed
        // to the base write overload.
        string line = String.Format("{0} {1}",
            this.axes,
            this.tag);

        return write(line);
    }

    public override byte[] writeBytes()
    {
        var mem = new System.IO.MemoryStream();
        var bw = new System.IO.BinaryWriter(mem);
        // Cast to short to match the ReadInt16 in parseBytes.
        bw.Write((short)axes);
        // Flush before ToArray so that buffered bytes reach the MemoryStream.
        bw.Flush();
        return writeBytes(mem.ToArray());
    }
}

/// <summary>
/// Hinge connector: an oriented hinge must face the same way as its target, while a non-oriented
/// one may also face exactly opposite.
/// </summary>
public class Hinge : Connectivity
{
    private float flipLimMax = 0;
    private float flipLimMin = 0;
    private float limMax = 0;
    private float limMin = 0;
    /// <summary>
    /// The text token parses as true only for 1; any other integer gives false. It is written back
    /// as 1 or 0, and as a one-byte boolean in binary.
    /// </summary>
    private bool isOriented = false;
    /// <summary>
    /// Present in the text layout only; parseBytes and writeBytes skip it.
    /// </summary>
    private string tag = string.Empty;

    public Hinge()
    {

    }

    public Hinge(string line)
    {
        ConnType = PhysicalT.Hinge;
        parseString(line);
    }

    public Hinge(Hinge original) : base(original)
    {
        this.flipLimMax = original.flipLimMax;
        this.flipLimMin = original.flipLimMin;
        this.limMax = original.limMax;
        this.limMin = original.limMin;
        this.isOriented = original.isOriented;
        this.tag = original.tag;
    }

    public Hinge(System.IO.BinaryReader br)
    {
        ConnType = PhysicalT.Hinge;
        parseBytes(br);
    }

    private void parseBytes(System.IO.BinaryReader br)
    {
        // Reads the base fields, then four floats and one boolean byte, in the order writeBytes
        // emits them.
        base.parseBytes(br);

        flipLimMax = br.ReadSingle();
        flipLimMin = br.ReadSingle();
        limMax = br.ReadSingle();
        limMin = br.ReadSingle();
        isOriented = br.ReadBoolean();
    }

    private int parseString(string line)
    {
        // Six tokens follow the base index: four limits at i + 1 to i + 4, the orientation flag at
        // i + 5 and the tag at i + 6.
        int i = base.parseString(line);
        string[] splitted = line.Split(' ');

        flipLimMax = float.Parse(splitted[i + 1]);
        flipLimMin = float.Parse(splitted[i + 2]);
        limMax = float.Parse(splitted[i + 3]);
        limMin = float.Parse(splitted[i + 4]);
        isOriented = int.Parse(splitted[i + 5]) == 1 ? true: false;
        tag = splitted[i + 6];
        
        return 0;
    }



    /// <summary>
    /// check connectable to toConn with rotation.
    /// it means that player drag part, but don't need to release the part.
    /// if player releases the part, release the part and then check connectable with transform
    /// </summary>
    public override bool isConnectableWithRotation(IConnectivity toConn)
    {
        if (!isConnectable(toConn))
        {
            return false;
        }

        float dot = Vector3.Dot(this.DirectionVector, toConn.DirectionVector);
        // An oriented hinge needs the directions within about 45.6 degrees of each other, because
        // acos(0.7) ≈ 45.6°.
        if (this.isOriented && dot < 0.7f)
        {
            return false;
        }

        // A non-oriented hinge passes when |dot| ≥ 0.7, so dot -0.9 (nearly opposite) is accepted
        // and dot 0.3 is rejected.
        if (!this.isOriented && dot < 0.7f && dot > -0.7f)
        {
            return false;
        }


        return true;
    }

    /// <summary>
    /// check connectable to toConn with rotation.
    /// it means that player drag part, but don't need to release the part.
    /// if player releases the part, release the part and then check connectable with transform
    /// </summary>
    public override bool isConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn)
    {
        if (!isConnectable(toConn))
        {
            return false;
        }

        float dot = Vector3.Dot(testQuaternionOfPart * this.LocalDirectionVector, toConn.DirectionVector);
        // Under a trial rotation the thresholds drop to near zero. An oriented hinge needs any
        // positive dot; a non-oriented one rejects only near-perpendicular directions such as dot
        // 0.
        if (this.isOriented && dot < 0.000001f)
        {
            return false;
        }

        if (!this.isOriented && dot < 0.000001f && dot > -0.000001f)
        {
            return false;
        }


        return true;
    }

    public override bool isConnectableWithTransform(IConnectivity toConn)
    {
        if (!isConnectable(toConn))
        {
            return false;
        }

        float dot = Vector3.Dot(this.DirectionVector, toConn.DirectionVector);
        if (this.isOriented && dot < 0.9999f)
        {
            return false;
        }

        // Same two-sided rule at 0.9999: a non-oriented hinge passes when dot ≥ 0.9999 or dot ≤
        // -0.9999, that is, aligned or opposed within about 0.81 degrees.
        if (!this.isOriented && dot < 0.9999f && dot > -0.9999f)
        {
            return false;
        }

        float dist = (toConn.Position - Position).magnitude;
        if (dist > Extenstions.UnitValueXZ(GridType.Fine)) 
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// judging under the current part matrix transformation
    /// the side of the connectable area exists yet
    /// need to consider whether the toConn and the fromConn's position is same.
    /// </summary>
    public override bool isConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn)
    {
        if (!isConnectable(toConn))
        {
            return false;
        }

        float dot = Vector3.Dot(testTransformOfPart.MultiplyVector(this.LocalDirectionVector), toConn.DirectionVector);
        if (this.isOriented && dot < 0.9999f)
        {
            return false;
        }

        if (!this.isOriented && dot < 0.9999f && dot > -0.9999f)
        {
            return false;
        }

        float dist = (toConn.Position - testTransformOfPart.MultiplyPoint3x4(this.LocalPosition)).magnitude;
        if (dist > Extenstions.UnitValueXZ(GridType.Fine))
        {
            return false;
        }

        return true;
    }

    public override ConnectivityTestResult getTransformMatrixForConnection(
        Camera camera,
        float screenDepthOfToConn,
        Matrix4x4 parentPartTransform,
        IConnectivity toConn)
    {
        ConnectivityTestResult ret = new ConnectivityTestResult();
        ret.ConnFrom = this;
        ret.ConnTo = toConn;
        ret.IsSuccess = true;

        // As with Fixed, the cast result is dereferenced below, so toConn must be a Hinge here.
        Hinge hingeConnTo = toConn as Hinge;

        Quaternion quatOfInitialPart = Matrix4x4Utility.getQuaternionFromTransformMatrix(parentPartTransform);

        // For a non-oriented hinge this can be the inverted rotation, which leaves this connector
        // facing opposite to the target.
        Quaternion quatOfRotationForConnection = getRotationForConnection(quatOfInitialPart, hingeConnTo);

        // 先にパーツを子全体まで含めて回転を適用する
        Quaternion quatAppliedPartInitial = quatOfRotationForConnection * quatOfInitialPart;

        // fromConnはもとの回転変換の影響を受けて位置がずれて居るので、quatAppliedPartInitialを適用して個々のパーツの回転を姿勢を考慮して位置を計算する。
        Vector3 moveOffset = hingeConnTo.Position - quatAppliedPartInitial * this.LocalPosition;
        ret.NewTransform = Matrix4x4.TRS(moveOffset, quatAppliedPartInitial, Vector3.one);

        // Passes when the posed direction is aligned with the target or, for a non-oriented hinge,
        // opposed to it.
        if (!isConnectableWithTransform(ret.NewTransform, toConn))
        {
            ret.IsSuccess = false;
        } else {
            ret.NewTransform = ret.NewTransform * parentPartTransform.inverse;
        }

        return ret;
    }

    public override Quaternion getRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn)
    {
        Vector3 appliedInitialPartDirection = initialPartQuaternion * this.LocalDirectionVector;
        Quaternion quatOfRotation = Quaternion.FromToRotation(appliedInitialPartDirection, toConn.DirectionVector);

        // An oriented hinge needs only the direction match. Unlike Fixed, neither branch applies a
        // front-vector alignment.
        if (this.isOriented)
        {
            return quatOfRotation;
        }

        // not oriented are two type. inverted or not.  so both direction are tested and select the minimum error one
        Quaternion quatOfInvertedRotation = Quaternion.FromToRotation(-appliedInitialPartDirection, toConn.DirectionVector);

        // The candidate that moves the current direction least is kept. For a direction (0,1,0)
        // and a target (0,-1,0), the straight rotation is 180 degrees and moves it by 2, while the
        // inverted one is the identity and moves it by 0, so the inverted one wins. Ties also go
        // to the inverted one.
        if ((quatOfRotation * appliedInitialPartDirection - appliedInitialPartDirection).magnitude < (quatOfInvertedRotation * appliedInitialPartDirection - appliedInitialPartDirection).magnitude)
        {
            return quatOfRotation;
        }

        return quatOfInvertedRotation;
    }

    public override string write()
    {
        // f3 rounds each limit to three decimals, so 12.34567 becomes 12.346 in text while the
        // binary form keeps the full float. String.Format here and float.Parse in parseString both
        // follow the current culture.
        string line = String.Format("{0:f3} {1:f3} {2:f3} {3:f3} {4} {5}",
            this.flipLimMax,
            this.flipLimMin,
            this.limMax,
            this.limMin,
            this.isOriented ? 1 : 0,
            this.tag);

        return write(line);
    }

    public override byte[] writeBytes()
    {
        var mem = new System.IO.MemoryStream();
        var bw = new System.IO.BinaryWriter(mem);

        bw.Write(flipLimMax);
        bw.Write(flipLimMin);
        bw.Write(limMax);
        bw.Write(limMin);
        bw.Write(isOriented);
        bw.Flush();

        return writeBytes(mem.ToArray());
    }
}

/// <summary>
/// Grid connector whose (height + 1) × (width + 1) MatrixItem points each pair with single points
/// of a stud grid.
/// </summary>
public class Hole : Connectivity
{
    int height;
    int width;
    /// <summary>
    /// Indexed [columnIndex, rowIndex], with columnIndex in 0..height and rowIndex in 0..width. For
    /// example, height 2 and width 3 give 3 × 4 = 12 items.
    /// </summary>
    private MatrixItem[,] matrixItem;

    public enum HoleTypeT
    {
        Normal,
        Hood,
        Windshield,
        Roof
    }
    /// <summary>
    /// Assigned from SubType in parseBytes and copied by the copy constructor.
    /// </summary>
    public HoleTypeT HoleType { get; set; }

    public Hole()
    {
        height = 0;
        width = 0;
        matrixItem = new MatrixItem[0, 0];
    }

    public Hole(int height, int width)
    {
        ConnType = PhysicalT.Hole;

        this.height = height;
        this.width = width;
        matrixItem = new MatrixItem[height + 1,width + 1];
        for (int columnIndex = 0; columnIndex < height + 1; columnIndex++)
        {
            for (int rowIndex = 0; rowIndex < width + 1; rowIndex ++)
            {
                // Each item is bound to this hole, but ColumnIndex and RowIndex stay at 0, so
                // every item's LocalPosition is the origin until they are set.
                matrixItem[columnIndex, rowIndex] = new MatrixItem(this);                
            }           
        }
    }

    public Hole(string line)
    {
        ConnType = PhysicalT.Hole;
        parseString(line);
    }

    public Hole(Hole original) : base(original)
    {
        height = original.height;
        width = original.width;

        // Deep copy: every MatrixItem is cloned and then re-parented to this new hole, so the
        // clones read their direction and transform from the copy rather than the original.
        matrixItem = new MatrixItem[original.height + 1, original.width + 1];
        HoleType = original.HoleType;
        for (int columnIndex = 0; columnIndex < height + 1; columnIndex ++)
        {         
            for (int rowIndex = 0; rowIndex < width + 1; rowIndex++)
            {              
                matrixItem[columnIndex, rowIndex] = new MatrixItem(original.matrixItem[columnIndex, rowIndex]);
                matrixItem[columnIndex, rowIndex].ParentConn = this;
            }
        }
    }

    public Hole(System.IO.BinaryReader br)
    {
        ConnType = PhysicalT.Hole;
        parseBytes(br);
    }

    public int Height {
        get { return height; }
    }

    public int Width {
        get { return width; }
    }

    /// <summary>
    /// Returns the live array, so changes made to items through it alter this hole.
    /// </summary>
    public MatrixItem[,] MatrixItems {
        get { return matrixItem; }
    }

    private void parseBytes(System.IO.BinaryReader br)
    {
        base.parseBytes(br);

        // Dimensions and per-point values are int16 in the binary layout, read in the same nested
        // order writeBytes uses.
        height = br.ReadInt16();
        width = br.ReadInt16();
        matrixItem = new MatrixItem[height + 1, width + 1];
        for (var columnIndex = 0; columnIndex < height + 1; columnIndex++)
        {
            for (var rowIndex = 0; rowIndex < width + 1; rowIndex++)
            {
                matrixItem[columnIndex, rowIndex] = new MatrixItem(this);
                matrixItem[columnIndex, rowIndex].Altitude = br.ReadInt16();
                matrixItem[columnIndex, rowIndex].OccupiedArea = br.ReadInt16();
                // The indices are set here so that LocalPosition gives each point its grid offset.
                matrixItem[columnIndex, rowIndex].ColumnIndex = columnIndex;
                matrixItem[columnIndex, rowIndex].RowIndex = rowIndex;
            }

        }

        // HoleType is SubType cast to HoleTypeT, so this must come after base.parseBytes within
        // this method.
        HoleType = (HoleTypeT)SubType;
    }

    private int parseString(string line)
    {
        int i = base.parseString(line);
        string[] splitted = line.Split(' ');

        height = int.Parse(splitted[i + 1]); // y
        width = int.Parse(splitted[i + 2]); // x
        

        // The matrix is a single space-free token of comma-separated "altitude:area" entries. Note
        // that parseMatrixItem takes width before height.
        parseMatrixItem(width, height, splitted[i + 3]);

        return 0;
    }


    private void parseMatrixItem(int width, int height, string holeMatrixString)
    {
        // The array is allocated before validation, so a short matrix string leaves an array of
        // the right size whose entries are all null.
        matrixItem = new MatrixItem[height + 1, width + 1];

        string[] result = holeMatrixString.Split(',');
        int addArrayIndex = 0;

        //matrixItemは下の左から上の右の順で格納する
        //高さ分回る ( height / y(行))
        //幅分回る (width / x(列))
        if(result.Length < (width +1) * (height + 1) )
        {
            // Fewer entries than (width + 1) × (height + 1) stops parsing here; any extra entries
            // are ignored.
            return;
        }

        for (int columnIndex = 0; columnIndex < height + 1; columnIndex++)
        {
            for (int rowIndex = 0; rowIndex < width + 1; rowIndex++)
            {
                MatrixItem item = new MatrixItem(this);
                // addArrayIndex walks the flat list in write's order, so entry k lands at column k
                // / (width + 1) and row k % (width + 1). With width 3, entry 5 goes to column 1,
                // row 1.
                item.parseString(result[addArrayIndex++]);

                matrixItem[columnIndex, rowIndex] = item;
                item.ColumnIndex = columnIndex;
                item.RowIndex = rowIndex;
            }
        }
    }

    public override string write()
    {
        // Height comes first, matching the i + 1 read in parseString.
        string line = this.height + " " + this.width + " ";

        //matrixItemの左下から配置する
        for (int i = 0; i < this.height + 1; i++)
        {
            for (int j = 0; j < this.width + 1; j ++)
            {
                // Writes the current OccupiedArea, not OriginalOccupiedArea, with a comma after
                // each entry.
                line += this.matrixItem[i,j].Altitude + ":" + this.matrixItem[i,j].OccupiedArea + ",";
            }
        }

        // Drops the trailing comma. For example, height 0 and width 1 with points 10:4 and 20:4
        // give "0 1 10:4,20:4".
        return write(line.Substring(0, line.Length - 1));
    }

    public override byte[] writeBytes()
    {
        var mem = new System.IO.MemoryStream();
        var bw = new System.IO.BinaryWriter(mem);

        // Same order that parseBytes reads: height, width, then altitude and occupied area for
        // each point.
        bw.Write((short)height);
        bw.Write((short)width);
        for (int i = 0; i < height + 1; i++)
        {
            for (int j = 0; j < width + 1; j++)
            {
                bw.Write((short)matrixItem[i, j].Altitude);
                bw.Write((short)matrixItem[i, j].OccupiedArea);
            }
        }
        bw.Flush();

        return writeBytes(mem.ToArray());
    }
}

/// <summary>
/// One grid point of a Hole or of a stud grid. It acts as its own connector but takes its
/// direction, type, part and transform from parentConn, adding only its altitude, occupied area and
/// grid indices.
/// </summary>
public class MatrixItem : IConnectivity
{
    /// <summary>
    /// OccupiedArea of a grid point whose whole area is taken (the least a stud needs to join).
    /// </summary>
    public enum OccupiedAreaType : uint
    {
        Full = 4,
    }

    /// <summary>
    /// A parentless item makes the delegating properties below throw until ParentConn is set.
    /// </summary>
    public MatrixItem()
    {
        altitude = 0;
        originalOccupiedArea = 0;
        this.parentConn = null;
    }

    public MatrixItem(Connectivity parent) : this()
    {
        this.parentConn = parent;
    }

    public MatrixItem(MatrixItem original)
    {
        // The cached position is copied too, so a copy keeps its source's world position until one
        // of the update methods runs.
        this.m_cachedPosition = original.m_cachedPosition;
        this.parentConn = original.ParentConn;
        this.altitude = original.altitude;
        this.originalOccupiedArea = original.originalOccupiedArea;
        this.occupiedArea = original.occupiedArea;
        this.columnIndex = original.columnIndex;
        this.rowIndex = original.rowIndex;
    }

    /// <summary>
    /// Always 0 for a grid point.
    /// </summary>
    public float Length { 
        get { return 0f; }
    }

    /// <summary>
    /// The empty setter here, and those on OriginalConn, ParentPart and OriginalParentPart, discard
    /// the assigned value; reads always come from the parent or from this item.
    /// </summary>
    public int SubType {
        get {
            return this.parentConn.SubType;
        }

        set {

        }
    }

    public IConnectivity OriginalConn {
        get {
            // A grid point is its own original connector.
            return this;
        }

        set {

        }
    }

    public LDrawPart ParentPart {
        get {
            return this.parentConn.ParentPart;
        }

        set {

        }
    }

    public LDrawPart OriginalParentPart
    {
        get {
            return this.parentConn.OriginalParentPart;
        }

        set {

        }
    }


    public Vector3 LocalDirectionVector {
        get {
            return this.parentConn.LocalDirectionVector;
        }
        set {
            // Writes through to the parent, so it changes the direction of every point that shares
            // that parent.
            parentConn.LocalDirectionVector = value;
        }
    }

    public Vector3 DirectionVector { 
        get {
            return this.parentConn.DirectionVector; 
        }
    }

    public Vector3 LocalFrontDirectionVector {
        get {
            return this.parentConn.LocalFrontDirectionVector;
        }
        set {
            parentConn.LocalFrontDirectionVector = value;
        }
    }

    public Vector3 FrontDirectionVector {
        get {
            return this.parentConn.FrontDirectionVector;
        }
    }

    public PhysicalT ConnType { 
        get { return this.parentConn.ConnType; }
        // Also writes through, changing the type of the parent and of all its points.
        set { this.parentConn.ConnType = value; }
    }

    public Matrix4x4 TransformMatrix { 
        get { return this.parentConn.TransformMatrix; }

        set {
            // Sets the parent's transform and then refreshes this point's cache. Other points of
            // the same parent keep their old caches until they are updated.
            parentConn.TransformMatrix = value;
            updateConnectivityOrientationInfo();
        }
    }

    /// <summary>
    /// Vector3.zero means "not yet computed", so a point whose world position is exactly the origin
    /// is recomputed on every read.
    /// </summary>
    protected Vector3 m_cachedPosition = Vector3.zero;

    /// <summary>
    /// このメソッドに大域的な処理を入れないこと
    /// 親が出力可能になってから行う必要がある
    /// </summary>
    public Vector3 Position {
        get {
            if (this.m_cachedPosition == Vector3.zero) {
                if (ParentPart != null && ParentConn != null) {
                    // The world position is the part transform applied to the parent connector's
                    // transform applied to the grid offset. Once cached, it stays until an update
                    // method or the TransformMatrix setter overwrites it.
                    m_cachedPosition = ParentPart.TransformMatrix.MultiplyPoint3x4(ParentConn.TransformMatrix.MultiplyPoint3x4(LocalPosition));
                } else {
                    // 親が設定されていないときは、ローカル座標を位置とする。
                    m_cachedPosition = LocalPosition;
                }
            }
            return m_cachedPosition;
        }
    }

    public Vector3 LocalPosition {
        get {
            // Ten units per grid step, with rowIndex on x, columnIndex on z and y always 0; row 2,
            // column 1 gives (20, 0, 10).
            return new Vector3(rowIndex * 10, 0 , columnIndex * 10);
        }
    }

    /// <summary>
    /// Selects which pairings isConnectable allows.
    /// </summary>
    protected int altitude;
    /// <summary>
    /// The value as parsed; occupiedArea starts equal to it and can later be changed through
    /// OccupiedArea.
    /// </summary>
    protected int originalOccupiedArea;
    protected int occupiedArea;

    public int Altitude {
        get {
            return altitude;
        }

        set {
            altitude = value;
        }
    }

    public int OccupiedArea {
        get {
            return occupiedArea;
        }

        set {
            occupiedArea = value;
        }
    }

    public int OriginalOccupiedArea
    {
        get
        {
            return originalOccupiedArea;
        }

        set
        {
            originalOccupiedArea = value;
        }
    }


    protected int columnIndex;
    public int ColumnIndex {
        get {
            return columnIndex;
        }

        set {
            columnIndex = value;
        }
    }

    protected int rowIndex;
    public int RowIndex {
        get {
            return rowIndex;
        }

        set {
            rowIndex = value;
        }
    }

    protected IConnectivity parentConn;
    public IConnectivity ParentConn {
        get {
            return parentConn;
        }

        set {
            parentConn = value;
        }
    }


    // holeの文字列をHoleItemクラスのデータに変換する
    public int parseString(string line)
    {
        // Null input leaves every value unchanged; the method always returns 0.
        if (line == null)
        {
            return 0;
        }

        // Accepts "altitude", "altitude:area" or "altitude:area:x"; a third field is not read, and
        // a non-integer field makes int.Parse throw.
        string[] splitted = line.Split(':');
        if (splitted.Length == 0)
        {
            return 0;
        }
        altitude = int.Parse(splitted[0]);
        if (splitted.Length == 3) 
        {
            originalOccupiedArea = int.Parse(splitted[1]);
            occupiedArea = originalOccupiedArea;
        } else if (splitted.Length == 2) {
            originalOccupiedArea = int.Parse(splitted[1]);
            occupiedArea = originalOccupiedArea;
        } else {
            // With a single field, only the original area is reset to 0; occupiedArea keeps its
            // earlier value.
            originalOccupiedArea = 0;
        }


        return 0;
    }


    public void updateConnectivityOrientationInfo()
    {
        // Without a parent part there is no world transform to apply, so the cache is left as it
        // is.
        if (ParentPart == null)
        {
            return;
        }
        updateConnectivityOrientationInfo(ParentPart.TransformMatrix);
    }


    public void updateConnectivityOrientationInfo(Matrix4x4 newTransform)
    {
        if (this.parentConn == null)
        {
            return;
        }


        // The parent is updated before the cache is recomputed, so the recomputation reads
        // ParentConn.TransformMatrix after that update.
        this.ParentConn.updateConnectivityOrientationInfo(newTransform);
        m_cachedPosition = newTransform.MultiplyPoint3x4(this.ParentConn.TransformMatrix.MultiplyPoint3x4(this.LocalPosition));
    }

    public void updateMatrixOrientationInfo(Matrix4x4 newTransform)
    {
        if (this.parentConn == null)
        {
            return;
        }
        // Recomputes only this point's cache from the given part transform, leaving the parent
        // connector untouched.
        m_cachedPosition = newTransform.MultiplyPoint3x4(this.ParentConn.TransformMatrix.MultiplyPoint3x4(this.LocalPosition));

    }

    public bool isConnectable(IConnectivity conn)
    {
        // Yields null when conn is not a MatrixItem, which makes the check below fail.
        MatrixItem toMatrixItem = conn as MatrixItem;

        //何かが準備できていなければ、中断する
        if (this.parentConn == null)
        {
            Debug.Log("parent is null");
            return false;
        }
        if (toMatrixItem == null)
        {
            return false;
        }
        if (toMatrixItem.ParentConn == null)
        {
            return false;
        }


        MatrixItem stud = null;
        MatrixItem hole = null;

        // どちらがStudかを決める
        if (parentConn.GetType() == typeof(Stud))
        {
            // Roles are chosen by exact runtime type, so subclasses of Stud do not count. A parent
            // of type Stud makes this point the stud, and two stud points never pair.
            if (toMatrixItem.ParentConn.GetType() == typeof(Stud)) { return false; }
            stud = this;
            hole = toMatrixItem;
        } else {
            // Otherwise this point is the hole, and a partner whose parent is also exactly a Hole
            // is rejected.
            if (toMatrixItem.parentConn.GetType() == typeof(Hole)) { return false; }
            stud = toMatrixItem;
            hole = this;
        }

        // The stud point needs an OccupiedArea of at least 4, the value of OccupiedAreaType.Full;
        // the hole point's area is not checked.
        if (stud.OccupiedArea < 4) { return false; }

        // Allowed stud/hole altitude pairs: a stud at -2 pairs with any hole altitude; 10 with 10
        // or 20; 20 with 10, 20 or 30; 3 and 60 with 20; 40 with 40; 50 with 50. Every other stud
        // altitude, including -1, fails. For example, stud 20 with hole 30 passes and stud 10 with
        // hole 30 fails.
        switch (stud.Altitude)
        {
            case -2:
                return true;
            case 10:
                switch (hole.Altitude)
                {
                    case 10:
                    case 20:
                        return true;
                    default:
                        return false;
                }
            case 20:
                switch (hole.Altitude)
                {
                    case 10:
                    case 20:
                    case 30:
                        return true;
                    default:
                        return false;
                }
            case 3:
                if (hole.Altitude == 20) { return true; }
                return false;
            case 40:
                if (hole.Altitude == 40) { return true; }
                return false;
            case 50:
                if (hole.Altitude == 50) { return true; }
                return false;
            case 60:
                if (hole.Altitude == 20) { return true; }
                return false;
            case -1:
                return false;
            default:
                return false;
        }
    }



    /// <summary>
    /// check connectable to toMatrixItem with all touching.
    /// it means that player drag and release the part.
    /// </summary>
    public bool isConnectableWithRotation(IConnectivity toMatrixItem)
    {

        if (!isConnectable(toMatrixItem))
        {
            return false;
        }

        float dot = Vector3.Dot(this.DirectionVector, toMatrixItem.DirectionVector);
        // Here the direction tolerance is about 45.6 degrees (acos 0.7), looser than the 0.9999
        // used by Fixed's transform test.
        if (dot < 0.7f)
        {
            return false;
        }


        return true;
    }

    /// <summary>
    /// check connectable to toMatrixItem with rotation.
    /// it means that player drag part, but don't need to release the part.
    /// if player releases the part, release the part and then check connectable with transform
    /// </summary>
    public bool isConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toMatrixItem)
    {

        if (!isConnectable(toMatrixItem))
        {
            return false;
        }

        float dot = Vector3.Dot(testQuaternionOfPart * this.LocalDirectionVector, toMatrixItem.DirectionVector);
        // Under a trial rotation, any positive dot passes.
        if (dot < 0.000001f)
        {
            return false;
        }
        return true;

    }

    public bool isConnectableWithTransform(IConnectivity toMatrixItem)
    {

        // Reuses the 0.7 direction check, so this test differs from the rotation test only by the
        // distance limit.
        if (!isConnectableWithRotation(toMatrixItem))
        {
            return false;
        }

        float dist = (this.Position - toMatrixItem.Position).magnitude;
        if (dist > Extenstions.UnitValueXZ(GridType.Fine))
        {
            return false;
        }

        return true;
    }


    /// <summary>
    /// judging under the current part matrix transformation
    /// the side of the connectable area exists yet
    /// need to consider whether the toConn and the fromConn's position is same.
    /// </summary>
    public bool isConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toMatrixItem)
    {
        // Only the rotation part of the trial transform is used for the direction test; the full
        // transform positions the point for the distance test.
        if (!isConnectableWithRotation(Matrix4x4Utility.getQuaternionFromTransformMatrix(testTransformOfPart), toMatrixItem))
        {
            return false;
        }

        // The trial world position chains the trial part transform, the parent connector's
        // transform and the grid offset, the same chain Position uses for the current pose.
        float dist = (testTransformOfPart.MultiplyPoint3x4(parentConn.TransformMatrix.MultiplyPoint3x4(this.LocalPosition)) - toMatrixItem.Position).magnitude;
        if (dist > Extenstions.UnitValueXZ(GridType.Fine))
        {
            return false;
        }

        return true;
    }


    public ConnectivityTestResult getTransformMatrixForConnection(
        IConnectivity toConn,
        Vector3 fromOffset,
        Vector3 toOffset)
    {
        // Returns the single-argument overload's result as it is.
        return getTransformMatrixForConnection(toConn);
    }

    //Adjust for two-way connection with vector 
    public ConnectivityTestResult getTransformMatrixForConnection(
        IConnectivity toConn,
        Vector3 fromOffset,
        Vector3 toOffset,
        IConnectivity fromConn2,
        IConnectivity toConn2,
        Vector3 fromOffset2,
        Vector3 toOffset2)
    {
        ConnectivityTestResult ret = new ConnectivityTestResult() ;
        ret.ConnFrom = this;
        ret.ConnTo = toConn;
        //MatrixItemの三次元ベクトルから回転をかける
        if (!isConnectable(toConn))
        {
            // When the points cannot connect, returns without setting NewTransform or IsSuccess.
            return ret;
        }

        Quaternion initialPartQuaternion = Matrix4x4Utility.getQuaternionFromTransformMatrix(this.ParentPart.TransformMatrix);

        // Turns the vector between the two offset source points onto the vector between the two
        // offset target points, after first applying the part's current rotation. For example,
        // source points (0,0,0) and (10,0,0) with targets (0,0,0) and (0,0,10) give a 90-degree
        // turn about Y.
        Quaternion quatOfRotation2 = Quaternion.FromToRotation(fromConn2.Position + fromOffset2 - (Position + fromOffset), toConn2.Position + toOffset2 - (toConn.Position + toOffset)) * initialPartQuaternion;
        // The translation puts this point, rotated into the new orientation, onto toConn's
        // position; the result is an absolute pose, not a delta.
        Vector3 moveOffset = toConn.Position - quatOfRotation2 * this.ParentConn.TransformMatrix.MultiplyPoint3x4(this.LocalPosition);
        Matrix4x4 newTransform = Matrix4x4.TRS(
            moveOffset,
            quatOfRotation2,
            Vector3.one);

        ret.IsSuccess = true;
        ret.NewTransform = newTransform;
        return ret;
    }

    public ConnectivityTestResult getTransformMatrixForConnection(
        Camera camera,
        float screenDepthOfToConn,
        Matrix4x4 parentPartInitialTransform,
        IConnectivity toConn)
    {
        ConnectivityTestResult ret = new ConnectivityTestResult();
        ret.ConnFrom = this;
        ret.ConnTo = toConn;
        // This overload sets IsSuccess to true without running any fit test.
        ret.IsSuccess = true;

        MatrixItem toMatrixItem = toConn as MatrixItem;

        //まずはパーツを子全体まで含めて回転を適用する
        Quaternion quatOfInitialPart = Matrix4x4Utility.getQuaternionFromTransformMatrix(parentPartInitialTransform);

        // toMatrixItem has static type MatrixItem, so this call binds to the four-direction
        // overload that also snaps the front direction. The cast must succeed, because its result
        // is dereferenced.
        Quaternion quatOfRotationForConnection = getRotationForConnection(quatOfInitialPart, toMatrixItem);

        //fromConnはもとの回転変換の影響を受けて位置がずれているので、quatOfRotationForConnectionを適用した上で個々のパーツの子の影響物も姿勢を考慮して位置を計算する。
        Vector3 moveOffset = toMatrixItem.Position - quatOfRotationForConnection * this.parentConn.TransformMatrix.MultiplyPoint3x4(this.LocalPosition);
        Matrix4x4 newTransform = Matrix4x4.TRS(
            moveOffset, 
            quatOfRotationForConnection,
            Vector3.one);
        // Turns the absolute pose into a delta D for which D * parentPartInitialTransform equals
        // that pose, as Fixed and Hinge do on success.
        newTransform *= parentPartInitialTransform.inverse;

        ret.NewTransform = newTransform;

        return ret;
    }


    public ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn)
    {
        ConnectivityTestResult ret = new ConnectivityTestResult();
        ret.ConnFrom = this;
        ret.ConnTo = toConn;
        ret.IsSuccess = true;

        MatrixItem toMatrixItem = toConn as MatrixItem;

        // Starts from the part's current transform rather than a supplied one, and the result
        // stays absolute.
        Quaternion quatOfInitialPart = Matrix4x4Utility.getQuaternionFromTransformMatrix(this.ParentPart.TransformMatrix);

        // toConn is typed IConnectivity here, so this call binds to the direction-only overload
        // and applies no front snapping, unlike the Camera overload.
        Quaternion quatOfRotationForConnection = getRotationForConnection(quatOfInitialPart, toConn);

        // fromConnはもとの回転変換の影響を受けて位置がずれて居るので、quatOfRotationForConnectionを適用して個々のパーツの回転を姿勢を考慮して位置を計算する。
        Vector3 moveOffset = toMatrixItem.Position - quatOfRotationForConnection * this.ParentConn.TransformMatrix.MultiplyPoint3x4(this.LocalPosition);
        Matrix4x4 newTransform = Matrix4x4.TRS(
            moveOffset, 
            quatOfRotationForConnection,
            Vector3.one);

        ret.NewTransform = newTransform;
        return ret;
    }



    /// <summary>
    ///method to find rotation angle and try consistent from x, z, -x, -z directions
    /// </summary>
    public Quaternion getRotationForConnection(Quaternion initialPartQuaternion, MatrixItem toMatrixItem)
    {
        Vector3 appliedInitialPartDirection = initialPartQuaternion * this.LocalDirectionVector;
        // Unlike Fixed and Hinge, the rotation built here includes initialPartQuaternion, so the
        // method returns the full new orientation rather than a delta.
        Quaternion quatOfRotation = Quaternion.FromToRotation(appliedInitialPartDirection, toMatrixItem.DirectionVector) * initialPartQuaternion;

        //matrixItemの左と右
        Vector3 appliedMatrixItemColumn1 = quatOfRotation * parentConn.TransformMatrix.MultiplyVector(Vector3.left);
        Vector3 appliedMatrixItemColumn2 = -appliedMatrixItemColumn1;
        //matrixItemの上と下
        Vector3 appliedMatrixItemRow1 = quatOfRotation * parentConn.TransformMatrix.MultiplyVector(Vector3.forward);
        Vector3 appliedMatrixItemRow2 = -appliedMatrixItemRow1;

        //4方向のうち一番近いベクトルを保持させておく
        Vector3 minVector = appliedMatrixItemRow1;
        //その時の誤差
        float minError = (appliedMatrixItemRow1 - toMatrixItem.FrontDirectionVector).magnitude;

        float err;
        err = (appliedMatrixItemColumn1 - toMatrixItem.FrontDirectionVector).magnitude;
        if (err < minError)
        {
            minVector = appliedMatrixItemColumn1;
            minError = err;
        }

        err = (appliedMatrixItemColumn2 - toMatrixItem.FrontDirectionVector).magnitude;
        if (err < minError)
        {
            minVector = appliedMatrixItemColumn2;
            minError = err;
        }

        err = (appliedMatrixItemRow2 - toMatrixItem.FrontDirectionVector).magnitude;
        if (err < minError)
        {
            minVector = appliedMatrixItemRow2;
            minError = err;
        }

        // A final turn snaps the chosen axis onto the target front. For example, a target front 10
        // degrees from the posed left axis and 80 degrees from forward selects left, and the extra
        // turn is 10 degrees.
        quatOfRotation = Quaternion.FromToRotation(minVector, toMatrixItem.FrontDirectionVector) * quatOfRotation;
        return quatOfRotation;
    }

    public Quaternion getRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn)
    {
        Vector3 appliedInitialPartDirection = initialPartQuaternion * this.LocalDirectionVector;
        // Aligns the direction only, and includes initialPartQuaternion in the result.
        Quaternion quatOfRotation = Quaternion.FromToRotation(appliedInitialPartDirection, toConn.DirectionVector) * initialPartQuaternion;

        return quatOfRotation;
    }

    /// <summary>
    /// Reads nothing; grid point values are read by Hole.parseBytes.
    /// </summary>
    public void parseBytes(System.IO.BinaryReader br)
    {
    }

    public string write()
    {
        // Grid point text is produced by Hole.write, not here.
        return string.Empty;
    }

    public byte[] writeBytes()
    {
        // Returns null; Hole.writeBytes emits the grid point bytes.
        return null;
    }
}
