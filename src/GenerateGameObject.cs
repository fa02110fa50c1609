/*
 * Builds a grid of cubes in batches: each step instantiates the prefab under the parent and gives
 * it one mesh merged from ten cube meshes stacked vertically. Once the counter passes the total,
 * everything under the parent is static-batched and the counter becomes -1, stopping further
 * calls.
 */
using UnityEngine;

public class GenerateGameObject : MonoBehaviour {

    private int totalNum = 10000;

    public GameObject CubePreFab;

    public Transform m_parentTr;

    const int mergedCube = 10;

    int globalDrawCallCnt;

    private int sqrtTotalNum;
    private int x;
    private int y;

    void Start ()
    {
        // For the defaults, sqrt(10000 * 10) gives 316 cubes per side, so the grid is roughly
        // square.
        sqrtTotalNum = (int)Mathf.Sqrt(totalNum * mergedCube);
        y = -sqrtTotalNum / 2;
    }

    void DrawByGameObject()
    {
        if (Input.GetKey(KeyCode.RightArrow))
        {
            // Restarts the counter at the old total and raises the total by ten, so eleven more
            // objects are built before batching again.
            globalDrawCallCnt = totalNum;

            totalNum += 10;
        }

        for (int k = 0; k < 100; k++)
        {
            if (globalDrawCallCnt == -1)
            {
                return;
            }
            if (globalDrawCallCnt > totalNum)
            {
                StaticBatchingUtility.Combine(m_parentTr.gameObject);
                globalDrawCallCnt = -1;
                return;
            }
            int i = 0;
            GameObject gameObject = Instantiate<GameObject>(CubePreFab);

            gameObject.transform.SetParent(m_parentTr);

            MeshFilter filter = gameObject.GetComponent<MeshFilter>();
            //Declare an array of CombineInstance class
            CombineInstance[] combine = new CombineInstance[mergedCube];

            // At count 32, 320 / 316 = 1 >= 1, so a new column starts about every 316 cubes.
            if (mergedCube * globalDrawCallCnt / sqrtTotalNum >= x)
            {
                x += 1;
                y = -sqrtTotalNum / 2;
            }
            
            for (i = 0; i < mergedCube; ++i)
            {
                GameObject gameObject2 = Instantiate<GameObject>(CubePreFab);
                    //The existing Cube shared Mesh is set to the Needed array.
                combine[i].mesh = gameObject2.GetComponent<MeshFilter>().sharedMesh;
                // y++ spaces the cubes one unit apart and carries over to the next object in the
                // same column.
                combine[i].transform = Matrix4x4.TRS(new Vector3(x, y++, 0), Quaternion.identity, Vector3.one);
                Destroy(gameObject2);

            }
            
            Mesh mesh = new Mesh();
            mesh.CombineMeshes(combine);
            filter.mesh = mesh;
            globalDrawCallCnt+=1;
        }
    }

    void Update()
    {

    }
}
