/*
 * Collects LDraw models from any caller through a locked queue and handles them on Unity's main
 * thread in Update, at most 100 per frame. For each model it reads the face, edge and colored-face
 * mesh properties, then clears the model's vertex, index, UV and color arrays for each mesh that
 * now exists. Start must run before Add, because the queue is created there and Current is only
 * set then.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class MeshGenerator : MonoBehaviour 
{
    public static MeshGenerator Current;
    /// <summary>
    /// Created in Start; Add and Update both touch it, Add under the static lock.
    /// </summary>
    private Queue<LDrawModel> waitingQueue;
    public static System.Object _lockRoot = new System.Object();

    public MeshGenerator()
    {
    }

    public void Add(LDrawModel model) 
    {
        // Locks the static _lockRoot, which is shared by every instance of this class.
        lock (_lockRoot) {
            waitingQueue.Enqueue(model);
        }
    }
   
    void Start()
    {
        waitingQueue = new Queue<LDrawModel>();
        Current = this;
    }
   
    void Update() 
    {
        // Caps the work per frame: with 250 models queued, frames handle 100, 100 and then 50.
        int lazyCount = 0;
           
        while (waitingQueue.Count != 0) {
            if (lazyCount >= 100) {
                break;
            } else {
                lazyCount++;
            }
               
            LDrawModel model = waitingQueue.Dequeue();
            // Each property is read for its side effect; the local is overwritten and never used
            // afterwards.
            Mesh mesh;
            mesh = model.MeshForFace;
            mesh = model.MeshForEdge;
            mesh = model.MeshForColoredFace;
               
            // Each array group is dropped only when its matching mesh field is non-null, so data
            // for a mesh that is still missing is kept.
            if (model.meshForEdge != null) {
                if (model.m_vertexArray_edge != null) {
                    model.m_vertexArray_edge = null;
                }
                if (model.m_indexArray_edge != null) {
                    model.m_indexArray_edge = null;
                }
            }
            if (model.meshForFace != null) {
                if (model.m_vertexArray_face != null) {
                    model.m_vertexArray_face = null;
                }
                if (model.m_indexArray_face != null) {
                    model.m_indexArray_face = null;
                }
                if (model.m_uvArray_face != null) {
                    model.m_uvArray_face = null;
                }
                if (model.m_textureUVArray_face != null) {
                    model.m_textureUVArray_face = null;
                }
            }
            if (model.meshForColoredFace != null) {
                if (model.m_vertexArray_coloredface != null) {
                    model.m_vertexArray_coloredface = null;
                }
                if (model.m_indexArray_coloredface != null) {
                    model.m_indexArray_coloredface = null;
                }
                if (model.m_colorArray_coloredface != null) {
                    model.m_colorArray_coloredface = null;
                }
                if (model.m_uvArray_coloredface != null) {
                    model.m_uvArray_coloredface = null;
                }
            }
        }
    }
}
