using System;
using System.Collections.Generic;
using UnityEngine;
using Parabox.Stl;
using UnityEngine.EventSystems;
using System.Linq;

// AccessPath(LDrawStep 한 개에 대한)와 노드 모델(변경 가능성이 있는)을 캡슐화
public class Ins_SerializedLDrawStep
{
	public Ins_SerializedLDrawStep(LDrawStep step, List<LDrawPart> accessPath = null, bool isForSubModelPreview = false)
	{
		LDrawStep = step;
		AccessPath = accessPath;
		IsForSubModelPreview = isForSubModelPreview;
	}

	//3회인 스텝에서 0, 1 번째 스텝(step == nullstep)의 AccessPath는 [S카운트 파츠, ...]
	//2번째 스텝(step != nullstep)의 AccessPath는 []
	public List<LDrawPart> AccessPath { get; set; }

	public LDrawStep LDrawStep { get; set; }

	// LDrawStepData에서는 이 값을 참고하여 싱글스텝, 멀티스텝 용 각각의 모델을 생성한다.
	public bool IsForSubModelPreview { get; set; }

	// 해당 스텝에서 파트들이 구성하는 것이 submodel이라면 이 스텝과 다음 스텝을 하나로 볼 것인가.
	public int SubModelPreviewMultiplier { get; set; }

	//StepItemDataManager.Instance.SerializedStepList 의 index (0 부터 시작)
	public int Index { get; set; }

	//이전 껍데기, null 일 수 있음
	public Ins_SerializedLDrawStep Prev
	{
		get
		{
			if (Index == 0)
				return null;
			else
				return Ins_StepItemDataManager.Instance.SerializedStepList[Index - 1];
		}
	}

	//다음 껍데기, null 일 수 있음
	public Ins_SerializedLDrawStep Next
	{
		get
		{
			// Prev and Next read the shared list, so Index must stay equal to this step's position
			// in SerializedStepList.
			if (Index >= Ins_StepItemDataManager.Instance.SerializedStepList.Count - 1)
				return null;
			else
				return Ins_StepItemDataManager.Instance.SerializedStepList[Index + 1];
		}
	}


	public bool IsAccessPathSame(Ins_SerializedLDrawStep other)
	{
		// other must not be null.
		return IsAccessPathSame(other.AccessPath);
	}

	public bool IsAccessPathSame(List<LDrawPart> accessPath)
	{
		// The same list instance, or both null, counts as the same path.
		if (AccessPath == accessPath)
			return true;
		if (AccessPath == null || accessPath == null)
			return false;
		if (AccessPath.Count != accessPath.Count)
			return false;

		bool result = true;
		for (int i = 0; i < AccessPath.Count; i++)
		{
			if (AccessPath[i] != accessPath[i])
			{
				result = false;
				break;
			}
		}
		return result;
	}

	public bool IsAccessPathContain(Ins_SerializedLDrawStep other)
	{
		//지금 있는 애가 비교 대상을 포함하는가 -> yes : true
		bool result = IsAccessPathContain(AccessPath, other.AccessPath);
		return result;
	}


	//IsAccessPathContain에서 비교대상이 지금보다 짧아야 true
	public bool IsAccessPathContainAndNotEq(Ins_SerializedLDrawStep other)
	{
		//지금 있는 애가 비교 대상을 포함하는가 -> yes : true
		//비교 대상보다 길이가 길어야 true
		//둘을 and
		bool result = IsAccessPathContainAndNotEq(AccessPath, other.AccessPath);
		return result;
	}

	//지금(1)이 비교 대상(2)을 포함 ->yes : true
	public static bool IsAccessPathContain(List<LDrawPart> accessPath1, List<LDrawPart> accessPath2)
	{
		// A null path contains only another null path. [A,B] contains [A] and also [A] itself.
		if (accessPath1 == null)
			return accessPath2 == null;
		if (accessPath2 == null)
			return false;
		if (accessPath1.Count < accessPath2.Count)
			return false;

		bool result = true;
		for (int i = 0; i < accessPath2.Count; i++)
		{
			if (accessPath1[i] != accessPath2[i])
			{
				result = false;
				break;
			}
		}
		return result;
	}

	//IsAccessPathContain에서 비교대상(2)이 지금(1)보다 짧아야 true
	public static bool IsAccessPathContainAndNotEq(List<LDrawPart> accessPath1, List<LDrawPart> accessPath2)
	{
		// A null path contains nothing, while any non-null path strictly contains null. Example:
		// [A,B] vs [A] gives true, and [A] vs [A] gives false.
		if (accessPath1 == null)
			return false;
		if (accessPath2 == null)
			return true;
		if (accessPath1.Count <= accessPath2.Count)
			return false;

		bool result = true;
		for (int i = 0; i < accessPath2.Count; i++)
		{
			if (accessPath1[i] != accessPath2[i])
			{
				result = false;
				break;
			}
		}
		return result;
	}

	public static string GetStringForAccessPath(List<LDrawPart> accessPath)
	{
		if (accessPath == null)
			return "null";

		string result = string.Empty;
		foreach (var item in accessPath)
		{
			// Every name gets a trailing dot. An empty path yields an empty string, unlike null.
			result += item.Model.ModelNameWOExt + ".";
		}
		return result;
	}


	//덮어 쓰기 구현해 주면 컬렉션들에서 쓰고 있는 Equal에서 자동으로 기능을 수행하게 된다.
	public static bool operator ==(Ins_SerializedLDrawStep a, Ins_SerializedLDrawStep b)
	{
		// Also covers both being null. The object casts below stop this operator from calling
		// itself.
		if (System.Object.ReferenceEquals(a, b))
			return true;
		if ((object)a == null || (object)b == null)
			return false;
		return a.LDrawStep == b.LDrawStep && a.IsAccessPathSame(b);
	}

	public static bool operator !=(Ins_SerializedLDrawStep a, Ins_SerializedLDrawStep b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
			return false;
		var p = obj as Ins_SerializedLDrawStep;
		if ((object)p == null)
			return false;
		return this.LDrawStep == p.LDrawStep && IsAccessPathSame(p);
	}



	public bool Equals(Ins_SerializedLDrawStep p)
	{
		if ((object)p == null)
			return false;
		return this.LDrawStep == p.LDrawStep && IsAccessPathSame(p);
	}

	//클래스를 키로 사용하려면 이것 또한 구현 필요하다
	public override int GetHashCode()
	{
		// Equal steps must hash alike, so this sums the part hashes in an order-insensitive way
		// that wraps on overflow. AccessPath and LDrawStep both have setters: changing either
		// while the step is a dictionary key or set member breaks lookups.
		int result = this.LDrawStep.GetHashCode();
		if (AccessPath != null)
		{
			for (int i = 0; i < AccessPath.Count; i++)
			{
				result += AccessPath[i].GetHashCode();
			}
		}
		return result;
	}

}
