/*
 * Fills a popup menu once, on Start, with a "Main Model" entry. When the loaded file has more than
 * one submodel, it follows that with a separator and an indented tree of the user-level submodels
 * reachable from SubModels[0]. SubModelInfo records each tree entry: its parent entry, the step
 * holding the submodel, the model and its depth. Each submodel entry carries its SubModelInfo in
 * mData and its file name in OriginalText for the handler of the choice.
 */
using System.Collections.Generic;
using UnityEngine;

public class SubModelInfo
{    
    public SubModelInfo parentModelInfo;
    public LDrawStep parentStep;
    public LDrawModel model;
    public int depth;

    public SubModelInfo(SubModelInfo parentModelInfo, LDrawStep parentStep, LDrawModel model, int depth)
    {
        this.parentModelInfo = parentModelInfo;
        this.parentStep = parentStep;
        this.model = model;
        this.depth = depth;
    }
}

public class StepList_SubModelPopUpList : MonoBehaviour
{
    SBPopUpList popUpList;
    GameObject popUpDialog;


    private void Start()
    {
        popUpList = GetComponent<SBPopUpList>();

        GameObject menuItem = null;
        string menuKeyName;

        menuKeyName = "Main Model";
        menuItem = Instantiate((GameObject)Resources.Load("UI Elements/PopUpList/MenuItem_Style2"));
        menuItem.name = menuKeyName;
        menuItem.GetComponent<UIWidget>().width = popUpList.mWidth;
        SBMenuItem_Style2 menuItemStyle = menuItem.GetComponent<SBMenuItem_Style2>();
        menuItemStyle.MainText = menuKeyName;
        menuItemStyle.SubText = string.Empty;
        popUpList.addMenuItem(menuItem);

        if (BelleMex.Instance.LoadedFile.SubModels.Count > 1)
        {
            menuKeyName = "Separator";
            menuItem = Instantiate((GameObject)Resources.Load("UI Elements/PopUpList/Separator2"));
            menuItem.name = menuKeyName;
            menuItem.GetComponent<UIWidget>().width = popUpList.mWidth;
            popUpList.addMenuItem(menuItem);

            Stack<SubModelInfo> modelStack = new Stack<SubModelInfo>();
            // The root is pushed at depth -1 so that it is not listed and its direct submodels get
            // depth 0.
            modelStack.Push(new SubModelInfo(null, null, BelleMex.Instance.LoadedFile.SubModels[0], -1));

            HashSet<LDrawModel> forbiddenModels = new HashSet<LDrawModel>();    // Recursive model tracker            

            while (modelStack.Count != 0)
            {
                SubModelInfo curSubModelInfo = modelStack.Pop();

                LDrawModel curSubModel = curSubModelInfo.model;

                // The duplicate filter is reset for each popped model. A submodel is therefore
                // listed once per parent even if that parent uses it in several steps, yet it can
                // appear again under another parent.
                forbiddenModels.Clear(); // Need clear to track one file only.

                // Push each child submodel of the current model once.
                List<LDrawStep> stepList = curSubModel.Steps;
                // Steps and parts are walked from last to first because the stack pops in reverse,
                // so children come out in model order. Each child is listed, and its own children
                // pushed, before its siblings are popped, which gives depth-first order.
                for (int stepIndex = stepList.Count - 1; stepIndex >= 0; stepIndex--)
                {
                    LDrawStep step = stepList[stepIndex];
                    for (int subPartIndex = step.SubPrimitives.Count - 1; subPartIndex >= 0; subPartIndex--)
                    {
                        if (step.SubPrimitives[subPartIndex] is LDrawPart &&
                            (step.SubPrimitives[subPartIndex] as LDrawPart).Model.IsUserLevelSubModel)
                        {
                            LDrawModel childModel = (step.SubPrimitives[subPartIndex] as LDrawPart).Model;

                            if (forbiddenModels.Contains(childModel))
                            {
                                continue;
                            }
                            else
                            {
                                modelStack.Push(new SubModelInfo(curSubModelInfo, step, childModel, curSubModelInfo.depth + 1));
                                forbiddenModels.Add(childModel);
                            }
                        }
                    }
                }

                // After model track, check menu item.
                if (curSubModelInfo.depth < 0)
                {
                    continue;
                }

                // Two spaces of indent per depth level, so a submodel at depth 2 gets four leading
                // spaces.
                menuKeyName = new string(' ', curSubModelInfo.depth * 2) + curSubModel.ModelName;
                menuItem = Instantiate((GameObject)Resources.Load("UI Elements/PopUpList/MenuItem_Style2"));
                menuItem.name = menuKeyName;
                menuItem.GetComponent<UIWidget>().width = popUpList.mWidth;
                menuItemStyle = menuItem.GetComponent<SBMenuItem_Style2>();
                menuItemStyle.MainText = menuKeyName;
                menuItemStyle.SubText = string.Empty;
                menuItemStyle.OriginalText = curSubModel.FileName;
                menuItemStyle.mData = curSubModelInfo;
                popUpList.addMenuItem(menuItem);
            }
        }

        // init runs only after all items have been added.
        popUpList.init();
    }

}
