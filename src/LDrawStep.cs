/*
 * Holds one step of an LDraw model: an ordered list of primitives (parts, quads, triangles, lines,
 * conditional lines and texture comments) plus an optional description and camera rotation.
 * getRangeOfStep finds where a step ends within a model's lines, and initWithLines then fills the
 * step from that range; writeWithStepCommand turns the step back into text, ending with a STEP or
 * ROTSTEP line. The add, insert, remove and clear methods reset IsValidPrimitiveIndex and raise
 * onChangedSubPrimitive, and UpdateStepIndex renumbers the primitives and sets the flag again. The
 * rotation state (stepRotationT, rotAngle, CameraControlInfo) comes from a ROTSTEP ABS line or
 * from the orbit camera, and it is written out on save.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using UnityEngine;

public class LDrawStep : ICollapsable
{
	/// <summary>
	/// Selects the terminator that writeWithStepCommand emits: None writes a plain STEP, Relative
	/// writes REL, Absolute writes ABS, Additive writes ADD, and End writes "ROTSTEP END".
	/// </summary>
	public enum StepRotationType
	{
		LDrawStepRotationNone,
		LDrawStepRotationRelative,
		LDrawStepRotationAbsolute,
		LDrawStepRotationAdditive,
		LDrawStepRotationEnd
	}

	public delegate void LDrawPrimitiveDelegate(LDrawPrimitive primitive);

	public delegate void VoidDelegate();

	public bool useLOD1;

	private LDrawModel parentModel;

	private List<LDrawPrimitive> subPrimitives;

	private bool isCertified;

	private LDrawStep.StepRotationType stepRotationT;

	private Vector3 rotAngle;

	public LDrawStep.LDrawPrimitiveDelegate onChangedSubPrimitive;

	public LDrawStep.VoidDelegate onChangedDesc;

	private string m_desc;

	/// <summary>
	/// The value -1 means the position is not known yet; the Index getter then looks it up in the
	/// parent's Steps and caches it.
	/// </summary>
	private int m_index = -1;

	public CameraControlInfo CameraControlInfo
	{
		get;
		set;
	}

	public bool IsValidPrimitiveIndex
	{
		get;
		set;
	}

	/// <summary>
	/// The cached value is not refreshed when steps are reordered, so set it back to -1 to force a
	/// new lookup. With no parent it stays -1, and a step missing from Steps gets -1 from IndexOf
	/// and is looked up again on each read.
	/// </summary>
	public int Index
	{
		get
		{
			if (this.m_index == -1 && this.parentModel != null)
			{
				this.m_index = this.parentModel.Steps.IndexOf(this);
			}
			return this.m_index;
		}
		set
		{
			this.m_index = value;
		}
	}

	public LDrawModel ParentModel
	{
		get
		{
			return this.parentModel;
		}
		set
		{
			this.parentModel = value;
		}
	}

	/// <summary>
	/// The setter raises onChangedDesc on every assignment, even when the value is the same, and
	/// this includes the STUDIOSTEPDESC lines read by initWithLines.
	/// </summary>
	public string Desc
	{
		get
		{
			return this.m_desc;
		}
		set
		{
			this.m_desc = value;
			if (this.onChangedDesc != null)
			{
				this.onChangedDesc();
			}
		}
	}

	public List<LDrawPrimitive> SubPrimitives
	{
		get
		{
			return this.subPrimitives;
		}
	}

	/// <summary>
	/// Builds a new list on each read, holding only the LDrawPart entries in their list order;
	/// changes to the returned list do not affect the step.
	/// </summary>
	public List<LDrawPart> SubParts
	{
		get
		{
			List<LDrawPart> list = new List<LDrawPart>();
			using (List<LDrawPrimitive>.Enumerator enumerator = this.subPrimitives.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					LDrawPrimitive current = enumerator.Current;
					if (current is LDrawPart)
					{
						list.Add(current as LDrawPart);
					}
				}
			}
			return list;
		}
	}

	public bool IsCertified
	{
		get
		{
			return this.isCertified;
		}
	}

	public LDrawStep()
	{
		this.subPrimitives = new List<LDrawPrimitive>();
		this.stepRotationT = LDrawStep.StepRotationType.LDrawStepRotationNone;
	}

	/// <summary>
	/// Copies the rotation type, angles, description and LOD flag and keeps the same parent model,
	/// but not CameraControlInfo. Index is reset so the copy finds its own position. A primitive
	/// that matches none of the listed types is not copied.
	/// </summary>
	public LDrawStep(LDrawStep original) : this()
	{
		this.stepRotationT = original.stepRotationT;
		this.rotAngle = original.rotAngle;
		this.parentModel = original.parentModel;
		this.isCertified = original.isCertified;
		this.useLOD1 = original.useLOD1;
		this.m_desc = original.m_desc;
		this.Index = -1;
		foreach (LDrawPrimitive lDrawPrimitive in original.subPrimitives)
		{
			// Each primitive is copied through its own copy constructor.
			LDrawPrimitive copy = null;
			if (lDrawPrimitive is LDrawPart)
			{
				copy = new LDrawPart(lDrawPrimitive as LDrawPart, false, null);
			}
			else if (lDrawPrimitive is LDrawQuad)
			{
				copy = new LDrawQuad(lDrawPrimitive as LDrawQuad);
			}
			else if (lDrawPrimitive is LDrawTriangle)
			{
				copy = new LDrawTriangle(lDrawPrimitive as LDrawTriangle);
			}
			else if (lDrawPrimitive is LDrawLine)
			{
				copy = new LDrawLine(lDrawPrimitive as LDrawLine);
			}
			else if (lDrawPrimitive is LDrawConditionalLine)
			{
				copy = new LDrawConditionalLine(lDrawPrimitive as LDrawConditionalLine);
			}
			else if (lDrawPrimitive is LDrawComment)
			{
				copy = new LDrawComment(lDrawPrimitive as LDrawComment);
			}
			if (copy != null)
			{
				// A freshly built step has no handler attached, so no change event fires while the
				// copy is being filled.
				this.addSubPrimitive(copy, true);
			}
		}
	}

	/// <summary>
	/// Numbers the primitives 0 to n-1 in list order; any later add, insert, remove or clear marks
	/// these numbers invalid again.
	/// </summary>
	public void UpdateStepIndex()
	{
		int index = 0;
		using (List<LDrawPrimitive>.Enumerator enumerator = this.subPrimitives.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				enumerator.Current.Index = index;
				index++;
			}
		}
		this.IsValidPrimitiveIndex = true;
	}

	/// <summary>
	/// If the primitive already has an owner, that owner's handler is told first, and then the
	/// primitive is appended and its ParentStep is moved here. Unlike insertSubPrimitive, this
	/// method does not check for duplicates.
	/// </summary>
	public void addSubPrimitive(LDrawPrimitive primitive, bool notifyEvent = true)
	{
		this.IsValidPrimitiveIndex = false;
		if (primitive.ParentStep != null && primitive.ParentStep.onChangedSubPrimitive != null)
		{
			primitive.ParentStep.onChangedSubPrimitive(primitive);
		}
		this.subPrimitives.Add(primitive);
		primitive.ParentStep = this;
		if (notifyEvent && this.onChangedSubPrimitive != null)
		{
			this.onChangedSubPrimitive(primitive);
		}
	}

	/// <summary>
	/// A primitive that is already in this list is neither moved nor announced; only its ParentStep
	/// is set. An index at or past Count appends, so with 3 items and index 5 the primitive ends up
	/// at position 3. There is no notify flag, so the handler always fires.
	/// </summary>
	public void insertSubPrimitive(int index, LDrawPrimitive primitive)
	{
		this.IsValidPrimitiveIndex = false;
		if (this.subPrimitives.Contains(primitive))
		{
			primitive.ParentStep = this;
			return;
		}
		if (primitive.ParentStep != null && primitive.ParentStep != this && primitive.ParentStep.onChangedSubPrimitive != null)
		{
			primitive.ParentStep.onChangedSubPrimitive(primitive);
		}
		if (index >= this.subPrimitives.Count)
		{
			this.subPrimitives.Add(primitive);
		}
		else
		{
			this.subPrimitives.Insert(index, primitive);
		}
		primitive.ParentStep = this;
		if (this.onChangedSubPrimitive != null)
		{
			this.onChangedSubPrimitive(primitive);
		}
	}

	/// <summary>
	/// ParentStep is cleared even when the primitive was not in the list, because the result of
	/// Remove is ignored.
	/// </summary>
	public void removeSubPrimitive(LDrawPrimitive primitive, bool notifyEvent = true)
	{
		this.IsValidPrimitiveIndex = false;
		this.subPrimitives.Remove(primitive);
		primitive.ParentStep = null;
		if (notifyEvent && this.onChangedSubPrimitive != null)
		{
			this.onChangedSubPrimitive(primitive);
		}
	}

	/// <summary>
	/// The handler receives null, which signals a change to the whole list. The ParentStep of each
	/// removed primitive is left as it was.
	/// </summary>
	public void clearSubPrimitives()
	{
		this.IsValidPrimitiveIndex = false;
		this.subPrimitives.Clear();
		if (this.onChangedSubPrimitive != null)
		{
			this.onChangedSubPrimitive(null);
		}
	}

	public void RemoveCameraRotation()
	{
		this.stepRotationT = LDrawStep.StepRotationType.LDrawStepRotationNone;
		this.CameraControlInfo = null;
	}

	/// <summary>
	/// Reuses any existing CameraControlInfo and lets the orbit control fill it. It then switches
	/// to Absolute, so the next write emits ROTSTEP ABS, and flags the loaded file as modified.
	/// </summary>
	public void ApplyCurrentCameraRotation(OrbitControl orbitControl)
	{
		if (this.CameraControlInfo == null)
		{
			this.CameraControlInfo = new CameraControlInfo();
		}
		orbitControl.exportTo(this.CameraControlInfo);
		this.stepRotationT = LDrawStep.StepRotationType.LDrawStepRotationAbsolute;
		// Stores the camera's angles in degrees; fai is negated, so 0.5 rad
		// gives x = -28.648. The loader negates array[2] into fai, so the value read back matches.
		this.rotAngle = new Vector3(-this.CameraControlInfo.fai * Mathf.Rad2Deg, this.CameraControlInfo.theta * Mathf.Rad2Deg, 0f);
		BelleMex.Instance.LoadedFile.IsModified = true;
	}

	public bool initWithLines(string[] strlines)
	{
		return this.initWithLines(strlines, new Range(0, strlines.Length), true);
	}

	/// <summary>
	/// Reads lines StartIndex through EndIndex inclusive. The winding flag invert is clockwise XOR
	/// invertNext: CW with INVERTNEXT gives no inversion, while CCW with INVERTNEXT inverts. The
	/// first unrecognised line with more than one character returns false and keeps the primitives
	/// added so far. An exception on one line is logged and parsing moves on to the next line.
	/// </summary>
	public bool initWithLines(string[] strlines, Range range, bool withCache)
	{
		string line = null;
		bool invert = false;
		bool clockwise = false;
		bool invertNext = false;
		string trimmed = null;
		for (int i = range.StartIndex; i <= range.EndIndex; i++)
		{
			try
			{
				line = strlines[i];
				invert = (clockwise || invertNext);
				if (clockwise && invertNext)
				{
					invert = false;
				}
				trimmed = line.Trim().Replace("  ", " ");
				trimmed = line.Trim().Replace("\t", " ");
				// Turns tabs into spaces and collapses runs of spaces to one, so later prefix
				// checks and Split(' ') see single-spaced tokens.
				while (trimmed.Contains("  "))
				{
					trimmed = trimmed.Replace("  ", " ");
				}
				if (trimmed.StartsWith("0 BFC CERTIFY CW"))
				{
					clockwise = true;
					this.isCertified = true;
				}
				else if (trimmed.StartsWith("0 BFC CERTIFY CCW"))
				{
					clockwise = false;
					this.isCertified = true;
				}
				else if (trimmed.StartsWith("0 BFC INVERTNEXT"))
				{
					invertNext = true;
				}
				else if (trimmed.StartsWith("0 PE_TEX_INFO") || trimmed.StartsWith("0 PE_TEX_PATH") || trimmed.StartsWith("0 PE_TEX_NEXT_SHEAR"))
				{
					LDrawComment lDrawComment = new LDrawComment();
					lDrawComment.initWithLine(trimmed);
					this.addSubPrimitive(lDrawComment, true);
				}
				else if (trimmed.StartsWith("4"))
				{
					LDrawQuad lDrawQuad = new LDrawQuad();
					lDrawQuad.initWithLine(trimmed);
					this.addSubPrimitive(lDrawQuad, true);
					if (invert)
					{
						lDrawQuad.invert();
					}
					// INVERTNEXT applies only to the next drawable line of type 1 to 4; it
					// survives comment lines and type-5 lines.
					invertNext = false;
				}
				else if (trimmed.StartsWith("3"))
				{
					LDrawTriangle lDrawTriangle = new LDrawTriangle();
					lDrawTriangle.initWithLine(trimmed);
					if (invert)
					{
						lDrawTriangle.invert();
					}
					this.addSubPrimitive(lDrawTriangle, true);
					invertNext = false;
				}
				else if (trimmed.StartsWith("2"))
				{
					LDrawLine lDrawLine = new LDrawLine();
					lDrawLine.initWithLine(trimmed);
					this.addSubPrimitive(lDrawLine, true);
					invertNext = false;
				}
				else if (trimmed.StartsWith("1"))
				{
					// The LOD choice and the inversion are set before initWithLine so that loading
					// the referenced part can use them; withCache is passed straight through.
					LDrawPart lDrawPart = new LDrawPart();
					lDrawPart.useLOD1 = this.useLOD1;
					lDrawPart.IsInverted = invertNext;
					lDrawPart.initWithLine(trimmed, withCache);
					this.addSubPrimitive(lDrawPart, true);
					invertNext = false;
				}
				else if (trimmed.StartsWith("0 ROTSTEP"))
				{
					// Only the ABS form is read; other ROTSTEP lines leave the rotation unchanged.
					// Tokens 2 and 3 are the x and y angles in degrees, z is taken as 0, and
					// rotAngle keeps the degree values as written.
					if (trimmed.EndsWith("ABS"))
					{
						string[] array = trimmed.Split(new char[]
						{
							' '
						});
						this.CameraControlInfo = new CameraControlInfo();
						// ROTSTEP ABS angles are in degrees, so 90 gives
						// fai = -1.5708 rad. The sign of x is flipped to match the export in
						// ApplyCurrentCameraRotation.
						this.CameraControlInfo.fai = -float.Parse(array[2], CultureInfo.InvariantCulture) * Mathf.Deg2Rad;
						this.CameraControlInfo.theta = float.Parse(array[3], CultureInfo.InvariantCulture) * Mathf.Deg2Rad;
						this.stepRotationT = LDrawStep.StepRotationType.LDrawStepRotationAbsolute;
						this.rotAngle = new Vector3(float.Parse(array[2], CultureInfo.InvariantCulture), float.Parse(array[3], CultureInfo.InvariantCulture));
						continue;
					}
				}
				else if (trimmed.StartsWith("0 "))
				{
					// STEP lines carry no data here, since step boundaries come from
					// getRangeOfStep. Other "0 " meta lines are dropped quietly, so they never
					// cause a false return.
					if (trimmed.StartsWith("0 STEP"))
					{
						continue;
					}
					if (trimmed.StartsWith("0 STUDIOSTEPDESC"))
					{
						// Keeps the text after the keyword, trimmed, so "0 STUDIOSTEPDESC Attach
						// wheels" gives "Attach wheels".
						this.Desc = trimmed.Substring("0 STUDIOSTEPDESC".Length).Trim();
					}
				}
				else if (trimmed.StartsWith("5 "))
				{
					LDrawConditionalLine lDrawConditionalLine = new LDrawConditionalLine();
					lDrawConditionalLine.initWithLine(trimmed);
					this.addSubPrimitive(lDrawConditionalLine, true);
				}
				else if (trimmed.Length > 1)
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogException(ex);
				UnityEngine.Debug.LogError("Exception: " + trimmed);
			}
		}
		return true;
	}

	public static Range getRangeOfStep(string[] lines, Range modelRange)
	{
		if (modelRange.Length == 0)
		{
			return null;
		}
		int startIndex = modelRange.StartIndex;
		int endIndex = modelRange.EndIndex;
		for (int i = startIndex; i <= endIndex; i++)
		{
			string originalLine = lines[i];
			if (LDrawStep.lineIsStepTerminator(originalLine) || LDrawStep.lineIsRotationStepTerminator(originalLine))
			{
				endIndex = i;
				break;
			}
		}
		if (startIndex == endIndex && string.IsNullOrEmpty(lines[startIndex]))
		{
			return null;
		}
		return new Range(startIndex, endIndex - startIndex + 1);
	}

	/// <summary>
	/// Tokens are compared exactly and with case, so "0 STEP" matches but neither "0 STEPX" nor "0
	/// ROTSTEP" does.
	/// </summary>
	private static bool lineIsStepTerminator(string originalLine)
	{
		string text = originalLine.Replace("  ", " ").Trim();
		string[] array = text.Split(new char[]
		{
			' '
		});
		return array.Length > 1 && (array[0].Equals("0") && array[1].Equals("STEP"));
	}

	private static bool lineIsRotationStepTerminator(string originalLine)
	{
		string text = originalLine.Replace("  ", " ").Trim();
		string[] array = text.Split(new char[]
		{
			' '
		});
		return array.Length > 1 && (array[0].Equals("0") && array[1].Equals("ROTSTEP"));
	}

	/// <summary>
	/// Both write overloads always request the step command, so the step always ends with a
	/// terminator line.
	/// </summary>
	public string write(bool withBLId)
	{
		return this.writeWithStepCommand(true, withBLId, null);
	}

	public void write(bool withBLId, StringBuilder stringBuilder)
	{
		this.writeWithStepCommand(true, withBLId, stringBuilder, true, null);
	}

	public string writeWithStepCommand(bool withStepCommand, bool withBLId, Dictionary<string, string> nameConversionDic = null)
	{
		StringBuilder stringBuilder = new StringBuilder();
		this.writeWithStepCommand(withStepCommand, withBLId, stringBuilder, true, nameConversionDic);
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Each primitive goes on its own CRLF-terminated line, followed by the description and then
	/// the terminator. When withStepCommand is false, the terminator is left out only if no
	/// rotation is set. Angles use three decimals in the invariant culture, so (-28.648, 45, 0)
	/// with ABS writes "0 ROTSTEP -28.648 45.000 0.000 ABS".
	/// </summary>
	public void writeWithStepCommand(bool withStepCommand, bool withBLId, StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
	{
		foreach (LDrawPrimitive current in this.subPrimitives)
		{
			current.writeToBuilder(withBLId, stringBuilder, oldVersion, nameConversionDic);
			stringBuilder.Append("\r\n");
		}
		if (!string.IsNullOrEmpty(this.Desc))
		{
			stringBuilder.AppendFormat("0 STUDIOSTEPDESC {0}\r\n", this.Desc);
		}
		if (withStepCommand || this.stepRotationT != LDrawStep.StepRotationType.LDrawStepRotationNone)
		{
			switch (this.stepRotationT)
			{
			case LDrawStep.StepRotationType.LDrawStepRotationNone:
				stringBuilder.AppendFormat("0 {0}\r\n", "STEP");
				break;
			case LDrawStep.StepRotationType.LDrawStepRotationRelative:
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "0 {0} {1:f3} {2:f3} {3:f3} {4}\r\n", new object[]
				{
					"ROTSTEP",
					this.rotAngle.x,
					this.rotAngle.y,
					this.rotAngle.z,
					"REL"
				});
				break;
			case LDrawStep.StepRotationType.LDrawStepRotationAbsolute:
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "0 {0} {1:f3} {2:f3} {3:f3} {4}\r\n", new object[]
				{
					"ROTSTEP",
					this.rotAngle.x,
					this.rotAngle.y,
					this.rotAngle.z,
					"ABS"
				});
				break;
			case LDrawStep.StepRotationType.LDrawStepRotationAdditive:
				stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "0 {0} {1:f3} {2:f3} {3:f3} {4}\r\n", new object[]
				{
					"ROTSTEP",
					this.rotAngle.x,
					this.rotAngle.y,
					this.rotAngle.z,
					"ADD"
				});
				break;
			case LDrawStep.StepRotationType.LDrawStepRotationEnd:
				stringBuilder.AppendFormat("0 {0} {1}\r\n", "ROTSTEP", "END");
				break;
			}
		}
	}

	/// <summary>
	/// Lets callers raise the change event after editing a primitive in place; the default null
	/// carries the same whole-list meaning as in clearSubPrimitives.
	/// </summary>
	public void NotifyChangedSubPrimitive(LDrawPrimitive primitive = null)
	{
		if (this.onChangedSubPrimitive != null)
		{
			this.onChangedSubPrimitive(primitive);
		}
	}

	/// <summary>
	/// Returns the combined bounds of every part in the parent's steps from the first step through
	/// this one, so it needs ParentModel to be set. The zero size marks the bounds as empty, and
	/// the first part's first vertex seeds the centre. If there are no parts, default bounds are
	/// returned; if this step is not in Steps, every step is included.
	/// </summary>
	public Bounds CalculateBounds()
	{
		Bounds result = default(Bounds);
		using (List<LDrawStep>.Enumerator enumerator = this.ParentModel.Steps.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				LDrawStep step = enumerator.Current;
				using (List<LDrawPrimitive>.Enumerator enumerator2 = step.SubPrimitives.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						LDrawPart part = enumerator2.Current as LDrawPart;
						if (part == null)
						{
							continue;
						}
						Vector3[] boundsVertices = part.getBoundsVertices();
						if (result.size == Vector3.zero)
						{
							result.center = boundsVertices[0];
							for (int i = 1; i < boundsVertices.Length; i++)
							{
								result.Encapsulate(boundsVertices[i]);
							}
						}
						else
						{
							for (int j = 0; j < boundsVertices.Length; j++)
							{
								result.Encapsulate(boundsVertices[j]);
							}
						}
					}
				}
				if (step == this)
				{
					break;
				}
			}
		}
		return result;
	}
}
