/*
 * Copies .conn files from C:/connectivity into its AllRecreation_Including_0kbOriginalConn
 * subfolder, each renamed to the base name that convertTypicalName derives from a variant's file
 * name. On Start, createFileNameWOextlist turns the directory listing into names without
 * extensions. reCreateConnfile then walks those names once, using the same list both as input and
 * to test whether a base name has a file of its own. contentsFileNamesAlreadyDone holds each base
 * name once it has been written, so later variants with that base are skipped. A variant whose
 * base already has its own file is copied only when that base file is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

public class ConnFileRecreation : MonoBehaviour {

	// Use this for initialization
	void Start () {

        reCreateConnfile();

	}

    //just from file name without extension (full name)
    void createFileNameWOextlist(List<string> listContentsFileNamesWOext, List<string> listContentsFileNames)
    {
        foreach (string element in listContentsFileNames)
        {
            string pureFileName = string.Empty;
            char[] separator2 = new char[] { '\\' };
            // Each element is a full path from Directory.GetFiles. Index 1 of a split on backslash
            // is the bare file name only when exactly one backslash comes before it, as in
            // "C:/connectivity\3001p01.conn".
            string[] txtFile = element.Split(separator2);
            string txtname = txtFile[1];
            // Names without a dot are skipped. LastIndexOf strips only the last extension, so
            // "a.b.conn" yields "a.b".
            if (txtname.Contains("."))
            {
                pureFileName = txtname.Substring(0, txtname.LastIndexOf("."));
                listContentsFileNamesWOext.Add(pureFileName);
            }
        }
    }

    void reCreateConnfile()
    {
        // Only files directly in this folder are listed, not subfolders. Each name is later
        // rebuilt into a path under the same folder, so the two paths must match.
        string[] listContentsFileFullNames = Directory.GetFiles("C:/connectivity");
        // get List Items;

        List<string> listContentsFileNames = new List<string>(listContentsFileFullNames);
        List<string> listContentsFileNamesWOext = new List<string>();

        //create
        createFileNameWOextlist(listContentsFileNamesWOext, listContentsFileNames);

        //path to write 
        string filePathNoPrm = "C:/connectivity/AllRecreation_Including_0kbOriginalConn/";

        //storing new file in
        List<string> contentsFileNamesAlreadyDone = new List<string>();

        foreach (string fileName in listContentsFileNamesWOext)
        {
            // A result of "NULL" means no base name could be derived; such names are never copied.
            string convertedName = convertTypicalName(fileName, listContentsFileNamesWOext);

            // This branch runs when the derived base has no file of its own, so the variant's
            // content becomes the new base file.
            if (!listContentsFileNamesWOext.Contains(convertedName))
            {
                //NO BIKER or NO PRDSS
                if (convertedName != "NULL" && !contentsFileNamesAlreadyDone.Contains(convertedName))
                {
                    //file without prm
                    string filePath = "C:/connectivity/" + fileName + ".conn";

                    if (!File.Exists(filePath))
                    {
                        Debug.LogError("File is not existed!!");
                    }
                    // An empty (0 KB) file gives zero lines, so it is neither written nor marked
                    // done. A later variant with the same base can then supply the content.
                    string[] textLines = File.ReadAllLines(filePath);
                    string stringContents = string.Empty;

                    // get List Items;
                    var contentsLi = new List<string>(textLines);

                    if (contentsLi.Count == 0)
                    {
                        Debug.Log("Contents is NULL!!");
                    }
                    else
                    {
                        // Lines are rejoined with CRLF, so the output always uses "\r\n" breaks
                        // and ends with one, whatever the source used.
                        foreach (var eachLine in textLines)
                        {
                            stringContents += eachLine + "\r\n";
                        }

                        //save to original file 
                        string textLineToWrite = filePathNoPrm + convertedName + ".conn";
                        // WriteAllText overwrites an existing file of that name but does not
                        // create the output folder, which must already exist.
                        File.WriteAllText(textLineToWrite, stringContents);


                        //adding it means this file is done to avoid from duplication.
                        contentsFileNamesAlreadyDone.Add(convertedName);
                    }
                }
            }

            //Merged each version
            else if (!contentsFileNamesAlreadyDone.Contains(convertedName))
            {
                //file without prm
                string filePath = "C:/connectivity/" + convertedName + ".conn";

                // The base file exists here and is read only to check whether it is empty. A
                // non-empty base is left uncopied and unmarked, so every variant of that base
                // repeats this read.
                string[] textLines = File.ReadAllLines(filePath);
                // get List Items;
                var contentsLi = new List<string>(textLines);

                if (contentsLi.Count == 0)
                {
                    // Only an empty base gets filled, using the variant's content under the base
                    // name.
                    string filePathForOriginal = "C:/connectivity/" + fileName + ".conn";

                    if (!File.Exists(filePathForOriginal))
                    {
                        Debug.LogError("File is not existed!!");
                    }

                    Debug.Log(filePathForOriginal + " ~~~~ " + convertedName);

                    string[] textLinesForOriginal = File.ReadAllLines(filePathForOriginal);
                    string stringContents = string.Empty;


                    var contentsLiForOriginal = new List<string>(textLinesForOriginal);

                    // If the variant is empty as well, nothing is written and the base name stays
                    // unmarked, so the next variant can try.
                    if (contentsLiForOriginal.Count == 0)
                    {
                        Debug.Log("ContentsForOriginal is NULL!!");
                    }
                    else
                    {
                        foreach (var eachLine in textLinesForOriginal)
                        {
                            stringContents += eachLine + "\r\n";
                        }
                        //save to original file 
                        string textLineToWrite = filePathNoPrm + convertedName + ".conn";                 
                        File.WriteAllText(textLineToWrite, stringContents);


                        //adding it means this file is done to avoid from duplication.
                        contentsFileNamesAlreadyDone.Add(convertedName);
                    }
                    
                }
            }
        }
    }

    //RETURN NULL if no BIKER or original position
    //remove 'p'
    string convertTypicalName(string modelNameWOExt, List<string> listContentsFileNamesWOext)
    {
        // This value is returned whenever no rule applies, including a name that starts with '-'.
        string retString = "NULL";
        //for BD.ldr, BC.ldr
        //there is not '-'
        MatchCollection matches = null;
        // Names without '-' go through three regex rules in order, and the first that fits wins.
        // Matching is case-sensitive, so only lowercase letters count.
        if (!modelNameWOExt.Contains('-'))
        {
            //1. extract non position sensor                    
            matches = Regex.Matches(modelNameWOExt, @"[a-z][p][a-z0-9]");
            // Only the first match is checked, so a match at index 0 skips this rule even if a
            // later match exists. Example: in "bc01ap2" the first match is "ap2" at index 4, which
            // returns "bc01".
            if (matches.Count > 0 && matches[0].Index != 0)
            {
                retString = modelNameWOExt.Substring(0, matches[0].Index);
                return retString;
            }

            //2. extract p or d after lettter
            matches = Regex.Matches(modelNameWOExt, @"[pd][a-z0-9]");
            // Example: "3001p01" fails the first rule because a digit comes before 'p'. Here "p0"
            // matches at index 4 and gives "3001"; a 'd' works the same way.
            if (matches.Count > 0 && matches[0].Index != 0)
            {
                retString = modelNameWOExt.Substring(0, matches[0].Index);
                return retString;
            }

            //extract last character o cleaned one
            matches = Regex.Matches(modelNameWOExt, @"[a-z]");
            // This applies only when the first lowercase letter is the last character. "3001a"
            // gives "3001", while "3001ab" gives "NULL" because its first letter is at index 4,
            // not 5.
            if (matches.Count > 0 && matches[0].Index == modelNameWOExt.Length - 1)
            {
                retString = modelNameWOExt.Substring(0, matches[0].Index);
                return retString;
            }
        }
        else
        {
            // With a dash, everything before the first '-' is the base, so "3001-2" gives "3001".
            matches = Regex.Matches(modelNameWOExt, @"[-]");
            if (matches.Count > 0 && matches[0].Index != 0)
            {
                retString = modelNameWOExt.Substring(0, matches[0].Index);
                return retString;
            }
        }

        return retString;
    }
}
