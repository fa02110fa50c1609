/*
 * Wires an unlock button that, while a page is open, asks the wrapper to clear the lock on the
 * pages selected in the page card list.
 */
using UnityEngine;

public class Ins_PageDesign_Properties_Lock : MonoBehaviour
{
    public SBButton m_Button_UnLock;

    void Start()
    {
        EventDelegate.Add(m_Button_UnLock.onClick, () =>
        {
            if (Ins_PageDesign_PageView.Current.CurrentPageMeta != null)
            {
                BelleMexWrapper.Instance.Ins_PageDesign_PageItem_ChangeLock(Ins_PageDesign_PageCardList.Current.SelectedPageDataList, false, true);
            }
        });
    }
}
