/*
 * Accumulates surface samples for one world state: a summed normal vector, a 3x3 table of occupied
 * depth slots per axis, and a running average colour. Samples are folded in through combine, which
 * ignores any sample of a different state and clears the cached direction. The NormalDirection
 * getter derives the dominant signed axis from the summed vector on demand. ToString packs state,
 * direction and that axis's depth slots into a short digit string, and Clone copies everything
 * into a fresh Depth array.
 */
#region UsingDirectives

using UnityEngine;

#endregion

public class WorldInfo
{
    #region PrivateFields

    private NormalDirectionT normalDirection;

    private Vector3 normalVector;

    #endregion

    #region Constructors and Destructors

    public WorldInfo( WorldStateT state )
    {
        this.state = state;
    }

    /// <summary>
    /// Depth stays null here until combine allocates it.
    /// </summary>
    public WorldInfo( WorldStateT state, Vector3 normal )
    {
        this.state = state;
        this.normalVector = normal;
    }

    /// <summary>
    /// Each depth entry must be 0, 1 or 2, and at least three entries are needed, or the indexing
    /// throws. The colour counts as the first sample for later averaging.
    /// </summary>
    public WorldInfo( WorldStateT state, Vector3 normal, int[] depth, Color color )
    {
        this.state = state;
        this.normalVector = normal;
        this.Depth = new bool[3, 3];
        this.Depth[ 0, depth[ 0 ] ] = true;
        this.Depth[ 1, depth[ 1 ] ] = true;
        this.Depth[ 2, depth[ 2 ] ] = true;
        this.color = color;
        this.colorCombiningCount = 1;
    }

    #endregion

    #region PublicProperties

    public NormalDirectionT NormalDirection
    {
        get
        {
            // The direction is computed from the summed normal and cached until combine changes
            // the sum.
            if ( normalDirection == NormalDirectionT.None )
                normalDirection = GetNormalDirectionT( ref normalVector );
            return normalDirection;
        }
        // A value set here is kept until the next combine resets it to None.
        set
        {
            normalDirection = value;
        }
    }

    #endregion

    #region PublicFields

    public WorldStateT state;

    public Color color;

    private int colorCombiningCount = 0;

    public bool[,] Depth; // first index is the normal axis (e.g. for NormalDirectionT.ZPlus the front normal vector points into the z axis), t he second index represents the slot (e.g. for NormalDirectionT.Zplus slot 0 is the pixel with the euclidian distance for the x value of 0*SlotWidth, for slot 2 it is 2*SlotWidth).

    #endregion

    #region PrivateMethods

    /// <summary>
    /// The component with the largest magnitude wins, because min replaces max when its absolute
    /// value is larger. For (0.2, -0.9, 0.5), max is 0.5 and min is -0.9, so max becomes -0.9 and
    /// matches y, giving YMinus. Ties go to x, then y, then z. A zero vector matches x with max 0
    /// and yields XMinus.
    /// </summary>
    private NormalDirectionT GetNormalDirectionT( ref Vector3 normalVector )
    {
        NormalDirectionT value = NormalDirectionT.None;

        float max = Mathf.Max( normalVector.x, normalVector.y, normalVector.z );
        float min = Mathf.Min( normalVector.x, normalVector.y, normalVector.z );

        if ( Mathf.Abs( max ) < Mathf.Abs( min ) )
        {
            max = min;
        }

        if ( normalVector.x == max )
        {
            if ( max > 0 )
            {
                value = NormalDirectionT.XPlus;
            }
            else
            {
                value = NormalDirectionT.XMinus;
            }
        }
        else
            if ( normalVector.y == max )
        {
            if ( max > 0 )
            {
                value = NormalDirectionT.YPlus;
            }
            else
            {
                value = NormalDirectionT.YMinus;
            }
        }
        else
                if ( normalVector.z == max )
        {
            if ( max > 0 )
            {
                value = NormalDirectionT.ZPlus;
            }
            else
            {
                value = NormalDirectionT.ZMinus;
            }
        }
        return value;
    }

    #endregion

    #region PublicMethods

    public void combine( WorldStateT state, Vector3 normalVector, int[] depth, Color color )
    {
        if ( this.state != state )
        {
            return;
        }
        // Normals are summed unnormalised, so longer vectors weigh more in the dominant axis.
        this.normalVector += normalVector;
        this.normalDirection = NormalDirectionT.None;
        if ( Depth == null )
        {
            Depth = new bool[3, 3];
        }

        this.Depth[ 0, depth[ 0 ] ] = true;
        this.Depth[ 1, depth[ 1 ] ] = true;
        this.Depth[ 2, depth[ 2 ] ] = true;
        this.colorCombiningCount++;
        // With n samples, the old colour keeps (n-1)/n and the new one gets 1/n, giving a running
        // mean. For example, the second sample gets a ratio of 0.5, and the third gets 1/3. If the
        // instance started without a colour (count 0), the first combine has a ratio of 0, so the
        // sample replaces the colour. The three-argument Color sets alpha to 1.
        float ratio = ( ( float ) ( colorCombiningCount - 1 ) ) / colorCombiningCount;
        this.color = new Color( this.color.r * ratio + color.r * ( 1 - ratio ), this.color.g * ratio + color.g * ( 1 - ratio ), this.color.b * ratio + color.b * ( 1 - ratio ) ); //(  (1-x) * a + x * b  )

    }

    public override  string ToString()
    {
        // The result is state, then direction, then a slot mask for the direction's axis (slot 0 =
        // 1, slot 1 = 2, slot 2 = 4). For example, slots 0 and 2 give 5. No separator is placed
        // between the parts.
        switch ( NormalDirection )
        {
            case NormalDirectionT.None:
                return string.Empty + ( ( int ) state ) + string.Empty + ( ( int ) NormalDirection ) + "0";

            case NormalDirectionT.XMinus:
            case NormalDirectionT.XPlus:
                // The leading string.Empty makes the later + operators concatenate, while the
                // parenthesised slot sum is added as integers first.
                return string.Empty + ( ( int ) state ) + string.Empty + ( ( int ) NormalDirection ) + string.Empty + ( ( this.Depth[ 0, 0 ] ? 1 : 0 ) + ( this.Depth[ 0, 1 ] ? 2 : 0 ) + ( this.Depth[ 0, 2 ] ? 4 : 0 ) );

            case NormalDirectionT.YMinus:
            case NormalDirectionT.YPlus:
                return string.Empty + ( ( int ) state ) + string.Empty + ( ( int ) NormalDirection ) + string.Empty + ( ( this.Depth[ 1, 0 ] ? 1 : 0 ) + ( this.Depth[ 1, 1 ] ? 2 : 0 ) + ( this.Depth[ 1, 2 ] ? 4 : 0 ) );

            case NormalDirectionT.ZMinus:
            case NormalDirectionT.ZPlus:
                return string.Empty + ( ( int ) state ) + string.Empty + ( ( int ) NormalDirection ) + string.Empty + ( ( this.Depth[ 2, 0 ] ? 1 : 0 ) + ( this.Depth[ 2, 1 ] ? 2 : 0 ) + ( this.Depth[ 2, 2 ] ? 4 : 0 ) );

            default:
                return string.Empty + ( ( int ) state ) + string.Empty + ( ( int ) NormalDirection ) + "0";

        }
    }

    public WorldInfo Clone()
    {
        // The clone keeps the combining count, so later combines keep blending into the
        // averaged colour. Its cached direction is left empty and recomputed from the copied vector.
        WorldInfo clone = new WorldInfo( state );
        clone.normalVector = this.normalVector;
        clone.color = this.color;
        clone.colorCombiningCount = this.colorCombiningCount;
        clone.Depth = new bool[3, 3];
        // If the source has no Depth, the clone still gets an all-false array.
        if ( this.Depth != null )
        for ( int a = 0; a < 3; a++ )
        {
            for ( int b = 0; b < 3; b++ )
            {
                clone.Depth[ a, b ] = this.Depth[ a, b ];
            }
        }
        return clone;

    }

    #endregion
}
