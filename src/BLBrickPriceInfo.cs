/*
 * Stores sold and in-stock prices for new and used condition, picks one by the stock flag, and
 * counts itself stale after one day.
 */
using UnityEngine;
using System;

public class BLBrickPriceInfo
{
    public double newSold { get; set; }
    public double newStock { get; set; }
    public double usedSold { get; set; }
    public double usedStock { get; set; }
    public String currency { get; set; }
    public DateTime lastUpdatedTime { get; set; }

    public double getPrice(bool inStock)
    {
        if (inStock)
        {
            // A negative new price falls back to used: newStock -1 and usedStock 2.5 return 2.5.
            if (newStock < 0)
                return usedStock;
            return newStock;                

        }
        else
        {
            if (newSold < 0)
                return usedSold;
            return newSold;
        }
    }

    public bool IsNeedUpdate
    {
        get
        {
            // Price data expires much sooner than the six-day brick metadata.
            if ((DateTime.Now - lastUpdatedTime).TotalDays > 1)
            {
                return true;
            }
            return false;
        }
    }
}
