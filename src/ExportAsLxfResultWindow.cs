/*
 * Shows a popup that lists the parts that failed an LXF export, grouped into five error categories
 * with a count per part, and can save the same list as a tab-separated file. A caller creates it
 * with Instantiate and then fills it with initContents. initContents gives each part number a
 * single category, merges repeats of a part number into one counted row, and stores the results in
 * five dictionaries. Both the on-screen table and the TSV export handler set up in Start read
 * those dictionaries, so the export writes whatever initContents has stored by the time the button
 * is clicked.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class ExportAsLxfResultWindow : MonoBehaviour
{
    public UIButton m_CloseButton;
    public UIButton m_OkayButton;
    public UIButton m_ExportAsTSV;

    public ExportAsLxfResult_ResultError m_resultTable;
    public UILabel m_resultError;

    /// <summary>
    /// Each map goes from one PartInfo chosen to represent a part number to the number of times
    /// that part number appeared in this category. Only initContents fills them, and the TSV export
    /// reads them.
    /// </summary>
    private Dictionary<PartInfo, int> nonexistingPartInfoDic = new Dictionary<PartInfo, int>();
    private Dictionary<PartInfo, int> missingPartInfoDic = new Dictionary<PartInfo, int>();
    private Dictionary<PartInfo, int> missingAssemblyInfoDic = new Dictionary<PartInfo, int>();
    private Dictionary<PartInfo, int> missingDecorationsInfoDic = new Dictionary<PartInfo, int>();
    private Dictionary<PartInfo, int> missingStickersInfoDic = new Dictionary<PartInfo, int>();

    /// <summary>
    /// A depth of 0 parents the window under "PanelForOverlay", and any other value parents it
    /// under "PanelForOverlayDepth1". The chosen panel must exist, because a null result from
    /// GameObject.Find would make .transform throw.
    /// </summary>
    public static ExportAsLxfResultWindow Instantiate(int depth = 0)
    {
        GameObject window = Instantiate(Resources.Load("ExportAsLxfResultWindow")) as GameObject;

        Transform parent = null;

        if (depth == 0)
        {
            parent = GameObject.Find("PanelForOverlay").transform;
        }
        else 
        {
            parent = GameObject.Find("PanelForOverlayDepth1").transform;
        }

        // SetParent keeps the world transform by default, so the local scale and position are
        // reset afterwards to fit the window to its new panel.
        window.transform.SetParent(parent);

        window.transform.localScale = Vector3.one;
        window.transform.localPosition = Vector3.zero;

        // The prefab needs a child named "Title" with a UIDragObject, and dragging it keeps the
        // window inside the panel of the first UIRoot.
        UIDragObject dargObject = window.transform.Find("Title").GetComponent<UIDragObject>();
        dargObject.restrictWithinPanel = true;
        dargObject.contentRect = window.GetComponent<UIWidget>();
        dargObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        return window.GetComponent<ExportAsLxfResultWindow>();
    }

    private void Start()
    {
        if (m_CloseButton != null)
        {
            // The close and okay buttons both just destroy the window, and its collected results
            // go with it.
            EventDelegate.Add(m_CloseButton.onClick, delegate ()
            {
                Destroy(gameObject);
            });
        }

        if (m_OkayButton != null)
        {
            EventDelegate.Add(m_OkayButton.onClick, delegate ()
            {
                Destroy(gameObject);
            });
        }

        if (m_ExportAsTSV != null) 
        {
            EventDelegate.Add(m_ExportAsTSV.onClick, delegate ()
            {
                // The helper hands back the chosen file path, and the whole report is built in
                // memory and written to that path in one call.
                FileBrowserHelper.ExportAsTSV(delegate (string path)
                {
                    StringBuilder stringBuilder = new StringBuilder();

                    // The header has five tab-separated columns, matching the five fields written
                    // in each row below.
                    stringBuilder.AppendFormat("LDrawID\tLEGO ID\tDescription\tQty.\tErrorType\r\n");

                    // Rows go out category by category in this fixed order. The missing-part and
                    // missing-assembly categories both use the label "ID Unknown", so the file
                    // does not tell those two apart.
                    foreach (KeyValuePair<PartInfo, int> pair in nonexistingPartInfoDic)
                    {
                        stringBuilder.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n", pair.Key.ldrawItemNo, pair.Key.lddItemNo, pair.Key.description, pair.Value, "No LEGO Mesh");
                    }
                    foreach (KeyValuePair<PartInfo, int> pair in missingPartInfoDic)
                    {
                        stringBuilder.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n", pair.Key.ldrawItemNo, pair.Key.lddItemNo, pair.Key.description, pair.Value, "ID Unknown");
                    }
                    foreach (KeyValuePair<PartInfo, int> pair in missingAssemblyInfoDic)
                    {
                        stringBuilder.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n", pair.Key.ldrawItemNo, pair.Key.lddItemNo, pair.Key.description, pair.Value, "ID Unknown");
                    }
                    foreach (KeyValuePair<PartInfo, int> pair in missingDecorationsInfoDic)
                    {
                        stringBuilder.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n", pair.Key.ldrawItemNo, pair.Key.lddItemNo, pair.Key.description, pair.Value, "Decorations");
                    }
                    foreach (KeyValuePair<PartInfo, int> pair in missingStickersInfoDic)
                    {
                        stringBuilder.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n", pair.Key.ldrawItemNo, pair.Key.lddItemNo, pair.Key.description, pair.Value, "Stickers");
                    }

                    // WriteAllText replaces any file that already exists at the path.
                    File.WriteAllText(path, stringBuilder.ToString());
                });
            });
        }
    }

    /// <summary>
    /// Changes the caller's lists in place. A part number is kept only in the first category that
    /// has it, in the priority order missing part, assembly, decorations, stickers, nonexisting.
    /// For example, if "3001" is in both missingPartList and missingStickersList, its sticker
    /// entries are removed and it is reported only as a missing part.
    /// </summary>
    public void initContents(List<PartInfo> nonexistingPartList, List<PartInfo> missingPartList, List<PartInfo> missingAssemblyList, List<PartInfo> missingDecorationsList, List<PartInfo> missingStickersList)
    {
        // One map is shared by all five categories, so a part number always resolves to the first
        // PartInfo seen for it. Repeats of that part number therefore count against the same
        // dictionary key, whatever PartInfo's own equality does.
        Dictionary<string, PartInfo> ldrawItemNoToPartInfo = new Dictionary<string, PartInfo>();
        int count = 0;
        PartInfo referencedPartInfo = null;

        HashSet<string> missingPartNumberSet = new HashSet<string>();
        List<PartInfo> duplicatedPartInfoList = new List<PartInfo>();

        foreach (PartInfo info in missingPartList)
        {
            missingPartNumberSet.Add(info.ldrawItemNo);
        }

        foreach (PartInfo info in missingAssemblyList)
        {
            if(missingPartNumberSet.Contains(info.ldrawItemNo))
            {
                duplicatedPartInfoList.Add(info);
            }
        }

        missingAssemblyList.RemoveAll(item => duplicatedPartInfoList.Contains(item));
        // The list is cleared so the next stage removes only its own matches.
        duplicatedPartInfoList.Clear();

        // The survivors are added to the set so that lower-priority lists are also filtered
        // against this category.
        foreach (PartInfo info in missingAssemblyList)
        {
            missingPartNumberSet.Add(info.ldrawItemNo);
        }

        foreach (PartInfo info in missingDecorationsList)
        {
            if (missingPartNumberSet.Contains(info.ldrawItemNo))
            {
                duplicatedPartInfoList.Add(info);
            }
        }

        missingDecorationsList.RemoveAll(item => duplicatedPartInfoList.Contains(item));
        duplicatedPartInfoList.Clear();

        foreach (PartInfo info in missingDecorationsList)
        {
            missingPartNumberSet.Add(info.ldrawItemNo);
        }

        foreach (PartInfo info in missingStickersList)
        {
            if (missingPartNumberSet.Contains(info.ldrawItemNo))
            {
                duplicatedPartInfoList.Add(info);
            }
        }

        missingStickersList.RemoveAll(item => duplicatedPartInfoList.Contains(item));
        duplicatedPartInfoList.Clear();

        foreach (PartInfo info in missingStickersList)
        {
            missingPartNumberSet.Add(info.ldrawItemNo);
        }

        // Nonexisting parts have the lowest priority and are removed if their number appeared in
        // any of the four lists above.
        foreach (PartInfo info in nonexistingPartList)
        {
            if (missingPartNumberSet.Contains(info.ldrawItemNo))
            {
                duplicatedPartInfoList.Add(info);
            }
        }

        nonexistingPartList.RemoveAll(item => duplicatedPartInfoList.Contains(item));

        // For example, three distinct PartInfo objects that all have ldrawItemNo "3001" produce
        // one entry, where the first object is the key and the count is 3.
        foreach (PartInfo info in nonexistingPartList)
        {
            if(!ldrawItemNoToPartInfo.TryGetValue(info.ldrawItemNo, out referencedPartInfo))
            {
                ldrawItemNoToPartInfo[info.ldrawItemNo] = info;
                referencedPartInfo = info;
            }

            // A key that is not yet present starts from zero, so its first occurrence stores 1.
            if (!nonexistingPartInfoDic.TryGetValue(referencedPartInfo, out count))
            {
                count = 0;
            }

            nonexistingPartInfoDic[referencedPartInfo] = count + 1;
        }

        foreach (PartInfo info in missingPartList)
        {
            if (!ldrawItemNoToPartInfo.TryGetValue(info.ldrawItemNo, out referencedPartInfo))
            {
                ldrawItemNoToPartInfo[info.ldrawItemNo] = info;
                referencedPartInfo = info;
            }

            if (!missingPartInfoDic.TryGetValue(referencedPartInfo, out count))
            {
                count = 0;
            }

            missingPartInfoDic[referencedPartInfo] = count + 1;
        }

        foreach (PartInfo info in missingAssemblyList)
        {
            if (!ldrawItemNoToPartInfo.TryGetValue(info.ldrawItemNo, out referencedPartInfo))
            {
                ldrawItemNoToPartInfo[info.ldrawItemNo] = info;
                referencedPartInfo = info;
            }

            if (!missingAssemblyInfoDic.TryGetValue(referencedPartInfo, out count))
            {
                count = 0;
            }

            missingAssemblyInfoDic[referencedPartInfo] = count + 1;
        }

        foreach (PartInfo info in missingDecorationsList)
        {
            if (!ldrawItemNoToPartInfo.TryGetValue(info.ldrawItemNo, out referencedPartInfo))
            {
                ldrawItemNoToPartInfo[info.ldrawItemNo] = info;
                referencedPartInfo = info;
            }

            if (!missingDecorationsInfoDic.TryGetValue(referencedPartInfo, out count))
            {
                count = 0;
            }

            missingDecorationsInfoDic[referencedPartInfo] = count + 1;
        }

        foreach (PartInfo info in missingStickersList)
        {
            if (!ldrawItemNoToPartInfo.TryGetValue(info.ldrawItemNo, out referencedPartInfo))
            {
                ldrawItemNoToPartInfo[info.ldrawItemNo] = info;
                referencedPartInfo = info;
            }

            if (!missingStickersInfoDic.TryGetValue(referencedPartInfo, out count))
            {
                count = 0;
            }

            missingStickersInfoDic[referencedPartInfo] = count + 1;
        }

        // Without a table, the counts are still kept for the TSV export, but the layout and label
        // updates are skipped.
        if(m_resultTable == null)
        {
            return;
        }

        // One row per distinct part number per category, not one per failed occurrence.
        int numVisibleTableRows = nonexistingPartInfoDic.Count + missingPartInfoDic.Count + missingAssemblyInfoDic.Count + missingDecorationsInfoDic.Count + missingStickersInfoDic.Count;

        // The height grows 30 per row up to 10 rows. With 4 rows, the table's bottom anchor is
        // -180 and the window is 280 high. With 25 rows, both stop at the 10-row values of -360
        // and 460.
        m_resultTable.GetComponent<UIWidget>().bottomAnchor.absolute = -60 - Mathf.Min(numVisibleTableRows, 10) * 30;
        transform.GetComponent<UIWidget>().height = 160 + Mathf.Min(numVisibleTableRows, 10) * 30;

        m_resultError.text = "The following parts failed to export.";
        m_resultTable.updateTable(nonexistingPartInfoDic, missingPartInfoDic, missingAssemblyInfoDic, missingDecorationsInfoDic, missingStickersInfoDic);
    }
}
