/*
 * Builds a stud field's grid of MatrixItems from text, from binary data or from another Stud. It
 * writes the grid back in either form after the fields that the base Connectivity class handles.
 * Every item is created anew with this Stud as its owner.
 */
using System;

/// <summary>
/// Field of studs on a part: a grid of (Height + 1) by (Width + 1) MatrixItems, 10 units apart,
/// in the plane across the connection's direction. Text adds "height width a:o,a:o,..." (one
/// altitude:occupied-area pair a grid point, row by row) after the base fields; binary adds
/// height and width as Int16, then altitude and area as Int16 for each point.
/// </summary>
public class Stud : Connectivity
{
    int height;
    int width;
    private MatrixItem[,] matrixItem;

    /// <summary>
    /// An empty field: height and width 0 and no items at all, whereas a 0 by 0 field that was read
    /// in has (0 + 1) × (0 + 1) = 1 item.
    /// </summary>
    public Stud()
    {
        ConnType = PhysicalT.Stud;
        height = 0;
        width = 0;
        matrixItem = new MatrixItem[0, 0];
    }

    public Stud(string line)
    {
        ConnType = PhysicalT.Stud;
        parseString(line);
    }

    public Stud(Stud original) : base(original)
    {
        height = original.height;
        width = original.width;

        // The copy gets new items whose ParentConn points at the copy, so the copy shares no item
        // with the original.
        matrixItem = new MatrixItem[original.height + 1, original.width + 1];
        for (int columnIndex = 0; columnIndex < height + 1; columnIndex++)
        {
            for (int rowIndex = 0; rowIndex < width + 1; rowIndex++)
            {
                matrixItem[columnIndex, rowIndex] = new MatrixItem(original.matrixItem[columnIndex, rowIndex]);
                matrixItem[columnIndex, rowIndex].ParentConn = this;
            }
        }
    }

    public Stud(System.IO.BinaryReader br)
    {
        ConnType = PhysicalT.Stud;
        parseBytes(br);
    }

    public int Height
    {
        get { return height; }
    }

    public int Width
    {
        get { return width; }
    }

    public MatrixItem[,] MatrixItems
    {
        get { return matrixItem; }
    }

    private void parseBytes(System.IO.BinaryReader br)
    {
        base.parseBytes(br);

        // Height and width are Int16 values, as writeBytes stores them. Each grid point then takes
        // two more Int16 values, altitude first.
        height = br.ReadInt16();
        width = br.ReadInt16();
        // The grid is one larger than the stored values in each direction: height 1 and width 2
        // give 2 × 3 = 6 items, or 24 bytes after the 4-byte header.
        matrixItem = new MatrixItem[height + 1, width + 1];
        for (int columnIndex = 0; columnIndex < height + 1; columnIndex++)
        {
            for (int rowIndex = 0; rowIndex < width + 1; rowIndex++)
            {
                MatrixItem item = new MatrixItem(this);
                item.Altitude = br.ReadInt16();
                item.OccupiedArea = br.ReadInt16();
                // OriginalOccupiedArea keeps the value as read, separate from later changes to
                // OccupiedArea.
                item.OriginalOccupiedArea = item.OccupiedArea;
                item.ColumnIndex = columnIndex;
                item.RowIndex = rowIndex;
                matrixItem[columnIndex, rowIndex] = item;
            }
        }
    }

    private int parseString(string line)
    {
        int i = base.parseString(line);
        string[] splitted = line.Split(' ');

        // base.parseString returns the index of its last token, so height, width and the comma
        // list follow at i + 1 to i + 3. The list holds no spaces, so it is a single token.
        height = int.Parse(splitted[i + 1]); // y
        width = int.Parse(splitted[i + 2]); // x

        string[] result = splitted[i + 3].Split(',');
        int addArrayIndex = 0;

        matrixItem = new MatrixItem[height + 1, width + 1];
        for (int columnIndex = 0; columnIndex < height + 1; columnIndex++)
        {
            for (int rowIndex = 0; rowIndex < width + 1; rowIndex++)
            {
                MatrixItem item = new MatrixItem(this);
                // Items are read in the order write gives them: for each columnIndex from 0 to
                // height, rowIndex runs from 0 to width.
                item.parseString(result[addArrayIndex++]);
                item.ColumnIndex = columnIndex;
                item.RowIndex = rowIndex;
                matrixItem[columnIndex, rowIndex] = item;
            }
        }

        return 0;
    }

    public override string write()
    {
        string line = this.height + " " + this.width + " ";

        for (int i = 0; i < this.height + 1; i++)
        {
            for (int j = 0; j < this.width + 1; j++)
            {
                // For height 1 and width 1 this gives "1 1 " followed by four pairs such as
                // "3:1,", one for each grid point.
                line += this.matrixItem[i, j].Altitude + ":" + this.matrixItem[i, j].OccupiedArea + ",";
            }
        }

        // The trailing comma is removed before the inherited write(string) takes the text.
        return write(line.Substring(0, line.Length - 1));
    }

    public override byte[] writeBytes()
    {
        var mem = new System.IO.MemoryStream();
        var bw = new System.IO.BinaryWriter(mem);

        // Values are written as Int16, so only sizes and values within -32768 to 32767 read back
        // unchanged. The bytes then go to the inherited writeBytes.
        bw.Write((short)height);
        bw.Write((short)width);
        for (int i = 0; i < height + 1; i++)
        {
            for (int j = 0; j < width + 1; j++)
            {
                bw.Write((short)matrixItem[i, j].Altitude);
                bw.Write((short)matrixItem[i, j].OccupiedArea);
            }
        }
        bw.Flush();

        return writeBytes(mem.ToArray());
    }
}
