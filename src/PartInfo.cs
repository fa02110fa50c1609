/*
 * Holds one catalogue part's identifiers, category indices and flags. initWithLine fills it from a
 * tab-separated line, and ToString writes it back in the same column order, so a written line can
 * be parsed again. Columns after index 10 are optional and get defaults when absent.
 */
using UnityEngine;
using System;
public class PartInfo {
    public int studioItemNo_Int;
    public string studioItemNo;
    public string baseStudioItemNo;
    public string description;
    public string blItemNo;
    public string blItemKey;
    public string ldrawItemNo;
    public string lddItemNo;
    public string option = "o";
    public bool isNew;

    public int blCategoryIndex;
    public int blCategorySubIndex;
    public int xpCategoryIndex;
    public int xpCategorySubIndex;

    public int easyCategoryIndex;
    public bool isAssembly;
    public bool isFlexible;
    public string flexibleType = string.Empty;
    public FlexiblePartType flexiblePartType = FlexiblePartType.None;
    public bool isDecorated;
    public Vector3 renderAngleOffset = Vector3.zero;
    public float logoRotation;

    public PartInfo() { }

    /// <summary>
    /// Copies every field; Vector3 is a struct and strings are immutable, so the copy shares no
    /// mutable state with the original.
    /// </summary>
    public PartInfo(PartInfo original) {
        this.studioItemNo = original.studioItemNo;
        this.studioItemNo_Int = original.studioItemNo_Int;
        this.baseStudioItemNo = original.baseStudioItemNo;
        this.description = original.description;

        this.blItemNo = original.blItemNo;
        this.blItemKey = original.blItemKey;
        this.ldrawItemNo = original.ldrawItemNo;
        this.lddItemNo = original.lddItemNo;
        this.option = original.option;

        this.blCategoryIndex = original.blCategoryIndex;
        this.blCategorySubIndex = original.blCategorySubIndex;
        this.xpCategoryIndex = original.xpCategoryIndex;
        this.xpCategorySubIndex = original.xpCategorySubIndex;
        this.easyCategoryIndex = original.easyCategoryIndex;
        this.isAssembly = original.isAssembly;
        this.isFlexible = original.isFlexible;
        this.flexibleType = original.flexibleType;
        this.flexiblePartType = original.flexiblePartType;
        this.isDecorated = original.isDecorated;
        this.isNew = original.isNew;
        this.renderAngleOffset = original.renderAngleOffset;
        this.logoRotation = original.logoRotation;
    }

    public bool initWithLine(string line) {
        // Column layout: 0 studio number, 1 base number, 2–5 the four item numbers, 6 description,
        // 7 option, 8–10 category indices, then optional 11 assembly, 12 flexible type, 13
        // decorated, and 14–15 the xp category pair.
        string[] attr = line.Split('\t');
        if (attr.Length < 10) return false;

        // Any exception below, such as from a bad integer or too few columns, is caught, the raw
        // line is logged and false is returned; fields assigned before the failure keep their new
        // values.
        try {
            studioItemNo = attr[0].Trim().ToLower();
            baseStudioItemNo = attr[1].Trim().ToLower();

            blItemNo = attr[2].Trim().ToLower();
            blItemKey = attr[3].Trim().ToLower();
            ldrawItemNo = attr[4].Trim().ToLower();
            // Appends the extension only when it is missing: "3001" becomes "3001.dat", while
            // "3001.DAT" is lowercased and left as is. An empty column stays empty.
            if (string.IsNullOrEmpty(ldrawItemNo) == false) {
                if (ldrawItemNo.EndsWith(".dat") == false) {
                    ldrawItemNo += ".dat";
                }
            }
            lddItemNo = attr[5].Trim().ToLower();

            description = attr[6].Trim();
            option = attr[7].Trim().ToLower();

            blCategoryIndex = int.Parse(attr[8]);
            blCategorySubIndex = int.Parse(attr[9]);
            this.easyCategoryIndex = int.Parse(attr[10]);

            if (attr.Length > 11) {
                this.isAssembly = attr[11].Trim().ToLower().Equals("true");
            }

            // flexibleType keeps the lowercased text even when it is unrecognised. "Hose" gives
            // Hose with isFlexible true, while "rope" is stored as "rope" with None and false.
            // ToString writes this text, so parsing it again restores the enum.
            if (attr.Length > 12) {
                this.isFlexible = false;
                string flexType = attr[12].Trim().ToLower();
                this.flexibleType = flexType;
                if(flexType.Equals("chain")) {
                    this.isFlexible = true;
                    this.flexiblePartType = FlexiblePartType.Chain;
                }
                else if(flexType.Equals("hose")) {
                    this.isFlexible = true;
                    this.flexiblePartType = FlexiblePartType.Hose;
                }
                else if(flexType.Equals("hose_3mm")) {
                    this.isFlexible = true;
                    this.flexiblePartType = FlexiblePartType.Hose_3mm;
                }
                else if(flexType.Equals("hose_tab")) {
                    this.isFlexible = true;
                    this.flexiblePartType = FlexiblePartType.Hose_Tab;
                }
                else if(flexType.Equals("string")) {
                    this.isFlexible = true;
                    this.flexiblePartType = FlexiblePartType.String;
                }
                else if(flexType.Equals("softaxle")) {
                    this.isFlexible = true;
                    this.flexiblePartType = FlexiblePartType.SoftAxle;
                }
                else {
                    this.isFlexible = false;
                    this.flexiblePartType = FlexiblePartType.None;
                }
            }

            if (attr.Length > 13) {
                // StartsWith accepts "True" as written by ToString, as well as any value that
                // begins with true.
                this.isDecorated = attr[13].Trim().ToLower().StartsWith("true");
            }
            // Missing or empty xp columns default to 0 and -1 respectively, and ToString then
            // writes those values out.
            if (attr.Length > 14 && string.IsNullOrEmpty(attr[14]) == false) {
                this.xpCategoryIndex = int.Parse(attr[14]);
            }
            else {
                this.xpCategoryIndex = 0;
            }
            if (attr.Length > 15 && string.IsNullOrEmpty(attr[15]) == false) {
                this.xpCategorySubIndex = int.Parse(attr[15]);
            }
            else {
                this.xpCategorySubIndex = -1;
            }

            // Parsed last, so a non-numeric studio number fails the whole line only after the
            // other fields are filled.
            studioItemNo_Int = int.Parse(studioItemNo);
        }
        catch {
            Debug.Log(line);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Emits fifteen columns in the order initWithLine reads them. isNew, renderAngleOffset,
    /// logoRotation and the derived flexible fields are not written. Booleans print as "True" or
    /// "False", which the lowercasing parser accepts.
    /// </summary>
    public override string ToString() {
        return studioItemNo + "\t" + baseStudioItemNo + "\t" 
            + blItemNo + "\t" 
            + blItemKey + "\t" 
            + ldrawItemNo + "\t" 
            + lddItemNo + "\t" 
            + description + "\t"
            + option + "\t"
            + blCategoryIndex + "\t"
            + blCategorySubIndex + "\t"
            + easyCategoryIndex + "\t"
            + isAssembly + "\t"
            + flexibleType + "\t"
            + isDecorated + "\t"
            + xpCategoryIndex + "\t"
            + xpCategorySubIndex; 
    }
}
