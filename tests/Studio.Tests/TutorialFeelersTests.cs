using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// The tutorial's feelers missions in the builder's scene as the start builds it: the search for the
// levers, then the levers dragged from the palette onto the brick, each moving the tutorial on.
public class TutorialFeelersTests : IDisposable
{
	readonly AppDomain domain;

	public TutorialFeelersTests()
	{
		domain = AppDomain.CreateDomain("TutorialFeelersTests", null, AppDomain.CurrentDomain.SetupInformation);
	}

	public void Dispose()
	{
		try { AppDomain.Unload(domain); }
		catch (CannotUnloadAppDomainException) { }
	}

	static void Frames(int n)
	{
		for (int i = 0; i < n; i++) { System.Threading.Thread.Sleep(5); PlayerLoopHost.RunFrame(0.02f); }
	}

	static int Stage { get { return (int)typeof(TutorialManager).GetField("m_stage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(TutorialManager.Instance); } }

	static GameObject Tile(string part)
	{
		for (int i = 0; i < 500; i++)
		{
			Transform tile = GalleryPanel.current.transform.Find("Grid/" + part);
			if (tile != null && tile.gameObject.activeInHierarchy) return tile.gameObject;
			Frames(1);
		}
		throw new Exception("no tile " + part);
	}

	// Presses the palette's tile, moves the pointer over the view onto the stud at world, and lets
	// go there.
	static void DragOnto(string part, Vector3 world)
	{
		Viewport view = ViewportsManager.Instance.CurrentViewport;
		UICamera.Press(Tile(part));
		Frames(2);
		Vector3 at = view.ViewportBrickControl.GetComponentInChildren<Camera>().WorldToScreenPoint(world);
		foreach (float away in new[] { 300f, 150f })
		{
			Input.SetMousePosition(at - new Vector3(away, away, 0));
			Frames(2);
		}
		Input.SetMousePosition(at);
		Frames(5);
		UICamera.Release(view.gameObject);
		Frames(5);
	}

	[Fact]
	public void TheLeversAreFoundBySearchAndPlacedFromThePalette()
	{
		domain.DoCallBack(() => {
			StartScene.Load("TutorialFeelersTests");
			for (int i = 0; i < 3000 && UICamera.filterEventNotifyByTag.Count > 0; i++) Frames(1);
			Frames(10);

			TutorialManager.Instance.StartTutorial();
			Frames(5);
			UICamera.Click(GameObject.Find("TutorialWidget_Start(Clone)").GetComponent<Tutorial_Start>().startButton.gameObject);
			for (int i = 0; i < 3000 && Stage < 2; i++) Frames(1);
			Frames(10);
			// On to the search mission, as its Next button does from the one before it.
			typeof(TutorialManager).GetField("m_stage", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(TutorialManager.Instance, 10);
			UICamera.Click(GameObject.Find("TutorialWidget_Mission(Clone)").GetComponent<Tutorial_Mission>().nextButton.gameObject);
			Frames(5);
			Assert.Equal(11, Stage);

			UIInput search = SearchBox.Current.transform.Find("text").GetComponent<UIInput>();
			search.value = "lever small";
			search.Submit();
			for (int i = 0; i < 3000 && Stage < 12; i++) Frames(1);
			Assert.Equal(12, Stage);

			DragOnto("4592.dat", new Vector3(-90, -64, -10));
			DragOnto("4592.dat", new Vector3(-90, -64, 10));
			DragOnto("4593.dat", new Vector3(-90, -64, -10));
			DragOnto("4593.dat", new Vector3(-90, -64, 10));
			for (int i = 0; i < 3000 && Stage < 13; i++) Frames(1);
			Assert.Equal(13, Stage);
		});
	}
}
