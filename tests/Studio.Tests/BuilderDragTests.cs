using System;
using UnityEngine;
using Xunit;

// The builder's catalogue facts as the brick info view waits on them, and parts taken from the
// building palette into the view of the builder's scene by the pointer, as a user does.
public class BuilderDragTests : IClassFixture<EmptyModelScene>
{
	static void Frames(int n)
	{
		for (int i = 0; i < n; i++) { System.Threading.Thread.Sleep(10); PlayerLoopHost.RunFrame(0.02f); }
	}

	// Presses the part's palette tile and moves the pointer over the view through the ground points
	// given, a little each frame, as a hand does, until the view shows the part (its first use loads
	// its collider and connection files on other threads).
	static LDrawPart Drag(string file, params Vector3[] path)
	{
		UICamera.Press(GameObject.Find("Gallery").transform.Find("Grid/" + file).gameObject);
		return Move(path);
	}

	static LDrawPart Move(params Vector3[] path)
	{
		Camera camera = ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.GetComponentInChildren<Camera>();
		foreach (Vector3 at in path)
			for (int i = 0; i < 10 || (SelectionManager.Instance.DraggingBrick == null && i < 500); i++)
			{
				Input.SetMousePosition(camera.WorldToScreenPoint(at) + new Vector3(i % 2, 0, 0));
				Frames(1);
			}
		return SelectionManager.Instance.DraggingBrick;
	}

	static void Drop()
	{
		UICamera.Release(ViewportsManager.Instance.CurrentViewport.gameObject);
		Frames(5);
	}

	static void ClickView()
	{
		UICamera.Click(ViewportsManager.Instance.CurrentViewport.gameObject);
		Frames(5);
	}

	static int Parts { get { return BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList.Count; } }

	// A brick and a plate dragged from the palette onto the empty ground stand on it: their
	// origins (at their tops; y grows downwards) are their heights above it.
	[Fact]
	public void PalettePartsLandStandingOnTheGround()
	{
		EmptyModelScene.Domain.DoCallBack(() => {
			LDrawPart brick = Drag("3001.dat", new Vector3(-100, 0, 0), new Vector3(-100, 0, -100));
			Drop();
			LDrawPart plate = Drag("3023.dat", new Vector3(100, 0, 0), new Vector3(100, 0, -100));
			Drop();
			Assert.Equal(-24, brick.Position.y, 3);
			Assert.Equal(-8, plate.Position.y, 3);
		});
	}

	// A brick dragged into a brick on the ground shows the Collision state and is not dropped there;
	// dragged on, off it, it drops. (Snapping is off, or the part would snap under the other.)
	[Fact]
	public void APartDraggedIntoAnotherIsNotDroppedThere()
	{
		EmptyModelScene.Domain.DoCallBack(() => {
			LDrawPart first = Drag("3001.dat", new Vector3(-300, 0, 100), new Vector3(-300, 0, 0));
			Drop();
			Vector3 at = new Vector3(first.Position.x + 50, 0, first.Position.z);
			Vector3 into = at + new Vector3(0, 0, -20), off = at + new Vector3(0, 0, 100);
			int count = Parts;
			Preferences.Instance.BelleMexConfig.UseSnapIn = false;
			LDrawPart moved = Drag("3001.dat", off, into);
			DrawableElement.DrawableElementStateT state = GameWorld.Current.LDrawPartToDrawableElementDic[moved].State;
			Drop();
			int refused = Parts;
			Drag("3001.dat", off, into, off);
			Drop();
			Preferences.Instance.BelleMexConfig.UseSnapIn = true;
			Assert.Equal(DrawableElement.DrawableElementStateT.Collision, state);
			Assert.Equal(count, refused);
			Assert.Equal(count + 1, Parts);
		});
	}

	// A part picked by a click on its tile is placed by a click in the view, but not while it collides
	// with another (DragDropBrick.HandlePlaceBrick: the tiles carry the tag it checks).
	[Fact]
	public void AClickedPartIsNotPlacedInsideAnother()
	{
		EmptyModelScene.Domain.DoCallBack(() => {
			LDrawPart first = Drag("3001.dat", new Vector3(-300, 0, 300), new Vector3(-300, 0, 200));
			Drop();
			Vector3 into = new Vector3(first.Position.x + 50, 0, first.Position.z - 20), off = into + new Vector3(0, 0, 120);
			Preferences.Instance.BelleMexConfig.UseSnapIn = false;
			UICamera.Click(GameObject.Find("Gallery").transform.Find("Grid/3001.dat").gameObject);
			LDrawPart moved = Move(off, into);
			DrawableElement.DrawableElementStateT state = GameWorld.Current.LDrawPartToDrawableElementDic[moved].State;
			ClickView();
			LDrawPart refused = SelectionManager.Instance.DraggingBrick;
			Move(off);
			ClickView();
			Preferences.Instance.BelleMexConfig.UseSnapIn = true;
			Assert.Equal(DrawableElement.DrawableElementStateT.Collision, state);
			Assert.Same(moved, refused);
			Assert.NotSame(moved, SelectionManager.Instance.DraggingBrick);
			Assert.InRange(moved.Position.z, off.z - 20, off.z + 20);
		});
	}

	// A part's first pick: the model tells its views when the catalogue entry comes, and then the
	// price asked on that news comes.
	[Fact]
	public void AFirstPickShowsThePrice()
	{
		AppDomain domain = AppDomain.CreateDomain("BuilderDragPrice", null, AppDomain.CurrentDomain.SetupInformation);
		try
		{
			domain.DoCallBack(() => {
				using (StandIn services = new StandIn("OnlineServices"))
				{
					PriviNexAPIClient.ServiceURL = "http://127.0.0.1:" + services.Port;
					LDrawModel model = ModelLibrary.Instance.getModelForFileName("3023.dat");
					bool told = false;
					EventDelegate.Add(model.onPriceInfoModified, () => told = true);
					Assert.Null(BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo("3023.dat", 5));
					for (int i = 0; i < 500 && !told; i++)
						System.Threading.Thread.Sleep(10);
					Assert.True(told);
					for (int i = 0; i < 500 && BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo("3023.dat", 5) == null; i++)
						System.Threading.Thread.Sleep(10);
					Assert.Equal(0.04, BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo("3023.dat", 5).getPrice(true), 3);
				}
			});
		}
		finally { AppDomain.Unload(domain); }
	}
}
