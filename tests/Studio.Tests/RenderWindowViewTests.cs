using System.IO;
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

	static RenderImageWindow Open(int rendererTab)
	{
		UICamera.Click(GameObject.Find("Toolbar").transform.Find("Render").gameObject);
		Frames(5);
		UICamera.Click(RenderImageWindow.Current.m_rendererTabControl.m_tabButtonList[rendererTab].gameObject);
		Frames(2);
		return RenderImageWindow.Current;
	}

	static void Close(RenderImageWindow window)
	{
		UICamera.Click(window.m_closeButton.gameObject);
		Frames(5);
	}

	static void Type(UIInput input, string text)
	{
		UICamera.Click(input.gameObject);
		input.value = text;
		input.Submit();
	}

	// Photo-real tab: quality High, then Custom with 64 samples typed, the stud logo switch (it flips
	// the setting), a camera rotation X typed and a light type picked from its list (over the window's
	// click filter) reach the settings and the preview camera.
	[Fact]
	public void PhotoRealTabControlsReachTheSettings()
	{
		In(() => {
			RenderImage_Contents_Eyesight tab = Open(0).m_contentsEyesight;
			UICamera.Click(tab.m_RenderQuality.m_tabButtonList[1].gameObject);
			Assert.Equal(RenderPref.RenderQualityT.High, RenderPref.Instance.Eyesight_RenderQuality);
			UICamera.Click(tab.m_RenderQuality.m_tabButtonList[3].gameObject);
			Type(tab.m_RenderSamplesInput, "64");
			bool logo = RenderPref.Instance.Eyesight_IsStudLogo;
			UICamera.Click(tab.m_StudLogoOnOff.m_ContentList[logo ? 0 : 1]);
			Type(tab.m_CameraRotX, "30");
			RenderPref.LightT_Eyesight light = RenderPref.Instance.Eyesight_LightType;
			UICamera.Click(tab.m_LightType.gameObject);
			UICamera.Click(tab.m_LightType.PopUpGO.GetComponentInChildren<UIFlow>().transform.Find("Dawn").gameObject);
			Assert.Equal(RenderPref.LightT_Eyesight.Dawn, RenderPref.Instance.Eyesight_LightType);
			RenderPref.Instance.Eyesight_LightType = light;
			Frames(2);
			Assert.Equal(64, RenderPref.Instance.Eyesight_RenderSamplesCustom);
			Assert.Equal(!logo, RenderPref.Instance.Eyesight_IsStudLogo);
			Assert.Equal(!logo, tab.m_StudLogoOnOff.m_ContentList[0].activeSelf);
			Assert.Equal(30f, tab.m_orbitControl.fai * Mathf.Rad2Deg, 3);
			// Back as it was: the settings are kept for the tests that follow.
			UICamera.Click(tab.m_StudLogoOnOff.m_ContentList[logo ? 1 : 0]);
			Close(RenderImageWindow.Current);
		});
	}

	// Photo-real tab: .jpg picked from the format list and 640 x 480 from the size list reach the
	// renderer: a name saved without an extension renders to a .jpg of that size.
	[Fact]
	public void FormatAndSizePickedFromTheirListsReachTheRenderer()
	{
		In(() => {
			RenderImageWindow window = Open(0);
			RenderPref.ImageFormatT format = RenderPref.Instance.ImageFormat;
			int w = RenderPref.Instance.ImageWidth, h = RenderPref.Instance.ImageHeight;
			void Pick(SBPopupListRoot list, string item)
			{
				UICamera.Click(list.gameObject);
				Frames(2);
				UICamera.Click(list.PopUpGO.GetComponentInChildren<UIFlow>().transform.Find(item).gameObject);
				Frames(2);
			}
			Pick(window.m_format_DropDownMenu_Tr.GetComponent<SBPopupListRoot>(), ".jpg");
			Pick(window.m_ImageSize, "640 x 480 (4:3)");
			string photo = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
			System.Environment.SetEnvironmentVariable("STUDIO_FILE_DIALOG", photo);
			UICamera.Click(window.m_renderButton.gameObject);
			System.Environment.SetEnvironmentVariable("STUDIO_FILE_DIALOG", null);
			var image = new Texture2D(2, 2);
			for (int i = 0; i < 500 && !(File.Exists(photo + ".jpg") && image.LoadImage(File.ReadAllBytes(photo + ".jpg"))); i++)
			{
				Frames(1);
				System.Threading.Thread.Sleep(20);
			}
			RenderPref.Instance.ImageFormat = format;
			RenderPref.Instance.ImageWidth = w;
			RenderPref.Instance.ImageHeight = h;
			Assert.Equal(new Vector2(640, 480), new Vector2(image.width, image.height));
			if (RenderImageWindow.Current != null)
				Close(RenderImageWindow.Current);
		});
	}

	// POV-Ray tab: the quality and shadow quality clicked are the settings the render takes.
	[Fact]
	public void PovTabQualityAndShadowQualityReachTheSettings()
	{
		In(() => {
			RenderImage_Contents_Pov tab = Open(1).m_contentsPov;
			UICamera.Click(tab.m_RenderQualityTabControl.m_tabButtonList[3].gameObject);
			UICamera.Click(tab.m_ShadowQuality.m_tabButtonList[2].gameObject);
			Assert.Equal(PovrayPref.RenderQualityT.Custom, Preferences.Instance.PovrayPref.RenderQuality);
			Assert.Equal(2, Preferences.Instance.PovrayPref.ShadowSoftness);
			Close(RenderImageWindow.Current);
		});
	}

	// The animation tab wires its controls as it first shows (its sequence labels take clicks): FPS
	// 30, a duration typed, rotation on and CW reach the animation settings and the renderer's config.
	[Fact]
	public void AnimationTabControlsReachTheAnimationSettings()
	{
		In(() => {
			RenderImage_Contents_Animation tab = Open(2).m_contentsAnimation;
			UICamera.Click(tab.m_Anim_FPS.transform.Find("30").gameObject);
			Type(tab.m_Anim_Duration, "6");
			UICamera.Click(tab.m_Anim_IsShowRotation.m_ContentList[1]);
			UICamera.Click(tab.m_Anim_RotationDir_CCW.gameObject);
			UICamera.Click(tab.m_Anim_RotationDir_CW.gameObject);
			var conf = new TELBEVEXRendererConfig();
			RenderPrefAnim.Instance.FlushToTELBEVEXConfig(conf);
			Assert.Equal(30f, conf.Anim_FPS);
			Assert.Equal(6f, conf.Anim_Duration);
			Assert.True(conf.Anim_IsShowRotation && conf.Anim_IsRotateCW);
			Close(RenderImageWindow.Current);
		});
	}

	// A light preset saved under a name typed in the Save As window is listed in the preset popup.
	[Fact]
	public void LightPresetSavedAsIsListedInThePresetPopup()
	{
		In(() => {
			RenderImage_Contents_Eyesight tab = Open(0).m_contentsEyesight;
			UICamera.Click(tab.m_Button_Light_CustomPreset_SaveAs.gameObject);
			Frames(2);
			TextInputWindow name = Object.FindObjectOfType<TextInputWindow>();
			string typed = "Warm " + System.Guid.NewGuid().ToString("N");
			name.input.value = typed;
			UICamera.Click(name.okButton.gameObject);
			Frames(2);
			UICamera.Click(tab.m_PopupRoot_Light_CustomPreset.gameObject);
			Frames(2);
			Assert.NotNull(tab.m_PopupRoot_Light_CustomPreset.PopUpGO.GetComponentInChildren<UIFlow>().transform.Find(typed));
			Close(RenderImageWindow.Current);
		});
	}

	// Queue tab: Pause stops the queued render (it stays, waiting) and Delete takes the selected row away.
	[Fact]
	public void QueuePauseAndDeleteActOnAQueuedRender()
	{
		In(() => {
			RenderImageWindow window = Open(0);
			UICamera.Click(window.m_tabControl.m_tabButtonList[1].gameObject);
			Frames(2);
			RenderImage_Queue queue = window.GetComponentInChildren<RenderImage_Queue>();
			// As Add to Queue hands the job on once its scene is written.
			RenderManager.Instance.AddQueueItem(new RenderQueueItem(new RenderInfo { config = new TELBEVEXRendererConfig(), targetFile = System.IO.Path.GetTempFileName() }));
			UICamera.Click(queue.m_pauseButton.gameObject);
			Assert.True(RenderManager.Instance.IsPaused);
			Assert.Single(RenderManager.Instance.m_renderQueueToDo);
			Frames(2);
			UICamera.Click(queue.GetComponentInChildren<RenderImage_QueueItem>().m_uiEventListener.gameObject);
			UICamera.Click(queue.m_deleteButton.gameObject);
			Assert.Empty(RenderManager.Instance.m_renderQueueToDo);
			Close(window);
		});
	}
}
