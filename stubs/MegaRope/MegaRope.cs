// Stand-in for the MegaFiers rope (MegaRope, MegaRopeMass) that bends flexible parts. It keeps
// what the callers set and read; InitForStudio lays the masses on the straight line from head to
// tail, in this object's local space, and each frame a mass that has a target moves onto it.
// There is no rope physics and no mesh. The enums are the program's own (src/MegaEnums.cs),
// built into this assembly.
using System.Collections.Generic;
using UnityEngine;

public class MegaRopeMass
{
	public Vector3 pos;
	public Vector3 targetPos;
	public bool isActiveTargetPos;
	public float mass;

	public MegaRopeMass(float m, Vector3 p)
	{
		mass = m;
		pos = p;
		targetPos = p;
	}
}

public class MegaRopeTubeMesher
{
	public int sides = 8;
	public float SegsPerUnit = 20f;
}

public class MegaRope : MonoBehaviour
{
	public MegaRopeType type = MegaRopeType.Rope;
	public Transform head;
	public Transform tail;
	public LayerMask layer;
	public float boxsize = 1f;
	public bool fixedends = true;
	public float radius = 1f;
	public float innerRadius;
	public float timeStep = 0.01f;
	public float timeScale = 1f;
	public Vector3 gravity = new Vector3(0f, -9.81f, 0f);
	public float Mass = 1f;
	public float spring = 1f;
	public float damp = 1f;
	public bool DoCollide;
	public bool SelfCollide;
	public bool IsForStudio;
	public MegaRopeSolverType solverType = MegaRopeSolverType.Verlet;
	public bool DisplayDebug;
	public float bounce = 1f;
	public float pointMultiplier = 1f;
	public float torqueSpringK = 1f;
	public float torqueSpringK2 = 1f;
	public float torqueSpringMax = 1f;
	public MegaRopeTubeMesher softAxleMesher = new MegaRopeTubeMesher();
	public MegaRopeTubeMesher hose3mmMesher = new MegaRopeTubeMesher();

	public List<MegaRopeMass> masses = new List<MegaRopeMass>();
	public MegaRopeMass massForHead;
	public MegaRopeMass massForTail;
	public Vector3[] masspos = new Vector3[0];

	/// <summary>
	/// Straight distance from head to tail, set by InitForStudio.
	/// </summary>
	public float RopeLength { get; private set; }

	/// <summary>
	/// Makes the masses: one at the head, one at the tail and, between them, one for every
	/// diameter of length (times pointMultiplier).
	/// </summary>
	public void InitForStudio()
	{
		masses.Clear();
		Vector3 from = head != null ? transform.InverseTransformPoint(head.position) : Vector3.zero;
		Vector3 to = tail != null ? transform.InverseTransformPoint(tail.position) : from;
		RopeLength = (to - from).magnitude;

		int segments = 1;
		if (radius > 0f)
			segments = Mathf.Max(1, Mathf.RoundToInt(RopeLength / (radius * 2f) * Mathf.Max(pointMultiplier, 0f)));
		for (int i = 0; i <= segments; i++)
			masses.Add(new MegaRopeMass(Mass, Vector3.Lerp(from, to, (float)i / segments)));
		massForHead = masses[0];
		massForTail = masses[masses.Count - 1];
		UpdateMassPos();
	}

	void Update()
	{
		foreach (MegaRopeMass m in masses)
		{
			if (m.isActiveTargetPos)
				m.pos = m.targetPos;
		}
		UpdateMassPos();
	}

	void UpdateMassPos()
	{
		if (masspos.Length != masses.Count)
			masspos = new Vector3[masses.Count];
		for (int i = 0; i < masses.Count; i++)
			masspos[i] = masses[i].pos;
	}
}
