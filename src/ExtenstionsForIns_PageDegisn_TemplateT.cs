/// <summary>
/// Number of slots a page template holds. A custom layout counts its own slot rectangles, found
/// among the user's layouts or those read with the open instruction; its id may carry the device
/// id first ("deviceId layoutId"), and a layout made on another device, or one that is not found,
/// has no slots.
/// </summary>
public static class ExtenstionsForIns_PageDegisn_TemplateT
{
    public static int NumSubItems(this Ins_PageDesign_TemplateT template, string customLayoutId = null)
    {
        switch (template)
        {
            case Ins_PageDesign_TemplateT.OneByOne:
                return 1;
            case Ins_PageDesign_TemplateT.OneByTwo:
            case Ins_PageDesign_TemplateT.TwoByOne:
                return 2;
            case Ins_PageDesign_TemplateT.OneByThree:
            case Ins_PageDesign_TemplateT.ThreeByOne:
                return 3;
            case Ins_PageDesign_TemplateT.TwoByTwo:
            case Ins_PageDesign_TemplateT.TwoByTwo_Col:
                return 4;
            case Ins_PageDesign_TemplateT.TwoByThree:
            case Ins_PageDesign_TemplateT.ThreeByTwo:
                return 6;
            case Ins_PageDesign_TemplateT.Custom:
                {
                    if (string.IsNullOrEmpty(customLayoutId))
                        return 0;
                    Ins_CustomLayoutData data = null;
                    string[] strTok = customLayoutId.Split(' ');
                    if (strTok.Length > 1)
                    {
                        if (UnityEngine.SystemInfo.deviceUniqueIdentifier.Equals(strTok[0]))
                            data = findCustomLayout(strTok[1]);
                    }
                    else
                    {
                        data = findCustomLayout(customLayoutId);
                    }
                    if (data == null || data.slotRectList == null)
                        return 0;
                    return data.slotRectList.Count;
                }
            default:
                return 0;
        }
    }

    static Ins_CustomLayoutData findCustomLayout(string layoutId)
    {
        if (Ins_InsData.Current != null)
            return Ins_InsData.Current.GetCustomLayoutData(layoutId);
        return Preferences.Instance.InstructionMakerPref.GetCustomLayoutData(layoutId);
    }
}
