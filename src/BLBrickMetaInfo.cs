/*
 * Holds a brick's available colors, weight and dimensions, counts the data as stale after six
 * days, and turns the color list into JSON.
 */
using UnityEngine;
using System;
using LitJson;


public class BLBrickMetaInfo
{
	public System.Collections.Generic.List<BLBrickColorInfo> AvailableColors {get; set; }
	public String Weight {get; set;}
	public String DimX {get; set;}
	public String DimY {get; set;}
	public String DimZ {get; set;}
    public DateTime LastUpdatedTime { get; set; }

    public bool IsNeedToUpdate
    {
        get
        {
            // Stale means more than six days old; an unset LastUpdatedTime defaults to the minimum
            // date, so this returns true.
            if ((DateTime.Now - LastUpdatedTime).TotalDays > 6)
            {
                return true;
            }
            return false;
        }
    }
    public String write()
	{
		// Null colors give an empty string rather than JSON.
		if(AvailableColors != null) {
            return JsonMapper.ToJson(AvailableColors);
        }
        return string.Empty;
	}
}
