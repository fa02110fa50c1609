using UnityEngine;
using Xunit;
using static EmptyModelScene;

// The 3D view after the render window (toolbar Render) has been opened and closed by its close button.
public class RenderWindowViewTests : IClassFixture<EmptyModelScene>
{
	static void PressAndRelease()
	{
		Input.SetMouseButton(0, true);
		Frames(2);
		Input.SetMouseButton(0, false);
		Frames(2);
	}

	// The pointer then moves a part (picked up by a drag, put down by a click) and the hide tool hides one.
	[Fact]
	public void AfterTheRenderWindowClosesTheViewTakesThePointer()
	{
		EmptyModelScene.Domain.DoCallBack(() => {
			LDrawPart moved = new LDrawPart("3001.dat"), hidden = new LDrawPart("3001.dat");
			BelleMexWrapper.Instance.addBrick(moved, false);
			BelleMexWrapper.Instance.addBrick(hidden, false);
			BelleMexWrapper.Instance.translateABrick(hidden, new Vector3(100, 0, 0));
			Frames(5);
			Transform toolbar = GameObject.Find("Toolbar").transform;
			UICamera.Click(toolbar.Find("Render").gameObject);
			Frames(5);
			UICamera.Click(RenderImageWindow.Current.m_closeButton.gameObject);
			Frames(5);

			Camera cam = ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.GetComponentInChildren<Camera>();
			Input.SetMousePosition(cam.WorldToScreenPoint(new Vector3(4, -12, 0)));
			Frames(3);
			Input.SetMousePosition(cam.WorldToScreenPoint(new Vector3(0, -12, 0)));
			Frames(3);
			Input.SetMouseButton(0, true);
			Frames(2);
			foreach (Vector3 at in new[] { new Vector3(30, 0, 0), new Vector3(40, 0, -100) })
			{
				Input.SetMousePosition(cam.WorldToScreenPoint(at));
				Frames(2);
			}
			Input.SetMouseButton(0, false);
			Frames(2);
			PressAndRelease();
			Assert.NotEqual(Vector3.zero, moved.Position);

			SelectionManager.Instance.clearSelection();
			UICamera.Click(toolbar.Find("Hide").gameObject);
			Input.SetMousePosition(cam.WorldToScreenPoint(new Vector3(100, -12, 0)));
			Frames(3);
			PressAndRelease();
			Assert.True(hidden.IsHided);
		});
	}

	// POV-Ray tab: the floor colour picker opened over the render window takes its OK (the colour
	// becomes the setting the POV-Ray render's floor takes) and its Cancel (the old colour stays).
	[Fact]
	public void FloorColourPickerOverTheRenderWindowTakesOkAndCancel()
	{
		In(() => {
			UICamera.Click(GameObject.Find("Toolbar").transform.Find("Render").gameObject);
			Frames(5);
			UICamera.Click(RenderImageWindow.Current.m_rendererTabControl.m_tabButtonList[1].gameObject);
			Frames(2);
			void Pick(string hex, string button)
			{
				UICamera.Click(RenderImageWindow.Current.m_contentsPov.m_FloorColorTile.gameObject);
				Frames(2);
				ColorPickerDialog picker = Object.FindObjectOfType<ColorPickerDialog>();
				picker.ColorPicker.InputFieldHexaCode.value = hex;
				UICamera.Click(picker.transform.Find("Panel/" + button).gameObject);
				Frames(2);
			}
			Pick("FF0000", "Okay");
			Pick("0000FF", "Cancel");
			Assert.Equal(Color.red, RenderPref.Instance.Eyesight_FloorColor);
			Assert.Null(Object.FindObjectOfType<ColorPickerDialog>());
			UICamera.Click(RenderImageWindow.Current.m_closeButton.gameObject);
			Frames(5);
		});
	}

	// The photo-real and animation tabs show their floor colour tiles (their own overlays are not the
	// tile, and the renderer tabs are not the outer window tabs' own).
	[Fact]
	public void PhotoRealAndAnimationTabsShowTheirFloorColourTiles()
	{
		In(() => {
			UICamera.Click(GameObject.Find("Toolbar").transform.Find("Render").gameObject);
			Frames(5);
			RenderImageWindow window = RenderImageWindow.Current;
			UICamera.Click(window.m_rendererTabControl.m_tabButtonList[0].gameObject);
			Frames(2);
			Assert.True(window.m_contentsEyesight.m_FloorColorTile.gameObject.activeInHierarchy);
			UICamera.Click(window.m_rendererTabControl.m_tabButtonList[2].gameObject);
			Frames(2);
			Assert.True(window.m_contentsAnimation.m_FloorColorTile.gameObject.activeInHierarchy);
			UICamera.Click(window.m_closeButton.gameObject);
			Frames(5);
		});
	}
}
