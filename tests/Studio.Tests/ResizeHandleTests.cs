using System;
using UnityEngine;
using Xunit;
using static EmptyModelScene;

// The resize handles of the builder's scene (start/Program.cs, src/Resources/Prefabs.txt), dragged
// as a user drags them: the recent parts panel, the model info window, the mosaic's crop rectangle
// and the building palette.
public class ResizeHandleTests : IClassFixture<EmptyModelScene>
{
	static void DragBy(GameObject handle, float x, float y)
	{
		UICamera.Press(handle);
		UICamera.Drag(new Vector2(x, y));
		Frames(1);
		UICamera.Release(handle);
		Frames(2);
	}

	// The panel grows by the corner's drag and then snaps to whole 80 pixel cells: 100x222 (one by
	// two cells) dragged by 120, -80 holds two by three, 182x302; the size is kept on closing.
	[Fact]
	public void DraggingTheRecentPanelsCornerSnapsItToWholeCells()
	{
		In(() => {
			RecentWidgetConfig config = Preferences.Instance.RecentWidgetConfig;
			config.Width = 100;
			config.Height = 222;
			RecentWidget recent = RecentWidget.Instance();
			Frames(3);
			DragBy(recent.transform.Find("resizeCorner").gameObject, 120, -80);
			recent.Close();
			Frames(2);
			Assert.Equal(182, Preferences.Instance.RecentWidgetConfig.Width);
			Assert.Equal(302, Preferences.Instance.RecentWidgetConfig.Height);
		});
	}

	// The window grows from its top left corner, at most to the screen's right and bottom edges.
	[Fact]
	public void DraggingTheModelInfoCornerGrowsTheWindowUpToTheScreensEdge()
	{
		In(() => {
			ModelInfoWindow.Instantiate();
			Frames(3);
			GameObject window = GameObject.Find("ModelInfoWindow(Clone)");
			UIWidget widget = window.GetComponent<UIWidget>();
			GameObject corner = window.transform.Find("ResizeCorner").gameObject;
			DragBy(corner, 100, -50);
			Assert.Equal(new Vector2(200, 150), new Vector2(widget.width, widget.height));
			DragBy(corner, 5000, -5000);
			Vector3[] c = widget.localCorners;
			Vector3 bottomRight = window.transform.localPosition + c[3];
			window.GetComponent<ModelInfoWindow>().Close();
			Frames(1);
			Assert.Equal(new Vector2(Screen.width / 2, -Screen.height / 2), new Vector2(bottomRight.x, bottomRight.y));
		});
	}

	// The crop rectangle's corner handle makes it smaller, keeping its ratio and its top left
	// corner, and the mosaic's settings take the new rectangle. (The window's own start waits for
	// the parts' prices from the catalogue, so it is kept from starting here.)
	[Fact]
	public void DraggingTheCropRectanglesCornerResizesTheCrop()
	{
		In(() => {
			GameObject window = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Mosaic/MosaicWindow"));
			window.GetComponent<MosaicWindow>().enabled = false;
			window.transform.SetParent(GameObject.Find("PanelForOverlayDepth1").transform);
			window.transform.localScale = Vector3.one;
			Frames(2);
			MosaicConfig config = new MosaicConfig();
			config.IsCrop = true;
			config.CropRect = new Vector4(0, 0, 390, 390);
			Mosaic_CropRect crop = Mosaic_CropRect.Current;
			crop.gameObject.SetActive(true);
			crop.UpdatePositionAndSize(config);
			Frames(1);
			DragBy(crop.m_EventListener_ScaleRB.gameObject, -20, 10);
			crop.ExtractPositionAndSize(config);
			UnityEngine.Object.Destroy(window);
			Frames(1);
			Assert.Equal(new Vector4(-10, 10, 370, 370), config.CropRect);
		});
	}

	// The palette's bar, dragged to the right, widens the palette and the width the layout keeps,
	// up to 70% of the screen.
	[Fact]
	public void DraggingThePalettesBarWidensItUpToItsLimit()
	{
		In(() => {
			int before = Preferences.Instance.LayoutInfo.LeftWidth;
			GameObject bar = BuildingPalettePanel.Current.transform.Find("resizeBar").gameObject;
			DragBy(bar, 60, 0);
			int after = Preferences.Instance.LayoutInfo.LeftWidth;
			DragBy(bar, 5000, 0);
			int widest = Preferences.Instance.LayoutInfo.LeftWidth;
			DragBy(bar, before - widest, 0);
			Assert.Equal(before + 60, after);
			Assert.Equal((int)(Screen.width * 0.7f), widest);
		});
	}
}
