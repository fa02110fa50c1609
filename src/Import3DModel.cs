/*
 * Turns an OBJ or STL mesh into a three-dimensional grid of WorldInfo cells. An import step fills
 * the shared static lists: vertex positions, flat triangle indices, a UV index and a material name
 * per index, UVs, and textures per material when the OBJ has a matching .mtl. The private Voxelize
 * then reads those lists, so an import must run first; the public Voxelize does both in that
 * order. Voxelizing scales the model so its wider horizontal extent fits the grid, samples every
 * triangle at about half-cell spacing to mark Surface cells with a normal, a sub-cell depth and a
 * colour, and can then flood-fill the outside, thicken the inner skin and add floor layers.
 * GetTransformFor turns one Surface cell into placement matrices, LoadTGA reads raw 24- or 32-bit
 * TGA pixels, and Triangulator splits a 2D polygon into triangles by ear clipping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Import3DModel
{

    /// <summary>
    /// Vertex positions after the up-axis remap, shared by all triangles; null until an import
    /// runs, and read by Voxelize.
    /// </summary>
    private static List<Vector3> vertexList = null;
    /// <summary>
    /// Flat, 0-based indices into vertexList, three consecutive entries per triangle.
    /// </summary>
    private static List<int> triangleList;
    /// <summary>
    /// One UV index per entry of triangleList, -1 where that corner has none; filled only by the
    /// OBJ import.
    /// </summary>
    private static List<int> textureMapList;
    /// <summary>
    /// Textures keyed by material name, built from the .mtl file's map_Kd entries.
    /// </summary>
    private static Dictionary<string, Texture2D> texture2DDic;
    /// <summary>
    /// For OBJ data, one material name per entry of triangleList, so a triangle's name is found at
    /// its first index.
    /// </summary>
    private static List<string> triangleToMaterialNameList;
    /// <summary>
    /// UV coordinates from vt lines in file order, addressed through textureMapList.
    /// </summary>
    private static List<Vector2> textureUVList;

    /// <summary>
    /// Only names ending in .obj or .stl, in any letter case, are imported. upDirection picks which
    /// source axis becomes the grid's y axis, from 0 to 5, with 3 to 5 as mirrored forms of 0 to 2
    /// where the importer supports them.
    /// </summary>
    public static WorldInfo[,,] Voxelize(string filePath ,int worldSize = 30,int skinThickness = 1,int floorThickness = 3 ,bool studUpModel = false,int upDirection=1)
    {

        if (filePath!=null &&File.Exists(filePath))
        {
            if (filePath.ToLower().EndsWith(".obj"))
                importObj(filePath,studUpModel,upDirection);
            else if (filePath.ToLower().EndsWith(".stl"))
                importSTL(filePath, studUpModel, upDirection);
        }

        // vertexList starts null and is set only by an import, so null here means no model has
        // been read and there is nothing to voxelize.
        if (vertexList == null)
            return null;
        return Voxelize(worldSize, skinThickness, floorThickness, studUpModel);
    }

    private static void importSTL(string filePath,bool studUpModel = false ,int upDirection=1)
    {
        vertexList = new List<Vector3>();
        triangleList = new List<int>();
        textureMapList = new List<int>();
        // STL carries no UVs, so textureUVList stays empty and Voxelize colours every cell white
        // without reading textureMapList.
        textureUVList = new List<Vector2>();
        triangleToMaterialNameList = new List<string>();

        // The Parabox importer is asked for right-handed, Y-up coordinates; the switch below then
        // remaps axes per upDirection.
        Parabox.Stl.CoordinateSpace coordinateSpace = Parabox.Stl.CoordinateSpace.Right;
        Parabox.Stl.UpAxis upAxis = Parabox.Stl.UpAxis.Y;

        Mesh[] stlMeshs = Parabox.Stl.Importer.Import(filePath,coordinateSpace,upAxis);
        int index = 0;
        foreach (Mesh mesh in stlMeshs)
        {
            // Each mesh's triangle indices count from its own vertex 0, so they are shifted by the
            // number of vertices already collected. For example, if the first mesh has 100
            // vertices, index 0 of the second mesh becomes 100.
            index = vertexList.Count;
            var tmpVertices = mesh.vertices;
            // Each case moves the chosen source axis into y and divides it by 1.2, which scales it
            // by 5/6 (y = 12 becomes 10). Cases 3 to 5 also negate the values that become x and y.
            // An upDirection outside 0 to 5 leaves the vertices as imported.
            switch (upDirection)
            {
                case 0: //x
                    for (int i = 0; i < tmpVertices.Length; i++)
                    {
                        tmpVertices[i] = new Vector3(tmpVertices[i].y, tmpVertices[i].x / 1.2f, tmpVertices[i].z);
                    }
                    break;
                case 1: //y
                    for (int i =0;i< tmpVertices.Length;i++)
                    {
                        tmpVertices[i] = new Vector3(tmpVertices[i].x, tmpVertices[i].y / 1.2f, tmpVertices[i].z);
                    }
                    break;
                case 2: //z
                    for (int i = 0; i < tmpVertices.Length; i++)
                    {
                        tmpVertices[i] = new Vector3(tmpVertices[i].x, tmpVertices[i].z / 1.2f, tmpVertices[i].y);
                    }
                    break;
                case 3:
                    for (int i = 0; i < tmpVertices.Length; i++)
                    {
                        tmpVertices[i] = new Vector3(-tmpVertices[i].y, -tmpVertices[i].x /1.2f, tmpVertices[i].z );
                    }
                    break;
                case 4:
                    for (int i = 0; i < tmpVertices.Length; i++)
                    {
                        tmpVertices[i] = new Vector3(-tmpVertices[i].x, -tmpVertices[i].y / 1.2f, tmpVertices[i].z );
                    }
                    break;
                case 5:
                    for (int i = 0; i < tmpVertices.Length; i++)
                    {
                        tmpVertices[i] = new Vector3(-tmpVertices[i].x, - tmpVertices[i].z / 1.2f, tmpVertices[i].y );
                    }
                    break;
            }

            vertexList.AddRange(tmpVertices);

            var tmpTriangles = mesh.triangles;
            for (int i = 0; i < tmpTriangles.Length; i++)
            {
                tmpTriangles[i] += index;
            }
            triangleList.AddRange(tmpTriangles);
        }
    }

    /// <summary>
    /// Parses OBJ text line by line into the shared lists, then loads textures named by a .mtl file
    /// beside it. Only lines starting with usemtl, v, vt or f, each followed by a space, are used.
    /// </summary>
    private static void importObj(string filePath,bool studUpModel = false, int upDirection = 1)
    {
        string[] objLines = null;
        objLines = File.ReadAllLines(filePath);

        

        vertexList = new List<Vector3>();
        triangleList = new List<int>();
        textureMapList = new List<int>();
        textureUVList = new List<Vector2>();
        triangleToMaterialNameList = new List<string>();

        // The current material name is attached to every triangle index added after it, until the
        // next usemtl line; faces before any usemtl get the empty name.
        string materialName = string.Empty;

        foreach (string objLine in objLines)
        {
            if (objLine.StartsWith("usemtl "))
            {
                // Substring(7) drops the 'usemtl ' prefix and keeps the rest exactly as written,
                // trailing spaces included.
                materialName = objLine.Substring(7);
            }
            else if (objLine.StartsWith("v "))
            {
                string[] strs = objLine.Substring(1).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Only lines with at least three values add a vertex; extra values are ignored.
                if (strs.Length >= 3)
                {
                    float[] pos = new float[3];
                    for (int i = 0; i < 3; i++)
                    {
                        // Invariant culture makes '.' the decimal separator whatever the machine's
                        // locale.
                        pos[i] = float.Parse(strs[i], CultureInfo.InvariantCulture);
                    }
                    // With studUpModel the axes are remapped as in importSTL and the new y is
                    // divided by 1.2; an upDirection outside 0 to 5 adds no vertex for this line.
                    if (studUpModel)
                    {
                        //x+ : No change  y+ : * 5 / 6   z+ : No change
                        if (upDirection == 1)
                        {
                            vertexList.Add(new Vector3(pos[0], pos[1] / 1.2f, pos[2]));
                        }
                        else if (upDirection == 2)
                        {
                            vertexList.Add(new Vector3(pos[0], pos[2] / 1.2f,pos[1]));
                        }
                        else if (upDirection == 0)
                        {
                            vertexList.Add(new Vector3(pos[1], pos[0] / 1.2f, pos[2]));
                        }
                        else if (upDirection==4)
                        {
                            vertexList.Add(new Vector3(-pos[0], -pos[1] / 1.2f, pos[2]));
                        }
                        else if (upDirection==5)
                        {
                            vertexList.Add(new Vector3(-pos[0], -pos[2] / 1.2f, pos[1]));
                        }
                        else if (upDirection==3)
                        {
                            vertexList.Add(new Vector3(-pos[1], -pos[0] / 1.2f, pos[2]));
                        }
                    }
                    else
                    {
                        // Without studUpModel no scaling is applied: 1 keeps the axes, 2 swaps y
                        // and z, and every other value, 0 and 3 to 5 included, swaps x and y.
                        if (upDirection==1)
                        {
                            vertexList.Add(new Vector3(pos[0], pos[1], pos[2]));
                        }
                        else if (upDirection == 2)
                        {
                            vertexList.Add(new Vector3(pos[0], pos[2], pos[1]));
                        }
                        else
                        {
                            vertexList.Add(new Vector3(pos[1], pos[0], pos[2]));
                        }
                    }
                }
            }
            else if (objLine.StartsWith("vt "))
            {
                string[] strs = objLine.Substring(2).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Only lines with at least two values add a UV; extra values are ignored.
                if (strs.Length >= 2)
                {
                    textureUVList.Add(new Vector2(float.Parse(strs[0], CultureInfo.InvariantCulture), float.Parse(strs[1], CultureInfo.InvariantCulture)));
                }
            }
            else if (objLine.StartsWith("f "))
            {
                // Each token is one corner, written as 'v', 'v/vt', 'v/vt/vn' or 'v//vn'; normals
                // are never read.
                string[] strs = objLine.Substring(1).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (strs.Length >= 3)
                    {
                        int[] vertexIndex = new int[strs.Length];
                        int[] textureIndex = new int[strs.Length];
                        for (int i = 0; i < strs.Length; i++)
                        {
                            string[] indexStrs = strs[i].Split('/');
                            if (indexStrs.Length >= 3)
                            {
                                vertexIndex[i] = int.Parse(indexStrs[0]);
                                textureIndex[i] = 0;
                                // TryParse leaves 0 when the UV part is empty, as in '3//5', and
                                // that 0 later becomes -1, the no-texture marker.
                                int.TryParse(indexStrs[1], out textureIndex[i]);
                            }
                            else if (indexStrs.Length == 2)
                            {
                                vertexIndex[i] = int.Parse(indexStrs[0]);
                                textureIndex[i] = 0;
                                int.TryParse(indexStrs[1], out textureIndex[i]);
                            }
                            else
                            {
                                // A bare vertex number leaves textureIndex at the array's default
                                // 0, so this corner also ends up with -1.
                                vertexIndex[i] = int.Parse(strs[i]);
                            }
                        }

                        for (int i = 0; i < strs.Length; i++)
                        {
                            // For example, -1 with 8 vertices read so far gives 7, the last one;
                            // relative indices count only vertices read before this face.
                            if (vertexIndex[i] < 0)
                            {
                                //従末尾向前的偏移
                                vertexIndex[i] = vertexList.Count + vertexIndex[i];
                            }
                            else
                            { //這個程式的vertex索引是從0開始的，因此要把索引減1
                                vertexIndex[i]--;
                            }
                            // A texture index of 0, meaning none was given, becomes -1 here, which
                            // Voxelize reads as no UV and leaves the cell white.
                            if (textureIndex[i] < 0)
                            {
                                textureIndex[i] = textureUVList.Count + textureIndex[i];
                            }
                            else
                            { //這個程式的texture索引是從0開始的，因此要把索引減1
                                textureIndex[i]--;
                            }
                        }

                        

                        // Triangles and quads are fanned from corner 0: i = 3 adds corners 0, 1, 2
                        // and, for a quad, i = 4 adds 0, 2, 3. A material name and a UV index are
                        // added for every vertex index, keeping the three lists the same length.
                        if (strs.Length <= 4)
                        {
                            for (int i = 3; i <= strs.Length; i++)
                            {
                                //first vertex
                                triangleToMaterialNameList.Add(materialName);
                                triangleList.Add(vertexIndex[0]);
                                //second vertex
                                triangleToMaterialNameList.Add(materialName);
                                triangleList.Add(vertexIndex[1 + i - 3]);
                                //third vertex
                                triangleToMaterialNameList.Add(materialName);
                                triangleList.Add(vertexIndex[2 + i - 3]);

                                ////first textureMap
                                textureMapList.Add(textureIndex[0]);
                                ////second textureMap
                                textureMapList.Add(textureIndex[1 + i - 3]);
                                ////third textureMap
                                textureMapList.Add(textureIndex[2 + i - 3]);
                            }
                        }
                        else
                        {

                            // Faces with five or more corners go to Poly2Mesh.Triangulate with
                            // their 3D positions. Their vertices must already be in vertexList, or
                            // the lookup throws and the catch below drops the face.
                            Vector3[] vertex = new Vector3[strs.Length];
                            int[] triangleIndex = new int[strs.Length];
                            for (int i = 0; i < strs.Length; i++)
                            {
                                vertex[i] = vertexList[vertexIndex[i]];
                                triangleIndex[i] = vertexIndex[i];
                            }
                            var triangles = Poly2Mesh.Triangulate(vertex);

                            for (int i = 0; i < triangles.Length; i++)
                            {
                                // Each returned index is a position in this face's corner array,
                                // so it is mapped back through triangleIndex and textureIndex to
                                // global indices.
                                triangleList.Add(triangleIndex[triangles[i]]);
                                triangleToMaterialNameList.Add(materialName);
                                textureMapList.Add(textureIndex[triangles[i]]);
                            }

                        }

                        
                    }
                }
                catch
                {
                    // A parse or index failure skips this face and logs its line instead of
                    // stopping the import.
                    Debug.Log(objLine);
                }
            }
        }

        // The material file is looked for in the OBJ's folder under the same base name, so
        // model.obj leads to model.mtl.
        string mtlFilePath = filePath.Replace(Path.GetFileName(filePath), Path.GetFileNameWithoutExtension(filePath) + ".mtl");
        string mtlLine = null;
        if (File.Exists(mtlFilePath))
        {
            // texture2DDic is created only when a .mtl file exists, so Voxelize must allow for it
            // being null.
            texture2DDic = new Dictionary<string, Texture2D>();
            objLines = File.ReadAllLines(mtlFilePath);
            if (objLines != null)
            {
                foreach (string objLine in objLines)
                {
                    if (objLine.StartsWith("newmtl"))
                    {
                        // materialName now tracks the material being defined; Substring(7) drops
                        // 'newmtl '.
                        materialName = objLine.Substring(7);
                    }
                    if (objLine.StartsWith("map_Kd"))
                    {
                        mtlLine = objLine.Substring(7);
                        // The map_Kd value is treated as a file name in the OBJ's folder by
                        // putting it in place of the OBJ's own file name.
                        mtlLine = filePath.Replace(Path.GetFileName(filePath), mtlLine);
                        Texture2D tex = null;
                        // Texture2D.LoadImage reads PNG and JPG data, so BMP and TGA go through
                        // their own loaders and every other extension goes to LoadImage.
                        if (mtlLine.ToLower().EndsWith(".bmp") && File.Exists(mtlLine))
                        {
                            var bmpLoader = new B83.Image.BMP.BMPLoader();
                            var bmpImage = bmpLoader.LoadBMP(File.ReadAllBytes(mtlLine));
                            tex = bmpImage.ToTexture2D();
                            texture2DDic.Add(materialName, tex);
                        }else if (mtlLine.ToLower().EndsWith(".tga"))
                        {

                           // LoadTGA returns null on any failure, a missing file included, and a
                           // null result is not stored.
                           Texture2D texTga = LoadTGA(mtlLine);
                            if (texTga!=null)
                            {
                                texture2DDic.Add(materialName, texTga);
                            }
                        }
                        else if (File.Exists(mtlLine))
                        {
                            // LoadImage replaces the 1x1 size with the image's own dimensions.
                            tex = new Texture2D(1, 1);
                            tex.LoadImage(File.ReadAllBytes(mtlLine));
                            texture2DDic.Add(materialName, tex);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the grid from the shared lists: x and z get worldSize + 2 cells and y is sized from
    /// the model's height. A cell ends up Surface (hit by a triangle), Outside (reached by the
    /// flood fill), ESurface (inner skin or floor) or null.
    /// </summary>
    private static WorldInfo[,,] Voxelize(int worldSize = 30, int skinThickness = 1, int floorThickness = 3 ,bool studUpModel = false)
    {
        //计数vertex的最小值和最大值,用于决定大小
        //factor决定模型放大倍数，用于取整计算。
        Vector3 minVec = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 maxVec = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        // One pass finds the axis-aligned bounding box of all vertices; its minimum corner becomes
        // the origin of grid space.
        for (int i=0;i<vertexList.Count;i++)
        {
            if (vertexList[i].x > maxVec.x)
                maxVec.x = vertexList[i].x;
            if (vertexList[i].y > maxVec.y)
                maxVec.y = vertexList[i].y;
            if (vertexList[i].z > maxVec.z)
                maxVec.z = vertexList[i].z;

            if (vertexList[i].x < minVec.x)
                minVec.x = vertexList[i].x;
            if (vertexList[i].y < minVec.y)
                minVec.y = vertexList[i].y;
            if (vertexList[i].z < minVec.z)
                minVec.z = vertexList[i].z;
        }

        worldSize += 2;//首先生成一个大以后在从里面切割小。
        float factor = Mathf.Max(
            (maxVec.x - minVec.x),
            (maxVec.z - minVec.z));
        // Only x and z set the scale, so the wider horizontal extent spans worldSize - 3 cells.
        // Example: worldSize 30 becomes 32, and a model 10 wide in x and 5 deep in z gets factor
        // 29 / 10 = 2.9.
        factor = (worldSize - 3) / factor;
        // Height gets as many layers as it needs plus 3. A model 8 tall at factor 2.9 gives
        // ceil(23.2) + 3 = 27 layers.
        int worldSizey = Mathf.CeilToInt((maxVec.y - minVec.y) * factor) + 3;
        Vector3 size = (maxVec - minVec) * factor;
        Vector3Int intSize = new Vector3Int(Mathf.CeilToInt(size.x) ,Mathf.CeilToInt(size.y) ,Mathf.CeilToInt(size.z));

        WorldInfo[,,] rst = new WorldInfo[worldSize , worldSizey, worldSize];

        Vector3[] triangle = new Vector3[3];
        float[] vertexTemp = new float[3];
        int[] zvalue = new int[3];


        // Centres the model in x and z with integer division and lifts it one layer, so layer y =
        // 0 holds no Surface cell. In the example intSize is (29, 24, 15), so the offset is ((32 -
        // 29) / 2, 1, (32 - 15) / 2) = (1, 1, 8).
        Vector3 vector3Offset = new Vector3((worldSize - intSize.x )/2, 1, (worldSize - intSize.z)/2);
        for (int j = 0; j < triangleList.Count; j += 3)
        {
            // Each group of three indices is one triangle, and its corners are moved into grid
            // space with the same scale and offset as the bounding box.
            triangle[0] = (vertexList[triangleList[j]] - minVec) * factor+vector3Offset;
            triangle[1] = (vertexList[triangleList[j+1]] - minVec) * factor + vector3Offset;
            triangle[2] = (vertexList[triangleList[j+2]] - minVec) * factor + vector3Offset;

            Vector3 normal = Face.getNormal(ref triangle[0], ref triangle[2],ref triangle[1]);
            Vector3 verticalLine = triangle[1] - triangle[0];
            Vector3 horizontalLine = triangle[2] - triangle[0];
            
            // Of the two edges leaving corner 0, the longer becomes verticalLine, so the outer
            // loop's step count follows the longer edge.
            if (verticalLine.magnitude < horizontalLine.magnitude)
            {
                Vector3 temp = horizontalLine;
                horizontalLine = verticalLine;
                verticalLine = temp;
            }

            // Doubling the rounded-up length samples about every half cell, and the minimum of 1
            // keeps at least two steps for tiny triangles. A 3.4-cell edge gives ceil(3.4) * 2 = 8
            // steps, so 9 rows with i = 0 to 8.
            int containProductCount = Mathf.CeilToInt(verticalLine.magnitude);
            if (containProductCount == 0)
                containProductCount = 1;
            containProductCount *= 2;
			for (int i = 0; i <= containProductCount; ++i)
			{
				float vertivalScale = ((float)i) / containProductCount;
				// At scale s the row runs from corner0 + s * vertical to corner0 + s * horizontal,
				// parallel to the third edge. s = 0 collapses to corner 0 and s = 1 is the third
				// edge itself, so the rows cover the whole triangle.
				Vector3 nowHorLine = (horizontalLine - verticalLine) * vertivalScale;
                // Points along a row also use about two samples per cell of that row's length,
                // with at least two steps.
                int containCount = Mathf.CeilToInt(nowHorLine.magnitude);
                if (containCount == 0)
                    containCount = 1;
                containCount *= 2;
				for (int h = 0; h <= containCount; ++h)
				{
					float horizontalScale = ((float)h) / containCount;
					Vector3 position = triangle[0] + verticalLine * vertivalScale + nowHorLine * horizontalScale;

					// Each sample is assigned to the cell whose integer centre is nearest.
					int x = Mathf.RoundToInt(position.x);
					int y = Mathf.RoundToInt(position.y);
					int z = Mathf.RoundToInt(position.z);

                    //这里计算小颗粒的深度
                    //首先计算这个点和实际格子的偏移量
					vertexTemp[0] = position.x - x;
					// After rounding, each offset lies between -0.5 and 0.5. The loop below
					// buckets it into 0, 1 or 2 by roughly thirds of the cell, so 0.3 gives 2,
					// 0.05 gives 1 and -0.2 gives 0.
					vertexTemp[1] = position.y - y;
					vertexTemp[2] = position.z - z;
					//根据偏移值范围确定每个轴的深度
					for (int j1 = 0; j1 < 3; j1++)
					{
                        //0.20?:正面越粗
                        //0.167 0.147?40最适合极限细节，
                        //0.165 50最适合极限细节
						if (vertexTemp[j1] < -0.164f)
						{
							zvalue[j1] = 0;
						}
						else if (vertexTemp[j1] < 0.167f)
						{
							zvalue[j1] = 1;
						}
						else
						{
							zvalue[j1] = 2;
						}

					}
                    Color outColor = Color.white;
                    // Colour is sampled only when UVs exist and all three corners of this triangle
                    // have a UV index; otherwise the cell stays white.
                    if (textureUVList!=null&& textureUVList.Count>0 && textureMapList[j] >= 0 && textureMapList[j+1] >= 0 && textureMapList[j+2]>=0)
                    {
                        // The weights are the barycentric coordinates of the point in the
                        // triangle's own plane.
                        Vector3 triNormal = Vector3.Cross(triangle[1] - triangle[0], triangle[2] - triangle[0]);
                        float det = Vector3.Dot(triNormal, triNormal);

                        // Each weight is the signed area of the sub-triangle opposite one corner
                        // divided by the full area. At position = triangle[0], w0 is 1 and w1 is
                        // 0, so w2 is 0 and the UV is exactly corner 0's.
                        float w0 = Vector3.Dot(Vector3.Cross(triangle[1] - position, triangle[2] - position), triNormal) / det;
                        float w1 = Vector3.Dot(Vector3.Cross(triangle[2] - position, triangle[0] - position), triNormal) / det;
                        float w2 = 1.0f - w0 - w1;
                        Vector2 uv = w0 * textureUVList[textureMapList[j]] + w1 * textureUVList[textureMapList[j + 1]] + w2 * textureUVList[textureMapList[j + 2]];
                        

                        Texture2D tex = null;
                        if (texture2DDic != null)
                        {
                            // The triangle's first index j picks its material; a name with no
                            // loaded texture leaves the colour white.
                            texture2DDic.TryGetValue(triangleToMaterialNameList[j], out tex);
                        }
                        if (tex != null)
                        {
                            // u and v are scaled to pixels; both v and the texture's rows count
                            // from the bottom. Example: v = 0.25 on a 256-high texture reads row 64.
                            outColor = tex.GetPixel(Mathf.RoundToInt(tex.width * uv.x), Mathf.RoundToInt(tex.height * uv.y));
                        }
                    }

                    // The first triangle to reach a cell creates it, and later hits merge their
                    // normal, depth and colour through combine.
                    if (rst[x, y, z] == null)
                    {
                        rst[x, y, z] = new WorldInfo(WorldStateT.Surface, normal, zvalue, outColor);
                    }
                    else
                    {
                        rst[x, y, z].combine(WorldStateT.Surface, normal, zvalue, outColor);
                    }
                }
            }
        }
		// The skin pass runs only when skinThickness is positive. With 0, the grid keeps only
		// Surface cells and nulls, plus any floor added below.
		if (skinThickness > 0){
			Vector3Int start = Vector3Int.zero;
			Queue<Vector3Int> queue = new Queue<Vector3Int>();
			// The seed is corner cell (0, 0, 0). It lies in the empty y = 0 layer, so it is
			// outside the model.
			queue.Enqueue(start);
            //为了区分内外,施行洪水填充算法,填充包裹模型的空心
			rst[start.x, start.y, start.z] = new WorldInfo(WorldStateT.Outside);
			while (queue.Count > 0)
			{
				start = queue.Dequeue();
				// Steps of -1, 0 and +1 along one axis at a time reach the six face neighbours; p
				// = 0 revisits the cell itself, which is already marked and so skipped.
				for (int p = -1; p <= 1; p++)
				{
					if (start.x + p < 0 || start.x + p >= worldSize)
						continue;
					Vector3Int next = new Vector3Int(start.x + p, start.y, start.z);
					// Only null cells are entered, so Surface cells act as walls. Marking a cell
					// Outside when it is queued keeps it from being queued twice. Empty cells the
					// fill cannot reach are enclosed by the surface and stay null.
					if (rst[next.x, next.y, next.z] == null)
					{
						queue.Enqueue(next);
						rst[next.x, next.y, next.z] = new WorldInfo(WorldStateT.Outside);
					}
				}

				for (int p = -1; p <= 1; p++)
				{
					if (start.y + p < 0 || start.y + p >= worldSizey)
						continue;
					Vector3Int next = new Vector3Int(start.x, start.y + p, start.z);
					if (rst[next.x, next.y, next.z] == null)
					{
						queue.Enqueue(next);
						rst[next.x, next.y, next.z] = new WorldInfo(WorldStateT.Outside);
					}
				}

				for (int p = -1; p <= 1; p++)
				{
					if (start.z + p < 0 || start.z + p >= worldSize)
						continue;
					Vector3Int next = new Vector3Int(start.x, start.y, start.z + p);
					if (rst[next.x, next.y, next.z] == null)
					{
						queue.Enqueue(next);
						rst[next.x, next.y, next.z] = new WorldInfo(WorldStateT.Outside);
					}
				}
			}
			//对于空洞，查找它附近是否有物体，则属于外围物体(Extern)
			for (int i = 0; i < worldSize; i++)
			{
				for (int j = 0; j < worldSizey; j++)
				{
					for (int k = 0; k < worldSize; k++)
					{
						// Cells still null here are the enclosed interior.
						if (rst[i, j, k] != null)
							continue;
						bool isEx = false;
						for (int p = -skinThickness; p <= skinThickness; p++)
						{
							if (i + p < 0 || i + p >= worldSize)
								continue;
							for (int m = -skinThickness; m <= skinThickness; m++)
							{
								if (j + m < 0 || j + m >= worldSizey)
									continue;
								for (int q = -skinThickness; q <= skinThickness; q++)
								{
									if (k + q < 0 || k + q >= worldSize)
										continue;
									// Neighbours are limited to a ball of radius skinThickness;
									// with 1, only the six face neighbours qualify, since a
									// diagonal is sqrt(2), about 1.41, away. New ESurface cells do
									// not count as Surface, so the shell never grows past this
									// radius.
									if (Mathf.Sqrt(p * p + m * m + q * q) > skinThickness)
										continue;
									if (rst[i + p, j + m, k + q] != null
										&& rst[i + p, j + m, k + q].state == WorldStateT.Surface)
									{
										isEx = true;
										break;
									}
								}
								if (isEx)
									break;
							}
							if (isEx)
								break;
						}

						
                        //1:外形包裹格
						if (isEx)
							rst[i, j, k] = new WorldInfo(WorldStateT.ESurface);
					}
				}

			}

		}
		// Floor layers start at the lowest y that has any cell that is neither null nor Outside.
		if (floorThickness > 0)
		{
			int floorY = -1;
			for (int j = 0; j < rst.GetLength(1); j++)
			{
				for (int i = 0; i < rst.GetLength(0); i++)
				{
                    for (int k =0;k < rst.GetLength(2); k++)
                    {
                        // The breaks leave all three loops at the first such cell, and j is the
                        // outer loop, so floorY is the lowest such layer.
                        if (rst[i, j,k] != null && rst[i, j, k].state != WorldStateT.Outside)
                        {
                            floorY = j;
                            break;
                        }
                    }
                        
                    if (floorY >= 0)
                        break;
                }
                if (floorY >= 0)
                    break;
            }
			if (floorY != -1)
			{
                //**编辑器里的setting Tab里在这里!!Floor!**
				
                for (int j = floorY; j < floorY + floorThickness && j < rst.GetLength (1); j++)
                {
                    // Up to floorThickness layers from floorY, clipped at the top of the grid, are
                    // processed, and only null cells are filled. If the flood fill ran, cells
                    // around the model are already Outside and stay so, leaving only enclosed
                    // cells to become ESurface; with skinThickness 0, every empty cell in these
                    // layers is filled.
                    for (int i = 0; i < rst.GetLength(0); i++)
                    {
                        for (int k =0;k < rst.GetLength(2); k++)
                        {
                            //1:创建地面格
                            if (rst[i, j ,k] == null)
                                rst[i, j,k] = new WorldInfo(WorldStateT.ESurface);
                        }
                    }
				}
			}
		}

		return rst;
	}

    /// <summary>
    /// Returns null unless the cell is Surface. Otherwise it builds one matrix for each depth slot
    /// set on the axis of the cell's normal direction, and the list can be empty.
    /// </summary>
    public static List<Matrix4x4> GetTransformFor(WorldInfo worldInfo,int x,int y, int z )
    {
        List<Matrix4x4> tmpAry = new List<Matrix4x4>();
        float offset = 0f;
        if (worldInfo == null || worldInfo.state != WorldStateT.Surface)
            return null;

        Quaternion rotate = Quaternion.identity;
        Vector3 worldPos = new Vector3(x, y, z);

        int dirNum = 0;

        switch (worldInfo.NormalDirection)
        {
            case NormalDirectionT.XPlus:
                rotate = Quaternion.Euler(0, 0, -90);
                // The offset alternates with the parity of the coordinate on the normal's axis,
                // and each slot steps 0.4 cells. For x = 4 (even) the offset is 0.3, so slot 0
                // sits at 4 - 0.4 - 0.3 = 3.3 and slot 2 at 4 + 0.4 - 0.3 = 4.1, before scaling.
                offset = (x & 1) == 0 ? 0.3f : 0.1f;
                for (int j = 0; j < 3; j++)
                {
                    if (worldInfo.Depth[0, j])
                    {
                        dirNum = (int)j - 1;
                        Vector3 pos = worldPos + new Vector3(dirNum * 2.0f / 5.0f - offset, 0, 0);

                        // The position is scaled by 20 with y negated; the rotation is the one
                        // chosen for this direction and scale stays 1.
                        tmpAry.Add(Matrix4x4.TRS(new Vector3(
                            pos.x * 20.0f,
                            -pos.y * 20.0f,
                            pos.z * 20.0f),
                            rotate,
                            Vector3.one));
                    }
                }
                break;

            case NormalDirectionT.XMinus:
                rotate = Quaternion.Euler(0, 0, 90);
                // The minus directions swap the two parity offsets and add the offset instead of
                // subtracting it. For x = 4 the offset is 0.1, so slot 0 sits at 4 - 0.4 + 0.1 =
                // 3.7.
                offset = (x & 1) == 0 ? 0.1f : 0.3f;
                for (int j = 0; j < 3; j++)
                {
                    if (worldInfo.Depth[0, j])
                    {
                        dirNum = (int)j - 1;
                        Vector3 pos = worldPos + new Vector3(dirNum * 2.0f / 5.0f + offset, 0, 0);

                        tmpAry.Add(Matrix4x4.TRS(new Vector3(
                            pos.x * 20.0f,
                            -pos.y * 20.0f,
                            pos.z * 20.0f),
                            rotate,
                            Vector3.one));
                    }
                }
                break;

            case NormalDirectionT.ZPlus:
                rotate = Quaternion.Euler(90, 0, 0);
                offset = (z & 1) == 0 ? 0.3f : 0.1f;
                for (int j = 0; j < 3; j++)
                {
                    if (worldInfo.Depth[2, j])
                    {
                        dirNum = (int)j - 1;
                        Vector3 pos = worldPos + new Vector3(0, 0, dirNum * 2.0f / 5.0f - offset);

                        tmpAry.Add(Matrix4x4.TRS(new Vector3(
                            pos.x * 20.0f,
                            -pos.y * 20.0f,
                            pos.z * 20.0f),
                            rotate,
                            Vector3.one));
                    }
                }
                break;

            case NormalDirectionT.ZMinus:
                rotate = Quaternion.Euler(-90, 0, 0);
                offset = (z & 1) == 0 ? 0.1f : 0.3f;
                for (int j = 0; j < 3; j++)
                {
                    if (worldInfo.Depth[2, j])
                    {
                        dirNum = (int)j - 1;
                        Vector3 pos = worldPos + new Vector3(0, 0, dirNum * 2.0f / 5.0f + offset);

                        tmpAry.Add(Matrix4x4.TRS(new Vector3(
                            pos.x * 20.0f,
                            -pos.y * 20.0f,
                            pos.z * 20.0f),
                            rotate,
                            Vector3.one));
                    }
                }
                break;

            case NormalDirectionT.YPlus:
                rotate = Quaternion.Euler(0, 0, 180);
                offset = (y & 1) == 0 ? 0.3f : 0.1f;
                for (int j = 0; j < 3; j++)
                {
                    if (worldInfo.Depth[1, j])
                    {
                        dirNum = (int)j - 1;
                        Vector3 pos = worldPos + new Vector3(0, dirNum * 2.0f / 5.0f - offset, 0);

                        tmpAry.Add(Matrix4x4.TRS(new Vector3(
                            pos.x * 20.0f,
                            -pos.y * 20.0f,
                            pos.z * 20.0f),
                            rotate,
                            Vector3.one));
                    }
                }
                break;

            case NormalDirectionT.YMinus:
                // YMinus keeps the identity rotation set above.
                offset = (y & 1) == 0 ? 0.1f : 0.3f;
                for (int j = 0; j < 3; j++)
                {
                    if (worldInfo.Depth[1, j])
                    {
                        dirNum = (int)j - 1;
                        Vector3 pos = worldPos + new Vector3(0, dirNum * 2.0f / 5.0f + offset, 0);

                        tmpAry.Add(Matrix4x4.TRS(new Vector3(
                            pos.x * 20.0f,
                            -pos.y * 20.0f,
                            pos.z * 20.0f),
                            rotate,
                            Vector3.one));
                    }
                }
                break;
        }

        return tmpAry;
    }

    /// <summary>
    /// Opens the file and hands it to the stream overload. Any exception, a missing file included,
    /// is logged and becomes a null result, which importObj relies on.
    /// </summary>
    public static Texture2D LoadTGA(string fileName)
    {
        try
        {
            using (var imageFile = File.OpenRead(fileName))
            {
                return LoadTGA(imageFile);
            }
        }
        catch (Exception e)
        {
            Debug.Log("Fail to LoadTGA: " + fileName);
            Debug.LogException(e);
            return null;
        }
    }

    /// <summary>
    /// Reads the pixels straight after the 18-byte header as raw 24- or 32-bit data in file order.
    /// Disposing the reader also closes the stream passed in.
    /// </summary>
    public static Texture2D LoadTGA(Stream TGAStream)
    {

        using (BinaryReader r = new BinaryReader(TGAStream))
        {
            // Width and height are little-endian 16-bit values at bytes 12 and 14, and bits per
            // pixel is at byte 16, as the TGA header lays them out.
            r.BaseStream.Seek(12, SeekOrigin.Begin);


            int width = r.ReadInt16();
            int height = r.ReadInt16();
            int bitDepth = r.ReadByte();


            // Skips the image descriptor byte at 17, leaving the reader on byte 18.
            r.BaseStream.Seek(1, SeekOrigin.Current);


            // Texture2D's pixel array starts at the bottom row, as TGA's default row order does,
            // so pixels are copied in file order without flipping.
            Texture2D tex = new Texture2D(width, height);
            Color32[] pulledColors = new Color32[width * height];

            try
            {
                if (bitDepth == 32)
                {
                    for (int i = 0; i < width * height; i++)
                    {
                        byte red = r.ReadByte();
                        byte green = r.ReadByte();
                        byte blue = r.ReadByte();
                        byte alpha = r.ReadByte();

                        // TGA stores each pixel as blue, green, red, then alpha. Despite the
                        // variable names, Color32 receives the third byte as red and the first
                        // byte as blue.
                        pulledColors[i] = new Color32(blue, green, red, alpha);
                    }
                }
                else if (bitDepth == 24)
                {
                    for (int i = 0; i < width * height; i++)
                    {
                        byte red = r.ReadByte();
                        byte green = r.ReadByte();
                        byte blue = r.ReadByte();

                        pulledColors[i] = new Color32(blue, green, red, 255);
                    }
                }
                else
                {
                    throw new Exception("TGA texture had non 32/24 bit depth.");
                }
            }
            catch
            {

            }
            // Because the catch is empty, an unsupported depth or a short stream still yields a
            // texture; any pixel not read keeps Color32's default of zero in every channel.
            tex.SetPixels32(pulledColors);
            // Apply uploads the changed pixels to the GPU copy of the texture.
            tex.Apply();
            return tex;
        }
    }



}

/// <summary>
/// Ear-clipping triangulation of a 2D polygon given as an ordered list of points. Triangulate
/// returns indices into that list, three per triangle.
/// </summary>
public class Triangulator
{
    private List<Vector2> m_points = new List<Vector2>();

    public Triangulator(Vector2[] points)
    {
        // The constructor copies the points into a new list, so later changes to the caller's
        // array do not affect it.
        m_points = new List<Vector2>(points);
    }

    public int[] Triangulate()
    {
        List<int> indices = new List<int>();

        int n = m_points.Count;
        // Fewer than three points give no triangles, returned as an empty array.
        if (n < 3)
            return indices.ToArray();

        int[] V = new int[n];
        // V holds the working polygon as indices into m_points, ordered so its signed area is
        // positive (counter-clockwise with y up), and a clockwise input is walked in reverse.
        // Snip's convexity test depends on this order.
        if (Area() > 0)
        {
            for (int v = 0; v < n; v++)
                V[v] = v;
        }
        else
        {
            for (int v = 0; v < n; v++)
                V[v] = (n - 1) - v;
        }

        int nv = n;
        // count limits how many corners may fail in a row, and each clipped ear resets it to twice
        // the remaining size. If it runs out, as with self-intersecting or degenerate input, the
        // triangles found so far are returned.
        int count = 2 * nv;
        int v1 = nv - 1;
        while (nv > 2)
        {
            if ((count--) <= 0)
                return indices.ToArray();

            // u, v1 and w are three consecutive corners of the remaining polygon, wrapping to 0
            // past the end. v1 moves on by one each pass whether or not an ear is cut.
            int u = v1;
            if (nv <= u)
                u = 0;
            v1 = u + 1;
            if (nv <= v1)
                v1 = 0;
            int w = v1 + 1;
            if (nv <= w)
                w = 0;

            if (Snip(u, v1, w, nv, V))
            {
                int a, b, c, s, t;
                a = V[u];
                b = V[v1];
                c = V[w];
                indices.Add(a);
                indices.Add(b);
                indices.Add(c);
                // Removing corner v1 shifts the rest of V down one place and nv shrinks to match,
                // so the loop ends once the last triangle has been cut.
                for (s = v1, t = v1 + 1; t < nv; s++, t++)
                    V[s] = V[t];
                nv--;
                count = 2 * nv;
            }
        }

        // Reversing the whole list also flips each triangle's corner order (a, b, c becomes c, b,
        // a), so output triangles wind clockwise in point space. The early return above skips this
        // step.
        indices.Reverse();
        return indices.ToArray();
    }

    /// <summary>
    /// Shoelace formula for the signed area, positive for counter-clockwise points with y up. For
    /// (0,0), (1,0), (1,1), (0,1) the terms sum to 2, giving area 1.
    /// </summary>
    private float Area()
    {
        int n = m_points.Count;
        float A = 0.0f;
        for (int p = n - 1, q = 0; q < n; p = q++)
        {
            Vector2 pval = m_points[p];
            Vector2 qval = m_points[q];
            A += pval.x * qval.y - qval.x * pval.y;
        }
        return (A * 0.5f);
    }

    /// <summary>
    /// A corner is an ear when the turn A→B→C is counter-clockwise by more than Mathf.Epsilon and
    /// no other remaining corner lies inside or on triangle ABC.
    /// </summary>
    private bool Snip(int u, int v, int w, int n, int[] V)
    {
        int p;
        Vector2 A = m_points[V[u]];
        Vector2 B = m_points[V[v]];
        Vector2 C = m_points[V[w]];
        if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
            return false;
        for (p = 0; p < n; p++)
        {
            // Only the three corners under test are skipped, so a duplicate point lying on one of
            // them blocks the ear.
            if ((p == u) || (p == v) || (p == w))
                continue;
            Vector2 P = m_points[V[p]];
            if (InsideTriangle(A, B, C, P))
                return false;
        }
        return true;
    }

    /// <summary>
    /// For a counter-clockwise triangle, each cross product is non-negative exactly when P is on
    /// the inner side of that edge or on the edge itself, so points on an edge or corner count as
    /// inside.
    /// </summary>
    private bool InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
    {
        float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
        float cCROSSap, bCROSScp, aCROSSbp;

        ax = C.x - B.x; ay = C.y - B.y;
        bx = A.x - C.x; by = A.y - C.y;
        cx = B.x - A.x; cy = B.y - A.y;
        apx = P.x - A.x; apy = P.y - A.y;
        bpx = P.x - B.x; bpy = P.y - B.y;
        cpx = P.x - C.x; cpy = P.y - C.y;

        aCROSSbp = ax * bpy - ay * bpx;
        cCROSSap = cx * apy - cy * apx;
        bCROSScp = bx * cpy - by * cpx;

        return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
    }

}
