/*
 * Tests reading, writing, saving and reopening LDraw models, unlinking and force-linking
 * submodels, and the voxel cells built from surfaces. Most tests build an LDrawFile from the
 * shared Lines, either through initWithLines or by writing Text to a file and reading it back
 * through Open. They then compare write(false) with the expected text or inspect the parts and
 * submodels it produced. Open and some tests clear the library's submodels first, so one test's
 * sub.ldr or a.ldr is not found by the next. TempPath puts each file in a fresh random directory,
 * so reused names such as main.ldr or saved.io never meet an earlier file.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ModelTests
{
	// A main model of two steps, a brick and a turned submodel, and the submodel holding a plate.
	static readonly string[] Lines =
	{
		"0 FILE main.ldr", "0 Main", "0 Name: main.ldr", "0 Author: tester",
		"1 4 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat", "0 STEP",
		"1 14 20 -8 10 0 0 1 0 1 0 -1 0 0 sub.ldr", "0 STEP",
		"0 FILE sub.ldr", "0 Sub", "0 Name: sub.ldr", "0 Author: tester",
		"1 1 0 0 0 1 0 0 0 1 0 0 0 1 3023.dat", "0 STEP",
	};

	/// <summary>
	/// CRLF between lines and after the last one is the form write(false) is compared against.
	/// </summary>
	static string Text { get { return string.Join("\r\n", Lines) + "\r\n"; } }

	static LDrawFile Open(string path)
	{
		// As BelleMex opens a model: the last model's submodels leave the library first.
		ModelLibrary.Instance.clearSubModelLibrary();
		// Stays null unless the loader's callback hands over a file, which is how the archive
		// holding no model comes back as null.
		LDrawFile opened = null;
		LDrawFileLoader loader = new LDrawFileLoader();
		loader.set(path, f => opened = f);
		// The result is read as soon as doWork returns, so the test relies on the callback having
		// run by then.
		loader.doWork();
		return opened;
	}

	static string TempPath(string name)
	{
		string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(dir);
		return Path.Combine(dir, name);
	}

	[Fact]
	public void ModelWithStepsAndSubmodelWritesBackItsLines()
	{
		string path = TempPath("main.ldr");
		File.WriteAllText(path, Text);
		LDrawFile file = Open(path);

		Assert.Equal(Text, file.write(false));
		// The second step's first primitive is the reference to sub.ldr, and SubModels[1] is
		// sub.ldr itself.
		LDrawPart sub = (LDrawPart)file.SubModels[0].Steps[1].SubPrimitives[0];
		Assert.Same(file.SubModels[1], sub.Model);
		Assert.Equal("3023.dat", file.SubModels[1].SubLDrawPartsList[0].PartName);
	}

	[Fact]
	public void UnlinkedSubmodelKeepsItsFaces()
	{
		// The submodel's step holds a triangle beside its plate; the instance's own copy holds both.
		const string Triangle = "3 4 0.000 0.000 0.000 20.000 0.000 0.000 0.000 0.000 20.000";
		var lines = new System.Collections.Generic.List<string>(Lines);
		// Index 13 is sub.ldr's STEP line, so the triangle lands after the plate, inside the same
		// step.
		lines.Insert(13, Triangle);
		ModelLibrary.Instance.clearSubModelLibrary();
		LDrawFile file = new LDrawFile();
		file.initWithLines(lines.ToArray());
		LDrawPart sub = (LDrawPart)file.SubModels[0].Steps[1].SubPrimitives[0];

		LDrawModel copy = BelleMex.Instance.unlinkFromSubModel(file, sub);

		// The copy is a model of its own, not the library's shared submodel.
		Assert.NotSame(file.SubModels[1], copy);
		Assert.Contains("\r\n" + Triangle + "\r\n", copy.write(false));
	}

	[Fact]
	public void PartMatrixAndColourSurviveWritingAndReading()
	{
		LDrawFile file = new LDrawFile();
		file.initWithLines(Lines);
		LDrawPart brick = file.SubModels[0].SubLDrawPartsList[0];
		brick.ColorCode = 2;
		brick.TransformMatrix = Matrix4x4.TRS(new Vector3(12.5f, -32f, 40f), Quaternion.Euler(30f, 45f, 0f), Vector3.one);

		LDrawFile again = new LDrawFile();
		// Splitting on '\n' leaves a '\r' on each line and an empty last entry, so the text is
		// read back much as a file would be.
		again.initWithLines(file.write(false).Split('\n'));
		LDrawPart read = again.SubModels[0].SubLDrawPartsList[0];
		Assert.Equal(2, read.ColorCode);
		// The sixteen indexes cover the whole 4x4 matrix. Values pass through text, so they are
		// compared to four decimal places.
		for (int i = 0; i < 16; i++)
			Assert.Equal(brick.TransformMatrix[i], read.TransformMatrix[i], 4);
	}

	[Fact]
	public void SavedArchiveOpensAgainWithItsParts()
	{
		LDrawFile file = new LDrawFile();
		file.initWithLines(Lines);
		string path = TempPath("saved.io");

		BelleMex.Instance.saveModelToLocalFileSystem(path, file);
		LDrawFile opened = Open(path);

		// Saving names the main model after the archive.
		Assert.Equal(Text.Replace("main.ldr", "saved.io"), opened.write(false));
		// A model that is not null shows that the brick's part was found again after reopening.
		Assert.False(opened.SubModels[0].SubLDrawPartsList[0].Model.isNullModel);
	}

	[Fact]
	public void SavingOverAnArchiveReplacesIt()
	{
		LDrawFile file = new LDrawFile();
		file.initWithLines(Lines);
		string path = TempPath("saved.io");
		BelleMex.Instance.saveModelToLocalFileSystem(path, file);
		file.SubModels[0].SubLDrawPartsList[0].ColorCode = 2;

		BelleMex.Instance.saveModelToLocalFileSystem(path, file);

		Assert.Equal(2, Open(path).SubModels[0].SubLDrawPartsList[0].ColorCode);
		// Saving over an existing archive leaves no .backup file beside it.
		Assert.False(File.Exists(path + ".backup"));
	}

	[Fact]
	public void PlainArchiveOpensAndOneWithoutAModelDoesNot()
	{
		// Older archives carry the model without a password; one holding no model opens as nothing.
		string plain = TempPath("plain.io");
		string empty = TempPath("empty.io");
		using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
		{
			// A plain zip with no password, holding the model under its own entry name.
			zip.AddEntry("model.ldr", Text);
			zip.Save(plain);
		}
		using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
		{
			zip.AddEntry("notes.txt", "none");
			zip.Save(empty);
		}

		Assert.Equal(Text, Open(plain).write(false));
		Assert.Null(Open(empty));
	}

	[Fact]
	public void OtherFileFormsKeepTheirLines()
	{
		// Models ended by "0 NOFILE" (written without it), an inverted part, a direct colour and
		// a turned step; and a file of one model, written without "0 FILE".
		string[] nofile =
		{
			"0 FILE main.ldr", "0 Main", "0 Name: main.ldr", "0 Author: ",
			"0 BFC INVERTNEXT", "1 0x2FF0000 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat", "0 ROTSTEP 30.000 45.000 0.000 ABS",
			"1 16 0 0 0 1 0 0 0 1 0 0 0 1 sub.ldr", "0 STEP", "0 NOFILE", "",
			"0 FILE sub.ldr", "0 Sub", "0 Name: sub.ldr", "0 Author: ",
			"1 1 0 0 0 1 0 0 0 1 0 0 0 1 3023.dat", "0 STEP", "0 NOFILE",
		};
		string[] single = { "0 Plate", "0 Name: single.ldr", "0 Author: tester", "1 1 0 0 0 1 0 0 0 1 0 0 0 1 3023.dat", "0 STEP" };

		foreach (string[] lines in new[] { nofile, single })
		{
			LDrawFile file = new LDrawFile();
			file.initWithLines(lines);
			// Blank lines are dropped along with "0 NOFILE". Every other line, including the
			// direct colour and the ROTSTEP, must come back unchanged.
			string expected = string.Join("\r\n", System.Array.FindAll(lines, l => l != "0 NOFILE" && l != "")) + "\r\n";
			Assert.Equal(expected, file.write(false));
		}
	}

	[Fact]
	public void ForcedLinkTakesASubmodelHoldingMoreThanTheMainOne()
	{
		// b.ldr holds a.ldr's two bricks and one more part beyond them: a third brick, or a plate
		// that a.ldr does not hold.
		foreach (string extra in new[] { "1 4 80 0 0 1 0 0 0 1 0 0 0 1 3001.dat", "1 1 80 0 0 1 0 0 0 1 0 0 0 1 3023.dat" })
		{
			const string Bricks = "1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat|1 4 40 0 0 1 0 0 0 1 0 0 0 1 3001.dat";
			ModelLibrary.Instance.clearSubModelLibrary();
			LDrawFile file = new LDrawFile();
			// The main model places a.ldr at the origin and b.ldr 100 units up the y axis, at y
			// -100.
			file.initWithLines(("0 FILE m.ldr|0 Name: m.ldr|1 16 0 0 0 1 0 0 0 1 0 0 0 1 a.ldr|1 16 0 -100 0 1 0 0 0 1 0 0 0 1 b.ldr|" +
				"0 FILE a.ldr|0 Name: a.ldr|" + Bricks + "|0 FILE b.ldr|0 Name: b.ldr|" + Bricks + "|" + extra).Split('|'));
			BelleMex.Instance.openModelByLDrawFile(file);
			var parts = new System.Collections.Generic.List<LDrawPart>(file.SubModels[0].SubLDrawPartsList);

			// Every part in the list is linked to a.ldr's model, even the b.ldr reference, which
			// holds more parts.
			BelleMex.Instance.forceLinkSubModels(file, parts[0].Model, parts);

			Assert.Same(parts[0].Model, parts[1].Model);
			// Linking swaps the model but keeps the part's own place.
			Assert.Equal(new Vector3(0, -100, 0), parts[1].Position);
		}
	}

	[Fact]
	public void SurfaceCellsDirectionFollowsTheNormalsCombinedAfterItWasRead()
	{
		WorldInfo cell = new WorldInfo(WorldStateT.Surface, Vector3.up, new[] { 1, 1, 1 }, Color.white);
		Assert.Equal(NormalDirectionT.YPlus, cell.NormalDirection);

		// The added normal outweighs the first one, so the cell's direction flips to point down.
		cell.combine(WorldStateT.Surface, new Vector3(0, -3, 0), new[] { 1, 1, 1 }, Color.white);

		Assert.Equal(NormalDirectionT.YMinus, cell.NormalDirection);
	}

	[Fact]
	public void TexturedObjColoursItsCellsFromTheRowsItsVCountsUpTo()
	{
		// A box whose corners all read the texture at v 0.25, in the lower half; the texture's
		// lower two rows are blue and its upper two red.
		string obj = TempPath("box.obj");
		string dir = Path.GetDirectoryName(obj) + "/";
		// Rows 0 and 1 are blue and rows 2 and 3 red. v 0.25 on four rows reaches row 1, so every
		// cell should be blue.
		Texture2D tex = new Texture2D(1, 4);
		for (int y = 0; y < 4; y++)
			tex.SetPixel(0, y, y < 2 ? Color.blue : Color.red);
		File.WriteAllBytes(dir + "box.png", tex.EncodeToPNG());
		File.WriteAllText(dir + "box.mtl", "newmtl skin\nmap_Kd box.png\n");
		// An 11 by 13.2 by 11 box of six quads, with every corner using the single texture
		// coordinate.
		File.WriteAllText(obj, "v 0 0 0\nv 11 0 0\nv 11 0 11\nv 0 0 11\nv 0 13.2 0\nv 11 13.2 0\nv 11 13.2 11\nv 0 13.2 11\nvt 0.5 0.25\nusemtl skin\n" +
			"f 1/1 2/1 3/1 4/1\nf 5/1 8/1 7/1 6/1\nf 1/1 5/1 6/1 2/1\nf 2/1 6/1 7/1 3/1\nf 3/1 7/1 8/1 4/1\nf 4/1 8/1 5/1 1/1\n");

		WorldInfo[,,] world = Import3DModel.Voxelize(obj, 12, 1, 4, true, 1);

		int surface = 0;
		// Cells outside the shape are null, so they are skipped.
		foreach (WorldInfo cell in world)
			if (cell != null && cell.state == WorldStateT.Surface)
			{
				surface++;
				Assert.Equal(Color.blue, cell.color);
			}
		// Without this check, an empty world would pass the colour assertions without testing
		// anything.
		Assert.NotEqual(0, surface);
	}
}
