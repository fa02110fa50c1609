/*
 * Builds the submenu of palettes that the current selection can be added to, on the
 * SBMenuItem_Style4 beside this component. Submodel palettes come first, but only when every
 * selected part belongs to a user-level submodel. Ordinary palettes follow, then a fixed "New
 * Palette..." entry, and init is called once the list is complete.
 */
using UnityEngine;
using System.Collections.Generic;

public class AddToFolderWithCurrentBucket : MonoBehaviour {
	
	public AddToFolderWithCurrentBucket ()
	{
	}

	// Use this for initialization
	void Start () {
		 
		SBMenuItem_Style4 item = GetComponent<SBMenuItem_Style4>();
		SBMenuItemInfo subItem;
	
		
		// Stays true for an empty selection, because the loop below never runs, so submodel
		// palettes are still offered.
		bool isAllUserSubmodel	= true;
		
		List<LDrawPart> l	= SelectionManager.Instance.SelectingList;
		
		
		foreach(LDrawPart part in l)
		{
		 
			if(!part.Model.IsUserLevelSubModel)
			{
					isAllUserSubmodel	= false;	
				break;
			}
			
		}
		
		
		
		
		
		
		int num		= 0;
		
		if(isAllUserSubmodel)
		{
				foreach(Bucket bucket in BucketLibrary.Instance.Palettes)
				{
					if(bucket == BucketLibrary.Instance.MasterPalette)			continue;
					if(bucket == BucketLibrary.Instance.Recent)					continue;
					if(bucket == BucketLibrary.Instance.NewParts)				continue;
					if(bucket.IsCategory)										continue;
					if(bucket.IsAContestPalette)								continue;
					if(!bucket.IsASubmodelPalette)								continue;
											
		
					// Filters skip the master, recent and new-parts buckets, categories and
					// contest palettes, keeping only submodel palettes.
					subItem		= new SBMenuItemInfo(bucket.BucketName, false, false);
					item.subItems.Add(subItem);
					
					++num;
				}
				
				if(num > 0)
				{
					// An empty-named item with the second flag set, added only when at least one
					// palette was listed above.
					subItem		= new SBMenuItemInfo(string.Empty, true, false);
					item.subItems.Add(subItem);
				}
		}
		
		
		
		num		= 0;
		

				foreach(Bucket bucket in BucketLibrary.Instance.Palettes)
				{
		
					if(bucket == BucketLibrary.Instance.MasterPalette)			continue;
					if(bucket == BucketLibrary.Instance.Recent)					continue;
					if(bucket == BucketLibrary.Instance.NewParts)				continue;
					if(bucket.IsCategory)										continue;
					if(bucket.IsAContestPalette)								continue;
					// Same filters as the first loop with the last test inverted, so each eligible
					// palette falls in exactly one group.
					if(bucket.IsASubmodelPalette)								continue;
											
		
					subItem		= new SBMenuItemInfo(bucket.BucketName, false, false);
					item.subItems.Add(subItem);
					
					++num;
				}
				
				if(num > 0)
				{
					subItem		= new SBMenuItemInfo(string.Empty, true, false);
					item.subItems.Add(subItem);
				}

				subItem = new SBMenuItemInfo("New Palette...", false, true);
				subItem.Value = "New Palette...";
				item.subItems.Add(subItem);
				
				
        		
		
		
		item.init();
	}
	

}
