/*
 * A menu row with a toggleable check icon. enable and disable recolour every child label and
 * switch the box collider, and init fills in text and state from the base item's fields.
 */
using UnityEngine;

public class Ins_FontFamily_MenuItem_Style : SBMenuItem
{

    #region override
    public void showIcon(bool flag)
    {
        if (flag)
            transform.Find("icon").gameObject.SetActive(true);
        else
            transform.Find("icon").gameObject.SetActive(false);
    } // end of showIcon()

    public void showShortCutKey(bool flag)
    {
    } // end of showShortCutKey()

    public override void enable()
    {
        UILabel[] labels = GetComponentsInChildren<UILabel>();
        for (int i = 0; i < labels.Length; i++)
        {
            labels[i].color = Color.white;
        }
        GetComponent<BoxCollider>().enabled = true;
    } // end of enable()

    public override void disable()
    {
        UILabel[] labels = GetComponentsInChildren<UILabel>();
        for (int i = 0; i < labels.Length; i++)
        {
            labels[i].color = Color.gray;
        }
        GetComponent<BoxCollider>().enabled = false;
    } // end of disable()

    public void setShortCutkey(string key)
    {
    } // end of setShortCutkey()

    public override void init()
    {
        UILabel title = transform.Find("name").GetComponent<UILabel>();
        // The label text is captured only on the first init, so later inits keep that first text.
        if (originalText == null)
        {
            originalText = title.text;
        }

        // The branches are exclusive. An item with a sub popup or sub items is marked as a parent
        // and never gets the suffix. Otherwise a dialog item titled "Open" becomes "Open...".
        if (subPopUpListPreFabName != string.Empty || subItems.Count != 0)
        {
            hasChild = true;
        }
        else if (isOpenDialog)
        {
            title = transform.Find("name").GetComponent<UILabel>();
            title.text = originalText + "...";
        }
        else if (shortCutKey != string.Empty)
        {
        }

        if (isDisable == true)
        {
            disable();
        }
    } // end of init()
    #endregion
} // end of class Ins_FontFamily_MenuItem_Style
