/*
 * Keeps a rotation drag of the selected parts out of collisions by tracking the last angle known
 * to be collision-free. Each accepted drag step starts ConfirmSafe, which two frames later
 * promotes the previous angle to safe. A collision event from a part starts Recover, which steps
 * the angle back toward the safe angle through onRecover until the parts are clear. It then backs
 * off a small extra angle and records that angle as the limit on the colliding side, and
 * dragProcess clamps later input to that limit. Angles are in degrees and are normalized to (-180,
 * 180].
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CollisionPreventerRotation : MonoBehaviour
{
    /// <summary>
    /// Receives the angle the parts should take and that angle minus the latest raw drag angle.
    /// </summary>
    public delegate void RecoverDelegate(float angle, float recoverOffsetToAdd);
    public event RecoverDelegate onRecover;

    private List<DrawableElement> deList;

    private bool isColliding;
    private bool isRecovering;

    /// <summary>
    /// The last angle confirmed free of collision; every recovery steps back toward it.
    /// </summary>
    private float angleSafe;
    private float anglePrev;
    private float angleCurrent;
    /// <summary>
    /// NaN means that side is not limited. Recover sets one of them, and only dragStart clears
    /// both.
    /// </summary>
    private float angleLimitPlus;
    private float angleLimitMinus;

	/// <summary>
	/// The latest raw drag angle, updated even while a recovery is running, so onRecover can report
	/// how far the recovered angle lies from the user's drag.
	/// </summary>
	private float draggingDegree;
	private Vector3 rotationOrigin;
	private Collider lastCollider;

    public CollisionPreventerRotation()
    {
        deList = new List<DrawableElement>();
    }

    void Start()
    {

    }

    /// <summary>
    /// Subscribes to each selected part's collision event and records whether any part already
    /// collides. dragEnd must be called to unsubscribe and clear deList, because this method
    /// appends to it.
    /// </summary>
    public void dragStart(float angle, Vector3 origin)
    {
        isRecovering = false;
        isColliding = false;

        angleLimitPlus = float.NaN;
        angleLimitMinus = float.NaN;

		rotationOrigin = origin;
		lastCollider = null;

		DrawableElement.IsCollisionColorChange = false;

        foreach( LDrawPart part in SelectionManager.Instance.SelectingList)
		{
			DrawableElement de;

			// Selected parts with no DrawableElement are skipped, so they take no part in
			// collision checks.
			if( GameWorld.Current.LDrawPartToDrawableElementDic.TryGetValue(part, out de) == false) continue;

			de.onCollision += onTriggerCollision;

			if (de.State == DrawableElement.DrawableElementStateT.Collision)
            {
                isColliding = true;
            }

			deList.Add(de);
		}

		draggingDegree = angle;

        angleCurrent = angle;

        // If a part is already colliding at the start, the previous angleSafe is kept until the
        // collision clears in dragProcess.
        if (!isColliding)
        {
            angleSafe = angle;
        }
    }

    /// <summary>
    /// Returns the signed shortest turn from src to dst in [-180, 180]. For example, dst 170 and
    /// src -170 give a raw difference of 340, which returns -20; the reverse pair gives -340, which
    /// returns 20.
    /// </summary>
    private float GetDifference(float dst, float src)
    {

        float diff = dst - src;

        if (diff >= 0)
        {
            if (diff > 180)
            {
                return diff - 360;
            }
            else
            {
                return diff;
            }
        }
        else
        {
            if (diff < -180)
            {
                return 360 + diff;
            }
            else
            {
                return diff;
            }
        }
    }

    private int GetDirection(float dst, float src)
    {
        return (GetDifference(dst, src) >= 0 ? 1 : -1);
    }

    /// <summary>
    /// Example: 190 becomes -170, and -180 becomes 180.
    /// </summary>
    private float GetValidAngle(float angle)
    {
        while (angle > 180)
        {
            angle -= 360;
        }

        while (angle <= -180)
        {
            angle += 360;
        }

        return angle;
    }

    /// <summary>
    /// Returns true when the new angle is accepted. Returns false when it is ignored during a
    /// recovery or clamped to a limit, in which case onRecover has already moved the parts to the
    /// limit.
    /// </summary>
    public bool dragProcess(float angleNew)
    {
		draggingDegree = angleNew;

        if (isRecovering)
        {
            //no action during being recovered
            return false;
        }

        // A collision present at drag start does not start a recovery. The drag is followed freely
        // until no part collides, and the last angle reached then becomes safe.
        if (isColliding)
        {
            //still being collided?
            isColliding = false;
            foreach (DrawableElement de in deList)
            {
                if (de.State == DrawableElement.DrawableElementStateT.Collision)
                {
                    isColliding = true;
                    break;
                }
            }

            if (isColliding)
            {
                //still being collided. stop
                anglePrev = angleCurrent;
                angleCurrent = angleNew;
                return true;
            }

            //drag start collision is solved
            angleSafe = angleCurrent;
        }

        // An exact match with the safe angle needs no ConfirmSafe, because that angle is already
        // safe.
        if (angleNew == angleSafe)
        {
            //drag start position
            anglePrev = angleCurrent;
            angleCurrent = angleNew;
            return true;
        }

        //decide direction of rotation
        float angleDiff = GetDifference(angleNew, angleSafe);

        //query if rotation is allowed
        float angleLimit = angleLimitPlus;
        // The sign of the turn away from the safe angle selects which side's limit applies.
        if (angleDiff < 0)
        {
            angleLimit = angleLimitMinus;
        }

        //rotation is limited?
        if (!float.IsNaN(angleLimit))
        {
            float safeDiff = GetDifference(angleLimit, angleSafe);
            // Example: with safe 10, plus limit 30 and a new angle of 45, angleDiff is 35 and
            // safeDiff is 20. The new angle passes the limit, so onRecover(30, -15) is called and
            // the parts stop at 30.
            if ((safeDiff * angleDiff >= 0) && (Mathf.Abs(angleDiff) > Mathf.Abs(safeDiff)))
            {
                if (onRecover != null)
                {
                    onRecover(angleLimit, angleLimit - draggingDegree);

                    anglePrev = angleCurrent;
                    angleCurrent = angleLimit;
                }
                else
                {
                    Debug.LogError("No Registered Recover Function in the Rotation");
                }
                return false;
            }
        }

        //rotation is allowed. Check if the next frame is stil safe
        anglePrev = angleCurrent;
        angleCurrent = angleNew;

        // The coroutine is started by name so that dragEnd can stop it with StopCoroutine(string),
        // which only stops coroutines started that way.
        StartCoroutine("ConfirmSafe", anglePrev);
        return true;
    }

    /// <summary>
    /// Unsubscribes from every element, turns collision coloring back on and stops any recovery or
    /// confirmation still running.
    /// </summary>
    public void dragEnd()
    {
        foreach (DrawableElement de in deList)
        {
            de.onCollision -= onTriggerCollision;
        }

        DrawableElement.IsCollisionColorChange = true;

        StopCoroutine("Recover");
        StopCoroutine("ConfirmSafe");

        deList.Clear();
    }

    /// <summary>
    /// The collider is stored even when no recovery starts, so Recover measures its offset from the
    /// collider reported most recently.
    /// </summary>
    private void onTriggerCollision(Collider other)
	{
		lastCollider = other;

		if (isColliding || isRecovering)
        {
            return;
        }

        StartCoroutine("Recover");
    }

    /// <summary>
    /// After two frames, the angle from before the step becomes safe unless a recovery started in
    /// the meantime.
    /// </summary>
    private IEnumerator ConfirmSafe(float angle)
    {
        yield return null;
        yield return null;

        if (!isRecovering)
        {
            angleSafe = angle;
        }
    }

    /// <summary>
    /// Each pass walks from the colliding angle toward angleSafe in at most four steps, waiting two
    /// frames after each step. The first collision-free step becomes the new safe angle. Passes
    /// repeat with smaller steps until a pass uses the 0.1-degree minimum step, which narrows down
    /// the collision boundary.
    /// </summary>
    private IEnumerator Recover()
    {
        isRecovering = true;

        float numFrame = 4;
        float moveUnit = 0.1f;

        float adjustOffset = 0.564f;

        float angleCollision = angleCurrent;
        float localMoveUnit = moveUnit;

        do
        {
            float distanceLeft = Mathf.Abs(angleSafe - angleCollision);
            if (distanceLeft > 180)
            {
                distanceLeft = 360 - distanceLeft;
            }

            float moveDirection = GetDirection(angleSafe, angleCollision);

            localMoveUnit = moveUnit;

            // Example: safe 10 and collision 30 give a distance of 20, which is more than 0.4, so
            // the step is 5. The pass tries 25, 20, 15 and 10; if 20 is clear, the next pass
            // starts from 25 with a step of 1.25.
            if (distanceLeft > moveUnit * numFrame)
            {
                localMoveUnit = distanceLeft / numFrame;
            }

            float moveValue = localMoveUnit * moveDirection;

            float angleTarget = angleCollision;

            angleCurrent = angleCollision;
            anglePrev = angleCollision;

            while (distanceLeft > 0)
            {
                angleTarget += moveValue;
                distanceLeft -= localMoveUnit;

                angleTarget = GetValidAngle(angleTarget);

                if (onRecover != null)
                {
                    onRecover(angleTarget, angleTarget - draggingDegree);

                    anglePrev = angleCurrent;
                    angleCurrent = angleTarget;
                }
                else
                {
                    Debug.LogError("No Registered Recover Function in the Slider Transition");
                }
                yield return null;
                yield return null;

                bool collision = false;
                foreach (DrawableElement de in deList)
                {
                    if (de.State == DrawableElement.DrawableElementStateT.Collision)
                    {
                        collision = true;
                        break;
                    }
                }
                if (!collision)
                {
                    angleSafe = angleTarget;
                    break;
                }
                angleCollision = angleTarget;
            }

            // If a coarse pass ended within 0.1 degrees of the safe angle, the safe angle is moved
            // one more step in the same direction.
            if ((localMoveUnit > moveUnit) && Mathf.Abs(angleCollision - angleSafe) < moveUnit)
            {
                angleSafe += moveValue;
                angleSafe = GetValidAngle(angleSafe);
            }

        } while (localMoveUnit > moveUnit);

        //adjust offset
        float collisionDirection = GetDirection(angleCollision, angleSafe);

        float minCollisionDistance = 15;
        float collisionDistance = minCollisionDistance;

        // Raycasts from the rotation origin toward the last collider's bounds center. The distance
        // to the first hit, at least 15, converts the fixed offset into an angle; with no collider
        // or no hit, 15 is used.
        if( lastCollider != null)
		{
			Vector3 boundCenter = lastCollider.bounds.center;

			RaycastHit hit;
			if(Physics.Raycast( rotationOrigin, boundCenter - rotationOrigin, out hit))
			{
				collisionDistance = Vector3.Distance(rotationOrigin, hit.point);
				if( collisionDistance < minCollisionDistance)
				{
					collisionDistance = minCollisionDistance;
				}
			}
		}


        // At a distance of 15, the back-off angle is atan(0.564 / 15), about 2.15 degrees; farther
        // hits give smaller angles.
        float theta = Mathf.Atan2(adjustOffset, collisionDistance);
        float adjustOffsetAngle = Mathf.Rad2Deg * theta;

        angleSafe -= collisionDirection * adjustOffsetAngle;
        angleSafe = GetValidAngle(angleSafe);

        // The limit is stored on the side the collision lies, so later drags that way are clamped
        // in dragProcess.
        if (collisionDirection > 0)
        {
            angleLimitPlus = angleSafe;
        }
        else
        {
            angleLimitMinus = angleSafe;
        }

        if (onRecover != null)
        {
            onRecover(angleSafe, angleSafe - draggingDegree);

            anglePrev = angleCurrent;
            angleCurrent = angleSafe;
        }
        else
        {
            Debug.LogError("No Registered Recover Function in the Rotation");
        }

        isRecovering = false;

    }
}
