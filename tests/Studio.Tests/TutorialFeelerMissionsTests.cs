using System;
using System.Reflection;
using UnityEngine;
using Xunit;
using static EmptyModelScene;

// The tutorial's feeler missions (13 select the levers with Ctrl, 14 make them black, 15 make the
// shell red) in the builder's scene as the start builds it, each reached with Next and done by the
// user's clicks, after which the tutorial moves on by itself.
public class TutorialFeelerMissionsTests : IClassFixture<EmptyModelScene>
{
	static int Stage { get { return (int)typeof(TutorialManager).GetField("m_stage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TutorialManager.Instance); } }

	// The mission before the given one is open; Next (as the user clicks it) opens the given one.
	static void OpenMission(int stage)
	{
		typeof(TutorialManager).GetField("m_stage", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(TutorialManager.Instance, stage - 1);
		TutorialManager.Instance.GotoNextTutorial();
		Frames(5);
		Assert.Equal(stage, Stage);
	}

	// A left click over the view where the given point of the model shows.
	static void ClickModelAt(Vector3 at)
	{
		Input.SetMousePosition(ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.GetComponentInChildren<Camera>().WorldToScreenPoint(at));
		UICamera.Click(ViewportsManager.Instance.CurrentViewport.OrbitControl.parentGO);
		Frames(3);
	}

	// Opens the colour finder from the current colour and clicks the colour's tile.
	static void PickColour(int colorCode)
	{
		UICamera.Click(GameObject.Find("CurrentColor").transform.Find("DefaultWidget/PrimaryColor").gameObject);
		Frames(3);
		UICamera.Click(ColorFinder.current.transform.Find("CP_Scroll View Parent/ColorTilesScrollViewParent/ColorTilesScrollView/flowLayout/Solid Colors/Container/" + colorCode).gameObject);
		Frames(3);
	}

	[Fact]
	public void HoldingCtrlAndClickingTheFourLeverPartsCompletesTheSelectMission()
	{
		EmptyModelScene.Domain.DoCallBack(() => {
			OpenMission(13);
			Input.SetKey(KeyCode.LeftControl, true);
			// The two bases' tops beside the sticks, then the two sticks.
			foreach (Vector3 at in new[] { new Vector3(-105, -64, -10), new Vector3(-105, -64, 10), new Vector3(-90, -76, -10), new Vector3(-90, -76, 10) })
				ClickModelAt(at);
			Input.SetKey(KeyCode.LeftControl, false);
			Frames(60);
			Assert.Equal(14, Stage);
		});
	}

	[Fact]
	public void PickingBlackForTheSelectedLeversCompletesTheirColourMission()
	{
		EmptyModelScene.Domain.DoCallBack(() => {
			OpenMission(14);
			PickColour(0);
			Frames(60);
			Assert.Equal(15, Stage);
		});
	}

	[Fact]
	public void PickingRedForTheSlopeCompletesTheShellColourMission()
	{
		EmptyModelScene.Domain.DoCallBack(() => {
			OpenMission(15);
			// Clicked again until the slope, whose collider its loader may still be making, is selected.
			LDrawPart slope = BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList.Find(p => p.PartName == "3298.dat");
			for (int i = 0; i < 100 && !SelectionManager.Instance.isAlreadySelecting(slope); i++) { System.Threading.Thread.Sleep(10); ClickModelAt(new Vector3(-30, -56, 0)); }
			PickColour(4);
			Frames(60);
			Assert.Equal(16, Stage);
		});
	}
}
