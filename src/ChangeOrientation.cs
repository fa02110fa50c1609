/*
 * Undoes and redoes a drag that changed the transforms of selected parts. The constructor pairs
 * each part with its transform before and after the drag. Undo and redo run the same sequence on
 * one map or the other: make the recorded model active (in the step editor when one is open),
 * rebuild parallel part and transform lists, apply them through translateBricks, refresh the
 * selection's initial transform, and notify the model.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChangeOrientation : UndoAction
{
    // 零件选择拖拽改变方向之后，undo方法要恢复的零件及其变换，redo方法重新应用的零件变换
    private Dictionary<LDrawPart, Matrix4x4> partToFromTransform;
    private Dictionary<LDrawPart, Matrix4x4> partToToTransform;

    // 要应用零件变换的模型
    private LDrawModel model;

    public ChangeOrientation()
    {
        partToFromTransform = new Dictionary<LDrawPart, Matrix4x4>();
        partToToTransform = new Dictionary<LDrawPart, Matrix4x4>();
    }

    /// <summary>
    /// partList, fromTransforms and toTransforms are matched by index, so both transform lists need
    /// at least partList.Count entries; Dictionary.Add throws ArgumentException if the same part
    /// appears twice.
    /// </summary>
    public ChangeOrientation(LDrawModel model, List<LDrawPart> partList, List<Matrix4x4> fromTransforms, List<Matrix4x4> toTransforms) : this()
    {
        this.model = model;
        for (int i = 0; i < partList.Count; i++)
        {
            partToFromTransform.Add(partList[i], fromTransforms[i]);
            partToToTransform.Add(partList[i], toTransforms[i]);
        }
    }

    public override void undo()
    {
        // Nothing was recorded, so the active model is left as it is.
        if (partToFromTransform.Count == 0)
        {
            return;
        }

        // 当被撤销的变换发生在编辑模型，此时选取的变换对象其父零件从编辑模型开始查找，需要先设置当前活动的模型为编辑模型
        if (Ins_StepEditor.Current != null)
        {
            Ins_StepEditor.Current.ActiveModel = model;
        }
        else
        {
            BelleMex.Instance.LoadedFile.ActiveModel = model;
        }

        // 构建需要应用的零件和变换列表，并应用
        List<LDrawPart> partList = new List<LDrawPart>();
        List<Matrix4x4> transformL = new List<Matrix4x4>();
        foreach (LDrawPart part in partToFromTransform.Keys)
        {
            partList.Add(part);
            transformL.Add(partToFromTransform[part]);
        }
        BelleMexWrapper.Instance.translateBricks(partList, transformL, false);
        SelectionManager.Instance.updateInitialTransform();
        // Every step of the model is told its sub-primitives changed only when a step editor is
        // open; the model itself is notified in both cases.
        if (Ins_StepEditor.Current != null)
        {
            foreach (LDrawStep step in model.Steps)
            {
                step.NotifyChangedSubPrimitive();
            }
        }
        model.notifyModified();
    }

    public override void redo()
    {
        if (partToToTransform.Count == 0)
        {
            return;
        }

        // 当被撤销的变换发生在编辑模型，此时选取的变换对象其父零件从编辑模型开始查找，需要先设置当前活动的模型为编辑模型
        if (Ins_StepEditor.Current != null)
        {
            Ins_StepEditor.Current.ActiveModel = model;
        }
        else
        {
            BelleMex.Instance.LoadedFile.ActiveModel = model;
        }

        // 构建需要应用的零件和变换列表，并应用
        List<LDrawPart> partList = new List<LDrawPart>();
        List<Matrix4x4> transformL = new List<Matrix4x4>();
        foreach (LDrawPart part in partToToTransform.Keys)
        {
            partList.Add(part);
            transformL.Add(partToToTransform[part]);
        }
        // Same order as undo, applying the after-drag transforms.
        BelleMexWrapper.Instance.translateBricks(partList, transformL, false);
        SelectionManager.Instance.updateInitialTransform();
        if (Ins_StepEditor.Current != null)
        {
            foreach (LDrawStep step in model.Steps)
            {
                step.NotifyChangedSubPrimitive();
            }
        }
        model.notifyModified();
    }
}
