/*
 * Works out a model's total weight and shows it with the model's dimensions in two child tables.
 * updateContents flattens the model into leaf parts, counts them by PartName and adds up each
 * distinct name's weight times its quantity. It then passes the total to the weight table and the
 * model to the dimension table. The Okay button raises onClickOkay.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModelInfo_PhysicalInfo : MonoBehaviour
{
	public delegate void VoidDelegate();
	public VoidDelegate onClickOkay;

	private LDrawModel currentModel = null;

	private ModelInfo_PhysicalInfo_DimensionTable dimensionTable = null;
	private ModelInfo_PhysicalInfo_WeightTable weightTable = null;

	public void updateContents(LDrawModel model)
	{
		// Passing the same model object again does nothing, so changes inside that object are not
		// picked up here.
		if (currentModel == model)
			return;

		currentModel = model;

		// updateContents can run before Start, so the child tables are looked up here when needed.
		if (weightTable == null || dimensionTable == null)
			getChildComponents();

		System.Collections.Generic.List<LDrawPart> resultlist = partoutBricks(currentModel);
		Dictionary<string, int> countDic = calculateQtyOfPart(resultlist);

		double totalWeightGrams = 0;

		foreach (LDrawPart part in resultlist)
		{
			// Each PartName adds weight once: the first occurrence adds weight × quantity, then
			// the count is set to 0 so later duplicates are skipped. A name seen 3 times at 2.3 g
			// adds 6.9 g once.
			int iQty = countDic[part.PartName];

			if (iQty == 0)
				continue;

			totalWeightGrams += (getPartWeight(part) * iQty);
			countDic[part.PartName] = 0;
		}

		weightTable.updateTable(currentModel, totalWeightGrams);

		dimensionTable.updateTable(currentModel);
	}
	/// <summary>
	/// Counts by PartName alone, so one part in different colours is counted together.
	/// </summary>
	private Dictionary<string, int> calculateQtyOfPart(System.Collections.Generic.List<LDrawPart> listParts)
	{
		Dictionary<string, int> dic = new Dictionary<string, int>();

		foreach (LDrawPart part in listParts)
		{
			if (!dic.ContainsKey(part.PartName))
				dic.Add(part.PartName, 1);
			else
			{
				int cnt = dic[part.PartName];

				dic[part.PartName] = cnt + 1;
			}
		}

		return dic;
	}
	private double getPartWeight(LDrawPart part)
	{
		double result = 0;

		// Parts that are not BL items add 0 g. Model is never null here because partoutBricks
		// drops parts with no model.
		if (part.Model.IsBLItem)
		{
			result = BLBrickMetaInfoManager.Instacne.getBLBrickWeightInfo(part.Model.ModelName);
		}

		return result;
	}

	private System.Collections.Generic.List<LDrawPart> partoutBricks(LDrawModel model)
	{
		System.Collections.Generic.List<LDrawPart> resultlist = new System.Collections.Generic.List<LDrawPart>();
		System.Collections.Generic.List<LDrawPart> templist = new System.Collections.Generic.List<LDrawPart>();

		// Collects the direct parts from every step first, then sorts them into leaves and
		// submodels below.
		foreach (LDrawStep step in model.Steps)
		{
			foreach (LDrawPrimitive primitive in step.SubPrimitives)
			{
				if (primitive is LDrawPart)
				{
					templist.Add(primitive as LDrawPart);
				}
			}
		}

		System.Collections.Generic.List<LDrawPart> submodelList = new System.Collections.Generic.List<LDrawPart>();


		foreach (LDrawPart part in templist)
		{
			if (part.Model == null)
				continue;

			if (part.Model.IsUserLevelSubModel)
			{
				submodelList.Add(part);
			}

			else
			{
				resultlist.Add(part);
			}
		}

		// Submodels are expanded breadth-first, and their children are sorted the same way as the
		// top level.
		while (submodelList.Count > 0)
		{
			System.Collections.Generic.List<LDrawPart> partoutList = null;

			LDrawPart part = submodelList[0];
			submodelList.Remove(part);
			partoutList = partout(part);
			if (partoutList == null)
				continue;
			foreach (LDrawPart child in partoutList)
			{
				// Children with no model are dropped here, like top-level parts.
				if (child.Model == null)
					continue;

				if (child.Model.IsUserLevelSubModel)
				{
					submodelList.Add(child);
				}
				else
				{
					resultlist.Add(child);
				}
			}
		}

		return resultlist;
	}

	/// <summary>
	/// Returns one level of LDrawPart children from all steps of the part's model, or null when it
	/// has none.
	/// </summary>
	private List<LDrawPart> partout(LDrawPart part)
	{
		if (part.Model == null)
		{
			return null;
		}

		System.Collections.Generic.List<LDrawPart> templist = new System.Collections.Generic.List<LDrawPart>();

		foreach (LDrawStep step in part.Model.Steps)
		{
			foreach (LDrawPrimitive primitive in step.SubPrimitives)
			{
				if (primitive is LDrawPart)
				{
					templist.Add(primitive as LDrawPart);
				}
			}
		}

		return templist;
	}

	private void OnClickOkay()
	{
		if (onClickOkay != null)
			onClickOkay();
	}

	private void initEventHandler()
	{
		// The button fires onClickOkay, and the owner decides what happens next.
		EventDelegate.Add(transform.Find("Okay Button").GetComponent<UIButton>().onClick, OnClickOkay);
	}

	private void getChildComponents()
	{
		dimensionTable = transform.Find("ModelInfo_DimensionTable").GetComponent<ModelInfo_PhysicalInfo_DimensionTable>();
		weightTable = transform.Find("ModelInfo_WeightTable").GetComponent<ModelInfo_PhysicalInfo_WeightTable>();
	}

	// Use this for initialization
	private void Start()
	{
		getChildComponents();
		initEventHandler();
	}
}
