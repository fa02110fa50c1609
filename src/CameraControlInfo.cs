/*
 * Holds the state of a camera orbiting a target point: a horizontal angle theta and a vertical
 * angle fai (both in radians), a zoom distance, an orthographic scale and three model rotations.
 * Mouse deltas are stored in f0Dir and added to the angles by updateCameraTransform() or
 * UpdateFaiAndThetaFromF0Dir. updateCameraTransform(Transform) then places a real camera from the
 * stored state and clears f0Dir. WriteToString and the string constructor convert the state to and
 * from underscore-separated text, and GetCameraPosition and GetCameraDirection rebuild the pose
 * without a Transform.
 */
using UnityEngine;

public class CameraControlInfo
{
    public const int DefaultScale = 170;

    public bool isOrthographicMode
    {
        get;
        set;
    }

    public float rotationForModel_x;
    public float rotationForModel_y;
    public float rotationForModel_z;
    public Vector3 targetPos = new Vector3();
    /// <summary>
    /// Pending input in degrees: x is added to theta and y is subtracted from fai. Only
    /// updateCameraTransform(Transform) resets it to zero.
    /// </summary>
    public Vector3 f0Dir = Vector3.zero;
    public float zoomDistance = 100;
    public float orthographicScale = DefaultScale;
    public float theta = -0.6544985f;
    public float fai = -0.6544985f;
    /// <summary>
    /// updateCameraTransform() sets this to true; nothing in this class clears it.
    /// </summary>
    public bool isChanged = true;
    public bool IsAllowRotation = true;
	/// <summary>
	/// Inverse ratio to DefaultScale: an orthographicScale of 85 reads as 2, and setting 0.5 stores
	/// 340. Setting 0 stores float infinity rather than throwing.
	/// </summary>
	public float NormalizedOrthoScale
	{
		get{ return DefaultScale / orthographicScale; }
		set{ orthographicScale = DefaultScale / value; }
	} 

    public CameraControlInfo()
    {
    }

    /// <summary>
    /// Copies every field except f0Dir, which keeps its zero default. Copy below does the same on
    /// an existing instance.
    /// </summary>
    public CameraControlInfo(CameraControlInfo old)
    {
        targetPos = old.targetPos;
        zoomDistance = old.zoomDistance;
        orthographicScale = old.orthographicScale;
        theta = old.theta;
        fai = old.fai;
        rotationForModel_x = old.rotationForModel_x;
        rotationForModel_y = old.rotationForModel_y;
        rotationForModel_z = old.rotationForModel_z;
        isChanged = old.isChanged;
        isOrthographicMode = old.isOrthographicMode;
        IsAllowRotation = old.IsAllowRotation;
    }

    /// <summary>
    /// Reads fields by position in the order WriteToString writes them. A string with fewer fields
    /// fills only the leading ones; targetPos needs all three of the first fields.
    /// </summary>
    public CameraControlInfo(string str)
    {
        string[] strs = str.Split('_');
        if (strs == null) return;

        // A malformed field throws and the empty catch swallows the error. Fields before it keep
        // their parsed values and later ones keep their defaults, so "1_2_3_abc" sets targetPos to
        // (1,2,3) and leaves zoomDistance at 100.
        try
        {
            if (strs.Length > 2)
            {
                this.targetPos = new Vector3(float.Parse(strs[0]), float.Parse(strs[1]), float.Parse(strs[2]));
            }
            if (strs.Length > 3)
            {
                zoomDistance = float.Parse(strs[3]);
            }
            if (strs.Length > 4)
            {
                orthographicScale = float.Parse(strs[4]);
            }
            if (strs.Length > 5)
            {
                theta = float.Parse(strs[5]);
            }
            if (strs.Length > 6)
            {
                fai = float.Parse(strs[6]);
            }
            if (strs.Length > 7)
            {
                isOrthographicMode = bool.Parse(strs[7]);
            }
            if (strs.Length > 8)
            {
                rotationForModel_x = float.Parse(strs[8]);
            }
            if (strs.Length > 9)
            {
                rotationForModel_y = float.Parse(strs[9]);
            }
            if (strs.Length > 10)
            {
                rotationForModel_z = float.Parse(strs[10]);
            }
            if (strs.Length > 11)
            {
                IsAllowRotation = bool.Parse(strs[11]);
            }
        }
        catch
        {
        }
    }

    public void Copy(CameraControlInfo old)
    {
        targetPos = old.targetPos;
        zoomDistance = old.zoomDistance;
        orthographicScale = old.orthographicScale;
        theta = old.theta;
        fai = old.fai;
        rotationForModel_x = old.rotationForModel_x;
        rotationForModel_y = old.rotationForModel_y;
        rotationForModel_z = old.rotationForModel_z;
        isChanged = old.isChanged;
        isOrthographicMode = old.isOrthographicMode;
        IsAllowRotation = old.IsAllowRotation;
    }

    /// <summary>
    /// Field order must match the indexes the string constructor reads. Booleans print as True or
    /// False, which bool.Parse accepts back.
    /// </summary>
    public string WriteToString()
    {
        return targetPos.x + "_" + targetPos.y + "_" + targetPos.z + "_" +
            zoomDistance + "_" + orthographicScale + "_" + theta + "_" + fai + "_"
            + isOrthographicMode + "_" + rotationForModel_x + "_"
            + rotationForModel_y + "_" + rotationForModel_z + "_" + IsAllowRotation;
    }

    public void OnMouseMove(Vector2 delta)
    {
        // The delta is negated, so a delta of (10, 5) lowers theta by 10 degrees and raises fai by
        // 5 degrees, both converted to radians.
        f0Dir = new Vector3(-delta.x, -delta.y, 0);
        updateCameraTransform();
    }

    public void updateCameraTransform()
    {
        // The result is wrapped back into (-PI, PI). For example, fai 3.0 plus 10 degrees gives
        // 3.1745, which is at least PI, so 2*PI is subtracted to give about -3.1087.
        fai += (Mathf.Deg2Rad * -(f0Dir.y/1));

        if (fai >= Mathf.PI)
            fai -= 2 * Mathf.PI;
        else if (fai <= -Mathf.PI)
            fai += 2 * Mathf.PI;

        bool isFaiLarge = false;
        // When |fai| reaches PI/2, f0Dir.x is negated after theta is updated. A later
        // updateCameraTransform(Transform) adds f0Dir.x to theta again, so that later call applies
        // it with the opposite sign.
        if (Mathf.Abs(fai) >= (Mathf.PI / 2))
        {
            isFaiLarge = true;
        }
        else
        {
            isFaiLarge = false;
        }

        theta += (Mathf.Deg2Rad * (f0Dir.x / 1));

        if (isFaiLarge)
        {
            f0Dir.x *= -1;
        }

        isChanged = true;
    }


    /// <summary>
    /// Wraps fai, adds f0Dir.x to theta, clamps zoom, then builds the camera pose step by step from
    /// a fixed start so that earlier rotations do not build up.
    /// </summary>
    public void updateCameraTransform(Transform tr, int clippingDistance = 10000)
    {
        if (fai >= Mathf.PI)
            fai -= 2 * Mathf.PI;
        else if (fai <= -Mathf.PI)
            fai += 2 * Mathf.PI;

        bool isFaiLarge = false;
        if (Mathf.Abs(fai) >= (Mathf.PI / 2))
        {
            isFaiLarge = true;
        }
        else
        {
            isFaiLarge = false;
        }

        theta += (Mathf.Deg2Rad * (f0Dir.x/1));

        if (isFaiLarge)
        {
            f0Dir.x *= -1;
        }

        // Zoom is kept within [10, 50000] before it is used for both the position and the clip
        // planes.
        if (zoomDistance < 10)
        {
            zoomDistance = 10;
        }

        if (zoomDistance > 50000)
        {
            zoomDistance = 50000;
        }

        // The camera starts zoomDistance along +Z from the target. It is yawed by theta around
        // world up, then pitched by -fai around its own right axis, then aimed back at the target.
        tr.position = targetPos + zoomDistance * Vector3.forward;
        tr.rotation = Quaternion.identity;
        tr.RotateAround(targetPos, Vector3.up, theta * Mathf.Rad2Deg);
        tr.RotateAround(targetPos, tr.right, -fai * Mathf.Rad2Deg);
        tr.LookAt(targetPos);

        // Camera가 180도 회전한 경우 Right 각도가 뒤집히는 문제 해결하기 위한 코드
        if (!isFaiLarge)
        {
            tr.RotateAround(targetPos, tr.forward, 180);
        }

        // With zoom 100 and the default 10000, far is 100 + 5000 = 5100 and near is max(5100 -
        // 10000, 5) = 5. clippingDistance / 2 is integer division, so 10001 also gives 5000.
        tr.GetComponent<Camera>().farClipPlane = zoomDistance + (clippingDistance / 2);
        tr.GetComponent<Camera>().nearClipPlane = Mathf.Max(tr.GetComponent<Camera>().farClipPlane - clippingDistance, 5);

        f0Dir.x = 0;
        f0Dir.y = 0;
    }

    /// <summary>
    /// Uses the same angle update as updateCameraTransform(), but it neither negates f0Dir.x nor
    /// sets isChanged.
    /// </summary>
    public void UpdateFaiAndThetaFromF0Dir()
    {
        fai += (Mathf.Deg2Rad * -(f0Dir.y / 1));

        if (fai >= Mathf.PI)
            fai -= 2 * Mathf.PI;
        else if (fai <= -Mathf.PI)
            fai += 2 * Mathf.PI;

        theta += (Mathf.Deg2Rad * (f0Dir.x / 1));
    }

    public Vector3 GetCameraPosition()
    {
        Vector3 dir = GetCameraDirection();
        Vector3 position = this.targetPos + (dir * this.zoomDistance);

        return position;
    }

    public Vector3 GetCameraDirection()
    {
        // Rotates +Z and +X by theta around world up, then tilts the forward vector by -fai around
        // that rotated right axis. With theta and fai at 0 the result is (0,0,1), so
        // GetCameraPosition gives targetPos + (0,0,zoomDistance).
        Vector3 forward = Quaternion.AngleAxis(this.theta * Mathf.Rad2Deg, Vector3.up) * Vector3.forward;
        Vector3 right = Quaternion.AngleAxis(this.theta * Mathf.Rad2Deg, Vector3.up) * Vector3.right;
        forward = Quaternion.AngleAxis(-this.fai * Mathf.Rad2Deg, right) * forward;

        return forward;
    }
}
