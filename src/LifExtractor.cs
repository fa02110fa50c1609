using System.IO;
using System.Text;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Reads the directory tree of a LIFF archive and lists the file names found under its Primitives
/// folder.
/// </summary>
public class LifExtractor
{

    private List<string> fileList;

    public LifExtractor()
    {
        fileList = new List<string>();
    }


    /*
		In Lego, LIF files contain Data Base (db) and a combination of assets.  You cant extract these before 
		reading the structure of this file.
		
		An example of an LIF file is below:

		LIFF menu
		{
			Directory	**LEVELn**
			{
				File	"data/**some name**.txt
				File	"data/**some name**.txt
				File	"data/**some name**.txt
				File	"data/**some name**.txt
				File	"data/**some name**.jpg
				File	"data/**some name**.txt
				File	"data/**some name**.txt
				File	"data/**some name**.txt
				Directory	"somename"
				{
					File	"data/**some name**.jpg"
				}
				File	"data/**some name**.jpg"
				File	"data/**some name**.txt"
			}
			File	"data/**some name**.txt"
			File	"data/**some name**.txt"
			File	"data/**some name**.ogg"
			File	"data/**some name**.txt"
			File	"data/**some name**.txt"
		)
	*/
    public List<string> extract(string fileName)
    {
        if (!File.Exists(fileName))
        {
            return null;
        }
        fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);

        if (fs.Length > 4)
        {
            try
            {
                byte[] buffer = new byte[4];
                fs.Read(buffer, 0, 4);
                string fileHeader = Encoding.ASCII.GetString(buffer);

                // Any other four-byte header returns null. A file of 4 bytes or fewer also returns
                // null.
                if (fileHeader.Equals("LIFF"))
                {
                    // The first pass finds where db.lif's data starts while dbOffset is still 0.
                    // That position becomes dbOffset, so the second pass reads the nested
                    // archive's directory.
                    long pos = recurse(string.Empty, uint32(72) + 64, Path.DirectorySeparatorChar + "db.lif");
                    this.dbOffset = pos;
                    // This is reset because the first pass advanced it. The null target makes the
                    // second pass collect every file name.
                    this.packedFilesOffset = 84;
                    recurse(string.Empty, uint32(72) + 64, null);
                    fs.Close();

                    List<string> fLs = new List<string>();
                    foreach (var f in fileList)
                    {
                        // Only the last path component is returned; for example,
                        // "/Primitives/x/a.dat" gives "a.dat".
                        if (f.StartsWith(Path.DirectorySeparatorChar + "Primitives"))
                        {
                            fLs.Add(f.Substring(f.LastIndexOf(Path.DirectorySeparatorChar) + 1));
                        }
                    }

                    Debug.Log("NumOfExtracted Primitives: " + fLs.Count);
                    return fLs;
                }
                else
                {
                    fs.Close();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        return null;
    }



    private FileStream fs;

    private long dbOffset = 0;
    private long packedFilesOffset = 84;

    /*
		Read 4 bytes need to convert these
	*/
    private long uint32(long offset)
    {
        long result = 0;
        this.fs.Seek(offset + this.dbOffset, SeekOrigin.Begin);
        byte[] buffer = new byte[4];
        this.fs.Read(buffer, 0, 4);

        for (int i = 0; i < buffer.Length; i++)
            result += buffer[i] * (long)Mathf.Pow(256, 3 - i);

        return result;
    }

    /*
		Read two bytes which need to be converted to UInt16
	*/
    private int uint16(long offset)
    {
        // Reads a big-endian value relative to dbOffset; for example, bytes 01 02 give 258.
        int result = 0;
        this.fs.Seek(offset + this.dbOffset, SeekOrigin.Begin);
        byte[] buffer = new byte[2];
        this.fs.Read(buffer, 0, 2);

        for (int i = 0; i < buffer.Length; i++)
            result += buffer[i] * (int)Mathf.Pow(256, 1 - i);

        return result;
    }

    /*
		This recrusively goes through and gets file names (and paths)
		What we are doing it building database which will be used to determine
		where in the lif file the actual file resides
	*/
    private long recurse(string prefix, long offset, string target = null)
    {
        // The root directory has a 36-byte header before its count, while nested directories have
        // 4.
        if (string.IsNullOrEmpty(prefix))
        {
            offset += 36;
        }
        else
        {
            offset += 4;
        }

        long fileCount = uint32(offset);

        for (int x = 0; x < fileCount; x++)
        {
            offset += 4;
            int tag = uint16(offset);
            offset += 6;
            string fileName = prefix + Path.DirectorySeparatorChar;

            char strLetter;
            while (true)
            {
                // Names are stored two bytes per character, and only the second byte of each pair
                // is kept. The name ends at a zero byte.
                fs.Seek(this.dbOffset + offset + 1, SeekOrigin.Begin);
                strLetter = (char)fs.ReadByte();

                if (strLetter == '\0' || strLetter == System.Convert.ToByte('\0'))
                {
                    break;
                }
                fileName += strLetter;
                offset += 2;
            }

            offset += 6;  // move along a bit in the stream
            // Tag 1 is a directory and tag 2 is a file. Any other tag only advances the offset.
            if (tag == 1)
            {
                this.packedFilesOffset += 20; // move the length of a tag ( 20 bytes)
                offset = recurse(fileName, offset, target);
            }
            else if (tag == 2)
            {
                this.packedFilesOffset += 20; // move the length of a tag ( 20 bytes)

                if (null != target && target.Equals(fileName))
                {
                    return packedFilesOffset;
                }
                if (null == target)
                {
                    fileList.Add(fileName);
                }

                // The size field includes the 20-byte header already added, so the net advance
                // equals the entry's size.
                this.packedFilesOffset += uint32(offset) - 20;
                offset += 24;
            }
        }
        return offset;
    }
}
