using Xunit;

// The program keeps its state in singletons (Preferences, BelleMex, the managers), as in the
// engine: tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestWindows
{
	// Closes the windows other tests left open (or opened late, from their loader threads), which
	// filter the clicks by their tags, before a test that clicks.
	public static void CloseAll()
	{
		foreach (UnityEngine.GameObject go in UnityEngine.Object.FindObjectsOfType<UnityEngine.GameObject>())
			if (go != null && go.tag != "Untagged") UnityEngine.Object.DestroyImmediate(go);
		UICamera.filterEventNotifyByTag.Clear();
	}
}
