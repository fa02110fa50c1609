/*
 * Fills the SBMenuItem_Style4 menu on the same object with one entry per step of the model being
 * worked on. When ShowNewStep is set, an empty-text entry and a New Step entry follow. The menu's
 * start scroll is then set near the steps of the current selection before it is initialised.
 */
using UnityEngine;


using System.Collections.Generic;



public class MoveBricksToStep : MonoBehaviour

{

    public bool ShowNewStep = true;



	// Use this for initialization

	void Start () {

        SBMenuItem_Style4 menu = GetComponent<SBMenuItem_Style4>();



        SBMenuItemInfo item;

        // While a part is being edited, the list comes from that part's model; otherwise it comes
        // from the loaded file's active model. Labels are 1-based, so index 0 shows as Step 1.
        if (SubModelEditingManager.Instance.IsEditingPart)

        {

            for (int i = 0; i < SubModelEditingManager.Instance.EditingPart.Model.Steps.Count; i++)

            {

                item = new SBMenuItemInfo("Step " + (i + 1), false, false);

                menu.subItems.Add(item);

            }

        }

        else

        {

            for (int i = 0; i < BelleMex.Instance.LoadedFile.ActiveModel.Steps.Count; i++)

            {

                item = new SBMenuItemInfo("Step " + (i + 1), false, false);

                menu.subItems.Add(item);

            }

        }



        if (ShowNewStep)

        {

            item = new SBMenuItemInfo(string.Empty, true, false);

            menu.subItems.Add(item);



            item = new SBMenuItemInfo("New Step", false, true);

            item.Value = "New Step";

            menu.subItems.Add(item);

        }



        // Set Initial scroll position

        List<LDrawPart> parts = SelectionManager.Instance.SelectingList;

        if (parts.Count > 0)

        {

            // The set counts each step once, however many selected parts share it. The start index
            // is the truncated mean of those indices: steps at 1 and 4 give 5 / 2 = 2.
            HashSet<LDrawStep> steps = new HashSet<LDrawStep>();

            foreach (LDrawPart part in parts)

                steps.Add(part.ParentStep);



            int result = 0;

            foreach (LDrawStep step in steps)

            {

                result += step.ParentModel.Steps.IndexOf(step);

            }

            result /= steps.Count;

            menu.initialScrollPosItemIndex = result;                        

        }



        // Called last, after subItems and initialScrollPosItemIndex are set.
        menu.init();

	}

}
