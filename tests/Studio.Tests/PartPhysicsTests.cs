using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;

// The shipped parts (data/ldraw: their connectivity and colliders) in a world of their own, drawn by
// GameWorld as the builder draws a model's parts.
public class PartPhysicsTests : IDisposable
{
	GameWorld m_world;
	GameObject m_uiRoot;

	// The parts meet only each other: objects with colliders that other tests left (such as a render
	// queue's row, at the origin) are taken away.
	public PartPhysicsTests()
	{
		foreach (Collider c in UnityEngine.Object.FindObjectsOfType<Collider>())
			if (c != null) UnityEngine.Object.DestroyImmediate(c.transform.root.gameObject);
	}

	// Each "x y z name [colour]" is put in a new model and drawn, once its model, colliders and
	// connectivity are read.
	List<LDrawPart> Place(params string[] parts)
	{
		BelleMexWrapper.Instance.newEmptyModel();
		m_world = new GameObject("GameWorld").AddComponent<GameWorld>();
		m_world.enabled = false;
		m_world.LDrawPartToDrawableElementDic = new Dictionary<LDrawPart, DrawableElement>();
		m_world.partPrefab = null;
		GlobalConnectivityManager.Instance.initEventListenerForGameWorld();
		List<LDrawPart> placed = new List<LDrawPart>();
		foreach (string line in parts)
		{
			string[] t = line.Split(' ');
			LDrawPart part = new LDrawPart(t[3]);
			part.Position = new Vector3(float.Parse(t[0]), float.Parse(t[1]), float.Parse(t[2]));
			if (t.Length > 4)
				part.ColorCode = int.Parse(t[4]);
			BelleMex.Instance.addBrick(part);
			for (int wait = 0; (!ConnectivityLibrary.Instance.isConnectivityForModelLoaded(t[3]) || m_world.addPart(part) == null) && wait < 500; wait++)
				Thread.Sleep(10);
			placed.Add(part);
		}
		return placed;
	}

	public void Dispose()
	{
		StablitySimulator.Instance.TerminateSimulation();
		if (m_uiRoot != null)
			UnityEngine.Object.DestroyImmediate(m_uiRoot);
		if (m_world != null)
			UnityEngine.Object.DestroyImmediate(m_world.gameObject);
		GameWorld.Current = null;
	}

	[Fact]
	public void ABrickTakesTheStudsOfAPlateUnderItInItsHoles()
	{
		List<LDrawPart> parts = Place("0 0 0 3001.dat", "20 24 10 3023.dat", "60 24 10 3023.dat");

		ICollection<LDrawPart> connected = GlobalConnectivityManager.Instance.getConnectedParts(parts[0]);

		Assert.Contains(parts[1], connected);
		Assert.DoesNotContain(parts[2], connected);
	}

	[Fact]
	public void APartInsideAnotherCollidesAndOneOnItsStudsDoesNot()
	{
		List<LDrawPart> parts = Place("0 0 0 3001.dat", "20 -8 10 3023.dat", "-20 8 0 3023.dat");
		m_world.CheckUseCollision();

		PlayerLoopHost.RunFrame(0.02f);

		Assert.Equal(DrawableElement.DrawableElementStateT.Collision, m_world.LDrawPartToDrawableElementDic[parts[0]].State);
		Assert.NotEqual(DrawableElement.DrawableElementStateT.Collision, m_world.LDrawPartToDrawableElementDic[parts[1]].State);
		Assert.Equal(DrawableElement.DrawableElementStateT.Collision, m_world.LDrawPartToDrawableElementDic[parts[2]].State);
	}

	// A disabled part (as parts outside an edited submodel are) stays disabled, its collider off,
	// once the render image window's preview is turned on and off again.
	[Fact]
	public void ADisabledPartStaysDisabledAfterThePreview()
	{
		List<LDrawPart> parts = Place("0 0 0 3001.dat 4");
		DrawableElement brick = m_world.LDrawPartToDrawableElementDic[parts[0]];
		brick.UpdateEnableState(DrawableElement.DrawableElementStateT.Disable);

		DrawableElement.IsPreviewMode = true;
		DrawableElement.IsPreviewMode = false;

		Assert.Equal(DrawableElement.DrawableElementStateT.Disable, brick.State);
		Assert.False(brick.meshCollider.enabled);
	}

	// The overload naming the file adds to the open file, in its current step.
	[Fact]
	public void APartAddedToTheOpenFileGoesIntoItsCurrentStep()
	{
		BelleMexWrapper.Instance.newEmptyModel();
		LDrawPart part = new LDrawPart("3001.dat");

		BelleMex.Instance.addBrick(BelleMex.Instance.LoadedFile, part);

		Assert.Same(BelleMex.Instance.CurrentStep, part.ParentStep);
		Assert.Contains(part, BelleMex.Instance.CurrentStep.SubPrimitives);
	}

	// A red brick hidden in the frame it met another, before its collision colour was painted,
	// shows that colour once it is shown again.
	[Fact]
	public void ACollidingPartHiddenAndShownAgainTakesItsCollisionColour()
	{
		List<LDrawPart> parts = Place("0 0 0 3001.dat 4", "-20 8 300 3023.dat 4");
		m_world.CheckUseCollision();
		DrawableElement brick = m_world.LDrawPartToDrawableElementDic[parts[0]];
		for (int i = 0; i < 12; i++) PlayerLoopHost.RunFrame(0.02f);
		Material red = brick.face_Tr.GetComponent<MeshRenderer>().sharedMaterial;
		parts[1].Position = new Vector3(-20, 8, 0);
		PlayerLoopHost.RunFrame(0.02f);
		Assert.Equal(DrawableElement.DrawableElementStateT.Collision, brick.State);

		parts[0].IsHided = true;
		PlayerLoopHost.RunFrame(0.02f);
		parts[0].IsHided = false;
		for (int i = 0; i < 12; i++) PlayerLoopHost.RunFrame(0.02f);

		Assert.NotSame(red, brick.face_Tr.GetComponent<MeshRenderer>().sharedMaterial);
	}

	// A piece drawn divided (as an assembly's pieces are) passes its parent both the collision with
	// another brick and its end, even when the brick leaves before the collision was painted.
	[Fact]
	public void ADividedPieceLeftByABrickTakesItsParentOutOfCollision()
	{
		List<LDrawPart> parts = Place("0 0 0 3001.dat 4", "200 0 0 3001.dat 4", "400 0 0 3023.dat 4");
		DrawableElement parent = m_world.LDrawPartToDrawableElementDic[parts[0]];
		LDrawPart piece = new LDrawPart("3023.dat");
		piece.Position = new Vector3(180, 8, 0);
		parent.drawSubPart(piece, true, 4, true, false);
		m_world.CheckUseCollision();

		PlayerLoopHost.RunFrame(0.02f);
		Assert.Equal(DrawableElement.DrawableElementStateT.Collision, parent.State);
		parts[1].Position = new Vector3(200, 0, 200);
		for (int i = 0; i < 12; i++) PlayerLoopHost.RunFrame(0.02f);

		Assert.Equal(DrawableElement.DrawableElementStateT.ExitCollision, parent.State);
	}

	// The result view as the start's builder scene gives it (its rows of start/Program.cs).
	[Fact]
	public void TheStabilityTestShowsALoosePartInItsView()
	{
		string[,] scene = StartScene.Rows("Scene");
		List<int> rows = new List<int>();
		for (int i = 0; i < scene.GetLength(0); i++)
			if (scene[i, 1].Contains("StablityTestResultIndicator"))
				for (int j = i; j < scene.GetLength(0) && scene[j, 0].StartsWith(scene[i, 0]); j++) rows.Add(j);
		string[,] view = new string[rows.Count, 2];
		for (int i = 0; i < rows.Count; i++)
		{
			view[i, 0] = scene[rows[i], 0];
			view[i, 1] = scene[rows[i], 1];
		}
		StartScene.Build(view);
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
			if (go.name == "UI Root" && go.transform.Find("StablityTestResult") != null) m_uiRoot = go;
		Place("0 0 0 3001.dat", "200 -8 10 3023.dat");

		StablitySimulator.Instance.SimulateStablity(0);

		StablityTestResultIndicator indicator = m_uiRoot.transform.Find("StablityTestResult").GetComponent<StablityTestResultIndicator>();
		Assert.True(indicator.gameObject.activeInHierarchy);
		Assert.Equal("1 detached sections", indicator.m_Label_DetachedSections.text);
	}
}
