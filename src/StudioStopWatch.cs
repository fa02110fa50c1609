/*
 * Keeps 1024 timing slots, indexed 0 to 1023, against one Stopwatch started when the class loads,
 * and logs elapsed milliseconds with Debug.Log. Reset marks a slot's start. Check logs the time
 * since then and restarts it. The CheckSum methods add intervals into a per-slot total, and
 * ShowCheckSum logs the totals and clears them.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class StudioStopWatch {
    static Stopwatch sw = Stopwatch.StartNew();
    static long[] t = new long[1024];
    static long[] sum = new long[1024];
    static long[] cnt = new long[1024];

    public static void Reset(int index = 0, bool resetSum = false){
        t[index] = sw.ElapsedMilliseconds;
        if(resetSum){
            sum[index] = 0;
            cnt[index] = 0;
        }
    }

    public static void Check(int index = 0, string msg = null, long threshold = 0){
        long elapsed = sw.ElapsedMilliseconds - t[index];
        // An interval under threshold is neither logged nor restarted, so it keeps growing. With
        // threshold 10, a call at 4 ms returns and a call at 12 ms logs 12.
        if(elapsed < threshold) return;
        if(msg != null){
            Debug.Log(msg + ": " + elapsed + " ms");
        }else{
            Debug.Log(index + ": " + elapsed + " ms");
        }
        t[index] = sw.ElapsedMilliseconds;
    }

    public static void CheckSum(int index = 0, string msg = null, long threshold = 0){
        long elapsed = sw.ElapsedMilliseconds - t[index];
        if(elapsed < threshold) return;
        sum[index] += elapsed;
        if(msg != null){
            Debug.Log(msg + ": " + sum[index] + " ms");
        }else{
            Debug.Log(index + ": " + sum[index] + " ms");
        }
        t[index] = sw.ElapsedMilliseconds;
    }

    public static void CheckSum_Silent(int index = 0, long threshold = 0){
        long elapsed = sw.ElapsedMilliseconds - t[index];
        if(elapsed < threshold) return;
        sum[index] += elapsed;
        t[index] = sw.ElapsedMilliseconds;
        // Only this method counts calls, so the count ShowCheckSum shows covers silent sums only.
        cnt[index]++;
    }

    public static void ShowCheckSum(int index = 0, string msg = null, long threshold = 0){
        // A negative index reports every slot, then resets each one with its total.
        int from = index < 0 ? 0 : index;
        int to = index < 0 ? 1023 : index;
        for(int i = from; i<=to; i++){
            if(sum[i] < threshold) continue;
            if(msg != null){
                Debug.Log(msg + ": " + sum[i] + " ms(" + cnt[i] + ")");
            }else{
                Debug.Log(i + ": " + sum[i] + " ms(" + cnt[i] + ")");
            }
            Reset(i, true);
        }
    }
}
