/*
 * Keeps a translation drag of the selected parts out of collisions by tracking the last position
 * known to be collision-free. Each accepted drag step starts ConfirmSafe, which two frames later
 * promotes the previous position to safe. A Collision state reported by a part starts Recover,
 * which moves the parts back along a straight line through onRecover until they are clear. It then
 * backs off 1.3 units and records that position as a limit on the side of the collision. The first
 * movement of a drag sets the reference direction that separates the plus and minus limits.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CollisionPreventerTranslation : MonoBehaviour
{
    public delegate void RecoverDelegate(Vector3 position);
    public event RecoverDelegate onRecover;

    /// <summary>
    /// Filled by dragStart and emptied by dragEnd; Recover polls these elements' states.
    /// </summary>
    List<DrawableElement> deList;

    private bool isColliding;
    private bool isRecovering;

    private Vector3 direction;
    private Vector3 positionSafe;
    private Vector3 positionPrev;
    private Vector3 positionCurrent;

    /// <summary>
    /// An x of NaN marks a limit as unset; dragStart resets only the x component.
    /// </summary>
    private Vector3 positionLimitPlus;
    private Vector3 positionLimitMinus;

    public CollisionPreventerTranslation()
    {
        deList = new List<DrawableElement>();

        direction = new Vector3();
        positionLimitPlus = new Vector3();
        positionLimitMinus = new Vector3();
    }

    void Start()
    {

    }

    public void dragStart(Vector3 position)
    {

        isRecovering = false;
        isColliding = false;

        // NaN until the first non-zero move in dragProcess sets the reference direction.
        direction.x = float.NaN;
        positionLimitPlus.x = float.NaN;
        positionLimitMinus.x = float.NaN;

		DrawableElement.IsCollisionColorChange = false;

        foreach (LDrawPart part in SelectionManager.Instance.SelectingList)
		{
			// The indexer throws KeyNotFoundException for a part with no element, so every
			// selected part must be in the dictionary.
			DrawableElement de = GameWorld.Current.LDrawPartToDrawableElementDic[part];

			de.onTriggerCollision += onTriggerCollision;

			if (de.State == DrawableElement.DrawableElementStateT.Collision)
            {
                isColliding = true;
            }

			deList.Add(de);
		}

        positionCurrent = position;
        if (!isColliding)
        {
            positionSafe = position;
        }
    }

    /// <summary>
    /// Returns true when the position is accepted. Returns false when it is ignored during a
    /// recovery or clamped to a limit, in which case onRecover has already moved the parts to the
    /// limit.
    /// </summary>
    public bool dragProcess(Vector3 position)
    {
        if (isRecovering)
        {
            //no action during being recovered
            return false;
        }

        // A collision present at drag start does not start a recovery. The drag is followed freely
        // until it clears, and the last position reached then becomes safe.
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
                positionPrev = positionCurrent;
                positionCurrent = position;
                return true;
            }

            //drag start collision is solved
            positionSafe = positionCurrent;
        }

        Vector3 diff = position - positionSafe;

        // An exact match with the safe position skips ConfirmSafe, because that position is
        // already safe.
        if (diff.Equals(Vector3.zero))
        {
            //drag start position
            positionPrev = positionCurrent;
            positionCurrent = position;
            return true;
        }

        // The first offset away from the safe position fixes the reference direction for the rest
        // of the drag.
        if (float.IsNaN(direction.x))
        {
            direction = diff;
        }

        float dot = Vector3.Dot(diff, direction);

        Vector3 positionLimit = positionLimitPlus;
        Vector3 dir = direction;
        // A move against the reference direction checks the minus limit along the reversed
        // direction.
        if (dot < 0)
        {
            dir *= -1;
            positionLimit = positionLimitMinus;
        }

        //query if drag is allowed
        if (!float.IsNaN(positionLimit.x))
        {
            // Example: direction (1,0,0), plus limit (5,0,0), safe (0,0,0) and a new position
            // (7,0,0) give safeDiff (-2,0,0), whose dot product with the direction is negative.
            // The parts are put at (5,0,0) instead.
            Vector3 safeDiff = positionLimit - position;

            if (Vector3.Dot(safeDiff, dir) < 0)
            {
                if (onRecover != null)
                {
                    onRecover(positionLimit);

                    positionPrev = positionCurrent;
                    positionCurrent = positionLimit;
                }
                else
                {
                    Debug.LogError("No Registered Recover Function in the Slider Transition");
                }
                return false;
            }
        }

        //dragging is allowed. Check if the next frame is stil safe
        positionPrev = positionCurrent;
        positionCurrent = position;

        // The coroutine is started by name so that dragEnd can stop it with StopCoroutine(string).
        StartCoroutine("ConfirmSafe", positionPrev);
        return true;
    }

    public void dragEnd()
    {
        foreach (DrawableElement de in deList)
        {
            de.onTriggerCollision -= onTriggerCollision;
        }

        DrawableElement.IsCollisionColorChange = true;

        StopCoroutine("Recover");
        StopCoroutine("ConfirmSafe");

        deList.Clear();
    }

    /// <summary>
    /// Only a change into the Collision state starts a recovery, and only when no recovery is
    /// running and the drag did not start in a collision.
    /// </summary>
    private void onTriggerCollision(DrawableElement.DrawableElementStateT state)
    {
        if (isColliding || isRecovering)
        {
            return;
        }

        if (state != DrawableElement.DrawableElementStateT.Collision)
        {
            return;
        }

        StartCoroutine("Recover");
    }

    /// <summary>
    /// After two frames, the position from before the step becomes safe unless a recovery started
    /// in the meantime.
    /// </summary>
    private IEnumerator ConfirmSafe(Vector3 position)
    {
        yield return null;
        yield return null;

        if (!isRecovering)
        {
            positionSafe = position;
        }
    }

    /// <summary>
    /// Each pass walks from the colliding position toward positionSafe in at most four steps,
    /// waiting two frames after each. The first collision-free step becomes safe. Passes repeat
    /// with smaller steps until a pass uses the 0.1-unit minimum step.
    /// </summary>
    private IEnumerator Recover()
    {
        isRecovering = true;

        float numFrame = 4;
        float moveUnit = 0.1f;

        float adjustOffset = 1.3f;

        Vector3 positionCollision = positionCurrent;
        float localMoveUnit = moveUnit;

        do
        {
            Vector3 diff = positionSafe - positionCollision;
            float distanceLeft = diff.magnitude;

            localMoveUnit = moveUnit;

            // Example: safe (0,0,0) and collision (2,0,0) give a distance of 2, so the step is
            // 0.5. The pass tries 1.5, 1.0, 0.5 and 0; if 1.0 is clear, the next pass starts from
            // 1.5 with a step of 0.125.
            if (distanceLeft > moveUnit * numFrame)
            {
                localMoveUnit = distanceLeft / numFrame;
            }

            Vector3 moveVector = diff.normalized * localMoveUnit;
            Vector3 targetPosition = positionCollision;

            positionCurrent = positionCollision;
            positionPrev = positionCollision;

            while (distanceLeft > 0)
            {
                targetPosition += moveVector;
                distanceLeft -= localMoveUnit;

                if (onRecover != null)
                {
                    onRecover(targetPosition);

                    positionPrev = positionCurrent;
                    positionCurrent = targetPosition;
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
                    positionSafe = targetPosition;
                    break;
                }
                positionCollision = targetPosition;
            }

            // If a coarse pass ended within 0.1 units of the safe position, the safe position is
            // moved one more step in the same direction.
            if ((localMoveUnit > moveUnit) && (Vector3.Distance(positionCollision, positionSafe) < moveUnit))
            {
                positionSafe += moveVector;
            }

        } while (localMoveUnit > moveUnit);

        //adjust offset
        Vector3 difference = positionCollision - positionSafe;

        // Backs the safe position off 1.3 units directly away from the last colliding position.
        positionSafe -= difference.normalized * adjustOffset;

        // The side of the collision relative to the reference direction decides which limit
        // dragProcess will enforce.
        if (Vector3.Dot(difference, direction) > 0)
        {
            positionLimitPlus = positionSafe;
        }
        else
        {
            positionLimitMinus = positionSafe;
        }

        if (onRecover != null)
        {
            onRecover(positionSafe);

            positionPrev = positionCurrent;
            positionCurrent = positionSafe;
        }
        else
        {
            Debug.LogError("No Registered Recover Function in the Slider Transition");
        }

        isRecovering = false;

    }
}
