/*
 * Represents one step shown inside a callout, pairing its step data with an optional explicit
 * camera setup that is read from and written to XML. When no explicit camera is set, the step
 * falls back to a default camera, either handed down from an earlier step by
 * PropagateCameraControlInfo or created by the parent callout. Changing the camera clears the
 * default and the cached texture size, then notifies the parent callout and onDataChanged
 * listeners. Clone copies a step by writing it to XML and parsing it back.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Xml;
using System;
using System.Globalization;
using System.Xml.Serialization;
using Ins_StyleHelper;

public class Ins_CalloutStepItemData : Ins_IContentItemData
{
	public delegate void VoidDelegate();
	public VoidDelegate onStyleChanged;
	public VoidDelegate onDataChanged;

	/// <summary>
	/// Explicit camera for this step; null means the step uses DefaultCameraControlInfo instead,
	/// and only this explicit value is saved to XML.
	/// </summary>
	CameraControlInfo m_cameraControlInfo = null;
	/// <summary>
	/// Reset to zero whenever the explicit camera changes, so a size stored for the previous camera
	/// is cleared.
	/// </summary>
	Vector2 m_textureSize = Vector2.zero;

	public Ins_CalloutStepItemData() { }
	public Ins_CalloutStepItemData(Ins_InsData insData, XmlElement xmlElement) : this()
	{
        InitWithXml(insData, xmlElement);
	}

	/// <summary>
	/// Marks the parent callout's texture size as invalid before raising onDataChanged, so
	/// ParentCalloutItemData must be set before this runs.
	/// </summary>
	public void NotifyDataChanged()
	{
		ParentCalloutItemData.IsValidTextureSize = false;
        if (onDataChanged != null)
        {
            onDataChanged();
        }
    }

	public void Reset() { }

	//父doc的引用
	public Ins_SlotItemData ParentSlotItemData
	{
		get;
		set;
	}

	public Ins_CallOutItemData ParentCalloutItemData
	{
		get;
		set;
	}

	//数据成员
	public Ins_StepItemData StepItemData
	{
		get;
		set;
	}
    public CameraControlInfo CameraControlInfo
	{
		get { return m_cameraControlInfo; }
		set
		{
			// Setting the same value does nothing; a new value drops the default camera and cached
			// texture size before notifying.
			if(m_cameraControlInfo == value)
            {
				return;
            }
			m_cameraControlInfo = value;
            DefaultCameraControlInfo = null;
            m_textureSize = Vector2.zero;
            NotifyDataChanged();
        }
	}
    public CameraControlInfo DefaultCameraControlInfo
	{
		get;
		set;
	}
    /// <summary>
    /// An explicit camera wins over the default; when neither is set the result is null.
    /// </summary>
    public CameraControlInfo GetUsedCameraControlInfo()
	{
		if(m_cameraControlInfo != null)
		{
			return m_cameraControlInfo;
		}
		else
		{
			return DefaultCameraControlInfo;
		}
	}
	public bool IsUseDefaultCameraControlInfo()
	{
		return m_cameraControlInfo == null;
	}
	public Vector2 TextureSize
    {
		get { return m_textureSize; }
		set { m_textureSize = value; }
    }

	//传播cameraControlInfo
	public void PropagateCameraControlInfo()
	{
		//传播属性.将传播的是非default的属性.default则应该自己一直保留.
		//如果本身是default则传播default
		//如果本身不是default则传播本身.
		CameraControlInfo cameraControlInfo = GetUsedCameraControlInfo();
		// With no camera at all yet, the parent callout supplies an initial one, which is kept as
		// this step's default so later calls reuse it.
		if (cameraControlInfo == null)
		{
			cameraControlInfo = ParentCalloutItemData.InitialCameraControlInfo();
			DefaultCameraControlInfo = cameraControlInfo;
		}
		List<Ins_CalloutStepItemData> stepDataList = ParentCalloutItemData.GetCalloutStepDataList();
        // Walks only the steps after this one: for steps A, B, C, D where C has its own camera,
        // propagating from A updates B and stops at C, leaving D untouched. IndexOf returns -1 if
        // this step is absent, so the walk would then start at index 0.
        int startIdx = stepDataList.IndexOf(this) + 1;
		for (int i = startIdx; i < stepDataList.Count; i++)
		{
			Ins_CalloutStepItemData stepData = stepDataList[i];
			if (stepData.IsUseDefaultCameraControlInfo())
			{
				stepData.DefaultCameraControlInfo = cameraControlInfo;
			}
			else
			{
				break;
			}
			// Only steps that took the new default reach here; the break skips notifying the step
			// that ends the run.
			stepData.NotifyDataChanged();
		}
	}
    public Vector2 GetTextureSize()
    {
        return ParentCalloutItemData.StepItemTextureSize;
    }

    /// <summary>
    /// Adds each activated buffer exchange displacement to its part's position when isApplying is
    /// true and subtracts it when false, so an apply followed by a matching unapply restores the
    /// original positions.
    /// </summary>
    public static void SetBufferExchangeDisplacementToPart(Ins_CalloutStepItemData callOutStepItemData, bool isApplying)
    {
        if (isApplying)
        {
            foreach (var prim in callOutStepItemData.StepItemData.SerializedStep.LDrawStep.SubPrimitives)
            {
                var part = prim as LDrawPart;
                var bufferExchange = callOutStepItemData.StepItemData.GetBufferExchange(part);
                if (bufferExchange != null && bufferExchange.IsActivated)
                {
                    part.Position += bufferExchange.Displacement;
                } 
            }
        }
        else
        {
            foreach (var prim in callOutStepItemData.StepItemData.SerializedStep.LDrawStep.SubPrimitives)
            {
                var part = prim as LDrawPart;
                var bufferExchange = callOutStepItemData.StepItemData.GetBufferExchange(part);
                if (bufferExchange != null && bufferExchange.IsActivated)
                {
                    part.Position -= bufferExchange.Displacement;
                }
            }
        }
    }

    # region Xml 文档的读入与写出

    public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
    {
        XmlElement element = xmlElement.SelectSingleNode("Step") as XmlElement;
        StepItemData = new Ins_StepItemData(insData, element);
        StepItemData.IsStepInCallOut = true;
        // Camera info is created only when a recognised attribute is present and well formed, so a
        // step without an Orientation element, or with only malformed values, keeps a null camera
        // and uses the default.
        element = xmlElement.SelectSingleNode("Orientation") as XmlElement;
        if(element != null)
        {
            string str = element.GetAttribute("cameraScale");
            if (!string.IsNullOrEmpty(str))
            {
                if (m_cameraControlInfo == null)
                {
                    m_cameraControlInfo = new CameraControlInfo();
                }
                float scale = StringFormatter.ParseFloat(str);
                // For saves older than the version compared here, the stored scale is divided by a
                // fixed factor; a null insData or missing SaveVersion, as in Clone, skips this.
                if (insData != null && insData.SaveVersion != null && Ins_VersionChecker.Compare(insData.SaveVersion, "2.0.1_75") < 0)
                {
                    scale /= 1.7647059f;
                }
                m_cameraControlInfo.orthographicScale = scale;
            }
            
            str = element.GetAttribute("TargetPos");
            if (!string.IsNullOrEmpty(str))
            {
                // Values are split on single spaces, and an attribute with the wrong count of
                // parts is ignored, e.g. "1 2" for TargetPos.
                string[] arr = str.Split(' ');
                if (arr.Length == 3)
                {
                    if (m_cameraControlInfo == null)
                    {
                        m_cameraControlInfo = new CameraControlInfo();
                    }
                    m_cameraControlInfo.targetPos = new Vector3(StringFormatter.ParseFloat(arr[0]), StringFormatter.ParseFloat(arr[1]), StringFormatter.ParseFloat(arr[2]));
                }
            }

            str = element.GetAttribute("cameraAngle");
            if (!string.IsNullOrEmpty(str))
            {
                string[] arr = str.Split(' ');
                if (arr.Length == 2)
                {
                    if (m_cameraControlInfo == null)
                    {
                        m_cameraControlInfo = new CameraControlInfo();
                    }
                    m_cameraControlInfo.fai = StringFormatter.ParseFloat(arr[0]);
                    m_cameraControlInfo.theta = StringFormatter.ParseFloat(arr[1]);
                }
            }

            str = element.GetAttribute("modelAngle");
            if (!string.IsNullOrEmpty(str))
            {
                string[] arr = str.Split(' ');
                if (arr.Length == 3)
                {
                    if (m_cameraControlInfo == null)
                    {
                        m_cameraControlInfo = new CameraControlInfo();
                    }
                    m_cameraControlInfo.rotationForModel_x = StringFormatter.ParseFloat(arr[0]);
                    m_cameraControlInfo.rotationForModel_y = StringFormatter.ParseFloat(arr[1]);
                    m_cameraControlInfo.rotationForModel_z = StringFormatter.ParseFloat(arr[2]);
                }          
            }
        }
    }

	public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
	{
		XmlElement nextElement = xmlDoc.CreateElement("CallOutStepItemData");
		parentNode.AppendChild(nextElement);
		parentNode = nextElement;
        StepItemData.WriteToXML(xmlDoc, nextElement);

        // Only an explicit camera is written, always with all four attributes in invariant culture
        // so InitWithXml parses them back; a default camera is never saved.
        if (m_cameraControlInfo != null)
        {
            XmlElement element = xmlDoc.CreateElement("Orientation");
            nextElement.AppendChild(element);
            element.SetAttribute("cameraScale", m_cameraControlInfo.orthographicScale.ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("TargetPos", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",m_cameraControlInfo.targetPos.x, m_cameraControlInfo.targetPos.y, m_cameraControlInfo.targetPos.z));
            element.SetAttribute("cameraAngle", string.Format(CultureInfo.InvariantCulture, "{0} {1}",m_cameraControlInfo.fai, m_cameraControlInfo.theta));
            element.SetAttribute("modelAngle", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}",m_cameraControlInfo.rotationForModel_x, m_cameraControlInfo.rotationForModel_y, m_cameraControlInfo.rotationForModel_z));
        }
        
	}
    #endregion

    #region Deep Clone

    /// <summary>
    /// Round-trips through XML under a throwaway root element; the copy gets no parents, listeners,
    /// default camera or texture size, since none of these is written.
    /// </summary>
    public Ins_CalloutStepItemData Clone()
    {
        XmlDocument xmlDoc = new XmlDocument();
        XmlElement rootElement = xmlDoc.CreateElement("root");
        WriteToXML(xmlDoc, rootElement);
        Ins_CalloutStepItemData clonedCallOutStepData = new Ins_CalloutStepItemData(null, rootElement.FirstChild as XmlElement);
        return clonedCallOutStepData;
    }
    #endregion
}
