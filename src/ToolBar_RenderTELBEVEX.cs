/*
 * Toolbar button that sets ColladaExporter.IS_FOR_CATALOG to true, asks MenuHandler for the
 * "Render TELBEVEX" selection when one exists, and then invokes the optional OnShow hook.
 */
using UnityEngine;

public class ToolBar_RenderTELBEVEX : MonoBehaviour {

    public delegate void VoidDelegate();
    public VoidDelegate OnShow;

    public static ToolBar_RenderTELBEVEX Current;

    void Start () {
        Current = this;
    }

    void OnClick(){
        ColladaExporter.IS_FOR_CATALOG = true;

		if(MenuHandler.Current != null)
		{
			MenuHandler.Current.handleMenuSelection("Render TELBEVEX", null, false);
		}
        if (OnShow != null)
        {
            OnShow();
        }
	}
	
	void OnTooltip(bool isShow){
        if (isShow)
            UITooltip.Show("Render photo-realistic image of the current scene");
	}
}
