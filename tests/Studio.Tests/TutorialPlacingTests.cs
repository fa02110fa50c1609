using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The tutorial's building missions in the builder's scene as the start builds it, done by the
// pointer over the view, in an application domain of their own (as BuilderSceneTests).
public class TutorialPlacingTests
{
	static void Frames(int n)
	{
		for (int i = 0; i < n; i++) PlayerLoopHost.RunFrame(0.02f);
	}

	static void Until(Func<bool> done)
	{
		for (int i = 0; i < 3000 && !done(); i++) { System.Threading.Thread.Sleep(10); Frames(1); }
	}

	static int Stage { get { return (int)typeof(TutorialManager).GetField("m_stage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(TutorialManager.Instance); } }

	static void PointAt(Vector3 at)
	{
		Input.SetMousePosition(at);
		Frames(2);
	}

	// Mission 8: the 1x2 brick, pressed and dragged onto the plate, follows the pointer after the
	// release and is dropped there by the next click; the mission then moves on by itself.
	static void PlaceTheBrickOnThePlate()
	{
		StartScene.Load("TutorialPlacingTests");
		Frames(30);
		if (!TutorialManager.IsOnTutorialMode) TutorialManager.Instance.StartTutorial();
		// Until the start window is up and the progress windows (which take the clicks) have gone.
		Until(() => GameObject.Find("TutorialWidget_Start(Clone)") != null && GameObject.Find("ProgressBox(Clone)") == null);
		UICamera.Click(GameObject.Find("TutorialWidget_Start(Clone)").transform.Find("startButton").gameObject);
		Until(() => Stage == 2 && GameObject.Find("TutorialWidget_Mission(Clone)") != null);
		Frames(5);
		for (int i = 0; i < 6 && Stage < 8; i++)
		{
			UICamera.Click(GameObject.Find("TutorialWidget_Mission(Clone)").GetComponent<Tutorial_Mission>().nextButton.gameObject);
			Frames(5);
		}

		Camera camera = ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.GetComponentInChildren<Camera>();
		LDrawPart brick = BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList[0];
		LDrawPart plate = BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList[1];
		Vector3 from = camera.WorldToScreenPoint(brick.Position), to = camera.WorldToScreenPoint(plate.Position + new Vector3(0, -24, 0));
		PointAt(from + new Vector3(3, 3, 0));
		PointAt(from);
		Input.SetMouseButton(0, true);
		Frames(2);
		for (int i = 1; i <= 8; i++) PointAt(Vector3.Lerp(from, to, i / 8f));
		Input.SetMouseButton(0, false);
		Frames(2);
		Assert.True(SelectionManager.Instance.IsOnDraggingBrick);
		Input.SetMouseButton(0, true);
		Frames(2);
		Input.SetMouseButton(0, false);
		Frames(2);
		Assert.False(SelectionManager.Instance.IsOnDraggingBrick);
		Until(() => Stage == 9);
		Assert.Equal(9, Stage);
	}

	[Fact]
	public void TheBrickDraggedOntoThePlateCompletesItsMission()
	{
		AppDomain domain = AppDomain.CreateDomain("TutorialPlacingTests", null, AppDomain.CurrentDomain.SetupInformation);
		try { domain.DoCallBack(PlaceTheBrickOnThePlate); }
		finally
		{
			try { AppDomain.Unload(domain); }
			catch (CannotUnloadAppDomainException) { }
		}
	}
}
