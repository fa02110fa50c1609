/*
 * Builds an intermediate mesh description from an LDraw model and writes it back into a model's
 * flat vertex and index arrays. CollectModelMeshInfo walks the model's steps and turns lines into
 * edges and triangles and quads into faces. Faces go to an uncoloured list (colour code 16) or a
 * coloured list. Sub-parts either become child nodes or have their precomputed arrays baked in
 * place, and coincident vertices are then sorted and welded. Each Vertex records which meshes use
 * it and in which slot, which is how indices get rewritten after sorting. ApplyMatrixAndIsInverted
 * bakes transforms and inversion down the child tree, the Flatten overloads merge children into
 * one or more nodes, and AssignToModel copies the lists into a model.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class LDrawTextureMeshInfo
{
    /// <summary>
    /// Vertices of colour-16 faces. On these, Vertex.uv holds a surface normal rather than a
    /// texture coordinate; the real texture coordinate is in textureUV.
    /// </summary>
    public List<Vertex> vertexList;
    public List<IMesh> faceList;
    /// <summary>
    /// Vertices of faces with an explicit colour. Welding here also requires equal colour codes.
    /// </summary>
    public List<Vertex> coloredVertexList;
    public List<IMesh> coloredFaceList;
    /// <summary>
    /// Endpoints for edgeList. They are welded on position alone, with no normal test.
    /// </summary>
    public List<Vertex> vertexListForEdge;
    public List<IMesh> edgeList;

    /// <summary>
    /// Sub-models kept as separate nodes when the root is not a P-path model. Each has its own
    /// matrix and isInverted relative to this node.
    /// </summary>
    public List<LDrawTextureMeshInfo> childList;

    /// <summary>
    /// Transform from this node into its parent's space. ApplyMatrixAndIsInverted resets it to
    /// identity once baked.
    /// </summary>
    public Matrix4x4 matrix;
    public bool isInverted;
    /// <summary>
    /// Set only when a directly collected triangle carried texture UVs. Baked sub-part data and
    /// children never set it.
    /// </summary>
    public bool hasUV;
    public string modelFileName;

    public LDrawTextureMeshInfo ()
    {
        vertexList = new List<Vertex>();
        faceList = new List<IMesh>();
        coloredVertexList = new List<Vertex>();
        coloredFaceList = new List<IMesh>();
        vertexListForEdge = new List<Vertex>();
        edgeList = new List<IMesh>();

        childList = new List<LDrawTextureMeshInfo>();

        matrix = Matrix4x4.identity;
        isInverted = false;
        hasUV = false;
    }

    /// <summary>
    /// Works in two passes. The first makes sure every sub-part model is optimized, so its baked
    /// arrays exist before the second pass reads them; the second converts each primitive.
    /// useMainPool selects the vertex, edge and face pools used for allocation.
    /// </summary>
    public static LDrawTextureMeshInfo CollectModelMeshInfo(LDrawModel rootModel, bool useMainPool)
    {
        LDrawTextureMeshInfo textureMeshInfo = new LDrawTextureMeshInfo();
        textureMeshInfo.modelFileName = rootModel.FileName;

        // Running lengths of vertexList, vertexListForEdge and coloredVertexList. Each mesh
        // indexes into its list, so every append must advance the matching offset by exactly the
        // number of vertices added.
        int faceVertexOffset = 0;
        int edgeVertexOffset = 0;
        int coloredFaceVertexOffset = 0;
        
		for(int j= 0; j < rootModel.Steps.Count; j++)
		{
			LDrawStep stp = rootModel.Steps[j];
			List<LDrawPrimitive> primitiveList = stp.SubPrimitives;
			for(int i = 0; i < primitiveList.Count; i++)
			{
				LDrawPrimitive ldp = primitiveList[i];
                if (ldp is LDrawPart)
                {
                    LDrawPart part = ldp as LDrawPart;
                    if (part.Model == null)
                        continue;

                    // An already optimized model used by a mirrored or scaled part is handled
                    // separately. Here |Det| is compared to 1 exactly via object.Equals, with no
                    // tolerance. If that model already has meshes, it is replaced by
                    // getModelForFileNameReload for the lower-cased part name and optimized again.
                    if (!part.Model.IsOptimized)
                    {
                        part.Model.optimize(useMainPool);
                    }
                    else if (part.IsInverted || !object.Equals(Math.Abs(part.Det), 1f))
                    {
                        if (part.Model.meshForFace != null ||
                            part.Model.meshForEdge != null ||
                            part.Model.meshForColoredFace != null)
                        {
                            part.Model = ModelLibrary.Instance.getModelForFileNameReload(part.PartName.ToLower(), part.Model.useLOD1);
                            part.Model.optimize(useMainPool);
                        }
                    }
                }
			}				
		}

        VertexPool vertexPool = VertexPool.GetPool(useMainPool);
        EdgePool edgePool = EdgePool.GetPool(useMainPool);
        FacePool facePool = FacePool.GetPool(useMainPool);

        for (int j = 0; j < rootModel.Steps.Count; j++)
        {
            LDrawStep stp = rootModel.Steps[j];

            List<LDrawPrimitive> primitiveList = stp.SubPrimitives;

            for (int i = 0; i < primitiveList.Count; i++)
            {
                LDrawPrimitive ldp = primitiveList[i];

                Vector3[] vertices = ldp.Vertices;

                if (ldp is LDrawLine)
                {
                    // Each line gets two fresh edge vertices. Recording slots 0 and 1 lets
                    // SortAndMergeVertices rewrite the edge's indices after sorting.
                    Vertex v0 = vertexPool.GenerateVertex(ref vertices[0], ldp.ColorCode);
                    Vertex v1 = vertexPool.GenerateVertex(ref vertices[1], ldp.ColorCode);

                    textureMeshInfo.vertexListForEdge.Add(v0);
                    textureMeshInfo.vertexListForEdge.Add(v1);

                    Edge edge = edgePool.GenerateEdge(edgeVertexOffset, edgeVertexOffset + 1);
                    textureMeshInfo.edgeList.Add(edge);
                    edgeVertexOffset += 2;

                    v0.refIMeshList.Add(edge);
                    v0.refVertexIndexList.Add(0);
                    v1.refIMeshList.Add(edge);
                    v1.refVertexIndexList.Add(1);
                }
                else if (ldp is LDrawTriangle)
                {
                    Vertex v0 = vertexPool.GenerateVertex(ref vertices[0], ldp.ColorCode);
                    Vertex v1 = vertexPool.GenerateVertex(ref vertices[1], ldp.ColorCode);
                    Vertex v2 = vertexPool.GenerateVertex(ref vertices[2], ldp.ColorCode);

                    // The face normal is stored in the uv field of all three vertices; the texture
                    // coordinate goes into textureUV further down.
                    Vector3 normal0 = Face.getNormal(ref vertices[0], ref vertices[1], ref vertices[2]);
                    v0.uv = normal0;
                    v1.uv = normal0;
                    v2.uv = normal0;

                    Face face;
                    // Code 16 faces go to the uncoloured lists; any other code, negative ones
                    // included, goes to the coloured lists.
                    if (ldp.ColorCode == 16)
                    {
                        textureMeshInfo.vertexList.Add(v0);
                        textureMeshInfo.vertexList.Add(v1);
                        textureMeshInfo.vertexList.Add(v2);
                        face = facePool.GenerateFace(faceVertexOffset, faceVertexOffset + 1, faceVertexOffset + 2);
                        textureMeshInfo.faceList.Add(face);
                        faceVertexOffset += 3;
                    }
                    else
                    { 
                        textureMeshInfo.coloredVertexList.Add(v0);
                        textureMeshInfo.coloredVertexList.Add(v1);
                        textureMeshInfo.coloredVertexList.Add(v2);
                        face = facePool.GenerateFace(coloredFaceVertexOffset, coloredFaceVertexOffset + 1, coloredFaceVertexOffset + 2);
                        textureMeshInfo.coloredFaceList.Add(face);
                        coloredFaceVertexOffset += 3;
                    }


                    LDrawTriangle ldTrinagle = ldp as LDrawTriangle;
                    // UVs arrive in the triangle's stored order, so UVs[k] belongs to vertices[k].
                    if (ldTrinagle.HasUV)
                    {
                        v0.textureUV = ldTrinagle.UVs[0];
                        v1.textureUV = ldTrinagle.UVs[1];
                        v2.textureUV = ldTrinagle.UVs[2];
                        textureMeshInfo.hasUV = true;
                    }


                    v0.refIMeshList.Add(face);
                    v0.refVertexIndexList.Add(0);
                    v1.refIMeshList.Add(face);
                    v1.refVertexIndexList.Add(1);
                    v2.refIMeshList.Add(face);
                    v2.refVertexIndexList.Add(2);
                }
                else if (ldp is LDrawQuad)
                {
                    Vertex v0 = vertexPool.GenerateVertex(ref vertices[0], ldp.ColorCode);
                    Vertex v1 = vertexPool.GenerateVertex(ref vertices[1], ldp.ColorCode);
                    Vertex v2 = vertexPool.GenerateVertex(ref vertices[2], ldp.ColorCode);
                    Vertex v3 = vertexPool.GenerateVertex(ref vertices[3], ldp.ColorCode);

                    // Quad 0-1-2-3 becomes triangles (0,1,2) and (2,3,0). The shared corners v0
                    // and v2 get the unnormalized average of both normals, and v1 and v3 get their
                    // own triangle's normal. For example, normals (0,0,1) and (0,1,0) put
                    // (0,0.5,0.5) on v0 and v2.
                    Vector3 normal0 = Face.getNormal(ref vertices[0], ref vertices[1], ref vertices[2]);
                    Vector3 normal1 = Face.getNormal(ref vertices[2], ref vertices[3], ref vertices[0]);
                    v0.uv = (normal0 + normal1) / 2.0f;

                    v1.uv = normal0;
                    v2.uv = v0.uv;
                    v3.uv = normal1;

                    Face face0;
                    Face face1;
                    if (ldp.ColorCode == 16)
                    {
                        face0 = facePool.GenerateFace(faceVertexOffset, faceVertexOffset + 1, faceVertexOffset + 2);
                        face1 = facePool.GenerateFace(faceVertexOffset + 2, faceVertexOffset + 3, faceVertexOffset);

                        textureMeshInfo.vertexList.Add(v0);
                        textureMeshInfo.vertexList.Add(v1);
                        textureMeshInfo.vertexList.Add(v2);
                        textureMeshInfo.vertexList.Add(v3);

                        textureMeshInfo.faceList.Add(face0);
                        textureMeshInfo.faceList.Add(face1);

                        faceVertexOffset += 4;
                    }
                    else
                    {
                        face0 = facePool.GenerateFace(coloredFaceVertexOffset, coloredFaceVertexOffset + 1, coloredFaceVertexOffset + 2);
                        face1 = facePool.GenerateFace(coloredFaceVertexOffset + 2, coloredFaceVertexOffset + 3, coloredFaceVertexOffset);

                        textureMeshInfo.coloredVertexList.Add(v0);
                        textureMeshInfo.coloredVertexList.Add(v1);
                        textureMeshInfo.coloredVertexList.Add(v2);
                        textureMeshInfo.coloredVertexList.Add(v3);

                        textureMeshInfo.coloredFaceList.Add(face0);
                        textureMeshInfo.coloredFaceList.Add(face1);

                        coloredFaceVertexOffset += 4;
                    }

                    // v0 and v2 each get one reference per triangle, with the slot number they
                    // occupy in that triangle: v2 is slot 2 in face0 and slot 0 in face1.
                    v0.refIMeshList.Add(face0);
                    v0.refVertexIndexList.Add(0);
                    v1.refIMeshList.Add(face0);
                    v1.refVertexIndexList.Add(1);
                    v2.refIMeshList.Add(face0);
                    v2.refVertexIndexList.Add(2);

                    v2.refIMeshList.Add(face1);
                    v2.refVertexIndexList.Add(0);
                    v3.refIMeshList.Add(face1);
                    v3.refVertexIndexList.Add(1);
                    v0.refIMeshList.Add(face1);
                    v0.refVertexIndexList.Add(2);
                }
				else if(ldp is LDrawPart)
				{
					LDrawPart part = ldp as LDrawPart;
					LDrawModel model = part.Model;

					if(model == null)
						continue;
					// The test is on the root's path type, not the part's. Under a non-P root each
					// sub-part becomes a child node that keeps its transform and inversion until
					// baked. Under a P root, the part's optimized arrays are transformed by its
					// matrix and appended here.
					if(LDrawPathLibrary.Instance.getPathType(rootModel.FileName) != LDrawPathLibrary.PathType.P)
					{
						LDrawTextureMeshInfo childTextureMeshInfo = CollectModelMeshInfo(model, useMainPool);
						childTextureMeshInfo.isInverted = part.IsInverted;
						childTextureMeshInfo.matrix = part.TransformMatrix;
						textureMeshInfo.childList.Add(childTextureMeshInfo);
					}
					else
					{
						Matrix4x4 partMatrix = part.TransformMatrix;
						// Column lengths of the part matrix, one per axis, used to rescale
						// transformed normals below.
						Vector3 scale = new Vector3(partMatrix.GetColumn(0).magnitude, partMatrix.GetColumn(1).magnitude, partMatrix.GetColumn(2).magnitude);

                        Vector3[] vertexArray_edge = model.m_vertexArray_edge;
                        int[] indexArray_edge = model.m_indexArray_edge;
                        Vector3[] vertexArray_face = model.m_vertexArray_face;
                        int[] indexArray_face = model.m_indexArray_face;
                        Vector3[] uvArray_face = model.m_uvArray_face;
                        Vector3[] vertexArray_coloredface = model.m_vertexArray_coloredface;
                        int[] indexArray_coloredface = model.m_indexArray_coloredface;
                        Vector3[] uvArray_coloredface = model.m_uvArray_coloredface;
                        int[] colorArray_coloredface = model.m_colorArray_coloredface;

                        rootModel.AdjustStudColor(part);

                        if (vertexArray_edge != null)
						{
							// Local indices in indexArray_edge are shifted by edgeVertexOffset,
							// which is read before this part's count is added at the end. With 10
							// edge vertices already present, the local pair (0,3) becomes (10,13).
							for(int k = 0; k < vertexArray_edge.Length; k++)
							{
								Vector3 transformedV = partMatrix.MultiplyPoint3x4(vertexArray_edge[k]);
								Vertex vertex = vertexPool.GenerateVertex(ref transformedV, part.ColorCode);
								textureMeshInfo.vertexListForEdge.Add(vertex);
							}
							for(int k = 0; k < indexArray_edge.Length; k += 2)
							{
                                int index0 = edgeVertexOffset + indexArray_edge[k];
                                int index1 = edgeVertexOffset + indexArray_edge[k + 1];

                                Edge edge = edgePool.GenerateEdge(index0, index1);
								textureMeshInfo.edgeList.Add(edge);

								textureMeshInfo.vertexListForEdge[index0].refIMeshList.Add(edge);
								textureMeshInfo.vertexListForEdge[index0].refVertexIndexList.Add(0);
								textureMeshInfo.vertexListForEdge[index1].refIMeshList.Add(edge);
								textureMeshInfo.vertexListForEdge[index1].refVertexIndexList.Add(1);
							}
							edgeVertexOffset += vertexArray_edge.Length;
						}
						if (vertexArray_face != null)
						{
							List<Vertex> vertexList;
							List<IMesh> faceList;
                            int vertexOffset;

							// Baked face data follows the part's own colour: code 16 selects the
							// uncoloured list and offset, any other code the coloured ones.
							int color = part.ColorCode;
							if (color == 16)
							{
								vertexList = textureMeshInfo.vertexList;
								faceList = textureMeshInfo.faceList;
                                vertexOffset = faceVertexOffset;
							}
							else
							{
								vertexList = textureMeshInfo.coloredVertexList;
								faceList = textureMeshInfo.coloredFaceList;
                                vertexOffset = coloredFaceVertexOffset;
							}
							
							for(int k = 0; k < vertexArray_face.Length; k++)
							{
								Vector3 transformedV = partMatrix.MultiplyPoint3x4(vertexArray_face[k]);
								Vertex vertex = vertexPool.GenerateVertex(ref transformedV, color);
								
								if (uvArray_face != null)
								{
									// The normal is transformed, each component divided by the
									// square of that axis's scale, then renormalized. For a
									// uniform scale of 2, MultiplyVector doubles it, the division
									// by 4 halves it, and Normalize restores unit length.
									vertex.uv = partMatrix.MultiplyVector(uvArray_face[k]);
									vertex.uv.x /= scale.x * scale.x;
									vertex.uv.y /= scale.y * scale.y;
									vertex.uv.z /= scale.z * scale.z;
									vertex.uv.Normalize();
								}
								

								if (part.IsInvertedByFlag)
								{
									vertex.InvertUV();
								}
								
								vertexList.Add(vertex);
							}
							for(int k = 0; k < indexArray_face.Length; k += 3)
							{
                                int index0 = vertexOffset + indexArray_face[k];
                                int index1 = vertexOffset + indexArray_face[k + 1];
                                int index2 = vertexOffset + indexArray_face[k + 2];

                                Face face = facePool.GenerateFace(index0, index1, index2);
								faceList.Add(face);
								
								Vertex v0;
								Vertex v1;
								Vertex v2;
								// For an inverted part, the face is still built from index0,
								// index1, index2, but the recorded slots are mirrored: the vertex
								// at index2 records slot 0. When SortAndMergeVertices writes
								// indices back by slot, index0 and index2 therefore trade places
								// in the face.
								if (part.IsInverted)
								{
									v0 = vertexList[index2];
									v1 = vertexList[index1];
									v2 = vertexList[index0];
								}
								else
								{
									v0 = vertexList[index0];
									v1 = vertexList[index1];
									v2 = vertexList[index2];
								}
								v0.refIMeshList.Add(face);
								v0.refVertexIndexList.Add(0);
								v1.refIMeshList.Add(face);
								v1.refVertexIndexList.Add(1);
								v2.refIMeshList.Add(face);
								v2.refVertexIndexList.Add(2);
							}

                            // Advances whichever offset matches the list the vertices were added
                            // to.
                            if (color == 16)
                            {
                                faceVertexOffset += vertexArray_face.Length;
                            }
                            else
                            {
                                coloredFaceVertexOffset += vertexArray_face.Length;
                            }
						}
						// Baked coloured faces carry a colour per vertex, so they always go to the
						// coloured list whatever the part's colour. uvArray_coloredface is read
						// without a null check, so it must be at least as long as the vertex
						// array.
						if (vertexArray_coloredface != null)
						{
							for(int k = 0; k < vertexArray_coloredface.Length; k++)
							{
								Vector3 transformedV = partMatrix.MultiplyPoint3x4(vertexArray_coloredface[k]);
								Vertex vertex = vertexPool.GenerateVertex(ref transformedV, colorArray_coloredface[k]);
								
								vertex.uv = partMatrix.MultiplyVector(uvArray_coloredface[k]);
								vertex.uv.x /= scale.x * scale.x;
								vertex.uv.y /= scale.y * scale.y;
								vertex.uv.z /= scale.z * scale.z;
								vertex.uv.Normalize();
								
								if (part.IsInvertedByFlag)
								{
									vertex.InvertUV();
								}
								
								textureMeshInfo.coloredVertexList.Add(vertex);
							}
							for(int k = 0; k < indexArray_coloredface.Length; k += 3)
							{
                                int index0 = coloredFaceVertexOffset + indexArray_coloredface[k];
                                int index1 = coloredFaceVertexOffset + indexArray_coloredface[k + 1];
                                int index2 = coloredFaceVertexOffset + indexArray_coloredface[k + 2];

                                Face face = facePool.GenerateFace(index0, index1, index2);

								Vertex v0;
								Vertex v1;
								Vertex v2;
								if (part.IsInverted)
								{
									v0 = textureMeshInfo.coloredVertexList[index2];
									v1 = textureMeshInfo.coloredVertexList[index1];
									v2 = textureMeshInfo.coloredVertexList[index0];
								}
								else
								{
									v0 = textureMeshInfo.coloredVertexList[index0];
									v1 = textureMeshInfo.coloredVertexList[index1];
									v2 = textureMeshInfo.coloredVertexList[index2];
								}
								textureMeshInfo.coloredFaceList.Add(face);
								v0.refIMeshList.Add(face);
								v0.refVertexIndexList.Add(0);
								v1.refIMeshList.Add(face);
								v1.refVertexIndexList.Add(1);
								v2.refIMeshList.Add(face);
								v2.refVertexIndexList.Add(2);
							}
							coloredFaceVertexOffset += vertexArray_coloredface.Length;
						}
					}
				}
			}				
		}

		// Welding has to run last, once every vertex has recorded all the meshes that use it.
		textureMeshInfo.SortAndMergeVertices();
		return textureMeshInfo;
    }
    
    /// <summary>
    /// Sorts each vertex list with a 0.001 tolerance so coincident vertices sit next to each other,
    /// welds each run, drops emptied vertices and rewrites every mesh index to the survivor's new
    /// position. Indices assigned during collection are stale after the sort, which is why each
    /// Vertex carries its own reference list.
    /// </summary>
    private void SortAndMergeVertices()
    {
        vertexList.Sort(delegate(Vertex x, Vertex y)
        {
            return x.compare(ref y, 0.001f);
        });

        vertexListForEdge.Sort(delegate(Vertex x, Vertex y)
        {
            return x.compare(ref y, 0.001f);
        });

        coloredVertexList.Sort(delegate(Vertex x, Vertex y)
        {
            return x.compare(ref y, 0.001f);
        });

        Vertex baseVertex = null;

        Vector3 newUV = Vector3.zero;
        bool hasMoreThanOneNormal = false;

        // The loop stops one short because the last vertex has no later neighbour to absorb.
        // Vertices already emptied by an earlier weld are skipped.
        for (int i = 0; i < vertexList.Count - 1; i++)
        {
            baseVertex = vertexList[i];

            if (baseVertex.refVertexIndexList.Count == 0)
                continue;
            
            newUV = baseVertex.uv;
            hasMoreThanOneNormal = false;

            for (int j = i + 1; j < vertexList.Count; j++)
            {
                // Because the list is sorted, the first non-equal vertex ends the run.
                if(!(vertexList[j].isEqual(ref baseVertex, 0.001f)))
                {
                    break;
                }

                if (vertexList[j].refVertexIndexList.Count == 0)
                    continue;
                
                // Each candidate is compared with the base vertex's original normal. 0.71 is about
                // cos 45°, so faces meeting at less than roughly 45 degrees share a smoothed
                // vertex. For example, (0,0,1) and (0,0.6,0.8) give 0.8 and merge to (0,0.6,1.8)
                // normalized, about (0,0.32,0.95). A cube corner's (1,0,0) and (0,1,0) give 0 and
                // stay apart.
                float aboutToBeCombinedNormalAngle = Vector3.Dot(baseVertex.uv, vertexList[j].uv);
                
                if (aboutToBeCombinedNormalAngle > 0.71f)
                {
                    newUV += vertexList[j].uv;

                    // The absorbed vertex hands over its references and is left with none, which
                    // marks it for removal below.
                    baseVertex.refIMeshList.AddRange(vertexList[j].refIMeshList);
                    baseVertex.refVertexIndexList.AddRange(vertexList[j].refVertexIndexList);
                    vertexList[j].refIMeshList.Clear();
                    vertexList[j].refVertexIndexList.Clear();
                    hasMoreThanOneNormal = true;
                }
            }

            if (hasMoreThanOneNormal)
            {
                baseVertex.uv = newUV.normalized;
            }
        }

        // After removal, each vertex's position in the list is its final index.
        vertexList.RemoveAll(delegate(Vertex item) { return item.refVertexIndexList.Count == 0; });

        // Each referencing mesh gets index i written into the slot the vertex recorded for it.
        for (int i = 0; i < vertexList.Count; i++)
        {
            for (int j = 0; j < vertexList[i].refIMeshList.Count; j++)
            {
                IMesh mesh = vertexList[i].refIMeshList[j];
                mesh.ChangeVertexIndex(vertexList[i].refVertexIndexList[j], i);
            }
        }
        
        // Edge endpoints weld on position alone, with no normal or colour test.
        for (int i = 0; i < vertexListForEdge.Count - 1; i++)
        {
            baseVertex = vertexListForEdge[i];
            
            if (baseVertex.refVertexIndexList.Count == 0)
                continue;

            for (int j = i + 1; j < vertexListForEdge.Count; j++)
            {
                if(!(vertexListForEdge[j].isEqual(ref baseVertex, 0.001f)))
                {
                    break;
                }
                
                baseVertex.refIMeshList.AddRange(vertexListForEdge[j].refIMeshList);
                baseVertex.refVertexIndexList.AddRange(vertexListForEdge[j].refVertexIndexList);
                vertexListForEdge[j].refIMeshList.Clear();
                vertexListForEdge[j].refVertexIndexList.Clear();

                // Moves i to just before j. The outer increment then lands on a vertex this weld
                // has emptied, which is skipped, so the run is not rescanned.
                i = j - 1; //じゃあskipしましょうか。
            }
        }

        vertexListForEdge.RemoveAll(delegate(Vertex item) { return item.refVertexIndexList.Count == 0; });

        for (int i = 0; i < vertexListForEdge.Count; i++)
        {
            for (int j = 0; j < vertexListForEdge[i].refIMeshList.Count; j++)
            {
                IMesh mesh = vertexListForEdge[i].refIMeshList[j];
                mesh.ChangeVertexIndex(vertexListForEdge[i].refVertexIndexList[j], i);
            }
        }

        for (int i = 0; i < coloredVertexList.Count - 1; i++)
        {
            baseVertex = coloredVertexList[i];

            if (baseVertex.refVertexIndexList.Count == 0)
                continue;

            hasMoreThanOneNormal = false;
            newUV = baseVertex.uv;

            for (int j = i + 1; j < coloredVertexList.Count; j++)
            {
                if (!(coloredVertexList[j].isEqual(ref baseVertex, 0.001f)))
                {
                    break;
                }

                if (coloredVertexList[j].refVertexIndexList.Count == 0)
                    continue;
                
                // Coloured vertices also need equal colour codes, so a colour boundary keeps
                // separate vertices at the same position.
                if (baseVertex.colorCode != coloredVertexList[j].colorCode)
                    continue;

                if (Vector3.Dot(baseVertex.uv, coloredVertexList[j].uv) <= 0.71f)
                    continue;

                newUV += coloredVertexList[j].uv;

                baseVertex.refIMeshList.AddRange(coloredVertexList[j].refIMeshList);
                baseVertex.refVertexIndexList.AddRange(coloredVertexList[j].refVertexIndexList);
                coloredVertexList[j].refIMeshList.Clear();
                coloredVertexList[j].refVertexIndexList.Clear();

                hasMoreThanOneNormal = true;
            }

            if (hasMoreThanOneNormal)
            {
                baseVertex.uv = newUV.normalized;
            }
        }

        coloredVertexList.RemoveAll(delegate(Vertex item) { return item.refVertexIndexList.Count == 0; });

        for (int i = 0; i < coloredVertexList.Count; i++)
        {
            for (int j = 0; j < coloredVertexList[i].refIMeshList.Count; j++)
            {
                IMesh mesh = coloredVertexList[i].refIMeshList[j];
                mesh.ChangeVertexIndex(coloredVertexList[i].refVertexIndexList[j], i);
            }
        }
    }

    /// <summary>
    /// Recursively bakes transforms. It composes parentMatrix with this node's matrix, applies the
    /// result to positions and normals of all three lists, and hands the composed matrix and
    /// inversion state to each child. Resetting matrix and isInverted at the end means a second
    /// call does not apply them again.
    /// </summary>
    public void ApplyMatrixAndIsInverted(Matrix4x4 parentMatrix, bool parentIsInverted)
    {
        Matrix4x4 currentMatrix = parentMatrix * matrix;
        
        Vector3 scale = new Vector3(currentMatrix.GetColumn(0).magnitude, currentMatrix.GetColumn(1).magnitude, currentMatrix.GetColumn(2).magnitude);

        // Inversion acts as a parity: each inverted level toggles it, so two inverted levels
        // cancel out.
        bool currentIsInverted = parentIsInverted;

        if (isInverted)
            currentIsInverted = !currentIsInverted;

        List<Vertex> currentVertexList = null;
        List<IMesh> currentFaceList = null;

        for(int pattern = 0; pattern < 3; pattern++)
        {
            switch(pattern)
            {
                case 0:
                    currentVertexList = vertexList;
                    currentFaceList = faceList;
                    break;

                case 1:
                    currentVertexList = coloredVertexList;
                    currentFaceList = coloredFaceList;
                    break;

                case 2:
                    currentVertexList = vertexListForEdge;
                    currentFaceList = edgeList;
                    break;
            }

            bool adjustItsInverted = currentIsInverted;

            foreach (Vertex v in currentVertexList)
            {
                v.v = currentMatrix.MultiplyPoint3x4(v.v);

                v.uv = currentMatrix.MultiplyVector(v.uv);
                v.uv.x /= scale.x * scale.x;
                v.uv.y /= scale.y * scale.y;
                v.uv.z /= scale.z * scale.z;
                v.uv.Normalize();

                if (adjustItsInverted)
                {
                    v.InvertUV();
                }
            }

            // Only faces are inverted (patterns 0 and 1); edges have no winding, though their
            // vertices still get InvertUV above.
            if (adjustItsInverted && (pattern < 2))
            {
                foreach (IMesh f in currentFaceList)
                {
                    f.Invert();
                }
            }
        }

        foreach (LDrawTextureMeshInfo info in childList)
        {
            info.ApplyMatrixAndIsInverted(currentMatrix, currentIsInverted);
        }

        matrix = Matrix4x4.identity;
        isInverted = false;
    }

    /// <summary>
    /// Appends other's vertices and meshes, shifting mesh indices by this list's earlier length.
    /// With 10 vertices already here, other's face (0,1,2) is added as (10,11,12). Vertex objects
    /// are shared, while new Edge and Face objects are created; other's children, matrix and flags
    /// are ignored.
    /// </summary>
    public void CopyWithoutChildren(LDrawTextureMeshInfo other)
    {
        List<Vertex> currentVertexList = null;
        List<IMesh> currentFaceList = null;
        List<Vertex> otherVertexList = null;
        List<IMesh> otherFaceList = null;

        for (int pattern = 0; pattern < 3; pattern++)
        {
            switch (pattern)
            {
                case 0:
                    currentVertexList = vertexList;
                    currentFaceList = faceList;
                    otherVertexList = other.vertexList;
                    otherFaceList = other.faceList;
                    break;

                case 1:
                    currentVertexList = coloredVertexList;
                    currentFaceList = coloredFaceList;
                    otherVertexList = other.coloredVertexList;
                    otherFaceList = other.coloredFaceList;
                    break;

                case 2:
                    currentVertexList = vertexListForEdge;
                    currentFaceList = edgeList;
                    otherVertexList = other.vertexListForEdge;
                    otherFaceList = other.edgeList;
                    break;
            }

            int offset = currentVertexList.Count;

            foreach (Vertex v in otherVertexList)
            {
                currentVertexList.Add(v);
            }

            if (pattern == 2)
            {
                foreach (IMesh f in otherFaceList)
                {
                    Edge edge = f as Edge;
                    currentFaceList.Add(new Edge(edge.vertexIndexes[0] + offset, edge.vertexIndexes[1] + offset));
                }
            }
            else
            {
                foreach (IMesh f in otherFaceList)
                {
                    Face face = f as Face;
                    currentFaceList.Add(new Face(face.vertexIndexes[0] + offset, face.vertexIndexes[1] + offset, face.vertexIndexes[2] + offset));
                }
            }
        }
    }

    /// <summary>
    /// Merges the child tree into this node in place. Each child is flattened first, then its
    /// vertex positions are moved by its matrix and appended. Its own Edge and Face objects are
    /// shifted by this list's prior length and reused, and faces of an inverted child are inverted.
    /// Only positions are transformed, not normals. The children's vertices and meshes are modified
    /// and now belong to this node, and childList is emptied at the end.
    /// </summary>
    public void Flatten()
    {
        foreach (LDrawTextureMeshInfo info in childList)
        {
            if (info.childList.Count != 0)
            {
                info.Flatten();
            }

            int offset = vertexListForEdge.Count;
            foreach (Vertex v in info.vertexListForEdge)
            {
                v.v = info.matrix.MultiplyPoint3x4(v.v);
                vertexListForEdge.Add(v);
            }
            foreach (IMesh e in info.edgeList)
            {
                Edge edge = e as Edge;
                edge.AddVertexIndex(offset);
                edgeList.Add(edge);
            }

            offset = vertexList.Count;
            foreach (Vertex v in info.vertexList)
            {
                v.v = info.matrix.MultiplyPoint3x4(v.v);
                vertexList.Add(v);
            }
            foreach (IMesh f in info.faceList)
            {
                Face face = f as Face;
                face.AddVertexIndex(offset);
                if (info.isInverted)
                    face.Invert();
                faceList.Add(face);
            }

            offset = coloredVertexList.Count;
            foreach (Vertex v in info.coloredVertexList)
            {
                v.v = info.matrix.MultiplyPoint3x4(v.v);
                coloredVertexList.Add(v);
            }
            foreach (IMesh f in info.coloredFaceList)
            {
                Face face = f as Face;
                face.AddVertexIndex(offset);
                if (info.isInverted)
                    face.Invert();
                coloredFaceList.Add(face);
            }
        }
        childList.Clear();
    }

    /// <summary>
    /// Returns a flattened copy split into chunks. Each child is flattened recursively and merged
    /// into an accumulator until adding it would push any of the three vertex lists above 60000. At
    /// that point the accumulator goes into siblingList and that child starts a new one; a child
    /// already over the limit on its own still forms one chunk. Matrices are not applied here.
    /// siblingList stays null if nothing was split, and the returned node is never in it.
    /// </summary>
    public LDrawTextureMeshInfo Flatten(out List<LDrawTextureMeshInfo> siblingList)
    {
        siblingList = null;
        LDrawTextureMeshInfo newInfo = new LDrawTextureMeshInfo();
        newInfo.modelFileName = modelFileName;
        newInfo.CopyWithoutChildren(this);
        foreach (LDrawTextureMeshInfo info in childList)
        {
            List<LDrawTextureMeshInfo> grandSibling = null;
            LDrawTextureMeshInfo flattenedInfo = info.Flatten(out grandSibling);

            if ((newInfo.vertexList.Count + flattenedInfo.vertexList.Count) > 60000)
            {
                if (siblingList == null)
                    siblingList = new List<LDrawTextureMeshInfo>();
                siblingList.Add(newInfo);
                newInfo = flattenedInfo;
            }
            else if(newInfo.coloredVertexList.Count + flattenedInfo.coloredVertexList.Count > 60000)
            {
                if (siblingList == null)
                    siblingList = new List<LDrawTextureMeshInfo>();
                siblingList.Add(newInfo);
                newInfo = flattenedInfo;
            }
            else if(newInfo.vertexListForEdge.Count + flattenedInfo.vertexListForEdge.Count > 60000)
            {
                if (siblingList == null)
                    siblingList = new List<LDrawTextureMeshInfo>();
                siblingList.Add(newInfo);
                newInfo = flattenedInfo;
            }
            else
            {
                newInfo.CopyWithoutChildren(flattenedInfo);
            }

            // Chunks split off inside the child's own subtree are passed up after any split made
            // at this level.
            if (grandSibling != null)
            {
                if (siblingList == null)
                    siblingList = grandSibling;
                else
                    siblingList.AddRange(grandSibling);
            }
        }
        return newInfo;
    }

    /// <summary>
    /// Writes the lists into freshly allocated model arrays: positions, normals into the uv arrays,
    /// texture UVs for uncoloured vertices and colour codes for coloured ones. Edges contribute two
    /// indices each and faces three. Indices are copied as stored, so they must already point into
    /// the matching vertex list.
    /// </summary>
    public void AssignToModel(LDrawModel model)
    {
        model.m_vertexArray_edge = new Vector3[vertexListForEdge.Count];
        model.m_indexArray_edge = new int[edgeList.Count * 2];
        model.m_vertexArray_face = new Vector3[vertexList.Count];
        model.m_indexArray_face = new int[faceList.Count * 3];
        model.m_uvArray_face = new Vector3[vertexList.Count];
        model.m_textureUVArray_face = new Vector2[vertexList.Count];
        model.m_vertexArray_coloredface = new Vector3[coloredVertexList.Count];
        model.m_indexArray_coloredface = new int[coloredFaceList.Count * 3];
        model.m_uvArray_coloredface = new Vector3[coloredVertexList.Count];
        model.m_colorArray_coloredface = new int[coloredVertexList.Count];

        for (int k = 0; k < model.m_vertexArray_edge.Length; k++)
        {
            model.m_vertexArray_edge[k] = vertexListForEdge[k].v;
        }
        for (int k = 0; k < edgeList.Count; k++)
        {
            model.m_indexArray_edge[k * 2] = (edgeList[k] as Edge).vertexIndexes[0];
            model.m_indexArray_edge[k * 2 + 1] = (edgeList[k] as Edge).vertexIndexes[1];
        }

        for (int k = 0; k < model.m_vertexArray_face.Length; k++)
        {
            model.m_vertexArray_face[k] = vertexList[k].v;
            model.m_uvArray_face[k] = vertexList[k].uv;
            model.m_textureUVArray_face[k] = vertexList[k].textureUV;
        }
        for (int k = 0; k < faceList.Count; k++)
        {
            model.m_indexArray_face[k * 3] = (faceList[k] as Face).vertexIndexes[0];
            model.m_indexArray_face[k * 3 + 1] = (faceList[k] as Face).vertexIndexes[1];
            model.m_indexArray_face[k * 3 + 2] = (faceList[k] as Face).vertexIndexes[2];
        }

        for (int k = 0; k < model.m_vertexArray_coloredface.Length; k++)
        {
            model.m_vertexArray_coloredface[k] = coloredVertexList[k].v;
            model.m_uvArray_coloredface[k] = coloredVertexList[k].uv;
            model.m_colorArray_coloredface[k] = coloredVertexList[k].colorCode;
        }
        for (int k = 0; k < coloredFaceList.Count; k++)
        {
            model.m_indexArray_coloredface[k * 3] = (coloredFaceList[k] as Face).vertexIndexes[0];
            model.m_indexArray_coloredface[k * 3 + 1] = (coloredFaceList[k] as Face).vertexIndexes[1];
            model.m_indexArray_coloredface[k * 3 + 2] = (coloredFaceList[k] as Face).vertexIndexes[2];
        }
    }
}
