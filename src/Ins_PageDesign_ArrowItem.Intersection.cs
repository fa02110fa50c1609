using UnityEngine;

public partial class Ins_PageDesign_ArrowItem
{
    /// <summary>
    /// Where the line through a1 and a2 crosses the line through b1 and b2. False, with a zero
    /// intersection, when the lines are parallel or a line has no length.
    /// </summary>
    bool GetIntersectionPointCoordinates(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 intersection)
    {
        float denominator = (b2.x - b1.x) * (a2.y - a1.y) - (b2.y - b1.y) * (a2.x - a1.x);
        if (Mathf.Approximately(denominator, 0f))
        {
            intersection = Vector2.zero;
            return false;
        }
        float mu = ((a1.x - b1.x) * (a2.y - a1.y) - (a1.y - b1.y) * (a2.x - a1.x)) / denominator;
        intersection = new Vector2(b1.x + (b2.x - b1.x) * mu, b1.y + (b2.y - b1.y) * mu);
        return true;
    }
}
