/*
 * Shows a fixed tooltip when OnTooltip reports true; a false call does nothing.
 */
using UnityEngine;

public class RenderImage_AlignToCenter : MonoBehaviour
{
    private void OnTooltip( bool isShow )
    {
        if( isShow ) {
            UITooltip.Show( "Align the object to the camera center" );
        }
    }
}
