/*
 * Searches for the fewest CPUs, from 1 to 5, that can run a list of task groups while no CPU's
 * remaining time goes over 10. A StateInfo is the sorted list of per-CPU remaining times. Equality
 * and hashing ignore CPU order, so HashSets merge states that differ only by which CPU holds which
 * load. JustTest.just advances the set of reachable states task by task and returns the first CPU
 * count that leaves any state alive, or -1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

internal class StateInfo
{
    List<int> remainingTime = new List<int>();
    bool isAlreadySorted;
    /// <summary>
    /// Hash of the sorted times; it is valid only after calculcateHashCode, and the constructor
    /// sets it to 0.
    /// </summary>
    int hashCode = -1;

    public StateInfo(int numOfCPU)
    {
        for (int i = 0; i < numOfCPU; i++)
        {
            remainingTime.Add(0);
        }
        isAlreadySorted = true;
        hashCode = 0;
    }

    /// <summary>
    /// One time unit passes: each busy CPU's remaining time drops by one and never goes below zero.
    /// </summary>
    public void descrease()
    {
        for (int i = 0; i < remainingTime.Count; i++)
        {
            if (remainingTime[i] > 0)
            {
                remainingTime[i]--;
            }
        }
    }

    /// <summary>
    /// Copies the times and sorted flag. The hash is not copied: the clone keeps the constructor's
    /// 0.
    /// </summary>
    public StateInfo makeClone()
    {
        StateInfo temp = new StateInfo(remainingTime.Count);
        for (int i = 0; i < remainingTime.Count; i++)
        {
            temp.remainingTime[i] = this.remainingTime[i];
        }
        temp.isAlreadySorted = this.isAlreadySorted;
        return temp;
    }

    /// <summary>
    /// One child state per CPU, with the new task added to that CPU. Children that push that CPU
    /// past 10 are dropped. The clones all hash to 0, so this set merges order-only duplicates
    /// through Equals alone.
    /// </summary>
    public ICollection<StateInfo> generateNewState(int newTask)
    {
        HashSet<StateInfo> result = new HashSet<StateInfo>();
        for (int i = 0; i < remainingTime.Count; i++)
        {
            StateInfo newState = this.makeClone();
            newState.remainingTime[i] += newTask;
            newState.isAlreadySorted = false;            
            if (newState.remainingTime[i] <= 10)
            {
                result.Add(newState);
            }
        }
        return result;
    }

    void sort()
    {
        isAlreadySorted = true;
        remainingTime.Sort();
    }
    /// <summary>
    /// Sorts both lists in place before comparing, so [3,5] equals [5,3]. The argument must be a
    /// StateInfo.
    /// </summary>
    public override bool Equals(object other)
    {
        if (!this.isAlreadySorted)
        {
            this.sort();
        }
        if (!((StateInfo)other).isAlreadySorted)
        {
            ((StateInfo)other).sort();
        }
        if (this.remainingTime.Count != ((StateInfo)other).remainingTime.Count)
        {
            return false;
        }
        for (int i = 0; i < remainingTime.Count; i++)
        {
            if (remainingTime[i] != ((StateInfo)other).remainingTime[i])
            {
                return false;
            }
        }        
        return true;
    }

    /// <summary>
    /// Sums each sorted time times 10 to the power of its position, so [3,5] hashes to 3 + 50 = 53.
    /// Equal states sort to the same list and get the same hash.
    /// </summary>
    public void calculcateHashCode()
    {
        if (!this.isAlreadySorted)
        {
            this.sort();            
        }
        this.hashCode = 0;
        for (int i = 0; i < remainingTime.Count; i++)
        {
            hashCode += remainingTime[i] * (int)Mathf.Pow(10, i);                        
        }
    }

    public override int GetHashCode()
    {
        return this.hashCode;
    }
    public override string ToString()
    {
        string result = string.Empty;
        foreach (var item in this.remainingTime)
        {
            result += item + " ";
        }
        return result;
    }
}
public class JustTest : MonoBehaviour 
{
    void Start()
    {
        // The second case has five 1s, then five 8s. Fewer than 5 CPUs run out, because each 8
        // must go to an idle CPU, so the log shows 5 and the elapsed milliseconds.
        int[][] tasks = generateTask(2);
        System.Diagnostics.Stopwatch w1 = System.Diagnostics.Stopwatch.StartNew();
        long s1 = w1.ElapsedMilliseconds;        
        Debug.Log(just(tasks) + ": " + (w1.ElapsedMilliseconds - s1));        
    }

    public int[][] generateTask(int caseNo = 0)
    {
        switch (caseNo)
        {
            case 0:
                return new int[][] { new int[] { 1, 2, 3 }, new int[1], new int[] { 10, 10 } };
            case 1:
                return new int[][] { new int[] { 10, 10, 3 }, new int[1], new int[] { 10, 10 } };
            case 2:
                return new int[][] { new int[] { 1, 1, 1, 1, 1 }, new int[] { 8, 8, 8, 8, 8 } };
            case 3:
                int[][] result = new int[5000][];
                for (int i = 0; i < 5000; i++)
                {
                    result[i] = new int[1];
                    result[i][0] = Mathf.RoundToInt(Random.Range(0, 9));
                }
                return result;
        }
        return new int[][] { new int[1] };
    }

    /// <summary>
    /// For each CPU count, every task first lets one time unit pass on every state, then branches
    /// the task onto each CPU. The count succeeds if some state survives all tasks. A count is
    /// tried only after the previous one emptied stateList, so each starts from one all-idle state.
    /// </summary>
    public int just(int[][] tasks)
    {
        HashSet<StateInfo> stateList = new HashSet<StateInfo>();
        HashSet<StateInfo> nextStateList = new HashSet<StateInfo>();

        for (int cpuNo = 1; cpuNo <= 5; cpuNo++)
        {
            stateList.Add(new StateInfo(cpuNo));
            for (int j = 0; j < tasks.Length; j++)
            {
                if (stateList.Count == 0)
                {
                    break;
                }
                for (int k = 0; k < tasks[j].Length; k++)
                {
                    foreach (StateInfo state in stateList)
                    {
                        state.descrease();                        
                        ICollection<StateInfo> tempList = state.generateNewState(tasks[j][k]);                        
                        foreach (StateInfo item in tempList)
                        {                            
                            // The hash must be set before the state enters nextStateList, which
                            // hashes on insertion.
                            item.calculcateHashCode();
                            nextStateList.Add(item);
                        }
                    }
                    stateList = nextStateList;
                    nextStateList = new HashSet<StateInfo>();
                    // No surviving state means this CPU count has failed; the following group
                    // check then ends the group loop too.
                    if (stateList.Count == 0)
                    {
                        break;
                    }
                }
            }
            if (stateList.Count != 0)
            {
                return cpuNo;
            }
        }
        return -1;
    }
}
