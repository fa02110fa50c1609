using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The step list's rows (titles, menus, dragging), View Submodel's way back and the tutorial's
// windows and parts.
public class StepListTutorialTests
{
	static string RepoRoot()
	{
		for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
			if (File.Exists(Path.Combine(d.FullName, "Studio.sln"))) return d.FullName;
		throw new DirectoryNotFoundException("Studio.sln");
	}

	// A step renumbered after an insertion ("Step 2" becoming "Step 3") is repainted by its row.
	[Fact]
	public void RenumberedStepIsMarkedForRepaint()
	{
		StepList_StepItemMeta meta = new StepList_StepItemMeta(new LDrawStep(), 2);
		meta.Title = "Step 2";
		meta.IsNeedUpdateState = false;
		meta.Title = "Step 3";
		Assert.True(meta.IsNeedUpdateState);
	}

	// A brick deleted and put back by Undo before the list next updates (the list not showing)
	// keeps its row's item, in the step's rows and in the model's map.
	[Fact]
	public void ABrickDeletedAndPutBackByUndoKeepsItsRow()
	{
		if (CollaborationManager.current == null)
			new GameObject("CollaborationManager").AddComponent<CollaborationManager>();
		BelleMexWrapper.Instance.newEmptyModel();
		LDrawPart brick = new LDrawPart("3001.dat"), plate = new LDrawPart("3023.dat");
		BelleMexWrapper.Instance.addBrick(brick, false);
		BelleMexWrapper.Instance.addBrick(plate, false);
		StepList_SubModelItemMeta model = new StepList_SubModelItemMeta(BelleMex.Instance.LoadedFile.ActiveModel, new CollapsingInfoSet());
		StepList_StepItemMeta step = model.StepMetaList[0];
		step.ApplyChanges();

		BelleMexWrapper.Instance.removeBrick(brick);
		UndoRedoManager.Instance.Undo();
		step.ApplyChanges();

		Assert.Equal(new[] { brick, plate }, step.SubItemMetaList.Select(m => m.Part));
		Assert.Same(model.m_partToItemMap[brick], step.SubItemMetaList[0]);
	}

	// A brick moved from the second step to the first as the list's Move To does (the steps' rows
	// then update in order) stays in the model's map, with its new row.
	[Fact]
	public void ABrickMovedToAnEarlierStepStaysInTheModelsMap()
	{
		if (CollaborationManager.current == null)
			new GameObject("CollaborationManager").AddComponent<CollaborationManager>();
		BelleMexWrapper.Instance.newEmptyModel();
		LDrawPart brick = new LDrawPart("3001.dat"), plate = new LDrawPart("3023.dat");
		BelleMexWrapper.Instance.addBrick(brick, false);
		BelleMexWrapper.Instance.addEmptyStep(false);
		BelleMexWrapper.Instance.addBrick(plate, false);
		StepList_SubModelItemMeta model = new StepList_SubModelItemMeta(BelleMex.Instance.LoadedFile.ActiveModel, new CollapsingInfoSet());
		foreach (StepList_StepItemMeta step in model.StepMetaList) step.ApplyChanges();

		BelleMexWrapper.Instance.updateStepInfo(brick.ParentStep, new List<LDrawPart> { brick, plate });
		foreach (StepList_StepItemMeta step in model.StepMetaList) step.ApplyChanges();

		Assert.Same(model.m_partToItemMap[plate], model.StepMetaList[0].SubItemMetaList[1]);
	}

	[Fact]
	public void ReturnToMainModelAfterViewSubmodel()
	{
		if (CollaborationManager.current == null)
			new GameObject("CollaborationManager").AddComponent<CollaborationManager>();
		if (MenuHandler.Current == null)
			new GameObject("MenuHandler").AddComponent<MenuHandler>();
		BelleMexWrapper.Instance.newEmptyModel();
		LDrawFile file = BelleMex.Instance.LoadedFile;
		file.ActiveModel = new LDrawModel();
		MenuHandler.Current.handleMenuSelection("Return to Main Model");
		Assert.Same(file.SubModels[0], file.ActiveModel);
	}

	// The rows' menus hold the entries their handlers compare.
	[Fact]
	public void StepListRowMenusHoldTheirEntries()
	{
		SBPopupListRoot step = ((GameObject)Resources.Load("StepList/StepItem")).GetComponent<SBPopupListRoot>();
		Assert.Equal(new[] { "Delete", "Set Rotation", "Clear Rotation" }, step.subItems);
		Assert.Equal(SBPopupListRoot.OpenOn.RightClick, step.openOn);

		SBPopupListRoot sub = ((GameObject)Resources.Load("StepList/SubModelItem")).GetComponent<SBPopupListRoot>();
		GameObject list = (GameObject)Resources.Load(sub.subPopUpListPreFabName);
		Transform rename = list.transform.Find("FlowLayout/Rename");
		rename.GetComponent<SBMenuItem_Style3>().init();
		Assert.Equal("Rename", rename.GetComponent<SBMenuItem>().OriginalText);
		Assert.NotNull(list.transform.Find("FlowLayout/MoveTo").GetComponent<MoveBricksToStep>());
	}

	// The step list drops on the hovered object: during a drag it is the one under the pointer.
	[Fact]
	public void DropGoesToTheObjectUnderTheDraggingPointer()
	{
		TestWindows.CloseAll();
		GameObject row = new GameObject("Row", typeof(DragEndProbe)), target = new GameObject("Target");
		UICamera.Press(row);
		UICamera.Drag(new Vector2(0, -40));
		UICamera.DragOver(target);
		UICamera.Release(target);
		Assert.Same(target, row.GetComponent<DragEndProbe>().Hovered);
		UnityEngine.Object.DestroyImmediate(row);
		UnityEngine.Object.DestroyImmediate(target);
	}

	public class DragEndProbe : MonoBehaviour
	{
		public GameObject Hovered { get; private set; }
		void OnDragEnd() { Hovered = UICamera.hoveredObject; }
	}

	// The tutorial's start window shows its text and its buttons take clicks; its parts are in the
	// catalogue and the parts library.
	[Fact]
	public void TutorialStartWindowAndPartsAreThere()
	{
		GameObject start = (GameObject)Resources.Load("Tutorial/TutorialWidget_Start");
		Tutorial_Start window = start.GetComponent<Tutorial_Start>();
		Assert.NotNull(window.startButton.GetComponent<BoxCollider>());
		Assert.NotNull(window.notNowButton.GetComponent<BoxCollider>());
		Assert.Contains(start.GetComponentsInChildren<UILabel>(true), l => l.text == "Start Tutorial");

		string data = Path.Combine(RepoRoot(), "data");
		PartIdInfoManager.Instance.loadMappingData(Path.Combine(data, "data", "StudioPartDefinition2.txt"));
		foreach (string part in new[] { "3021", "3004", "3660", "4286", "3298", "4593", "4592" })
		{
			Assert.Equal(part + ".dat", PartIdInfoManager.Instance.GetMappingInfoFromStudioItemNo(part).ldrawItemNo);
			Assert.Contains("0 Name: " + part + ".dat", File.ReadAllText(Path.Combine(data, "ldraw", "parts", part + ".dat")));
		}
	}
}
