/*
 * Shows a draggable modal dialog for choosing render settings for the loaded model, previews the
 * result and sends render jobs to HTTP render servers. Start fills every widget from the shared
 * TELBEVEXRendererConfig preferences object, then attaches handlers that parse each edit and write
 * it back into that same object. Handlers for geometry and material settings also clear DaeData,
 * so the next preview asks MenuHandler to export the model again before rendering. The static
 * request methods turn the config into one comma-separated parameter list, put it in a URL on the
 * render host and POST the model bytes, returning the response body as the rendered result. Only
 * one dialog is open at a time: the static current field is set by Instantiate and cleared by
 * OnDestroy.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine;

/// <summary>
/// The prefab must have child objects named Texture and Title/Close and carry UIDragObject and
/// UIWidget components, because Instantiate, initComponents and initEventHandler look them up by
/// name or type without null checks.
/// </summary>
public class TELBEVEXRenderDialog : MonoBehaviour
{
	public delegate void StringDelegate(string modelName);

	public delegate void VoidDelegate();

	/// <summary>
	/// Called by OnCancel just before the dialog destroys itself; when it is null, cancelling only
	/// closes the dialog.
	/// </summary>
	public TELBEVEXRenderDialog.VoidDelegate onCancel;

	public TELBEVEXRenderDialog.StringDelegate onSuccessUpload;

	public TELBEVEXRenderDialog.VoidDelegate onFail;

	/// <summary>
	/// Starts as the name of the first submodel of the loaded file, and pressing submit in it
	/// uploads just like the upload button.
	/// </summary>
	public UIInput nameTextInput;

	/// <summary>
	/// Starts from the saved MailTo preference; the edited address is stored back only when an
	/// upload happens, so cancelling keeps the old one.
	/// </summary>
	public UIInput mailToTextInput;

	public UIButton uploadButton;

	public UIButton cancelButton;

	/// <summary>
	/// Written to ImageWidth when the field loses focus; text that does not parse as an integer
	/// falls back to 1024.
	/// </summary>
	public UIInput input_imageWidth;

	public UIInput input_lensLength;

	/// <summary>
	/// The label text of the chosen item must be an exact member name of LensTypeT, because the
	/// selection handler parses it with Enum.Parse.
	/// </summary>
	public SBPopupListRoot popupListRoot_lensType;

	public UIInput input_fisheyeLensLength;

	public UIInput input_fisheyeFov;

	public UIInput input_panoLatMin;

	public UIInput input_panoLatMax;

	public UIInput input_panoLongMin;

	public UIInput input_panoLongMax;

	/// <summary>
	/// SBButton checkboxes do not flip themselves; each click handler inverts IsChecked and then
	/// copies it into the config.
	/// </summary>
	public SBButton check_dof;

	public UIInput input_dof_fstop;

	public UIInput input_dof_radius;

	public UIInput input_dof_distance;

	public UIInput input_dof_blades;

	public UIInput input_dof_rotation;

	public UIInput input_dof_ratio;

	/// <summary>
	/// This toggle and the geometry and material fields after it, down to input_speckleNoise, clear
	/// DaeData whenever they change, so the next preview exports fresh geometry.
	/// </summary>
	public SBButton check_roundingEdge;

	public UIInput input_roundingEdge;

	public UIInput input_slopeBump;

	public SBButton check_uvDegradation;

	public UIInput input_minColorRatio;

	public UIInput input_maxColorRatio;

	/// <summary>
	/// The label text of this popup picks which of nine material families the two roughness inputs
	/// show and edit; any other text leaves them tied to no family.
	/// </summary>
	public SBPopupListRoot popupListRoot_material;

	/// <summary>
	/// Shows and edits the minimum roughness of whichever material family the material popup
	/// currently names, not one fixed value.
	/// </summary>
	public UIInput input_minRoughness;

	public UIInput input_maxRoughness;

	public UIInput input_noiseStrength;

	public UIInput input_noiseSize_Scale;

	public UIInput input_noiseSize_Detail;

	public SBButton check_scratch;

	public UIInput input_minScratch;

	public UIInput input_maxScratch;

	public SBButton check_bigScratch;

	public SBButton check_smallScratch;

	public SBButton check_scratchWithDirt;

	public UIInput input_speckleNoise;

	/// <summary>
	/// Only affects the parameter string; changing it does not clear DaeData, so the next preview
	/// reuses the exported geometry.
	/// </summary>
	public SBButton check_defaultLight;

	public SBButton check_logoOnStud;

	public SBButton check_showLensFlare;

	public SBButton check_showGround;

	/// <summary>
	/// Shows the ground color; it is set from the config at start and from the color picker when
	/// the user confirms a color.
	/// </summary>
	public UISprite sprite_ground;

	public UIEventListener eventListener_groundTile;

	public SBButton check_transBg;

	/// <summary>
	/// When on, getParamForTELBEVEXRender drops the colored ground and adds the environment-map
	/// options.
	/// </summary>
	public SBButton check_hdr;

	/// <summary>
	/// A value that does not parse as a float falls back to 1.
	/// </summary>
	public UIInput inputField_hdrIntensity;

	public UILabel label_hdr;

	public SBPopupListRoot popupListRoot_hdr;

	public UILabel label_hdrOption;

	public SBPopupListRoot popupListRoot_hdrOption;

	/// <summary>
	/// Only the preview request reads this sample count; an entry that does not parse as an integer
	/// falls back to 10.
	/// </summary>
	public UIInput inputField_Samples;

	public UIEventListener eventListener_refreshPreview;

    /// <summary>
    /// When both this box and check_renderWithRotation are ticked, OnUpLoad uses the steps render.
    /// </summary>
    public SBButton check_renderWithSteps;
    public SBButton check_renderWithRotation;

    /// <summary>
    /// Its text is copied into the static cachedCustomOption on every change, split on spaces and
    /// appended as extra render parameters.
    /// </summary>
    public UIInput inputField_CustomOption;

	/// <summary>
	/// The UITexture on the child named Texture; each finished preview image replaces its
	/// mainTexture.
	/// </summary>
	private UITexture texture;

    /// <summary>
    /// Sent, URL-escaped, as the setting query parameter when ColladaExporter.IS_FOR_CATALOG is
    /// set.
    /// </summary>
    private static string settingFilePathForSoho = "../TELBEVEX Eyesight_0423/settings_soho.xml";
    
    // The render servers are reached on the host STUDIO_RENDER_SERVER_HOST names (this machine by default).
    private static string renderServerHost = Environment.GetEnvironmentVariable("STUDIO_RENDER_SERVER_HOST") ?? "127.0.0.1";
    /// <summary>
    /// Port 3002 on the render host takes full render jobs and answers availableServer queries.
    /// </summary>
    private static string frontServerAddr = "http://" + renderServerHost + ":3002";

	/// <summary>
	/// Exported geometry for the current settings; null means the next preview must ask MenuHandler
	/// to export it first, and OnUpLoad passes it on as it is.
	/// </summary>
	public byte[] DaeData;
	
	/// <summary>
	/// The open dialog, if any; Instantiate returns it instead of building a second one, and
	/// OnDestroy clears it.
	/// </summary>
	public static TELBEVEXRenderDialog current;
    /// <summary>
    /// Static so the custom options survive closing and reopening the dialog, and so the static
    /// parameter builder can read them.
    /// </summary>
    private static string cachedCustomOption = string.Empty;

    public TELBEVEXRenderDialog()
    {
    }

    /// <summary>
    /// Returns the open dialog when there is one; otherwise it loads the prefab, places it in the
    /// overlay panel and sets up dragging. Start runs later in Unity's lifecycle, so the widgets
    /// are not filled in yet when this returns.
    /// </summary>
    public static TELBEVEXRenderDialog Instantiate()
    {
        // An existing dialog is returned as it is, with no reset of its widgets or position.
        if (current != null)
        {
            return current;
        }
        GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("UI Elements/RequestRenderMyModelsDialog_Garvedex")) as GameObject;
        TELBEVEXRenderDialog dialog = gameObject.GetComponent<TELBEVEXRenderDialog>();
        // When no PanelForOverlay object exists, the dialog stays at the scene root and the scale
        // and position below are relative to that.
        GameObject overlayPanel = GameObject.Find("PanelForOverlay");
        if (overlayPanel != null)
        {
            gameObject.transform.SetParent(overlayPanel.transform);
        }
        // SetParent keeps world position by default, so the local scale and position are reset to
        // put the dialog at the overlay's origin at unit scale.
        gameObject.transform.localScale = Vector3.one;
        gameObject.transform.localPosition = Vector3.zero;
        // Dragging is limited to the panel of the first registered UIRoot, so at least one UIRoot
        // must exist or indexing list[0] fails.
        UIDragObject component = gameObject.GetComponent<UIDragObject>();
        component.restrictWithinPanel = true;
        component.contentRect = gameObject.GetComponent<UIWidget>();
        component.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
        TELBEVEXRenderDialog.current = dialog;
        return dialog;
    }

    /// <summary>
    /// Chooses the render request by checkbox priority: steps first, then rotation, then plain. All
    /// three get the typed name, the mail address and the current DaeData, which may be null if
    /// settings changed since the last export.
    /// </summary>
    private void OnUpLoad()
    {
        if (check_renderWithSteps.IsChecked)
        {
            MenuHandler.Current.OnHandleRenderByTELBEVEXWithSteps(nameTextInput.value, mailToTextInput.value, DaeData);
        }
        else if (check_renderWithRotation.IsChecked)
        {
            MenuHandler.Current.OnHandleRenderByTELBEVEXWithRotation(nameTextInput.value, mailToTextInput.value, DaeData);
        }
        else
        {
            MenuHandler.Current.OnHandleRenderByTELBEVEX(nameTextInput.value, mailToTextInput.value, DaeData);
        }
        
        // The address is saved before the dialog is destroyed, so the next dialog starts with it.
        Preferences.Instance.TELBEVEXRendererConfig.MailTo = mailToTextInput.value;
        // Destroying the object runs OnDestroy, which releases the singleton and the overlay
        // shadow.
        UnityEngine.Object.Destroy(base.gameObject);
    }

    /// <summary>
    /// Notifies the listener first and then closes, so the listener still sees the dialog and its
    /// widgets alive.
    /// </summary>
    private void OnCancel()
    {
        if (this.onCancel != null)
        {
            this.onCancel();
        }
        UnityEngine.Object.Destroy(base.gameObject);
    }

    /// <summary>
    /// Undoes what Start registered, the PopUpDialog event filter tag and the overlay shadow, and
    /// clears current so the next Instantiate builds a new dialog.
    /// </summary>
    private void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        TELBEVEXRenderDialog.current = null;
        PanelForOverlay.HideShadow();
    }

    /// <summary>
    /// Copies each stored setting into its widget, turning numbers into text with the current
    /// culture's formatting. Reading SubModels[0] needs a loaded file with at least one submodel.
    /// </summary>
    private void initComponents()
    {
        this.texture = base.transform.Find("Texture").GetComponent<UITexture>();
        // Every field below is read from this one preferences object, the same one the event
        // handlers later write into.
        TELBEVEXRendererConfig telbeVexRendererConfig = Preferences.Instance.TELBEVEXRendererConfig;
        this.nameTextInput.value = BelleMex.Instance.LoadedFile.SubModels[0].ModelName;
        this.mailToTextInput.value = telbeVexRendererConfig.MailTo;
        this.input_imageWidth.Set(string.Empty + telbeVexRendererConfig.ImageWidth, false);
        this.input_lensLength.Set(string.Empty + telbeVexRendererConfig.LensLength, false);
        this.popupListRoot_lensType.valueLabel.text = string.Empty + telbeVexRendererConfig.LensType;
        this.input_fisheyeLensLength.Set(string.Empty + telbeVexRendererConfig.FisheyeLensLength, false);
        this.input_fisheyeFov.Set(string.Empty + telbeVexRendererConfig.FisheyeFov, false);
        this.input_panoLatMin.Set(string.Empty + telbeVexRendererConfig.PanoLatMin, false);
        this.input_panoLatMax.Set(string.Empty + telbeVexRendererConfig.PanoLatMax, false);
        this.input_panoLongMin.Set(string.Empty + telbeVexRendererConfig.PanoLongMin, false);
        this.input_panoLongMax.Set(string.Empty + telbeVexRendererConfig.PanoLongMax, false);
        this.check_dof.IsChecked = telbeVexRendererConfig.IsUsingDOF;
        this.input_dof_fstop.Set(string.Empty + telbeVexRendererConfig.DOF_Fstop, false);
        this.input_dof_radius.Set(string.Empty + telbeVexRendererConfig.DOF_Radius, false);
        this.input_dof_distance.Set(string.Empty + telbeVexRendererConfig.DOF_Distance, false);
        this.input_dof_blades.Set(string.Empty + telbeVexRendererConfig.DOF_Blades, false);
        this.input_dof_rotation.Set(string.Empty + telbeVexRendererConfig.DOF_Rotation, false);
        this.input_dof_ratio.Set(string.Empty + telbeVexRendererConfig.DOF_Ratio, false);
        this.check_roundingEdge.IsChecked = telbeVexRendererConfig.IsEnableRoundingEdge;
        this.input_roundingEdge.Set(string.Empty + telbeVexRendererConfig.RoundingEdge, false);
        this.input_slopeBump.Set(string.Empty + telbeVexRendererConfig.SlopeBump, false);
        this.check_uvDegradation.IsChecked = telbeVexRendererConfig.IsEnableUVDegradation;
        this.input_minColorRatio.Set(string.Empty + telbeVexRendererConfig.UV_MinColorRatio, false);
        this.input_maxColorRatio.Set(string.Empty + telbeVexRendererConfig.UV_MaxColorRatio, false);
        this.input_minRoughness.Set(string.Empty + telbeVexRendererConfig.UV_Solid_Min_Roughness, false);
        this.input_maxRoughness.Set(string.Empty + telbeVexRendererConfig.UV_Solid_Max_Roughness, false);
        this.input_noiseStrength.Set(string.Empty + telbeVexRendererConfig.NoiseStrength, false);
        this.input_noiseSize_Scale.Set(string.Empty + telbeVexRendererConfig.NoiseSize_Sacle, false);
        this.input_noiseSize_Detail.Set(string.Empty + telbeVexRendererConfig.NoiseSize_Detail, false);
        this.check_scratch.IsChecked = telbeVexRendererConfig.IsEnableScratch;
        this.input_minScratch.Set(string.Empty + telbeVexRendererConfig.MinScratch, false);
        this.input_maxScratch.Set(string.Empty + telbeVexRendererConfig.MaxScratch, false);
        this.check_bigScratch.IsChecked = telbeVexRendererConfig.IsEnableBigScratch;
        this.check_smallScratch.IsChecked = telbeVexRendererConfig.IsEnableSmallScratch;
        this.check_scratchWithDirt.IsChecked = telbeVexRendererConfig.IsEnableScratchWithDirt;
        this.input_speckleNoise.Set(string.Empty + telbeVexRendererConfig.SpeckleNoiseSize, false);
        this.check_defaultLight.IsChecked = telbeVexRendererConfig.IsUsingDefaultLight;
        this.check_logoOnStud.IsChecked = telbeVexRendererConfig.IsUsingLegoLogoOnStud;
        this.check_showLensFlare.IsChecked = telbeVexRendererConfig.IsShowLensFlare;
        this.check_showGround.IsChecked = telbeVexRendererConfig.IsShowGround;
        this.sprite_ground.color = telbeVexRendererConfig.GroundColor;
        this.check_transBg.IsChecked = telbeVexRendererConfig.IsTransBg;
        this.check_hdr.IsChecked = telbeVexRendererConfig.IsUsingHdr;
        this.inputField_hdrIntensity.value = telbeVexRendererConfig.HdrEffect.ToString();
        // An empty or missing HDR name is shown as studio004, but the config is not changed until
        // the user picks from the popup.
        if (string.IsNullOrEmpty(telbeVexRendererConfig.HdrName))
        {
            this.label_hdr.text = "studio004";
        }
        else
        {
            this.label_hdr.text = telbeVexRendererConfig.HdrName;
        }
        // An empty or missing HDR option is shown as equirectangular; as with the name, only the
        // label changes.
        if (string.IsNullOrEmpty(telbeVexRendererConfig.HdrOption))
        {
            this.label_hdrOption.text = "equirectangular";
        }
        else
        {
            this.label_hdrOption.text = telbeVexRendererConfig.HdrOption;
        }
        this.inputField_Samples.value = string.Empty + telbeVexRendererConfig.Samples;
        // Restores the custom options typed in an earlier dialog from the static cache.
        this.inputField_CustomOption.value = TELBEVEXRenderDialog.cachedCustomOption;
    }

    /// <summary>
    /// Wires every widget to the config. Numeric fields follow one pattern when they lose focus:
    /// parse the text, store a fallback if parsing throws, then write the stored value back into
    /// the field. For example, typing "35.50" for lens length stores 35.5 and the field shows
    /// "35.5", while typing "abc" stores 0 and the field shows "0".
    /// </summary>
    private void initEventHandler()
    {
        EventDelegate.Add(this.uploadButton.onClick, new EventDelegate.Callback(this.OnUpLoad));
        EventDelegate.Add(this.cancelButton.onClick, new EventDelegate.Callback(this.OnCancel));
        EventDelegate.Add(this.nameTextInput.onSubmit, new EventDelegate.Callback(this.OnUpLoad));
        // The title-bar close button behaves the same as the cancel button.
        base.transform.Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += delegate(GameObject obj)
        {
            this.OnCancel();
        };
        // Captured once; the handlers that use r write into this instance, while the ETC handlers
        // look up Preferences.Instance again each time they run.
        TELBEVEXRendererConfig r = Preferences.Instance.TELBEVEXRendererConfig;
        // The catch-all covers both bad text and integer overflow; for example "99999999999" or ""
        // both leave ImageWidth at 1024.
        EventDelegate.Add(this.input_imageWidth.onDeselected, delegate
        {
            try
            {
                r.ImageWidth = int.Parse(this.input_imageWidth.value);
            }
            catch
            {
                r.ImageWidth = 1024;
            }
            this.input_imageWidth.value = string.Empty + r.ImageWidth;
        });
        EventDelegate.Add(this.input_lensLength.onDeselected, delegate
        {
            try
            {
                r.LensLength = float.Parse(this.input_lensLength.value);
            }
            catch
            {
                r.LensLength = 0f;
            }
            this.input_lensLength.value = string.Empty + r.LensLength;
        });
        // Enum.Parse throws if the item text is not a LensTypeT member name, and nothing here
        // catches that, although the label has already been changed.
        this.popupListRoot_lensType.onSelectMenuItem += delegate(SBMenuItem item)
        {
            this.popupListRoot_lensType.valueLabel.text = item.OriginalText;
            r.LensType = (TELBEVEXRendererConfig.LensTypeT)Enum.Parse(typeof(TELBEVEXRendererConfig.LensTypeT), this.popupListRoot_lensType.valueLabel.text);
        };
        EventDelegate.Add(this.input_fisheyeLensLength.onDeselected, delegate
        {
            try
            {
                r.FisheyeLensLength = float.Parse(this.input_fisheyeLensLength.value);
            }
            catch
            {
                r.FisheyeLensLength = 0f;
            }
            this.input_fisheyeLensLength.value = string.Empty + r.FisheyeLensLength;
        });
        EventDelegate.Add(this.input_fisheyeFov.onDeselected, delegate
        {
            try
            {
                r.FisheyeFov = float.Parse(this.input_fisheyeFov.value);
            }
            catch
            {
                r.FisheyeFov = 0f;
            }
            this.input_fisheyeFov.value = string.Empty + r.FisheyeFov;
        });
        EventDelegate.Add(this.input_panoLatMin.onDeselected, delegate
        {
            try
            {
                r.PanoLatMin = float.Parse(this.input_panoLatMin.value);
            }
            catch
            {
                r.PanoLatMin = 0f;
            }
            this.input_panoLatMin.value = string.Empty + r.PanoLatMin;
        });
        EventDelegate.Add(this.input_panoLatMax.onDeselected, delegate
        {
            try
            {
                r.PanoLatMax = float.Parse(this.input_panoLatMax.value);
            }
            catch
            {
                r.PanoLatMax = 0f;
            }
            this.input_panoLatMax.value = string.Empty + r.PanoLatMax;
        });
        EventDelegate.Add(this.input_panoLongMin.onDeselected, delegate
        {
            try
            {
                r.PanoLongMin = float.Parse(this.input_panoLongMin.value);
            }
            catch
            {
                r.PanoLongMin = 0f;
            }
            this.input_panoLongMin.value = string.Empty + r.PanoLongMin;
        });
        EventDelegate.Add(this.input_panoLongMax.onDeselected, delegate
        {
            try
            {
                r.PanoLongMax = float.Parse(this.input_panoLongMax.value);
            }
            catch
            {
                r.PanoLongMax = 0f;
            }
            this.input_panoLongMax.value = string.Empty + r.PanoLongMax;
        });
        // Depth of field only changes camera parameters, so this toggle and the DOF fields below
        // leave DaeData in place.
        EventDelegate.Add(this.check_dof.onClick, delegate
        {
            this.check_dof.IsChecked = !this.check_dof.IsChecked;
            Preferences.Instance.TELBEVEXRendererConfig.IsUsingDOF = this.check_dof.IsChecked;
        });
        EventDelegate.Add(this.input_dof_fstop.onDeselected, delegate
        {
            try
            {
                r.DOF_Fstop = float.Parse(this.input_dof_fstop.value);
            }
            catch
            {
                r.DOF_Fstop = 0f;
            }
            this.input_dof_fstop.value = string.Empty + r.DOF_Fstop;
        });
        EventDelegate.Add(this.input_dof_radius.onDeselected, delegate
        {
            try
            {
                r.DOF_Radius = float.Parse(this.input_dof_radius.value);
            }
            catch
            {
                r.DOF_Radius = 0f;
            }
            this.input_dof_radius.value = string.Empty + r.DOF_Radius;
        });
        EventDelegate.Add(this.input_dof_distance.onDeselected, delegate
        {
            try
            {
                r.DOF_Distance = float.Parse(this.input_dof_distance.value);
            }
            catch
            {
                r.DOF_Distance = 0f;
            }
            this.input_dof_distance.value = string.Empty + r.DOF_Distance;
        });
        // Blade count is parsed as an integer, so a decimal entry such as "6.5" fails and stores
        // 0.
        EventDelegate.Add(this.input_dof_blades.onDeselected, delegate
        {
            try
            {
                r.DOF_Blades = int.Parse(this.input_dof_blades.value);
            }
            catch
            {
                r.DOF_Blades = 0;
            }
            this.input_dof_blades.value = string.Empty + r.DOF_Blades;
        });
        EventDelegate.Add(this.input_dof_rotation.onDeselected, delegate
        {
            try
            {
                r.DOF_Rotation = float.Parse(this.input_dof_rotation.value);
            }
            catch
            {
                r.DOF_Rotation = 0f;
            }
            this.input_dof_rotation.value = string.Empty + r.DOF_Rotation;
        });
        EventDelegate.Add(this.input_dof_ratio.onDeselected, delegate
        {
            try
            {
                r.DOF_Ratio = float.Parse(this.input_dof_ratio.value);
            }
            catch
            {
                r.DOF_Ratio = 0f;
            }
            this.input_dof_ratio.value = string.Empty + r.DOF_Ratio;
        });
        // Rounding edges change the exported geometry, so the cached export is dropped.
        EventDelegate.Add(this.check_roundingEdge.onClick, delegate
        {
            this.check_roundingEdge.IsChecked = !this.check_roundingEdge.IsChecked;
            r.IsEnableRoundingEdge = this.check_roundingEdge.IsChecked;
            this.DaeData = null;
        });
        EventDelegate.Add(this.input_roundingEdge.onDeselected, delegate
        {
            try
            {
                r.RoundingEdge = float.Parse(this.input_roundingEdge.value);
            }
            catch
            {
                r.RoundingEdge = 0f;
            }
            this.input_roundingEdge.value = string.Empty + r.RoundingEdge;
            this.DaeData = null;
        });
        EventDelegate.Add(this.check_uvDegradation.onClick, delegate
        {
            this.check_uvDegradation.IsChecked = !this.check_uvDegradation.IsChecked;
            r.IsEnableUVDegradation = this.check_uvDegradation.IsChecked;
            this.DaeData = null;
        });
        EventDelegate.Add(this.input_minColorRatio.onDeselected, delegate
        {
            try
            {
                r.UV_MinColorRatio = float.Parse(this.input_minColorRatio.value);
            }
            catch
            {
                r.UV_MinColorRatio = 0f;
            }
            this.input_minColorRatio.value = string.Empty + r.UV_MinColorRatio;
            this.DaeData = null;
        });
        EventDelegate.Add(this.input_maxColorRatio.onDeselected, delegate
        {
            try
            {
                r.UV_MaxColorRatio = float.Parse(this.input_maxColorRatio.value);
            }
            catch
            {
                r.UV_MaxColorRatio = 0f;
            }
            this.input_maxColorRatio.value = string.Empty + r.UV_MaxColorRatio;
            this.DaeData = null;
        });
        // Switching material family loads that family's stored minimum and maximum roughness into
        // the two shared fields. A label outside the nine cases leaves the fields as they were,
        // and DaeData is cleared in every case.
        this.popupListRoot_material.onSelectMenuItem += delegate(SBMenuItem item)
        {
            this.popupListRoot_material.valueLabel.text = item.OriginalText;
            string originalText = item.OriginalText;
            switch (originalText)
            {
                case "SOLID":
                    this.input_minRoughness.Set(string.Empty + r.UV_Solid_Min_Roughness, false);
                    this.input_maxRoughness.Set(string.Empty + r.UV_Solid_Max_Roughness, false);
                    break;
                case "TRANS":
                    this.input_minRoughness.Set(string.Empty + r.UV_Trans_Min_Roughness, false);
                    this.input_maxRoughness.Set(string.Empty + r.UV_Trans_Max_Roughness, false);
                    break;
                case "GLITTER":
                    this.input_minRoughness.Set(string.Empty + r.UV_Glitter_Min_Roughness, false);
                    this.input_maxRoughness.Set(string.Empty + r.UV_Glitter_Max_Roughness, false);
                    break;
                case "CHROME":
                    this.input_minRoughness.Set(string.Empty + r.UV_Chrome_Min_Roughness, false);
                    this.input_maxRoughness.Set(string.Empty + r.UV_Chrome_Max_Roughness, false);
                    break;
                case "METAL":
                    this.input_minRoughness.Set(string.Empty + r.UV_Metal_Min_Roughness, false);
                    this.input_maxRoughness.Set(string.Empty + r.UV_Metal_Max_Roughness, false);
                    break;
                case "PEARL":
                    this.input_minRoughness.Set(string.Empty + r.UV_Pearl_Min_Roughness, false);
                    this.input_maxRoughness.Set(string.Empty + r.UV_Pearl_Max_Roughness, false);
                    break;
                case "MILKY":
                    this.input_minRoughness.Set(string.Empty + r.UV_Milky_Min_Roughness, false);
                    this.input_maxRoughness.Set(string.Empty + r.UV_Milky_Max_Roughness, false);
                    break;
                case "SPECKLE":
                    this.input_minRoughness.Set(string.Empty + r.UV_Speckle_Min_Roughness, false);
                    this.input_maxRoughness.Set(string.Empty + r.UV_Speckle_Max_Roughness, false);
                    break;
                case "RUBBER":
                    this.input_minRoughness.Set(string.Empty + r.UV_Rubber_Min_Roughness, false);
                    this.input_maxRoughness.Set(string.Empty + r.UV_Rubber_Max_Roughness, false);
                    break;
            }
            this.DaeData = null;
        };
        // The value is stored into the family named by the material popup at the moment focus
        // leaves the field. With an unknown label nothing is parsed or stored and the text stays
        // as typed, yet DaeData is still cleared.
        EventDelegate.Add(this.input_minRoughness.onDeselected, delegate
        {
            string text = this.popupListRoot_material.valueLabel.text;
            switch (text)
            {
                case "SOLID":
                    try
                    {
                        r.UV_Solid_Min_Roughness = float.Parse(this.input_minRoughness.value);
                    }
                    catch
                    {
                        r.UV_Solid_Min_Roughness = 0f;
                    }
                    this.input_minRoughness.value = string.Empty + r.UV_Solid_Min_Roughness;
                    break;
                case "TRANS":
                    try
                    {
                        r.UV_Trans_Min_Roughness = float.Parse(this.input_minRoughness.value);
                    }
                    catch
                    {
                        r.UV_Trans_Min_Roughness = 0f;
                    }
                    this.input_minRoughness.value = string.Empty + r.UV_Trans_Min_Roughness;
                    break;
                case "GLITTER":
                    try
                    {
                        r.UV_Glitter_Min_Roughness = float.Parse(this.input_minRoughness.value);
                    }
                    catch
                    {
                        r.UV_Glitter_Min_Roughness = 0f;
                    }
                    this.input_minRoughness.value = string.Empty + r.UV_Glitter_Min_Roughness;
                    break;
                case "CHROME":
                    try
                    {
                        r.UV_Chrome_Min_Roughness = float.Parse(this.input_minRoughness.value);
                    }
                    catch
                    {
                        r.UV_Chrome_Min_Roughness = 0f;
                    }
                    this.input_minRoughness.value = string.Empty + r.UV_Chrome_Min_Roughness;
                    break;
                case "METAL":
                    try
                    {
                        r.UV_Metal_Min_Roughness = float.Parse(this.input_minRoughness.value);
                    }
                    catch
                    {
                        r.UV_Metal_Min_Roughness = 0f;
                    }
                    this.input_minRoughness.value = string.Empty + r.UV_Metal_Min_Roughness;
                    break;
                case "PEARL":
                    try
                    {
                        r.UV_Pearl_Min_Roughness = float.Parse(this.input_minRoughness.value);
                    }
                    catch
                    {
                        r.UV_Pearl_Min_Roughness = 0f;
                    }
                    this.input_minRoughness.value = string.Empty + r.UV_Pearl_Min_Roughness;
                    break;
                case "MILKY":
                    try
                    {
                        r.UV_Milky_Min_Roughness = float.Parse(this.input_minRoughness.value);
                    }
                    catch
                    {
                        r.UV_Milky_Min_Roughness = 0f;
                    }
                    this.input_minRoughness.value = string.Empty + r.UV_Milky_Min_Roughness;
                    break;
                case "SPECKLE":
                    try
                    {
                        r.UV_Speckle_Min_Roughness = float.Parse(this.input_minRoughness.value);
                    }
                    catch
                    {
                        r.UV_Speckle_Min_Roughness = 0f;
                    }
                    this.input_minRoughness.value = string.Empty + r.UV_Speckle_Min_Roughness;
                    break;
                case "RUBBER":
                    try
                    {
                        r.UV_Rubber_Min_Roughness = float.Parse(this.input_minRoughness.value);
                    }
                    catch
                    {
                        r.UV_Rubber_Min_Roughness = 0f;
                    }
                    this.input_minRoughness.value = string.Empty + r.UV_Rubber_Min_Roughness;
                    break;
            }
            this.DaeData = null;
        });
        // Mirrors the minimum-roughness handler for the maximum value, keyed by the same popup
        // label.
        EventDelegate.Add(this.input_maxRoughness.onDeselected, delegate
        {
            string text = this.popupListRoot_material.valueLabel.text;
            switch (text)
            {
                case "SOLID":
                    try
                    {
                        r.UV_Solid_Max_Roughness = float.Parse(this.input_maxRoughness.value);
                    }
                    catch
                    {
                        r.UV_Solid_Max_Roughness = 0f;
                    }
                    this.input_maxRoughness.value = string.Empty + r.UV_Solid_Max_Roughness;
                    break;
                case "TRANS":
                    try
                    {
                        r.UV_Trans_Max_Roughness = float.Parse(this.input_maxRoughness.value);
                    }
                    catch
                    {
                        r.UV_Trans_Max_Roughness = 0f;
                    }
                    this.input_maxRoughness.value = string.Empty + r.UV_Trans_Max_Roughness;
                    break;
                case "GLITTER":
                    try
                    {
                        r.UV_Glitter_Max_Roughness = float.Parse(this.input_maxRoughness.value);
                    }
                    catch
                    {
                        r.UV_Glitter_Max_Roughness = 0f;
                    }
                    this.input_maxRoughness.value = string.Empty + r.UV_Glitter_Max_Roughness;
                    break;
                case "CHROME":
                    try
                    {
                        r.UV_Chrome_Max_Roughness = float.Parse(this.input_maxRoughness.value);
                    }
                    catch
                    {
                        r.UV_Chrome_Max_Roughness = 0f;
                    }
                    this.input_maxRoughness.value = string.Empty + r.UV_Chrome_Max_Roughness;
                    break;
                case "METAL":
                    try
                    {
                        r.UV_Metal_Max_Roughness = float.Parse(this.input_maxRoughness.value);
                    }
                    catch
                    {
                        r.UV_Metal_Max_Roughness = 0f;
                    }
                    this.input_maxRoughness.value = string.Empty + r.UV_Metal_Max_Roughness;
                    break;
                case "PEARL":
                    try
                    {
                        r.UV_Pearl_Max_Roughness = float.Parse(this.input_maxRoughness.value);
                    }
                    catch
                    {
                        r.UV_Pearl_Max_Roughness = 0f;
                    }
                    this.input_maxRoughness.value = string.Empty + r.UV_Pearl_Max_Roughness;
                    break;
                case "MILKY":
                    try
                    {
                        r.UV_Milky_Max_Roughness = float.Parse(this.input_maxRoughness.value);
                    }
                    catch
                    {
                        r.UV_Milky_Max_Roughness = 0f;
                    }
                    this.input_maxRoughness.value = string.Empty + r.UV_Milky_Max_Roughness;
                    break;
                case "SPECKLE":
                    try
                    {
                        r.UV_Speckle_Max_Roughness = float.Parse(this.input_maxRoughness.value);
                    }
                    catch
                    {
                        r.UV_Speckle_Max_Roughness = 0f;
                    }
                    this.input_maxRoughness.value = string.Empty + r.UV_Speckle_Max_Roughness;
                    break;
                case "RUBBER":
                    try
                    {
                        r.UV_Rubber_Max_Roughness = float.Parse(this.input_maxRoughness.value);
                    }
                    catch
                    {
                        r.UV_Rubber_Max_Roughness = 0f;
                    }
                    this.input_maxRoughness.value = string.Empty + r.UV_Rubber_Max_Roughness;
                    break;
            }
            this.DaeData = null;
        });
        // Noise settings feed the exported geometry data, so each edit drops DaeData as well as
        // storing the parsed value.
        EventDelegate.Add(this.input_noiseStrength.onDeselected, delegate
        {
            try
            {
                r.NoiseStrength = float.Parse(this.input_noiseStrength.value);
            }
            catch
            {
                r.NoiseStrength = 0f;
            }
            this.input_noiseStrength.value = string.Empty + r.NoiseStrength;
            this.DaeData = null;
        });
        EventDelegate.Add(this.input_noiseSize_Scale.onDeselected, delegate
        {
            try
            {
                r.NoiseSize_Sacle = float.Parse(this.input_noiseSize_Scale.value);
            }
            catch
            {
                r.NoiseSize_Sacle = 0f;
            }
            this.input_noiseSize_Scale.value = string.Empty + r.NoiseSize_Sacle;
            this.DaeData = null;
        });
        EventDelegate.Add(this.input_noiseSize_Detail.onDeselected, delegate
        {
            try
            {
                r.NoiseSize_Detail = float.Parse(this.input_noiseSize_Detail.value);
            }
            catch
            {
                r.NoiseSize_Detail = 0f;
            }
            this.input_noiseSize_Detail.value = string.Empty + r.NoiseSize_Detail;
            this.DaeData = null;
        });
        // Scratch toggles and amounts all invalidate the cached export, like the other material
        // settings.
        EventDelegate.Add(this.check_scratch.onClick, delegate
        {
            this.check_scratch.IsChecked = !this.check_scratch.IsChecked;
            r.IsEnableScratch = this.check_scratch.IsChecked;
            this.DaeData = null;
        });
        EventDelegate.Add(this.input_minScratch.onDeselected, delegate
        {
            try
            {
                r.MinScratch = float.Parse(this.input_minScratch.value);
            }
            catch
            {
                r.MinScratch = 0f;
            }
            this.input_minScratch.value = string.Empty + r.MinScratch;
            this.DaeData = null;
        });
        EventDelegate.Add(this.input_maxScratch.onDeselected, delegate
        {
            try
            {
                r.MaxScratch = float.Parse(this.input_maxScratch.value);
            }
            catch
            {
                r.MaxScratch = 0f;
            }
            this.input_maxScratch.value = string.Empty + r.MaxScratch;
            this.DaeData = null;
        });
        EventDelegate.Add(this.check_bigScratch.onClick, delegate
        {
            this.check_bigScratch.IsChecked = !this.check_bigScratch.IsChecked;
            r.IsEnableBigScratch = this.check_bigScratch.IsChecked;
            this.DaeData = null;
        });
        EventDelegate.Add(this.check_smallScratch.onClick, delegate
        {
            this.check_smallScratch.IsChecked = !this.check_smallScratch.IsChecked;
            r.IsEnableSmallScratch = this.check_smallScratch.IsChecked;
            this.DaeData = null;
        });
        EventDelegate.Add(this.check_scratchWithDirt.onClick, delegate
        {
            this.check_scratchWithDirt.IsChecked = !this.check_scratchWithDirt.IsChecked;
            r.IsEnableScratchWithDirt = this.check_scratchWithDirt.IsChecked;
            this.DaeData = null;
        });
        EventDelegate.Add(this.input_speckleNoise.onDeselected, delegate
        {
            try
            {
                r.SpeckleNoiseSize = float.Parse(this.input_speckleNoise.value);
            }
            catch
            {
                r.SpeckleNoiseSize = 0f;
            }
            this.input_speckleNoise.value = string.Empty + r.SpeckleNoiseSize;
            this.DaeData = null;
        });
#region ETC menu
        // Default lighting only adds a flag to the render parameters, so the cached geometry stays
        // valid.
        EventDelegate.Add(this.check_defaultLight.onClick, delegate
        {
            this.check_defaultLight.IsChecked = !this.check_defaultLight.IsChecked;
            Preferences.Instance.TELBEVEXRendererConfig.IsUsingDefaultLight = this.check_defaultLight.IsChecked;
        });
        // Unlike the other ETC toggles, this one clears DaeData, so the next preview exports
        // again.
        EventDelegate.Add(this.check_logoOnStud.onClick, delegate
        {
            this.check_logoOnStud.IsChecked = !this.check_logoOnStud.IsChecked;
            Preferences.Instance.TELBEVEXRendererConfig.IsUsingLegoLogoOnStud = this.check_logoOnStud.IsChecked;
            this.DaeData = null;
        });
        EventDelegate.Add(this.check_showLensFlare.onClick, delegate
        {
            this.check_showLensFlare.IsChecked = !this.check_showLensFlare.IsChecked;
            Preferences.Instance.TELBEVEXRendererConfig.IsShowLensFlare = this.check_showLensFlare.IsChecked;
        });
        EventDelegate.Add(this.check_showGround.onClick, delegate
        {
            this.check_showGround.IsChecked = !this.check_showGround.IsChecked;
            Preferences.Instance.TELBEVEXRendererConfig.IsShowGround = this.check_showGround.IsChecked;
        });
        // The picker opens with the stored ground color, and only its onOkay callback changes the
        // sprite and the config, so closing it any other way keeps the old color.
        this.eventListener_groundTile.onClick += delegate(GameObject obj)
        {
            ColorPickerDialog colorPickerDialog = ColorPickerDialog.Instantiate(Preferences.Instance.TELBEVEXRendererConfig.GroundColor);
            colorPickerDialog.onOkay += delegate(Color color)
            {
                this.sprite_ground.color = color;
                Preferences.Instance.TELBEVEXRendererConfig.GroundColor = color;
            };
        };
        EventDelegate.Add(this.check_transBg.onClick, delegate
        {
            this.check_transBg.IsChecked = !this.check_transBg.IsChecked;
            Preferences.Instance.TELBEVEXRendererConfig.IsTransBg = this.check_transBg.IsChecked;
        });
        EventDelegate.Add(this.check_hdr.onClick, delegate
        {
            this.check_hdr.IsChecked = !this.check_hdr.IsChecked;
            Preferences.Instance.TELBEVEXRendererConfig.IsUsingHdr = this.check_hdr.IsChecked;
        });
        // Unparseable intensity falls back to 1 rather than 0, unlike most numeric fields here.
        EventDelegate.Add(this.inputField_hdrIntensity.onDeselected, delegate
        {
            try
            {
                Preferences.Instance.TELBEVEXRendererConfig.HdrEffect = float.Parse(this.inputField_hdrIntensity.value);
            }
            catch
            {
                Preferences.Instance.TELBEVEXRendererConfig.HdrEffect = 1f;
            }
            this.inputField_hdrIntensity.value = string.Empty + Preferences.Instance.TELBEVEXRendererConfig.HdrEffect;
        });
        // The chosen name becomes the environment map path HDR/<name>.hdr in the render
        // parameters.
        this.popupListRoot_hdr.onSelectMenuItem += delegate(SBMenuItem item)
        {
            this.label_hdr.text = item.OriginalText;
            Preferences.Instance.TELBEVEXRendererConfig.HdrName = this.label_hdr.text;
        };
        this.popupListRoot_hdrOption.onSelectMenuItem += delegate(SBMenuItem item)
        {
            this.label_hdrOption.text = item.OriginalText;
            Preferences.Instance.TELBEVEXRendererConfig.HdrOption = this.label_hdrOption.text;
        };
        // Bad input stores 10 samples; the stored count is what RequestRenderForPreview sends.
        EventDelegate.Add(this.inputField_Samples.onDeselected, delegate
        {
            try
            {
                Preferences.Instance.TELBEVEXRendererConfig.Samples = int.Parse(this.inputField_Samples.value);
            }
            catch
            {
                Preferences.Instance.TELBEVEXRendererConfig.Samples = 10;
            }
            this.inputField_Samples.value = string.Empty + Preferences.Instance.TELBEVEXRendererConfig.Samples;
        });
        // Forces a preview at 600x380, exporting first if DaeData was cleared.
        this.eventListener_refreshPreview.onClick += delegate(GameObject obj)
        {
            this.UpdatePreviewTexture(600, 380);
        };
        // These two boxes only steer OnUpLoad and are not saved into the config.
        EventDelegate.Add(this.check_renderWithSteps.onClick, delegate
            {
                this.check_renderWithSteps.IsChecked = !this.check_renderWithSteps.IsChecked;
            });
        EventDelegate.Add(this.check_renderWithRotation.onClick, delegate
            {
                this.check_renderWithRotation.IsChecked = !this.check_renderWithRotation.IsChecked;
            });
        // Uses onChange rather than onDeselected, so the static cache follows every edit even if
        // the dialog closes while the field has focus.
        EventDelegate.Add(this.inputField_CustomOption.onChange, delegate
            {
                TELBEVEXRenderDialog.cachedCustomOption = this.inputField_CustomOption.value;
            });

#endregion
    }

	/// <summary>
	/// When DaeData exists it starts the preview coroutine at once. Otherwise it asks MenuHandler
	/// to export and passes a callback that re-enters this method with the same size, which takes
	/// the first branch only if DaeData is non-null by then.
	/// </summary>
	private void UpdatePreviewTexture(int width = 160, int height = 120)
	{
		if (this.DaeData != null)
		{
			base.StartCoroutine(this.renderPreview_CO(this.DaeData, width, height));
			return;
		}
		MenuHandler.Current.HandleRenderImage_TELBEVEX(delegate
		{
			this.UpdatePreviewTexture(width, height);
		});
	}

	/// <summary>
	/// Exports the model as Collada with the given geometry, then in the export callback writes a
	/// copy to debug.dae in the cache directory and requests a 600x380 preview. width and height
	/// only size the new Texture2D; LoadImage then resizes it to match the decoded image.
	/// </summary>
	public IEnumerator renderPreview_CO(byte[] geometryData, int width, int height)
	{
		string filePath = StudioPathInfoManager.DefaultCachedAppDataDirectory + "preview.dae";
		yield return BelleMex.Instance.exportModelAsCollada_Eyesight(filePath, BelleMex.Instance.LoadedFile, geometryData, null, null, delegate(byte[] data)
		{
			File.WriteAllBytes(StudioPathInfoManager.DefaultCachedAppDataDirectory + "debug.dae", data);
			// This request runs synchronously inside the callback, so the frame waits until the
			// preview server replies; a null result leaves the old preview in place.
			byte[] imageData = TELBEVEXRenderDialog.RequestRenderForPreview(data, 600, 380, 50);
			if (imageData != null)
			{
				Texture2D texture2D = new Texture2D(width, height);
				texture2D.LoadImage(imageData);
				// Unity textures are not garbage collected, so the previous preview texture is
				// destroyed before it is replaced.
				if (this.texture.mainTexture != null)
				{
					UnityEngine.Object.DestroyImmediate(this.texture.mainTexture, true);
				}
				this.texture.mainTexture = texture2D;
			}
		});
		yield break;
	}

	/// <summary>
	/// Widgets are filled before handlers are attached. The filter tag and shadow registered here
	/// are removed again in OnDestroy, and the first preview is requested at once.
	/// </summary>
	private void Start()
	{
		this.initComponents();
		this.initEventHandler();
		UICamera.filterEventNotifyByTag.Add("PopUpDialog");
		PanelForOverlay.ShowShadow();
		this.UpdatePreviewTexture(600, 380);
	}

    /// <summary>
    /// Builds the comma-separated render arguments from a config, defaulting to the stored
    /// preferences. For example, with default light and ground on, HDR, lens flare and transparency
    /// off, ground color (1, 0.5, 0) and custom text "--foo  --bar", it returns
    /// --device,CUDA,--device-occupation,7,--daewindingorder,clockwise,--defaultlight,--ground,--ground-red,1,--ground-green,0.5,--ground-blue,0,--foo,--bar.
    /// </summary>
    private static string getParamForTELBEVEXRender(TELBEVEXRendererConfig config = null)
    {
        if (config == null)
        {
            config = Preferences.Instance.TELBEVEXRendererConfig;
        }
        Debug.Log(config.SlopeBump);
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        // These three device and winding options open every parameter string, so the result is
        // never empty.
        stringBuilder.Append("--device,CUDA");
        stringBuilder.Append(",--device-occupation,7");
        stringBuilder.Append(",--daewindingorder,clockwise");
        if (config.IsUsingDefaultLight)
        {
            stringBuilder.Append(",--defaultlight");
        }
        if (config.IsShowLensFlare)
        {
            stringBuilder.Append(",--postprocess,LENS_FLARE,--showlight");
        }
        // A colored ground is sent only when HDR is off; otherwise, including whenever HDR is on,
        // IsShowShadowGround decides whether a shadow-only ground is added.
        if (config.IsShowGround && !config.IsUsingHdr)
        {
            stringBuilder.Append(",--ground");
            // Invariant culture keeps the decimal point a dot, since a culture that writes a comma
            // as the decimal separator would split one number into two arguments.
            stringBuilder.Append(",--ground-red," + config.GroundColor.r.ToString(System.Globalization.CultureInfo.InvariantCulture));
            stringBuilder.Append(",--ground-green," + config.GroundColor.g.ToString(System.Globalization.CultureInfo.InvariantCulture));
            stringBuilder.Append(",--ground-blue," + config.GroundColor.b.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        else if (config.IsShowShadowGround)
        {
            stringBuilder.Append(",--shadow-ground");
        }
        if (config.IsTransBg)
        {
            stringBuilder.Append(",--transparent");
        }
        // With HDR on, the environment map, projection, a no-light preset and the intensity are
        // appended, and --defaultlight is appended again even if the light toggle already added
        // it.
        if (config.IsUsingHdr)
        {
            stringBuilder.Append(",--env-map,HDR/" + config.HdrName + ".hdr");
            stringBuilder.Append(",--env-projection," + config.HdrOption);
            stringBuilder.Append(",--defaultlight,--preset,NO_LIGHT");
            stringBuilder.Append(",--env-effect," + config.HdrEffect.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // Custom options come from the static cache typed in the dialog, not from the config
        // argument, so every request includes them.
        if (!string.IsNullOrEmpty(cachedCustomOption))
        {
            // Splits on single spaces only; runs of spaces give empty pieces, which are skipped,
            // while tabs stay inside a piece.
            string[] sp = cachedCustomOption.Split(' ');
            for (int i = 0; i < sp.Length; ++i )
            {
                if (string.IsNullOrEmpty(sp[i]))
                    continue;
                stringBuilder.Append("," + sp[i]);
            }
        }
        return stringBuilder.ToString();
    }

	/// <summary>
	/// Builds a preview request: base parameters plus width, height and the stored Samples
	/// preference, sent to the preview server with a garvedex flag and, for catalog exports, the
	/// setting file.
	/// </summary>
	public static byte[] RequestRenderForPreview(byte[] data, int width = 600, int height = 380, int samples = 50)
	{
		string param = TELBEVEXRenderDialog.getParamForTELBEVEXRender(null);
		if (!string.IsNullOrEmpty(param))
		{
			param += ",";
		}
		param = param + "--width," + width;
		param = param + ",--height," + height;
		param = param + ",--samples," + Preferences.Instance.TELBEVEXRendererConfig.Samples;
		// Asks the front server for an available preview server; this call waits for the reply and
		// throws if the server cannot be reached.
		string serverAddr = TELBEVEXRenderDialog.RequestAvailableServerAddr(true);
		// The preview is then sent to port 3005 on the render host.
		serverAddr = "http://" + renderServerHost + ":3005";
		string url = serverAddr + "/renderPreview?param=" + param;
		url += "&garvedex=true";
		string setting = string.Empty;
		// The setting parameter is added only for catalog exports; otherwise the URL carries none.
		if (ColladaExporter.IS_FOR_CATALOG)
		{
			setting = WWW.EscapeURL(settingFilePathForSoho);
		}
		if (!string.IsNullOrEmpty(setting))
		{
			url = url + "&setting=" + setting;
		}
		return TELBEVEXRenderDialog.RequestRender(url, data);
	}

	/// <summary>
	/// Builds a full render job for the front server: escaped file name and mail address (null mail
	/// becomes empty), base parameters, width and samples. No height is sent, and the setting file
	/// is added only for catalog exports.
	/// </summary>
	public static byte[] RequestRender(string modelName, string mailTo, byte[] data, int width = 2048, int samples = 512, TELBEVEXRendererConfig config = null)
	{
		string param = TELBEVEXRenderDialog.getParamForTELBEVEXRender(config);
		if (!string.IsNullOrEmpty(param))
		{
			param += ",";
		}
		param = param + "--width," + width;
		param = param + ",--samples," + samples;
		string url = frontServerAddr + "/render?filename=" + WWW.EscapeURL(modelName) + "&mailTo=" + WWW.EscapeURL(mailTo ?? string.Empty) + "&param=" + param;
		string setting = string.Empty;
		if (ColladaExporter.IS_FOR_CATALOG)
		{
			setting = WWW.EscapeURL(settingFilePathForSoho);
		}
		if (!string.IsNullOrEmpty(setting))
		{
			url = url + "&setting=" + setting;
		}
		Debug.Log(url);
		
		return TELBEVEXRenderDialog.RequestRender(url, data);
	}
	
	/// <summary>
	/// Like RequestRender but sends to port 3015 at render_soho, with no mail address, and always
	/// adds the setting file whatever IS_FOR_CATALOG says.
	/// </summary>
	public static byte[] RequestRenderForSoho(string modelName, string mailTo, byte[] data, int width = 2048, int samples = 512, TELBEVEXRendererConfig config = null)
	{
		string param = TELBEVEXRenderDialog.getParamForTELBEVEXRender(config);
		if (!string.IsNullOrEmpty(param))
		{
			param += ",";
		}
		param = param + "--width," + width;
		param = param + ",--samples," + samples;
		string url = "http://" + renderServerHost + ":3015/render_soho?filename=" + WWW.EscapeURL(modelName) + "&param=" + param;
		string setting = WWW.EscapeURL("../TELBEVEX Eyesight_0423/settings_soho.xml");
		url = url + "&setting=" + setting;
		Debug.Log(url);
		return TELBEVEXRenderDialog.RequestRender(url, data);
	}

	/// <summary>
	/// GETs the front server, at availableServer?preview=true when isForPreview is set or at the
	/// bare address otherwise, reads the whole body and returns it as text decoded with the
	/// platform default encoding. Unlike RequestRender it sets no proxy, and network or HTTP errors
	/// propagate as exceptions.
	/// </summary>
	private static string RequestAvailableServerAddr(bool isForPreview = true)
	{
		string url = frontServerAddr;
		if (isForPreview)
		{
			url += "/availableServer?preview=true";
		}
		HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
		
		byte[] bytes;
		using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
		using (Stream responseStream = httpWebResponse.GetResponseStream())
		using (MemoryStream memoryStream = new MemoryStream())
		{
			int count;
			byte[] buffer = new byte[1024];
			// Reads 1024-byte chunks until Read returns 0, so bodies of any length are collected.
			while ((count = responseStream.Read(buffer, 0, buffer.Length)) > 0)
			{
				memoryStream.Write(buffer, 0, count);
			}
			bytes = memoryStream.ToArray();
			Debug.Log(System.Text.Encoding.Default.GetString(bytes));
			return System.Text.Encoding.Default.GetString(bytes);
		}
	}

	/// <summary>
	/// POSTs the data bytes as the request body and returns the whole response body. A failure
	/// while opening or writing the request stream is logged and returns null, but exceptions from
	/// GetResponse, such as an HTTP error status, reach the caller. Null data throws before any
	/// request is sent.
	/// </summary>
	private static byte[] RequestRender(string url, byte[] data)
	{
		HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
		// A proxy configured in PriviNexManager is applied to every render and preview request
		// sent through this method.
		if (PriviNexManager.Instance.WebProxyInstance != null)
		{
			httpWebRequest.Proxy = PriviNexManager.Instance.WebProxyInstance;
		}
		httpWebRequest.ContentType = "multipart/form-data;";
		httpWebRequest.Method = "POST";
		httpWebRequest.KeepAlive = true;
		httpWebRequest.Accept = "application/json, text/javascript, */*; q=0.01";
		httpWebRequest.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/49.0.2623.112 Safari/537.36";
		httpWebRequest.Headers.Add("Accept-Encoding", "gzip, deflate");
		httpWebRequest.Headers.Add("Accept-Language", "en-US,en;q=0.8,ko;q=0.6");
		// The bytes are copied through a MemoryStream into payload, which gives the same bytes as
		// the input and an exact length for ContentLength.
		MemoryStream memoryStream = new MemoryStream();
		byte[] source = data;
		memoryStream.Write(source, 0, source.Length);
		byte[] payload = memoryStream.ToArray();
		memoryStream.Close();
		// ContentLength must be set before GetRequestStream, and exactly that many bytes are
		// written.
		httpWebRequest.ContentLength = (long)payload.Length;
		try
		{
			Stream requestStream = httpWebRequest.GetRequestStream();
			requestStream.Write(payload, 0, payload.Length);
			requestStream.Close();
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return null;
		}
		HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
		Stream stream;
		// The request advertises gzip and HttpWebRequest does not decompress by itself here, so a
		// gzip body is wrapped in a GZipStream; any other encoding is read as it comes.
		if (httpWebResponse.ContentEncoding.Equals("gzip"))
		{
			stream = new Unity.IO.Compression.GZipStream(httpWebResponse.GetResponseStream(), Unity.IO.Compression.CompressionMode.Decompress);
		}
		else
		{
			stream = httpWebResponse.GetResponseStream();
		}
		byte[] result;
		using (MemoryStream resultStream = new MemoryStream())
		{
			int count;
			byte[] buffer = new byte[1024];
			// Copies the possibly decompressed stream in 1024-byte chunks until it ends, so the
			// returned array is the whole image or reply.
			while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
			{
				resultStream.Write(buffer, 0, count);
			}
			result = resultStream.ToArray();
		}
		// Closing the response also releases its stream and the connection it was holding.
		httpWebResponse.Close();
		return result;
	}

}
