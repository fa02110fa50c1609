using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// The mosaic maker, the 3D-model import and the LDD import, with the mosaic settings
// kept among the recently opened mosaics.
public class MosaicImportTests
{
	static string TempFile(string name, string text)
	{
		string dir = Path.Combine(Path.GetTempPath(), "mosaic-import-tests");
		Directory.CreateDirectory(dir);
		string path = Path.Combine(dir, name);
		File.WriteAllText(path, text);
		return path;
	}

	// The builder's model, which the program always has open.
	static void NewModel()
	{
		if (CollaborationManager.current == null)
			new GameObject("CollaborationManager").AddComponent<CollaborationManager>();
		BelleMexWrapper.Instance.newEmptyModel();
	}

	[Fact]
	public void LxfmlOfTwoBricksOpensAsLDrawModelOfThoseParts()
	{
		string path = TempFile("two.lxfml", "<?xml version=\"1.0\"?><LXFML versionMajor=\"5\"><Bricks>" +
			"<Brick refID=\"0\" designID=\"3001\"><Part refID=\"0\" designID=\"3001\" materials=\"21\"><Bone refID=\"0\" transformation=\"1,0,0,0,1,0,0,0,1,0,0,0\"/></Part></Brick>" +
			"<Brick refID=\"1\" designID=\"3023\"><Part refID=\"1\" designID=\"3023\" materials=\"1\"><Bone refID=\"1\" transformation=\"0,0,-1,0,1,0,1,0,0,0.8,0.96,0\"/></Part></Brick>" +
			"</Bricks></LXFML>");

		LDrawFile file = ExportTests.Load(path, false);

		List<LDrawPart> parts = file.ActiveModel.SubLDrawPartsList;
		Assert.Equal(2, parts.Count);
		Assert.Equal("3001.dat", parts[0].PartName);
		Assert.Equal(4, parts[0].ColorCode);
		Assert.Equal(Vector3.zero, parts[0].Position);
		Assert.Equal("3023.dat", parts[1].PartName);
		Assert.Equal(15, parts[1].ColorCode);
		// LDD's y up and 0.8 a stud become LDraw's y down and 20 LDU a stud: one stud over, one brick up.
		Assert.Equal(new Vector3(20, -24, 0), parts[1].Position);
		// A quarter turn about the vertical axis stays one.
		Assert.Equal(90f, Quaternion.Angle(Quaternion.identity, parts[1].Rotation), 1);
	}

	[Fact]
	public void MosaicSettingsSurviveTheRecentListsText()
	{
		MosaicConfig config = new MosaicConfig();
		config.Width = 32; config.Height = 20;
		config.BrickType = MosaicConfig.BrickTypeT.Tile;
		config.ColorPalette = MosaicConfig.ColorPaletteT.Custom;
		config.CustomColorPaletteName = "Basic";
		config.H = 0.5f; config.S = 1.25f; config.V = 0.75f; config.Contrast = 1.5f;
		config.ColorSmoothing_Threshold = 0.1f; config.ColorSmoothing_Range = 0.02f; config.CheapestColor = 0.5f;
		config.IsCrop = true; config.IsCustomRatio = true; config.CropRect = new Vector4(-10.5f, 4, 100, 60);
		config.GenerateABase = true; config.UseBaseplate = true; config.OptimizeParts = false;

		RecentlyOpenedMosaics recent = new RecentlyOpenedMosaics();
		recent.addMosaic("/images/a.png");
		recent.addMosaic("/images/b.png", config);
		RecentlyOpenedMosaics read = new RecentlyOpenedMosaics(recent.ToString());

		Assert.Equal(new List<string> { "/images/a.png", "/images/b.png" }, read.RecentlyOpenedMosaicPathList);
		Assert.Equal(new MosaicConfig().WriteToString(), read.RecentlyOpenedMosaicConfigList[0].WriteToString());
		MosaicConfig back = read.RecentlyOpenedMosaicConfigList[1];
		Assert.Equal(config.WriteToString(), back.WriteToString());
		Assert.Equal(MosaicConfig.BrickTypeT.Tile, back.BrickType);
		Assert.Equal("Basic", back.CustomColorPaletteName);
		Assert.Equal(new Vector4(-10.5f, 4, 100, 60), back.CropRect);
		Assert.False(back.OptimizeParts);
	}

	// Paths with a drive letter keep their place and their settings through the text; text the list
	// wrote with ':' between its fields still reads.
	[Fact]
	public void MosaicPathsWithADriveLetterSurviveTheRecentListsText()
	{
		MosaicConfig config = new MosaicConfig { Width = 32 };
		RecentlyOpenedMosaics recent = new RecentlyOpenedMosaics();
		recent.addMosaic("C:/images/a.png");
		recent.addMosaic("D:/images/b.png", config);
		RecentlyOpenedMosaics read = new RecentlyOpenedMosaics(recent.ToString());
		Assert.Equal(new List<string> { "C:/images/a.png", "D:/images/b.png" }, read.RecentlyOpenedMosaicPathList);
		Assert.Equal(32, read.RecentlyOpenedMosaicConfigList[1].Width);

		RecentlyOpenedMosaics old = new RecentlyOpenedMosaics("/images/a.png:" + config.WriteToString());
		Assert.Equal(new List<string> { "/images/a.png" }, old.RecentlyOpenedMosaicPathList);
		Assert.Equal(32, old.RecentlyOpenedMosaicConfigList[0].Width);
	}

	// A setting changed in the mosaic's panels is undone and redone, each time asking the window to
	// rebuild its preview.
	[Fact]
	public void MosaicSettingChangeIsUndoneAndRedone()
	{
		NewModel();
		MosaicConfig config = new MosaicConfig();
		List<bool> rebuilds = new List<bool>();
		config.onChanged += needUpdatePreview => rebuilds.Add(needUpdatePreview);
		string old = config.WriteToString();
		config.Width = 64;
		config.BrickType = MosaicConfig.BrickTypeT.Brick;
		config.NotifyChanged(true, old);

		UndoRedoManager.Instance.Undo();
		Assert.Equal(old, config.WriteToString());
		UndoRedoManager.Instance.Redo();
		Assert.Equal(64, config.Width);
		Assert.Equal(MosaicConfig.BrickTypeT.Brick, config.BrickType);
		Assert.Equal(new List<bool> { true, true, true }, rebuilds);
	}

	/// <summary>
	/// The program asks the catalogue once a run for each part: this test starts from a run that has
	/// asked nothing yet and leaves none of its answers behind.
	/// </summary>
	static void ForgetCatalogue()
	{
		BLBrickMetaInfoManager.Instacne.terminate();
		typeof(BLBrickMetaInfoManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	/// <summary>
	/// The catalogue stand-in serving every part the mosaic maker may lay: the plates 1x1 (3024) and
	/// 1x2 (3023) in yellow (BL 3) and white (BL 1), the 1x2 cheaper a stud; the rest in no colour.
	/// </summary>
	static Process StartCatalogue()
	{
		ForgetCatalogue();
		MosaicCreator.Init();
		List<string> items = new List<string>();
		foreach (FieldInfo f in typeof(MosaicCreator).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
			if (f.Name.StartsWith("candidate") && f.Name.EndsWith("InfoList") && f.Name != "candidateInfoList")
				foreach (object info in (IEnumerable)f.GetValue(null))
					items.Add(((string)info.GetType().GetProperty("partName").GetValue(info, null)).Replace(".dat", ""));
		string price = "{{\"new_sold\":{0},\"new_stock\":{0},\"used_sold\":{0},\"used_stock\":{0},\"currency\":\"USD\"}}";
		string json = "{\"currencies\":[{\"id\":1,\"code\":\"USD\",\"name\":\"US Dollar\",\"exRate\":1.0}],\"items\":{" +
			string.Join(",", items.Select(no => "\"" + no + "\":{\"weight\":\"1\",\"dimX\":\"1\",\"dimY\":\"1\",\"dimZ\":\"1\",\"colors\":" + (no == "3024" || no == "3023" ? "[3,1]" : "[]") + "}")) +
			"},\"priceGuides\":{\"3024_3\":" + string.Format(price, 0.04) + ",\"3024_1\":" + string.Format(price, 0.04) +
			",\"3023_3\":" + string.Format(price, 0.06) + ",\"3023_1\":" + string.Format(price, 0.06) + "}}";
		string data = TempFile("catalogue.json", json);

		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/OnlineServices/bin/Debug/net48/OnlineServices.exe"));
		Process service = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + data + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
		service.StandardOutput.ReadLine();	// listening
		PriviNexAPIClient.ServiceURL = "http://127.0.0.1:" + port;
		return service;
	}

	/// <summary>
	/// A 4x4 picture made into a mosaic of a palette of the user's own (yellow and white 1x2 plates)
	/// as MosaicWindow makes it: once the parts' colours and prices are in, the picture loaded and
	/// shrunk as the left panel caches it, the original tab's update, then the mosaic tab's. The
	/// picture, bottom up: two rows of three yellow and one white, then two white rows, the last
	/// pixel clear. Gives the parts laid, by their top left cells.
	/// </summary>
	static List<string> MakeMosaic(MosaicConfig config, out MosaicCreator creator)
	{
		Texture2D image = new Texture2D(4, 4);
		Color yellow = new Color(0.95f, 0.8f, 0.2f), white = new Color(0.97f, 0.97f, 0.97f);
		for (int x = 0; x < 4; x++)
			for (int y = 0; y < 4; y++)
				image.SetPixel(x, y, y < 2 && x < 3 ? yellow : white);
		image.SetPixel(3, 3, Color.clear);
		string path = TempFile("small.png", "");
		File.WriteAllBytes(path, image.EncodeToPNG());

		string serviceURL = PriviNexAPIClient.ServiceURL;
		Process service = StartCatalogue();
		Bucket palette = BucketLibrary.Instance.createNewPalette("Mosaic plates");
		try
		{
			for (int i = 0; i < 30 && !MosaicCreator.IsBrickInfoReady; i++)
				Thread.Sleep(1000);
			Assert.True(MosaicCreator.IsBrickInfoReady);

			foreach (int colorCode in new[] { 14, 15 })
				palette.addItem(new BucketItem { ModelFileName = "3023.dat", ColorCode = colorCode });
			config.ColorPalette = MosaicConfig.ColorPaletteT.Custom;
			config.CustomColorPaletteName = palette.BucketName;
			Texture2D original = MosaicCreator.LoadImage(path);
			Texture2D resized = MosaicCreator.ResizeImage(original, 400);
			creator = new MosaicCreator(original, resized, config);
			creator.updateMosaic(config, original, resized);
			creator.createPreProcessedImage();
			creator.createCroppedImage();
			creator.updateMosaic(config);
			creator.createMosaic();

			List<string> laid = new List<string>();
			for (int x = 0; x < config.Width; x++)
				for (int y = 0; y < config.Height; y++)
				{
					BrickPixel p = creator.brickMap[x, y];
					if (p.isPartTopLeft && !string.IsNullOrEmpty(p.partName))
						laid.Add(p.partName + " " + p.ldrawColorCodeCIE + (p.IsRotated ? " turned" : ""));
				}
			laid.Sort();
			return laid;
		}
		finally
		{
			BucketLibrary.Instance.removePalette(palette);
			service.Kill();
			ForgetCatalogue();
			PriviNexAPIClient.ServiceURL = serviceURL;
		}
	}

	[Fact]
	public void SmallImageMadeIntoMosaicGivesThePlatesAndColoursOfItsPixels()
	{
		MosaicCreator creator;
		List<string> laid = MakeMosaic(new MosaicConfig { Width = 4, Height = 4 }, out creator);

		// Rows of two plates; the yellow column's end and the white column beside it turned; a
		// 1x1 plate where no 1x2 fits beside the clear pixel, which gets none.
		Assert.Equal(new List<string> { "3023.dat 14", "3023.dat 14", "3023.dat 14 turned", "3023.dat 15", "3023.dat 15",
			"3023.dat 15", "3023.dat 15 turned", "3024.dat 15" }, laid);
		Assert.True(creator.brickMap[3, 3].isTransparent);
		// 15 studs at 0.04 apiece as 1x1 plates; as 1x2 plates 0.03.
		Assert.Equal(0.60, creator.OriginalPrice, 6);
		Assert.Equal(0.46, creator.OptimizedPrice, 6);
	}

	// The crop box, in the preview's units about the picture's centre (a 4x4 picture shows 390
	// wide), picks the pixels the mosaic is made of: here the right half.
	[Fact]
	public void CroppedMosaicIsMadeOfThePixelsInTheCropBox()
	{
		MosaicConfig config = new MosaicConfig { Width = 2, Height = 4, IsCrop = true, CropRect = new Vector4(97.5f, 0, 195, 390) };
		MosaicCreator creator;
		Assert.Equal(new List<string> { "3023.dat 14 turned", "3023.dat 15", "3023.dat 15 turned", "3024.dat 15" }, MakeMosaic(config, out creator));
	}

	// A width typed for an 8 x 4 picture gives the height of its proportion, though the
	// creator has replaced the cropped texture the panel was filled with (as createMosaic does).
	[Fact]
	public void WidthTypedForWidePictureGivesHeightInItsProportion()
	{
		NewModel();
		MosaicConfig config = new MosaicConfig();
		Texture2D image = new Texture2D(8, 4);
		MosaicCreator creator = new MosaicCreator(image, image, config);
		creator.createCroppedImage();
		Mosaic_Properties_Mosaic panel = new GameObject("Mosaic").AddComponent<Mosaic_Properties_Mosaic>();
		PlayerLoopHost.RunFrame();
		panel.UpdateContents(creator.TextureCroppedImg, config);
		creator.createCroppedImage();

		panel.m_Input_Width.value = "8";
		panel.m_Input_Width.Submit();
		UnityEngine.Object.DestroyImmediate(panel.gameObject);
		Assert.Equal(4, config.Height);
		Assert.Equal("4", panel.m_Label_Height.text);
	}

	[Fact]
	public void CubeObjImportedGivesBricksThatFillItsVolume()
	{
		// A box 5 wide and deep, 6 high: at 6 studs across and stud-up (heights shrunk by 1.2) a
		// cube of 6 x 6 x 6 cells.
		string cube = TempFile("cube.obj", "v 0 0 0\nv 5 0 0\nv 5 0 5\nv 0 0 5\nv 0 6 0\nv 5 6 0\nv 5 6 5\nv 0 6 5\n" +
			"f 1 2 3 4\nf 5 8 7 6\nf 1 5 6 2\nf 2 6 7 3\nf 3 7 8 4\nf 4 8 5 1\n");
		NewModel();
		Preferences.Instance.Import3DModelConfig.m_resultSize = 6;

		// Opened as the menu opens it, over the UI root; the file dialog cancelled at first, then
		// answering the cube when Import is clicked.
		GameObject root = new GameObject("UI Root");
		root.AddComponent<UIPanel>();
		root.AddComponent<UIRoot>();
		List<LDrawPart> parts = null;
		try
		{
			Environment.SetEnvironmentVariable("STUDIO_FILE_DIALOG", "");
			Import3DModelDialog dialog = Import3DModelDialog.Instantiate();
			dialog.onSubmit += (imported, list) => parts = list;
			PlayerLoopHost.RunFrame();
			Environment.SetEnvironmentVariable("STUDIO_FILE_DIALOG", cube);
			EventDelegate.Execute(dialog.m_Button_Import.onClick);
			for (int i = 0; i < 1000 && parts == null; i++)
				PlayerLoopHost.RunFrame(0.02f);
		}
		finally
		{
			Environment.SetEnvironmentVariable("STUDIO_FILE_DIALOG", null);
			UnityEngine.Object.DestroyImmediate(root);
		}

		// Each brick's studs, turned a quarter or not about its centre, cover each cell of the
		// cube once; the layers stack 24 LDU down.
		Dictionary<string, int[]> sizes = new Dictionary<string, int[]> {
			{ "3005.dat", new[] { 1, 1 } }, { "3004.dat", new[] { 2, 1 } }, { "3622.dat", new[] { 3, 1 } }, { "3010.dat", new[] { 4, 1 } },
			{ "3009.dat", new[] { 6, 1 } }, { "3008.dat", new[] { 8, 1 } }, { "3003.dat", new[] { 2, 2 } }, { "3002.dat", new[] { 3, 2 } },
			{ "3001.dat", new[] { 4, 2 } }, { "2456.dat", new[] { 6, 2 } }, { "3007.dat", new[] { 8, 2 } } };
		HashSet<string> cells = new HashSet<string>();
		int studs = 0;
		foreach (LDrawPart part in parts)
		{
			int[] size = sizes[part.PartName];
			bool turned = Mathf.RoundToInt(part.Rotation.eulerAngles.y) % 180 != 0;
			int w = turned ? size[1] : size[0], d = turned ? size[0] : size[1];
			Vector3 p = part.Position;
			for (int dx = 0; dx < w; dx++)
				for (int dz = 0; dz < d; dz++)
					cells.Add(Mathf.RoundToInt(p.x / 20 - (w - 1) / 2f + dx) + " " + Mathf.RoundToInt(-p.y / 24 - 1) + " " + Mathf.RoundToInt(p.z / 20 - (d - 1) / 2f + dz));
			studs += w * d;
		}
		Assert.Equal(216, studs);
		Assert.Equal(216, cells.Count);
		Assert.Equal(6, cells.Select(c => c.Split(' ')[0]).Distinct().Count());
		Assert.Equal(6, cells.Select(c => c.Split(' ')[1]).Distinct().Count());
		Assert.Equal(6, cells.Select(c => c.Split(' ')[2]).Distinct().Count());
		Assert.True(parts.Count < 216 / 2, parts.Count + " bricks: merged");
		Assert.Equal(parts.Count, BelleMex.Instance.LoadedFile.ActiveModel.LastStep.SubParts.Count);
	}

	// An .lxf is a zip holding the .lxfml. An open aborted at its first part gives no parts, and
	// the abort does not outlast it; a part or colour the mapping lacks keeps its design number and
	// takes colour 16 (the main colour).
	[Fact]
	public void LxfArchiveConvertsUnmappedPartsAndAnAbortEndsOnlyItsOwnOpen()
	{
		string path = TempFile("one.lxf", "");
		using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
		{
			zip.AddEntry("IMAGE100.PNG", new byte[] { 0 });
			zip.AddEntry("IMAGE100.LXFML", "<LXFML><Bricks><Brick designID=\"3622\"><Part designID=\"3622\" materials=\"999\">" +
				"<Bone transformation=\"1,0,0,0,1,0,0,0,1,-0.8,0,0\"/></Part></Brick><Brick designID=\"3001\"><Part designID=\"3001\" materials=\"1\">" +
				"<Bone transformation=\"1,0,0,0,1,0,0,0,1,0,0,0\"/></Part></Brick></Bricks></LXFML>");
			zip.Save(path);
		}

		LDrawFile file = null;
		LDrawFileLoader aborted = new LDrawFileLoader();
		aborted.onProgressChanged = (text, current, total) => { aborted.onProgressChanged = null; aborted.Terminate(); };
		aborted.set(path, f => file = f);
		aborted.doWork();
		Assert.Empty(file.ActiveModel.SubLDrawPartsList);

		LDrawFileLoader loader = new LDrawFileLoader();
		loader.set(path, f => file = f);
		loader.doWork();
		Assert.Equal(2, file.ActiveModel.SubLDrawPartsList.Count);
		LDrawPart part = file.ActiveModel.SubLDrawPartsList[0];
		Assert.Equal("3622.dat", part.PartName);
		Assert.Equal(16, part.ColorCode);
		Assert.Equal(new Vector3(-20, 0, 0), part.Position);
	}

	// The voxel grid the dialog builds from: the model's surface, a skin as thick as asked inside it,
	// the floor layers filled, the rest of the inside hollow and the outside marked outside.
	[Fact]
	public void VoxelGridIsHollowInsideItsSkinAboveTheFloor()
	{
		// 11 wide and deep, 13.2 high: at 12 studs across a cube of 12 x 12 x 12 cells from cell 1.
		string box = TempFile("box.obj", "v 0 0 0\nv 11 0 0\nv 11 0 11\nv 0 0 11\nv 0 13.2 0\nv 11 13.2 0\nv 11 13.2 11\nv 0 13.2 11\n" +
			"f 1 2 3 4\nf 5 8 7 6\nf 1 5 6 2\nf 2 6 7 3\nf 3 7 8 4\nf 4 8 5 1\n");
		WorldInfo[,,] world = Import3DModel.Voxelize(box, 12, 1, 4, true, 1);

		List<int> filledByLayer = new List<int>();
		for (int y = 0; y < world.GetLength(1); y++)
		{
			int filled = 0;
			for (int x = 0; x < world.GetLength(0); x++)
				for (int z = 0; z < world.GetLength(2); z++)
					if (world[x, y, z] != null && (world[x, y, z].state == WorldStateT.Surface || world[x, y, z].state == WorldStateT.ESurface))
						filled++;
			filledByLayer.Add(filled);
		}
		// Floor layers 1 to 4 whole; above them the 8 x 8 inside within the one-cell skin is empty.
		Assert.Equal(new List<int> { 0, 144, 144, 144, 144, 80, 80, 80, 80, 80, 80, 144, 144, 0 }, filledByLayer);
		Assert.Null(world[6, 6, 6]);
		Assert.Equal(WorldStateT.Surface, world[1, 6, 6].state);
		Assert.Equal(WorldStateT.ESurface, world[2, 6, 6].state);
		Assert.Equal(WorldStateT.Outside, world[0, 6, 6].state);
	}

	// The same box as an exporter writes it: each vertex with its colour after it, a doubled space
	// here and there; it gives the same grid.
	[Fact]
	public void VoxelGridOfAnObjWithVertexColoursIsTheSame()
	{
		string box = TempFile("box.obj", "v 0 0 0\nv 11 0 0\nv 11 0 11\nv 0 0 11\nv 0 13.2 0\nv 11 13.2 0\nv 11 13.2 11\nv 0 13.2 11\n" +
			"f 1 2 3 4\nf 5 8 7 6\nf 1 5 6 2\nf 2 6 7 3\nf 3 7 8 4\nf 4 8 5 1\n");
		string coloured = TempFile("coloured.obj", "v 0 0 0 1 0 0\nv 11  0 0 1 0 0\nv 11 0 11 1 0 0\nv 0 0 11 1 0 0\nv 0 13.2 0 1 0 0\nv 11 13.2 0 1 0 0\nv 11 13.2 11 1 0 0\nv 0 13.2 11 1 0 0\n" +
			"f 1 2 3 4\nf 5 8  7 6\nf 1 5 6 2\nf 2 6 7 3\nf 3 7 8 4\nf 4 8 5 1\n");
		WorldInfo[,,] expected = Import3DModel.Voxelize(box, 12, 1, 4, true, 1);
		WorldInfo[,,] world = Import3DModel.Voxelize(coloured, 12, 1, 4, true, 1);

		Assert.Equal(new[] { expected.GetLength(0), expected.GetLength(1), expected.GetLength(2) }, new[] { world.GetLength(0), world.GetLength(1), world.GetLength(2) });
		for (int x = 0; x < world.GetLength(0); x++)
			for (int y = 0; y < world.GetLength(1); y++)
				for (int z = 0; z < world.GetLength(2); z++)
					Assert.Equal(expected[x, y, z] == null ? null : (object)expected[x, y, z].state, world[x, y, z] == null ? null : (object)world[x, y, z].state);
	}
}
