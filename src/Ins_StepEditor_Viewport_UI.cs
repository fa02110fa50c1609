/*
 * Adds the step editor viewport's toolbar, which moves, inserts, groups and splits the selected
 * LDraw parts between instruction steps. Start hooks each button's click list, the selection
 * change event and the mode change event, and OnDestroy removes handlers again. Each time the
 * selection changes, HandleSelectingBricksChanged decides which buttons are shown or enabled. The
 * split handlers turn the selection into groups of parts. GenerateSteps then hands those groups to
 * BelleMexWrapper, and each group becomes one step. Most actions first copy the step editor's
 * active model into BelleMex's loaded file, then clear the selection and notify the step editor.
 */
using System.Collections.Generic;
using UnityEngine;

public class Ins_StepEditor_Viewport_UI : MonoBehaviour
{
    /// <summary>
    /// Set in Start, so it stays null until this component's Start has run, and a later instance
    /// overwrites it.
    /// </summary>
    public static Ins_StepEditor_Viewport_UI Current;  // 单例

    /// <summary>
    /// Start wires the click handlers of these buttons, and HandleSelectingBricksChanged shows,
    /// hides or disables them to match the current selection.
    /// </summary>
    public SBButton m_MoveToPrev;
    public SBButton m_MoveToNext;
    public SBButton m_InsertToPrev;
    public SBButton m_InsertToNext;
    public SBButton m_CreateSubModel;
    public SBButton m_PartsOutASubModel;
    public SBButton m_DivideIntoSteps;
    public SBButton m_DivideIntoStepsChunk;
    public SBButton m_LinkSubmodels;

    // Use this for initialization
    // 生命周期函数
    void Start()
    {
        // Published before any handler is wired, so code that reaches Current from inside a
        // handler always finds this instance.
        Current = this;

        EventDelegate.Add(m_MoveToPrev.onClick, _MoveSelectingBrickToPrevStep);

      
        EventDelegate.Add(m_MoveToNext.onClick, _MoveSelectingBrickToNextStep);
        EventDelegate.Add(m_InsertToPrev.onClick, _InsertToPrev);
        EventDelegate.Add(m_InsertToNext.onClick, _InsertToNext);
        EventDelegate.Add(m_CreateSubModel.onClick, HandleCreateASubModel);
        EventDelegate.Add(m_PartsOutASubModel.onClick, HandlePartsOutASubModel);
        EventDelegate.Add(m_DivideIntoSteps.onClick, HandleDividedIntoSteps);
        EventDelegate.Add(m_DivideIntoStepsChunk.onClick, HandleDividedIntoChunks);
        EventDelegate.Add(m_LinkSubmodels.onClick, HandleLinkSubmodels);
        // Selection changes drive button visibility, so the handler must stay registered for as
        // long as this component exists.
        EventDelegate.Add(SelectionManager.Instance.onChanged, HandleSelectingBricksChanged);    // 添加选择事件（自定义委托）
        EventDelegate.Add(InstructionModeUIManager.onModeChanged, HandleModeChanged);
        // The handler runs once by hand so the buttons match any selection that existed before
        // this component started.
        HandleSelectingBricksChanged();

    }
	
	// 生命周期中的析构，删除选择、模式改变添加的委托
    void OnDestroy()
    {
        EventDelegate.Remove(m_MoveToPrev.onClick, _MoveSelectingBrickToPrevStep);
        EventDelegate.Remove(m_MoveToNext.onClick, _MoveSelectingBrickToNextStep);
        EventDelegate.Remove(m_InsertToPrev.onClick, _InsertToPrev);
        EventDelegate.Remove(m_InsertToNext.onClick, _InsertToNext);
        EventDelegate.Remove(m_CreateSubModel.onClick, HandleCreateASubModel);
        EventDelegate.Remove(m_PartsOutASubModel.onClick, HandlePartsOutASubModel);
        EventDelegate.Remove(m_DivideIntoSteps.onClick, HandleDividedIntoSteps);
        EventDelegate.Remove(SelectionManager.Instance.onChanged, HandleSelectingBricksChanged);
        EventDelegate.Remove(InstructionModeUIManager.onModeChanged, HandleModeChanged);
    }

    /// <summary>
    /// Handles the mode changed.
    /// </summary>
    void HandleModeChanged()
    {
        // Entering the step editor copies the editor's active model into the loaded file, so later
        // BelleMex calls act on the model being edited.
        if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
        {
            BelleMex.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
        }
    }

    private void HandleDividedIntoChunks()
    {
        // Chunk mode passes false, so the chunker does not open a group for each filtered bottom
        // line and skips the five-per-step split at the end.
        HandleDividedIntoSteps_ChunkByDownwardConnection(false, 5);
    }

    /// <summary>
    /// Links the selected submodels.
    /// </summary>
    public void HandleLinkSubmodels()
    {
        // Button state is refreshed only when the link call reports success, because linking
        // changes the models of the selected parts.
        if (BelleMexWrapper.Instance.linkSelectingSubModels(true)) {
            HandleSelectingBricksChanged();
        }
    }

    private void HandleDividedIntoSteps()
    {
        // Step mode passes true, so each new bottom line opens its own group and any group of ten
        // or more parts is later cut into groups of five.
        HandleDividedIntoSteps_ChunkByDownwardConnection(true, 5);

    }

    /// <summary>
    /// Returns how many groups were generated, or 0 when the chunker returned null because nothing
    /// was selected.
    /// </summary>
    private int HandleDividedIntoSteps_ChunkByDownwardConnection(bool divideIntoSteps = false, int numOfPartsInAStep = 5)
    {
        Debug.Log("HandleDividedIntoSteps_ChunkByDownwardConnection: " + divideIntoSteps + ", " + numOfPartsInAStep);
        // The orbit control's inversion flag flips the sort direction and the meaning of upper and
        // lower neighbours used by the chunker.
        bool isCameraInversed = Ins_StepEditor_Viewport.Current.OrbitControl.m_isInverted;
        var dividedPartsList = DivideIntoSteps_ChunkByDownwardConnection(divideIntoSteps, numOfPartsInAStep, isCameraInversed, SelectionManager.Instance.SelectingList);
        if (dividedPartsList == null)
        {
            return 0;
        }
        GenerateSteps(dividedPartsList);
        return dividedPartsList.Count;
    }

    /// <summary>
    /// Chunks the by downward connection.
    /// </summary>
    /// <returns>分割后的零件列表。</returns>
    public static List<List<LDrawPart>> DivideIntoSteps_ChunkByDownwardConnection(bool divideIntoSteps, int numOfPartsInAStep, bool isCameraInversed, List<LDrawPart> partsList)
    {
        // A null or empty input gives null, not an empty list. Otherwise the parts are visited
        // depth first from the bottom, and before a part is placed the walk descends to any
        // unplaced part connected below it. The result is a list of part groups in placement
        // order.
        if (partsList == null || partsList.Count == 0)
        {
            return null;
        }
        List<List<LDrawPart>> dividedPartsList = new List<List<LDrawPart>>();
        // The sort runs on a copy, so the caller's selection list keeps its order.
        List<LDrawPart> partsSortedListFromBottomToTop = new List<LDrawPart>(partsList);
        // 排序，按 Y, X, Z 排序
        partsSortedListFromBottomToTop.Sort((x, y) =>
            {
                int result = 0;
                if (!isCameraInversed)
                {
                    // Not inverted: largest y first (the list name treats this as the bottom),
                    // then smallest x, then smallest z, each compared with tolerance 1.0. Example:
                    // y values 24 and 8 put the part at 24 first.
                    result = -Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y,1.0f);
                    if (result != 0)
                    {
                        return result;
                    }
                    result = Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1.0f);
                    if (result != 0)
                    {
                        return result;
                    }
                    return Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1.0f);
                }
                else
                {
                    // Inverted camera: smallest y first, then largest x and largest z, which
                    // mirrors the order of the non-inverted branch.
                    result = Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y, 1.0f);
                    if (result != 0)
                    {
                        return result;
                    }
                    result = -Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1.0f);
                    if (result != 0)
                    {
                        return result;
                    }
                    return -Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1.0f);
                }

            });
        // Connectivity is rebuilt over exactly these parts before any neighbour query, so
        // getDirectlyConnectedParts below answers from this selection.
        ConnectivityTool.Instance.RebuildAll(partsSortedListFromBottomToTop);
        // 当前的底部的零件集合（可能包含多个高度不同的小集合）
        HashSet<LDrawPart> candidatePartsSetOfBottomLine = new HashSet<LDrawPart>();
        List<LDrawPart> currentPartsListInBottomLine = new List<LDrawPart>();
        // The part from which the current downward descent began. While it is set, new bottom
        // lines do not open groups on their own, and it is placed once nothing unplaced remains
        // below it.
        LDrawPart lastStepStopPartForChunking = null;
        // 已经分配的零件集合，采用栈的原因是深度优先
        Stack<LDrawPart> alreadyHandledPartStack = new Stack<LDrawPart>();
        // Pushed in reverse so that Pop returns the first sorted part, the bottom-most one. Parts
        // already placed are skipped when popped.
        for (int i = partsSortedListFromBottomToTop.Count - 1; i >= 0; i--)
        {
            alreadyHandledPartStack.Push(partsSortedListFromBottomToTop[i]);
        }
        List<LDrawPart> currentStepPartsList = null;
        // 当前已经被分配过的零件集合（HashSet查询效率高）
        HashSet<LDrawPart> alreadyHandledPartSet = new HashSet<LDrawPart>();
        // Holds the stop parts of outer descents while a nested descent runs, so each one resumes
        // when the inner descent finishes.
        Stack<LDrawPart> stoppingStepPartsStack = new Stack<LDrawPart>();
        int loopCount = 0;
        bool needToCreateANewStep;
        bool needToFilterBottomLine = true;
        // The walk stops after 100 passes even if the stack still holds parts, and parts not
        // placed by then are absent from the result.
        while (alreadyHandledPartStack.Count != 0 && loopCount < 100)
        {
            needToCreateANewStep = false;
            // An empty candidate set means the previous connected region is finished, so the next
            // sorted part seeds a new region and its own group.
            if (candidatePartsSetOfBottomLine.Count == 0)
            {
                LDrawPart firstPart = alreadyHandledPartStack.Pop();
                // Parts already placed during an earlier descent are still on the stack and are
                // simply discarded here.
                if (alreadyHandledPartSet.Contains(firstPart))
                {
                    continue;
                }
                candidatePartsSetOfBottomLine.Add(firstPart);
                needToCreateANewStep = true;
                needToFilterBottomLine = true;
            }

            // 整理底部零件，高度相同且相连的零件
            // 去掉不一样的零件：比如一个高度为 10 的零件，和两个高度为 11 的零件。
            if (needToFilterBottomLine)
            {
                currentPartsListInBottomLine.Clear();
                // The first loop seeds maxHeight from an actual candidate instead of 0, so an
                // all-negative set of y values still yields its true maximum.
                float maxHeight = 0;
                foreach (var one in candidatePartsSetOfBottomLine)
                {
                    maxHeight = one.getRightBottomFarCorner().y;
                    break;
                }
                foreach (var one in candidatePartsSetOfBottomLine)
                {
                    maxHeight = Mathf.Max(maxHeight, one.getRightBottomFarCorner().y);
                }
                // Only candidates within tolerance of the largest y form the bottom line. Example:
                // candidates at y 40, 16 and 16 give maxHeight 40, and only the first is kept
                // while the other two wait in the candidate set.
                foreach (var one in candidatePartsSetOfBottomLine)
                {
                    if (!currentPartsListInBottomLine.Contains(one))
                    {
                        if (Vertex.FastCompare(one.getRightBottomFarCorner().y, maxHeight, 1.0f) == 0)
                        {
                            currentPartsListInBottomLine.Add(one);
                        }
                    }
                }
                // Outside a descent, step mode opens a new group for each filtered bottom line,
                // and an empty current group is reused instead of adding an empty one.
                if (divideIntoSteps && lastStepStopPartForChunking == null)
                {
                    if (currentStepPartsList == null || currentStepPartsList.Count != 0)
                    {
                        currentStepPartsList = new List<LDrawPart>();
                        dividedPartsList.Add(currentStepPartsList);
                    }
                }
            }
            // Rebuilt on every pass: each bottom-line part maps to at most one unplaced part below
            // it, the one the walk must descend to first.
            Dictionary<LDrawPart, LDrawPart> needToHandledLastLevelsMap = new Dictionary<LDrawPart, LDrawPart>();
            List<LDrawPart> directlyConnectedSonsList = new List<LDrawPart>();
            // 遍历目前最底部的每一个零件
            foreach (LDrawPart currentPart in currentPartsListInBottomLine)
            {
                List<LDrawPart> upperRelatedParts;
                List<LDrawPart> lowerRelatedParts;
                // Upper neighbours are collected as parts to visit later, and lower neighbours are
                // checked for anything not yet placed.
                ConnectivityTool.Instance.getDirectlyConnectedParts(currentPart, isCameraInversed, out upperRelatedParts, out lowerRelatedParts);
                // 存储遍历的零件影响到的上层儿子们
                for (int j = 0; j < upperRelatedParts.Count; j++)
                {
                    if (!directlyConnectedSonsList.Contains(upperRelatedParts[j]))
                    {
                        directlyConnectedSonsList.Add(upperRelatedParts[j]);
                    }
                }

                for (int j = 0; j < lowerRelatedParts.Count; j++)
                {
                    // A lower neighbour qualifies only if it is unplaced, not on the current line,
                    // and not a pending or active stop part. This keeps the walk from looping back
                    // to where an outer descent began, and only the first match per part is
                    // recorded.
                    if (!alreadyHandledPartSet.Contains(lowerRelatedParts[j]) &&
                        !currentPartsListInBottomLine.Contains(lowerRelatedParts[j]) &&
                        !stoppingStepPartsStack.Contains ( lowerRelatedParts[j]) &&
                        lastStepStopPartForChunking != lowerRelatedParts[j]
                        )
                    {
                        needToHandledLastLevelsMap.Add(currentPart, lowerRelatedParts[j]);
                        break;
                    }
                }

            }
            // 过滤掉不会产生影响的零件，碰到啥过滤啥
            directlyConnectedSonsList.RemoveAll((tempPart) =>
            {
                // Upper neighbours already placed, or sitting on the current line, need no further
                // visit.
                if (alreadyHandledPartSet.Contains(tempPart))
                {
                    return true;
                }
                if (currentPartsListInBottomLine.Contains(tempPart))
                {
                    return true;
                }
                return false;
            });
            // 需要分割一个新的步骤
            bool needToStartANewStepForNoRelativeParent = false;
            // 如果连续最靠底部的零件集合中，有一个即将产生不受共同父母控制的、与底部集合的独立的零件，需要结束当前的步骤分割任务：记当前步骤并跳转到新零件上
            if (lastStepStopPartForChunking != null && currentPartsListInBottomLine.Contains(lastStepStopPartForChunking) && !needToHandledLastLevelsMap.ContainsKey(lastStepStopPartForChunking))
            {
                needToStartANewStepForNoRelativeParent = true;
            }
            // 结束掉上一个零件的布局，新开启步骤，以新的层为第一层零件处理
            if (needToStartANewStepForNoRelativeParent)
            {
                // The stop part is added before the new group is opened, so it closes the group
                // built during its descent.
                currentStepPartsList.Add(lastStepStopPartForChunking);
                alreadyHandledPartSet.Add(lastStepStopPartForChunking);
                currentStepPartsList = new List<LDrawPart>();
                dividedPartsList.Add(currentStepPartsList);
                candidatePartsSetOfBottomLine.Remove(lastStepStopPartForChunking);
                // Popping the outer stop part resumes the enclosing descent, and null means the
                // walk is back at top level.
                if (stoppingStepPartsStack.Count != 0)
                {
                    lastStepStopPartForChunking = stoppingStepPartsStack.Pop();
                }
                else {
					lastStepStopPartForChunking = null;
                }
                needToFilterBottomLine = true;
            }
            // 各零件都能找到指引连接的父零件，指导可以往上继承
            if (needToHandledLastLevelsMap.Count != 0)
            {
                LDrawPart keyForGo = null;
                // 如果当前的底部零件包含上次停止的零件，那么直接从该零件继续往下处理
                if (lastStepStopPartForChunking != null && needToHandledLastLevelsMap.ContainsKey(lastStepStopPartForChunking))
                {
                    keyForGo = lastStepStopPartForChunking;
                }
                else {
                    // 否则取任意一个有下层零件的零件
                    foreach (LDrawPart tempKeyForGo in needToHandledLastLevelsMap.Keys)
                    {
                        keyForGo = tempKeyForGo;
                        break;
                    }
                }
                // A new descent starts only when the line was freshly filtered. The current stop
                // part, if any, is saved on the stack, and a fresh group opens unless the current
                // one is still empty.
                if (lastStepStopPartForChunking == null || !needToHandledLastLevelsMap.ContainsKey(lastStepStopPartForChunking))
                {
                    if (needToFilterBottomLine)
                    {
                        if (lastStepStopPartForChunking != null)
                        {
                            stoppingStepPartsStack.Push(lastStepStopPartForChunking);
                        }
                        lastStepStopPartForChunking = keyForGo;//需要设定下一个
                        if (currentStepPartsList.Count != 0)
                        {
                            currentStepPartsList = new List<LDrawPart>();
                            dividedPartsList.Add(currentStepPartsList);
                        }
                    }
                }
                // The walk moves down to the single unplaced part below, which becomes the whole
                // bottom line for the next pass.
                candidatePartsSetOfBottomLine.Add(needToHandledLastLevelsMap[keyForGo]);
                currentPartsListInBottomLine.Clear();
                currentPartsListInBottomLine.Add(needToHandledLastLevelsMap[keyForGo]);

                // The next pass must not refilter, otherwise the one-part line just set would be
                // replaced by the highest-y candidates.
                needToFilterBottomLine = false;

            }
            // 经过分析发现当前零件不能再向下影响，往下继承也在当前队列中被继续添加过滤了（这时候恰好到当前零件集合的上一级）
            else {
                // Nothing unplaced lies below this line, so its parts are placed in the current
                // group and leave the candidate set, and the next pass refilters.
                needToFilterBottomLine = true;
                if (needToCreateANewStep) {
                    if (currentStepPartsList == null || currentStepPartsList.Count != 0)
                    {
                        currentStepPartsList = new List<LDrawPart>();
                        dividedPartsList.Add(currentStepPartsList);
                    }
                }
                // Parts placed earlier are skipped so no part appears in two groups, but they
                // still leave the candidate set.
                foreach (LDrawPart one in currentPartsListInBottomLine)
                {
                    if (!alreadyHandledPartSet.Contains(one))
                    {
                        currentStepPartsList.Add(one);
                        alreadyHandledPartSet.Add(one);
                    }
                    candidatePartsSetOfBottomLine.Remove(one);
                }
            }
            // 将需要继续被处理的上级零件，放入候选集合中
            directlyConnectedSonsList.RemoveAll((tempPart) =>
            {
                if (candidatePartsSetOfBottomLine.Contains(tempPart))
                {
                    return true;
                }
                return false;
            });
            // Upper neighbours of this line become candidates, so later passes climb upward from
            // parts that are already placed.
            if (directlyConnectedSonsList.Count != 0)
            {
                foreach (LDrawPart one in directlyConnectedSonsList)
                {
                    candidatePartsSetOfBottomLine.Add(one);
                }
            }
            loopCount++;
        }
        // 把最后步骤的任务都忍痛按顺序分割开
        if (divideIntoSteps)
        {
            // The final split applies only in step mode and keeps group order. Each oversized
            // group gives way to several smaller groups at its position.
            List<List<LDrawPart>> dividedPartsList2 = new List<List<LDrawPart>>();
            for (int i = 0; i < dividedPartsList.Count; i++)
            {
                // A group is cut only at twice the step size or more. Example with 5: 12 parts
                // give 5 then 7, while 9 parts stay whole.
                if (dividedPartsList[i].Count >= numOfPartsInAStep * 2)
                {
                    while (dividedPartsList[i].Count >= numOfPartsInAStep * 2)
                    {
                        // The anchor is the group's current first part, and parts nearest to it go
                        // first. The anchor is chosen again on every cut.
                        LDrawPart tempPart = dividedPartsList[i][0];
                        dividedPartsList[i].Sort((x, y) =>
                            {
                                // Distance differences are cast to int, so parts whose distances
                                // differ by less than 1 compare as equal.
                                return (int)((tempPart.Position - x.Position).magnitude - (tempPart.Position - y.Position).magnitude);
                            });
                        List<LDrawPart> temp = dividedPartsList[i].GetRange(0, numOfPartsInAStep);
                        dividedPartsList[i].RemoveRange(0, numOfPartsInAStep);
                        dividedPartsList2.Add(temp);
                    }
                }
                // The leftover parts, at least one step size but under twice it after cutting,
                // form the final group.
                dividedPartsList2.Add(dividedPartsList[i]);
            }
            dividedPartsList = dividedPartsList2;
        }
        return dividedPartsList;
    }

    private void HandleDividedIntoSteps_BottomUpWithConnection_DF()
    {
        // Splits the selection in a layered depth-first walk. Each unplaced popped part becomes a
        // one-part group, and its unplaced upward neighbours become the following group; an empty
        // selection does nothing.
        if (SelectionManager.Instance.SelectingCount == 0) {
            return;
        }
        bool isCameraInversed = Ins_StepEditor_Viewport.Current.OrbitControl.m_isInverted;
        List<List<LDrawPart>> dividedPartsList = new List<List<LDrawPart>>();
        List<LDrawPart> partsFilteredListFromBottomToTop = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        partsFilteredListFromBottomToTop.Sort((x, y) =>
            {
                int value = 0;
                if (!isCameraInversed)
                {
                    value = -Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y,1.0f);
                    if (value != 0)
                    {
                        return value;
                    }
                    value = Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1.0f);
                    if (value != 0)
                    {
                        return value;
                    }
                    return Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1.0f);
                }
                else
                {
                    value = Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y, 1.0f);
                    if (value != 0)
                    {
                        return value;
                    }
                    value = -Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1.0f);
                    if (value != 0)
                    {
                        return value;
                    }
                    return -Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1.0f);
                }

            });
        ConnectivityTool.Instance.RebuildAll(partsFilteredListFromBottomToTop);

        Stack<LDrawPart> alreadyHandledPartStack = new Stack<LDrawPart>();
        for (int i = partsFilteredListFromBottomToTop.Count - 1; i >= 0; i--)
        {
            alreadyHandledPartStack.Push(partsFilteredListFromBottomToTop[i]);
        }
        HashSet<LDrawPart> alreadyHandledPartSet = new HashSet<LDrawPart>();
        LDrawPart nextHandlingPart;
        List<LDrawPart> temporaryPartsListOfSameHeight = new List<LDrawPart>();
        while (alreadyHandledPartStack.Count != 0)
        {
            // Parts placed as upper neighbours are still popped later, so their own upward
            // neighbours get explored, but they do not form another one-part group.
            nextHandlingPart = alreadyHandledPartStack.Pop();
            // 当前的零件如果已经被放置好了，那么分配做下一个被处理的零件集中
            if (!alreadyHandledPartSet.Contains(nextHandlingPart))
            {
                temporaryPartsListOfSameHeight.Add(nextHandlingPart);
                dividedPartsList.Add(temporaryPartsListOfSameHeight);
                alreadyHandledPartSet.Add(nextHandlingPart);
                temporaryPartsListOfSameHeight = new List<LDrawPart>();
            }
            // Only neighbours above this part, as seen with the current camera inversion, are
            // considered.
            List<LDrawPart> directlyConnectedParts = new List<LDrawPart>(ConnectivityTool.Instance.getDirectlyConnectedPartsWithOnlyUpward(nextHandlingPart, isCameraInversed));
            if (directlyConnectedParts == null || directlyConnectedParts.Count == 0)
            {
                continue;
            }
            directlyConnectedParts.RemoveAll((tempPart) =>
                {
                    if (alreadyHandledPartSet.Contains(tempPart))
                    {
                        return true;
                    }
                    return false;
                });
            // Neighbours are sorted in the reverse y direction from the initial sort, so within a
            // layer the lower parts come first.
            directlyConnectedParts.Sort((x, y) =>
                {
                    int value = 0;
                    if (!isCameraInversed)
                    {
                        value = Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y, 1.0f);
                        if (value != 0)
                        {
                            return value;
                        }
                        value = Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1.0f);
                        if (value != 0)
                        {
                            return value;
                        }
                        return Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1.0f);
                    }
                    else
                    {
                        value = -Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y, 1.0f);
                        if (value != 0)
                        {
                            return value;
                        }
                        value = -Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1.0f);
                        if (value != 0)
                        {
                            return value;
                        }
                        return -Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1.0f);
                    }
                });
            Debug.Log("directlyConnectedParts_" + dividedPartsList.Count + ": " + directlyConnectedParts.Count);
            if (directlyConnectedParts.Count == 0)
            {
                continue;
            }
            // All unplaced upward neighbours of one part form a single group, whatever their
            // individual heights.
            temporaryPartsListOfSameHeight.AddRange(directlyConnectedParts);// 添加所有出现在下一阶段的零件
            // 将影响的零件（如果之前已经被放置过的，因为上下Y高度差别为负数，而被排在前沿的）放入栈中
            foreach (LDrawPart one in directlyConnectedParts)
            {
                // Marked as placed before being pushed, so another part in the same pass cannot
                // claim them again.
                alreadyHandledPartSet.Add(one);
                alreadyHandledPartStack.Push(one);
            }
            dividedPartsList.Add(temporaryPartsListOfSameHeight);
            temporaryPartsListOfSameHeight = new List<LDrawPart>();
        }
        GenerateSteps(dividedPartsList);
    }
    
    private void HandleDividedIntoSteps_BottomUp()
    {
        // Splits the selection into height levels: each pass takes the remaining parts whose
        // top-corner y is within tolerance of the largest one and makes them one group. An empty
        // selection does nothing.
        if (SelectionManager.Instance.SelectingCount == 0) {
            return;
        }
        bool isCameraInversed = Ins_StepEditor_Viewport.Current.OrbitControl.m_isInverted;
        List<List<LDrawPart>> dividedPartsList = new List<List<LDrawPart>>();
        List<LDrawPart> partsFilteredListFromBottomToTop = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
        partsFilteredListFromBottomToTop.Sort((x, y) =>
            {
                int value = 0;
                if (!isCameraInversed)
                {
                    value = -Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y,1.0f);
                    if (value != 0)
                    {
                        return value;
                    }
                    value = Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1.0f);
                    if (value != 0)
                    {
                        return value;
                    }
                    return Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1.0f);
                }
                else
                {
                    value = Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y, 1.0f);
                    if (value != 0)
                    {
                        return value;
                    }
                    value = -Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x, 1.0f);
                    if (value != 0)
                    {
                        return value;
                    }
                    return -Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z, 1.0f);
                }
            });

        List<LDrawPart> partsListOfSameHeight = new List<LDrawPart>();
        List<LDrawPart> temporaryPartsList = new List<LDrawPart>();
        temporaryPartsList.AddRange(partsFilteredListFromBottomToTop);
        HashSet<LDrawPart> alreadyDividedPartSet = new HashSet<LDrawPart>();
        while (temporaryPartsList.Count != 0)
        {
            temporaryPartsList.RemoveAll((tempPart) =>
                {
                    if (alreadyDividedPartSet.Contains(tempPart))
                    {
                        return true;
                    }
                    return false;
                });
            if (temporaryPartsList.Count == 0)
            {
                continue;
            }
            partsListOfSameHeight = new List<LDrawPart>();
            // Each pass works on the maximum top y among parts not yet grouped. The camera
            // inversion changes only the initial sort, not this choice.
            float prevY = temporaryPartsList[0].getLeftTopNearCorner().y;
            foreach (LDrawPart current in temporaryPartsList)
            {
                prevY = Mathf.Max(prevY, current.getLeftTopNearCorner().y);
            }
            foreach (LDrawPart current in temporaryPartsList)
            {
                // Example: top y values 48, 48 and 24 give one group of the two at 48, then a
                // group of the one at 24.
                if (Vertex.FastCompare(current.getLeftTopNearCorner().y, prevY, 1.0f) == 0)
                { 
                    partsListOfSameHeight.Add(current);
                    alreadyDividedPartSet.Add(current);
                }
            }
            dividedPartsList.Add(partsListOfSameHeight);
        }
        GenerateSteps(dividedPartsList);
    }

    /// <summary>
    /// 处理标记：Simple5，简单的将选中的指令序列的零件，以每5个为模块重新分割新的Step
    /// </summary>
    private void HandleDividedIntoSteps_Simple5()
    {
        if (SelectionManager.Instance.SelectingCount == 0) {
            return;
        }
        List<List<LDrawPart>> dividedPartsList = new List<List<LDrawPart>>();
        List<LDrawPart> selectingList = SelectionManager.Instance.SortedSelectingList;
        List<LDrawPart> tempList = new List<LDrawPart>();
        for (int i = 0; i < selectingList.Count; i++)
        {
            tempList.Add(selectingList[i]);
            // The last group holds the remainder. Example: 12 selected parts give groups of 5, 5
            // and 2.
            if (tempList.Count == 5 || i == selectingList.Count - 1)
            {
                dividedPartsList.Add(tempList);
                tempList = new List<LDrawPart>();
            }
        }
        GenerateSteps(dividedPartsList);
    }

    private void GenerateSteps(List<List<LDrawPart>> dividedPartsList)
    {
        // Does nothing without a current step or with no groups. Otherwise the wrapper receives
        // the groups in order, with the current step as the reference.
        LDrawStep currentStep = Ins_StepEditor.Current.CurrentStep;
        if (currentStep == null)
        {
            return;
        }
        if (dividedPartsList.Count == 0)
        {
            return;
        }
		BelleMexWrapper.Instance.DivideSteps(currentStep,dividedPartsList,true);
    }
    /// <summary>
    /// Creates a submodel from the selected parts.
    /// </summary>
    public void HandleCreateASubModel()
    {
        // At least two parts are needed. The active model is synced first so the submodel is
        // created in the model being edited.
        if (SelectionManager.Instance.SelectingCount > 1)
        {
            BelleMex.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
            BelleMexWrapper.Instance.createSubmodel(SelectionManager.Instance.SortedSelectingList);
        }
    }
    
    /// <summary>
    /// Parts out the selected submodel.
    /// </summary>
    public void HandlePartsOutASubModel()
    {
        // Works only on a single selected part whose model is a user-level submodel, which matches
        // when the button is shown.
        if (SelectionManager.Instance.SelectingCount == 1 && SelectionManager.Instance.SelectingList[0].Model.IsUserLevelSubModel)
        {
            BelleMex.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;

            // The shift key state is passed through as one of the flags. The selection is cleared
            // afterwards because the selected submodel part is broken up.
            var list = BelleMexWrapper.Instance.partsOutSubmodel(SelectionManager.Instance.SelectingList[0],
                                                               false, Ins_KeyboardShortCutManager.IsShift,
                                                               true);
            SelectionManager.Instance.clearSelection();
            Ins_StepEditor.Current.NotifyCurrentStepChanged();
        }
    }

    /// <summary>
    /// Handles the selecting bricks changed.
    /// </summary>
    private void HandleSelectingBricksChanged()
    {
        // With nothing selected, both insert buttons are drawn disabled and their colliders turned
        // off, so they receive no clicks.
        if (SelectionManager.Instance.SelectingCount == 0)
        {
            m_InsertToPrev.SetState(SBButtonColor.State.Disabled, false);
            m_InsertToNext.SetState(SBButtonColor.State.Disabled, false);
            m_InsertToPrev.GetComponent<BoxCollider>().enabled = false;
            m_InsertToNext.GetComponent<BoxCollider>().enabled = false;
            m_CreateSubModel.gameObject.SetActive(false);
            m_PartsOutASubModel.gameObject.SetActive(false);
            m_DivideIntoSteps.gameObject.SetActive(false);
			m_DivideIntoStepsChunk.gameObject.SetActive(false);

        }
        else {
            m_InsertToPrev.SetState(SBButtonColor.State.Normal, true);
            m_InsertToNext.SetState(SBButtonColor.State.Normal, true);
            m_InsertToPrev.GetComponent<BoxCollider>().enabled = true;
            m_InsertToNext.GetComponent<BoxCollider>().enabled = true;
            m_CreateSubModel.gameObject.SetActive(true);
            m_PartsOutASubModel.gameObject.SetActive(true);
            m_DivideIntoSteps.gameObject.SetActive(false);
			m_DivideIntoStepsChunk.gameObject.SetActive(false);
        }
        // This block runs after the first one and overrides it for the submodel, split and link
        // buttons, based on whether fewer than two parts are selected.
        if (SelectionManager.Instance.SelectingCount < 2)
        {
            m_CreateSubModel.gameObject.SetActive(false);
            m_PartsOutASubModel.gameObject.SetActive(SelectionManager.Instance.SelectingCount == 1 && SelectionManager.Instance.SelectingList[0].Model.IsUserLevelSubModel);
            m_DivideIntoSteps.gameObject.SetActive(false);
            m_DivideIntoStepsChunk.gameObject.SetActive(false);
            m_LinkSubmodels.gameObject.SetActive(false);
        }
        else {
            m_CreateSubModel.gameObject.SetActive(true);
            m_PartsOutASubModel.gameObject.SetActive(false);
            m_DivideIntoSteps.gameObject.SetActive(true);
            m_LinkSubmodels.gameObject.SetActive(true);
            // Ends true only when every selected part's model is a user-level submodel and at
            // least one differs from the first part's model.
            bool isCommon = false;
            for (int i = 0; i < SelectionManager.Instance.SelectingCount; i++) {
                if (SelectionManager.Instance.SelectingList[0].Model != SelectionManager.Instance.SelectingList[i].Model) {
                    isCommon = true;
                }
                if (!SelectionManager.Instance.SelectingList[i].Model.IsUserLevelSubModel) {
                    isCommon = false;
                    break;
                }
            }
            m_LinkSubmodels.gameObject.SetActive(isCommon);
        }
    }
    
    /// <summary>
    /// Moves the prev static.
    /// </summary>
    public static void _MoveSelectingBrickToPrevStep()
	{
        // A parameterless static wrapper, so it can be registered as a click handler for moving
        // into the previous step.
        MoveSelectingBrickToPrevStep();
    }

    public static void _InsertToPrev()
    {
        // Insert always creates a new step holding the selection, placed before the current step.
        MoveSelectingBrickToPrevStep(true);
    }

    public static void _InsertToNext()
    {
        MoveSelectingBrickToNextStep(true);
    }

    /// <summary>
    /// Moves the prev.
    /// </summary>
    public static void MoveSelectingBrickToPrevStep(bool addToNewStep = false)
    {
        // The active model is synced before any step lookup, so the wrapper calls below act on the
        // model being edited.
        BelleMex.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;

        if (SelectionManager.Instance.SelectingCount > 0)
        {
            LDrawStep currentLDrawStep = Ins_StepEditor.Current.CurrentStep;
            if (currentLDrawStep != null)
            {
                int currentStepIndex = currentLDrawStep.ParentModel.Steps.IndexOf(currentLDrawStep);
                LDrawStep prevStep = null;
                // The first step has no previous step, so a new step is created at index 0, ahead
                // of the current one.
                if (currentStepIndex == 0)
                {
                    addToNewStep = true;
                }
                else if (!addToNewStep)
                {
                    prevStep = currentLDrawStep.ParentModel.Steps[currentStepIndex - 1];
                }
                if (addToNewStep)
                {
                    // Inserting at the current step's index places the new step directly before
                    // it.
                    AddStepWithSelectedBricks(currentStepIndex);
                }
                else
                {
                    // Otherwise the selection is merged into the existing previous step.
                    MoveSelectedBricksToStep(prevStep);
                }
            }
        }
    }

    void _MoveSelectingBrickToNextStep()
	{
        MoveSelectingBrickToNextStep();
    }

    /// <summary>
    /// Moves the next.
    /// </summary>
    public static void MoveSelectingBrickToNextStep(bool addToNewStep = false)
	{
        if (SelectionManager.Instance.SelectingCount > 0)
        {
            LDrawStep currentLDrawStep = Ins_StepEditor.Current.CurrentStep;
            if (currentLDrawStep != null)
            {
                int currentStepIndex = currentLDrawStep.ParentModel.Steps.IndexOf(currentLDrawStep);
                LDrawStep prevStep = null;
                // The last step has no next step, so the selection goes into a new step appended
                // after it.
                if (currentStepIndex == currentLDrawStep.ParentModel.Steps.Count - 1)
                {
                    addToNewStep = true;
                }
                else if (!addToNewStep)
                {
                    prevStep = currentLDrawStep.ParentModel.Steps[currentStepIndex + 1];
                }
                if (addToNewStep)
                {
                    // Index plus one places the new step directly after the current step.
                    AddStepWithSelectedBricks(currentStepIndex + 1);
                }
                else
                {
                    MoveSelectedBricksToStep(prevStep);
                }
            }
        }
    }

    /// <summary>
    /// Adds the step with selected bricks.
    /// </summary>
    /// <param name="index">Index.</param>
    public static void AddStepWithSelectedBricks(int index)
	{
        // The active model is set from the current step's parent model, which matches even when
        // the caller skipped syncing.
        BelleMex.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.CurrentStep.ParentModel;

        List<LDrawPart> moveList = new List<LDrawPart>();
        // The selection is copied before the selection is cleared, so the list passed to the
        // wrapper keeps its contents.
        moveList.AddRange(SelectionManager.Instance.SortedSelectingList);
        BelleMexWrapper.Instance.insertStepWithBricks(index, moveList);
        SelectionManager.Instance.clearSelection();
        Ins_StepEditor.Current.NotifyCurrentStepChanged();
    }

    /// <summary>
    /// Moves the selected bricks to step.
    /// </summary>
    /// <param name="step">Step.</param>
    public static void MoveSelectedBricksToStep(LDrawStep step)
	{
        List<LDrawPart> moveList = new List<LDrawPart> ();
        // Only LDrawPart primitives of the target step are kept, followed by the selection, and
        // this combined list is what the target step is updated with.
        foreach (LDrawPrimitive one in step.SubPrimitives)
        {
            if (one is LDrawPart)
            {
                moveList.Add(one as LDrawPart);
            }
        }
        moveList.AddRange(SelectionManager.Instance.SortedSelectingList);
        BelleMexWrapper.Instance.updateStepInfo(step, moveList);
        SelectionManager.Instance.clearSelection();
        Ins_StepEditor.Current.NotifyCurrentStepChanged();
    }

    /// <summary>
    /// Divides the steps.
    /// </summary>
    /// <returns>The steps.</returns>
    /// <param name="currentStep">Current step.</param>
    /// <param name="dividedPartsList">Divided parts list.</param>
    public static List<LDrawStep> DivideSteps(LDrawStep currentStep, List<List<LDrawPart>> dividedPartsList)
    {
        List<LDrawStep> dividedSteps = new List<LDrawStep>();
        // When the selection holds as many items as the current step, the first group keeps the
        // current step instead of receiving a new one.
        bool notAll = currentStep.SubPrimitives.Count != SelectionManager.Instance.SelectingCount;
        int currentStepIndex = currentStep.ParentModel.Steps.IndexOf(currentStep);
        for (int i = 0; i < dividedPartsList.Count; i++) {
            //创建新的步骤
            if (i == 0 && ! notAll) {
                // The current step is returned as the first divided step, and its contents are not
                // rewritten here.
                dividedSteps.Add (currentStep);
                continue;
            }
            LDrawStep newStep = new LDrawStep ();
            // The index is incremented inside the argument, so each new step follows the one
            // inserted before it. Example: current index 3 and three groups with notAll true give
            // steps at 4, 5 and 6.
            BelleMexWrapper.Instance.insertStep(currentStepIndex = currentStepIndex + 1, newStep, false, true);

            BelleMexWrapper.Instance.updateStepInfo(newStep, dividedPartsList [i], false);
            dividedSteps.Add (newStep);
		}
		SelectionManager.Instance.clearSelection ();
		if (Ins_StepEditor.Current != null) {
			Ins_StepEditor.Current.NotifyCurrentStepChanged ();
		}
		return dividedSteps;
	}
}
