using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

// The TELBEVEX render request's scene, and its requests to the render
// servers (stubs/RenderServer, on the fixed ports the dialog names).
public class TelbevexTests : IDisposable
{
	// Two submodels, three colours.
	const string Model =
		"0 FILE m.ldr\n0 Name: m.ldr\n1 16 0 0 0 1 0 0 0 1 0 0 0 1 a.ldr\n1 16 80 0 0 1 0 0 0 1 0 0 0 1 b.ldr\n0 NOFILE\n" +
		"0 FILE a.ldr\n0 Name: a.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 1 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n" +
		"0 FILE b.ldr\n0 Name: b.ldr\n1 14 0 0 0 1 0 0 0 1 0 0 0 1 3023.dat\n0 NOFILE\n";

	readonly string dir = Path.Combine(Path.GetTempPath(), "telbevex-" + Guid.NewGuid().ToString("N")) + "/";

	public TelbevexTests()
	{
		Directory.CreateDirectory(dir);
		File.WriteAllText(dir + "m.mpd", Model);
		ExportTests.Load(dir + "m.mpd", true);
	}

	public void Dispose()
	{
		Directory.Delete(dir, true);
	}

	byte[] Scene(byte[] geometry)
	{
		// The view's camera, which the program's scene takes when given none.
		var camera = new TELBEVEXCameraInfo(new GameObject("camera").AddComponent<Camera>());
		byte[] scene = null;
		ExportTests.Run(BelleMex.Instance.exportModelAsCollada_Eyesight(dir + "m.dae", BelleMex.Instance.LoadedFile, geometry, null, camera, d => scene = d));
		return scene;
	}

	[Fact]
	public void TheRequestsSceneDefinesTheStudLogoItPlaces()
	{
		// The dialog's box "logo on stud" unticked; the render settings keep the logo.
		Preferences.Instance.TELBEVEXRendererConfig.IsUsingLegoLogoOnStud = false;
		var menu = new GameObject("Menu").AddComponent<MenuHandler>();
		var dialog = new GameObject("Dialog");
		dialog.SetActive(false);
		TELBEVEXRenderDialog.current = dialog.AddComponent<TELBEVEXRenderDialog>();
		try
		{
			bool ready = false;
			menu.HandleRenderImage_TELBEVEX(delegate { ready = true; });
			for (int i = 0; i < 1000 && !ready; i++) PlayerLoopHost.RunFrame();

			// The scene places a logo on each stud; the geometry the dialog exported defines it.
			string dae = Encoding.UTF8.GetString(Scene(TELBEVEXRenderDialog.current.DaeData));
			Assert.Contains("<instance_geometry url=\"#logo-lego\">", dae);
			Assert.Contains("<geometry id=\"logo-lego\"", dae);
		}
		finally
		{
			TELBEVEXRenderDialog.current = null;
			UnityEngine.Object.DestroyImmediate(dialog);
			UnityEngine.Object.DestroyImmediate(menu.gameObject);
		}
	}

	[Fact]
	public void ThreeRequestsInASessionEachReachTheRenderServer()
	{
		byte[] scene = Scene(null);
		using (new StandIn("RenderServer", 3002, dir))
		{
			// Two previews (each asks :3002 for a preview server first), then the render itself.
			Assert.NotNull(TELBEVEXRenderDialog.RequestRenderForPreview(scene));
			Assert.NotNull(TELBEVEXRenderDialog.RequestRenderForPreview(scene));
			Assert.Contains("\"queued\"", Encoding.UTF8.GetString(TELBEVEXRenderDialog.RequestRender("m", null, scene)));
		}
	}
}
