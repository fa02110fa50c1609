using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the instruction data of every step of the open model. The steps are serialized into
/// building order: the steps of a submodel come right before the step that places it, each with
/// the access path (the chain of submodel parts) that reaches it. A step that places the same
/// submodel several times has that submodel's steps once, and its multiplier tells how many.
/// </summary>
public class Ins_StepItemDataManager
{
    private static Ins_StepItemDataManager _instance = null;
    private static object syncRoot = new object();
    public static Ins_StepItemDataManager Instance
    {
        get
        {
            lock (syncRoot)
            {
                if (_instance == null)
                    _instance = new Ins_StepItemDataManager();
            }
            return _instance;
        }
    }

    private List<Ins_SerializedLDrawStep> m_serializedStepList = new List<Ins_SerializedLDrawStep>();
    private Dictionary<Ins_SerializedLDrawStep, Ins_StepItemData> m_stepToItemData = new Dictionary<Ins_SerializedLDrawStep, Ins_StepItemData>();
    private HashSet<Ins_SerializedLDrawStep> m_calloutRoots = new HashSet<Ins_SerializedLDrawStep>();

    private Ins_StepItemDataManager()
    {
    }

    /// <summary>
    /// The steps of the last rebuild, each Index being its position here.
    /// </summary>
    public List<Ins_SerializedLDrawStep> SerializedStepList
    {
        get { return m_serializedStepList; }
    }

    /// <summary>
    /// Appends the steps of model to result (a new list when null) in building order and returns
    /// it. accessPath is the chain of submodel parts that leads to model, null for the main model.
    /// </summary>
    public List<Ins_SerializedLDrawStep> SerializeSteps2(LDrawFile ldrawFile, LDrawModel model, List<LDrawPart> accessPath, List<Ins_SerializedLDrawStep> result)
    {
        if (result == null)
            result = new List<Ins_SerializedLDrawStep>();
        if (model == null)
            return result;

        foreach (LDrawStep step in model.Steps)
        {
            Dictionary<LDrawModel, int> subModelCount = new Dictionary<LDrawModel, int>();
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                LDrawPart part = primitive as LDrawPart;
                if (part == null || part.Model == null || !part.Model.IsUserLevelSubModel)
                    continue;
                // A submodel that contains itself further up the path is not entered again.
                if (accessPath != null && accessPath.Exists(p => p.Model == part.Model))
                    continue;

                int count;
                if (subModelCount.TryGetValue(part.Model, out count))
                {
                    subModelCount[part.Model] = count + 1;
                    continue;
                }
                subModelCount.Add(part.Model, 1);

                List<LDrawPart> subPath = accessPath == null ? new List<LDrawPart>() : new List<LDrawPart>(accessPath);
                subPath.Add(part);
                SerializeSteps2(ldrawFile, part.Model, subPath, result);
            }

            Ins_SerializedLDrawStep serializedStep = new Ins_SerializedLDrawStep(step, accessPath);
            int multiplier = 1;
            foreach (int count in subModelCount.Values)
                multiplier = Mathf.Max(multiplier, count);
            serializedStep.SubModelPreviewMultiplier = multiplier;
            serializedStep.Index = result.Count;
            result.Add(serializedStep);
        }
        return result;
    }

    /// <summary>
    /// The data of a step: the one its page holds, else one made for it and kept.
    /// </summary>
    public Ins_StepItemData GetStepItemData(Ins_SerializedLDrawStep serializedStep)
    {
        Ins_StepItemData stepItemData;
        if (m_stepToItemData.TryGetValue(serializedStep, out stepItemData))
            return stepItemData;

        stepItemData = new Ins_StepItemData() { SerializedStep = serializedStep };
        m_stepToItemData.Add(serializedStep, stepItemData);
        return stepItemData;
    }

    /// <summary>
    /// Takes stepList as the serialized steps of ldrawFile (serializes them when null), binds
    /// step data read from a file to its step by the index it was saved with, and maps each step
    /// to the data that the file's pages and callouts hold.
    /// </summary>
    public void Rebuild(LDrawFile ldrawFile, List<Ins_SerializedLDrawStep> stepList)
    {
        if (ldrawFile == null)
            ldrawFile = BelleMex.Instance.LoadedFile;
        if (stepList == null)
            stepList = (ldrawFile != null && ldrawFile.SubModels.Count > 0) ? SerializeSteps2(ldrawFile, ldrawFile.SubModels[0], null, null) : new List<Ins_SerializedLDrawStep>();

        for (int i = 0; i < stepList.Count; i++)
            stepList[i].Index = i;
        m_serializedStepList = stepList;

        Dictionary<Ins_SerializedLDrawStep, Ins_StepItemData> oldMap = m_stepToItemData;
        m_stepToItemData = new Dictionary<Ins_SerializedLDrawStep, Ins_StepItemData>();

        if (ldrawFile != null && ldrawFile.InsData != null)
        {
            foreach (Ins_PageItemData pageData in ldrawFile.InsData.PageDataList)
            {
                foreach (Ins_SlotItemData slotData in pageData.SlotDataList)
                {
                    Ins_StepItemData stepItemData = slotData.StepItemData;
                    if (stepItemData == null)
                        continue;
                    Register(stepItemData);
                    foreach (Ins_CallOutItemData callOut in stepItemData.GetCallouts())
                    {
                        foreach (Ins_StepItemData calloutStep in callOut.GetCalloutSteps())
                            Register(calloutStep);
                    }
                }
            }
        }

        // Data made earlier for steps that no page holds stays with its step while the step exists.
        foreach (Ins_SerializedLDrawStep step in m_serializedStepList)
        {
            Ins_StepItemData stepItemData;
            if (!m_stepToItemData.ContainsKey(step) && oldMap.TryGetValue(step, out stepItemData))
            {
                stepItemData.SerializedStep = step;
                m_stepToItemData.Add(step, stepItemData);
            }
        }

        m_calloutRoots.RemoveWhere(root => !m_stepToItemData.ContainsKey(root));
    }

    private void Register(Ins_StepItemData stepItemData)
    {
        if (stepItemData.SerializedStep == null)
        {
            int index = stepItemData.SerializedStepIndex;
            if (index < 0 || index >= m_serializedStepList.Count)
                return;
            stepItemData.SerializedStep = m_serializedStepList[index];
        }
        else
        {
            // The list was made anew: the data follows the equal step of the new list.
            int index = m_serializedStepList.IndexOf(stepItemData.SerializedStep);
            if (index < 0)
                return;
            stepItemData.SerializedStep = m_serializedStepList[index];
        }
        m_stepToItemData[stepItemData.SerializedStep] = stepItemData;
    }

    /// <summary>
    /// Starts over for a model just opened (the loaded one when null): cached step data and
    /// callout roots of the model before are dropped.
    /// </summary>
    public void RebuildOnModelOpen(LDrawFile ldrawFile = null)
    {
        m_stepToItemData.Clear();
        m_calloutRoots.Clear();
        Rebuild(ldrawFile ?? BelleMex.Instance.LoadedFile, null);
    }

    public void AddCalloutRoot(Ins_SerializedLDrawStep rootStep)
    {
        if (rootStep != null)
            m_calloutRoots.Add(rootStep);
    }

    public void RemoveCalloutRoot(Ins_SerializedLDrawStep rootStep)
    {
        if (rootStep != null)
            m_calloutRoots.Remove(rootStep);
    }

    /// <summary>
    /// Following steps of the same model and access path that have no camera of their own take
    /// this step's camera as their default, up to the first step that has one.
    /// </summary>
    public void PropagateUpdateCameraControlInfo(Ins_SerializedLDrawStep serializedStep)
    {
        if (serializedStep == null || serializedStep.Index < 0 || serializedStep.Index >= m_serializedStepList.Count)
            return;
        CameraControlInfo cameraInfo = GetStepItemData(serializedStep).GetUsedCameraControlInfo();
        for (int i = serializedStep.Index + 1; i < m_serializedStepList.Count; i++)
        {
            Ins_SerializedLDrawStep next = m_serializedStepList[i];
            if (!next.IsAccessPathSame(serializedStep))
            {
                // The steps of a submodel placed in between belong to another path and are passed over.
                if (next.IsAccessPathContainAndNotEq(serializedStep))
                    continue;
                break;
            }
            if (next.LDrawStep.ParentModel != serializedStep.LDrawStep.ParentModel)
                break;
            Ins_StepItemData nextData = GetStepItemData(next);
            if (!nextData.IsUseDefaultCameraControlInfo())
                break;
            nextData.DefaultCameraControlInfo = cameraInfo;
            nextData.NotifyStepDataChanged();
        }
    }
}
