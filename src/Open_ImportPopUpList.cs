/*
 * At start, disables the 3D model and mosaic import entries when PriviNexManager reports that no
 * user is logged in.
 */
using UnityEngine;

public class Open_ImportPopUpList : MonoBehaviour
{
    public SBMenuItem ImportModel;
    public SBMenuItem ImportLegoSet;
    public SBMenuItem Import3DModel;
    public SBMenuItem ImportMosaic;

    void Start()
    {
        if (!PriviNexManager.Instance.IsLoggedIn)
        {
            Import3DModel.disable();
            ImportMosaic.disable();
        }
    }

}
