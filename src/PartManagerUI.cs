/*
 * A Unity panel that loads a part-definition text file into two tables, filters them and copies
 * cells from the second table into the first. Open stores the chosen path and fills both tables
 * from that file. Save writes the first table back to the same path, and Export writes it to a
 * newly chosen path. Each copy button needs a selected row in both tables: it reads the row
 * indices from their first cells, overwrites fixed columns in the first table's data and then
 * redraws it. The new-parts toggle reads a tab-separated review file into a dictionary and reloads
 * or refreshes the tables.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using SFB;
using System.Text;

public class PartManagerUI : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it holds the most recently started instance and stays null before any
    /// Start has run.
    /// </summary>
    public static PartManagerUI Current = null;

    public UIButton m_Open;
    public UIButton m_Save;
    public UIButton m_Reload;
    public UIButton m_Export;

    public UIInput m_Filter;
    public UIInput m_Filter_Exact;
    public UIInput m_Filter_Except;
    public PartManager_PartInfoTable m_Table;

    public UIInput m_Filter2;
    public PartManager_PartInfoTable2 m_Table2;

    public UIButton m_SetToBase;

    public UIButton m_CopyCategory;
    public UIButton m_CopyCategoryAndBase;
    public UIButton m_CopyXPCategory;

    public UIEventListener m_ShowNewPartsOnly;
    public UIEventListener m_ShowNewPartsOnly2;

    /// <summary>
    /// Empty until Open returns a path. Save returns early while it is empty, and the new-parts
    /// handler skips reloading the tables while it is empty.
    /// </summary>
    public string m_LastOpendFilePath = string.Empty;

    /// <summary>
    /// The first checkbox flips this. The second forces it true before its file dialog and sets it
    /// back to false if the dialog returns no path.
    /// </summary>
    public bool IsShowNewPartsOnly { get; set; }
    /// <summary>
    /// Keyed by the lowercased item number from column 1. It is cleared on every toggle change, so
    /// it only holds entries while the toggle is on.
    /// </summary>
    public Dictionary<string, NewPartInfo> blItemNoToInfoDic;

    private void Start()
    {
        // Set before the handlers are registered, so Current is already set by the time any button
        // callback can run.
        Current = this;
        initEventHandler();
    }

    /// <summary>
    /// With the toggle on, this reads the review file, keeps approved rows and reloads the first
    /// table from the last opened file. With it off, it redraws both tables from their current
    /// data. A null or empty filePath selects the default file in the mapping directory.
    /// </summary>
    private void HandleShowNewPartsOnly(string filePath = null)
    {
        // The dictionary is reused and cleared rather than replaced, so any outside holder of the
        // reference sees the new contents.
        if (blItemNoToInfoDic == null)
        {
            blItemNoToInfoDic = new Dictionary<string, NewPartInfo>();
        }
        else
        {
            blItemNoToInfoDic.Clear();
        }

        if (IsShowNewPartsOnly == true)
        {
            string path = StudioPathInfoManager.MappingInfoDirectory + "[Studio] Review Status of New Parts.tsv";
            if (string.IsNullOrEmpty(filePath) == false)
            {
                path = filePath;
            }
            // ReadAllLines throws if the file is missing. The loop starts at 1, so the first line
            // is treated as a header and skipped.
            string[] lines = File.ReadAllLines(path);
            for (int i = 1; i < lines.Length; ++i)
            {
                // Every data row needs at least six tab-separated columns; a shorter row makes
                // Columns[5] throw and stops the load partway.
                string[] Columns = lines[i].Split('\t');

                string BLItemNo = Columns[1].ToLower();
                string LdrawFileName = Columns[2].ToLower();
                string Desc = Columns[4];

                string ReviewStatus = Columns[5];

                // Only the two exact status strings pass, compared ordinally and case-sensitively,
                // so "3.approved" or "3. Approved" is skipped.
                if (ReviewStatus.Equals("3.Approved") == false && ReviewStatus.Equals("7. In TestServer") == false)
                {
                    continue;
                }

                NewPartInfo info = new NewPartInfo();
                info.BLItemNo = BLItemNo;
                info.LdrawFileName = LdrawFileName;
                info.Desc = Desc;
                info.IsAdded = false;
                // Add throws if the same item number, compared after lowercasing, appears in two
                // kept rows.
                blItemNoToInfoDic.Add(BLItemNo, info);
            }

            if(string.IsNullOrEmpty(m_LastOpendFilePath) == false)
            {
                // Only the first table is rebuilt here; the second keeps its current contents.
                m_Table.initContents(m_LastOpendFilePath);
            }
        }
        else
        {
            if (string.IsNullOrEmpty(m_LastOpendFilePath) == false)
            {
                // The tables are redrawn from the data they already hold, not reread from disk.
                m_Table.updateContents();
                m_Table2.updateContents();
            }
        }
    }

    /// <summary>
    /// Called once from Start. Calling it again would register every handler a second time.
    /// </summary>
    private void initEventHandler()
    {
        this.m_ShowNewPartsOnly.onClick += (GameObject obj) =>
        {
            IsShowNewPartsOnly = !IsShowNewPartsOnly;
            // The sprite is picked from the state after the flip, so the checkbox image matches
            // the flag.
            m_ShowNewPartsOnly.GetComponent<UISprite>().spriteName = IsShowNewPartsOnly ? "checkbox-checked" : "checbox-unchecked";
            HandleShowNewPartsOnly();
        };

        this.m_ShowNewPartsOnly2.onClick += (GameObject obj) =>
        {
            // The flag is set before the dialog opens, so the handler below takes the load branch
            // when a file is picked.
            IsShowNewPartsOnly = true;
            m_ShowNewPartsOnly.GetComponent<UISprite>().spriteName = IsShowNewPartsOnly ? "checkbox-checked" : "checbox-unchecked";

            FileBrowserHelper.OpenFile( (string filePath) => {

                // On cancel the flag goes back to false, and the handler call below then clears
                // the dictionary and redraws both tables.
                if (string.IsNullOrEmpty(filePath) == true)
                {
                    IsShowNewPartsOnly = false;
                    m_ShowNewPartsOnly.GetComponent<UISprite>().spriteName = IsShowNewPartsOnly ? "checkbox-checked" : "checbox-unchecked";
                }

                HandleShowNewPartsOnly(filePath);
            }
            , new ExtensionFilter("tsv Files", "tsv")
            );
        };

        EventDelegate.Add(m_Open.onClick, () =>
        {
            FileBrowserHelper.OpenDialog("PartManager", new string[] { "txt" }, "Open", (string filePath)=> {

                // The path is stored before loading, so Save and Reload target this file even if
                // loading fails.
                this.m_LastOpendFilePath = filePath;
                this.m_Table.initContents(filePath);
                this.m_Table2.initContents(filePath);

            });
        });

        EventDelegate.Add(m_Save.onClick, () =>
        {
            if (string.IsNullOrEmpty(this.m_LastOpendFilePath) == true)
            {
                return;
            }
            // Only the first table is written, with flag false; Export uses true for the same
            // table. Edits made by the copy buttons reach disk only through this.
            StringBuilder stringBuilder = this.m_Table.writeToStringBuilder(false);
            File.WriteAllText(this.m_LastOpendFilePath, stringBuilder.ToString());
        });

        EventDelegate.Add(m_Export.onClick, () =>
        {
            // The suggested file name is only the dialog default; the file is written to whatever
            // path the callback receives.
            FileBrowserHelper.SaveAsDialog("PartManager", new string[] { "txt" }, "Export", "StudioPartDefinition2.txt", (string filePath) => {

                StringBuilder stringBuilder = this.m_Table.writeToStringBuilder(true);
                File.WriteAllText(filePath, stringBuilder.ToString());

            });
        });

        EventDelegate.Add(m_Reload.onClick, () =>
        {
            // Unlike Save, this does not check for an empty path, so it runs even before any file
            // has been opened.
            this.m_Table.initContents(this.m_LastOpendFilePath);
            this.m_Table2.initContents(this.m_LastOpendFilePath);
        });

        // Builds one query from all three inputs. For example, "brick", exact "3001" and except
        // "red blue" give "brick exact:3001 except:red except:blue". A double space in the except
        // box yields an empty token and a bare "except:".
        EventDelegate.Add(m_Filter.onChange, () =>
        {
            string filteringText1 = this.m_Filter.value;
            if (string.IsNullOrEmpty(m_Filter_Exact.value) == false)
            {
                filteringText1 = filteringText1 + " exact:" + m_Filter_Exact.value;
            }
            if (string.IsNullOrEmpty(m_Filter_Except.value) == false)
            {
                string[] temp = m_Filter_Except.value.Trim().Split(' ');
                foreach (string except in temp)
                {
                    filteringText1 = filteringText1 + " except:" + except;
                }
            }

            this.m_Table.FilteringText = filteringText1;
        });

        // Same composition as the main filter, so editing any of the three boxes rebuilds the full
        // query.
        EventDelegate.Add(m_Filter_Exact.onChange, () =>
        {
            string filteringText1 = this.m_Filter.value;
            if (string.IsNullOrEmpty(m_Filter_Exact.value) == false)
            {
                filteringText1 = filteringText1 + " exact:" + m_Filter_Exact.value;
            }
            if (string.IsNullOrEmpty(m_Filter_Except.value) == false)
            {
                string[] temp = m_Filter_Except.value.Trim().Split(' ');
                foreach (string except in temp)
                {
                    filteringText1 = filteringText1 + " except:" + except;
                }
            }

            this.m_Table.FilteringText = filteringText1;
        });

        // Same composition again. The except box is trimmed before splitting, so leading or
        // trailing spaces add no empty tokens.
        EventDelegate.Add(m_Filter_Except.onChange, () =>
        {
            string filteringText1 = this.m_Filter.value;
            if (string.IsNullOrEmpty(m_Filter_Exact.value) == false)
            {
                filteringText1 = filteringText1 + " exact:" + m_Filter_Exact.value;
            }
            if (string.IsNullOrEmpty(m_Filter_Except.value) == false)
            {
                string[] temp = m_Filter_Except.value.Trim().Split(' ');
                foreach (string except in temp)
                {
                    filteringText1 = filteringText1 + " except:" + except;
                }
            }

            this.m_Table.FilteringText = filteringText1;
        });

        EventDelegate.Add(m_Filter2.onChange, () =>
        {
            // The second table gets the raw text with no exact or except terms.
            string filteringText2 = this.m_Filter2.value;
            this.m_Table2.FilteringText = filteringText2;
        });

        EventDelegate.Add(m_SetToBase.onClick, () =>
        {
            // Does nothing unless a row is selected in each table.
            if (this.m_Table2.m_SelectingRow == null || this.m_Table.m_SelectingRow == null)
            {
                return;
            }
            Debug.Log(this.m_Table.m_SelectingRow.CellList[0].CellData.Text + ", " + this.m_Table2.m_SelectingRow.CellList[0].CellData.Text);
            // The first cell of each selected row must parse as an integer index into its table's
            // rowDataList; otherwise int.Parse throws. Column 1 of the second table goes into
            // column 2 of the first.
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][2].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][1].Text;
            // Redraws the first table so the changed cell shows.
            this.m_Table.updateContents();
        });

        EventDelegate.Add(m_CopyCategory.onClick, ()=>
        {
            if (this.m_Table2.m_SelectingRow == null || this.m_Table.m_SelectingRow == null)
            {
                return;
            }
            Debug.Log(this.m_Table.m_SelectingRow.CellList[0].CellData.Text + ", " + this.m_Table2.m_SelectingRow.CellList[0].CellData.Text);
            // Copies columns 9 through 16, each into the same column index of the first table's
            // row.
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][ 9].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][ 9].Text;
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][10].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][10].Text;
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][11].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][11].Text;
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][12].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][12].Text;
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][13].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][13].Text;
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][14].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][14].Text;
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][15].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][15].Text;
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][16].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][16].Text;
            this.m_Table.updateContents();
        });

        EventDelegate.Add(m_CopyXPCategory.onClick, ()=>
        {
            if (this.m_Table2.m_SelectingRow == null || this.m_Table.m_SelectingRow == null)
            {
                return;
            }
            Debug.Log(this.m_Table.m_SelectingRow.CellList[0].CellData.Text + ", " + this.m_Table2.m_SelectingRow.CellList[0].CellData.Text);
            // Copies only columns 15 and 16, a subset of the category copy.
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][15].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][15].Text;
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][16].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][16].Text;
            this.m_Table.updateContents();
        });

        EventDelegate.Add(m_CopyCategoryAndBase.onClick, ()=>
        {
            if (this.m_Table2.m_SelectingRow == null || this.m_Table.m_SelectingRow == null)
            {
                return;
            }
            Debug.Log(this.m_Table.m_SelectingRow.CellList[0].CellData.Text + ", " + this.m_Table2.m_SelectingRow.CellList[0].CellData.Text);

            // Unlike Set To Base, column 2 is copied from column 2, not from column 1, and then
            // columns 9 through 16 follow.
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][ 2].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][ 2].Text;
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][ 9].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][ 9].Text;
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][10].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][10].Text;
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][11].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][11].Text;
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][12].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][12].Text;
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][13].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][13].Text;
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][14].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][14].Text;
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][15].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][15].Text;
            this.m_Table.rowDataList[int.Parse(this.m_Table.m_SelectingRow.CellList[0].CellData.Text)][16].Text = this.m_Table2.rowDataList[int.Parse(this.m_Table2.m_SelectingRow.CellList[0].CellData.Text)][16].Text;
            this.m_Table.updateContents();
        });
    }
}
