/*
 * Records a colour change on parts so it can be reversed. The constructors fill partList, which
 * redo recolours in one batch, and a map from each affected part to its former colour. When a
 * part's model is a user-level submodel, every part inside that submodel is also mapped to its
 * current colour. Undo walks that whole map and restores each entry on its own.
 */
using System.Collections.Generic;

public class ChangeColorBricksAction : UndoAction
{
    private List<LDrawPart> partList;
    private Dictionary<LDrawPart, int> partToFromColorCodeMap;
    private int colorCode;
    public ChangeColorBricksAction()
    {
        partList = new List<LDrawPart>();
        partToFromColorCodeMap = new Dictionary<LDrawPart, int>();
    }

    public ChangeColorBricksAction(LDrawPart part, int fromColorCode, int toColorCode) : this()
    {
        partList.Add(part);
        if (part.Model != null && part.Model.IsUserLevelSubModel)
        {
            HashSet<LDrawPart> set = part.Model.RecursiveSubLDrawPartsSet;
            foreach (LDrawPart p in set)
            {
                partToFromColorCodeMap[p] = p.ColorCode;
            }
        }
        // This is written after the submodel loop, so if the part turns up in its own submodel
        // set, the given fromColorCode replaces the colour read there.
        partToFromColorCodeMap[part] = fromColorCode;
        this.colorCode = toColorCode;
    }

    public ChangeColorBricksAction(List<LDrawPart> partList, List<int> fromColorCodes, int toColorCode) : this()
    {
        this.colorCode = toColorCode;
        for (int i = 0; i < partList.Count; i++)
        {
            LDrawPart part = partList[i];
            this.partList.Add(part);
            partToFromColorCodeMap[part] = fromColorCodes[i];

            // 如果是要作为自定义零件管理的部件用户，所对应的自定义零件部件，也要修改对应的颜色
            if (part.Model != null && part.Model.IsUserLevelSubModel)
            {
                HashSet<LDrawPart> set = part.Model.RecursiveSubLDrawPartsSet;
                foreach (LDrawPart p in set)
                {
                    partToFromColorCodeMap[p] = p.ColorCode;
                }
            }
        }
    }

    public override void undo()
    {
        setEditingPart();
        // With no recorded parts, undo and redo stop right after setEditingPart.
        if (partList.Count == 0) return;
        foreach (LDrawPart part in partToFromColorCodeMap.Keys)
        {
            BelleMexWrapper.Instance.changeBrickColor(part, partToFromColorCodeMap[part], false);
        }
    }

    public override void redo()
    {
        setEditingPart();
        if (partList.Count == 0) return;
        BelleMexWrapper.Instance.changeBricksColor(partList, colorCode, false);
    }
}
