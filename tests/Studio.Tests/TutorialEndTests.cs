using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The tutorial's last missions and its way back in: the hinge mission's lever, the welcome
// screen's Start Tutorial.
public class TutorialEndTests : System.IDisposable
{
	GameObject m_worldObject;

	public void Dispose()
	{
		SelectionManager.Instance.clearSelection();
		if (m_worldObject == null)
			return;
		GameWorld.Current = null;
		Object.DestroyImmediate(m_worldObject);
	}

	// The lever stands on its base as the hinge mission places it; the hinge tool turns it about
	// a level axis, so it can tilt as the mission asks.
	[Fact]
	public void HingeToolTiltsTheLeverOnItsBase()
	{
		for (int wait = 0; !(ConnectivityLibrary.Instance.isConnectivityForModelLoaded("4592.dat") && ConnectivityLibrary.Instance.isConnectivityForModelLoaded("4593.dat")) && wait < 500; wait++)
			System.Threading.Thread.Sleep(10);
		LDrawFile file = new LDrawFile();
		file.initWithLines(new[]
		{
			"1 0 -90 -64 -10 1 0 0 0 1 0 0 0 1 4592.dat",
			"1 0 -90 -64 -10 1 0 0 0 1 0 0 0 1 4593.dat",
		});
		List<LDrawPart> parts = file.SubModels[0].SubLDrawPartsList;
		m_worldObject = new GameObject("World");
		m_worldObject.SetActive(false);
		GameWorld.Current = m_worldObject.AddComponent<GameWorld>();
		GameWorld.Current.LDrawPartToDrawableElementDic = new Dictionary<LDrawPart, DrawableElement>();
		GlobalConnectivityManager.Instance.initEventListenerForGameWorld();
		foreach (LDrawPart part in parts)
		{
			GameWorld.Current.LDrawPartToDrawableElementDic.Add(part, null);
			GlobalConnectivityManager.Instance.addPart(part);
		}
		SelectionManager.Instance.addToSelection(parts[1]);

		ICollection<IConnectivity> points;
		Assert.True(m_worldObject.AddComponent<ToolBar_Hinge>().isRotatible(out points));
		IConnectivity point = Assert.Single(points);
		Assert.Equal(PhysicalT.Hinge, point.ConnType);
		point.updateConnectivityOrientationInfo();
		Assert.Equal(0f, Vector3.Dot(point.DirectionVector, Vector3.up), 3);
	}

	// The welcome screen's Start Tutorial takes clicks, and is not the Start a New Build button.
	[Fact]
	public void WelcomeScreenStartTutorialIsItsOwnButton()
	{
		WelcomeScreen screen = ((GameObject)Resources.Load("UI Elements/WelcomeScreen")).GetComponent<WelcomeScreen>();
		Assert.NotNull(screen.m_Button_StartTutorial.GetComponent<BoxCollider>());
		Assert.Equal("Start Tutorial", screen.m_Button_StartTutorial.GetComponentInChildren<UILabel>().text);
		Assert.NotSame(screen.m_Button_StartTutorial, screen.m_Button_CreateNew);
	}

	// The tutorial turned down at its start window leaves the bricks of the open model clickable,
	// as they were before it began: a brick's mesh collider, which the tutorial switches off while
	// it runs, is on again (in an application domain of its own, as TutorialPlacingTests).
	[Fact]
	public void TutorialTurnedDownLeavesTheModelsBricksClickable()
	{
		System.AppDomain domain = System.AppDomain.CreateDomain("TutorialEndTests", null, System.AppDomain.CurrentDomain.SetupInformation);
		try
		{
			domain.DoCallBack(() => {
				StartScene.Load("TutorialEndTests");
				for (int i = 0; i < 3000 && UICamera.filterEventNotifyByTag.Count > 0; i++) { System.Threading.Thread.Sleep(10); PlayerLoopHost.RunFrame(0.02f); }
				BelleMexWrapper.Instance.newEmptyModel();
				for (int i = 0; i < 10; i++) PlayerLoopHost.RunFrame(0.02f);
				MeshCollider collider = new GameObject("3001.dat_4").AddComponent<MeshCollider>();

				TutorialManager.Instance.StartTutorial();
				for (int i = 0; i < 3000 && (GameObject.Find("TutorialWidget_Start(Clone)") == null || GameObject.Find("ProgressBox(Clone)") != null); i++) { System.Threading.Thread.Sleep(10); PlayerLoopHost.RunFrame(0.02f); }
				Assert.False(collider.enabled);
				UICamera.Click(GameObject.Find("TutorialWidget_Start(Clone)").GetComponent<Tutorial_Start>().notNowButton.gameObject);
				for (int i = 0; i < 5; i++) PlayerLoopHost.RunFrame(0.02f);
				Assert.False(TutorialManager.IsOnTutorialMode);
				Assert.True(collider.enabled);
			});
		}
		finally
		{
			try { System.AppDomain.Unload(domain); }
			catch (System.CannotUnloadAppDomainException) { }
		}
	}
}
