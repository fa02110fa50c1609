using UnityEngine;
using System.Collections.Generic;
using System;

/*
 * While you start a new mission, several 3D models take longer to be optimized.
 * This class waits until they are ready before the tutorial goes on.
 */
public class Tutorial_PrepareTutorial : MonoBehaviour
{
    public delegate void VoidDelegate();
    public VoidDelegate onComplete;

    private List<string> partsNameListForTutorial;

    /// <summary>
    /// Loads the prefab from Resources. This assumes the prefab has this component, otherwise the
    /// result is null.
    /// </summary>
    public static Tutorial_PrepareTutorial Instantiate()
    {
        GameObject loadedGameObject = UnityEngine.Object.Instantiate(Resources.Load("Tutorial/PrepareTutorial")) as GameObject;
        return loadedGameObject.GetComponent<Tutorial_PrepareTutorial>();
    }

    void Start()
    {
        // These must be every part file the lesson steps create or look for, or a step can begin
        // before its models are ready.
        partsNameListForTutorial = new List<string>();
        partsNameListForTutorial.Add("3021.dat");
        partsNameListForTutorial.Add("3004.dat");
        partsNameListForTutorial.Add("3660.dat");
        partsNameListForTutorial.Add("4286.dat");
        partsNameListForTutorial.Add("3298.dat");
        partsNameListForTutorial.Add("4593.dat");
        partsNameListForTutorial.Add("4592.dat");

        ProgressBox.Instance(false, true);
        ProgressBox.current.setProgressInfo(0, partsNameListForTutorial.Count, "Preparing data for tutorial");
    }

    void Update()
    {
        /*
         * Check the data is ready or not
         * record the item while the data is not ready
         */
        bool allDataIsReady = true;
        int recordItemIdx = 0;

        // Stops at the first part that is not ready, so progress counts the ready parts that come
        // before it in list order.
        for (int idx = 0; idx < partsNameListForTutorial.Count; idx++)
        {
            if (!ModelLibrary.Instance.isModelOptimized(partsNameListForTutorial[idx]))
            {
                allDataIsReady = false;
                recordItemIdx = idx;
                break;
            }
        }
        
        // progress info
        ProgressBox.current.setProgressInfo(recordItemIdx, partsNameListForTutorial.Count);

        // when all data is ready
        if (allDataIsReady)
        {
            ProgressBox.current.Complete();
            // Destroyed before onComplete is called, so the callback can start the next step
            // without this object's Update running again.
            DestroyImmediate(this.gameObject);

            if (onComplete != null)
                onComplete.Invoke();
        }
    }
}
