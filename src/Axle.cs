/*
 * Models an axle-style connection point (axles, bars, pins, clips, holes and sockets, told apart
 * by SubType) and decides whether two such points can join and where the part must sit when they
 * do. The text and binary constructors let the base class read the shared fields first, then read
 * the caps, length and grabbing flags, and derive the cross-type flag and AxleType from SubType.
 * isConnectable checks subtype compatibility, and the rotation and transform checks add direction
 * and position tests on top of it. getProjectedDistance does the position test along the partner's
 * axis. getTransformMatrixForConnection combines getRotationForConnection, getProjectedDistance
 * and grid snapping to build a candidate part transform, then checks it again before returning it.
 */
using System;
using System.IO;
using UnityEngine;

public class Axle : Connectivity
{
    /// <summary>
    /// Caps stop the partner from sliding past this connector's ends; getProjectedDistance snaps to
    /// the capped end instead of letting the overlap run on.
    /// </summary>
    private bool isStartCapped;
    private bool isEndCapped;
    /// <summary>
    /// Kept in internal units: parseString multiplies the text value by 25 and write divides by 25,
    /// so a text value of 0.4 is stored as 10. The binary form stores the internal value unchanged.
    /// </summary>
    public float length;
    private bool isGrabbing;
    /// <summary>
    /// When set, getProjectedDistance rejects any partner whose isGrabbing flag is clear. The same
    /// test is also run with the two sides swapped.
    /// </summary>
    private bool isRequrireGrabbing;
    private bool isCrossType = false;
    /// <summary>
    /// Scratch storage for the four candidate distances in getRotationForConnection. Each call
    /// reuses it instead of allocating a new array. Field initializers run for every instance, so
    /// copies get their own array.
    /// </summary>
    float[] m_distTemp = new float[4]; //optimization

    //Other members
    private AxleT axleType;

    /// <summary>
    /// Leaves axleType at the enum's default value and does not touch SubType, so AxleType and
    /// SubType are only in step once one of them is assigned.
    /// </summary>
    public Axle()
    {
        ConnType = PhysicalT.Axle;
        isStartCapped = false;
        isEndCapped = false;
        length = 0;
        isGrabbing = false;
        isRequrireGrabbing = false;
        isCrossType = false;
    }
    
    /// <summary>
    /// Reads one text line. See parseString for where the axle tokens sit after the base tokens.
    /// </summary>
    public Axle(string line)
	{
        ConnType = PhysicalT.Axle;
        parseString(line);
    }

    /// <summary>
    /// base(original) copies the shared fields. Every axle-specific field is copied here, so the
    /// copy connects exactly like the original.
    /// </summary>
    public Axle(Axle original)
        :
        base(original)
    {
        this.isStartCapped = original.isStartCapped;
        this.isEndCapped = original.isEndCapped;
        this.length = original.length;
        this.isGrabbing = original.isGrabbing;
        this.isRequrireGrabbing = original.isRequrireGrabbing;
        this.isCrossType = original.isCrossType;
        this.axleType = original.axleType;
    }

    /// <summary>
    /// Reads from the stream's current position. The record layout must match writeBytes.
    /// </summary>
    public Axle(BinaryReader br)
    {
        ConnType = PhysicalT.Axle;
        parseBytes(br);
    }

    // Get
    public AxleT AxleType
    {
        get { return axleType; }
        // Assigning AxleType also writes SubType, which the compatibility table and the SubType
        // tests in getProjectedDistance read.
        set { axleType = value; SubType = (int)axleType; }
    }
    public bool IsCrossType { get { return isCrossType; } }
    public bool IsStartCapped { get { return isStartCapped; } }
    public bool IsEndCapped { get { return isEndCapped; } }
    public override float Length { get { return length; } }
    public bool IsGrabbing { get { return isGrabbing; } }
    public bool IsRequireGrabbing { get { return isRequrireGrabbing; } }

    //Binary input/output functions
    private void parseBytes(BinaryReader br)
    {
        // The base fields come first in the stream. The four flags and the length follow in the
        // order writeBytes writes them.
        base.parseBytes(br);
        isStartCapped = br.ReadBoolean();
        isEndCapped = br.ReadBoolean();
        // The raw length goes through roundFloat with a 0.0001 step, which absorbs tiny float
        // noise from the stored value.
        length = LDrawPrimitive.roundFloat(br.ReadSingle(), 0.0001f);
        isGrabbing = br.ReadBoolean();
        isRequrireGrabbing = br.ReadBoolean();

        // The binary path and the text path at parseString both treat subtypes 6, 7 and 9 as
        // cross-type. Keep both lists in step if either changes.
        if (SubType == 6 || SubType == 7 || SubType == 9) isCrossType = true;
        else isCrossType = false;

        // SubType was set by base.parseBytes, so the enum value mirrors whatever number the record
        // held.
        axleType = (AxleT)SubType;
    }

    //Text input/output functions
    private int parseString(string line)
    {
        // base.parseString reports how many tokens it used, so the axle fields sit at tokenCount+1
        // through tokenCount+5. A flag is true only when its token is exactly 1. A token that is
        // not an integer makes int.Parse throw a FormatException.
        int tokenCount = base.parseString(line);
        string[] tokens = line.Split(' ');
        isStartCapped = (int.Parse(tokens[tokenCount + 1]) == 1) ? true : false;
        isEndCapped = (int.Parse(tokens[tokenCount + 2]) == 1) ? true : false;
        // Scaled by 25 into internal units; for example, "0.4" becomes 10.
        length = float.Parse(tokens[tokenCount + 3]) * 25f;
        isGrabbing = (int.Parse(tokens[tokenCount + 4]) == 1) ? true : false;
        isRequrireGrabbing = (int.Parse(tokens[tokenCount + 5]) == 1) ? true : false;

        if (SubType == 6 || SubType == 7 || SubType == 9) isCrossType = true;
        else isCrossType = false;

        axleType = (AxleT)SubType;

        // Always returns 0; callers get nothing back from the axle-specific tokens.
        return 0;
    }

    /// <summary>
    /// A pure type check that ignores position and direction. The other connector's SubType is
    /// looked up against a fixed list for this connector's SubType. Any pairing not listed, and any
    /// SubType with no case, returns false.
    /// </summary>
    public override bool isConnectable(IConnectivity conn)
    {
        // Rejecting non-axle types here lets later code, such as getProjectedDistance, cast the
        // partner to Axle after this call succeeds.
        if (conn == null || conn.ConnType != PhysicalT.Axle)
        {
            return false;
        }

        AxleT toSubtype = (AxleT)conn.SubType;

        switch ((AxleT)SubType)
        {
            case AxleT.Axle:
            case AxleT.AxleWithGuard:
                if (toSubtype == AxleT.TechnicPinSocket ||
                    toSubtype == AxleT.AxleSocket ||
                    toSubtype == AxleT.RoundHole ||
                    toSubtype == AxleT.TechnicPinSocket)
                    return true;
                break;

            case AxleT.AxleSocket:
                if (toSubtype == AxleT.Axle ||
                    toSubtype == AxleT.AxleWithGuard ||
                    toSubtype == AxleT.Bar ||
                    toSubtype == AxleT.BarWithPinSocket) return true;
                break;

            case AxleT.Bar:
                if (toSubtype == AxleT.Clip ||
                    toSubtype == AxleT.AxleSocket ||
                    toSubtype == AxleT.TechnicPin) return true;
                break;

            case AxleT.BarForRoundHole:
                if (toSubtype == AxleT.RoundHole) return true;
                break;

            case AxleT.BarWithPinSocket:
                if (toSubtype == AxleT.Clip ||
                    toSubtype == AxleT.AxleSocket ||
                    toSubtype == AxleT.TechnicPin || toSubtype == AxleT.Pin) return true;
                break;

            case AxleT.Clip:
                if (toSubtype == AxleT.Bar ||
                    toSubtype == AxleT.BarWithPinSocket) return true;
                break;

            case AxleT.Pin:
                if (toSubtype == AxleT.PinSocket ||
                    toSubtype == AxleT.BarWithPinSocket)
                    return true;
                break;

            case AxleT.PinSocket:
                if (toSubtype == AxleT.Pin)
                    return true;
                break;

            case AxleT.RoundHole:
                if (toSubtype == AxleT.Axle ||
                    toSubtype == AxleT.AxleWithGuard ||
                    toSubtype == AxleT.BarForRoundHole ||
                    toSubtype == AxleT.TechnicPin ||
                    toSubtype == AxleT.TechnicPinWOHole) return true;
                break;

            case AxleT.TechnicPin:
                if (toSubtype == AxleT.TechnicPinSocket ||
                    toSubtype == AxleT.RoundHole ||
                    toSubtype == AxleT.Bar ||
                    toSubtype == AxleT.BarWithPinSocket) return true;
                break;

            case AxleT.TechnicPinWOHole:
                if (toSubtype == AxleT.TechnicPinSocket ||
                    toSubtype == AxleT.RoundHole) return true;
                break;

            case AxleT.TechnicPinSocket:
                if (toSubtype == AxleT.TechnicPin ||
                    toSubtype == AxleT.TechnicPinWOHole ||
                    toSubtype == AxleT.Axle ||
                    toSubtype == AxleT.AxleWithGuard) return true;
                break;
        }

        return false;
    }

    /// <summary>
    /// The axes must be within about 45 degrees of parallel or antiparallel, since |dot| must reach
    /// 0.7. For example, a dot of 0.5 fails, while -0.8 passes because opposite directions are
    /// allowed.
    /// </summary>
    public override bool isConnectableWithRotation(IConnectivity toConn)
    {
        if (!isConnectable(toConn)) return false;

        float dot = Vector3.Dot(DirectionVector, toConn.DirectionVector);
        if (dot < 0.7f && dot > -0.7f)  //Not parallel enough.
            return false;

        return true;
    }

    /// <summary>
    /// First runs the current-direction test above, then applies the candidate rotation to this
    /// connector's local direction. The candidate is rejected only when it is almost exactly
    /// orthogonal to the partner (|dot| below 1e-5).
    /// </summary>
    public override bool isConnectableWithRotation(Quaternion testQuaternionOfPart, IConnectivity toConn)
    {
        if (!isConnectableWithRotation(toConn)) return false;

        float dot = Vector3.Dot(
          testQuaternionOfPart * LocalDirectionVector,
          toConn.DirectionVector);
        if (1e-05f > dot && dot > -1e-05f)  //Orthogonal.
            return false;

        return true;
    }

    public override bool isConnectableWithTransform(IConnectivity toConn)
    {
        if (this.isConnectable(toConn) == false) return false;

        //First - check out if the generation can be done.
        float dot = Vector3.Dot(this.DirectionVector, (Position - toConn.Position).normalized);
        // if they are not at the same line
        if ((Position - toConn.Position).magnitude > 0.001f && Math.Abs(dot) < 0.9f)
        {
            // Positions within 0.001 of each other skip the collinearity test, because normalizing
            // an offset that small gives no usable direction. Otherwise the line between the two
            // positions must lie close to this connector's axis.
            return false;
        }

        //Not parallel = no connection.
        dot = Vector3.Dot(DirectionVector, toConn.DirectionVector);

        if (Math.Abs(dot) < 0.9f) //Degree differ more than 25 degrees
            return false;

        //Position
        float dist = 0;
        bool isFront = false;
        // Checks the current parent transform with a tight 0.01 tolerance. The distance and
        // direction outputs are thrown away; only the pass or fail result is used.
        if (!getProjectedDistance(ParentPart.TransformMatrix,
            toConn,
            out dist,
            out isFront, 0.01f))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks only the projected distance for the candidate transform. Inside it, the direction
    /// test rejects nothing but near-orthogonal axes.
    /// </summary>
    public override bool isConnectableWithTransform(Matrix4x4 testTransformOfPart, IConnectivity toConn)
    {
        float dist = 0f;
        bool isFront;
        return getProjectedDistance(testTransformOfPart,
            toConn,
            out dist,
            out isFront,
            0.01f);
    }

    /// <summary>
    /// Finds res, the signed distance along the partner's axis from this connector (placed by
    /// testTransformOfPart) to the partner. It then returns false if the two segments are out of
    /// reach by more than offset, or clamps res to a cap or end where they still touch. outDistance
    /// is how far back along the partner's direction this connector should sit from the partner's
    /// position. isSameDirection reports whether the axes point the same way.
    /// </summary>
    private bool getProjectedDistance(Matrix4x4 testTransformOfPart,
        IConnectivity toConn,
        out float outDistance,
        out bool isSameDirection,
        float offset = 0.01f)
    {
        // The outputs are set before any early return, so callers always read defined values.
        outDistance = 0;
        isSameDirection = false;

        if (!isConnectable(toConn)) return false;
        Axle to = (Axle)toConn;

        // Grabbing is required in both directions. If this connector requires grabbing and the
        // partner's isGrabbing is false, the pair fails, and the same holds with the roles
        // swapped.
        if (isRequrireGrabbing && (!to.isGrabbing))
            return false;
        if (to.isRequrireGrabbing && (!isGrabbing))
            return false;

        // This connector's direction comes from the test transform, while the partner keeps its
        // current world direction.
        float dot = Vector3.Dot(
            testTransformOfPart.MultiplyVector(LocalDirectionVector),
            toConn.DirectionVector);
        if (1e-05f > dot && dot > -1e-05f)  //Orthogonal.
            return false;

        // Example: with the partner at (0,10,0), this connector at the origin and the partner's
        // axis pointing up, res is 10.
        float res = Vector3.Dot(
            toConn.Position - testTransformOfPart.MultiplyPoint3x4(LocalPosition),
            toConn.DirectionVector);

        // Rounding to hundredths, for example 3.14159 to 3.14, lets nearly equal placements
        // compare equal in the threshold tests below.
        res = Mathf.Round(res * 100f) / 100f;

        // Local copies, so the guard adjustments below never change the stored length or cap
        // fields.
        float mylength = length;
        float tolength = to.length;
        bool iswitharmEndCap = isEndCapped;
        bool isToWitharmEndCap = to.isEndCapped;

        // A guarded axle acts as end-capped and, unless its partner is a TechnicPinSocket, loses 2
        // units of usable length; for example, 40 becomes 38.
        if (axleType == AxleT.AxleWithGuard)
        {
            iswitharmEndCap = true;
            if (to.axleType != AxleT.TechnicPinSocket)
            {
                mylength -= 2f;
            }
        }

        if (to.axleType == AxleT.AxleWithGuard)
        {
            isToWitharmEndCap = true;
            if (axleType != AxleT.TechnicPinSocket)
            {
                tolength -= 2f;
            }
        }

        // Same direction: contact needs res between -(mylength+offset) and tolength+offset. For
        // example, with mylength 20, tolength 40 and offset 0.01, res 45 fails and res -10
        // continues. The cap branches are tried in order, and the first one that matches decides
        // the result.
        if (dot > 0)    //If they are at the same direction
        {
            isSameDirection = true;
            if (res > (tolength + offset) || res < -(mylength + offset)) //If they do not contact with each other.
                return false;

            //Start-Cap
            if (isStartCapped && res > 0)
            {
                // A start-capped connector allows a positive res only up to offset, then snaps it
                // flush to 0.
                if (res > offset)   //If not contact
                    return false;

                outDistance = 0;
                return true;
            }

            //to Arm End Cap
            if (iswitharmEndCap && (res + mylength < tolength))
            {
                // Example: mylength 38, tolength 40, res 1.995. Then res+mylength is 39.995, which
                // is not below 39.99, so the pair is accepted and outDistance becomes 2, putting
                // both ends level.
                if (res + mylength < (tolength - offset))   //If not contact
                    return false;
                outDistance = tolength - mylength;
                return true;
            }

            //to d-Shaft Start Cap
            if (to.isStartCapped && res < 0)
            {
                // The partner's start cap allows a negative res only down to -offset, then snaps
                // it to 0.
                if (res < -offset)    //If not contact
                    return false;

                outDistance = 0;
                return true;
            }

            //to Arm End Cap
            if (isToWitharmEndCap && (res + mylength > tolength))
            {
                // Past the partner's capped end by no more than offset, the ends are placed level
                // at tolength-mylength.
                if (res + mylength > tolength + offset)   //If not contact
                    return false;
                outDistance = tolength - mylength;
                return true;
            }

            // For SubType 2 paired with anything but 3, 19 or 23 (either way round), a 4-unit
            // margin is kept at each end. For example, tolength 40 and res 38 give outDistance 36.
            // A res inside the margins falls through to the default below.
            if ((SubType == 2 && toConn.SubType != 3 && toConn.SubType != 19 && toConn.SubType != 23)
                || (toConn.SubType == 2 && SubType != 3 && SubType != 19 && SubType != 23))
            {
                if (res > tolength - 4f)
                {
                    outDistance = tolength - 4f;
                    return true;
                }
                else if (res < -mylength + 4f)
                {
                    outDistance = -mylength + 4f;
                    return true;
                }
            }
            else
            {
                // Other pairs clamp res to the range from -mylength to tolength, where at least
                // the ends touch.
                if (res > tolength)
                {
                    outDistance = tolength;
                    return true;
                }
                else if (res < -mylength)
                {
                    outDistance = -mylength;
                    return true;
                }
            }
        }
        else  //If they are at the opposite direction.
        {
            // Opposite direction: contact needs res between about 0 and mylength+tolength, within
            // offset of either limit.
            if (res > (mylength + tolength + offset) || res < -offset) //If they do not contact with each other.
                return false;

            //Start-Cap
            if (isStartCapped && res < tolength)
            {
                // With this start cap, res must reach tolength, within offset, and is snapped to
                // it.
                if (res < tolength - offset)   //If not contact
                    return false;

                outDistance = tolength;
                return true;
            }

            //to Arm End Cap
            if (iswitharmEndCap && (res > mylength))
            {
                // With the guard cap on this connector, res may pass mylength only by offset and
                // is snapped to mylength.
                if ((res - mylength) > offset)   //If not contact
                    return false;
                outDistance = mylength;
                return true;
            }

            //to d-Shaft Start Cap
            if (to.isStartCapped && res < mylength)
            {
                // With the partner's start cap, res must reach mylength, within offset, and is
                // snapped to it.
                if (res < -offset + mylength)    //If not contact
                    return false;

                outDistance = mylength;
                return true;
            }

            //to Arm End Cap
            if (isToWitharmEndCap && (res > tolength))
            {
                // With the partner's end cap, res may pass tolength only by offset and is snapped
                // to tolength.
                if (res > tolength + offset)   //If not contact
                    return false;
                outDistance = tolength;
                return true;
            }

            // The same SubType 2 margin rule as the same-direction branch, except that here
            // SubType 9 is excluded as well.
            if ((SubType == 2 && toConn.SubType != 3 && toConn.SubType != 19 && toConn.SubType != 23 && toConn.SubType != 9)
                || (toConn.SubType == 2 && SubType != 3 && SubType != 19 && SubType != 23 && SubType != 9))
            {
                // Keeps res between 4 and mylength+tolength-4. For example, lengths 20 and 40 with
                // res 58 give 56.
                if (res > mylength + tolength - 4f)
                {
                    outDistance = mylength + tolength - 4f;
                    return true;
                }
                else if (res < 4f)
                {
                    outDistance = 4f;
                    return true;
                }
            }
            else
            {
                // Other pairs clamp res to the range from 0 to mylength+tolength.
                if (res > mylength + tolength)
                {
                    outDistance = mylength + tolength;
                    return true;
                }
                else if (res < 0)
                {
                    outDistance = 0;
                    return true;
                }
            }
        }

        // A res that no rule above clamped is returned as is.
        outDistance = res;

        // make default value
        if (mylength < 9f && tolength < 9f)
        {
            if (dot > 0)
                outDistance = 0;
            else
                outDistance = (mylength + tolength) / 2f;
        }

        return true;
    }

    /// <summary>
    /// Builds the part transform for a drag. It rotates the part to line up with the partner, moves
    /// it so the connector follows the screen point at the adjusted depth, finds and snaps the
    /// distance along the partner's axis, and places the connector there. On success NewTransform
    /// holds the change relative to parentPartInitialTransform, not an absolute transform.
    /// </summary>
    public override ConnectivityTestResult getTransformMatrixForConnection(Camera camera, float screenDepthDiff, Matrix4x4 parentPartInitialTransform, IConnectivity toConn)
    {
        ConnectivityTestResult result = new ConnectivityTestResult();
        result.ConnFrom = this;
        result.ConnTo = toConn;
        result.IsSuccess = true;

        Axle toConnAxle = toConn as Axle;

        //Test out the first rotation.
        Quaternion initialPartQuaternion = Matrix4x4Utility.getQuaternionFromTransformMatrix(parentPartInitialTransform);
        // Returns a rotation to apply on top of the initial one, hence the multiplication order on
        // the next line.
        Quaternion rotatedPartQuaternion = getRotationForConnection(initialPartQuaternion, toConnAxle);

        Quaternion finalPartQuaternion = rotatedPartQuaternion * initialPartQuaternion;

        // The connector's position goes from part space to the parent space, then through
        // ParentCombinedTransformMatrix, before the camera projects it.
        Vector3 connScreenPosition = camera.WorldToScreenPoint(SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(parentPartInitialTransform.MultiplyPoint3x4(LocalPosition)));

        Matrix4x4 newTransform = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * parentPartInitialTransform;

        // Moving the screen depth by screenDepthDiff sets how far from the camera the unprojected
        // point lands.
        connScreenPosition.z -= screenDepthDiff;

        // Shifts the part's translation by the gap between the unprojected point and the
        // connector's current world position, so the connector lands on that point.
        Vector3 targetPos = (Vector3)newTransform.GetColumn(3) + (camera.ScreenToWorldPoint(connScreenPosition) - SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(parentPartInitialTransform.MultiplyPoint3x4(LocalPosition)));

        newTransform.SetColumn(3, new Vector4(targetPos.x, targetPos.y, targetPos.z, 1f));
        // Undoes ParentCombinedTransformMatrix, so the transform is back in the same space as
        // parentPartInitialTransform.
        newTransform = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse * newTransform;

        float distance = 0;
        bool isSameDirection = false;
        // The wide tolerance of 4 lets a loosely dragged part still find a distance. The final
        // check at the end uses the tight 0.01 tolerance.
        if (!getProjectedDistance(newTransform, toConnAxle, out distance, out isSameDirection, 4f))
        {
            result.IsSuccess = false;
            return result;
        }

        //PivotToEnd in pin case
        if (((axleType == AxleT.TechnicPin || axleType == AxleT.TechnicPinWOHole) && toConnAxle.axleType == AxleT.TechnicPinSocket)
              || ((toConnAxle.axleType == AxleT.TechnicPin || toConnAxle.axleType == AxleT.TechnicPinWOHole) && axleType == AxleT.TechnicPinSocket))
        {
            // A pin in a socket snaps to whole coarse grid units. If either length is below one
            // coarse unit, it snaps to multiples of the shorter length instead; for example,
            // shorter length 5 and distance 12 give round(2.4)*5 = 10.
            if (Preferences.Instance.BelleMexConfig.UseAxlePinSnapIn)
            {
                if (toConnAxle.length < Extenstions.UnitValueXZ(GridType.Coarse) || length < Extenstions.UnitValueXZ(GridType.Coarse)) //When one length is short (probably chain module)
                {
                    float smin = Mathf.Min(toConnAxle.length, this.length);
                    distance = Mathf.Round(distance / smin) * smin;
                }
                else
                {
                    distance = Mathf.Round(distance / Extenstions.UnitValueXZ(GridType.Coarse)) * Extenstions.UnitValueXZ(GridType.Coarse);
                }
            }
        }
        else
        {
            // Grid snapping for axles keeps the grid value only when it lies within one fine unit
            // of the raw distance, so far-off positions stay unsnapped.
            if (Preferences.Instance.BelleMexConfig.UseAxleSnapIn)
            {
                if (isSameDirection)
                {
                    // this is the case that frontEnd to frontEnd
                    // treat distace as the kneckling part of axle

                    float gridRound = Extenstions.RoundToGridUnit(GridType.Coarse, distance);
                    if (Mathf.Abs(gridRound - distance) <= Extenstions.UnitValueXZ(GridType.Fine))
                    {
                        distance = gridRound;
                    }
                }
                else
                {
                    // this is the case that frontEnd to backEnd
                    // treat distace as the last position of axle

                    float gridRound = Extenstions.RoundToGridUnit(GridType.Coarse, distance - this.length);
                    // For opposite directions, distance minus this length is what gets snapped, so
                    // this connector's far end lands on the grid.
                    if (Mathf.Abs(gridRound - distance + this.length) <= Extenstions.UnitValueXZ(GridType.Fine))
                    {
                        distance = gridRound + this.length;
                    }
                }
            }

            // Modifier keys round more coarsely, to half or a quarter of the coarse unit (integer
            // division). This runs after grid snapping and overrides it; for example, with a unit
            // of 20, Shift turns 23 into 20.
            int roundVal = 1;
            if (KeyboardShortCutManager.IsShift)
            {
                //5L
                roundVal = Extenstions.UnitValueXZ(GridType.Coarse) / 2;
            }
            else if (KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsCommand)
            {
                //2.5L
                roundVal = Extenstions.UnitValueXZ(GridType.Coarse) / 4;
            }

            if (roundVal != 1)
            {
                distance = Mathf.Round(distance / roundVal) * roundVal;
            }
        }

        // The connector is placed distance units back along the partner's direction from the
        // partner's position, and the rotated local offset is then removed to get the part origin.
        Vector3 translateVector = toConnAxle.DirectionVector * distance;
        Vector3 targetPosition = toConnAxle.Position - translateVector - finalPartQuaternion * LocalPosition;

        result.NewTransform = Matrix4x4.TRS(targetPosition, finalPartQuaternion, Vector3.one);

        // A final check at 0.01 tolerance. On success, multiplying by the inverse of the initial
        // transform gives the change, so applying it to the initial transform gives the new one.
        if (!isConnectableWithTransform(result.NewTransform, toConn))
            result.IsSuccess = false;
        else
            result.NewTransform = result.NewTransform * parentPartInitialTransform.inverse;

        return result;
    }

    /// <summary>
    /// Places the part without snapping or a distance search. After rotating, this connector (plus
    /// fromOffset, taken into part space with the initial rotation) is put at the partner's
    /// position plus toOffset. If the pair is not connectable, it returns before IsSuccess or
    /// NewTransform is set.
    /// </summary>
    public override ConnectivityTestResult getTransformMatrixForConnection(IConnectivity toConn, Vector3 fromOffset, Vector3 toOffset)
    {
        ConnectivityTestResult result = new ConnectivityTestResult();
        result.ConnFrom = this;
        result.ConnTo = toConn;
        if (!isConnectable(toConn))
            return result;

        Vector3 x0 = toConn.DirectionVector;

        Quaternion initialPartQuaternion = Matrix4x4Utility.getQuaternionFromTransformMatrix(parentPart.TransformMatrix);
        Quaternion rotatedPartQuternion = getRotationForConnection(initialPartQuaternion, toConn as Axle) * initialPartQuaternion;
        Vector3 targetPosition = toConn.Position + toOffset - rotatedPartQuternion * (LocalPosition + Quaternion.Inverse(initialPartQuaternion) * fromOffset);

        Matrix4x4 newTransform = Matrix4x4.TRS(targetPosition, rotatedPartQuternion, Vector3.one);
        result.IsSuccess = true;
        result.NewTransform = newTransform;

        return result;
    }

    /// <summary>
    /// Returns a rotation to multiply in front of initialPartQuaternion. It first turns this axis
    /// onto the partner's axis, or onto its reverse, whichever moves it less. For cross types it
    /// then also turns the front direction to the nearest of four candidates.
    /// </summary>
    public override Quaternion getRotationForConnection(Quaternion initialPartQuaternion, IConnectivity toConn)
    {
        Axle toAxle = toConn as Axle;

        Vector3 x0 = initialPartQuaternion * LocalDirectionVector;
        Quaternion rot = Quaternion.FromToRotation(x0, toAxle.DirectionVector);
        Quaternion minusRot = Quaternion.FromToRotation(-x0, toAxle.DirectionVector);
        Quaternion secondRot;

        // Example: this axis up and the partner's axis down. rot is a half turn that moves x0 by
        // 2, while minusRot is identity and moves it by 0, so minusRot is kept and the axes stay
        // antiparallel.
        if ((rot * x0 - x0).magnitude < (minusRot * x0 - x0).magnitude)
            secondRot = rot;
        else
            secondRot = minusRot;

        if (IsCrossType && toAxle.IsCrossType)
        {
            // x1 is this connector's front direction after the first alignment.
            Vector3 x1 = secondRot * initialPartQuaternion * LocalFrontDirectionVector;
            rot = Quaternion.FromToRotation(x1, toAxle.FrontDirectionVector);
            minusRot = Quaternion.FromToRotation(-x1, toAxle.FrontDirectionVector);

            // The connector's own left and right, mapped the same way, give two more candidate
            // turns: quarter turns next to the front and back options.
            Quaternion rot1 = Quaternion.FromToRotation(
                secondRot * initialPartQuaternion * transformMatrix.MultiplyVector(Vector3.left),
                toAxle.FrontDirectionVector);
            Quaternion rot2 = Quaternion.FromToRotation(
                secondRot * initialPartQuaternion * transformMatrix.MultiplyVector(Vector3.right),
                toAxle.FrontDirectionVector);

            m_distTemp[0] = (rot * x1 - x1).magnitude;
            m_distTemp[1] = (minusRot * x1 - x1).magnitude;
            m_distTemp[2] = (rot1 * x1 - x1).magnitude;
            m_distTemp[3] = (rot2 * x1 - x1).magnitude;

            float minVal = Mathf.Min(m_distTemp);
            // The candidate that moves x1 least wins. Ties go to the earlier entry, in the order
            // front, back, left, right.
            if (m_distTemp[0] == minVal)
            {
                secondRot = rot * secondRot;
            }
            else if (m_distTemp[1] == minVal)
            {
                secondRot = minusRot * secondRot;
            }
            else if (m_distTemp[2] == minVal)
            {
                secondRot = rot1 * secondRot;
            }
            else if (m_distTemp[3] == minVal)
            {
                secondRot = rot2 * secondRot;
            }
        }

        return secondRot;
    }

    /// <summary>
    /// Writes the five axle fields in the order parseString reads them, with the length divided by
    /// 25; for example, 10 is written as 0.4.
    /// </summary>
    public override string write()
    { //AP (Axle Position)
        string args = String.Format("{0} {1} {2} {3} {4}",
            (isStartCapped) ? 1 : 0,
            (isEndCapped) ? 1 : 0,
            length / 25f,
            (isGrabbing) ? 1 : 0,
            (isRequrireGrabbing) ? 1 : 0
            );
        return write(args);
    }

    /// <summary>
    /// Writes the same five fields in the order parseBytes reads them, with the length stored raw,
    /// and passes them to the base as the record's extra payload.
    /// </summary>
    public override byte[] writeBytes()
    { //AP (Axle Position)
        MemoryStream memStream = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(memStream);

        bw.Write(isStartCapped);
        bw.Write(isEndCapped);
        bw.Write(length);
        bw.Write(isGrabbing);
        bw.Write(isRequrireGrabbing);

        bw.Flush();

        return writeBytes(memStream.ToArray());
    }
}
