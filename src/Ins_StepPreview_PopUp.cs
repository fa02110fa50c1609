/*
 * Greys out and disables the "Align to Previous Step Image" entry of this popup's flow list when
 * the currently selected step item's data returns null from CanSnapinToPrevStepPreview.
 */
using UnityEngine;

public class Ins_StepPreview_PopUp : MonoBehaviour {

	void Start () {
		
		UIFlow uiFlow = transform.GetChild(0).GetChild(0).GetComponent<UIFlow>();
		Ins_StepItemData stepItemData = Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData;
		if (stepItemData.CanSnapinToPrevStepPreview() == null) {
			foreach (Transform tf in uiFlow.GetChildList()) {
				if(tf.name.Equals("Align to Previous Step Image")){
					tf.transform.GetComponent<SBButton>().isEnabled = false;
					// The entry's "name" label is shown at half alpha.
					tf.transform.Find ("name").GetComponent<UILabel>().color = new Color(1,1,1,0.5f);
				}
			}
		}
	}
}
