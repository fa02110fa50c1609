/// <summary>
/// Option enums for curve, loft, hose and rope tools: axes, follow and walk modes, easing, repeat
/// modes, loft rules and solver types.
/// </summary>
public enum MegaAxis
{
	X,
	Y,
	Z,
}

/// <summary>
/// MegaFollowMode and MegaWalkMode share names and numbers, Alpha 0 and Distance 1, but are
/// separate types, so using one as the other needs an explicit cast.
/// </summary>
public enum MegaFollowMode
{
	Alpha,
	Distance,
}

public enum MegaFrameMethod
{
	Old,
	New,
}

public enum MegaHandleType
{
	Position,
	Free,
}

public enum MegaHoseSmooth
{
	SMOOTHALL,
	SMOOTHNONE,
	SMOOTHSIDES,
	SMOOTHSEGS,
}

public enum MegaHoseType
{
	Round,
	Rectangle,
	DSection,
}

[System.Serializable]
public enum MegaLoftColMode
{
	Loft,
	Path,
}

public enum MegaLoftEaseType
{
	Sine,
	Expo,
	Circ,
	Quad,
	Cubic,
	Quart,
	Quint,
	Back,
	Square,
	Lerp,
}

public enum MegaLoftRuleType
{
	Start,
	End,
	Filler,
	Regular,
	Placed,
}

public enum MegaLoftType
{
	Simple,
	Complex,
	Clone,
	CloneRules,
	CloneSimple,
	CloneSpline,
	CloneSplineRules,
	CloneSplineSimple,
	Scatter,
	ScatterSimple,
	ScatterSpline,
	MultiMaterial,
	MultiMaterialComplex,
}

public enum MegaLoftUVOrigin
{
	SplineStart,
	LoftStart,
}

public enum MegaPlanarMode
{
	Normal,
	Local,
	World,
}

/// <summary>
/// Loop is 0, Clamp 1, PingPong 2 and None 3, so None is not the default value 0 here.
/// </summary>
public enum MegaRepeatMode
{
	Loop,
	Clamp,
	PingPong,
	None,
}

public enum MegaRopeSolverType
{
	Euler,
	Verlet,
}

public enum MegaRopeType
{
	Rope,
	Chain,
	Hose,
	Hose_Tab,
	Hose_3mm,
	Hose_Narrow,
	Object,
	SoftAxle,
}

public enum MegaShapeBezComputeMode
{
	Old,
	New,
}

public enum MegaShapeEase
{
	Linear,
	Sine,
}

public enum MegaWalkMode
{
	Alpha,
	Distance,
}
