/*
 * Holds an instruction document: its ordered pages of slots, the global page setup and style,
 * custom layouts and embedded images. It reads and writes all of these as XML under an
 * "Instruction" root. Pages are built from serialized LDraw steps supplied by
 * Ins_StepItemDataManager, and UpdateFromLDrawStep reconciles the existing pages with a fresh step
 * list. It keeps pages whose steps still match and inserts pages for new steps, then renumbers
 * steps and rebuilds the manager. Template conversion, push/pull and callout conversion move slots
 * between consecutive template-capable pages, with Simulate counterparts that only compute start
 * indices or counts. Most of these end by raising onPageDataChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Xml;

/// <summary>
/// Owns the page list and uses Ins_StepItemDataManager.Instance as the source of step item data for
/// every step it places on a page.
/// </summary>
public class Ins_InsData
{
    /// <summary>
    /// Raised through NotifyPageDataChanged, which the template, push/pull and callout methods call
    /// after they rearrange pages.
    /// </summary>
    public VoidDelegate onPageDataChanged;
    /// <summary>
    /// Set by both Init methods, which also overwrite its SaveVersion. SaveVersion reads through
    /// it, so one of them must run first.
    /// </summary>
    LDrawFile m_ldrawFile;
    /// <summary>
    /// Created empty by the constructor and replaced only when the loaded XML has exactly one
    /// GlobalStyle element.
    /// </summary>
    private Ins_StyleData m_styleData;
    /// <summary>
    /// Created empty by the constructor and replaced only when the loaded XML has exactly one
    /// PageSetup element. DocumentWidth and DocumentHeight read their pixel size from it.
    /// </summary>
    private Ins_PageSetupData m_pageSetupData;

    /// <summary>
    /// Page order matters: slot redistribution, step numbering and every start index used below are
    /// positions in this list.
    /// </summary>
    private List<Ins_PageItemData> m_pageDataList = new List<Ins_PageItemData>();

    // For renderer
    List<Color> m_backgroundColorListForSubmodelPreview = new List<Color>();

    /// <summary>
    /// Maps generated image ids such as "ImageResource/1.png" to PNG bytes.
    /// BuildUpDicForImageResource fills it on demand.
    /// </summary>
    private Dictionary<string, byte[]> m_ImageResourceDic = new Dictionary<string, byte[]>();
    /// <summary>
    /// Filled only by InitWithByteArray. A duplicate id makes Add throw, and the catch there stops
    /// loading, so later layouts in the file are skipped.
    /// </summary>
    Dictionary<string, Ins_CustomLayoutData> m_customLayoutIdToData = new Dictionary<string, Ins_CustomLayoutData>();

    public Ins_InsData()
    {
        m_styleData = new Ins_StyleData();
        m_pageSetupData = new Ins_PageSetupData();
    }
    /// <summary>
    /// Returns null while no file is loaded, so callers must check before use.
    /// </summary>
    public static Ins_InsData Current
    {
        get
        {
            if (BelleMex.Instance.LoadedFile != null)
            {
                return BelleMex.Instance.LoadedFile.InsData;
            }
            else
            {
                return null;
            }

        }
    }

    public Ins_StyleData StyleData
    {
        get { return m_styleData; }
        // Assigning the same instance does nothing. A new instance has NotifyChangedAll called so
        // every style listener refreshes.
        set
        {
            if (m_styleData == value)
            {
                return;
            }

            m_styleData = value;
            m_styleData.NotifyChangedAll();
        }
    }

    public Ins_PageSetupData PageSetupData
    {
        get { return m_pageSetupData; }
    }

    public int DocumentWidth
    {
        // Paper width in pixels, truncated toward zero by the int cast.
        get { return (int)m_pageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).x; }
    }
    public int DocumentHeight
    {
        get
        {
            return (int)m_pageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels).y;
        }
    }





    public List<Ins_PageItemData> PageDataList
    {
        get { return m_pageDataList; }
        // A null value empties the current list instead of storing null. Any other list is adopted
        // as is rather than copied, and each page's ParentInsData is pointed here.
        set
        {
            if (value == null)
            {
                m_pageDataList.Clear();
            }
            else
            {
                m_pageDataList = value;
                for (int iter = 0; iter < m_pageDataList.Count; ++iter)
                {
                    m_pageDataList[iter].ParentInsData = this;
                }
            }

        }
    }

    public Color BackgroundColorForPartsList { get; set; }
    public List<Color> BackgroundColorListForSubmodelPreview { get { return m_backgroundColorListForSubmodelPreview; } }


    /// <summary>
    /// When true, the next read of ImageResourceDic or call to write() renumbers the images before
    /// use. The rebuild sets it back to false.
    /// </summary>
    public bool IsNeedBuildUpImageResourceDic { get; set; }
    public Dictionary<string, byte[]> ImageResourceDic
    {
        get
        {
            // The rebuild also rewrites each image item's ImageId, so the ids saved with the pages
            // match this dictionary's keys.
            if (IsNeedBuildUpImageResourceDic)
            {
                BuildUpDicForImageResource();
            }


            return m_ImageResourceDic;
        }
    }
    /// <summary>
    /// The null check lets this run with no subscribers.
    /// </summary>
    public void NotifyPageDataChanged()
    {
        if (onPageDataChanged != null)
        {
            onPageDataChanged();
        }
    }

    /// <summary>
    /// Empties pages, preview colors and images only. Style, page setup and custom layouts keep
    /// their values.
    /// </summary>
    void Clear()
    {
        m_pageDataList.Clear();
        m_backgroundColorListForSubmodelPreview.Clear();
        m_ImageResourceDic.Clear();
    }

    /// <summary>
    /// Any index outside 0..Count-1 appends. With 3 pages, index 3 or -1 appends as the fourth
    /// page, while index 1 inserts before the second page.
    /// </summary>
    void AddPageData(Ins_PageItemData newPageData, int index = -1)
    {
        newPageData.ParentInsData = this;
        if (index < 0 || index >= m_pageDataList.Count)
        {
            m_pageDataList.Add(newPageData);
        }
        else
        {
            m_pageDataList.Insert(index, newPageData);
        }
    }

    // Load & Init
    public Version_Date SaveVersion
    {
        // Throws unless an Init method has set m_ldrawFile.
        get
        {
            return m_ldrawFile.SaveVersion;
        }
    }

    /// <summary>
    /// Pages are appended to whatever the list already holds, since nothing clears it here. Any
    /// exception while parsing is logged and ends parsing, keeping whatever was read before it. The
    /// save version is updated afterwards in either case.
    /// </summary>
    public void InitWithByteArray(LDrawFile ldrawFile, byte[] bytes)
    {
        m_ldrawFile = ldrawFile;
        XmlDocument doc = new XmlDocument();
        using (MemoryStream memStream = new MemoryStream(bytes))
        {

            try
            {
                doc.Load(memStream);
                // A document without an "Instruction" root leaves rootNode null. The next call
                // then throws, and the catch below handles it.
                XmlElement rootNode = doc.SelectSingleNode("Instruction") as XmlElement;

                // GlobalSetting.
                XmlNodeList nodeList_GlobalSetting = rootNode.SelectNodes("GlobalSetting");
                // Exactly one GlobalSetting element is required. Zero or several leave the current
                // page setup and style untouched, and so do zero or several PageSetup or
                // GlobalStyle elements below.
                if (nodeList_GlobalSetting.Count == 1)
                {
                    XmlElement globalSettingElem = nodeList_GlobalSetting.Item(0) as XmlElement;
                    // PageSetup.
                    XmlNodeList nodeList_PageSetup = globalSettingElem.SelectNodes("PageSetup");
                    if (nodeList_PageSetup.Count == 1)
                    {
                        m_pageSetupData = new Ins_PageSetupData(nodeList_PageSetup.Item(0) as XmlElement);
                    }

                    // StyleSetting.
                    nodeList_GlobalSetting = globalSettingElem.SelectNodes("GlobalStyle");
                    if (nodeList_GlobalSetting.Count == 1)
                    {
                        m_styleData = new Ins_StyleData(nodeList_GlobalSetting.Item(0) as XmlElement);
                    }
                }

                // Pages
                XmlNodeList nodeList_Pages = rootNode.SelectNodes("Pages");
                if (nodeList_Pages.Count == 1)
                {
                    // Each Page element becomes one page in document order, appended with this
                    // instance as its parent.
                    XmlNodeList nodeList_PageList = (nodeList_Pages[0] as XmlElement).SelectNodes("Page");
                    for (int iter = 0; iter < nodeList_PageList.Count; ++iter)
                    {
                        Ins_PageItemData newPageData = new Ins_PageItemData(this, nodeList_PageList.Item(iter) as XmlElement);
                        AddPageData(newPageData);
                    }
                }

                // The path selects every CustomLayout element under any CustomLayouts element of
                // the root.
                XmlNodeList nodeList_CustomLayout = rootNode.SelectNodes("CustomLayouts/CustomLayout");
                for (int iter = 0; iter < nodeList_CustomLayout.Count; ++iter)
                {
                    var customLayout = new Ins_CustomLayoutData(nodeList_CustomLayout.Item(iter) as XmlElement);
                    m_customLayoutIdToData.Add(customLayout.id, customLayout);
                }
            }
            catch (Exception exception)
            {
                Debug.Log(exception);
            }
        }

        // Runs even when parsing failed. When the local repository reports a version, that version
        // replaces the file's SaveVersion.
        VersionInfo versionInfo = LocalRepository.Instance.getVersionInfo();
        if (versionInfo != null)
        {
            m_ldrawFile.SaveVersion = versionInfo.version;
        }
    }

    /// <summary>
    /// Builds a fresh page list with one page per serialized step. Each page holds one slot
    /// wrapping that step. The steps come from the first submodel of the currently loaded file.
    /// </summary>
    public void InitWithLDrawFile(LDrawFile ldrawFile)
    {
        Clear();
        m_ldrawFile = ldrawFile;
        // Add ins pages according to the steps.
        List<Ins_SerializedLDrawStep> serializedStepList = Ins_StepItemDataManager.Instance.SerializeSteps2(ldrawFile, BelleMex.Instance.LoadedFile.SubModels[0], null, null);

        for (int iter = 0; iter < serializedStepList.Count; ++iter)
        {
            Ins_SerializedLDrawStep serializedStep = serializedStepList[iter];

            // 抽出
            Ins_StepItemData stepItemData = new Ins_StepItemData() { SerializedStep = serializedStep };
            // The slot wraps the step item data, and the page wraps the slot.
            Ins_SlotItemData slotItemData = new Ins_SlotItemData(stepItemData);
            // 包装
            Ins_PageItemData pageItemData = new Ins_PageItemData(this, slotItemData);
            AddPageData(pageItemData);
        }

        VersionInfo versionInfo = LocalRepository.Instance.getVersionInfo();
        if (versionInfo != null)
        {
            m_ldrawFile.SaveVersion = versionInfo.version;
        }
    }

    // Save

    public void writeToXMLDocument(XmlDocument xmlDoc)
    {
        // Writes the same layout InitWithByteArray reads: GlobalSetting, then Pages, then
        // CustomLayouts.
        XmlElement rootNode = xmlDoc.CreateElement("Instruction");
        xmlDoc.AppendChild(rootNode);

        // GlobalSetting
        writeGlobalSettingToXMLDocument(xmlDoc, rootNode);

        // Pages
        XmlElement pagesElem = xmlDoc.CreateElement("Pages");
        rootNode.AppendChild(pagesElem);
        // Pages are written in list order, which InitWithByteArray restores as page order.
        foreach (Ins_PageItemData pageData in PageDataList)
        {
            pageData.WriteToXML(xmlDoc, pagesElem);
        }

        // Only layouts used by pages with the Custom template are written. The HashSet writes each
        // id once even when many pages share it.
        pagesElem = xmlDoc.CreateElement("CustomLayouts");
        rootNode.AppendChild(pagesElem);

        var customLayoutIds = new HashSet<string>();
        for (int i = 0; i < m_pageDataList.Count; i++)
        {
            if (m_pageDataList[i].Template == Ins_PageDesign_TemplateT.Custom)
                customLayoutIds.Add(m_pageDataList[i].CustomLayoutId);
        }

        foreach (var layoutId in customLayoutIds)
        {
            Debug.Log(layoutId);
            var customLayout = GetCustomLayoutData(layoutId);
            // Ids that resolve neither in the preferences nor in the loaded layouts are silently
            // left out.
            if (customLayout == null)
                continue;

            customLayout.WriteToXML(xmlDoc, pagesElem);
        }
    }

    /// <summary>
    /// A custom layout by id: the user's own, else the one read with this instruction.
    /// </summary>
    public Ins_CustomLayoutData GetCustomLayoutData(string layoutId)
    {
        // Preferences are looked up first, so a user layout with the same id hides the loaded one.
        // The result is null when neither source has the id.
        var customLayout = Preferences.Instance.InstructionMakerPref.GetCustomLayoutData(layoutId);
        if (customLayout == null)
            m_customLayoutIdToData.TryGetValue(layoutId, out customLayout);
        return customLayout;
    }

    /// <summary>
    /// Creates GlobalSetting with PageSetup and GlobalStyle children. These are the element names
    /// InitWithByteArray looks up.
    /// </summary>
    void writeGlobalSettingToXMLDocument(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement globalSettingElem = xmlDoc.CreateElement("GlobalSetting");
        parentNode.AppendChild(globalSettingElem);

        // PageSetup
        XmlElement pageSetupElem = xmlDoc.CreateElement("PageSetup");
        m_pageSetupData.WriteToXML(xmlDoc, pageSetupElem);
        globalSettingElem.AppendChild(pageSetupElem);

        // StyleSetting
        XmlElement styleElem = xmlDoc.CreateElement("GlobalStyle");
        m_styleData.WriteToXML(xmlDoc, styleElem);
        globalSettingElem.AppendChild(styleElem);
    }

    /// <summary>
    /// Renumbers every image in page, slot and content order, starting at 1. Two images on page 1
    /// and one on page 3 get "ImageResource/1.png", "ImageResource/2.png" and
    /// "ImageResource/3.png". Each id is stored on its image item and used as the key of that
    /// item's cached bytes. The counter only grows, so keys never collide.
    /// </summary>
    private void BuildUpDicForImageResource()
    {
        if (m_ImageResourceDic == null)
        {
            m_ImageResourceDic = new Dictionary<string, byte[]>();
        }
        m_ImageResourceDic.Clear();
        int count = 1;
        foreach (Ins_PageItemData pageData in PageDataList)
        {
            foreach (Ins_SlotItemData slotData in pageData.SlotDataList)
            {
                foreach (Ins_IContentItemData contentData in slotData.ContentDataList)
                {
                    if (contentData is Ins_ImageItemData)
                    {
                        var imageData = ((Ins_ImageItemData)contentData);
                        imageData.ImageId = "ImageResource/" + (count++) + ".png";

                        m_ImageResourceDic.Add(imageData.ImageId, imageData.CachedImageData);
                    }
                }
            }
        }
        IsNeedBuildUpImageResourceDic = false;
    }

    /// <summary>
    /// Images are renumbered before serialization so the pages write the same ids the dictionary
    /// holds. Returns the whole document as one XML string.
    /// </summary>
    public string write()
    {
        if (IsNeedBuildUpImageResourceDic)
        {
            BuildUpDicForImageResource();
        }


        XmlDocument doc = new XmlDocument();
        writeToXMLDocument(doc);
        return doc.OuterXml;
    }

    /// <summary>
    /// The new page holds a single fresh slot. An index outside the list appends it.
    /// </summary>
    public Ins_PageItemData AddNewEmptyPage(int index)
    {
        Ins_SlotItemData slotData = new Ins_SlotItemData();
        Ins_PageItemData pageData = new Ins_PageItemData(this, slotData);
        AddPageData(pageData, index);
        return pageData;
    }

    public void InsertEmptyPage(int index, Ins_PageItemData pageData)
    {
        AddPageData(pageData, index);
    }

    /// <summary>
    /// With rebuild true, the whole page list is regenerated from the loaded file's steps, which
    /// also marks that file modified.
    /// </summary>
    public void RemoveEmptyPage(Ins_PageItemData pageData, bool rebuild = true)
    {
        PageDataList.Remove(pageData);
        if (rebuild)
        {
            // Note: This only works if page data is empty page!
            UpdateFromLDrawStep(null);
        }
    }




    /// <summary>
    /// Reconciles pages with the current steps using a cursor into the new step list. Each old
    /// page's first step slot is searched for from the cursor on. Steps passed over before the
    /// match are new and go before that page. The page's remaining step slots must then match the
    /// following non-callout steps one by one, or the page is rebuilt. Steps left after the last
    /// kept page are appended at the end.
    /// </summary>
    public void UpdateFromLDrawStep(LDrawFile ldrawFile = null)
    {
        if (ldrawFile == null)
        {
            ldrawFile = BelleMex.Instance.LoadedFile;
        }
        // Marks the file modified even when the pages turn out unchanged.
        ldrawFile.IsModified = true;

        List<Ins_SerializedLDrawStep> allStepList = Ins_StepItemDataManager.Instance.SerializeSteps2(ldrawFile, ldrawFile.SubModels[0], null, null);
        List<Ins_PageItemData> newGeneratedPageList = new List<Ins_PageItemData>();
        // This is the same list object, not a copy. It is read throughout and only replaced by the
        // assignment after the loops.
        List<Ins_PageItemData> oldPageItemDataList = PageDataList;

        // Callouts are re-validated first so IsStepInCallOut is current when callout steps are
        // skipped below.
        RegenerateCalloutData(allStepList);

        // Index in allStepList just past the last step matched on a kept page. Steps before it are
        // already placed.
        int currStepStartingIndex = 0;
        for (int i = 0; i < oldPageItemDataList.Count; ++i)
        {
            Ins_PageItemData oldPageItemData = oldPageItemDataList[i];
            bool rebuildPage = false;
            List<Ins_SlotItemData> newSlotItemDataList = new List<Ins_SlotItemData>();
            List<Ins_SerializedLDrawStep> newStepListForPage = new List<Ins_SerializedLDrawStep>();
            // 处理已知的
            for (int iterSlot = 0; iterSlot < oldPageItemData.SlotDataList.Count; ++iterSlot)
            {
                Ins_SlotItemData slotData = oldPageItemData.SlotDataList[iterSlot];
                // Non-step slots are remembered for a possible rebuild. A page with no step slot
                // at all ends this loop with rebuildPage false and is kept unchanged.
                if (!slotData.IsForStep)
                {
                    newSlotItemDataList.Add(slotData);
                    continue;
                }

                // 非空白Step
                // 从数据上比较是否相同
                bool findSame = false;
                // Every non-callout step between the cursor and the match is new to the pages and
                // is collected to be inserted before this page.
                for (int i_GlobalStepIter = currStepStartingIndex; i_GlobalStepIter < allStepList.Count; ++i_GlobalStepIter)
                {
                    Ins_StepItemData newStepItemData = Ins_StepItemDataManager.Instance.GetStepItemData(allStepList[i_GlobalStepIter]);

                    // Steps shown inside a callout are neither matched nor collected, so they
                    // never get a page slot of their own.
                    if (newStepItemData.IsStepInCallOut)
                        continue;

                    if (slotData.StepItemData.SerializedStep == newStepItemData.SerializedStep)
                    {
                        slotData.StepItemData.SerializedStep = newStepItemData.SerializedStep;
                        findSame = true;

                        // After the first match, the rest of this page's slots are walked in step
                        // with the global list starting at the next index.
                        ++iterSlot;
                        for (; iterSlot < oldPageItemData.SlotDataList.Count; ++iterSlot)
                        {
                            slotData = oldPageItemData.SlotDataList[iterSlot];
                            // Content-only slots are kept for a possible rebuild. Empty slots
                            // consume no step.
                            if (!slotData.IsForStep && !slotData.IsEmptySlot)
                            {
                                newSlotItemDataList.Add(slotData);
                                continue;
                            }
                            if (slotData.IsEmptySlot)
                                continue;
                            // The page's next step slot must equal the next non-callout step. For
                            // slots A and B with A matched at index 5 and index 6 a callout step,
                            // B must equal step 7 or the page is rebuilt.
                            ++i_GlobalStepIter;
                            if (i_GlobalStepIter < allStepList.Count)
                            {
                                while (i_GlobalStepIter < allStepList.Count)
                                {
                                    newStepItemData = Ins_StepItemDataManager.Instance.GetStepItemData(allStepList[i_GlobalStepIter]);
                                    if (newStepItemData.IsStepInCallOut)
                                        ++i_GlobalStepIter;
                                    else
                                        break;
                                }

                                if (slotData.StepItemData.SerializedStep != newStepItemData.SerializedStep)
                                {
                                    // 出现不相同的slot trunk就需要打这一页。
                                    rebuildPage = true;
                                    break;
                                }

                                slotData.StepItemData.SerializedStep = newStepItemData.SerializedStep;
                            }
                            else
                            {
                                // The page has more step slots than there are steps left, so it
                                // cannot be kept.
                                rebuildPage = true;
                                break;
                            }
                        }

                        // The cursor only advances for kept pages. A rebuilt page's steps stay
                        // unconsumed, so the next page's search or the tail handling places them
                        // again.
                        if (!rebuildPage)
                        {
                            currStepStartingIndex = i_GlobalStepIter + 1;
                        }
                        break;
                    }
                    else
                    {
                        newStepListForPage.Add(allStepList[i_GlobalStepIter]);
                    }
                }

                // 木有找到
                if (!findSame)
                {
                    rebuildPage = true;
                }

                // Only the first step slot drives the outer loop; the inner loop above has already
                // walked the rest of the page.
                break;
            }

            // 处理未知step
            Ins_PageItemData referenceOldPageData = null;
            // The reference page supplies the template for new steps. It is the nearest earlier
            // page that is not a non-step page, else the previous page; the first page uses
            // itself.
            if (i != 0)
            {
                for (int i_PageIter = i - 1; i_PageIter >= 0; --i_PageIter)
                {
                    if (!oldPageItemDataList[i_PageIter].IsNonStepPage)
                    {
                        referenceOldPageData = oldPageItemDataList[i_PageIter];
                        break;
                    }
                }
                if (referenceOldPageData == null)
                {
                    referenceOldPageData = oldPageItemDataList[i - 1];
                }
            }
            else
            {
                referenceOldPageData = oldPageItemDataList[i];
            }

            // A rebuilt page is dropped. Each of its remembered non-step slots becomes a page of
            // its own, while its steps are placed again through the step list.
            if (rebuildPage)
            {
                // slot处理到一半就出问题
                for (int iter_SlotDataList = 0; iter_SlotDataList < newSlotItemDataList.Count; ++iter_SlotDataList)
                {
                    Ins_PageItemData newPageItemData = new Ins_PageItemData(this, newSlotItemDataList[iter_SlotDataList]);
                    newGeneratedPageList.Add(newPageItemData);
                }
            }
            else
            {
                // Slot capacity of the reference page's template, used to size the pages made for
                // new steps.
                int numSubItems = referenceOldPageData.GetNumSlotsOfTemplate;

                // 先填补reference页中的空白Slot
                if (referenceOldPageData.GetNumSlotsNonEmpty != 0 && newStepListForPage.Count != 0)
                {
                    for (int handleEmptySlotIter = 0; handleEmptySlotIter < numSubItems && newStepListForPage.Count != 0; ++handleEmptySlotIter)
                    {
                        if (referenceOldPageData.SlotDataList[handleEmptySlotIter].IsEmptySlot)
                        {
                            Ins_SerializedLDrawStep serializedLDrawStep = newStepListForPage[0];
                            Ins_StepItemData newStepItemData = Ins_StepItemDataManager.Instance.GetStepItemData(serializedLDrawStep);
                            newStepItemData.SerializedStep = serializedLDrawStep;
                            referenceOldPageData.SlotDataList[handleEmptySlotIter].AddContentData(newStepItemData);
                            newStepListForPage.Remove(serializedLDrawStep);
                        }
                    }
                    referenceOldPageData.NotifyLayoutChanged();
                }


                // New steps fill whole pages of the reference template first. With 7 new steps and
                // 3 slots that gives 2 full pages, and the seventh step gets a one-slot page of
                // its own below.
                int NumFullPage_BasedOnNewState_OldPageTemplate = newStepListForPage.Count / numSubItems;
                // 整页页数
                for (int j = 0; j < NumFullPage_BasedOnNewState_OldPageTemplate; ++j)
                {
                    List<Ins_SlotItemData> newStepSlotItemDataList = new List<Ins_SlotItemData>();
                    for (int k = 0; k < numSubItems; ++k)
                    {
                        Ins_SerializedLDrawStep serializedLDrawStep = newStepListForPage[j * numSubItems + k];
                        Ins_StepItemData newStepItemData = Ins_StepItemDataManager.Instance.GetStepItemData(serializedLDrawStep);
                        newStepItemData.SerializedStep = serializedLDrawStep;
                        Ins_SlotItemData newSlotData = new Ins_SlotItemData(newStepItemData);
                        newStepSlotItemDataList.Add(newSlotData);
                    }
                    // Full pages take the reference template but pass a null custom layout id.
                    Ins_PageItemData newPageItemData = new Ins_PageItemData(this, referenceOldPageData.Template, null, newStepSlotItemDataList);
                    newGeneratedPageList.Add(newPageItemData);
                }
                // 整页页数剩余
                for (int l = NumFullPage_BasedOnNewState_OldPageTemplate * numSubItems; l < newStepListForPage.Count; ++l)
                {
                    Ins_SerializedLDrawStep serializedLDrawStep = newStepListForPage[l];
                    Ins_StepItemData newStepItemData = Ins_StepItemDataManager.Instance.GetStepItemData(serializedLDrawStep);
                    newStepItemData.SerializedStep = serializedLDrawStep;
                    Ins_SlotItemData newSlotData = new Ins_SlotItemData(newStepItemData);
                    Ins_PageItemData newPageItemData = new Ins_PageItemData(this, newSlotData);
                    newGeneratedPageList.Add(newPageItemData);
                }
                // 把旧的那页加回来。
                newGeneratedPageList.Add(oldPageItemData);
            }
        }
        // Steps past the last matched one are appended at the end. They first fill empty slots on
        // the last step-holding page, then form pages with that page's template and layout; the
        // last page may be partly filled.
        if (currStepStartingIndex < allStepList.Count)
        {
            // With no old pages at all, each remaining non-callout step gets a one-slot page of
            // its own.
            if (oldPageItemDataList.Count != 0)
            {
                // 填补reference页中的空白Slot
                Ins_PageItemData referenceOldPageData = null;

                //最后一页是黑页的情况
                for (int i = oldPageItemDataList.Count - 1; i >= 0; i--)
                {
                    // Scans back from the end for the last page that can hold steps, falling back
                    // to the very last page.
                    if (!oldPageItemDataList[i].IsNonStepPage)
                    {
                        referenceOldPageData = oldPageItemDataList[i];
                        break;
                    }
                }
                if (referenceOldPageData == null)
                {
                    referenceOldPageData = oldPageItemDataList[oldPageItemDataList.Count - 1];
                }

                int numSubItems = referenceOldPageData.GetNumSlotsOfTemplate;
                // Each empty slot of the reference page takes the next non-callout step from the
                // cursor on, and the cursor moves past it.
                for (int handleEmptySlotIter = 0; handleEmptySlotIter < numSubItems; ++handleEmptySlotIter)
                {
                    if (referenceOldPageData.SlotDataList[handleEmptySlotIter].IsEmptySlot)
                    {
                        Ins_StepItemData newStepItemData = null;
                        for (int j = currStepStartingIndex; j < allStepList.Count; ++j)
                        {
                            Ins_SerializedLDrawStep serializedLDrawStep = allStepList[j];

                            newStepItemData = Ins_StepItemDataManager.Instance.GetStepItemData(serializedLDrawStep);
                            if (newStepItemData.IsStepInCallOut)
                                continue;
                            newStepItemData.SerializedStep = serializedLDrawStep;
                            currStepStartingIndex = j + 1;
                            break;
                        }
                        if (newStepItemData != null)
                        {
                            referenceOldPageData.SlotDataList[handleEmptySlotIter].AddContentData(newStepItemData);
                        }
                    }
                }
                referenceOldPageData.NotifyLayoutChanged();


                List<Ins_SlotItemData> newStepSlotItemDataList = new List<Ins_SlotItemData>();
                // 剩下几个Step
                for (int j = currStepStartingIndex; j < allStepList.Count; ++j)
                {
                    Ins_SerializedLDrawStep serializedLDrawStep = allStepList[j];

                    Ins_StepItemData newStepItemData = Ins_StepItemDataManager.Instance.GetStepItemData(serializedLDrawStep);
                    if (newStepItemData.IsStepInCallOut)
                        continue;
                    newStepItemData.SerializedStep = serializedLDrawStep;
                    Ins_SlotItemData newSlotData = new Ins_SlotItemData(newStepItemData);

                    newStepSlotItemDataList.Add(newSlotData);

                    // A page is emitted whenever the batch reaches the reference template's slot
                    // count. With 5 steps and 2 slots this gives pages of 2 and 2, and the last
                    // step goes on the page emitted below.
                    if (newStepSlotItemDataList.Count == referenceOldPageData.GetNumSlotsOfTemplate)
                    {
                        Ins_PageItemData newPageItemData = new Ins_PageItemData(this, referenceOldPageData.Template, referenceOldPageData.CustomLayoutId, newStepSlotItemDataList);
                        newGeneratedPageList.Add(newPageItemData);
                        newStepSlotItemDataList = new List<Ins_SlotItemData>();
                    }
                }
                if (newStepSlotItemDataList.Count != 0)
                {
                    Ins_PageItemData newPageItemData = new Ins_PageItemData(this, referenceOldPageData.Template, referenceOldPageData.CustomLayoutId, newStepSlotItemDataList);
                    newGeneratedPageList.Add(newPageItemData);
                }
            }
            else
            {
                for (int j = currStepStartingIndex; j < allStepList.Count; ++j)
                {
                    Ins_SerializedLDrawStep serializedLDrawStep = allStepList[j];

                    Ins_StepItemData newStepItemData = Ins_StepItemDataManager.Instance.GetStepItemData(serializedLDrawStep);
                    if (newStepItemData.IsStepInCallOut)
                        continue;
                    newStepItemData.SerializedStep = serializedLDrawStep;

                    Ins_SlotItemData newSlotData = new Ins_SlotItemData(newStepItemData);
                    Ins_PageItemData newPageItemData = new Ins_PageItemData(this, newSlotData);
                    newGeneratedPageList.Add(newPageItemData);
                }
            }
        }

        // The setter also points every new page's ParentInsData here.
        PageDataList = newGeneratedPageList;
        // Steps are renumbered from 0 in page and slot order. Two steps on the first page get 0
        // and 1, and the next page's step gets 2. Slots without step data take no number.
        int stepNum = 0;
        for (int i = 0; i < PageDataList.Count; ++i)
        {
            Ins_PageItemData newPageItemData = PageDataList[i];
            for (int iterSlot = 0; iterSlot < newPageItemData.SlotDataList.Count; ++iterSlot)
            {
                Ins_SlotItemData slot = newPageItemData.SlotDataList[iterSlot];
                if (slot.StepItemData != null)
                {
                    slot.StepItemData.StepNumber = stepNum++;
                }
            }
        }

        // The manager is rebuilt only after the pages are final, from the same step list the pages
        // were matched against.
        Ins_StepItemDataManager.Instance.Rebuild(ldrawFile, allStepList);
    }

    /// <summary>
    /// 抓CallOut新变化，关联CallOut。
    /// </summary>
    public bool RegenerateCalloutData(List<Ins_SerializedLDrawStep> serializedStepList)
    {
        bool result = false;

        // Record
        Dictionary<Ins_SerializedLDrawStep, List<Ins_StepItemData>> originalRootStepToItemDataList = new Dictionary<Ins_SerializedLDrawStep, List<Ins_StepItemData>>();
        List<Ins_SerializedLDrawStep> aggregatedCalloutRoot = new List<Ins_SerializedLDrawStep>();
        for (int i = 0; i < serializedStepList.Count; ++i)
        {
            Ins_SerializedLDrawStep step = serializedStepList[i];
            Ins_SerializedLDrawStep alreadyAggregated = null;
            // Linear search over the roots found so far. Only the first step of each distinct
            // access path becomes a root.
            for (int iterK = 0; iterK < aggregatedCalloutRoot.Count; ++iterK)
            {
                if (step.IsAccessPathSame(aggregatedCalloutRoot[iterK]))
                {
                    alreadyAggregated = aggregatedCalloutRoot[iterK];
                    break;
                }
            }
            if (alreadyAggregated == null)
            {
                originalRootStepToItemDataList.Add(step, new List<Ins_StepItemData>());
                aggregatedCalloutRoot.Add(step);
            }
        }

        for (int i = 0; i < serializedStepList.Count; ++i)
        {
            var step = serializedStepList[i];
            var stepItemData = Ins_StepItemDataManager.Instance.GetStepItemData(step);
            // A step whose path contains several roots is added to each of their lists.
            for (int iterK = 0; iterK < aggregatedCalloutRoot.Count; ++iterK)
            {
                if (step.IsAccessPathContain(aggregatedCalloutRoot[iterK]))
                {
                    originalRootStepToItemDataList[aggregatedCalloutRoot[iterK]].Add(stepItemData);
                }
            }
        }



        // Only steps that already own callouts need checking.
        var calloutStepVerifyCache = new List<Ins_StepItemData>();
        for (int i = 0; i < serializedStepList.Count; ++i)
        {
            var step = serializedStepList[i];
            var stepItemData = Ins_StepItemDataManager.Instance.GetStepItemData(step);

            if (!stepItemData.HasCalloutSteps())
                continue;

            calloutStepVerifyCache.Add(stepItemData);
        }

        foreach (Ins_StepItemData calloutStep in calloutStepVerifyCache)
        {
            // Counts how often each user-level submodel is placed by this step. A step placing the
            // same submodel three times maps it to 3, which a callout on that submodel must match
            // through MultiplierValue.
            Dictionary<LDrawModel, int> subModelToCount = new Dictionary<LDrawModel, int>();
            if (calloutStep.SerializedStep != null && calloutStep.SerializedStep.LDrawStep != null)
            {
                List<LDrawPrimitive> primitiveList = calloutStep.SerializedStep.LDrawStep.SubPrimitives;
                for (int j = 0; j < primitiveList.Count; ++j)
                {
                    if (primitiveList[j] is LDrawPart)
                    {
                        LDrawPart part = primitiveList[j] as LDrawPart;
                        if (part.Model.IsUserLevelSubModel)
                        {
                            int numPart = 0;
                            if (!subModelToCount.TryGetValue(part.Model, out numPart))
                            {
                                numPart = 0;
                            }

                            subModelToCount[part.Model] = numPart + 1;
                        }
                    }
                }
            }

            // Iterates a copy, so the loop is unaffected if RemoveCallout below changes the step's
            // own collection.
            var presentedCallOuts = new List<Ins_CallOutItemData>(calloutStep.GetCallouts());
            foreach (Ins_CallOutItemData callOut in presentedCallOuts)
            {
                bool removeCallOut = false;

                List<Ins_StepItemData> calloutStepList = callOut.GetCalloutSteps();
                int numPartInSubModel = 0;
                // The callout is dropped when its root has no parent model, that model is not
                // placed by the owning step, or the placement count differs from MultiplierValue.
                if (callOut.RootSerializedLDrawStep.LDrawStep.ParentModel == null ||
                    !subModelToCount.TryGetValue(callOut.RootSerializedLDrawStep.LDrawStep.ParentModel, out numPartInSubModel) ||
                    numPartInSubModel != callOut.MultiplierValue)
                {
                    removeCallOut = true;
                }

                List<Ins_StepItemData> oldCalloutStepList = null;
                // Compares item data by reference: same count and same objects at every position,
                // otherwise the callout is removed. A root missing from the groups also removes
                // it.
                if (originalRootStepToItemDataList.TryGetValue(callOut.RootSerializedLDrawStep, out oldCalloutStepList))
                {
                    if (oldCalloutStepList.Count != calloutStepList.Count || removeCallOut)
                    {
                        removeCallOut = true;
                    }
                    else
                    {
                        for (int iter = 0; iter < oldCalloutStepList.Count; ++iter)
                        {
                            if (oldCalloutStepList[iter] != calloutStepList[iter])
                            {
                                removeCallOut = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    removeCallOut = true;
                }

                if (removeCallOut)
                {
                    // Clearing IsStepInCallOut on both the recorded and the current step lists
                    // makes those steps count as ordinary steps again when pages are matched.
                    result = true;
                    if (oldCalloutStepList != null)
                    {
                        for (int i = 0; i < oldCalloutStepList.Count; ++i)
                        {
                            oldCalloutStepList[i].IsStepInCallOut = false;
                        }
                    }

                    if (calloutStepList != null)
                    {
                        for (int i = 0; i < calloutStepList.Count; ++i)
                        {
                            calloutStepList[i].IsStepInCallOut = false;
                        }
                    }
                    calloutStep.RemoveCallout(callOut);
                    Ins_StepItemDataManager.Instance.RemoveCalloutRoot(callOut.RootSerializedLDrawStep);
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Replaces pages starting at startIndex on the loaded file's data. Only the Count of
    /// removingPageList is used, clamped to the list end: with 10 pages, start 8 and 5 to remove, 2
    /// pages are removed before the new ones are inserted. Pass notify false to batch several
    /// changes before one notification.
    /// </summary>
    public void ChangePageDataList(int startIndex, List<Ins_PageItemData> removingPageList, List<Ins_PageItemData> addingPageList, bool notify = true)
    {
        BelleMex.Instance.LoadedFile.InsData.PageDataList.RemoveRange(startIndex, Mathf.Min(removingPageList.Count, BelleMex.Instance.LoadedFile.InsData.PageDataList.Count - startIndex));
        BelleMex.Instance.LoadedFile.InsData.PageDataList.InsertRange(startIndex, addingPageList);

        Ins_StepItemDataManager.Instance.Rebuild(BelleMex.Instance.LoadedFile, null);
        if (notify)
        {
            BelleMex.Instance.LoadedFile.InsData.NotifyPageDataChanged();
        }
    }

    public void SimulateConvertTemplate(List<Ins_PageItemData> pageList, Ins_PageDesign_TemplateT template, string customLayoutId, Color color, bool autoPull, out int startIndex, out List<Ins_PageItemData> modifiedPageDataList)
    {
        // An empty selection yields startIndex -1 and a null result.
        if (pageList.Count == 0)
        {
            startIndex = -1;
            modifiedPageDataList = null;
            return;
        }
        // IndexOf gives -1 for a page not in the list, which the overload below turns into a null
        // result.
        startIndex = PageDataList.IndexOf(pageList[0]);
        SimulateConvertTemplate(startIndex, pageList.Count, template, customLayoutId, color, autoPull, out modifiedPageDataList);
    }

    /// <summary>
    /// Covers every page from startPageData to the end, without auto-pull.
    /// </summary>
    public void SimulateConvertTemplateToFollowing(Ins_PageItemData startPageData, Ins_PageDesign_TemplateT template, string customLayoutId, Color color, out int startIndex, out List<Ins_PageItemData> modifiedPageDataList)
    {
        startIndex = PageDataList.IndexOf(startPageData);
        SimulateConvertTemplate(startIndex, PageDataList.Count - startIndex, template, customLayoutId, color, false, out modifiedPageDataList);
    }

    /// <summary>
    /// Computes which pages ConvertTemplate would rewrite, without changing anything. A null result
    /// means a negative start or a template with no slots.
    /// </summary>
    public void SimulateConvertTemplate(int startIndex, int length, Ins_PageDesign_TemplateT template, string customLayoutId, Color color, bool autoPull, out List<Ins_PageItemData> modifiedPageDataList)
    {
        if (startIndex < 0)
        {
            modifiedPageDataList = null;
            return;
        }

        // A zero slot count would make the modulo below divide by zero, so it returns early.
        int numSlotPerPage = template.NumSubItems(customLayoutId);
        if (numSlotPerPage == 0)
        {
            modifiedPageDataList = null;
            return;
        }

        // The index of the first slot to be inserted
        int slotIndex = 0;

        // place the slots in the page list, Count the number of slots inserted in total
        for (int i = 0; i < length; ++i)
        {
            Ins_PageItemData oldPage = PageDataList[startIndex + i];

            // slotIndex tracks how full the last generated page would be. A page that cannot take
            // the template restarts the count, and other pages add their slot counts modulo the
            // capacity. With 3 slots and pages of 2 and 2 slots it goes 2, then 4 mod 3 = 1.
            if (!oldPage.CanApplyTemplate)
            {
                slotIndex = 0;
            }
            else
            {
                slotIndex += oldPage.SlotDataList.Count;
                if (slotIndex >= numSlotPerPage) slotIndex = slotIndex % numSlotPerPage;
            }
        }

        int modifiedLength = length;

        if (autoPull)
        {

            // Free slots on the last generated page. With capacity 3 and slotIndex 1 this is 2; a
            // full page, with slotIndex 0, gives (3 - 0) % 3 = 0 and pulls nothing.
            int pagesToPullBack = (numSlotPerPage - slotIndex) % numSlotPerPage;

            if (pagesToPullBack != 0)
            {
                //push back pages to fill new space
                for (int i = startIndex + length; i < m_pageDataList.Count; ++i)
                {
                    Ins_PageItemData p = m_pageDataList[i];
                    if (p.CanApplyTemplate)
                    {
                        modifiedLength = modifiedLength + 1;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        modifiedPageDataList = PageDataList.GetRange(startIndex, modifiedLength);
    }

    public void ConvertTemplate(List<Ins_PageItemData> pageList, Ins_PageDesign_TemplateT template, string customLayoutId, Color color, bool autoPull, out int modifiedLength)
    {
        int startIndex = 0;
        if (pageList.Count == 0)
        {
            modifiedLength = 0;
            return;
        }

        startIndex = PageDataList.IndexOf(pageList[0]);
        ConvertTemplate(startIndex, pageList.Count, template, customLayoutId, color, autoPull, out modifiedLength);
    }


    public void ConvertTemplateToFollowing(Ins_PageItemData startPageData, Ins_PageDesign_TemplateT template, string customLayoutId, Color color, out int newModifiedLength)
    {
        int startIndex = PageDataList.IndexOf(startPageData);
        ConvertTemplate(startIndex, PageDataList.Count - startIndex, template, customLayoutId, color, false, out newModifiedLength);
    }

    /// <summary>
    /// Gathers the non-empty slots of template-capable pages in order and packs them into pages of
    /// the template's capacity. A page that cannot take the template flushes the gathered slots and
    /// is kept in place. With 4 slots and pages of 3 slots, 3 slots, a fixed page and 2 slots, the
    /// result is pages of 4, 2, the fixed page, then 2. newModifiedLength is the number of pages
    /// that now replace the original range.
    /// </summary>
    public void ConvertTemplate(int startIndex, int length, Ins_PageDesign_TemplateT template, string customLayoutId, Color color, bool autoPull, out int newModifiedLength)
    {
        if (startIndex < 0)
        {
            newModifiedLength = 0;
            return;
        }
        //get all the slot in page objects
        List<Ins_PageItemData> newPageDataList = new List<Ins_PageItemData>();
        //put the slots into a page object
        int maxStepPerItem = template.NumSubItems(customLayoutId);

        List<Ins_SlotItemData> container = new List<Ins_SlotItemData>();


        // Loops until the container is empty, so one call can emit several full pages and a final
        // partial one.
        VoidDelegate generateNewPage = delegate ()
        {
            //a page is full, put it in the page array, clear up the container
            while (container.Count > 0)
            {
                var l = container.GetRange(0, Mathf.Min(maxStepPerItem, container.Count));
                Ins_PageItemData newPageData = new Ins_PageItemData(this, template, customLayoutId, l);
                newPageDataList.Add(newPageData);
                container.RemoveRange(0, l.Count);
            }
        };


        for (int i = 0; i < length; ++i)
        {
            Ins_PageItemData oldPage = PageDataList[startIndex + i];

            if (!oldPage.CanApplyTemplate)
            {
                if (container.Count > 0)
                    generateNewPage();
                newPageDataList.Add(oldPage);
            }
            else
            {
                for (int j = 0; j < oldPage.SlotDataList.Count; ++j)
                {
                    Ins_SlotItemData slot = oldPage.SlotDataList[j];
                    if (slot.IsEmptySlot) continue;
                    container.Add(slot);
                }
            }
        }

        // Flushes whatever remains after the last page of the range.
        generateNewPage();

        newModifiedLength = newPageDataList.Count;
        //delete the pages that is changed, add all generated page objects
        PageDataList.RemoveRange(startIndex, length);
        PageDataList.InsertRange(startIndex, newPageDataList);
        // Also covers old pages carried over unchanged into the new range.
        foreach (Ins_PageItemData p in newPageDataList)
        {
            p.ParentInsData = this;
        }
        if (autoPull)
        {
            // Only the last generated page is topped up from the pages that follow the range.
            Ins_PageItemData lastGeneratedPage = newPageDataList[newPageDataList.Count - 1];
            PullSlotsForChangePageLayout(lastGeneratedPage, ref newModifiedLength);
        }
        NotifyPageDataChanged();
    }

    /// <summary>
    /// Fills the trailing empty slots of lastPageData with non-empty slots taken from the following
    /// template-capable pages. Those pages are repacked in order, each filled up to the template
    /// capacity of the current target page. The pages scanned are then replaced by the repacked
    /// ones, and numPageModified grows by the pages produced beyond the first.
    /// </summary>
    void PullSlotsForChangePageLayout(Ins_PageItemData lastPageData, ref int numPageModified)
    {

        int firestEmptySlotIndex = -1;
        // Finds where the trailing run of empty slots starts. For slots a, empty, b, empty, empty
        // it ends at 3. A non-empty last slot leaves -1 and nothing is pulled.
        for (int iter = lastPageData.SlotDataList.Count - 1; iter >= 0; --iter)
        {
            Ins_SlotItemData slot = lastPageData.SlotDataList[iter];
            if (!slot.IsEmptySlot)
                break;
            firestEmptySlotIndex = iter;
        }
        if (firestEmptySlotIndex < 0 || !lastPageData.SlotDataList[firestEmptySlotIndex].IsEmptySlot)
            return;

        List<Ins_SlotItemData> container = new List<Ins_SlotItemData>();
        // Keeps every slot before the trailing run, including any empty slot between filled ones.
        container.AddRange(lastPageData.SlotDataList.GetRange(0, firestEmptySlotIndex));
        lastPageData.SlotDataList.Clear();




        List<Ins_PageItemData> newPageList = new List<Ins_PageItemData>();

        int pageIter_StartIter = m_pageDataList.IndexOf(lastPageData);
        int pageIter = pageIter_StartIter;

        int pageModified = 1;
        for (int iter = pageIter_StartIter + 1; iter < m_pageDataList.Count; ++iter)
        {
            // Unable to pull slots, work done!
            if (!m_pageDataList[iter].CanApplyTemplate)
            {
                m_pageDataList[pageIter].SlotDataList.Clear();
                m_pageDataList[pageIter].AddSlotData(container);
                container.Clear();
                newPageList.Add(m_pageDataList[pageIter]);
                break;
            }

            for (int iterSlot = 0; iterSlot < m_pageDataList[iter].SlotDataList.Count; ++iterSlot)
            {
                Ins_SlotItemData slotData = m_pageDataList[iter].SlotDataList[iterSlot];
                if (slotData.IsEmptySlot)
                    continue;
                container.Add(slotData);
                // The target page is full. If the donor page still has slots after this one, it
                // becomes the next target; otherwise the page after it does.
                if (container.Count == m_pageDataList[pageIter].GetNumSlotsOfTemplate)
                {
                    m_pageDataList[pageIter].SlotDataList.Clear();
                    m_pageDataList[pageIter].AddSlotData(container);
                    container.Clear();
                    newPageList.Add(m_pageDataList[pageIter]);

                    if (iterSlot < m_pageDataList[iter].SlotDataList.Count - 1)
                        pageIter = iter;
                    else
                        pageIter = iter + 1;
                }
            }

            // Counts pages scanned so far so the replacement below covers them all.
            ++pageModified;

            if (container.Count == 0)
                break;

        }

        // Leftover slots form the last repacked page.
        if (container.Count > 0)
        {
            m_pageDataList[pageIter].SlotDataList.Clear();

            m_pageDataList[pageIter].AddSlotData(container);
            container.Clear();
            newPageList.Add(m_pageDataList[pageIter]);
        }
        foreach (Ins_PageItemData newPageData in newPageList)
        {
            // Each repacked page lays out its new slots.
            newPageData.UpdateSlotLayout(true);
        }

        m_pageDataList.RemoveRange(pageIter_StartIter, pageModified);
        m_pageDataList.InsertRange(pageIter_StartIter, newPageList);


        // One page in, newPageList.Count pages out, so the count grows by the difference.
        numPageModified = numPageModified + (newPageList.Count - 1);
    }

    /// <summary>
    /// Counts the following template-capable pages a PullSlots would refill. Nothing is counted
    /// when the slot is not empty, and the count stops at the first page that cannot take the
    /// template.
    /// </summary>
    public void SimulatePullSlots(Ins_PageItemData pageData, Ins_SlotItemData slotData, ref int numPageModified)
    {
        int pageIndex = m_pageDataList.IndexOf(pageData);
        int index = pageData.GetSlotIndex(slotData);

        if (!slotData.IsEmptySlot) return;

        //push back pages to fill new space
        for (int i = pageIndex + 1; i < m_pageDataList.Count; ++i)
        {
            Ins_PageItemData p = m_pageDataList[i];
            if (p.CanApplyTemplate)
            {
                numPageModified = numPageModified + 1;
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Removes the slot at its index, gathers every slot of this page and of the following
    /// template-capable pages, empty ones included, and refills those pages in order up to each
    /// page's own template capacity. With 2-slot pages [a, x], [b, c], [d] and x removed, the
    /// result is [a, b], [c, d], and the third page is removed.
    /// </summary>
    public void PullSlots(Ins_PageItemData pageData, Ins_SlotItemData slotData, ref int numPageModified)
    {
        int pageIndex = m_pageDataList.IndexOf(pageData);
        int index = pageData.GetSlotIndex(slotData);

        List<Ins_SlotItemData> container = new List<Ins_SlotItemData>();

        Ins_PageItemData startPage = pageData;
        container.AddRange(startPage.SlotDataList);
        container.RemoveAt(index);
        startPage.SlotDataList.Clear();

        //push back pages to fill new space
        for (int i = pageIndex + 1; i < m_pageDataList.Count; ++i)
        {
            Ins_PageItemData p = m_pageDataList[i];
            if (p.CanApplyTemplate == false)
            {
                break;
            }
            else
            {
                container.AddRange(p.SlotDataList);
                p.SlotDataList.Clear();
            }
        }

        int slotPulled = Mathf.Min(container.Count, startPage.Template.NumSubItems(startPage.CustomLayoutId));
        int newPageListDeleteStartIndex = -1;
        int newPageListDeleteLength = 0;
        // Refills from the start page onward, adding one to numPageModified per page that receives
        // slots.
        for (int i = pageIndex; i < m_pageDataList.Count; ++i)
        {

            startPage = m_pageDataList[i];
            if (startPage.CanApplyTemplate == false)
                break;

            if (container.Count > 0)
            {
                slotPulled = Mathf.Min(container.Count, startPage.Template.NumSubItems(startPage.CustomLayoutId));
                startPage.AddSlotData(container.GetRange(0, slotPulled));
                container.RemoveRange(0, slotPulled);
                startPage.UpdateSlotLayout(true);
                numPageModified = numPageModified + 1;
            }
            else
            {
                // Once the container is drained, the remaining template-capable pages are empty.
                // They are contiguous, so one RemoveRange deletes them.
                if (newPageListDeleteStartIndex == -1)
                {
                    newPageListDeleteStartIndex = i;
                }
                ++newPageListDeleteLength;
            }
        }

        if (newPageListDeleteStartIndex != -1)
        {
            m_pageDataList.RemoveRange(newPageListDeleteStartIndex, newPageListDeleteLength);
        }
        NotifyPageDataChanged();
    }

    /// <summary>
    /// Counts the template-capable pages from nextPageIndex on that PushSlots would refill,
    /// stopping at the first that cannot take the template.
    /// </summary>
    public void SimulatePushSlots(int nextPageIndex, Ins_PageItemData lastPageData, int slotIndex, ref int numPageModified)
    {
        for (int i = nextPageIndex; i < m_pageDataList.Count; ++i)
        {

            Ins_PageItemData p = m_pageDataList[i];
            if (p.CanApplyTemplate == false)
                break;

            numPageModified = numPageModified + 1;
        }
    }

    /// <summary>
    /// Opens a new empty slot at slotIndex on lastPageData and pushes every later slot forward
    /// through the following template-capable pages. With 2-slot pages [a, b], [c, d] and slotIndex
    /// 0, the result is [empty, a], [b, c], and d spills into a new OneByOne page.
    /// </summary>
    public void PushSlots(int nexPageIndex, Ins_PageItemData lastPageData, int slotIndex, ref int numPageModified)
    {
        List<Ins_SlotItemData> container = new List<Ins_SlotItemData>();
        container.AddRange(lastPageData.SlotDataList);

        // The inserted slot is a fresh empty one for the caller to fill.
        container.Insert(slotIndex, new Ins_SlotItemData());
        lastPageData.SlotDataList.Clear();

        for (int i = nexPageIndex; i < m_pageDataList.Count; ++i)
        {

            Ins_PageItemData p = m_pageDataList[i];
            if (p.CanApplyTemplate == false)
                break;

            container.AddRange(p.SlotDataList);
            p.SlotDataList.Clear();
        }

        int slotPulled = Mathf.Min(container.Count, lastPageData.Template.NumSubItems(lastPageData.CustomLayoutId));
        lastPageData.AddSlotData(container.GetRange(0, slotPulled));
        container.RemoveRange(0, slotPulled);
        lastPageData.UpdateSlotLayout(true);

        for (int i = nexPageIndex; i < m_pageDataList.Count; ++i)
        {

            lastPageData = m_pageDataList[i];
            if (lastPageData.CanApplyTemplate == false)
                break;

            slotPulled = Mathf.Min(container.Count, lastPageData.Template.NumSubItems(lastPageData.CustomLayoutId));
            lastPageData.AddSlotData(container.GetRange(0, slotPulled));
            container.RemoveRange(0, slotPulled);
            lastPageData.UpdateSlotLayout(true);

            // Counts the refilled pages; with numPageModified starting at 0 it also positions the
            // overflow page below.
            numPageModified = numPageModified + 1;
        }


        // 还能算Blank PageData，倒在尾巴上。
        if (container.Count > 0)
        {
            // The overflow page goes right after the last refilled page, or at the end when that
            // is past the list.
            if (m_pageDataList.Count > nexPageIndex + numPageModified)
            {
                m_pageDataList.Insert(nexPageIndex + numPageModified, new Ins_PageItemData(this, Ins_PageDesign_TemplateT.OneByOne, string.Empty, container));
            }
            else
            {
                m_pageDataList.Add(new Ins_PageItemData(this, Ins_PageDesign_TemplateT.OneByOne, string.Empty, container));
            }
            container.Clear();
            numPageModified = numPageModified + 1;
        }

        NotifyPageDataChanged();
    }

    /// <summary>
    /// Finds where a callout for the selected submodel step would start, without moving anything.
    /// The root is the earliest earlier step sharing the selected step's access path. From the
    /// root's slot it walks back over slots whose step path contains the root, giving
    /// startPageIndex and startSlotIndex; calloutRoot is the root step.
    /// </summary>
    public void SimulateConvertSubmodelStepsToCallout(Ins_StepItemData stepData, out Ins_SerializedLDrawStep calloutRoot, out int startPageIndex, out int startSlotIndex)
    {
        List<Ins_SerializedLDrawStep> stepList = Ins_StepItemDataManager.Instance.SerializedStepList;

        int stepIndex = stepList.IndexOf(stepData.SerializedStep);
        Ins_SerializedLDrawStep calloutRootSelectedStep = null;
        // With steps 10 to 12 sharing one path and step 12 selected, the root becomes step 10. A
        // step 9 with another path ends the walk.
        for (int i = stepIndex - 1; i >= 0; --i)
        {
            if (stepList[i].IsAccessPathSame(stepData.SerializedStep))
            {
                calloutRootSelectedStep = stepList[i];
            }
            else
            {
                break;
            }
        }
        if (calloutRootSelectedStep != null)
        {
            stepData = Ins_StepItemDataManager.Instance.GetStepItemData(calloutRootSelectedStep);
        }
        Ins_SlotItemData slotData = stepData.ParentSlotItemData;
        Ins_PageItemData pageData = slotData.ParentPageItemData;
        int pageIter_StartIter = m_pageDataList.IndexOf(pageData);
        int slotIter_StartIter = pageData.GetSlotIndex(slotData);

        bool rootFound = false;

        // Walks backwards across pages. On the root's own page it starts at the slot before the
        // root, and on earlier pages at the last slot.
        for (int capturedPageIter = pageIter_StartIter; capturedPageIter >= 0; --capturedPageIter)
        {
            Ins_PageItemData page = m_pageDataList[capturedPageIter];

            for (int iterSlot = (capturedPageIter == pageIter_StartIter) ? slotIter_StartIter - 1 : page.SlotDataList.Count - 1;
                iterSlot >= 0; --iterSlot)
            {
                Ins_SlotItemData slot = page.SlotDataList[iterSlot];

                // Slots without step data are passed over without ending the walk.
                if (slot.StepItemData != null)
                {
                    // A slot whose step lies inside the root's path moves the start back to it.
                    // The first slot outside ends the search.
                    if (slot.StepItemData.SerializedStep.IsAccessPathContain(stepData.SerializedStep))
                    {
                        // Parent
                        slotIter_StartIter = iterSlot;
                        pageIter_StartIter = capturedPageIter;
                    }
                    else
                    {
                        rootFound = true;
                        break;
                    }
                }
            }
            if (rootFound)
                break;

        }
        startSlotIndex = slotIter_StartIter;
        int pageIter = pageIter_StartIter, slotIter = slotIter_StartIter;
        int lastPageIter = pageIter_StartIter, lastSlotIter = slotIter_StartIter;

        startPageIndex = pageIter_StartIter;
        calloutRoot = stepData.SerializedStep;


        bool isCollectMode = false;
        bool pageFoundForRebuild = false;
        List<Ins_StepItemData> finalStepItemDataList = new List<Ins_StepItemData>();
        List<Ins_SlotItemData> collectPageBeforeAffected = new List<Ins_SlotItemData>();

        List<Ins_SlotItemData> collectPageAffected = new List<Ins_SlotItemData>();
        Ins_StepItemData affectedPageStartStepData = null;
        for (int i = 0; i < slotIter_StartIter; ++i)
        {

            collectPageBeforeAffected.Add(m_pageDataList[pageIter_StartIter].SlotDataList[i]);
        }
        for (; pageIter < m_pageDataList.Count; ++pageIter)
        {

            Ins_PageItemData p = m_pageDataList[pageIter];
            if (p.CanApplyTemplate == false)
                break;
            for (; slotIter < p.SlotDataList.Count; ++slotIter)
            {
                Ins_SlotItemData s = p.SlotDataList[slotIter];
                if (!s.IsForStep)
                    continue;
                if (!isCollectMode && s.StepItemData.SerializedStep.IsAccessPathContain(calloutRoot))
                {
                    finalStepItemDataList.Add(s.StepItemData);
                }
                else
                {
                    isCollectMode = true;

                    collectPageBeforeAffected.Add(s);


                    if (s.StepItemData.SerializedStep.AccessPath == null || s.StepItemData.SerializedStep.AccessPath.Count < calloutRoot.AccessPath.Count)
                    {
                        pageFoundForRebuild = true;
                        affectedPageStartStepData = s.StepItemData;

                        for (int k = slotIter + 1; k < p.SlotDataList.Count; k++)
                        {
                            collectPageAffected.Add(p.SlotDataList[k]);
                        }

                        lastPageIter = pageIter;
                        lastSlotIter = slotIter;
                        break;
                    }
                }
            }

            if (pageFoundForRebuild)
                break;
            slotIter = 0;
        }
    }

    /// <summary>
    /// Moves the steps from the start slot on that lie inside submodelRoot's path into a callout.
    /// The callout belongs to the first later step that has no access path or for which the root's
    /// IsAccessPathContainAndNotEq holds. The steps between, plus the remaining slots on that
    /// step's page, go back onto pages: first with the start page's template, then with that page's
    /// template.
    /// </summary>
    public Ins_CallOutItemData ConvertSubmodelStepsToCallout(Ins_SerializedLDrawStep submodelRoot, int startPageIndex, int startSlotIndex)
    {
        Ins_PageItemData startPage = m_pageDataList[startPageIndex];
        Ins_SlotItemData startSlot = startPage.SlotDataList[startSlotIndex];

        int pageIter = startPageIndex, slotIter = startSlotIndex;

        int lastPageIter = startPageIndex, lastSlotIter = startSlotIndex;

        bool isCollectMode = false;
        bool pageFoundForRebuild = false;

        List<Ins_StepItemData> finalStepItemDataList = new List<Ins_StepItemData>();
        Ins_PageItemData nextSavedCurrentPage = null;
        List<Ins_SlotItemData> collectPageBeforeAffected = new List<Ins_SlotItemData>();
        List<Ins_SlotItemData> collectPageAffected = new List<Ins_SlotItemData>();

        Ins_StepItemData affectedPageStartStepData = null;

        for (int i = 0; i < slotIter; ++i)
        {

            collectPageBeforeAffected.Add(startPage.SlotDataList[i]);
        }

        // Pages that cannot hold steps inside the walked range are kept and reinserted ahead of
        // the rebuilt pages.
        List<Ins_PageItemData> removedPageList = new List<Ins_PageItemData>();
        // Counts every page walked, so the RemoveRange below removes exactly that span.
        int listDelorgIndex = 0;

        for (; lastPageIter < m_pageDataList.Count; ++lastPageIter)
        {

            Ins_PageItemData p = m_pageDataList[lastPageIter];
            if (p.CanHaveStep == false)
            {
                removedPageList.Add(p);
                ++listDelorgIndex;
                continue;
            }
            else
            {
                // The first page is walked from the start slot, later pages from slot 0.
                for (; lastSlotIter < p.SlotDataList.Count; ++lastSlotIter)
                {
                    Ins_SlotItemData s = p.SlotDataList[lastSlotIter];
                    if (!s.IsForStep)
                        continue;
                    if (!isCollectMode && s.StepItemData.SerializedStep.IsAccessPathContain(submodelRoot))
                    {
                        //remove cache from that this step is a part of it
                        if (s.StepItemData.HasCalloutSteps())
                        {
                            foreach (var item in s.StepItemData.GetCallouts())
                            {
                                finalStepItemDataList.AddRange(item.GetCalloutSteps());
                            }

                            s.StepItemData.ClearCallout(true);
                        }

                        finalStepItemDataList.Add(s.StepItemData);
                    }
                    else
                    {
                        // From the first step outside the root's path on, slots are collected to
                        // go back onto pages.
                        isCollectMode = true;

                        collectPageBeforeAffected.Add(s);



                        if (s.StepItemData.SerializedStep.AccessPath == null || submodelRoot.IsAccessPathContainAndNotEq(s.StepItemData.SerializedStep))
                        {
                            pageFoundForRebuild = true;
                            affectedPageStartStepData = s.StepItemData;
                            nextSavedCurrentPage = p;
                            for (int k = lastSlotIter + 1; k < p.SlotDataList.Count; k++)
                            {
                                collectPageAffected.Add(p.SlotDataList[k]);
                            }

                            break;
                        }
                    }
                }
                ++listDelorgIndex;
                if (pageFoundForRebuild)
                    break;
                lastSlotIter = 0;
            }
        }

        // The walked span is replaced by only the pages that cannot hold steps. The rebuilt pages
        // are then inserted before them from startPageIndex on.
        m_pageDataList.RemoveRange(startPageIndex, listDelorgIndex);
        m_pageDataList.InsertRange(startPageIndex, removedPageList);

        foreach (Ins_StepItemData s in finalStepItemDataList)
        {
            s.IsStepInCallOut = true;
        }

        Ins_CallOutItemData result = affectedPageStartStepData.AddCalloutSteps(finalStepItemDataList, submodelRoot.SubModelPreviewMultiplier, -1);

        // Slot capacity of the start page's template, used for the first rebuilt page only.
        int e = startPage.GetNumSlotsOfTemplate;

        List<Ins_SlotItemData> temporaryCache = new List<Ins_SlotItemData>();

        temporaryCache.AddRange(collectPageBeforeAffected);
        temporaryCache.AddRange(collectPageAffected);


        int getCount = Mathf.Min(e, temporaryCache.Count);
        Ins_PageItemData PageSpawn = new Ins_PageItemData(this, startPage.Template, startPage.CustomLayoutId, temporaryCache.GetRange(0, getCount));
        temporaryCache.RemoveRange(0, getCount);
        // The post-increment places each rebuilt page right after the previous one.
        AddPageData(PageSpawn, startPageIndex++);

        while (temporaryCache.Count > 0)
        {
            e = nextSavedCurrentPage.GetNumSlotsOfTemplate;
            getCount = Mathf.Min(e, temporaryCache.Count);
            PageSpawn = new Ins_PageItemData(this, nextSavedCurrentPage.Template, nextSavedCurrentPage.CustomLayoutId, temporaryCache.GetRange(0, getCount));
            AddPageData(PageSpawn, startPageIndex++);

            // The cache still includes the slots just placed, so this holds only for the final,
            // partly filled page. That page then pulls slots from the pages that follow.
            if (temporaryCache.Count < PageSpawn.GetNumSlotsOfTemplate)
            {
                int temp = 0;
                PullSlotsForChangePageLayout(PageSpawn, ref temp);
            }

            temporaryCache.RemoveRange(0, getCount);
        }

        NotifyPageDataChanged();
        return result;
    }

    /// <summary>
    /// Finds where a callout's steps would go back into the pages: the first step slot whose step
    /// comes after the callout's first step in serialized order. If none does, both indices stay 0.
    /// </summary>
    public void SimulateConvertCalloutToSteps(Ins_CallOutItemData callOutData, out int startPageIndex, out int startSlotIndex)
    {
        List<Ins_StepItemData> positions = callOutData.GetCalloutSteps();
        Ins_StepItemData soughtAfterStep = positions[0];
        int returningStartingIndex_Page = 0, returningStartingIndex_Slot = 0;
        Ins_PageItemData sweepingOutPage = null;
        bool wasExtracted = false;
        for (int i = 0; i < PageDataList.Count; ++i)
        {
            sweepingOutPage = PageDataList[i];
            for (int j = 0; j < sweepingOutPage.SlotDataList.Count; ++j)
            {
                Ins_SlotItemData sweepingOutSlot = sweepingOutPage.SlotDataList[j];
                if (!sweepingOutSlot.IsForStep)
                    continue;
                if (sweepingOutSlot.StepItemData.SerializedStepIndex > soughtAfterStep.SerializedStepIndex)
                {
                    returningStartingIndex_Page = i;
                    returningStartingIndex_Slot = j;
                    wasExtracted = true;
                    break;
                }
            }
            if (wasExtracted)
                break;
        }
        startPageIndex = returningStartingIndex_Page;
        startSlotIndex = returningStartingIndex_Slot;
    }


    /// <summary>
    /// The callout's steps become new slots, followed by the non-empty slots from startSlotIndex to
    /// the end of the start page. The start page gets back as many slots as it gave up, and the
    /// rest go to new pages with its template. With [a, b, c, d], start slot 2 and callout steps x,
    /// y, the page becomes [a, b, x, y] and a new page gets c and d.
    /// </summary>
    public void ConvertCalloutToSteps(Ins_CallOutItemData callOutData, int startPageIndex, int startSlotIndex)
    {
        List<Ins_SlotItemData> cachedSlots = new List<Ins_SlotItemData>();
        List<Ins_StepItemData> positions = callOutData.GetCalloutSteps();
        foreach (Ins_StepItemData step in positions)
        {
            cachedSlots.Add(new Ins_SlotItemData(step));
            // The steps count as ordinary steps again before they are placed.
            step.IsStepInCallOut = false;
        }

        int pageIter = startPageIndex, slotIter = startSlotIndex;
        Ins_PageItemData workingCurrentPage = PageDataList[startPageIndex];
        int countWorkingCurrentPage = workingCurrentPage.SlotDataList.Count - slotIter;
        foreach (var item in workingCurrentPage.SlotDataList.GetRange(slotIter, countWorkingCurrentPage))
        {
            if (item.IsEmptySlot)
                continue;

            cachedSlots.Add(item);
        }

        workingCurrentPage.SlotDataList.RemoveRange(slotIter, countWorkingCurrentPage);

        // Every extra page gets the full capacity of the start page's template.
        int remainingSubItemInPage = workingCurrentPage.GetNumSlotsOfTemplate;
        Ins_PageItemData pageContainer = workingCurrentPage;
        // A start slot at the page end gives up nothing, so every cached slot goes to new pages.
        if (countWorkingCurrentPage > 0)
        {
            int getting = Mathf.Min(countWorkingCurrentPage, cachedSlots.Count);
            pageContainer.AddSlotData(cachedSlots.GetRange(0, getting));
            pageContainer.UpdateSlotLayout(true);
            cachedSlots.RemoveRange(0, getting);
            ++pageIter;
        }

        while (cachedSlots.Count > 0)
        {
            int getting = Mathf.Min(remainingSubItemInPage, cachedSlots.Count);
            List<Ins_SlotItemData> temp = cachedSlots.GetRange(0, getting);
            pageContainer = new Ins_PageItemData(this, workingCurrentPage.Template, workingCurrentPage.CustomLayoutId, temp);
            AddPageData(pageContainer, pageIter++);

            cachedSlots.RemoveRange(0, getting);
        }

        // The last page touched pulls slots from the following pages when it has fewer non-empty
        // slots than its template allows.
        if (pageContainer != null && pageContainer.GetNumSlotsOfTemplate > pageContainer.GetNumSlotsNonEmpty)
        {
            int temp = 0;
            PullSlotsForChangePageLayout(pageContainer, ref temp);
        }

        // The callout is detached from its step and its root unregistered only after the steps are
        // back on pages.
        callOutData.RemoveFromParentStep();
        Ins_StepItemDataManager.Instance.RemoveCalloutRoot(callOutData.RootSerializedLDrawStep);

        NotifyPageDataChanged();
    }

    /// <summary>
    /// Moves a content item to another slot. Moving it to the slot it is already in does nothing.
    /// </summary>
    public void ChangeParentSlot(Ins_IPageDesign_ContentItemMeta itemMeta, Ins_PageDesign_SlotItemMeta newParent)
    {
        if (itemMeta.ParentSlotMeta == newParent)
            return;

        // Detach
        itemMeta.ParentSlotMeta.RemoveContent(itemMeta, false, true);

        // Attatch
        newParent.AddContent(itemMeta);
    }

    /// <summary>
    /// Deep-copies pages by writing them to a temporary Pages element and reading them back as new
    /// pages parented here. The copies hold only what WriteToXML saves.
    /// </summary>
    public List<Ins_PageItemData> ClonePageItemDataList(List<Ins_PageItemData> originalDataList)
    {
        XmlDocument doc = new XmlDocument();
        XmlElement rootNode = doc.CreateElement("Pages");
        doc.AppendChild(rootNode);
        foreach (Ins_PageItemData pageData in originalDataList)
        {
            pageData.WriteToXML(doc, rootNode);
        }

        List<Ins_PageItemData> newCopy = new List<Ins_PageItemData>();
        XmlNodeList pageElemList = rootNode.SelectNodes("Page");
        for (int i = 0; i < pageElemList.Count; ++i)
        {
            Ins_PageItemData newPageData = new Ins_PageItemData(this, pageElemList.Item(i) as XmlElement);
            newCopy.Add(newPageData);
        }
        return newCopy;
    }

    /// <summary>
    /// Parameterless callback type, used for onPageDataChanged and for the page-flush step inside
    /// ConvertTemplate.
    /// </summary>
    public delegate void VoidDelegate();
}
