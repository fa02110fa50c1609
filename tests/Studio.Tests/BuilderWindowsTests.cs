using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static EmptyModelScene;

// The builder's colour finder (a scene row of start/Program.cs), the New Palette and password windows
// (src/Resources/Prefabs.txt), the dialog before the instruction maker, the currency of a first start,
// Import 3D Model, Set Camera Angle, the palette category's popup and the LXF export result, used as a
// user uses them.
public class BuilderWindowsTests : IClassFixture<EmptyModelScene>
{
	// A user's pointer reaches only an object with a collider.
	static void Click(GameObject go)
	{
		Assert.NotNull(go.GetComponent<Collider>());
		UICamera.Click(go);
		for (int i = 0; i < 2; i++) PlayerLoopHost.RunFrame(0.02f);
	}

	// The finder focuses its filter: "trans" leaves Trans-Clear (47) alone, "zzqx" nothing, and "orange"
	// submitted makes orange (25) current.
	[Fact]
	public void ColourFinderFilterKeepsTheMatchingColoursAndSubmitPicksTheOne()
	{
		In(() => {
			Click(GameObject.Find("PrimaryColor"));
			UIInput filter = UIInput.selection;
			Func<string, string> shown = text => {
				filter.Set(text);
				PlayerLoopHost.RunFrame(0.02f);
				List<string> codes = new List<string>();
				foreach (ColorTile tile in GameObject.Find("ColorTilesScrollView").GetComponentsInChildren<ColorTile>())
					codes.Add(tile.name);
				return string.Join(" ", codes);
			};
			Assert.Equal("47", shown("trans"));
			Assert.Equal("", shown("zzqx"));
			filter.Set("orange");
			filter.Submit();
			Assert.Equal(25, BelleMex.Instance.CurrentLDrawColor.LDrawColorCode);
		});
	}

	// Both windows show OK and Cancel; OK hands on the typed text (and the palette's type, by its submodel
	// toggle), Cancel closes the window.
	[Fact]
	public void NewPaletteAndPasswordWindowsOkAndCancelDoTheirJobs()
	{
		In(() => {
			string got = null;
			CreateNewPaletteWindow palette = CreateNewPaletteWindow.Instantiate("Name", "Create New Palette", "Windows test palette");
			TextInputWindow password = TextInputWindow.Instantiate("Password for the session", "Host Build Together");
			palette.onSubmit += (name, type) => got = name + " " + type;
			password.onSubmit += text => got += " " + text;
			Assert.Equal("OK Cancel OK Cancel", string.Join(" ", new[] { palette.okButton, palette.cancelButton, password.okButton, password.cancelButton }
				.Select(b => b.GetComponentInChildren<UILabel>().text)));
			password.input.value = "secret";
			Click(palette.submodelToggle.gameObject);
			Click(palette.okButton.gameObject);
			Click(password.okButton.gameObject);
			Assert.Equal("Windows test palette Submodel secret", got);
			palette = CreateNewPaletteWindow.Instantiate("Name", "Create New Palette", "");
			password = TextInputWindow.Instantiate("Password for the session", "Host Build Together");
			Click(palette.cancelButton.gameObject);
			Click(password.cancelButton.gameObject);
			Assert.True(palette == null && password == null);
		});
	}

	// The dialog before the instruction maker takes clicks while it filters by its own tag: Don't show
	// again turns the setting on and back off, Cancel closes it.
	[Fact]
	public void SwitchingToTheInstructionMakerDialogsButtonsTakeClicks()
	{
		In(() => {
			SwitchingToInstructionMakerDialog dialog = SwitchingToInstructionMakerDialog.Instantiate();
			Frames(1);
			bool before = Preferences.Instance.BelleMexConfig.DontShowSwitchingToInstructionModeDialog2;
			Click(dialog.m_Button_DontShowAgain.gameObject);
			Assert.NotEqual(before, Preferences.Instance.BelleMexConfig.DontShowSwitchingToInstructionModeDialog2);
			Click(dialog.m_Button_DontShowAgain.gameObject);
			Click(dialog.m_Button_Cancel.gameObject);
			Assert.True(dialog == null);
		});
	}

	// A first start's settings, saved, keep US dollars by name, as Preferences shows them.
	[Fact]
	public void AFirstStartsSavedSettingsShowTheCurrencysName()
	{
		In(() => {
			PlayerPrefs.DeleteKey("BelleMexConfig");
			Preferences.Instance.LoadAll();
			Preferences.Instance.SaveAll();
			PreferencesWindow window = PreferencesWindow.Instantiate();
			PlayerLoopHost.RunFrame(0.02f);
			Assert.Equal("US Dollar", window.transform.Find("Contents/GeneralContent/Currency/PanelforDropDownMenu/DropDownMenuForCurrency/name").GetComponent<UILabel>().text);
			UnityEngine.Object.DestroyImmediate(window.gameObject);
		});
	}

	// Import 3D Model: 4 typed into the size (Return submits it) and every brick but the 1x2 turned off
	// import a unit cube as 4 x 4 x 4 cells of 1x2 bricks.
	[Fact]
	public void Import3DModelImportsTheCubeAtTheTypedSizeWithTheChosenBrick()
	{
		In(() => {
			string cube = Path.Combine(Path.GetTempPath(), "cube.obj");
			File.WriteAllText(cube, "v 0 0 0\nv 1 0 0\nv 1 0 1\nv 0 0 1\nv 0 1 0\nv 1 1 0\nv 1 1 1\nv 0 1 1\n" +
				"f 1 2 3 4\nf 5 8 7 6\nf 1 5 6 2\nf 2 6 7 3\nf 3 7 8 4\nf 4 8 5 1\n");
			Environment.SetEnvironmentVariable("STUDIO_FILE_DIALOG", cube);
			using (StandIn services = new StandIn("OnlineServices"))
			{
				PriviNexAPIClient.ServiceURL = "http://127.0.0.1:" + services.Port;
				PriviNexManager.Instance.logIn("tester", "tester-pass");
			}
			MenuHandler.Current.handleMenuSelection("Import 3D Model");
			Frames(5);
			Import3DModelDialog dialog = Import3DModelDialog.current;
			Click(dialog.m_Input_ResultSize.gameObject);
			UIInput.selection.Insert("4");
			Input.SetKey(KeyCode.Return, true);
			Frames(1);
			Input.SetKey(KeyCode.Return, false);
			Assert.True(dialog.m_Input_ResultSize.value == "4" && UIInput.selection == null);
			foreach (string size in new[] { "1x3", "1x4", "1x6", "1x8", "2x2", "2x3", "2x4", "2x6", "2x8" })
				Click(dialog.transform.Find("m_Button_" + size).gameObject);
			Click(dialog.m_Button_Import.gameObject);
			for (int i = 0; i < 500 && dialog != null; i++) Frames(1);
			Environment.SetEnvironmentVariable("STUDIO_FILE_DIALOG", null);
			Assert.Equal(32, SelectionManager.Instance.SelectingList.Count(p => p.PartName == "3004.dat"));
			Assert.Equal(32, SelectionManager.Instance.SelectingCount);
		});
	}

	// Set Rotation in a step's popup (right click) opens Set Camera Angle; the typed angles turn the
	// camera and are kept in the step.
	[Fact]
	public void SetCameraAngleTurnsTheStepsCameraToTheTypedAngles()
	{
		In(() => {
			BelleMexWrapper.Instance.newEmptyModel();
			Frames(5);
			LDrawStep step = BelleMex.Instance.LoadedFile.ActiveModel.LastStep;
			UICamera.Click(GameObject.Find("StepItem(Clone)/title_tr"), 1);
			Frames(2);
			Click(GameObject.Find("Set Rotation"));
			SetCameraAngleWindow window = UnityEngine.Object.FindObjectOfType<SetCameraAngleWindow>();
			window.angleXInput.value = "30";
			window.angleYInput.value = "45";
			Click(window.setButton.gameObject);
			Assert.Equal(-30 * Mathf.Deg2Rad, step.CameraControlInfo.fai, 4);
			Assert.Equal(45 * Mathf.Deg2Rad, step.CameraControlInfo.theta, 4);
		});
	}

	// A palette category's popup (right click on its title): Delete all hides its parts from the master
	// palette; the alert's check box, ticked, keeps that alert from showing again.
	[Fact]
	public void PaletteCategorysDeleteAllHidesItsPartsAndTheAlertKeepsItsCheckBox()
	{
		In(() => {
			UICamera.Click(GameObject.Find("flowlayout/Bricks/Title"), 1);
			Frames(2);
			Click(GameObject.Find("Title_PopUp/FlowLayout/Delete all"));
			AlertWindowWithCheckBox alert = UnityEngine.Object.FindObjectOfType<AlertWindowWithCheckBox>();
			Click(alert.checkBox.gameObject);
			Click(alert.okButton.gameObject);
			Assert.True(Preferences.Instance.BelleMexConfig.DontShowAlertOnHidePartFromMasterPalette);
			Assert.Contains(BucketLibrary.Instance.HiddenParts.AllBucketItemList, item => item.ModelName == "3001");
		});
	}
}
