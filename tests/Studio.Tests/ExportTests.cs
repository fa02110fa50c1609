using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The exports (POV-Ray scene, LDraw, Collada, parts list) and the instruction data saved in a
/// model. Models are opened as the program opens them: LDrawFileLoader, then BelleMex.
/// </summary>
public class ExportTests : IDisposable
{
	// A red brick at the origin and a blue plate turned a quarter about y and moved; a submodel
	// placed once, holding a yellow plate and a red brick.
	const string Model =
		"0 FILE m.ldr\n0 Name: m.ldr\n" +
		"1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n" +
		"1 1 10 -24 20 0 0 1 0 1 0 -1 0 0 3023.dat\n0 STEP\n" +
		"1 1 10 -48 20 0 0 1 0 1 0 -1 0 0 sub\n0 STEP\n0 NOFILE\n" +
		"0 FILE sub\n0 Name: sub\n" +
		"1 14 0 0 0 1 0 0 0 1 0 0 0 1 3023.dat\n" +
		"1 4 0 -8 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n";

	readonly string dir = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N")) + "/";

	public ExportTests()
	{
		Directory.CreateDirectory(dir);
	}

	public void Dispose()
	{
		Directory.Delete(dir, true);
	}

	LDrawFile Open(string ldr, string name = "m.ldr")
	{
		File.WriteAllText(dir + name, ldr);
		return Load(dir + name, true);
	}

	// Loads a model file as the loader thread does, and opens it as BelleMex does when open is set.
	internal static LDrawFile Load(string path, bool open)
	{
		LDrawFile file = null;
		var loader = new LDrawFileLoader();
		loader.set(path, f => file = f);
		loader.doWork();
		if (open)
			BelleMex.Instance.openModelByLDrawFile(file);
		return file;
	}

	// Runs a coroutine to its end, nested routines first, as the engine does.
	internal static void Run(IEnumerator routine)
	{
		var stack = new Stack<IEnumerator>();
		stack.Push(routine);
		while (stack.Count > 0)
		{
			if (!stack.Peek().MoveNext())
				stack.Pop();
			else if (stack.Peek().Current is IEnumerator nested)
				stack.Push(nested);
		}
	}

	// The scene for a model, written as Export > POV-Ray does (the program's own colours).
	string Pov(string ldr, Action<LDrawFile> before = null)
	{
		LDrawFile file = Open(ldr);
		before?.Invoke(file);
		var conf = new PovConfig();
		conf.povPath = dir + "scene";
		conf.ImageFormat = ".pov";
		conf.m_useLgeo = PovConfig.UseLgeoT.None;
		conf.cameraControlInfo = new CameraControlInfo();
		Run(BelleMexWrapper.Instance.exportPOVModelToLocalFileSystem(conf));
		return File.ReadAllText(dir + "scene.pov").Replace("\r\n", "\n");
	}

	[Fact]
	public void PovSceneHoldsPartsWithTheirColoursAndMatrices()
	{
		string pov = Pov(Model);

		Assert.Contains("#declare LDX_3001_dot_dat = union {", pov);
		Assert.Contains("#declare LDX_3023_dot_dat = union {", pov);
		// The scene is in the program's space, where z is negated against the file.
		Assert.Contains("\t\tLDX_3023_dot_dat\n\t\tLDXSeamMatrix(40,12,20,0,2,0)\n\t\tmatrix <0,0,1,0,1,0,-1,0,0,10,-24,-20>\n\t\ttexture { LDXColor1 }\n", pov);
		Assert.Contains("\t\tLDX_3001_dot_dat\n\t\tLDXSeamMatrix(80,28,40,0,10,0)\n\t\tmatrix <1,0,0,0,1,0,0,0,1,0,0,0>\n\t\ttexture { LDXColor4 }\n", pov);
		Assert.Contains("\t\tLDX_sub\n\t\tmatrix <0,0,1,0,1,0,-1,0,0,10,-48,-20>\n\t\ttexture { LDXColor1 }\n", pov);
		Assert.Contains("#declare LDXColor1 = texture {\n\tpigment { srgb <0,0.333333,0.74902> }", pov);
		Assert.Contains("#declare LDXColor14 = texture {\n\tpigment { srgb <0.94902,0.803922,0.215686> }", pov);
		Assert.Contains("object {\n\tstudio_root\n", pov);
	}

	// The model, with instructions made for it as the instruction maker makes them.
	LDrawFile OpenWithInstructions()
	{
		LDrawFile file = Open(Model);
		file.InsData = new Ins_InsData();
		file.InsData.InitWithLDrawFile(file);
		Ins_StepItemDataManager.Instance.Rebuild(file, null);
		return file;
	}

	[Fact]
	public void InstructionsSavedInAModelKeepTheirPagesAndCustomLayout()
	{
		LDrawFile file = OpenWithInstructions();
		var pref = Preferences.Instance.InstructionMakerPref;
		string id = pref.AddCustomLayout("Single", new List<Vector4> { new Vector4(-1, -1, -1, -1) });
		file.InsData.PageDataList[1].Template = Ins_PageDesign_TemplateT.Custom;
		file.InsData.PageDataList[1].CustomLayoutId = id;

		BelleMexWrapper.Instance.saveModelToLocalFileSystem(dir + "m.io");
		// Opened where the layout is not among the preferences: the file brings it along.
		pref.RemoveCustomLayout(id);
		Ins_InsData read = Load(dir + "m.io", false).InsData;

		Assert.Equal(new[] { "OneByOne ", "Custom " + id, "OneByOne " },
			read.PageDataList.ConvertAll(p => p.Template + " " + p.CustomLayoutId));
		Assert.Equal(new[] { 0, 1, 2 }, read.PageDataList.ConvertAll(p => p.SlotDataList[0].StepItemData.SerializedStepIndex));
		Assert.Contains("<CustomLayouts><CustomLayout Id=\"" + id + "\" Name=\"Single\"><Rects><Rect>-1 -1 -1 -1</Rect></Rects></CustomLayout></CustomLayouts>", read.write());
	}

	// A size guide copied and pasted is saved with its parts and their sizes.
	[Fact]
	public void ACopiedSizeGuideIsSavedWithItsParts()
	{
		LDrawFile file = OpenWithInstructions();
		var guide = new Ins_SizeGuideItemData(new List<LDrawPart> { new LDrawPart("3001.dat") });
		guide.TextureSizeList.Add(new Vector2(120, 80));
		file.InsData.PageDataList[0].SlotDataList[0].AddContentData(guide.Clone());

		BelleMexWrapper.Instance.saveModelToLocalFileSystem(dir + "m.io");
		var read = (Ins_SizeGuideItemData)Assert.Single(Load(dir + "m.io", false).InsData.PageDataList[0].SlotDataList[0].ContentDataList, c => c is Ins_SizeGuideItemData);

		Assert.Equal("3001.dat", Assert.Single(read.Parts).PartName);
		Assert.Equal(new Vector2(120, 80), Assert.Single(read.TextureSizeList));
	}

	// Instructions saved where the decimal separator is a comma open with the same step and
	// callout views where it is a point.
	[Fact]
	public void InstructionViewsSavedUnderACommaCultureReadBackElsewhere()
	{
		LDrawFile file = OpenWithInstructions();
		Ins_StepItemData subStep = file.InsData.PageDataList.Find(p => p.SlotDataList[0].StepItemData.SerializedStep.AccessPath?.Count > 0).SlotDataList[0].StepItemData;
		Ins_SerializedLDrawStep root;
		int page, slot;
		file.InsData.SimulateConvertSubmodelStepsToCallout(subStep, out root, out page, out slot);
		Ins_CallOutItemData callout = file.InsData.ConvertSubmodelStepsToCallout(root, page, slot);
		callout.GetCalloutStepDataList()[0].CameraControlInfo = new CameraControlInfo { orthographicScale = 2.5f, fai = 12.5f };
		file.InsData.PageDataList[0].SlotDataList[0].StepItemData.CameraControlInfo = new CameraControlInfo { orthographicScale = 2.5f, fai = 12.5f };

		var culture = Thread.CurrentThread.CurrentCulture;
		try
		{
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			BelleMexWrapper.Instance.saveModelToLocalFileSystem(dir + "m.io");
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			Ins_InsData read = Load(dir + "m.io", false).InsData;

			CameraControlInfo step = read.PageDataList[0].SlotDataList[0].StepItemData.CameraControlInfo;
			CameraControlInfo calloutStep = read.PageDataList.Find(p => p.SlotDataList[0].StepItemData.HasCalloutSteps()).SlotDataList[0].StepItemData.GetCallouts()[0].GetCalloutStepDataList()[0].CameraControlInfo;
			Assert.Equal(new[] { 2.5f, 12.5f, 2.5f, 12.5f }, new[] { step.orthographicScale, step.fai, calloutStep.orthographicScale, calloutStep.fai });
		}
		finally
		{
			Thread.CurrentThread.CurrentCulture = culture;
		}
	}

	[Fact]
	public void LDrawExportWritesTheModelAndItsSubmodel()
	{
		Open(Model);
		BelleMexWrapper.Instance.exportModelToLocalFileSystemAsLDraw(dir + "out");

		string ldr = File.ReadAllText(dir + "out.ldr").Replace("\r\n", "\n");
		Assert.Contains("1 1 10 -24 20 0 0 1 0 1 0 -1 0 0 3023.dat\n", ldr);
		Assert.Contains("1 1 10 -48 20 0 0 1 0 1 0 -1 0 0 sub\n", ldr);
		Assert.Contains("0 FILE sub\n", ldr);
		Assert.Contains("1 4 0 -8 0 1 0 0 0 1 0 0 0 1 3001.dat\n", ldr);
	}

	[Fact]
	public void ColladaExportHoldsPartsWithTheirMaterialsAndPlacements()
	{
		LDrawFile file = Open(Model);
		// As BelleMex.exportModelToLocalFileSystemAsCollada, with a camera of its own in place of
		// the viewport's.
		ColladaExporter exporter = ColladaExporter.Instantiate(dir + "m.dae", file, false, null, true);
		exporter.IsForEyeSight = false;
		Run(exporter.DoExport(null, new TELBEVEXCameraInfo(new GameObject("camera").AddComponent<Camera>())));

		string dae = File.ReadAllText(dir + "m.dae");
		Assert.Contains("<geometry id=\"Part-3001_dot_dat\"", dae);
		Assert.Contains("<geometry id=\"Part-3023_dot_dat\"", dae);
		Assert.Contains("<material id=\"material_id_14\" name=\"SOLID-YELLOW\">", dae);
		Assert.Contains("<diffuse><color sid=\"diffuse\"> 0.7882353 0.1019608 0.03529412 1 </color></diffuse>", dae);
		Assert.Contains("<matrix>0 0 -1 10 0 1 0 -48 1 0 0 -20 0 0 0 1</matrix>\n\t\t\t<instance_node url=\"#Node-sub\"/>", dae.Replace("\r\n", "\n"));
		Assert.Contains("<instance_node url=\"#Node-m_dot_ldr\"/>", dae);
	}

	[Fact]
	public void PartsListCountsEachPartAndColourThroughSubmodels()
	{
		Open(Model);
		BelleMexWrapper.Instance.exportPartsListToLocalFileSystemAsCSV(dir + "parts");

		string csv = File.ReadAllText(dir + "parts.csv");
		Assert.StartsWith("BLItemNo,ElementId,LdrawId,PartName,BLColorId,LDrawColorId,ColorName,ColorCategory,Qty,Weight\n", csv);
		Assert.Contains(",3001.dat,Brick  2 x  4,5,4,Red,Solid Colors,2,", csv);
		Assert.Contains(",3023.dat,Plate  1 x  2,7,1,Blue,Solid Colors,1,", csv);
		Assert.Contains(",3023.dat,Plate  1 x  2,3,14,Yellow,Solid Colors,1,", csv);
		// The weights come from the parts' metadata.
		Assert.Contains("\nTotal qty,Total Weight,,,,,,,,\n4,", csv);
	}

	[Fact]
	public void PovSceneDeclaresEachModelOnceUnderAFreeNameAndLeavesHiddenPartsOut()
	{
		// A submodel named as the scene's root, placed twice; one named outside ASCII; a hidden brick.
		string pov = Pov("0 FILE m.ldr\n0 Name: m.ldr\n" +
			"1 4 0 0 0 1 0 0 0 1 0 0 0 1 studio_root\n1 4 0 -8 0 1 0 0 0 1 0 0 0 1 studio_root\n" +
			"1 14 0 -16 0 1 0 0 0 1 0 0 0 1 br\u00fccke\n1 1 0 -40 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n" +
			"0 FILE studio_root\n0 Name: studio_root\n1 16 0 0 0 1 0 0 0 1 0 0 0 1 3023.dat\n0 NOFILE\n" +
			"0 FILE br\u00fccke\n0 Name: br\u00fccke\n1 16 0 0 0 1 0 0 0 1 0 0 0 1 3023.dat\n0 NOFILE\n",
			file => BelleMex.Instance.hideBrick(file.ActiveModel.SubLDrawPartsList[3]));
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(pov, "#declare LDX_studio_root = union"));
		Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(pov, "\t\tLDX_studio_root\n").Count);
		Assert.Contains("#declare LDX2_submodel_not_in_ascii_0 = union", pov);
		Assert.Contains("#declare studio_root1 = union", pov);
		Assert.Contains("object {\n\tstudio_root1\n", pov);
		Assert.DoesNotContain("LDX_3001_dot_dat", pov);
	}

	[Fact]
	public void MpdExportWritesEachSubmodelAsAFileBesideTheModel()
	{
		LDrawFile file = Open(Model);
		BelleMexWrapper.Instance.exportModelToLocalFileSystemAsLDraw(dir + "out.mpd");

		// The submodel's name lacks .ldr: it is written under sub.ldr, and keeps its name after.
		Assert.Contains("1 1 10 -48 20 0 0 1 0 1 0 -1 0 0 sub.ldr", File.ReadAllText(dir + "out.mpd"));
		Assert.Contains("1 14 0 0 0 1 0 0 0 1 0 0 0 1 3023.dat", File.ReadAllText(dir + "sub.ldr"));
		Assert.Equal("sub", file.SubModels[1].FileName);
	}

	[Fact]
	public void PartsListAsTsvSeparatesWithTabs()
	{
		Open(Model);
		BelleMexWrapper.Instance.exportPartsListToLocalFileSystemAsCSV(dir + "parts.tsv");

		string tsv = File.ReadAllText(dir + "parts.tsv");
		Assert.StartsWith("BLItemNo\tElementId\tLdrawId\tPartName\tBLColorId\tLDrawColorId\tColorName\tColorCategory\tQty\tWeight\n", tsv);
		Assert.Contains("\t3001.dat\tBrick  2 x  4\t5\t4\tRed\tSolid Colors\t2\t", tsv);
		Assert.Contains("\nTotal qty\tTotal Weight\t\t\t\t\t\t\t\t\n4\t", tsv);
	}
}
