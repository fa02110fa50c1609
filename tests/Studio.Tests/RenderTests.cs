using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The renders (POV-Ray, the photo-real renderer, both stand-ins where the program looks for them
/// in its application folder), the Collada scene they read and the .mpd export.
/// </summary>
public class RenderTests : IDisposable, IClassFixture<EmptyModelScene>
{
	// A red brick and a submodel placed twice, itself a yellow plate and a blue brick.
	const string Model =
		"0 FILE m.ldr\n0 Name: m.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n" +
		"1 16 0 -24 0 1 0 0 0 1 0 0 0 1 tower\n1 16 60 -24 0 1 0 0 0 1 0 0 0 1 tower\n0 NOFILE\n" +
		"0 FILE tower\n0 Name: tower\n1 14 0 0 0 1 0 0 0 1 0 0 0 1 3023.dat\n1 1 0 -8 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n";

	readonly string dir = Path.Combine(Path.GetTempPath(), "render-" + Guid.NewGuid().ToString("N")) + "/";

	public RenderTests()
	{
		Directory.CreateDirectory(dir);
	}

	public void Dispose()
	{
		Directory.Delete(dir, true);
	}

	LDrawFile Open(string ldr)
	{
		File.WriteAllText(dir + "m.mpd", ldr);
		return ExportTests.Load(dir + "m.mpd", true);
	}

	[Fact]
	public void PovRenderDrawsThePictureThroughTheFrontEndInTheApplicationFolder()
	{
		LDrawFile file = Open(Model);
		var conf = new PovConfig();
		// The renderer runs in the render cache, where the program writes the scene (renderModelByPov).
		Directory.CreateDirectory(StudioPathInfoManager.POVRayCachedDataDirectory);
		conf.povPath = StudioPathInfoManager.GetTempFilePath(StudioPathInfoManager.POVRayCachedDataDirectory, ".pov");
		conf.filePath = dir + "scene.png";
		conf.ImageFormat = ".png";
		conf.ImageWidth = 80;
		conf.ImageHeight = 60;
		conf.cameraControlInfo = new CameraControlInfo();
		conf.cameraPosition = new Vector3(200, 200, -300);
		conf.cameraFov = 60;
		conf.IsQueueItem = true;
		var exporter = new PovExporter(conf);

		ExportTests.Run(BelleMex.Instance.exportPOVModelToLocalFileSystem(exporter, file, true));
		// As MenuHandler does each frame: the ended scene export is let go before the image step.
		BelleMexWrapper.Instance.checkPovExport(out _, out _, out _);
		ExportTests.Run(BelleMex.Instance.exportImageToLocalFileSystem(exporter, file, true));

		Assert.Equal(PovExporter.PovStatus.Finished, exporter.Status);
		Assert.True(new FileInfo(dir + "scene.png").Length > 0);
	}

	[Fact]
	public void PhotoRealRenderReadsTheSceneTheExporterWrites()
	{
		Open(Model);
		var conf = new TELBEVEXRendererConfig();
		conf.ImageWidth = 80;
		conf.ImageHeight = 60;
		conf.IsEnableRoundingEdge = true;
		conf.IsQueueItem = true;
		var camera = new TELBEVEXCameraInfo(new GameObject("camera").AddComponent<Camera>());

		ExportTests.Run(BelleMexWrapper.Instance.renderModelByEyesight(dir + "photo.png", null, conf, camera, true));
		for (int i = 0; i < 300 && !File.Exists(dir + "photo.png"); i++)
			Thread.Sleep(100);

		Assert.True(File.Exists(dir + "photo.png"));
	}

	// An animation of 6 s at 10 FPS, the model not turning (its keys end at the one step's show
	// time), writes 60 frames into its folder.
	[Fact]
	public void AnimationRenderWritesTheFramesOfItsRateAndTime()
	{
		Open(Model);
		var conf = new TELBEVEXRendererConfig();
		conf.ImageWidth = 8;
		conf.ImageHeight = 6;
		conf.IsAnim = true;
		conf.ImageFormat = RenderPref.ImageFormatT.PNG_8_BIT_RGBA;
		conf.Anim_FPS = 10;
		conf.Anim_Duration = 6;
		conf.Anim_IsShowRotation = false;
		conf.IsQueueItem = true;
		var camera = new TELBEVEXCameraInfo(new GameObject("camera").AddComponent<Camera>());

		ExportTests.Run(BelleMexWrapper.Instance.renderModelByEyesight(dir + "anim", null, conf, camera, true));
		for (int i = 0; i < 300 && !File.Exists(dir + "anim/frame_0059.png"); i++)
			Thread.Sleep(100);

		Assert.Equal(60, Directory.GetFiles(dir + "anim").Length);
	}

	[Fact]
	public void ColladaSceneDefinesEveryGeometryItPlaces()
	{
		LDrawFile file = Open(Model);
		ColladaExporter exporter = ColladaExporter.Instantiate(dir + "m.dae", file, false, null, true);
		exporter.IsForEyeSight = false;
		ExportTests.Run(exporter.DoExport(null, new TELBEVEXCameraInfo(new GameObject("camera").AddComponent<Camera>())));

		string dae = File.ReadAllText(dir + "m.dae");
		Assert.Contains("<instance_geometry url=\"#logo-lego\">", dae);
		foreach (Match m in Regex.Matches(dae, "<instance_geometry url=\"#([^\"]+)\""))
			Assert.Contains("<geometry id=\"" + m.Groups[1].Value + "\"", dae);
	}

	[Fact]
	public void MpdExportGivesBackTheNamesItChangedAndAddsTheFileToTheRecentList()
	{
		// A submodel already named .ldr beside one without an extension.
		LDrawFile file = Open(Model.Replace("3001.dat\n1 16 0 -24", "base.ldr\n1 16 0 -24") +
			"0 FILE base.ldr\n0 Name: base.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n");
		BelleMexWrapper.Instance.exportModelToLocalFileSystemAsLDraw(dir + "out.mpd");

		Assert.Contains(file.SubModels, s => s.FileName == "tower");
		Assert.Contains(dir + "out.mpd", Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList);
	}

	// An .mpd export into a folder that is not there gives the names back and says it failed.
	[Fact]
	public void MpdExportThatCannotWriteGivesBackTheNamesAndSaysSo()
	{
		if (UIRoot.list.Count == 0)
			new GameObject("UI Root", typeof(UIRoot), typeof(UIPanel));
		LDrawFile file = Open(Model);
		BelleMexWrapper.Instance.exportModelToLocalFileSystemAsLDraw(dir + "missing/out.mpd");

		Assert.Contains(file.SubModels, s => s.FileName == "tower");
		OkayWindow window = UnityEngine.Object.FindObjectOfType<OkayWindow>();
		Assert.NotNull(window);
		UnityEngine.Object.DestroyImmediate(window.gameObject);
	}

	// The mosaic export draws its thumbnail through the submodel, whose part of colour 16 takes the
	// placed colour only while it is drawn: the model keeps 16.
	[Fact]
	public void MosaicExportKeepsTheInheritedColourOfASubmodelsPart()
	{
		EmptyModelScene.Domain.DoCallBack(() => {
			string at = Path.Combine(Path.GetTempPath(), "render-" + Guid.NewGuid().ToString("N")) + "/";
			Directory.CreateDirectory(at);
			File.WriteAllText(at + "m.mpd", "0 FILE m.ldr\n0 Name: m.ldr\n1 4 0 -24 0 1 0 0 0 1 0 0 0 1 tower\n0 NOFILE\n" +
				"0 FILE tower\n0 Name: tower\n1 16 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n");
			LDrawFile file = ExportTests.Load(at + "m.mpd", true);
			BelleMexWrapper.Instance.exportModelToLocalFileSystemAsMosaic(at + "m.mo");

			Assert.Contains("1 16 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat", file.write(false));
			Directory.Delete(at, true);
		});
	}

	// A queue row as the queue makes it (the render window's row prefab) shows a photo-real job:
	// its thumbnail and its renderer.
	[Fact]
	public void QueueRowShowsItsJobWithItsThumbnail()
	{
		var queue = ((GameObject)Resources.Load("UI Elements/RenderImageWindow")).GetComponentInChildren<RenderImage_Queue>(true);
		var info = new RenderInfo { config = new TELBEVEXRendererConfig(), targetFile = dir + "a.png" };
		var job = new RenderQueueItem(info) { CachedTexture = new Texture2D(400, 200) };
		var row = UnityEngine.Object.Instantiate(queue.m_ItemPrefab).GetComponent<RenderImage_QueueItem>();
		row.ItemMeta = new RenderImage_QueueItemMeta(job);
		PlayerLoopHost.RunFrame(0.02f);

		Assert.Same(job.CachedTexture, row.m_texture.mainTexture);
		Assert.Equal("PhotoReal", row.m_thumbnail_OnHover_RendererName.text);
	}

	// The POV-Ray preview's floor takes the floor colour.
	[Fact]
	public void PovPreviewFloorTakesTheFloorColour()
	{
		EmptyModelScene.Domain.DoCallBack(() => {
			MenuHandler.Current.handleMenuSelection("Render");
			for (int i = 0; i < 5; i++) PlayerLoopHost.RunFrame(0.02f);
			RenderPref.Instance.RendererType = RenderPref.RendererT.POVRay;
			RenderImageWindow.Current.m_preview.OnChangeBackgroundColor(Color.red);
			var ground = (GameObject)typeof(RenderImage_Preview).GetField("m_groundGO", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(RenderImageWindow.Current.m_preview);
			Assert.Equal(Color.red, ground.GetComponent<MeshRenderer>().material.color);
		});
	}

	// A click on the POV-Ray tab's light position popup lists the ten positions; a click on Right sets it.
	[Fact]
	public void PovLightPositionPopupSetsTheClickedPosition()
	{
		EmptyModelScene.In(() => {
			TestWindows.CloseAll();
			MenuHandler.Current.handleMenuSelection("Render");
			EmptyModelScene.Frames(5);
			UICamera.Click(RenderImageWindow.Current.m_rendererTabControl.m_tabButtonList[1].gameObject);
			SBPopupListRoot root = RenderImageWindow.Current.m_contentsPov.m_LightPositionPopupRoot;
			UICamera.Click(root.gameObject);
			EmptyModelScene.Frames(3);
			UIFlow list = root.PopUpGO.GetComponentInChildren<UIFlow>();
			Assert.Equal(10, list.GetChildList().Count);
			UICamera.Click(list.transform.Find("Right").gameObject);
			Assert.Equal(PovrayPref.LightPositionT.Right, Preferences.Instance.PovrayPref.LightPositionType);
		});
	}
}
