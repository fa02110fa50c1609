/*
 * Holds one render job's settings, target files, status and runtime handles, and converts the
 * saved part to and from JSON with LitJson. The string constructor reads the same keys that
 * ToJsonData writes, then builds the log summaries through SetTelbevexRenderInfo, so a reloaded
 * job can report at once. GetInfoStr combines status and timing with those summaries into three
 * JSON strings. The summaries must exist first, built either by that constructor or by a direct
 * call to SetTelbevexRenderInfo.
 */
using System;
using LitJson;
using System.Diagnostics;
using System.Threading;

public class RenderInfo {
    public TELBEVEXRendererConfig config;
    public TELBEVEXCameraInfo cameraInfo;
    public bool shouldTurnOffGround;

    public string daeFile;
    public string targetFile;

    public int numParts;
    public RenderStatus status;
    public RenderErrorCode errorCode;

    //log
    private JsonData jDataTelbevexRenderInfo;
    /// <summary>
    /// Animation summary, set to null by SetTelbevexRenderInfo when the config is not an animation;
    /// that null becomes the third entry returned by GetInfoStr.
    /// </summary>
    private JsonData jDataTelbevexRenderAnimInfo;

    /// <summary>
    /// Start and finish times are not written by ToJsonData; GetInfoStr only subtracts them for the
    /// elapsed time.
    /// </summary>
    public DateTime startedAt;
    public DateTime finishedAt;

    /// <summary>
    /// The process, thread and abort flag are runtime-only and left out of ToJsonData, so they are
    /// unset after a reload from JSON.
    /// </summary>
    public Process rendererProcess;

    public Thread thread;
    public bool isThreadAbortedByUser;

    public RenderInfo () {
    }

    /// <summary>
    /// Expects the object written by ToString. Config was stored as a JSON string and is read back
    /// through ToString, while cameraInfo is a nested object that is serialized again with ToJson
    /// before parsing. Status and errorCode names must match the enum members, and Enum.Parse,
    /// bool.Parse and int.Parse throw on a malformed value.
    /// </summary>
    public RenderInfo (string contents) {
        JsonData contentsJson = JsonMapper.ToObject (contents);
        this.config = new TELBEVEXRendererConfig(((JsonData)contentsJson["config"]).ToString());
        this.cameraInfo = new TELBEVEXCameraInfo(contentsJson["cameraInfo"].ToJson());
        this.shouldTurnOffGround = bool.Parse(((JsonData)contentsJson["shouldTurnOffGround"]).ToString());
        this.daeFile = ((JsonData)contentsJson["daeFile"]).ToString();
        this.targetFile = ((JsonData)contentsJson["targetFile"]).ToString();
        this.numParts = int.Parse(((JsonData)contentsJson["numParts"]).ToString());
        this.status = (RenderStatus)Enum.Parse(typeof(RenderStatus), ((JsonData)contentsJson["status"]).ToString());
        this.errorCode = (RenderErrorCode)Enum.Parse(typeof(RenderErrorCode), ((JsonData)contentsJson["errorCode"]).ToString());
        SetTelbevexRenderInfo (this.config);
    }

    public JsonData ToJsonData () {
        JsonData jData = new JsonData();
        // Config goes in as its string form rather than as a nested object; the string constructor
        // relies on that.
        jData ["config"] = this.config.ToString ();
        jData ["cameraInfo"] = this.cameraInfo.ToJsonData ();
        jData ["shouldTurnOffGround"] = this.shouldTurnOffGround;
        jData ["daeFile"] = this.daeFile;
        jData ["targetFile"] = this.targetFile;
        jData ["numParts"] = this.numParts;
        jData ["status"] = this.status.ToString ();
        jData ["errorCode"] = this.errorCode.ToString ();
        return jData;
    }

    public override string ToString () {
        JsonData jData = ToJsonData ();
        return jData.ToJson ();
    }

    /// <summary>
    /// Returns the job summary, the settings summary and the animation summary (or null) as JSON
    /// strings. If finishedAt is 2 minutes 30 seconds after startedAt, "Elapsed time" is
    /// "00:02:30".
    /// </summary>
    public string[] GetInfoStr () {
        JsonData converter = new JsonData ();
        converter ["Activity"] = "render image";
        converter ["Renderer"] = "Eyesight";
        converter ["Status"] = this.status.ToString();
        // The ErrorCode key appears only when the code is not None.
        if(this.errorCode != RenderErrorCode.None)
            converter ["ErrorCode"] = this.errorCode.ToString();
        converter ["Elapsed time"] = this.finishedAt.Subtract (this.startedAt).ToString ();
        converter ["NumParts"] = this.numParts;
        // Throws if SetTelbevexRenderInfo has never been called, since the settings summary is
        // null.
        return new string[3]{ converter.ToJson (), this.jDataTelbevexRenderInfo.ToJson ()
            ,(this.jDataTelbevexRenderAnimInfo == null)?null:this.jDataTelbevexRenderAnimInfo.ToJson ()
        };
    }
    /// <summary>
    /// Rebuilds both summaries from conf; it must be called again after the config changes so that
    /// the logs match it.
    /// </summary>
    public void SetTelbevexRenderInfo (TELBEVEXRendererConfig conf) {
        jDataTelbevexRenderInfo = new JsonData ();
        jDataTelbevexRenderInfo ["Format"] = conf.ImageFormat.ToString ();
        jDataTelbevexRenderInfo ["Size"] = conf.ImageWidth + "x" + conf.ImageHeight;
        jDataTelbevexRenderInfo ["Samples"] = conf.Samples.ToString ();
        jDataTelbevexRenderInfo ["Ground"] = conf.IsShowGround.ToString ();
        jDataTelbevexRenderInfo ["IsTrans"] = conf.IsTransBg.ToString ();
        jDataTelbevexRenderInfo ["Light"] = conf.LightType.ToString ();
        jDataTelbevexRenderInfo ["GPU"] = conf.IsUsingGPU.ToString ();
        jDataTelbevexRenderInfo ["StudLogo"] = conf.IsUsingLegoLogoOnStud.ToString ();
        // UV degradation and scratch entries are written only when enabled, and as JSON booleans,
        // while the other flags are stored as strings.
        if (conf.IsEnableUVDegradation)
            jDataTelbevexRenderInfo ["UVDegradation"] = conf.IsEnableUVDegradation;
        if (conf.IsEnableScratch)
            jDataTelbevexRenderInfo ["Scratches"] = conf.IsEnableScratch;
        // Cleared first so a non-animation config leaves no animation summary from an earlier
        // call.
        this.jDataTelbevexRenderAnimInfo = null;
        if (conf.IsAnim) {
            this.jDataTelbevexRenderAnimInfo = new JsonData ();
            JsonData anim = new JsonData ();
            anim["FPS"] = conf.Anim_FPS;
            anim["Dur"] = conf.Anim_Duration;
            // Building sequence and rotation are nested objects, added only when their options are
            // on; Falling appears only when it is true.
            if(conf.Anim_IsShowBuildingSeq){
                JsonData buildingseq = new JsonData();
                buildingseq["Type"] = conf.Anim_BuildingSeqType.ToString();
                buildingseq["DurRatio"] = conf.Anim_BuildingSeqRatio.ToString();
                if(conf.Anim_BuildingSeqBrickFalling)
                    buildingseq["Falling"] = true.ToString();
                anim["BuildingSeq"] = buildingseq;
            }

            if(conf.Anim_IsShowRotation){
                JsonData rotation = new JsonData();
                rotation["Speed"] = conf.Anim_RotationSpeed;
                rotation["Dir"] = (conf.Anim_IsRotateCW) ? "CW" : "CCW";
                anim["Rotation"] = rotation;
            }

            this.jDataTelbevexRenderAnimInfo ["Anim"] = anim;
        }
    }
}
