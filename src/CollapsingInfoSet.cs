/*
 * Records which ICollapsable items are expanded and keeps a nested set per item, forming a tree.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollapsingInfoSet
{
    public HashSet<ICollapsable> ExpandingSet = new HashSet<ICollapsable>();
    public Dictionary<ICollapsable, CollapsingInfoSet> nextInfoSet = new Dictionary<ICollapsable, CollapsingInfoSet>();

    public void clear()
    {
        // Only this level's collections are cleared. Nested sets that are still referenced
        // elsewhere keep their contents.
        ExpandingSet.Clear();
        nextInfoSet.Clear();
    }
}
