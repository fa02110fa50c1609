/*
 * Static helpers for tracking managed-heap growth with GC.GetTotalMemory(false) against a stored
 * baseline t and a running total sum. Reset sets the baseline and can clear the sum. The check
 * methods compare the current heap with the baseline and act only when growth reaches cutoff
 * bytes. In that case, Check logs the growth, CheckSum adds it to sum and logs the total in
 * megabytes of 1,000,000 bytes, and CheckSumWOLog only adds it. Then they re-read the baseline.
 * Below the cutoff, including shrinkage, the baseline is kept, so small growth accumulates until a
 * later call. t starts at 0, so call Reset first.
 */
using System;
using UnityEngine;

public class StudioMemoryWatch
{
    static Int64 t = 0;
    static Int64 sum = 0;
    public StudioMemoryWatch()
    {
    }

    public static void Reset(bool isResetSum = false)
    {
        t = GC.GetTotalMemory(false);
        if (isResetSum)
        {
            sum = 0;
        }
    }
    public static void Check(String msg = null, Int64 cutoff = 1000)
    {
        var tt = GC.GetTotalMemory(false);
        var diff = tt - t;
        if (diff < cutoff)
        {
            return;
        }
        if (msg != null)
        {
            Debug.Log(msg + ": " + diff + " (" + tt + ")");
        }
        else
        {
            Debug.Log(diff + " (" + tt + ")");
        }
        // The heap is read again after logging, so the log call's own allocations are left out of
        // the next measurement.
        t = GC.GetTotalMemory(false);
    }
    public static void CheckSum(String msg = null, Int64 cutoff = 1000)
    {
        var tt = GC.GetTotalMemory(false);
        var diff = tt - t;
        if (diff < cutoff)
        {
            return;
        }
        sum += diff;
        if (msg != null)
        {
            // For example, a sum of 2,500,000 bytes logs "2.5MB".
            Debug.Log(msg + ": " + (sum/1000000f) + "MB");
        }
        else
        {
            Debug.Log((sum / 1000000f) + "MB");
        }
        t = GC.GetTotalMemory(false);
    }
    public static void CheckSumWOLog(Int64 cutoff = 1000)
    {
        var tt = GC.GetTotalMemory(false);
        var diff = tt - t;
        if (diff < cutoff)
        {
            return;
        }
        sum += diff;
        t = GC.GetTotalMemory(false);
    }
    public static void LogSum(String msg = null)
    {
        if (msg != null)
        {
            Debug.Log(msg + ": " + (sum / 1000000f) + "MB");
        }
        else
        {
            Debug.Log((sum / 1000000f) + "MB");
        }
    }
}
