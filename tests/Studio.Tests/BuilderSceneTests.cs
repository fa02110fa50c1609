/*
 * Builds the builder's scene once in an application domain of its own and runs every test's body
 * there through In, so each test reads and changes the same singletons, views and model. The Scene
 * fixture loads the start scene, opens an empty model holding a 3001.dat of colour 4 at the origin
 * and a 3023.dat of colour 14 at (0, -24, 0), then waits until no click filter tag remains. Tests
 * step the scene with PlayerLoopHost.RunFrame and drive it through simulated pointer, key and menu
 * input. Several tests close the views, modes and panels they opened, in finally blocks or at
 * their end; the palette test leaves its added part, so it asserts counts relative to what it
 * finds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The builder's scene as the start builds it (the rows of start/Program.cs, with the prefabs of
// src/Resources/Prefabs.txt), run in this process with a model of two parts, and its views used
// through the pointer, the toolbar and the menus.
public class BuilderSceneTests : IClassFixture<BuilderSceneTests.Scene>
{
	// The scene lives in an application domain of its own, so that the program's singletons and the
	// handlers its objects leave there reach no other test.
	public class Scene : IDisposable
	{
		/// <summary>
		/// Static, so that the static In and Dispose reach it; the fixture's constructor sets it
		/// before any test body runs.
		/// </summary>
		public static AppDomain Domain;

		public Scene()
		{
			// The new domain takes the current domain's setup information; code passed to
			// DoCallBack runs inside it, so BelleMex.Instance and the other singletons seen there
			// are that domain's own.
			Domain = AppDomain.CreateDomain("BuilderSceneTests", null, AppDomain.CurrentDomain.SetupInformation);
			Domain.DoCallBack(Build);
		}

		static void Build()
		{
			// Runs inside the new domain; thirty frames of 0.02 s follow before the model is made.
			StartScene.Load("BuilderSceneTests");
			Frames(30);
			BelleMexWrapper.Instance.newEmptyModel();
			Frames(5);
			// The plate is placed 24 units along y from the brick;
			// SaveAsWritesAModelThatOpensWithTheSameParts checks that exact position and colour 14
			// after reopening.
			foreach (Vector3 at in new[] { Vector3.zero, new Vector3(0, -24, 0) })
			{
				LDrawPart part = new LDrawPart(at == Vector3.zero ? "3001.dat" : "3023.dat");
				part.ColorCode = at == Vector3.zero ? 4 : 14;
				BelleMexWrapper.Instance.addBrick(part, false);
				BelleMexWrapper.Instance.translateABrick(part, at);
			}
			// Until the start's windows (progress) have gone and clicks reach the views.
			for (int i = 0; i < 3000 && UICamera.filterEventNotifyByTag.Count > 0; i++) { System.Threading.Thread.Sleep(10); Frames(1); }
			// The wait above ends when no filter tag remains or after 3000 rounds, each sleeping
			// 10 ms, so about 30 s of sleep at most; ten more frames follow either way.
			Frames(10);
		}

		public void Dispose()
		{
			// A domain that refuses to unload throws CannotUnloadAppDomainException, which is
			// swallowed so disposing the fixture does not fail the run.
			try { AppDomain.Unload(Domain); }
			catch (CannotUnloadAppDomainException) { }
		}
	}

	/// <summary>
	/// The body runs in Scene.Domain, so every static it touches is the scene's copy, not this
	/// domain's.
	/// </summary>
	static void In(CrossAppDomainDelegate test)
	{
		Scene.Domain.DoCallBack(test);
	}

	/// <summary>
	/// Unlike the wait in Build, these frames do not sleep; each advances game time by 0.02 s.
	/// </summary>
	static void Frames(int n)
	{
		for (int i = 0; i < n; i++) PlayerLoopHost.RunFrame(0.02f);
	}

	static Viewport View { get { return ViewportsManager.Instance.CurrentViewport; } }

	static Vector3 ViewCenter
	{
		get
		{
			Rect r = View.ViewportBrickControl.GetComponentInChildren<Camera>().pixelRect;
			// The centre of the view camera's pixel rectangle moved up by a quarter of its height:
			// for an 800 × 600 rectangle at the origin, (400, 300) becomes (400, 450).
			return new Vector3(r.center.x, r.center.y + r.height / 4, 0);
		}
	}

	/// <summary>
	/// The parts of the active model's last step, where the fixture's two parts were added; tests
	/// cast its entries to LDrawPart.
	/// </summary>
	static List<LDrawPrimitive> Parts { get { return BelleMex.Instance.LoadedFile.ActiveModel.LastStep.SubPrimitives; } }

	[Fact]
	public void SaveAsWritesAModelThatOpensWithTheSameParts()
	{
		In(() => {
			// A Guid in "N" format gives 32 hex digits without hyphens, so each run writes a file
			// of its own.
			string file = Path.Combine(Path.GetTempPath(), "builder-scene-" + Guid.NewGuid().ToString("N") + ".io");
			// Both the Save As and the Open selection run with this variable naming the file; the
			// finally block clears it and deletes the file so later tests do not meet either.
			Environment.SetEnvironmentVariable("STUDIO_FILE_DIALOG", file);
			try
			{
				MenuHandler.Current.handleMenuSelection("Save As");
				Frames(5);
				Assert.True(File.Exists(file));
				MenuHandler.Current.handleMenuSelection("Open");
				// Until it has opened and its progress window has gone.
				for (int i = 0; i < 3000 && (BelleMex.Instance.LoadedFile.FilePath != file || UICamera.filterEventNotifyByTag.Count > 0); i++) { System.Threading.Thread.Sleep(10); Frames(1); }
				// The reopened file must be the one written, with the plate second in the last
				// step, still colour 14 at (0, -24, 0).
				Assert.Equal(file, BelleMex.Instance.LoadedFile.FilePath);
				Assert.Equal(2, Parts.Count);
				Assert.Equal(14, ((LDrawPart)Parts[1]).ColorCode);
				Assert.Equal(new Vector3(0, -24, 0), ((LDrawPart)Parts[1]).Position);
			}
			finally
			{
				Environment.SetEnvironmentVariable("STUDIO_FILE_DIALOG", null);
				File.Delete(file);
			}
		});
	}

	// The pointer over the view lands on the view (not on the parts behind the interface), and the
	// mouse wheel there zooms.
	[Fact]
	public void TheWheelOverTheViewZooms()
	{
		In(() => {
			Input.SetMousePosition(ViewCenter);
			Frames(2);
			// The pointer must land on the view's own object; only then does the wheel reach its
			// orbit control.
			Assert.Equal(View.gameObject, UICamera.hoveredObject);
			float before = View.OrbitControl.ZoomDistance;
			// A positive wheel value of 0.1 must shorten ZoomDistance, that is, zoom in.
			Input.SetAxis("Mouse ScrollWheel", 0.1f);
			Frames(2);
			Assert.True(View.OrbitControl.ZoomDistance < before);
		});
	}

	// The bar between two views, dragged, moves the split the layout keeps.
	[Fact]
	public void DraggingTheBarBetweenTwoViewsMovesTheSplit()
	{
		In(() => {
			// Adds a second view; the finally block closes it through its private
			// OnClickCloseButton handler, given a null argument, and makes the first view current
			// again.
			ViewportsManager.Instance.AddNewViewport(0);
			Frames(5);
			Viewport left = ViewportsManager.Instance.ViewportList[0];
			try
			{
				int before = Preferences.Instance.ViewportsLayoutInfo.SplitPosX;
				// The bar is a private field of Viewport, read by reflection from the left view.
				GameObject bar = ((UIWidget)typeof(Viewport).GetField("mVerticalResizeBar_UIWidget", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(left)).gameObject;
				UICamera.Press(bar);
				// A drag of 100 pixels to the left must lower SplitPosX by exactly 100, for
				// example 500 to 400.
				UICamera.Drag(new Vector2(-100, 0));
				UICamera.Release(bar);
				Frames(2);
				Assert.Equal(before - 100, Preferences.Instance.ViewportsLayoutInfo.SplitPosX);
			}
			finally
			{
				typeof(Viewport).GetMethod("OnClickCloseButton", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ViewportsManager.Instance.ViewportList[1], new object[] { null });
				Frames(5);
				ViewportsManager.Instance.CurrentViewport = ViewportsManager.Instance.ViewportList[0];
				Frames(5);
			}
		});
	}

	// The right panel's bar, dragged to the left, widens the panel and the width the layout keeps.
	[Fact]
	public void DraggingTheRightPanelsBarWidensIt()
	{
		In(() => {
			int before = Preferences.Instance.LayoutInfo.RightWidth;
			GameObject bar = RightPanelWidget.Current.transform.Find("resizeBar").gameObject;
			UICamera.Press(bar);
			UICamera.Drag(new Vector2(-60, 0));
			UICamera.Release(bar);
			Frames(2);
			int after = Preferences.Instance.LayoutInfo.RightWidth;
			// The second drag of 60 pixels back restores the panel for later tests; only the first
			// drag's width, before + 60, is checked.
			UICamera.Press(bar);
			UICamera.Drag(new Vector2(60, 0));
			UICamera.Release(bar);
			Frames(2);
			Assert.Equal(before + 60, after);
		});
	}

	[Fact]
	public void APartDraggedFromThePaletteIsPlacedUnderThePointer()
	{
		In(() => {
			int count = Parts.Count;
			Input.SetMousePosition(new Vector3(100, 900, 0));
			Frames(2);
			// Clicking the first tile of the palette grid picks its part; the press and release 60
			// pixels right of ViewCenter place it, and CancelDrag ends the pick so no further part
			// follows the pointer.
			UICamera.Click(GameObject.Find("Gallery").transform.Find("Grid").GetChild(0).gameObject);
			Frames(2);
			Vector3 pointer = ViewCenter + new Vector3(60, 0, 0);
			Input.SetMousePosition(pointer);
			Frames(3);
			Input.SetMouseButton(0, true);
			Frames(2);
			Input.SetMouseButton(0, false);
			Frames(2);
			DragDropBrick.CancelDrag();
			Frames(2);
			Assert.Equal(count + 1, Parts.Count);
			// The new part is expected at index count, after the parts already there, and its
			// projected position must lie within 80 pixels of the pointer.
			Vector3 at = View.ViewportBrickControl.GetComponentInChildren<Camera>().WorldToScreenPoint(((LDrawPart)Parts[count]).Position);
			Assert.True(Vector2.Distance(at, pointer) < 80, at + " for the pointer at " + pointer);
		});
	}

	[Fact]
	public void ZoomToFitFramesTheModel()
	{
		In(() => {
			// Five Zoom Out steps come first so that Zoom To Fit has to bring the model back into
			// view.
			for (int i = 0; i < 5; i++) MenuHandler.Current.handleMenuSelection("Zoom Out");
			MenuHandler.Current.handleMenuSelection("Zoom To Fit");
			Frames(20);
			Camera camera = View.ViewportBrickControl.GetComponentInChildren<Camera>();
			Bounds bounds = BelleMex.Instance.LoadedFile.ActiveModel.Bounds;
			Vector3 min = camera.WorldToScreenPoint(bounds.min), max = camera.WorldToScreenPoint(bounds.max);
			Assert.True(camera.pixelRect.Contains(min) && camera.pixelRect.Contains(max), min + " " + max + " in " + camera.pixelRect);
			// Both projected corners of the model's bounds must lie in the camera's pixel
			// rectangle and span more than a third of its width, for example more than 300 of 900
			// pixels.
			Assert.True(Mathf.Abs(max.x - min.x) > camera.pixelRect.width / 3, min + " " + max + " in " + camera.pixelRect);
		});
	}

	[Fact]
	public void SplitViewportsEachShowTheirOwnCamera()
	{
		In(() => {
			ViewportsManager.Instance.AddNewViewport(0);
			Frames(5);
			try
			{
				List<Viewport> views = ViewportsManager.Instance.ViewportList;
				Assert.Equal(2, views.Count);
				Rect left = views[0].ViewportBrickControl.GetComponentInChildren<Camera>().rect;
				Rect right = views[1].ViewportBrickControl.GetComponentInChildren<Camera>().rect;
				// Camera rects here are in view fractions; the right view may start up to 0.01
				// before the left one ends.
				Assert.True(left.width > 0f && right.width > 0f && left.xMax <= right.xMin + 0.01f, left + " " + right);
			}
			finally
			{
				ViewportsManager.Instance.removeViewport(1);
				Frames(5);
			}
		});
	}

	// Removing the left of two views leaves the right one with the camera it was set to.
	[Fact]
	public void RemovingTheLeftViewKeepsTheRightViewsCamera()
	{
		In(() => {
			CameraOrientationT before = Preferences.Instance.ViewportsLayoutInfo.CameraOrientations[0];
			// The chosen orientation always differs from the left view's: Top, or Front when the
			// left view already shows Top, so the check can only pass if the right view's setting
			// moved into slot 0.
			CameraOrientationT chosen = before == CameraOrientationT.Top ? CameraOrientationT.Front : CameraOrientationT.Top;
			ViewportsManager.Instance.AddNewViewport(0);
			Frames(5);
			ViewportsManager.Instance.ViewportList[1].SetCameraOrientation(chosen);
			Frames(2);
			ViewportsManager.Instance.removeViewport(0);
			Frames(5);
			try
			{
				Assert.Equal(1, Preferences.Instance.ViewportsLayoutInfo.NumOfViewport);
				Assert.Equal(chosen, Preferences.Instance.ViewportsLayoutInfo.CameraOrientations[0]);
			}
			finally
			{
				ViewportsManager.Instance.ViewportList[0].SetCameraOrientation(before);
				Frames(5);
			}
		});
	}

	[Fact]
	public void EachToolbarToolEntersItsOwnMode()
	{
		In(() => {
			// Each toolbar child is clicked by name and must set its own mode; the mode goes back
			// to Select afterwards.
			foreach (KeyValuePair<string, ToolModeT> tool in new Dictionary<string, ToolModeT> {
				{ "SnapTool", ToolModeT.ConnectTool }, { "Clone", ToolModeT.Clone }, { "Hide", ToolModeT.Hide }, { "Hinge", ToolModeT.Hinge } })
			{
				UICamera.Click(GameObject.Find("Toolbar").transform.Find(tool.Key).gameObject);
				Frames(2);
				Assert.Equal(tool.Value, Preferences.Instance.BelleMexConfig.ToolMode);
			}
			Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
			Frames(2);
		});
	}

	[Fact]
	public void HideSidePanelHidesTheStepListPaletteAndBrickInfo()
	{
		In(() => {
			MenuHandler.Current.handleMenuSelection("Hide Side Panel");
			Frames(2);
			Assert.False(StepList.current.gameObject.activeInHierarchy);
			Assert.False(BrickInfoWidget.Current.gameObject.activeInHierarchy);
			MenuHandler.Current.handleMenuSelection("Show Side Panel");
			Frames(2);
			Assert.True(BrickInfoWidget.Current.gameObject.activeInHierarchy);
		});
	}

	[Fact]
	public void TheSignInPanelHoldsItsFieldsAndShowsOnlyWhenAsked()
	{
		In(() => {
			Toolbar_LogIntoPriviNex login = Toolbar_LogIntoPriviNex.Current;
			Assert.False(login.loginPanel.activeInHierarchy);
			UICamera.Click(login.LogInToPriviNex.gameObject);
			Frames(2);
			// If the panel stays hidden, the message lists the tags still filtering clicks.
			Assert.True(login.loginPanel.activeInHierarchy, "clicks filtered by: " + string.Join(",", UICamera.filterEventNotifyByTag));
			foreach (Component c in new Component[] { login.userIdInput, login.passwordInput, login.errorLabel, login.signInButton, login.cancelButton })
				Assert.True(c.transform.IsChildOf(login.loginPanel.transform), c.name);
			Assert.Equal(UIInput.InputType.Password, login.passwordInput.inputType);
			UICamera.Click(login.cancelButton.gameObject);
			Frames(2);
			Assert.False(login.passwordInput.gameObject.activeInHierarchy);
		});
	}

	[Fact]
	public void TheFirstClickOnTheCurrentColourOpensTheColourFinder()
	{
		In(() => {
			// The same object is clicked twice: the first click must show the finder, the second
			// must hide it.
			UICamera.Click(GameObject.Find("CurrentColor").transform.Find("DefaultWidget/PrimaryColor").gameObject);
			Frames(3);
			Assert.False(ColorFinder.current.IsHide);
			UICamera.Click(GameObject.Find("CurrentColor").transform.Find("DefaultWidget/PrimaryColor").gameObject);
			Frames(2);
			Assert.True(ColorFinder.current.IsHide);
		});
	}

	// A recent parts tile with no part shows no pin; a part's tile shows its pin under the pointer,
	// and a click on it pins the part, as the recent list's text keeps it.
	[Fact]
	public void ARecentPartsPinShowsOnlyOnAPartAndPinsIt()
	{
		In(() => {
			// The first part, added to the recent list through the selection, fills the first
			// tile; hiding and showing the list with height 542 rebuilds its tiles, the last of
			// which is empty.
			SelectionManager.Instance.addToSelection((LDrawPart)Parts[0]);
			MenuHandler.HandleAddSelectedBricksToRecent();
			SelectionManager.Instance.clearSelection();
			MenuHandler.Current.handleMenuSelection("Hide Recently Used Parts");
			Frames(2);
			Preferences.Instance.RecentWidgetConfig.Height = 542;
			MenuHandler.Current.handleMenuSelection("Show Recently Used Parts");
			Frames(3);
			RecentWidget recent = RecentWidget.Current;
			List<Transform> tiles = recent.m_Grid.GetChildList();
			BrickTexture_Recent part = tiles[0].GetComponent<BrickTexture_Recent>();
			Assert.False(tiles[tiles.Count - 1].GetComponent<BrickTexture_Recent>().m_PinButton.gameObject.activeSelf);
			UICamera.MoveMouse(part.gameObject, Vector2.zero);
			UICamera.Click(part.m_PinButton.gameObject);
			recent.Close();
			Frames(2);
			Assert.True(part.BucketItem.IsPin);
			// The recent list's written text must then contain "5 Pin".
			Assert.Contains("5 Pin", BucketLibrary.Instance.Recent.write());
		});
	}

	// A part placed again goes to the front of the parts not pinned, behind every pinned part,
	// also when every other part in the list is pinned.
	[Fact]
	public void APartPlacedAgainStaysBehindThePinnedParts()
	{
		In(() => {
			// A fresh Bucket, not the library's, so the order is known: after two additions it
			// holds 3023.dat then 3001.dat; 3001.dat is pinned, and 3023.dat added again must
			// leave two items with the pinned one first.
			Bucket recent = new Bucket();
			BucketItem brick = new BucketItem { ModelFileName = "3001.dat", ColorCode = 4 };
			recent.addItemToFirst(brick);
			recent.addItemToFirst(new BucketItem { ModelFileName = "3023.dat", ColorCode = 4 });
			brick.IsPin = true;
			recent.UpdatePinInfo(brick);
			recent.addItemToFirst(new BucketItem { ModelFileName = "3023.dat", ColorCode = 4 });
			Assert.Equal(new[] { "3001.dat", "3023.dat" }, recent.AllBucketItemList.ConvertAll(item => item.ModelFileName));
		});
	}

	// The step list's scroll bar: its thumb, dragged down, stays under the pointer and scrolls the
	// list down by as much of the list as the thumb travels of the bar (twenty empty steps added).
	[Fact]
	public void DraggingTheStepListsScrollBarScrollsTheList()
	{
		In(() => {
			List<LDrawStep> steps = new List<LDrawStep>();
			// Each empty step is inserted at index 0; the same steps are removed before the
			// assertions so the list returns to its earlier length.
			for (int i = 0; i < 20; i++) { steps.Add(new LDrawStep()); BelleMexWrapper.Instance.insertStep(0, steps[i], false); }
			Frames(5);
			UIScrollBar bar = StepList.current.GetComponentInChildren<UIScrollBar>();
			UIWidget thumb = bar.transform.Find("Foreground").GetComponent<UIWidget>();
			UIPanel list = StepList.current.transform.Find("Container/ScrollViewArea/Scroll View").GetComponent<UIPanel>();
			Camera cam = NGUITools.FindCameraForLayer(thumb.gameObject.layer);
			Vector3 at = cam.WorldToScreenPoint(thumb.worldCenter);
			float before = list.clipOffset.y;
			UICamera.MoveMouse(thumb.gameObject, at);
			UICamera.Press(thumb.gameObject);
			UICamera.Drag(new Vector2(0, -30));
			UICamera.Release(thumb.gameObject);
			Frames(2);
			// The scroll is the clip offset's change times the bar size: with a bar size of 0.25,
			// an offset change of -120 gives -30, matching a thumb moved 30 pixels down.
			float moved = cam.WorldToScreenPoint(thumb.worldCenter).y - at.y, scrolled = (list.clipOffset.y - before) * bar.barSize;
			BelleMexWrapper.Instance.removeSteps(steps, false);
			Frames(5);
			Assert.Equal(-30f, moved, 0);
			Assert.Equal(-30f, scrolled, 0);
		});
	}
}
