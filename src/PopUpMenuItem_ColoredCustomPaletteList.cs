/*
 * Fills a submenu with the names of user palettes that hold colored bricks. It skips the master,
 * recent and new-parts palettes and any category, contest or submodel palette, then calls init on
 * the menu item.
 */
using UnityEngine;

public class PopUpMenuItem_ColoredCustomPaletteList : MonoBehaviour
{

    void Start()
    {
        SBMenuItem_Style4 SBMenuItem_Style4 = this.GetComponent<SBMenuItem_Style4>();

        SBMenuItemInfo menuInfo;
        int menuInfoCounter = 0;

        // Entries appear in the order BucketLibrary.Instance.Palettes enumerates them.
        foreach (Bucket bucket in BucketLibrary.Instance.Palettes)
        {
            if (bucket == BucketLibrary.Instance.MasterPalette)
            {
                continue;
            }

            if (bucket == BucketLibrary.Instance.Recent)
            {
                continue;
            }

            if (bucket == BucketLibrary.Instance.NewParts)
            {
                continue;
            }

            if (bucket.IsCategory)
            {
                continue;
            }

            if (bucket.IsAContestPalette)
            {
                continue;
            }

            if(bucket.IsHavingColoredBricks == false)
            {
                continue;
            }

            if (bucket.IsASubmodelPalette == true)
            {
                continue;
            }

            menuInfo = new SBMenuItemInfo(bucket.BucketName, false, false);
            SBMenuItem_Style4.subItems.Add(menuInfo);
            ++menuInfoCounter;
        }

        // Called after the loop, so every kept palette is already in subItems.
        SBMenuItem_Style4.init();
    }
}
