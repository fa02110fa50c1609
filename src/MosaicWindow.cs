using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using System.IO;
using LitJson;

/// <summary>
/// The window lives until HandleClose or a completed import destroys its GameObject. The public
/// widget fields are used without null checks in _Start and UpdatePreview, so each must be assigned
/// before Start runs.
/// </summary>
public class MosaicWindow : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it refers to the window that awoke most recently. Other code can reach
    /// the open window through it without searching the scene.
    /// </summary>
    public static MosaicWindow Current = null;

    /// <summary>
    /// The click handlers are attached in _Start. UpdatePreview shows Import only on tab 1 and
    /// CreateMosaic only on tab 0; a CreateMosaic click jumps to tab 1.
    /// </summary>
    public SBButton m_Button_Close;
    public SBButton m_Button_Import;
    public SBButton m_Button_CreateMosaic;

    /// <summary>
    /// The price label and the widget beside it are hidden on tab 0. On the other tabs
    /// UpdatePriceInfo moves the widget so it sits to the left of the printed price text.
    /// </summary>
    public UILabel m_UILabel_PriceInfo;
    public UIWidget m_UIWidget_PriceLabel;

    /// <summary>
    /// Source of image paths, cached textures and per-image configs. HandleOpenImage is subscribed
    /// to its onOpenImage in _Start.
    /// </summary>
    public Mosaic_LeftPanel m_leftPanlel;
    public Mosaic_Preview m_preview;
    /// <summary>
    /// m_properties_Original is refreshed on tab 0 with the resized original. m_properties_Mosaic
    /// is refreshed on tab 1 and m_properties_Mosaic2 on tab 2, both with the cropped image.
    /// </summary>
    public Mosaic_Properties_Original m_properties_Original;
    public Mosaic_Properties_Mosaic m_properties_Mosaic;
    public Mosaic_Properties_Mosaic m_properties_Mosaic2;

    /// <summary>
    /// The welcome text is shown when _Start runs and hidden by the first UpdatePreview that has an
    /// image path; its button starts the left panel's new-image flow. The empty-palette warning is
    /// hidden on every preview update and turned back on only on tab 1, when the creator reports an
    /// empty palette.
    /// </summary>
    public SBButton m_Button_WelcomeTextOpen;
    public GameObject m_GameObject_WelcomeText;
    public GameObject m_GameObject_WarningTextEmptyPalette;

    // for preview
    private MosaicCreator m_mosaicCreator;
    /// <summary>
    /// Null or empty until an image is opened. While it is, UpdatePreview returns at once and the
    /// welcome text stays visible.
    /// </summary>
    private string m_lastOpenedImagePath = null;
    /// <summary>
    /// The config of the image on display, taken from the left panel's cache.
    /// HandleMosaicConfigChanged is subscribed to its onChanged only while it is the current one.
    /// It may be null, in which case HandleImportMosaic creates a default config when importing.
    /// </summary>
    public MosaicConfig m_lastOpenedMosaicConfig = null;
    /// <summary>
    /// Tab shown by the preview: 0 is the resized original, 1 the mosaic and 2 the pre-processed
    /// scaled image. Other values make UpdatePreview refresh the creator but show nothing.
    /// </summary>
    private int currentPreviewIndex = 0;
    /// <summary>
    /// Dirty flags, raised by a config change or a new image. The mosaic flag is shared by tabs 1
    /// and 2, so whichever of those tabs rebuilds first clears it, and the other reuses that result
    /// until the next change.
    /// </summary>
    private bool isNeedUpdateMosaic = true;
    private bool isNeedUpdateOriginal = true;

    /// <summary>
    /// Handed to the left panel once in _Start and then cleared, so setting it after _Start has run
    /// has no effect.
    /// </summary>
    public string forceToOpenFile = null;

    /// <summary>
    /// Raised by the progress box's abort event during an import and checked after each finished
    /// column.
    /// </summary>
    private bool isAbort = false;
    /// <summary>
    /// Set from the config change callback and consumed by Update, which runs at most one preview
    /// rebuild per frame however many changes arrive in between.
    /// </summary>
    private bool isNeedUpdatePreview = false;
    /// <summary>
    /// Becomes true only at the end of _Start, after brick info was ready and all handlers were
    /// attached. It stays false if PrepareBrickInfo times out.
    /// </summary>
    public bool IsStarted = false;
    public MosaicWindow() { }

    /// <summary>
    /// Loads the window prefab, hangs it under the overlay panel when that object exists, and sets
    /// up dragging.
    /// </summary>
    public static MosaicWindow Instantiate()
    {
        GameObject go = (GameObject)Instantiate(Resources.Load("Mosaic/MosaicWindow"));
        MosaicWindow window = go.GetComponent<MosaicWindow>();

        GameObject overlayDepth1 = GameObject.Find("PanelForOverlayDepth1");
        if (overlayDepth1 != null)
        {
            go.transform.SetParent(overlayDepth1.transform);
        }
        // SetParent keeps the world transform by default, so scale and position are reset
        // afterwards to put the window at the parent's origin at unit scale. The reset also
        // applies when no overlay panel is found and the window stays at the scene root.
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        // Dragging is confined to the panel of the first UIRoot. The GetComponent results are used
        // unchecked, so the prefab must carry a UIDragObject and a UIWidget.
        UIDragObject dragObj = go.GetComponent<UIDragObject>();
        dragObj.restrictWithinPanel = true;
        dragObj.contentRect = go.GetComponent<UIWidget>();
        dragObj.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
        return window;
    }

    // MosaicWindow functions

    private void HandleOpenImage(bool isSuccess, string path)
    {
        // Dropping the creator makes the next UpdatePreview build a new MosaicCreator from the
        // newly opened image instead of re-feeding the old one. It is cleared before the success
        // check, so even a failed open discards the current creator.
        m_mosaicCreator = null;

        if (isSuccess == true)
        {
            // The change handler moves from the previous config to the new one. As a result, only
            // the config of the image on display can raise the dirty flags; without the
            // unsubscribe, edits to a previously opened config would still mark the preview dirty.
            if (m_lastOpenedMosaicConfig != null)
            {
                m_lastOpenedMosaicConfig.onChanged -= HandleMosaicConfigChanged;
            }
            m_lastOpenedImagePath = path;
            // The config comes from the left panel's cache keyed by path and can be null. Every
            // later user either checks for null or, as HandleImportMosaic does, replaces it with a
            // default.
            m_lastOpenedMosaicConfig = m_leftPanlel.GetCachedMosaicConfig(m_lastOpenedImagePath);
            if (m_lastOpenedMosaicConfig != null)
            {
                m_lastOpenedMosaicConfig.onChanged += HandleMosaicConfigChanged;
            }
            // The preview goes back to the original tab and both dirty flags are raised. The first
            // rebuild for the new image therefore recomputes the pre-processed original, and the
            // next visit to tab 1 or 2 recomputes the mosaic.
            m_preview.m_tabControl.SetActiveTab(0, true);
            isNeedUpdateOriginal = true;
            isNeedUpdateMosaic = true;
            UpdatePreview();
        }
    }

    /// <summary>
    /// Tab changes rebuild at once. The dirty flags decide whether that rebuild recomputes images
    /// or only redisplays existing ones.
    /// </summary>
    private void HandleActiveTabChanged(int tabIndex)
    {
        currentPreviewIndex = tabIndex;
        UpdatePreview();
    }

    /// <summary>
    /// Rebuilds what the active tab shows. The creator is made on first use for an image; on later
    /// calls it is re-fed the current config and cached textures. The costly steps (pre-processing,
    /// cropping, mosaic building) run only while the matching dirty flag is set, and that flag is
    /// cleared afterwards.
    /// </summary>
    private void UpdatePreview()
    {
        if (string.IsNullOrEmpty(m_lastOpenedImagePath))
        {
            return;
        }
        // Both overlays are hidden first. Tab 1 turns the warning back on when needed.
        m_GameObject_WelcomeText.SetActive(false);
        m_GameObject_WarningTextEmptyPalette.SetActive(false);
        
        if (m_mosaicCreator == null)
        {
            m_mosaicCreator = new MosaicCreator(m_leftPanlel.GetCachedOriginalTexture(m_lastOpenedImagePath), m_leftPanlel.GetCachedResizedTexture(m_lastOpenedImagePath), m_lastOpenedMosaicConfig);
        }
        else
        {
            m_mosaicCreator.updateMosaic(m_lastOpenedMosaicConfig, m_leftPanlel.GetCachedOriginalTexture(m_lastOpenedImagePath), m_leftPanlel.GetCachedResizedTexture(m_lastOpenedImagePath));
        }

        // On the original tab, Import is hidden and CreateMosaic is shown and enabled so the user
        // can move on to tab 1.
        if (currentPreviewIndex == 0)
        {
            m_Button_Import.gameObject.SetActive(false);
            m_Button_CreateMosaic.gameObject.SetActive(true);
            m_Button_CreateMosaic.isEnabled = true;

            // Without a resized texture the method stops before the properties, preview and price
            // are touched, so the panel keeps whatever it showed before.
            if (m_mosaicCreator.TextureOriginalResizedImage == null)
            {
                return;
            }

            // The creator is re-fed its own original and resized textures so pre-processing uses
            // the latest config. The flag is then cleared, so coming back to this tab later only
            // redisplays.
            if (isNeedUpdateOriginal)
            {
                m_mosaicCreator.updateMosaic(m_lastOpenedMosaicConfig, m_mosaicCreator.TextureOriginalImage, m_mosaicCreator.TextureOriginalResizedImage);
                m_mosaicCreator.createPreProcessedImage();
                isNeedUpdateOriginal = false;
            }

            m_properties_Original.UpdateContents(m_mosaicCreator.TextureOriginalResizedImage, m_lastOpenedMosaicConfig);
            m_preview.UpdateTexture(m_mosaicCreator.TextureOriginalResizedImage, true);
            // The price is hidden on the original tab.
            UpdatePriceInfo(true);
        }
        else if (currentPreviewIndex == 1)
        {
            m_Button_Import.gameObject.SetActive(true);
            m_Button_CreateMosaic.gameObject.SetActive(false);

            // Cropping comes first because the properties panel shows the cropped image. The
            // config is pushed again right before createMosaic so the mosaic is built with its
            // current values.
            if (isNeedUpdateMosaic)
            {
                m_mosaicCreator.createCroppedImage();
                m_properties_Mosaic.UpdateContents(m_mosaicCreator.TextureCroppedImg, m_lastOpenedMosaicConfig);
                m_mosaicCreator.updateMosaic(m_lastOpenedMosaicConfig);
                m_mosaicCreator.createMosaic();
                isNeedUpdateMosaic = false;
            }
            else
            {
                m_properties_Mosaic.UpdateContents(m_mosaicCreator.TextureCroppedImg, m_lastOpenedMosaicConfig);
            }
            // Tab 1 shows the mosaic texture. The empty-palette warning follows the creator's
            // flag, and the price is shown on every visit.
            m_preview.UpdateTexture(m_mosaicCreator.TextureMosaicImg, false);
            m_GameObject_WarningTextEmptyPalette.SetActive(m_mosaicCreator.IsColorPaletteEmpty);
            UpdatePriceInfo();
        }
        else if (currentPreviewIndex == 2)
        {
            // When dirty, tab 2 runs the same crop-and-build sequence as tab 1 but shows the
            // pre-processed scaled image. The price is refreshed here only when the mosaic is
            // rebuilt, and the buttons keep whatever state the previous tab left.
            if (isNeedUpdateMosaic)
            {
                m_mosaicCreator.updateMosaic(m_lastOpenedMosaicConfig);
                m_mosaicCreator.updateMosaic(m_lastOpenedMosaicConfig);
                
                m_mosaicCreator.createCroppedImage();
                m_properties_Mosaic2.UpdateContents(m_mosaicCreator.TextureCroppedImg, m_lastOpenedMosaicConfig);

                m_mosaicCreator.updateMosaic(m_lastOpenedMosaicConfig);
                
                m_mosaicCreator.createMosaic();
                UpdatePriceInfo();
                isNeedUpdateMosaic = false;
            }
            else
            {
                m_properties_Mosaic2.UpdateContents(m_mosaicCreator.TextureCroppedImg, m_lastOpenedMosaicConfig);
            }

            m_preview.UpdateTexture(m_mosaicCreator.TexturePreProcessedAfterScaledImg, false);
        }
    }

    /// <summary>
    /// Hides the price on request. Otherwise it shows the creator's OptimizedPrice, or "Not
    /// available" when that price is negative, and re-anchors the side widget. It reads
    /// OptimizedPrice without a null check, so the creator must already exist.
    /// </summary>
    private void UpdatePriceInfo(bool forceHide = false)
    {
        if (forceHide)
        {
            m_UILabel_PriceInfo.enabled = false;
            m_UIWidget_PriceLabel.gameObject.SetActive(false);
        }
        else
        {
            m_UILabel_PriceInfo.enabled = true;
            m_UIWidget_PriceLabel.gameObject.SetActive(true);
            if (m_mosaicCreator.OptimizedPrice >= 0)
            {
                // The format "0.###" prints up to three decimals and drops trailing zeros: 12.5
                // gives "12.5" and 3.14159 gives "3.142". The default currency code from the
                // preferences follows the number.
                m_UILabel_PriceInfo.text = string.Format("{0:0.###} {1}", m_mosaicCreator.OptimizedPrice, Preferences.Instance.BelleMexConfig.DefaultCurrency.code);
                m_UILabel_PriceInfo.UpdateNGUIText();
                // UpdateNGUIText is called first so the text is measured with this label's
                // settings.
                Vector2 labelTextSize = NGUIText.CalculatePrintedSize(m_UILabel_PriceInfo.text);
                // The widget stays 100 units wide and ends 20 units further left than the text
                // width. For a text 80 units wide, the right anchor is -100 and the left anchor
                // -200.
                m_UIWidget_PriceLabel.rightAnchor.absolute = -(int)(labelTextSize.x + 20);
                m_UIWidget_PriceLabel.leftAnchor.absolute = m_UIWidget_PriceLabel.rightAnchor.absolute - 100;
            }
            else
            {
                // The fallback text uses fixed anchors with the same 100-unit width instead of
                // measuring the text.
                m_UILabel_PriceInfo.text = string.Format("Not available");
                m_UIWidget_PriceLabel.rightAnchor.absolute = -130;
                m_UIWidget_PriceLabel.leftAnchor.absolute = -230;
            }
            m_UIWidget_PriceLabel.UpdateAnchors();
        }
    }


    /// <summary>
    /// Only marks work to do: both images are rebuilt on the next preview update. The refresh flag
    /// is assigned rather than OR-ed, so a later call with false before the next Update clears a
    /// refresh requested earlier.
    /// </summary>
    private void HandleMosaicConfigChanged(bool needUpdatePreview)
    {
        isNeedUpdateMosaic = true;
        isNeedUpdateOriginal = true;
        isNeedUpdatePreview = needUpdatePreview;
    }

    /// <summary>
    /// Used by the welcome text's button. It starts the left panel's new-image flow through the
    /// panel's static Current instance.
    /// </summary>
    private void HandleOnOpen()
    {
        Mosaic_LeftPanel.Current.OnClickNew(null);
    }

    /// <summary>
    /// Destroying the GameObject makes Unity call OnDestroy, which unsubscribes the handlers,
    /// releases the creator and deletes the scene image.
    /// </summary>
    private void HandleClose()
    {
        Debug.Log("HandleClose");
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Does nothing until a creator exists, which happens once an image has been opened and
    /// previewed. Otherwise it reports the chosen size and options for tracking and runs the import
    /// as a coroutine on this window.
    /// </summary>
    private void HandleImport()
    {
        if (m_mosaicCreator == null)
        {
            return;
        }

        if (m_lastOpenedMosaicConfig != null)
        {
            EventTrackingHelper.Instance.reportSculpture(string.Format("Mosaic. Size: {0}, {1}, type: {2}, GenerateBase: {3}, UseBaseplate: {4}", m_lastOpenedMosaicConfig.Width, m_lastOpenedMosaicConfig.Height, m_lastOpenedMosaicConfig.BrickType, m_lastOpenedMosaicConfig.GenerateABase, m_lastOpenedMosaicConfig.UseBaseplate));
        }

        StartCoroutine(HandleImportMosaic());
    }

    /// <summary>
    /// Builds the mosaic into the model. It makes sure there is a fresh or empty model, optionally
    /// lays a base in its own step, then adds the mosaic parts column by column in another step,
    /// yielding two frames per column so the progress box and viewports can redraw. On success the
    /// window is destroyed. On abort the window becomes visible again, and the parts added so far
    /// stay in the model.
    /// </summary>
    IEnumerator HandleImportMosaic()
    {
        // Alpha 0 hides the window for the import. It is restored only on abort, because success
        // destroys the window.
        this.GetComponent<UIWidget>().alpha = 0;
        isAbort = false;
        if (m_lastOpenedMosaicConfig == null)
        {
            // Without a config, a default one is made and its height is derived from the resized
            // image's aspect ratio and the default width. A 200×100 image with width W gives a
            // height of round(0.5·W).
            m_lastOpenedMosaicConfig = new MosaicConfig();
            m_lastOpenedMosaicConfig.Height = Mathf.RoundToInt(1f * m_mosaicCreator.TextureOriginalResizedImage.height / m_mosaicCreator.TextureOriginalResizedImage.width * m_lastOpenedMosaicConfig.Width);
        }
        // Pushing the config and rebuilding here keeps brickMap in step with the config even if
        // tab 1 was never opened.
        m_mosaicCreator.updateMosaic(m_lastOpenedMosaicConfig);
        m_mosaicCreator.createMosaic();

        // A new model is created unless one is loaded and its active model has zero-size bounds.
        // An existing model with non-zero bounds is left untouched, and the mosaic goes into a new
        // model.
        if (BelleMex.Instance.LoadedFile == null || BelleMex.Instance.LoadedFile.ActiveModel.Bounds.size.magnitude > 0)
        {
            BelleMex.Instance.newEmptyModel();
        }

        // Vertical offset added to every mosaic part. It grows more negative for each layer
        // stacked under the mosaic, matching the base layers placed at y -8 and -16. With a tiled
        // base and the brick type it ends at -32, which puts the mosaic parts at y -40.
        int yOffset = 0;

        // brick base
        if (m_lastOpenedMosaicConfig.GenerateABase)
        {
            // The base gets a step of its own. A new step is added only if the last step already
            // holds parts, so an empty last step is reused.
            if (BelleMex.Instance.LoadedFile.ActiveModel.LastStep.SubPrimitives.Count != 0)
            {
                BelleMexWrapper.Instance.addEmptyStep(false);
            }
            
            // The single baseplate is used only when the config asks for it and the width and
            // height match one of the fixed sizes. Otherwise the base is tiled from plates in two
            // layers, which is why that path uses twice the offset.
            if (m_lastOpenedMosaicConfig.UseBaseplate && GetPossibleToUseBasePlate() != null)
            {
                yOffset = -8;
                IEnumerator it_GeneateBaseUsingBasePlate_CO = GeneateBaseUsingBasePlate_CO();
                // Stepping the inner enumerator by hand and yielding each Current passes its frame
                // and WaitForSeconds yields on to Unity. This coroutine therefore pauses exactly
                // as the inner one asks.
                while (it_GeneateBaseUsingBasePlate_CO.MoveNext())
                {
                    yield return it_GeneateBaseUsingBasePlate_CO.Current;
                }
            }
            else
            {
                yOffset = -16;
                IEnumerator it_GeneateBase_CO = GeneateBase_CO();
                while (it_GeneateBase_CO.MoveNext())
                {
                    yield return it_GeneateBase_CO.Current;
                }
            }
        }

        // Mosaics of the brick type get a further -16 on top of any base offset.
        if (m_lastOpenedMosaicConfig.BrickType == MosaicConfig.BrickTypeT.Brick)
        {
            yOffset += -16;
        }

        // The mosaic parts also get a step of their own, again added only if the last step is
        // non-empty.
        if (BelleMex.Instance.LoadedFile.ActiveModel.LastStep.SubPrimitives.Count != 0)
        {
            BelleMexWrapper.Instance.addEmptyStep(false);
        }
        // create mosaic
        for (int i = 0; i < m_lastOpenedMosaicConfig.Width; i++)
        {
            // The progress box is created lazily inside the loop and then reused. The abort
            // handler is attached only when this code creates the box; if another box is already
            // current, no handler is attached and isAbort stays false.
            if (ProgressBox.current == null)
            {
                ProgressBox.Instance(true, true);
                ProgressBox.current.onAbort += () => { this.isAbort = true; };
            }
            if (ProgressBox.current != null)
            {
                ProgressBox.current.setProgressInfo(i, m_lastOpenedMosaicConfig.Width, "Converting...");
            }
            // Every viewport is re-fitted after each column so the growing mosaic stays in view.
            // Two frames are then yielded so the progress box and the views can redraw.
            foreach (Viewport item in ViewportsManager.Instance.ViewportList)
            {
                item.zoomToFit();
            }
            yield return null;
            yield return null;

            for (int j = 0; j < m_lastOpenedMosaicConfig.Height; j++)
            {
                // A part that spans several grid cells appears in each of them. Only its top-left
                // cell is used, and cells without a part name are skipped, so each part is added
                // once.
                BrickPixel brickPixel = m_mosaicCreator.brickMap[i, j];
                if (!brickPixel.isPartTopLeft || string.IsNullOrEmpty(brickPixel.partName))
                {
                    continue;
                }
                LDrawPart ldrawPart = new LDrawPart(brickPixel.partName);
                ldrawPart.ColorCode = brickPixel.ldrawColorCodeCIE;
                // Each grid cell is 20 units wide, +10 puts the part on the cell centre, and the
                // grid's y index runs along negative z. Example: brickPos (3, 2) with yOffset -16
                // gives the position (70, -24, -30).
                Vector3 pos = new Vector3(brickPixel.brickPos.x * 20, -8 + yOffset, -brickPixel.brickPos.y * 20) + new Vector3(10, 0, 10);
                // Rotated parts are turned 90 degrees about the vertical axis.
                ldrawPart.TransformMatrix = Matrix4x4.TRS(pos, Quaternion.Euler(0, brickPixel.IsRotated ? 90 : 0, 0), Vector3.one);

                BelleMex.Instance.addBrick(ldrawPart);
            }
            // Abort is honoured only between columns. The parts already added stay in the model,
            // and the window becomes visible again and stays open.
            if (isAbort)
            {
                this.GetComponent<UIWidget>().alpha = 1;
                if (ProgressBox.current != null)
                {
                    ProgressBox.current.Complete();
                }
                yield break;
            }
        }
        // On success the progress box is closed and the window destroyed, which runs OnDestroy.
        if (ProgressBox.current != null)
        {
            ProgressBox.current.Complete();
        }
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Adds one plate sized to the whole mosaic, coloured with its cheapest available colour. It
    /// first waits, with no time limit, for the part model to be optimized. It then polls metadata
    /// and prices once a second, up to ten tries each. If either stays missing, the spinner is
    /// hidden and the coroutine ends without adding anything.
    /// </summary>
    private IEnumerator GeneateBaseUsingBasePlate_CO()
    {
        // as we are useing the baseplate, the bricks should all be horizontal to avoid overlapping textures
        bool isRotated = m_lastOpenedMosaicConfig.Width < m_lastOpenedMosaicConfig.Height;

        // The matching part is looked up again from the mosaic size. A null result means no plate
        // fits and ends the coroutine.
        LDrawPart part = GetPossibleToUseBasePlate();
        if (part == null)
        {
            yield break;
        }

        // Colour 15 is only the starting value. The price loop below replaces it with the cheapest
        // priced colour when one is found.
        part.ColorCode = 15;
        // The rotation is set before getCenter is read further down. That centre is then
        // subtracted when the final position is computed.
        part.TransformMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, isRotated ? 90 : 0, 0), Vector3.one);

        // The spinner is shown and two frames pass so it can appear before the waiting begins.
        ProgressCircular.Show("Preparing...");
        yield return null;
        yield return null;

        while (!ModelLibrary.Instance.isModelOptimized(part.PartName))
        {
            yield return null;
        }

        // Metadata may not be loaded yet. Up to ten one-second retries follow, after which the
        // coroutine gives up.
        BLBrickMetaInfo metaInfo = BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(part.Model.PartInfo.blItemNo);
        if (metaInfo == null)
        {
            for (int cnt = 0; cnt < 10; cnt++)
            {
                yield return new WaitForSeconds(1);
                metaInfo = BLBrickMetaInfoManager.Instacne.getBrickMetaInfo(part.Model.PartInfo.blItemNo);
                if (metaInfo != null)
                {
                    break;
                }
            }
            if (metaInfo == null)
            {
                ProgressCircular.Hide();
                yield break;
            }
        }

        double lowestPrice = Double.MaxValue;
        bool isReady = true;

        // Up to ten passes are made, one second apart. A pass succeeds only if every available
        // colour has price info; a missing entry discards that pass's result and waits. Within a
        // pass the strictly lower price wins, so on a tie the colour listed first is kept.
        for (int cnt = 0; cnt < 10; cnt++)
        {
            isReady = true;
            lowestPrice = Double.MaxValue;
            foreach (BLBrickColorInfo c in metaInfo.AvailableColors)
            {
                BLBrickPriceInfo priceInfo = BLBrickMetaInfoManager.Instacne.getBLBrickPriceInfo(part.Model.PartInfo.blItemNo, c.colorId);
                if (priceInfo == null)
                {
                    isReady = false;
                    break;
                }
                if (priceInfo.getPrice(true) < lowestPrice)
                {
                    lowestPrice = priceInfo.getPrice(true);
                    part.ColorCode = ColorLibrary.Instance.GetLDrawColorCodeFromBLId(c.colorId);
                }
            }
            if (isReady)
            {
                break;
            }
            yield return new WaitForSeconds(1);
        }
        if (!isReady)
        {
            ProgressCircular.Hide();
            yield break;
        }

        // Centres the plate under the mosaic grid. For a 16×16 mosaic the grid centre is x =
        // 7.5·20 + 10 = 160 and z = -7.5·20 + 10 = -140, and the part's own centre is subtracted
        // from that. y is -8, matching the baseplate offset the import applies to the mosaic above
        // it.
        Vector3 currentCenter = part.getCenter();
        Vector3 pos = new Vector3((m_lastOpenedMosaicConfig.Width - 1) / 2f * 20 - currentCenter.x, -8, (m_lastOpenedMosaicConfig.Height - 1) / 2f * -20 - currentCenter.z) + new Vector3(10, 0, 10);
        part.TransformMatrix = Matrix4x4.TRS(pos, Quaternion.Euler(0, isRotated ? 90 : 0, 0), Vector3.one);

        // Added without the extra flag that BelleMex.addBrick takes for the mosaic parts; the same
        // false argument is used for tiled base pieces.
        BelleMexWrapper.Instance.addBrick(part, false);
        ProgressCircular.Hide();
    }

    /// <summary>
    /// Maps the mosaic dimensions, taken as (shorter side, longer side), to a single plate part.
    /// 16×32 and 32×16 therefore give the same part, and equal sides work like any other pair. Any
    /// pair not listed returns null, which makes the import tile the base instead. Each call builds
    /// a new LDrawPart.
    /// </summary>
    private LDrawPart GetPossibleToUseBasePlate()
    {
        LDrawPart part = null;
        int biggerSide = m_lastOpenedMosaicConfig.Width > m_lastOpenedMosaicConfig.Height ? m_lastOpenedMosaicConfig.Width : m_lastOpenedMosaicConfig.Height;
        int smallerSide = m_lastOpenedMosaicConfig.Width > m_lastOpenedMosaicConfig.Height ? m_lastOpenedMosaicConfig.Height : m_lastOpenedMosaicConfig.Width;
        switch (smallerSide)
        {
            case 8:
                switch (biggerSide)
                {
                    case 12:
                        part = new LDrawPart("819.dat");
                        break;
                    case 16:
                        part = new LDrawPart("3865.dat");
                        break;
                    case 24:
                        part = new LDrawPart("3497.dat");
                        break;
                    default:
                        break;
                }
                break;

            case 10:
                switch (biggerSide)
                {
                    case 16:
                        part = new LDrawPart("397.dat");
                        break;
                    default:
                        break;
                }
                break;

            case 14:
                switch (biggerSide)
                {
                    case 14:
                        part = new LDrawPart("400.dat");
                        break;

                    default:
                        break;
                }
                break;

            case 16:
                switch (biggerSide)
                {
                    case 16:
                        part = new LDrawPart("3867.dat");
                        break;
                    case 18:
                        part = new LDrawPart("184.dat");
                        break;
                    case 22:
                        part = new LDrawPart("210.dat");
                        break;
                    case 24:
                        part = new LDrawPart("3334.dat");
                        break;
                    case 32:
                        part = new LDrawPart("3857.dat");
                        break;
                    default:
                        break;
                }
                break;

            case 24:
                switch (biggerSide)
                {
                    case 24:
                        part = new LDrawPart("u1193.dat");
                        break;
                    case 32:
                        part = new LDrawPart("10b.dat");
                        break;
                    case 40:
                        part = new LDrawPart("3645.dat");
                        break;
                    default:
                        break;
                }
                break;

            case 32:
                switch (biggerSide)
                {
                    case 32:
                        part = new LDrawPart("3811.dat");
                        break;

                    default:
                        break;
                }
                break;

            case 48:
                switch (biggerSide)
                {
                    case 48:
                        part = new LDrawPart("4186.dat");
                        break;
                    default:
                        break;
                }
                break;
            case 50:
                switch (biggerSide)
                {
                    case 50:
                        part = new LDrawPart("782.dat");
                        break;
                    default:
                        break;
                }
                break;

            default:
                break;
        }
        return part;
    }

    /// <summary>
    /// Tiles a two-layer base of plates. Layer 1, the upper one, is first covered with small pieces
    /// by getPlateCombination and then merged into larger ones. Layer 0 is then built under it to
    /// bridge seams and frame the border. Each distinct BrickInfo is added once, after waiting for
    /// its part model to be optimized.
    /// </summary>
    private IEnumerator GeneateBase_CO()
    {
        // Indexed [x, layer, z]. The width and height match the mosaic grid cell for cell.
        BrickInfo[,,] brickWorld = new BrickInfo[m_lastOpenedMosaicConfig.Width, 2, m_lastOpenedMosaicConfig.Height];
        getPlateCombination(brickWorld, m_lastOpenedMosaicConfig.Width, m_lastOpenedMosaicConfig.Height);
        mergeFullFilledBrickWorld(brickWorld, 0, 0, brickWorld.GetLength(0), brickWorld.GetLength(2));
        generateBottomOfBase(brickWorld);
        // A piece occupies several cells through one shared instance. isUsed marks it after its
        // first cell so it is added only once.
        for (int i = 0; i < brickWorld.GetLength(0); i++)
        {
            for (int j = 0; j < brickWorld.GetLength(1); j++)
            {
                for (int k = 0; k < brickWorld.GetLength(2); k++)
                {
                    BrickInfo info = brickWorld[i, j, k];
                    if (info == null || info.isUsed)
                    {
                        continue;
                    }
                    info.isUsed = true;
                    LDrawPart ldrawPart = new LDrawPart(info.partName);
                    // Colour 71 is used for every tiled base piece.
                    ldrawPart.ColorCode = 71;
                    // posX and posZ are piece centres in grid cells and can be halves: a 2×2 piece
                    // at posX 0.5 lands at x = 0.5·20 + 10 = 20. Layer 0 goes to y -8 and layer 1
                    // to y -16.
                    Vector3 pos = new Vector3(info.posX * 20, j * -8 - 8, -info.posZ * 20) + new Vector3(10, 0, 10);
                    ldrawPart.TransformMatrix = Matrix4x4.TRS(pos, Quaternion.Euler(0, info.Rotation, 0), Vector3.one);
                    while (!ModelLibrary.Instance.isModelOptimized(ldrawPart.PartName))
                    {
                        yield return null;
                    }
                    BelleMexWrapper.Instance.addBrick(ldrawPart, false);
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Builds layer 0 under the finished top layer in three steps. First, 2×1 pieces are laid
    /// across each top piece's far edges to tie neighbouring pieces together. Next, 1×1 pieces fill
    /// a frame two cells wide around the border. Finally, the layer is merged into larger pieces.
    /// </summary>
    private void generateBottomOfBase(BrickInfo[,,] brickWorld)
    {
        HashSet<BrickInfo> processedInfo = new HashSet<BrickInfo>();

        for (int i = 0; i < brickWorld.GetLength(0); i++)
        {
            for (int j = 0; j < brickWorld.GetLength(2); j++)
            {
                // Each top piece is handled once, at the first cell the scan reaches, which is its
                // lowest-x, lowest-z corner. sizeI and sizeJ are its footprint in grid cells, with
                // the sizes swapped for rotated pieces.
                BrickInfo info = brickWorld[i, 1, j];
                if (processedInfo.Contains(info))
                {
                    continue;
                }
                processedInfo.Add(info);
                int sizeI = info.IsRotated ? info.SizeY : info.SizeX;
                int sizeJ = info.IsRotated ? info.SizeX : info.SizeY;
                // At the far z edge, unless it lies on the world border, each column of the piece
                // gets a 2×1 piece covering the last cell inside and the first cell outside. A
                // column is skipped if either cell is already used. Example: a 2×2 top piece at
                // (0,0) in a 10×10 world gets pieces at posZ 1.5 for x 0 and x 1.
                if (j + sizeJ != brickWorld.GetLength(2))
                {
                    for (int p = 0; p < sizeI; p++)
                    {
                        if (brickWorld[i + p, 0, j + sizeJ] != null)
                        {
                            continue;
                        }
                        if (brickWorld[i + p, 0, j + sizeJ - 1] != null)
                        {
                            continue;
                        }
                        BrickInfo newInfo = new BrickInfo("3023.dat", 2, 1);
                        newInfo.posX = i + p;
                        newInfo.posZ = j + sizeJ - 0.5f;
                        newInfo.Rotation = 90;
                        brickWorld[i + p, 0, j + sizeJ - 1] = newInfo;
                        brickWorld[i + p, 0, j + sizeJ] = newInfo;
                    }
                }
                // The same is done along the far x edge, with the pieces unrotated. Continuing the
                // example, for z 0 a piece is placed over x cells 1 and 2; for z 1, cell 1 is
                // already taken by a z-edge piece, so that spot is skipped.
                if (i + sizeI != brickWorld.GetLength(0))
                {
                    for (int p = 0; p < sizeJ; p++)
                    {
                        if (brickWorld[i + sizeI, 0, j + p] != null)
                        {
                            continue;
                        }
                        if (brickWorld[i + sizeI - 1, 0, j + p] != null)
                        {
                            continue;
                        }
                        BrickInfo newInfo = new BrickInfo("3023.dat", 2, 1);
                        newInfo.posX = i + sizeI - 0.5f;
                        newInfo.posZ = j + p;
                        brickWorld[i + sizeI - 1, 0, j + p] = newInfo;
                        brickWorld[i + sizeI, 0, j + p] = newInfo;
                    }
                }
            }
        }
        // Every empty cell within two cells of any border gets a 1×1 piece. In a 10×10 world that
        // is the ring of cells with x or z below 2 or above 7. mergeBricks then joins this layer
        // into larger pieces.
        int bottomOfBaseWorldPadding = 2;
        for (int i = 0; i < brickWorld.GetLength(0); i++)
        {
            for (int j = 0; j < brickWorld.GetLength(2); j++)
            {
                if (i < bottomOfBaseWorldPadding || i >= brickWorld.GetLength(0) - bottomOfBaseWorldPadding ||
                    j < bottomOfBaseWorldPadding || j >= brickWorld.GetLength(2) - bottomOfBaseWorldPadding)
                {
                    if (brickWorld[i, 0, j] == null)
                    {
                        BrickInfo newInfo = new BrickInfo("3024.dat", 1, 1);
                        newInfo.posX = i;
                        newInfo.posZ = j;
                        brickWorld[i, 0, j] = newInfo;
                    }
                }
            }
        }
        // generate big plate
        mergeBricks(brickWorld, 0, 0, brickWorld.GetLength(0), brickWorld.GetLength(2), 0);
    }

    /// <summary>
    /// Copies a sizeX × sizeZ block of layer y from (fromX, fromZ) to (toX, toZ), turned 180
    /// degrees with both axes reversed. The source block is merged into larger pieces first so the
    /// copy reuses them. Each distinct source piece gets exactly one new BrickInfo, kept in the
    /// dictionary, so a piece covering several cells still shares one instance in the copy.
    /// </summary>
    private void mirrorBrickWorld(BrickInfo[,,] brickWorld, int fromX, int fromZ, int toX, int toZ, int sizeX, int sizeZ, int y = 1)
    {
        mergeFullFilledBrickWorld(brickWorld, fromX, fromZ, sizeX, sizeZ, y);
        Dictionary<BrickInfo, BrickInfo> dic = new Dictionary<BrickInfo, BrickInfo>();
        {
            BrickInfo otherInfo, currentInfo;
            for (int i = 0; i < sizeX; i++)
            {
                for (int j = 0; j < sizeZ; j++)
                {
                    currentInfo = brickWorld[fromX + i, y, fromZ + j];
                    if (dic.TryGetValue(currentInfo, out otherInfo) == false)
                    {
                        otherInfo = new BrickInfo(currentInfo.partName, currentInfo.SizeX, currentInfo.SizeY);
                        otherInfo.Rotation = currentInfo.Rotation;
                        // The mirrored centre is fromX + toX + sizeX − 1 − posX. With fromX 0, toX
                        // 6 and sizeX 4, a piece centred at 0.5 over cells 0 and 1 moves to 8.5,
                        // over cells 9 and 8. The rotation is kept because turning a rectangle by
                        // 180 degrees leaves its orientation unchanged.
                        otherInfo.posX = fromX + toX + sizeX - currentInfo.posX - sizeX + sizeX - 1;
                        otherInfo.posZ = fromZ + toZ + sizeZ - currentInfo.posZ - sizeZ + sizeZ - 1;
                        dic[currentInfo] = otherInfo;
                    }
                    // Source cell i maps to destination cell sizeX − i − 1, and likewise on z.
                    brickWorld[toX + sizeX - i - 1, y, toZ + sizeZ - j - 1] = otherInfo;
                }
            }
        }
    }

    /// <summary>
    /// Tiles a width × height area into layer 1 at an offset. The area is tiled at the origin of a
    /// scratch world, its layer-1 cells are copied over the target, and each distinct piece is
    /// shifted once. The set makes sure a piece spanning many cells is moved only once.
    /// </summary>
    public void getPlateCombination(BrickInfo[,,] brickWorld, int width, int height, int fromX, int fromZ)
    {
        BrickInfo[,,] tmpWorld = new BrickInfo[width, 2, height];
        
        HashSet<BrickInfo> processedInfo = new HashSet<BrickInfo>();
        getPlateCombination(tmpWorld, width, height);
        for (int i = 0; i < tmpWorld.GetLength(0); i++)
        {
            for (int j = 0; j < tmpWorld.GetLength(2); j++)
            {
                brickWorld[i + fromX, 1, j + fromZ] = tmpWorld[i, 1, j];
                processedInfo.Add(brickWorld[i + fromX, 1, j + fromZ]);
            }
        }
        foreach (var item in processedInfo)
        {
            item.posX += fromX;
            item.posZ += fromZ;
        }
    }

    /// <summary>
    /// Covers a width × height area at the origin of layer 1 with pieces whose BrickInfo sizes are
    /// 1×1, 2×2, 3×2 and 3×3. Areas that are even by even become a grid of 2×2 pieces. When a side
    /// is odd, sides of 1 to 6 use fixed patterns or split into smaller calls. Larger areas split
    /// each odd side into two flanks around a three-cell band, tile the flanks recursively or by
    /// copying, and fill the band with 3×2 pieces around a centre piece.
    /// </summary>
    public void getPlateCombination(BrickInfo[,,] brickWorld, int width, int height)
    {
        // For an odd side, the two flanks of halfWidth − 1 cells plus the three-cell band make up
        // the whole side: 11 = 4 + 3 + 4.
        int halfWidth = width / 2;
        int halfHeight = height / 2;

        int widthMinus = halfWidth - 1;
        int heightMinus = halfHeight - 1;

        if (width % 2 == 1 || height % 2 == 1)
        {
            // A side of 1 is filled with 1×1 pieces along the other side.
            if (width == 1 || height == 1)
            {
                if (width == 1)
                {
                    for (int i = 0; i < height; i++)
                    {
                        BrickInfo info = new BrickInfo("3024.dat", 1, 1);
                        info.posX = 0;
                        info.posZ = i;
                        brickWorld[0, 1, i] = info;
                    }
                }
                else
                {
                    for (int i = 0; i < width; i++)
                    {
                        BrickInfo info = new BrickInfo("3024.dat", 1, 1);
                        info.posX = i;
                        info.posZ = 0;
                        brickWorld[i, 1, 0] = info;
                    }
                }
                return;
            }
            // A side of 2 paired with an odd other side, since even-by-even areas never enter this
            // block.
            if (width == 2 || height == 2)
            {
                if (width == 2)
                {
                    // With width 2, height 3 is a single rotated 3×2 piece, and height 5 is a 2×2
                    // square followed by one such piece. Larger heights use the band split.
                    switch (height)
                    {
                        case 3:
                            {
                                BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                                info.posX = 0.5f;
                                info.posZ = 1;
                                info.Rotation = 90;
                                for (int i = 0; i < width; i++)
                                {
                                    for (int j = 0; j < height; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                            }
                            break;
                        case 5:
                            {
                                getPlateCombination(brickWorld, 2, 2);
                                BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                                info.posX = 0.5f;
                                info.posZ = 3;
                                info.Rotation = 90;
                                for (int i = 0; i < width; i++)
                                {
                                    for (int j = 2; j < height; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                            }
                            break;
                        default:
                            // For an odd heightMinus, e.g. height 9: rows 0–3 are tiled, the band
                            // covers rows 4–6 with one rotated 3×2 piece centred at z 5, and rows
                            // 7–8 are tiled at an offset.
                            if (heightMinus % 2 == 1)
                            {
                                getPlateCombination(brickWorld, width, heightMinus + 1);
                                getPlateCombination(brickWorld, width, heightMinus - 1, 0, heightMinus + 4);
                                {
                                    {
                                        BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                                        info.posX = 0.5f;
                                        info.posZ = halfHeight + 1;
                                        info.Rotation = 90;
                                        for (int i = 0; i < width; i++)
                                        {
                                            for (int j = heightMinus + 1; j <= halfHeight + 2; j++)
                                            {
                                                brickWorld[i, 1, j] = info;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // For an even heightMinus, e.g. height 7: rows 0–1 are tiled and
                                // copied to rows 5–6, and the band covers rows 2–4, centred at z
                                // 3.
                                getPlateCombination(brickWorld, width, heightMinus);
                                mirrorBrickWorld(brickWorld, 0, 0, 0, halfHeight + 2, width, heightMinus);
                                {
                                    BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                                    info.posX = 0.5f;
                                    info.posZ = halfHeight;
                                    info.Rotation = 90;

                                    for (int i = 0; i < width; i++)
                                    {
                                        for (int j = heightMinus; j <= halfHeight + 1; j++)
                                        {
                                            brickWorld[i, 1, j] = info;
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // Height 2 follows the width-2 cases with the axes swapped and the 3×2 pieces
                    // unrotated.
                    switch (width)
                    {
                        case 3:
                            {
                                BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                                info.posX = 1;
                                info.posZ = 0.5f;
                                for (int i = 0; i < width; i++)
                                {
                                    for (int j = 0; j < height; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                            }
                            break;
                        case 5:
                            {
                                getPlateCombination(brickWorld, 2, 2);
                                BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                                info.posX = 3;
                                info.posZ = 0.5f;
                                for (int i = 2; i < width; i++)
                                {
                                    for (int j = 0; j < height; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                            }
                            break;
                        default:
                            if (widthMinus % 2 == 1)
                            {
                                getPlateCombination(brickWorld, widthMinus + 1, height);
                                getPlateCombination(brickWorld, widthMinus - 1, height, widthMinus + 4, 0);
                                {
                                    {
                                        BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                                        info.posX = halfWidth + 1;
                                        info.posZ = 0.5f;

                                        for (int i = widthMinus + 1; i <= halfWidth + 2; i++)
                                        {
                                            for (int j = 0; j < height; j++)
                                            {
                                                brickWorld[i, 1, j] = info;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                getPlateCombination(brickWorld, widthMinus, height);
                                mirrorBrickWorld(brickWorld, 0, 0, halfWidth + 2, 0, widthMinus, height);
                                {
                                    BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                                    info.posX = halfWidth;
                                    info.posZ = 0.5f;
                                    for (int i = widthMinus; i <= halfWidth + 1; i++)
                                    {
                                        for (int j = 0; j < height; j++)
                                        {
                                            brickWorld[i, 1, j] = info;
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
                return;
            }
            // A side of 3; sides of 1 and 2 have already been handled above.
            if (width == 3 || height == 3)
            {
                if (width == 3)
                {
                    switch (height)
                    {
                        case 2:
                            {
                                BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                                info.posX = 1;
                                info.posZ = 0.5f;
                                for (int i = 0; i < width; i++)
                                {
                                    for (int j = 0; j < height; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                            }
                            break;
                        case 3:
                            {
                                // A 3×3 area is a single 3×3 piece.
                                BrickInfo info = new BrickInfo("11212.dat", 3, 3);
                                info.posX = 1;
                                info.posZ = 1;
                                for (int i = 0; i < width; i++)
                                {
                                    for (int j = 0; j < height; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                            }
                            break;
                        case 4:
                            {
                                BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                                info.posX = 1;
                                info.posZ = 0.5f;
                                for (int i = 0; i < width; i++)
                                {
                                    for (int j = 0; j < 2; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                                info = new BrickInfo("3021.dat", 3, 2);
                                info.posX = 1;
                                info.posZ = 2.5f;
                                for (int i = 0; i < width; i++)
                                {
                                    for (int j = 2; j < 4; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                            }
                            break;
                        case 5:
                            {
                                BrickInfo info = new BrickInfo("11212.dat", 3, 3);
                                info.posX = 1;
                                info.posZ = 1;
                                for (int i = 0; i < width; i++)
                                {
                                    for (int j = 0; j < 3; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                                info = new BrickInfo("3021.dat", 3, 2);
                                info.posX = 1;
                                info.posZ = 3.5f;
                                for (int i = 0; i < width; i++)
                                {
                                    for (int j = 3; j < 5; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                            }
                            break;
                        case 6:
                            {
                                BrickInfo info = new BrickInfo("11212.dat", 3, 3);
                                info.posX = 1;
                                info.posZ = 1;
                                for (int i = 0; i < width; i++)
                                {
                                    for (int j = 0; j < 3; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                                info = new BrickInfo("11212.dat", 3, 3);
                                info.posX = 1;
                                info.posZ = 4;
                                for (int i = 0; i < width; i++)
                                {
                                    for (int j = 3; j < 6; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                            }
                            break;
                        default:
                            // For larger heights, odd ones use the band split with a 3×3 centre
                            // piece: height 9 tiles rows 0–3 and 7–8 and puts the 3×3 piece over
                            // rows 4–6. Even ones tile the first half and copy it, turned, into
                            // the second: height 8 becomes two 3×4 halves.
                            if (height % 2 == 1)
                            {
                                if (heightMinus % 2 == 1)
                                {
                                    getPlateCombination(brickWorld, width, heightMinus + 1);
                                    getPlateCombination(brickWorld, width, heightMinus - 1, 0, heightMinus + 4);
                                    {
                                        BrickInfo info = new BrickInfo("11212.dat", 3, 3);
                                        info.posX = halfWidth;
                                        info.posZ = halfHeight + 1;
                                        for (int i = 0; i < width; i++)
                                        {
                                            for (int j = heightMinus + 1; j <= halfHeight + 2; j++)
                                            {
                                                brickWorld[i, 1, j] = info;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    getPlateCombination(brickWorld, width, heightMinus);
                                    mirrorBrickWorld(brickWorld, 0, 0, 0, halfHeight + 2, width, heightMinus);
                                    {
                                        BrickInfo info = new BrickInfo("11212.dat", 3, 3);
                                        info.posX = halfWidth;
                                        info.posZ = halfHeight;
                                        for (int i = 0; i < width; i++)
                                        {
                                            for (int j = heightMinus; j <= halfHeight + 1; j++)
                                            {
                                                brickWorld[i, 1, j] = info;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                getPlateCombination(brickWorld, width, halfHeight);
                                mirrorBrickWorld(brickWorld, 0, 0, 0, halfHeight, width, halfHeight);
                            }
                            break;
                    }
                }
                else
                {
                    // Height 3 follows the width-3 cases with the axes swapped.
                    switch (width)
                    {
                        case 2:
                            {
                                BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                                info.posX = 1;
                                info.posZ = 0.5f;
                                info.Rotation = 90;
                                for (int i = 0; i < width; i++)
                                {
                                    for (int j = 0; j < height; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                            }
                            break;
                        case 3:
                            {
                                BrickInfo info = new BrickInfo("11212.dat", 3, 3);
                                info.posX = 1;
                                info.posZ = 1;
                                for (int i = 0; i < width; i++)
                                {
                                    for (int j = 0; j < height; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                            }
                            break;
                        case 4:
                            {
                                BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                                info.posX = 0.5f;
                                info.posZ = 1;
                                info.Rotation = 90;
                                for (int i = 0; i < 2; i++)
                                {
                                    for (int j = 0; j < height; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                                info = new BrickInfo("3021.dat", 3, 2);
                                info.Rotation = 90;
                                info.posX = 2.5f;
                                info.posZ = 1;
                                for (int i = 2; i < 4; i++)
                                {
                                    for (int j = 0; j < height; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                            }
                            break;
                        case 5:
                            {
                                BrickInfo info = new BrickInfo("11212.dat", 3, 3);
                                info.posX = 1;
                                info.posZ = 1;
                                for (int i = 0; i < 3; i++)
                                {
                                    for (int j = 0; j < height; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                                info = new BrickInfo("3021.dat", 3, 2);
                                info.posX = 3.5f;
                                info.posZ = 1;
                                info.Rotation = 90;
                                for (int i = 3; i < 5; i++)
                                {
                                    for (int j = 0; j < height; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }

                            }
                            break;
                        case 6:
                            {
                                BrickInfo info = new BrickInfo("11212.dat", 3, 3);
                                info.posX = 1;
                                info.posZ = 1;
                                for (int i = 0; i < 3; i++)
                                {
                                    for (int j = 0; j < height; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                                info = new BrickInfo("11212.dat", 3, 3);
                                info.posX = 4;
                                info.posZ = 1;
                                for (int i = 3; i < width; i++)
                                {
                                    for (int j = 0; j < height; j++)
                                    {
                                        brickWorld[i, 1, j] = info;
                                    }
                                }
                            }
                            break;
                        default:
                            if (width % 2 == 1)
                            {
                                if (widthMinus % 2 == 1)
                                {
                                    getPlateCombination(brickWorld, widthMinus + 1, height);
                                    getPlateCombination(brickWorld, widthMinus - 1, height, widthMinus + 4, 0);
                                    {
                                        BrickInfo info = new BrickInfo("11212.dat", 3, 3);
                                        info.posX = halfWidth + 1;
                                        info.posZ = halfHeight;
                                        for (int i = widthMinus + 1; i <= halfWidth + 2; i++)
                                        {
                                            for (int j = 0; j < height; j++)
                                            {
                                                brickWorld[i, 1, j] = info;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    getPlateCombination(brickWorld, widthMinus, height);
                                    mirrorBrickWorld(brickWorld, 0, 0, halfWidth + 2, 0, widthMinus, height);
                                    {
                                        BrickInfo info = new BrickInfo("11212.dat", 3, 3);
                                        info.posX = halfWidth;
                                        info.posZ = halfHeight;
                                        for (int i = widthMinus; i <= halfWidth + 1; i++)
                                        {
                                            for (int j = 0; j < height; j++)
                                            {
                                                brickWorld[i, 1, j] = info;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                getPlateCombination(brickWorld, halfWidth, height);
                                mirrorBrickWorld(brickWorld, 0, 0, halfWidth, 0, halfWidth, height);
                            }
                            break;
                    }
                }
                return;
            }
            // A side of 4; the other side is odd and at least 5 here.
            if (width == 4 || height == 4)
            {
                if (width == 4)
                {
                    switch (height)
                    {
                        // Height 5 splits into two 2×5 columns, the second a turned copy of the
                        // first.
                        case 5:
                            getPlateCombination(brickWorld, 2, height);
                            mirrorBrickWorld(brickWorld, 0, 0, 2, 0, 2, height);
                            break;

                        default:
                            // Odd heights of 7 or more put two rotated 3×2 pieces side by side in
                            // the band. For height 7, rows 0–1 are tiled and copied to rows 5–6,
                            // and rows 2–4 hold pieces centred at x 0.5 and x 2.5.
                            if (heightMinus % 2 == 1)
                            {
                                getPlateCombination(brickWorld, width, heightMinus + 1);
                                getPlateCombination(brickWorld, width, heightMinus - 1, 0, heightMinus + 4);
                                for (int k = 0; k < 2; k++)
                                {
                                    BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                                    info.posX = 0.5f + k * 2;
                                    info.posZ = halfHeight + 1;
                                    info.Rotation = 90;

                                    for (int i = k * 2; i <= k * 2 + 1; i++)
                                    {
                                        for (int j = heightMinus + 1; j <= halfHeight + 2; j++)
                                        {
                                            brickWorld[i, 1, j] = info;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                getPlateCombination(brickWorld, width, heightMinus);
                                mirrorBrickWorld(brickWorld, 0, 0, 0, halfHeight + 2, width, heightMinus);
                                for (int k = 0; k < 2; k++)
                                {
                                    BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                                    info.posX = 0.5f + k * 2;
                                    info.posZ = halfHeight;
                                    info.Rotation = 90;

                                    for (int i = k * 2; i <= k * 2 + 1; i++)
                                    {
                                        for (int j = heightMinus; j <= halfHeight + 1; j++)
                                        {
                                            brickWorld[i, 1, j] = info;
                                        }
                                    }
                                }
                            }
                            break;

                    }
                }
                else
                {
                    // Height 4 follows these cases with the axes swapped.
                    switch (width)
                    {
                        case 5:
                            getPlateCombination(brickWorld, width, 2);
                            mirrorBrickWorld(brickWorld, 0, 0, 0, 2, width, 2);
                            break;
                        default:
                            if (widthMinus % 2 == 1)
                            {
                                getPlateCombination(brickWorld, widthMinus + 1, height);
                                getPlateCombination(brickWorld, widthMinus - 1, height, widthMinus + 4, 0);
                                for (int k = 0; k < 2; k++)
                                {
                                    BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                                    info.posX = halfWidth + 1;
                                    info.posZ = 0.5f + k * 2;

                                    for (int i = widthMinus + 1; i <= halfWidth + 2; i++)
                                    {
                                        for (int j = k * 2; j <= k * 2 + 1; j++)
                                        {
                                            brickWorld[i, 1, j] = info;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                getPlateCombination(brickWorld, widthMinus, height);
                                mirrorBrickWorld(brickWorld, 0, 0, halfWidth + 2, 0, widthMinus, height);
                                for (int k = 0; k < 2; k++)
                                {
                                    BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                                    info.posX = halfWidth;
                                    info.posZ = 0.5f + k * 2;

                                    for (int i = widthMinus; i <= halfWidth + 1; i++)
                                    {
                                        for (int j = k * 2; j <= k * 2 + 1; j++)
                                        {
                                            brickWorld[i, 1, j] = info;
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
                return;
            }
            // A side of 5 splits into a 2-wide strip and a 3-wide strip, each tiled by its own
            // call.
            if (width == 5 || height == 5)
            {
                if (width == 5)
                {
                    getPlateCombination(brickWorld, 2, height);
                    getPlateCombination(brickWorld, 3, height, 2, 0);
                }
                else
                {
                    getPlateCombination(brickWorld, width, 2);
                    getPlateCombination(brickWorld, width, 3, 0, 2);
                }
                return;
            }
            // A side of 6, with the other side odd and at least 7, splits into a 4-wide strip and
            // a 2-wide strip.
            if (width == 6 || height == 6)
            {
                if (width == 6)
                {
                    getPlateCombination(brickWorld, 4, height);
                    getPlateCombination(brickWorld, 2, height, 4, 0);
                }
                else
                {
                    getPlateCombination(brickWorld, width, 4);
                    getPlateCombination(brickWorld, width, 2, 0, 4);
                }
                return;
            }

        }
        // When both sides are odd and at least 7, the area gets four corner blocks, a 3×3 piece
        // where the two bands cross, and 3×2 pieces along the band arms.
        if (height % 2 == 1 && width % 2 == 1)
        {
            // extraX and extraZ shift a band by one cell when halfWidth − 1 (or halfHeight − 1) is
            // odd, making the first flank one cell larger and the second one cell smaller.
            // Example, width 13: halfWidth is 6 and widthMinus 5 is odd, so columns 0–5 form one
            // flank, 6–8 the band and 9–12 the other flank.
            int extraX = 0, extraZ = 0;
            if (widthMinus % 2 == 1) { extraX = 1; }
            if (heightMinus % 2 == 1) { extraZ = 1; }
            getPlateCombination(brickWorld, widthMinus + extraX, heightMinus + extraZ);
            // With no shift, all four corners have the same size and the origin block is copied
            // into the other three. With a shift on one axis, the matching pair is tiled once and
            // copied. With shifts on both axes, every corner is tiled separately.
            if (extraX == 0 && extraZ == 0)
            {
                mirrorBrickWorld(brickWorld, 0, 0, widthMinus + 3, 0, widthMinus - extraX, heightMinus - extraZ);
                mirrorBrickWorld(brickWorld, 0, 0, 0, heightMinus + 3, widthMinus - extraX, heightMinus - extraZ);
                mirrorBrickWorld(brickWorld, 0, 0, widthMinus + 3, heightMinus + 3, widthMinus - extraX, heightMinus - extraZ);
            }
            else if (extraX == 1 && extraZ == 0)
            {
                mirrorBrickWorld(brickWorld, 0, 0, 0, heightMinus + 3, widthMinus + extraX, heightMinus);
                getPlateCombination(brickWorld, widthMinus - extraX, heightMinus, widthMinus + extraX + 3, 0);
                mirrorBrickWorld(brickWorld, widthMinus + extraX + 3, 0, widthMinus + 3 + extraX, heightMinus + 3, widthMinus - extraX, heightMinus);
            }
            else if (extraX == 0 && extraZ == 1)
            {
                mirrorBrickWorld(brickWorld, 0, 0, widthMinus + 3, 0, widthMinus, heightMinus + extraZ);
                getPlateCombination(brickWorld, widthMinus, heightMinus - extraZ, 0, heightMinus + extraZ + 3);
                mirrorBrickWorld(brickWorld, 0, heightMinus + extraZ + 3, widthMinus + 3, heightMinus + extraZ + 3, widthMinus, heightMinus - extraZ);
            }
            else if (extraX == 1 && extraZ == 1)
            {
                getPlateCombination(brickWorld, widthMinus - extraX, heightMinus + extraZ, widthMinus + extraX + 3, 0);
                getPlateCombination(brickWorld, widthMinus + extraX, heightMinus - extraZ, 0, heightMinus + extraZ + 3);
                getPlateCombination(brickWorld, widthMinus - extraX, heightMinus - extraZ, widthMinus + extraX + 3, heightMinus + extraZ + 3);
            }
            {
                // The centre piece fills the crossing of both bands. For width 13 and height 11 it
                // covers columns 6–8 and rows 4–6 and is centred at (7, 5).
                BrickInfo info = new BrickInfo("11212.dat", 3, 3);
                info.posX = halfWidth + extraX;
                info.posZ = halfHeight + extraZ;
                for (int i = widthMinus + extraX; i <= halfWidth + 1 + extraX; i++)
                {
                    for (int j = heightMinus + extraZ; j <= halfHeight + 1 + extraZ; j++)
                    {
                        brickWorld[i, 1, j] = info;
                    }
                }
            }

            // The four loops fill the band arms with 3×2 pieces lying two cells along the arm and
            // three across it. The left and right arms use rotated pieces; the upper and lower
            // arms do not. Every flank length is even, so flank / 2 pieces cover it.
            for (int i = 0; i < (widthMinus + extraX) / 2; i++)
            {
                BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                info.Rotation = 90;

                info.posX = 0.5f + i * 2;
                info.posZ = halfHeight + extraZ;

                for (int j = i * 2; j <= i * 2 + 1; j++)
                {
                    for (int k = heightMinus + extraZ; k <= halfHeight + 1 + extraZ; k++)
                    {
                        brickWorld[j, 1, k] = info;
                    }
                }
            }
            for (int i = 0; i < (widthMinus - extraX) / 2; i++)
            {
                BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                info.Rotation = 90;

                info.posX = 0.5f + i * 2 + widthMinus + extraX + 3;
                info.posZ = halfHeight + extraZ;

                for (int j = i * 2; j <= i * 2 + 1; j++)
                {
                    for (int k = heightMinus + extraZ; k <= halfHeight + 1 + extraZ; k++)
                    {
                        brickWorld[j + widthMinus + extraX + 3, 1, k] = info;
                    }
                }
            }

            for (int i = 0; i < (heightMinus + extraZ) / 2; i++)
            {
                BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                info.posX = halfWidth + extraX;
                info.posZ = 0.5f + i * 2;

                for (int j = widthMinus + extraX; j <= halfWidth + 1 + extraX; j++)
                {
                    for (int k = i * 2; k <= i * 2 + 1; k++)
                    {
                        brickWorld[j, 1, k] = info;
                    }
                }
            }

            for (int i = 0; i < (heightMinus - extraZ) / 2; i++)
            {
                BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                info.posX = halfWidth + extraX;
                info.posZ = 0.5f + i * 2 + heightMinus + extraZ + 3;

                for (int j = widthMinus + extraX; j <= halfWidth + 1 + extraX; j++)
                {
                    for (int k = i * 2; k <= i * 2 + 1; k++)
                    {
                        brickWorld[j, 1, k + heightMinus + extraZ + 3] = info;
                    }
                }
            }
        }
        else if (height % 2 == 1)
        {
            int extraX = 0, extraZ = 0;
            if (widthMinus % 2 == 1) { extraX = 1; }
            if (heightMinus % 2 == 1) { extraZ = 1; }
            getPlateCombination(brickWorld, halfWidth + extraX, heightMinus + extraZ);
            if (extraX == 0 && extraZ == 0)
            {
                mirrorBrickWorld(brickWorld, 0, 0, halfWidth, 0, halfWidth, heightMinus);
                mirrorBrickWorld(brickWorld, 0, 0, 0, heightMinus + 3, halfWidth, heightMinus);
                mirrorBrickWorld(brickWorld, 0, 0, halfWidth, heightMinus + 3, halfWidth, heightMinus);
            }
            else if (extraX == 1 && extraZ == 0)
            {
                mirrorBrickWorld(brickWorld, 0, 0, 0, heightMinus + 3, halfWidth + extraX, heightMinus);
                getPlateCombination(brickWorld, halfWidth - extraX, heightMinus, halfWidth + extraX, 0);
                mirrorBrickWorld(brickWorld, halfWidth + extraX, 0, halfWidth + extraX, heightMinus + 3, halfWidth - extraX, heightMinus);
            }
            else if (extraX == 0 && extraZ == 1)
            {
                mirrorBrickWorld(brickWorld, 0, 0, halfWidth, 0, halfWidth, heightMinus + extraZ);
                getPlateCombination(brickWorld, halfWidth, heightMinus - extraZ, 0, heightMinus + extraZ + 3);
                mirrorBrickWorld(brickWorld, 0, heightMinus + extraZ + 3, halfWidth, heightMinus + extraZ + 3, halfWidth, heightMinus - extraZ);
            }
            else if (extraX == 1 && extraZ == 1)
            {
                getPlateCombination(brickWorld, halfWidth - extraX, heightMinus + extraZ, halfWidth + extraX, 0);
                getPlateCombination(brickWorld, halfWidth + extraX, heightMinus - extraZ, 0, heightMinus + extraZ + 3);
                getPlateCombination(brickWorld, halfWidth - extraX, heightMinus - extraZ, halfWidth + extraX, heightMinus + extraZ + 3);
            }
            {
                BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                info.posX = halfWidth + extraX - 0.5f;
                info.posZ = halfHeight + extraZ;
                info.Rotation = 90;

                for (int i = widthMinus + extraX; i <= halfWidth + extraX; i++)
                {
                    for (int j = heightMinus + extraZ; j <= halfHeight + 1 + extraZ; j++)
                    {
                        brickWorld[i, 1, j] = info;
                    }
                }
                for (int i = 0; i < (widthMinus + extraX) / 2; i++)
                {
                    info = new BrickInfo("3021.dat", 3, 2);
                    info.Rotation = 90;

                    info.posX = 0.5f + i * 2;
                    info.posZ = halfHeight + extraZ;

                    for (int j = i * 2; j <= i * 2 + 1; j++)
                    {
                        for (int k = heightMinus + extraZ; k <= halfHeight + 1 + extraZ; k++)
                        {
                            brickWorld[j, 1, k] = info;
                        }
                    }
                }
                for (int i = 0; i < (widthMinus - extraX) / 2; i++)
                {
                    info = new BrickInfo("3021.dat", 3, 2);
                    info.Rotation = 90;

                    info.posX = 0.5f + i * 2 + widthMinus + extraX + 2;
                    info.posZ = halfHeight + extraZ;

                    for (int j = i * 2; j <= i * 2 + 1; j++)
                    {
                        for (int k = heightMinus + extraZ; k <= halfHeight + 1 + extraZ; k++)
                        {
                            brickWorld[j + widthMinus + extraX + 2, 1, k] = info;
                        }
                    }
                }
            }
        }
        else if (width % 2 == 1)
        {
            int extraX = 0, extraZ = 0;
            if (widthMinus % 2 == 1) { extraX = 1; }
            if (heightMinus % 2 == 1) { extraZ = 1; }
            getPlateCombination(brickWorld, widthMinus + extraX, halfHeight + extraZ);
            if (extraX == 0 && extraZ == 0)
            {
                mirrorBrickWorld(brickWorld, 0, 0, widthMinus + 3, 0, widthMinus, halfHeight);
                mirrorBrickWorld(brickWorld, 0, 0, 0, halfHeight, widthMinus, halfHeight);
                mirrorBrickWorld(brickWorld, 0, 0, widthMinus + 3, halfHeight, widthMinus, halfHeight);
            }
            else if (extraX == 1 && extraZ == 0)
            {
                getPlateCombination(brickWorld, widthMinus - extraX, halfHeight, widthMinus + 3 + extraX, 0);
                mirrorBrickWorld(brickWorld, 0, 0, 0, halfHeight, widthMinus + extraX, halfHeight);
                mirrorBrickWorld(brickWorld, widthMinus + 3 + extraX, 0, widthMinus + 3 + extraX, halfHeight, widthMinus - extraX, halfHeight);
            }
            else if (extraX == 0 && extraZ == 1)
            {
                mirrorBrickWorld(brickWorld, 0, 0, widthMinus + 3, 0, widthMinus, halfHeight + extraZ);
                getPlateCombination(brickWorld, widthMinus, halfHeight - extraZ, 0, halfHeight + extraZ);
                mirrorBrickWorld(brickWorld, 0, halfHeight + extraZ, widthMinus + 3, halfHeight + extraZ, widthMinus, halfHeight - extraZ);
            }
            else if (extraX == 1 && extraZ == 1)
            {
                getPlateCombination(brickWorld, widthMinus - extraZ, halfHeight + extraZ, widthMinus + 3 + extraX, 0);
                getPlateCombination(brickWorld, widthMinus + extraX, halfHeight - extraZ, 0, halfHeight + extraZ);
                getPlateCombination(brickWorld, widthMinus - extraX, halfHeight - extraZ, widthMinus + 3 + extraX, halfHeight + extraZ);
            }
            {
                BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                info.posX = halfWidth + extraX;
                info.posZ = halfHeight + extraZ - 0.5f;

                for (int i = widthMinus + extraX; i <= halfWidth + 1 + extraX; i++)
                {
                    for (int j = heightMinus + extraZ; j <= halfHeight + extraZ; j++)
                    {
                        brickWorld[i, 1, j] = info;
                    }
                }
            }

            for (int i = 0; i < (heightMinus + extraZ) / 2; i++)
            {
                BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                info.posX = halfWidth + extraX;
                info.posZ = 0.5f + i * 2;

                for (int j = widthMinus + extraX; j <= halfWidth + 1 + extraX; j++)
                {
                    for (int k = i * 2; k <= i * 2 + 1; k++)
                    {
                        brickWorld[j, 1, k] = info;
                    }
                }
            }

            for (int i = 0; i < (heightMinus - extraZ) / 2; i++)
            {
                BrickInfo info = new BrickInfo("3021.dat", 3, 2);
                info.posX = halfWidth + extraX;
                info.posZ = 0.5f + i * 2 + heightMinus + extraZ + 2;

                for (int j = widthMinus + extraX; j <= halfWidth + 1 + extraX; j++)
                {
                    for (int k = i * 2; k <= i * 2 + 1; k++)
                    {
                        brickWorld[j, 1, k + heightMinus + extraZ + 2] = info;
                    }
                }
            }
        }
        else
        {
            // When both sides are even, the area becomes a grid of 2×2 pieces centred on half
            // cells. A 4×4 area gives four pieces centred at (0.5, 0.5), (0.5, 2.5), (2.5, 0.5)
            // and (2.5, 2.5).
            for (int x = 0; x < halfWidth; x++)
            {
                for (int z = 0; z < halfHeight; z++)
                {
                    BrickInfo info = new BrickInfo("3022.dat", 2, 2);
                    info.posX = 0.5f + x * 2;
                    info.posZ = 0.5f + z * 2;
                    for (int i = x * 2; i <= x * 2 + 1; i++)
                    {
                        for (int j = z * 2; j <= z * 2 + 1; j++)
                        {
                            brickWorld[i, 1, j] = info;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Greedily replaces groups of small pieces in a fully covered region with larger ones. Cells
    /// are scanned x-major. For each piece not yet seen, candidate sizes are tried from largest
    /// down, in both orientations, as a rectangle anchored at the current cell. A candidate is
    /// taken only if it fits inside the region and no piece crosses its edges.
    /// </summary>
    private void mergeFullFilledBrickWorld(BrickInfo[,,] brickWorld, int fromX, int fromZ, int sizeX, int sizeZ, int y = 1)
    {
        HashSet<BrickInfo> processedInfo = new HashSet<BrickInfo>();
        int toX = fromX + sizeX;
        int toZ = fromZ + sizeZ;

        // The list order sets priority, and the first size that fits wins. A 16×16 area of 2×2
        // pieces therefore becomes four 8×8 pieces.
        List<KeyValuePair<int, int>> mergeGuardList = new List<KeyValuePair<int, int>>();
        mergeGuardList.Add(new KeyValuePair<int, int>(8, 8));
        mergeGuardList.Add(new KeyValuePair<int, int>(6, 6));

        mergeGuardList.Add(new KeyValuePair<int, int>(12, 4));
        mergeGuardList.Add(new KeyValuePair<int, int>(10, 4));
        mergeGuardList.Add(new KeyValuePair<int, int>(8, 4));
        mergeGuardList.Add(new KeyValuePair<int, int>(6, 4));

        mergeGuardList.Add(new KeyValuePair<int, int>(10, 2));
        mergeGuardList.Add(new KeyValuePair<int, int>(8, 2));
        mergeGuardList.Add(new KeyValuePair<int, int>(6, 2));
        mergeGuardList.Add(new KeyValuePair<int, int>(4, 2));


        for (int i = fromX; i < toX; i++)
        {
            for (int j = fromZ; j < toZ; j++)
            {
                BrickInfo mainInfo = brickWorld[i, y, j];
                if (processedInfo.Contains(mainInfo))
                {
                    continue;
                }
                processedInfo.Add(mainInfo);
                foreach (var item in mergeGuardList)
                {
                    bool merge = true;
                    int sizeI = item.Key, sizeJ = item.Value;

                    merge = false;
                    // Edge test: along each side, the cell just inside and the cell just outside
                    // must hold different BrickInfo instances. The same instance on both means a
                    // piece straddles that side and would be cut. A side is checked only when a
                    // cell lies beyond it.
                    if (i + sizeI <= toX && j + sizeJ <= toZ)
                    {
                        merge = true;
                        if (i != 0)
                        {
                            for (int x = 0; x < sizeJ; x++)
                            {
                                if (brickWorld[i - 1, 1, j + x] == brickWorld[i, 1, j + x])
                                {
                                    merge = false;
                                    break;
                                }
                            }
                        }
                        if (merge && i + sizeI + 1 <= toX)
                        {
                            for (int x = 0; x < sizeJ; x++)
                            {
                                if (brickWorld[i + sizeI - 1, 1, j + x] == brickWorld[i + sizeI, 1, j + x])
                                {
                                    merge = false;
                                    break;
                                }
                            }
                        }
                        if (merge && j + sizeJ + 1 <= toZ)
                        {
                            for (int x = 0; x < sizeI; x++)
                            {
                                if (brickWorld[i + x, 1, j + sizeJ - 1] == brickWorld[i + x, 1, j + sizeJ])
                                {
                                    merge = false;
                                    break;
                                }
                            }
                        }
                        if (merge && j != 0)
                        {
                            for (int x = 0; x < sizeI; x++)
                            {
                                if (brickWorld[i + x, 1, j - 1] == brickWorld[i + x, 1, j])
                                {
                                    merge = false;
                                    break;
                                }
                            }
                        }
                    }

                    // On success the rectangle is overwritten with one new piece and no smaller
                    // size is tried.
                    if (merge)
                    {
                        mergeBricksInto(brickWorld, i, j, sizeI, sizeJ, false, y);
                        processedInfo.Add(brickWorld[i, y, j]);
                        break;
                    }

                    // Square sizes have no second orientation.
                    if (item.Key == item.Value)
                    {
                        continue;
                    }
                    // The second attempt swaps the sides and, if it succeeds, merges into a
                    // rotated piece.
                    sizeI = item.Value;
                    sizeJ = item.Key;

                    merge = false;
                    if (i + sizeI <= toX && j + sizeJ <= toZ)
                    {
                        merge = true;
                        if (i != 0)
                        {
                            for (int x = 0; x < sizeJ; x++)
                            {
                                if (brickWorld[i - 1, 1, j + x] == brickWorld[i, 1, j + x])
                                {
                                    merge = false;
                                    break;
                                }
                            }
                        }
                        if (merge && i + sizeI + 1 <= toX)
                        {
                            for (int x = 0; x < sizeJ; x++)
                            {
                                if (brickWorld[i + sizeI - 1, 1, j + x] == brickWorld[i + sizeI, 1, j + x])
                                {
                                    merge = false;
                                    break;
                                }
                            }
                        }
                        if (merge && j != 0)
                        {
                            for (int x = 0; x < sizeI; x++)
                            {
                                if (brickWorld[i + x, 1, j - 1] == brickWorld[i + x, 1, j])
                                {
                                    merge = false;
                                    break;
                                }
                            }
                        }
                        if (merge && j + sizeJ + 1 <= toZ)
                        {
                            for (int x = 0; x < sizeI; x++)
                            {
                                if (brickWorld[i + x, 1, j + sizeJ - 1] == brickWorld[i + x, 1, j + sizeJ])
                                {
                                    merge = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (merge)
                    {
                        mergeBricksInto(brickWorld, i, j, sizeI, sizeJ, true, y);
                        processedInfo.Add(brickWorld[i, y, j]);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The same greedy merge as mergeFullFilledBrickWorld, but for a sparse layer. Cells are
    /// scanned z-major, and the size list adds 3×3, 2×2, 3×2 and strips one cell wide. A candidate
    /// is also refused if any cell inside it is empty.
    /// </summary>
    private void mergeBricks(BrickInfo[,,] brickWorld, int fromX, int fromZ, int sizeX, int sizeZ, int y = 1)
    {
        HashSet<BrickInfo> processedInfo = new HashSet<BrickInfo>();
        int toX = fromX + sizeX;
        int toZ = fromZ + sizeZ;

        List<KeyValuePair<int, int>> mergeGuardList = new List<KeyValuePair<int, int>>();
        mergeGuardList.Add(new KeyValuePair<int, int>(8, 8));
        mergeGuardList.Add(new KeyValuePair<int, int>(6, 6));

        mergeGuardList.Add(new KeyValuePair<int, int>(12, 4));
        mergeGuardList.Add(new KeyValuePair<int, int>(10, 4));
        mergeGuardList.Add(new KeyValuePair<int, int>(8, 4));
        mergeGuardList.Add(new KeyValuePair<int, int>(6, 4));

        mergeGuardList.Add(new KeyValuePair<int, int>(10, 2));
        mergeGuardList.Add(new KeyValuePair<int, int>(3, 3));
        mergeGuardList.Add(new KeyValuePair<int, int>(8, 2));
        mergeGuardList.Add(new KeyValuePair<int, int>(6, 2));
        mergeGuardList.Add(new KeyValuePair<int, int>(4, 2));
        mergeGuardList.Add(new KeyValuePair<int, int>(2, 2));
        mergeGuardList.Add(new KeyValuePair<int, int>(3, 2));

        mergeGuardList.Add(new KeyValuePair<int, int>(12, 1));
        mergeGuardList.Add(new KeyValuePair<int, int>(10, 1));
        mergeGuardList.Add(new KeyValuePair<int, int>(8, 1));
        mergeGuardList.Add(new KeyValuePair<int, int>(6, 1));
        mergeGuardList.Add(new KeyValuePair<int, int>(4, 1));
        mergeGuardList.Add(new KeyValuePair<int, int>(3, 1));
        mergeGuardList.Add(new KeyValuePair<int, int>(2, 1));


        for (int j = fromZ; j < toZ; j++)
        {
            for (int i = fromX; i < toX; i++)
            {
                BrickInfo mainInfo = brickWorld[i, y, j];
                if (processedInfo.Contains(mainInfo))
                {
                    continue;
                }
                processedInfo.Add(mainInfo);
                foreach (var item in mergeGuardList)
                {
                    bool merge = true;
                    int sizeI = item.Key, sizeJ = item.Value;

                    merge = false;
                    if (i + sizeI <= toX && j + sizeJ <= toZ)
                    {
                        merge = true;
                        if (i != 0)
                        {
                            for (int x = 0; x < sizeJ; x++)
                            {
                                if (brickWorld[i - 1, y, j + x] == brickWorld[i, y, j + x])
                                {
                                    merge = false;
                                    break;
                                }
                            }
                        }
                        if (merge && i + sizeI + 1 <= toX)
                        {
                            for (int x = 0; x < sizeJ; x++)
                            {
                                if (brickWorld[i + sizeI - 1, y, j + x] == brickWorld[i + sizeI, y, j + x])
                                {
                                    merge = false;
                                    break;
                                }
                            }
                        }
                        if (merge && j + sizeJ + 1 <= toZ)
                        {
                            for (int x = 0; x < sizeI; x++)
                            {
                                if (brickWorld[i + x, y, j + sizeJ - 1] == brickWorld[i + x, y, j + sizeJ])
                                {
                                    merge = false;
                                    break;
                                }
                            }
                        }
                        if (merge && j != 0)
                        {
                            for (int x = 0; x < sizeI; x++)
                            {
                                if (brickWorld[i + x, y, j - 1] == brickWorld[i + x, y, j])
                                {
                                    merge = false;
                                    break;
                                }
                            }
                        }
                        // Without this check an empty cell would be covered by the new piece, so
                        // any null inside cancels the candidate.
                        if (merge)
                        {
                            for (int removeX = i; removeX < i + sizeI; removeX++)
                            {
                                for (int removeY = j; removeY < j + sizeJ; removeY++)
                                {
                                    if (brickWorld[removeX, y, removeY] == null)
                                    {
                                        merge = false;
                                        break;
                                    }
                                }
                                if (merge == false)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    if (merge)
                    {
                        mergeBricksInto(brickWorld, i, j, sizeI, sizeJ, false, y);
                        processedInfo.Add(brickWorld[i, y, j]);
                        break;
                    }

                    if (item.Key == item.Value)
                    {
                        continue;
                    }
                    sizeI = item.Value;
                    sizeJ = item.Key;

                    merge = false;
                    if (i + sizeI <= toX && j + sizeJ <= toZ)
                    {
                        merge = true;
                        if (i != 0)
                        {
                            for (int x = 0; x < sizeJ; x++)
                            {
                                if (brickWorld[i - 1, y, j + x] == brickWorld[i, y, j + x])
                                {
                                    merge = false;
                                    break;
                                }
                            }
                        }
                        if (merge && i + sizeI + 1 <= toX)
                        {
                            for (int x = 0; x < sizeJ; x++)
                            {
                                if (brickWorld[i + sizeI - 1, y, j + x] == brickWorld[i + sizeI, y, j + x])
                                {
                                    merge = false;
                                    break;
                                }
                            }
                        }
                        if (merge && j != 0)
                        {
                            for (int x = 0; x < sizeI; x++)
                            {
                                if (brickWorld[i + x, y, j - 1] == brickWorld[i + x, y, j])
                                {
                                    merge = false;
                                    break;
                                }
                            }
                        }
                        if (merge && j + sizeJ + 1 <= toZ)
                        {
                            for (int x = 0; x < sizeI; x++)
                            {
                                if (brickWorld[i + x, y, j + sizeJ - 1] == brickWorld[i + x, y, j + sizeJ])
                                {
                                    merge = false;
                                    break;
                                }
                            }
                        }
                        if (merge)
                        {
                            for (int removeX = i; removeX < i + sizeI; removeX++)
                            {
                                for (int removeY = j; removeY < j + sizeJ; removeY++)
                                {
                                    if (brickWorld[removeX, y, removeY] == null)
                                    {
                                        merge = false;
                                        break;
                                    }
                                }
                                if (merge == false)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    if (merge)
                    {
                        mergeBricksInto(brickWorld, i, j, sizeI, sizeJ, true, y);
                        processedInfo.Add(brickWorld[i, y, j]);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces a sizeX × sizeZ rectangle of grid cells with one new BrickInfo whose part is chosen
    /// from its dimensions. For a rotated merge the grid extents are swapped before the lookup: 4
    /// cells along x and 12 along z select the 12×4 entry, which then gets rotation 90.
    /// </summary>
    private void mergeBricksInto(BrickInfo[,,] brickWorld, int startX, int startZ, int sizeX, int sizeZ, bool isRotated, int y = 1)
    {
        int newSizeX = isRotated ? sizeZ : sizeX;
        int newSizeZ = isRotated ? sizeX : sizeZ;
        BrickInfo newInfo = null;
        if (newSizeX == 8 && newSizeZ == 8)
        {
            newInfo = new BrickInfo("41539.dat", 8, 8);
        }
        else if (newSizeX == 6 && newSizeZ == 6)
        {
            newInfo = new BrickInfo("3958.dat", 6, 6);
        }
        else if (newSizeX == 12 && newSizeZ == 4)
        {
            newInfo = new BrickInfo("3029.dat", 12, 4);
        }
        else if (newSizeX == 10 && newSizeZ == 4)
        {
            newInfo = new BrickInfo("3030.dat", 10, 4);
        }
        else if (newSizeX == 8 && newSizeZ == 4)
        {
            newInfo = new BrickInfo("3035.dat", 8, 4);
        }
        else if (newSizeX == 6 && newSizeZ == 4)
        {
            newInfo = new BrickInfo("3032.dat", 6, 4);
        }
        else if (newSizeX == 3 && newSizeZ == 3)
        {
            newInfo = new BrickInfo("11212.dat", 3, 3);
        }
        else if (newSizeX == 10 && newSizeZ == 2)
        {
            newInfo = new BrickInfo("3832.dat", 10, 2);
        }
        else if (newSizeX == 8 && newSizeZ == 2)
        {
            newInfo = new BrickInfo("3034.dat", 8, 2);
        }
        else if (newSizeX == 6 && newSizeZ == 2)
        {
            newInfo = new BrickInfo("3795.dat", 6, 2);
        }
        else if (newSizeX == 4 && newSizeZ == 2)
        {
            newInfo = new BrickInfo("3020.dat", 4, 2);
        }
        else if (newSizeX == 3 && newSizeZ == 2)
        {
            newInfo = new BrickInfo("3021.dat", 3, 2);
        }
        else if (newSizeX == 2 && newSizeZ == 2)
        {
            newInfo = new BrickInfo("3022.dat", 2, 2);
        }
        else if (newSizeX == 12 && newSizeZ == 1)
        {
            newInfo = new BrickInfo("60479.dat", 12, 1);
        }
        else if (newSizeX == 10 && newSizeZ == 1)
        {
            newInfo = new BrickInfo("4477.dat", 10, 1);
        }
        else if (newSizeX == 8 && newSizeZ == 1)
        {
            newInfo = new BrickInfo("3460.dat", 8, 1);
        }
        else if (newSizeX == 6 && newSizeZ == 1)
        {
            newInfo = new BrickInfo("3666.dat", 6, 1);
        }
        else if (newSizeX == 4 && newSizeZ == 1)
        {
            newInfo = new BrickInfo("3710.dat", 4, 1);
        }
        else if (newSizeX == 3 && newSizeZ == 1)
        {
            newInfo = new BrickInfo("3623.dat", 3, 1);
        }
        else if (newSizeX == 2 && newSizeZ == 1)
        {
            newInfo = new BrickInfo("3023.dat", 3, 1);
        }
        else
        {
            // Sizes without a matching part are logged, and the cells are left unchanged.
            Debug.Log("MergeBricksInto_Missing: " + newSizeX + ", " + newSizeZ);
            return;
        }
        // The centre is given in grid cells: an 8×8 merge at (8, 0) is centred at (11.5, 3.5).
        newInfo.posX = startX + (sizeX - 1) / 2f;
        newInfo.posZ = startZ + (sizeZ - 1) / 2f;
        newInfo.Rotation = isRotated ? 90 : 0;

        // Every covered cell gets the same instance, which the edge tests and the isUsed check
        // rely on.
        for (int i = startX; i < startX + sizeX; i++)
        {
            for (int j = startZ; j < startZ + sizeZ; j++)
            {
                brickWorld[i, y, j] = newInfo;
            }
        }
    }

    /// <summary>
    /// Turns the visible model into a colour image seen along the vertical axis. It measures the
    /// bounds of all visible parts, casts one ray per 20-unit grid cell and records the colour of
    /// the part hit, then saves the image and opens it in the left panel with a config of the same
    /// size. Nothing happens when either side is under two cells.
    /// </summary>
    public void ImportMosaicFromViewport()
    {
        Vector3 viewportMin = Vector3.zero, viewportMax = Vector3.zero;
        Vector3[] boundsVerticies;
        bool first = true;
        foreach (LDrawPart part in BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList)
        {
            if (part.IsHided)
            {
                // hided
                continue;
            }
            // Parts without bound vertices are ignored; the others contribute all eight corners to
            // the overall box.
            boundsVerticies = part.getBoundsVertices();
            if (boundsVerticies == null)
            {
                continue;
            }
            for (int i = 0; i < 8; i++)
            {
                if (first)
                {
                    viewportMin = boundsVerticies[0];
                    viewportMax = boundsVerticies[0];
                    first = false;
                    continue;
                }
                if (boundsVerticies[i].x < viewportMin.x)
                {
                    viewportMin.x = boundsVerticies[i].x;
                }
                if (boundsVerticies[i].y < viewportMin.y)
                {
                    viewportMin.y = boundsVerticies[i].y;
                }
                if (boundsVerticies[i].z < viewportMin.z)
                {
                    viewportMin.z = boundsVerticies[i].z;
                }
                if (boundsVerticies[i].x > viewportMax.x)
                {
                    viewportMax.x = boundsVerticies[i].x;
                }
                if (boundsVerticies[i].y > viewportMax.y)
                {
                    viewportMax.y = boundsVerticies[i].y;
                }
                if (boundsVerticies[i].z > viewportMax.z)
                {
                    viewportMax.z = boundsVerticies[i].z;
                }
            }
        }
        Bounds totalBounds = new Bounds((viewportMin + viewportMax) / 2, viewportMax - viewportMin);

        StudioStopWatch.Reset(201);
        // Sizes are truncated to whole cells, so a 205-unit extent gives 10 cells.
        int width = (int)(totalBounds.size.x / 20);
        int height = (int)(totalBounds.size.z / 20);

        if (width < 2 || height < 2)
        {
            return;
        }

        Color[] colorData = new Color[width * height];
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                // Each ray starts at the centre of its cell, 10 units below the box, and points
                // along +y, so it hits the first collider met from the lowest y in that column.
                // Columns count from min x, and rows count down from max z.
                Ray ray = new Ray(new Vector3(totalBounds.min.x + i * 20 + 10, totalBounds.min.y - 10, totalBounds.max.z - j * 20 - 10), Vector3.up);
                RaycastHit rayHit = new RaycastHit();
                // Only colliders on the Default and Ignore Raycast layers are hit.
                if (Physics.Raycast(ray, out rayHit, Mathf.Infinity, (1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("Ignore Raycast"))))
                {
                    Transform selectedTransform = rayHit.collider.transform;
                    LDrawPart submodel = null, mainModel = null;
                    // The hit collider is mapped back to its part. When the part belongs to a
                    // submodel, the submodel's colour is used; otherwise the part's own colour is
                    // used.
                    selectedTransform = Viewport_BrickControl.findPartTransform(selectedTransform, out submodel, out mainModel);
                    LDrawPart part = selectedTransform.GetComponent<DrawableElement>().LDrawPart;
                    if (submodel == null)
                    {
                        submodel = part;
                    }
                    // Pixels are stored row-major with i along x. Unity's SetPixels fills from the
                    // bottom row up, so row j 0, sampled at max z, becomes the bottom row of the
                    // image.
                    colorData[j * width + i] = submodel.Color;
                }
                else
                {
                    // Cells with no hit become fully transparent.
                    colorData[j * width + i] = new Color(0, 0, 0, 0);
                }
            }
        }

        StudioStopWatch.Check(201, "Generate img for mosaic from scene");
        Texture2D viewportTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
        viewportTexture.SetPixels(colorData);
        viewportTexture.Apply();
        // The image always goes to the same file in the cached app data directory, replacing the
        // previous one. ClearMosaicFromViewport deletes it when the window closes.
        string viewportImagePath = StudioPathInfoManager.DefaultCachedAppDataDirectory + "mosaic_viewport.png";
        if (File.Exists(viewportImagePath))
        {
            File.Delete(viewportImagePath);
        }
        File.WriteAllBytes(viewportImagePath, viewportTexture.EncodeToPNG());
        // The texture is needed only for encoding, so it is destroyed at once.
        DestroyImmediate(viewportTexture, true);

        // The new config matches the image cell for cell, with V and Contrast both set to 1.
        MosaicConfig config = new MosaicConfig();
        config.Width = width;
        config.Height = height;
        config.V = config.Contrast = 1;

        // The path is the same on every call, so the left panel's cached data for it is cleared
        // before the image is opened again.
        Preferences.Instance.RecentlyOpenedMosaics.addMosaic(viewportImagePath, config);
        Mosaic_LeftPanel.Current.ClearCachedData(viewportImagePath);
        Mosaic_LeftPanel.Current.NotifyOpenImage(true, viewportImagePath);
    }

    /// <summary>
    /// Removes the temporary scene image. It is called from OnDestroy and does nothing when the
    /// file is absent.
    /// </summary>
    public void ClearMosaicFromViewport()
    {
        string viewportImagePath = StudioPathInfoManager.DefaultCachedAppDataDirectory + "mosaic_viewport.png";
        if (File.Exists(viewportImagePath))
        {
            File.Delete(viewportImagePath);
        }
    }

    /// <summary>
    /// Hide lowers the window's alpha to 0.01 instead of deactivating the object; Show restores
    /// full opacity.
    /// </summary>
    public void Hide()
    {
        this.GetComponent<UIWidget>().alpha = 0.01f;
    }

    public void Show()
    {
        this.GetComponent<UIWidget>().alpha = 1;
    }

    // mono functions

    private System.Collections.IEnumerator PrepareBrickInfo()
    {
        // Waits for MosaicCreator's brick info before any handler is wired. The window is made
        // nearly transparent, a spinner is shown, and readiness is polled once a second. After 31
        // failed polls the window closes itself; otherwise it becomes opaque and _Start runs one
        // frame later.
        this.GetComponent<UIWidget>().alpha = 0.01f;
        ProgressCircular.Show("Preparing...");
        yield return null;
        yield return null;
        int cnt = 0;
        // cnt counts one-second waits, and the loop breaks when it reaches 31. Readiness seen
        // after the 30th wait therefore still counts.
        while (MosaicCreator.IsBrickInfoReady == false)
        {
            ProgressCircular.Show("Preparing...");
            yield return new WaitForSeconds(1);
            cnt++;
            if (cnt > 30)
            {
                break;
            }
        }
        ProgressCircular.Hide();
        // The same counter tells a timeout apart from success.
        if (cnt > 30)
        {
            HandleClose();
            yield break;
        }
        yield return null;

        this.GetComponent<UIWidget>().alpha = 1;
        _Start();
    }

    /// <summary>
    /// Runs any preview rebuild requested by a config change, at most once per frame.
    /// </summary>
    private void Update()
    {
        if (isNeedUpdatePreview)
        {
            isNeedUpdatePreview = false;
            UpdatePreview();
        }
    }

    /// <summary>
    /// Setup is deferred to PrepareBrickInfo, which calls _Start only once brick info is ready.
    /// </summary>
    private void Start()
    {
        StartCoroutine(PrepareBrickInfo());
    }

    /// <summary>
    /// Wires up the window once brick info is ready. The left panel and tab handlers are attached
    /// first, before the scene capture and the forced open, both of which hand an image to the left
    /// panel.
    /// </summary>
    private void _Start()
    {
        m_GameObject_WelcomeText.SetActive(true);
        m_leftPanlel.onOpenImage += HandleOpenImage;
        m_preview.m_tabControl.onActived += HandleActiveTabChanged;

        EventDelegate.Add(m_Button_Close.onClick, HandleClose);
        EventDelegate.Add(m_Button_Import.onClick, HandleImport);
        EventDelegate.Add(m_Button_CreateMosaic.onClick, () =>
        {
            m_preview.m_tabControl.SetActiveTab(1, true);
        });
        EventDelegate.Add(m_Button_WelcomeTextOpen.onClick, HandleOnOpen);

        // If the loaded model has parts, a capture of the scene is opened as the first image.
        if (BelleMex.Instance.LoadedFile != null && BelleMex.Instance.LoadedFile.ActiveModel.SubLDrawPartsList.Count != 0)
        {
            ImportMosaicFromViewport();
        }

        // The forced file is opened after the scene capture, so it is the last image handed over.
        if (string.IsNullOrEmpty(forceToOpenFile) == false)
        {
            Mosaic_LeftPanel.Current.OpenFile(forceToOpenFile);
            forceToOpenFile = null;
        }

        IsStarted = true;
        // Undo history is cleared here and again in OnDestroy. While the window is open, the Mac
        // menubar is told to pass undo and redo through to this dialog.
        UndoRedoManager.Instance.clear();
        if (MenubarForMac.Current != null)
        {
            MenubarForMac.Current.PassUndoRedoForDialog = true;
        }

        // Subscribed last and removed again in OnDestroy.
        KeyboardShortCutManager.onKey += HandleKey;
    }

    /// <summary>
    /// Ctrl or Command with Z, without Alt and outside text boxes, triggers redo when Shift is held
    /// and undo otherwise.
    /// </summary>
    private void HandleKey(KeyCode key)
    {
        if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
        {
            if (KeyboardShortCutManager.IsAlt == false && KeyboardShortCutManager.IsFocusInTextBox() == false)
            {
                if (key == KeyCode.Z)
                {
                    if (KeyboardShortCutManager.IsShift)
                    {
                        UndoRedoManager.Instance.Redo();
                    }
                    else
                    {
                        UndoRedoManager.Instance.Undo();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Publishes this window as Current as soon as the component awakes.
    /// </summary>
    private void Awake()
    {
        Current = this;
    }

    /// <summary>
    /// Undoes what _Start and HandleOpenImage set up: the config subscription, the creator's
    /// resources, the undo history, the key handler, the menubar flag and the temporary scene
    /// image. Removing the key handler is harmless even if _Start never ran, since unsubscribing a
    /// handler that was never added leaves a C# event unchanged.
    /// </summary>
    private void OnDestroy()
    {
        if (m_lastOpenedMosaicConfig != null)
        {
            m_lastOpenedMosaicConfig.onChanged -= HandleMosaicConfigChanged;
        }
        if (m_mosaicCreator != null)
        {
            m_mosaicCreator.ReleaseResources();
        }
        UndoRedoManager.Instance.clear();

        KeyboardShortCutManager.onKey -= HandleKey;

        if (MenubarForMac.Current != null)
        {
            MenubarForMac.Current.PassUndoRedoForDialog = false;
        }
        ClearMosaicFromViewport();
    }


}
