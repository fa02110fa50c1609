/*
 * Reads one texture line that holds either a placement matrix, a 2D rectangle and a base64 image,
 * or only a base64 image for meshes that already carry UVs. It then decodes the image, copies it
 * into a shared color atlas and writes atlas UVs onto mesh vertices. The expected call order is
 * Create, then InitMatrixWithTargetPartMatrix for projected textures, then
 * CalculateTotalTextureSize, ApplyToAtlas and finally AssignUVToMeshInfo. The atlas UV fields stay
 * zero until ApplyToAtlas runs. For projected textures, vertices are moved into the texture's box
 * space, faces that face down and touch the box are picked, and the pick then spreads over
 * connected faces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LDrawTextureInfo
{
    // def start
    public const string PE_TEX_INFO = "0 PE_TEX_INFO";
    public const string PE_TEX_PATH = "0 PE_TEX_PATH";
    public const string PE_TEX_NEXT_INFO_SHEAR = "0 PE_TEX_NEXT_SHEAR";
    /// <summary>
    /// Minimum dot product between a face normal and TextureNormal when picking seed faces;
    /// connected faces only need a dot product above zero.
    /// </summary>
    private const float Eps = 0.001f;
    /// <summary>
    /// Padding on each side is this share of the texture size, with at least 1 pixel. A
    /// 256-pixel-wide image gets RoundToInt(12.8) = 13 pixels per side, so 282 pixels in total.
    /// </summary>
    private const float PaddingRate = 0.05f;

    // Matrix and Vertex Items
    private Matrix4x4 m_matrix;
    /// <summary>
    /// Maps a mesh-space vertex into texture box space, where the box is centered on the origin
    /// with half sizes m_boxExtents.
    /// </summary>
    private Matrix4x4 m_matrixInverse;
    /// <summary>
    /// Stays zero until parsing sets a unit box (0.5 per axis); InitMatrixWithTargetPartMatrix
    /// replaces it with half the absolute decomposed scale.
    /// </summary>
    private Vector3 m_boxExtents = Vector3.zero;
    /// <summary>
    /// Set when the line has fewer than 17 tokens; in that mode no matrix or rectangle is parsed
    /// and existing mesh UVs are remapped instead.
    /// </summary>
    public bool m_isForUVMapped = false;

    // Texture Items
    private Texture2D m_texture = null;
    private byte[] m_textureImgData;
    /// <summary>
    /// Corners, in box-space x and z, of the rectangle that the image covers; GetUV normalizes
    /// positions against it.
    /// </summary>
    private Vector2 m_pointMin;
    private Vector2 m_pointMax;
    private Vector2 m_pointDiff = Vector2.zero;

    // Atlas
    private Vector2 m_atlasMinUV;
    /// <summary>
    /// Atlas UV rectangle of the image itself, padding excluded; written only by ApplyToAtlas.
    /// </summary>
    private Vector2 m_atlasMaxUV;
    private Vector2 m_atlasDiffUV;

    /// <summary>
    /// Private, so instances come only from Create.
    /// </summary>
    private LDrawTextureInfo() { }
    public Texture2D Tex => m_texture;
    /// <summary>
    /// Falls back to 1 before the texture is decoded, so the padding changes once
    /// CalculateTotalTextureSize has created the texture.
    /// </summary>
    private int PaddingX => m_texture == null ? 1 : Mathf.Max(1, Mathf.RoundToInt(m_texture.width * PaddingRate));
    private int PaddingY => m_texture == null ? 1 : Mathf.Max(1, Mathf.RoundToInt(m_texture.height * PaddingRate));

    /// <summary>
    /// The success flag of InitWithLine is dropped, so a line that fails to parse still yields an
    /// instance with default fields.
    /// </summary>
    public static LDrawTextureInfo Create(string line)
    {
        LDrawTextureInfo textureInfo = new LDrawTextureInfo();
        textureInfo.InitWithLine(line);
        return textureInfo;
    }

    /// <summary>
    /// Drops the prefix and the one separator after it, then parses each space-separated token as
    /// an int; "0 PE_TEX_PATH 0 2" gives [0, 2]. Any bad token, including the empty token from a
    /// double space, makes the whole result null.
    /// </summary>
    public static int[] ParsePath(string line)
    {
        if (string.IsNullOrEmpty(line)) return null;
        if (line.StartsWith(PE_TEX_PATH))
        {
            line = line.Substring(PE_TEX_PATH.Length + 1);
        }

        line = line.Trim();

        try
        {
            var items = line.Split(' ');
            var path = new int[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                path[i] = int.Parse(items[i]);
            }
            return path;
        }
        catch
        {
            Debug.Log("PE_TEX_PATH parse error");
            return null;
        }
    }

    private bool InitWithLine(string line)
    {
        if (string.IsNullOrEmpty(line)) return false;

        if (line.StartsWith(PE_TEX_INFO))
        {
            line = line.Substring(PE_TEX_INFO.Length + 1);
        }

        line = line.Trim();

        try
        {
            var items = line.Split(' ');
            // Fewer than 17 tokens selects UV-mapped mode, and only the first token is decoded as
            // the image.
            if (items.Length < 17)
            {
                if (items.Length == 0)
                {
                    return false;
                }

                m_textureImgData = Convert.FromBase64String(items[0]);
                m_isForUVMapped = true;
                return true;
            }

            // Tokens 0 to 2 are the translation and tokens 3 to 11 the 3x3 part read row by row.
            // Every entry that mixes z with x or y, plus the z translation, is negated, which
            // equals conjugating by a z-axis flip. This mirrors the matrix between opposite z
            // conventions.
            Matrix4x4 mat = new Matrix4x4();
            mat.m03 = LDrawPrimitive.parseFloat(items[0]);
            mat.m13 = LDrawPrimitive.parseFloat(items[1]);
            mat.m23 = -LDrawPrimitive.parseFloat(items[2]);
            mat.m00 = LDrawPrimitive.parseFloat(items[3]);
            mat.m01 = LDrawPrimitive.parseFloat(items[4]);
            mat.m02 = -LDrawPrimitive.parseFloat(items[5]);
            mat.m10 = LDrawPrimitive.parseFloat(items[6]);
            mat.m11 = LDrawPrimitive.parseFloat(items[7]);
            mat.m12 = -LDrawPrimitive.parseFloat(items[8]);
            mat.m20 = -LDrawPrimitive.parseFloat(items[9]);
            mat.m21 = -LDrawPrimitive.parseFloat(items[10]);
            mat.m22 = LDrawPrimitive.parseFloat(items[11]);
            mat.m30 = 0;
            mat.m31 = 0;
            mat.m32 = 0;
            mat.m33 = 1;

            // Tokens 12 to 15 give the image rectangle as min x, min z, max x, max z in box space.
            m_pointMin = Vector2.zero;
            m_pointMax = Vector2.zero;
            m_pointMin.x = LDrawPrimitive.parseFloat(items[12]);
            m_pointMin.y = LDrawPrimitive.parseFloat(items[13]);
            m_pointMax.x = LDrawPrimitive.parseFloat(items[14]);
            m_pointMax.y = LDrawPrimitive.parseFloat(items[15]);
            m_pointDiff = m_pointMax - m_pointMin;
            m_boxExtents = 0.5f * Vector3.one;

            m_matrix = mat;
            m_matrixInverse = mat.inverse;
            // Token 16 is the image, and Convert throws on bad base64, so the parse then fails.
            m_textureImgData = Convert.FromBase64String(items[16]);
        }
        catch
        {
            Debug.Log("PE_TEX_INFO parse error");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Normalizes the box-space x and z into 0..1 across the rectangle, then maps that into the
    /// atlas rectangle. With min (-1,-1), max (1,1) and point x 0, u is 0.5; with an atlas min of
    /// 0.1 and a width of 0.2, the final u is 0.2. Points outside the rectangle map outside the
    /// atlas rectangle.
    /// </summary>
    private Vector2 GetUV(Vector3 point)
    {
        var uv = Vector2.zero;
        Vector2 leftBottomUv = Vector3.zero;
        leftBottomUv.x = (point.x - m_pointMin.x) / m_pointDiff.x;
        leftBottomUv.y = (point.z - m_pointMin.y) / m_pointDiff.y;
        uv.x = m_atlasMinUV.x + leftBottomUv.x * m_atlasDiffUV.x;
        uv.y = m_atlasMinUV.y + leftBottomUv.y * m_atlasDiffUV.y;
        return uv;
    }

    /// <summary>
    /// For projected textures, every vertex is first moved into box space. Seed faces are collected
    /// from the box, the selection grows over connected faces (which may split vertices), and each
    /// collected vertex then gets its UV.
    /// </summary>
    public void AssignUVToMeshInfo(LDrawTextureMeshInfo meshInfo, bool isInverted, HashSet<LDrawTextureMeshInfo> textureAssignedUVMappedMeshInfoSet, bool useMainPool)
    {
        if (m_isForUVMapped)
        {
            AssignNewUVToUVMappedMeshInfo(meshInfo, textureAssignedUVMappedMeshInfoSet);
            return;
        }

        var vertexSet = new HashSet<Vertex>();
        var faceSet = new HashSet<Face>();

        Dictionary<Vertex, Vector3> vertexToVectorDic = new Dictionary<Vertex, Vector3>();
        foreach (var vertex in meshInfo.vertexList)
        {
            // Add throws if the same vertex object appears twice in vertexList.
            vertexToVectorDic.Add(vertex, m_matrixInverse.MultiplyPoint3x4(vertex.v));
        }

        CollectVerticesInBoxExtents(meshInfo, isInverted, vertexToVectorDic, vertexSet, faceSet);
        CollectConnectVertices(meshInfo, isInverted, vertexToVectorDic, vertexSet, faceSet, useMainPool);

        foreach (var vertex in vertexSet)
        {
            vertex.textureUV = GetUV(vertexToVectorDic[vertex]);
        }
    }

    /// <summary>
    /// Scales each existing UV from 0..1 into the atlas rectangle. A negative component marks a
    /// vertex without UV, which is left as is. Children are visited even when the parent has no UV,
    /// and only meshes with UVs are recorded in the set.
    /// </summary>
    private void AssignNewUVToUVMappedMeshInfo(LDrawTextureMeshInfo meshInfo, HashSet<LDrawTextureMeshInfo> textureAssignedUVMappedMeshInfoSet)
    {
        if (meshInfo.hasUV)
        {
            foreach (var vertex in meshInfo.vertexList)
            {
                if (vertex.textureUV.x < 0 || vertex.textureUV.y < 0) continue;
                // Example: uv (0.5, 1) with atlas min (0.1, 0.2) and size (0.3, 0.4) becomes
                // (0.25, 0.6).
                vertex.textureUV = Vector2.Scale(vertex.textureUV, m_atlasDiffUV) + m_atlasMinUV;
            }

            textureAssignedUVMappedMeshInfoSet.Add(meshInfo);
        }

        foreach (var c in meshInfo.childList)
        {
            AssignNewUVToUVMappedMeshInfo(c, textureAssignedUVMappedMeshInfoSet);
        }
    }

    // meshInfo Should be faceInterection
    private bool CheckFaceNormalWithTextureNormal(LDrawTextureMeshInfo meshInfo, bool isInverted, Dictionary<Vertex, Vector3> vertexToVectorDic, Face face,
        bool forConnected, out Vector3[] triangle, out Vertex[] vertices)
    {
        // Reads the face's three vertices and returns their box-space positions, reversing the
        // order when isInverted so the winding stays consistent. The face passes only when its
        // normal points along TextureNormal: at least Eps for seed faces, above zero for connected
        // ones.
        triangle = new Vector3[3];
        vertices = new Vertex[3];
        vertices[0] = meshInfo.vertexList[face.vertexIndexes[0]];
        vertices[1] = meshInfo.vertexList[face.vertexIndexes[1]];
        vertices[2] = meshInfo.vertexList[face.vertexIndexes[2]];

        if (isInverted)
        {
            triangle[0] = vertexToVectorDic[vertices[2]];
            triangle[1] = vertexToVectorDic[vertices[1]];
            triangle[2] = vertexToVectorDic[vertices[0]];
        }
        else
        {
            triangle[0] = vertexToVectorDic[vertices[0]];
            triangle[1] = vertexToVectorDic[vertices[1]];
            triangle[2] = vertexToVectorDic[vertices[2]];
        }


        // The normal comes from two consecutive edges; a degenerate triangle normalizes to zero
        // and fails both tests.
        var faceNormal = Vector3.Cross(triangle[1] - triangle[0], triangle[2] - triangle[1]);
        faceNormal.Normalize();
        if (forConnected)
        {
            if (Vector3.Dot(faceNormal, TextureNormal) <= 0) return false;
        }
        else
        {
            if (Vector3.Dot(faceNormal, TextureNormal) < Eps) return false;
        }


        return true;
    }

    /// <summary>
    /// The texture projects along -y in box space, so only faces whose normal points down take it.
    /// </summary>
    private static Vector3 TextureNormal = Vector3.down;

    /// <summary>
    /// Picks seed faces that are still free of UVs, face the texture and overlap the box, and adds
    /// their vertices to the set.
    /// </summary>
    private void CollectVerticesInBoxExtents(LDrawTextureMeshInfo meshInfo, bool isInverted, Dictionary<Vertex, Vector3> vertexToVectorDic, HashSet<Vertex> vertexSet, HashSet<Face> faceSet)
    {
        foreach (Face face in meshInfo.faceList)
        {
            if (IsUVOfFaceAlreadyAssigned(meshInfo.vertexList, face)) continue;

            Vector3[] triangles;
            Vertex[] vertices;
            if (!CheckFaceNormalWithTextureNormal(meshInfo, isInverted, vertexToVectorDic, face, false, out triangles, out vertices)) continue;

            if (IsIntersecting(triangles))
            {
                faceSet.Add(face);
                vertexSet.Add(vertices[0]);
                vertexSet.Add(vertices[1]);
                vertexSet.Add(vertices[2]);
            }
        }
    }

    /// <summary>
    /// A vertex counts as already textured only when its u is strictly positive, so a u of zero or
    /// below leaves the face free.
    /// </summary>
    private bool IsUVOfFaceAlreadyAssigned(List<Vertex> vertexList, Face face)
    {
        foreach (var index in face.vertexIndexes)
        {
            if (vertexList[index].textureUV.x > 0f)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Grows the selection breadth-first, starting from the seed vertices. Each round checks the
    /// faces that reference the current frontier. Faces that face the texture join faceSet, and
    /// their unseen vertices form the next frontier. The loop ends when a round finds no new
    /// vertex.
    /// </summary>
    private void CollectConnectVertices(LDrawTextureMeshInfo meshInfo, bool isInverted, Dictionary<Vertex, Vector3> vertexToVectorDic,
        HashSet<Vertex> vertexSet, HashSet<Face> faceSet, bool useMainPool)
    {
        var newVertexSet = new HashSet<Vertex>();
        var vertexList = new List<Vertex>(vertexSet);
        var notMeetFaceList = new List<Face>();
        while (vertexList.Count > 0)
        {
            foreach (var vertex in vertexList)
            {
                foreach (var iMesh in vertex.refIMeshList)
                {
                    var face = iMesh as Face;
                    if (IsUVOfFaceAlreadyAssigned(meshInfo.vertexList, face)) continue;

                    if (faceSet.Contains(face)) continue;
                    Vector3[] triangles;
                    Vertex[] vertices;
                    if (CheckFaceNormalWithTextureNormal(meshInfo, isInverted, vertexToVectorDic, face, true, out triangles, out vertices))
                    {
                        faceSet.Add(face);
                        foreach (var conVertex in vertices)
                        {
                            if (!vertexSet.Contains(conVertex))
                            {
                                newVertexSet.Add(conVertex);
                            }
                        }
                    }
                    else
                    {
                        notMeetFaceList.Add(face);
                    }
                }

                // Faces around this vertex that do not face the texture get a copy of the vertex.
                // The shared position can then carry the texture UV without changing the UVs of
                // those faces.
                if (notMeetFaceList.Count > 0)
                {
                    // assign texture uv as new vertex, and assign old connected face to new vertex
                    var newVertex = VertexPool.GetPool(useMainPool).GenerateVertex(ref vertex.v, vertex.colorCode);
                    var newIndex = meshInfo.vertexList.Count;
                    meshInfo.vertexList.Add(newVertex);
                    vertexToVectorDic.Add(newVertex, vertexToVectorDic[vertex]);

                    // assign face to new vertex
                    foreach (var face in notMeetFaceList)
                    {
                        // refIMeshList and refVertexIndexList run in parallel, so both are cut at
                        // the same position and their entries move together to the copy.
                        var i = vertex.refIMeshList.IndexOf(face);
                        vertex.refIMeshList.RemoveAt(i);
                        var oldIndex = vertex.refVertexIndexList[i];
                        vertex.refVertexIndexList.RemoveAt(i);

                        // change reference
                        face.ChangeVertexIndex(oldIndex, newIndex);
                        newVertex.refIMeshList.Add(face);
                        newVertex.refVertexIndexList.Add(oldIndex);
                    }

                    notMeetFaceList.Clear();
                }
            }

            // The newly reached vertices become the next frontier and also join vertexSet, so they
            // are not revisited.
            vertexList.Clear();
            foreach (var newVertex in newVertexSet)
            {
                vertexSet.Add(newVertex);
                vertexList.Add(newVertex);
            }

            newVertexSet.Clear();
        }


    }

    /// <summary>
    /// Combines the part matrix with the parsed one and splits the result into position, rotation
    /// and scale. The scale size becomes the box extents, and only the scale signs stay in the
    /// rebuilt matrix. Box space then keeps world units, so a scale of (2, -4, 1) gives extents (1,
    /// 2, 0.5) and sign scale (1, -1, 1). This reads m_matrix from the parse and overwrites it, so
    /// each call builds on the previous result.
    /// </summary>
    public void InitMatrixWithTargetPartMatrix(Matrix4x4 targetPartMatrix)
    {
        if (m_isForUVMapped) return;

        var mat = targetPartMatrix * m_matrix;
        Vector3 position, scale;
        Quaternion rotation;
        Matrix4x4Utility.GetTRS(mat, out position, out rotation, out scale);

        // This value without lossy Scale used to check intersection
        m_boxExtents = 0.5f * scale;

        // Correct Scale direction with decompose
        Vector3 signScale = Vector3.one;
        if (scale.x < 0)
        {
            signScale.x = -1;
            m_boxExtents.x = -m_boxExtents.x;
        }

        if (scale.y < 0)
        {
            signScale.y = -1;
            m_boxExtents.y = -m_boxExtents.y;
        }

        if (scale.z < 0)
        {
            signScale.z = -1;
            m_boxExtents.z = -m_boxExtents.z;
        }

        // The matrix maps box space to world space and then into the part's local space, and its
        // inverse maps part vertices into box space.
        var rotMat = Matrix4x4.TRS(position, rotation, signScale);

        // rotation : localspace(T) to world space(T2) to each part local space(T1).
        // For calculate vertex position in the texture's localspace, T * T2^^-1 * T1^^-1
        // multiply positon include T scale because 1 is used for texture's box.
        m_matrix = targetPartMatrix.inverse * rotMat;
        m_matrixInverse = m_matrix.inverse;
    }

    /// <summary>
    /// Decodes the image on the first call only; LoadImage resizes the 2x2 placeholder to the image
    /// size. Without image data both sizes are zero; otherwise the padding is added on both sides.
    /// </summary>
    public void CalculateTotalTextureSize(out int width, out int height)
    {
        if (m_texture == null)
        {
            if (m_textureImgData == null)
            {
                width = 0;
                height = 0;
                return;
            }

            m_texture = new Texture2D(2, 2);
            var tex = m_texture as Texture2D;
            tex.LoadImage(m_textureImgData);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.Apply(true);
        }

        width = m_texture.width + 2 * PaddingX;
        height = m_texture.height + 2 * PaddingY;
    }

    /// <summary>
    /// startX and startY mark the corner of the padded block. The image sits inset by the padding,
    /// and the UV rectangle covers only the image. With startX 100, padding 13, width 256 and an
    /// atlas width of 1024, u runs from 113/1024 to 369/1024.
    /// </summary>
    public void ApplyToAtlas(Color[] atlasColors, int startX, int startY, int totalWidth, int totalHeight)
    {
        if (m_texture == null) return;

        CopyTexture(atlasColors, totalWidth, startX, startY);

        // Assign UV
        m_atlasMinUV = new Vector2((float)(startX + PaddingX) / totalWidth, (float)(startY + PaddingY) / totalHeight);
        m_atlasMaxUV = new Vector2((float)(startX + PaddingX + m_texture.width) / totalWidth, (float)(startY + PaddingY + m_texture.height) / totalHeight);
        m_atlasDiffUV = m_atlasMaxUV - m_atlasMinUV;
    }

    /// <summary>
    /// Copies row by row into the atlas array, which must be atlasWidth wide. Unity's GetPixels
    /// lists the bottom row first, so the atlas rows follow the same order. Padding pixels are left
    /// unwritten.
    /// </summary>
    private void CopyTexture(Color[] atlasColors, int atlasWidth, int startX, int startY)
    {
        var textureColors = m_texture.GetPixels();

        int textureIndex = 0;
        int atlasIndex = (startY + PaddingY) * atlasWidth + startX + PaddingX;
        for (int y = 0; y < m_texture.height; y++)
        {
            var AtlasIndexLocal = atlasIndex;
            for (int x = 0; x < m_texture.width; x++)
            {
                atlasColors[AtlasIndexLocal++] = textureColors[textureIndex++];
            }

            atlasIndex += atlasWidth;
        }
    }

    /// <summary>
    /// Separating-axis test between the box-space triangle and the origin-centered box with half
    /// sizes m_boxExtents. It returns false as soon as any axis separates them: first the nine
    /// cross products of triangle edges with the box axes, then the three box axes, then the
    /// triangle normal.
    /// </summary>
    private bool IsIntersecting(Vector3[] triangle, bool debug = false)
    {
        var p1 = triangle[0];
        var p2 = triangle[1];
        var p3 = triangle[2];

        // 1. triangle edge and texture world XYZ axis cross product
        // Using vertex position z * textureBox.Length in shader, z should be multiplied with textureBox.Length;
        var vs = new Vector3[]
        {
            p2 - p1,
            p3 - p2,
            p1 - p3
        };

        var faceNormal = Vector3.Cross(vs[0], vs[1]);
        Vector3 n;
        float radiusXYZ;

        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                if (i == 0)
                {
                    n = new Vector3(0f, -vs[j].z, vs[j].y);
                    radiusXYZ = m_boxExtents.y * Mathf.Abs(vs[j].z) + m_boxExtents.z * Mathf.Abs(vs[j].y);
                }
                else if (i == 1)
                {
                    n = new Vector3(vs[j].z, 0f, -vs[j].x);
                    radiusXYZ = m_boxExtents.x * Mathf.Abs(vs[j].z) + m_boxExtents.z * Mathf.Abs(vs[j].x);
                }
                else
                {
                    n = new Vector3(-vs[j].y, vs[j].x, 0f);
                    radiusXYZ = m_boxExtents.x * Mathf.Abs(vs[j].y) + m_boxExtents.y * Mathf.Abs(vs[j].x);
                }

                var point1 = Vector3.Dot(p1, n);
                var point2 = Vector3.Dot(p2, n);
                var point3 = Vector3.Dot(p3, n);
                // This is how far the projected triangle lies past the origin on this axis, or a
                // negative number when it spans the origin. A value above the box's projected
                // radius means the two are separate.
                var distance = Mathf.Max(-Mathf.Max(point1, point2, point3), Mathf.Min(point1, point2, point3));
                if (distance > radiusXYZ) return false;
            }
        }


        // 2. Triangle minmax and box minmax overlap Test
        for (int i = 0; i < 3; i++)
        {
            // Here minTriangle holds the largest coordinate and maxTriangle the smallest. The face
            // is rejected when it lies wholly below -extent or wholly above +extent.
            var minTriangle = Mathf.Max(p1[i], p2[i], p3[i]);
            var maxTriangle = Mathf.Min(p1[i], p2[i], p3[i]);

            if (minTriangle < -m_boxExtents[i] || maxTriangle > m_boxExtents[i])
            {
                return false;
            }
        }

        // 3. Face normal and box intersection Test
        var faceNormalPos = Vector3.Dot(faceNormal, triangle[0]);
        // The normal is not normalized, but the plane offset and the radius scale by the same
        // length, so the comparison still holds.
        radiusXYZ = m_boxExtents.x * Mathf.Abs(faceNormal.x) + m_boxExtents.y * Mathf.Abs(faceNormal.y) + m_boxExtents.z * Mathf.Abs(faceNormal.z);
        if (Mathf.Abs(faceNormalPos) > radiusXYZ) return false;

        return true;
    }
}
