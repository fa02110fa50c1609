using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

// Issue 92: a size guide added to a page (Insert > Size Guide) is drawn by the slot's item prefab.
public class InstructionGuideTests
{
	[Fact]
	public void InsertedSizeGuideDrawsItsPartsWithTheirLengthMarkers()
	{
		string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(dir);
		string path = Path.Combine(dir, "guide.ldr");
		File.WriteAllText(path, "0 Guide\r\n0 Name: guide.ldr\r\n0 Author: tester\r\n1 4 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\r\n0 STEP\r\n");
		ModelLibrary.Instance.clearSubModelLibrary();
		LDrawFile file = null;
		LDrawFileLoader loader = new LDrawFileLoader();
		loader.set(path, f => file = f);
		loader.doWork();

		Ins_SizeGuideItemData data = new Ins_SizeGuideItemData(new List<LDrawPart> { file.SubModels[0].SubLDrawPartsList[0] });
		Ins_PageDesign_SlotItem slot = Resources.Load<GameObject>("InstructionMaker/SlotItem").GetComponent<Ins_PageDesign_SlotItem>();
		GameObject go = Object.Instantiate(slot.SizeGuideItemPrefab);
		try
		{
			Ins_PageDesign_SizeGuideItem item = go.GetComponent<Ins_PageDesign_SizeGuideItem>();
			// As the export draws it: no page view to select in; the style is the document's.
			item.IsForRendering = true;
			new Ins_SlotItemData(data).ParentInsData = new Ins_InsData();
			item.ItemMeta = new Ins_PageDesign_SizeGuideItemMeta(data);
			PlayerLoopHost.RunFrame();
			PlayerLoopHost.RunFrame();

			Assert.Equal(1, item.m_Container.transform.childCount);
			Transform part = item.m_Container.transform.GetChild(0);
			Assert.False(string.IsNullOrEmpty(part.Find("LengthIndicator/Label").GetComponent<UILabel>().text));
			// The layout after the markers has run: the guide has its place on the page.
			Assert.True(data.ContentRect.width > 0);
		}
		finally { Object.DestroyImmediate(go); }
	}
}
