using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static EmptyModelScene;

// The builder's colour finder (a scene row of start/Program.cs), the New Palette and password windows
// (src/Resources/Prefabs.txt), the dialog before the instruction maker and the currency of a first start,
// used as a user uses them.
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

	// Both windows show OK and Cancel; OK hands on the typed text, Cancel closes the window.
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
			Click(palette.okButton.gameObject);
			Click(password.okButton.gameObject);
			Assert.Equal("Windows test palette Part secret", got);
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
}
