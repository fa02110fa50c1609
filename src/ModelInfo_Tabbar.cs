/*
 * Switches a model info popup between a parts-list view and a physical-info view. Selecting a tab
 * sets the flag that updateContents uses to route the last model to one view. Close,
 * add-to-wanted-list and okay all destroy the popup root two levels up. Export asks for a file
 * path and writes the remembered model's parts list to it as CSV.
 */
using UnityEngine;

public class ModelInfo_Tabbar : MonoBehaviour
{
    public SBTabControl m_TabControl;
    public ModelInfo_PartsList modelInfo_PartsList;
    public ModelInfo_PhysicalInfo modelInfo_PhysicalInfo;
    public SBButton m_Button_Export;

    /// <summary>
    /// Remembered so that tab switches and export can reuse the model without the caller passing it
    /// again.
    /// </summary>
    private LDrawModel lastSelectedModel;
    private bool isPartsListView = true;

    private void OnClickPartsList()
    {
        modelInfo_PartsList.updateContents(lastSelectedModel);
        isPartsListView = true;
    }

    private void OnClickPhysicalInfo()
    {
        modelInfo_PhysicalInfo.updateContents(lastSelectedModel);
        isPartsListView = false;
    }

    void Start()
    {
        modelInfo_PartsList.onClickClose += () => 
        {
            // Destroys the grandparent object, which removes the whole popup and not just this tab
            // bar.
            Destroy(this.transform.parent.parent.gameObject);
        };
        modelInfo_PartsList.onClickAddToWantedList += () => 
        {
            Destroy(this.transform.parent.parent.gameObject);
        };
        
        modelInfo_PhysicalInfo.onClickOkay += () => 
        {
            Destroy(this.transform.parent.parent.gameObject);
        };

        // Fills the parts list at start even though no model has been given yet.
        OnClickPartsList();
        m_TabControl.onActived += (int index) => 
        {
            // Tab 0 is the parts list; any other index shows the physical info.
            isPartsListView = (index == 0);
            if (lastSelectedModel != null)
                updateContents(lastSelectedModel);
        };

        EventDelegate.Add(m_Button_Export.onClick, new EventDelegate.Callback(() => 
        {
            FileBrowserHelper.ExportAsCSV(new FileBrowserHelper.StringDelegator((string filePath) => 
            {
                // Exports lastSelectedModel as it is when the path is chosen, which may still be
                // null.
                BelleMex.Instance.exportPartsListToLocalFileSystemAsCSV(filePath, lastSelectedModel);
            }));    
        }));
    }

    public void updateContents(LDrawModel model)
    {
        lastSelectedModel = model;

        // Only one view is refreshed; the other keeps stale content until its tab is chosen again.
        if (isPartsListView && modelInfo_PartsList != null)
            modelInfo_PartsList.updateContents(model);
        else if (modelInfo_PhysicalInfo != null)
            modelInfo_PhysicalInfo.updateContents(model);
    }
}
