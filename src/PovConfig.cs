/*
 * Holds the settings for one POV-Ray export or render job: camera pose, image size and format,
 * quality and LGEO choices, and a long list of material constants. Both constructors start from
 * loadsettings. The JSON constructor then overwrites exactly the keys that ToJsonData writes, so
 * every other field comes back at its default after a save and load. SetCameraSetting copies a
 * viewport camera into the camera fields. getAspectRatioString rewrites m_width and m_height,
 * which the ImageHeight getter reads whenever an aspect ratio is selected.
 */
using UnityEngine;
using LitJson;
using System;
public class PovConfig
{
    /// <summary>
    /// Written by ToJsonData as bool text and read back with bool.Parse. Every value in the JSON
    /// form is a string, never a native JSON number or boolean.
    /// </summary>
    public bool IsQueueItem;
    public string ioPath;
    public string povPath;
    public string filePath;
    public float cameraFov;
    /// <summary>
    /// Filled from the orbit control's transform and target by SetCameraSetting. Serialized as
    /// Vector3Utility text rather than as separate x, y and z keys.
    /// </summary>
    public Vector3 cameraPosition;
    public Vector3 cameraTargetPos;
    public Vector3 cameraUp;
    public CameraControlInfo cameraControlInfo;
    /// <summary>
    /// loadsettings sets the two image sizes but not the light position, image format or render
    /// quality. A default-constructed config therefore keeps those enums at their zero value and
    /// the format null until a setter or the JSON constructor assigns them.
    /// </summary>
    PovrayPref.LightPositionT m_lightPositionType;
    float m_imageWidth;
    float m_imageHeight;
    string m_imageFormat;
    PovrayPref.RenderQualityT m_renderQuality;

    public PovConfig()
    {
        // Runs first in both constructors, so any field the JSON constructor does not read keeps
        // these defaults.
        loadsettings();
    }
    public PovConfig(string contents)
        : this()
    {
        // Every key is indexed without a presence check, and every value is parsed from its
        // ToString text. This matches the all-string layout that ToJsonData produces.
        JsonData data = JsonMapper.ToObject(contents);
        IsQueueItem = bool.Parse(data["IsQueueItem"].ToString());
        ioPath = data["ioPath"].ToString();
        povPath = data["povPath"].ToString();
        filePath = data["filePath"].ToString();
        cameraFov = float.Parse(data["cameraFov"].ToString());
        cameraPosition = Vector3Utility.parstString(data["cameraPosition"].ToString());
        cameraTargetPos = Vector3Utility.parstString(data["cameraTargetPos"].ToString());
        cameraUp = Vector3Utility.parstString(data["cameraUp"].ToString());
        // The camera control state is nested as its own serialized string and rebuilt by
        // CameraControlInfo's string constructor.
        cameraControlInfo = new CameraControlInfo(data["cameraControlInfo"].ToString());
        // Enums are stored by member name. Renaming a member of LightPositionT, RenderQualityT or
        // UseLgeoT stops older saved text from parsing.
        m_lightPositionType = (PovrayPref.LightPositionT)Enum.Parse(typeof(PovrayPref.LightPositionT), data["lightPositionType"].ToString());
        m_imageWidth = float.Parse(data["imageWidth"].ToString());
        m_imageHeight = float.Parse(data["imageHeight"].ToString());
        m_imageFormat = data["imageFormat"].ToString();
        m_renderQuality = (PovrayPref.RenderQualityT)Enum.Parse(typeof(PovrayPref.RenderQualityT), data["renderQuality"].ToString());
        m_useLgeo = (PovConfig.UseLgeoT)Enum.Parse(typeof(PovConfig.UseLgeoT), data["useLgeo"].ToString());
        m_quality = int.Parse(data["quality"].ToString());
        m_shadowSoftness = int.Parse(data["shadowSoftness"].ToString());
        m_maxTraceLevel = int.Parse(data["maxTraceLevel"].ToString());
        m_floor = bool.Parse(data["floor"].ToString());
        m_floorColor = MyColorUtil.ParseStringToColor(data["floorColor"].ToString());
    }

    public PovrayPref.LightPositionT LightPositionType
    {
        get { return m_lightPositionType; }
        set { m_lightPositionType = value; }
    }
    public float ImageWidth
    {
        get { return m_imageWidth; }
        set { m_imageWidth = value; }
    }
    public float ImageHeight
    {
        get
        {
            // -1 returns the stored height. Otherwise the height follows the width and the
            // m_width:m_height ratio, e.g. width 1920 with 16:9 gives 1920 / 16 * 9 = 1080. Those
            // two fields only change to the selected ratio inside getAspectRatioString, so call it
            // after changing the selection and before reading this.
            if (m_selectedAspectRatio == -1)
                return m_imageHeight;
            //Aspect Ratio 有設定時要動態計算
            return ImageWidth / m_width * m_height;
        }
        // The setter always stores the independent height, even while a ratio is selected.
        // ToJsonData serializes this stored value.
        set { m_imageHeight = value; }
    }
    public string ImageFormat
    {
        get { return m_imageFormat; }
        set { m_imageFormat = value; }
    }
    public PovrayPref.RenderQualityT RenderQuality
    {
        get { return m_renderQuality; }
        set { m_renderQuality = value; }
    }

    /// <summary>
    /// The enum values are ordered None 0, ColorOnly 1, All 2, so these tests nest. All passes all
    /// three, ColorOnly passes the first two, and None passes none.
    /// </summary>
    public bool IsUseLgeo() { return m_useLgeo > UseLgeoT.None; }
    public bool IsUseLgeoColor() { return m_useLgeo >= UseLgeoT.ColorOnly; }
    public bool IsUseLgeoModel() { return m_useLgeo == UseLgeoT.All; }

    /// <summary>
    /// Turns the stud-logo choice into the m_quality level: 3 with logos and 2 without. 2 is also
    /// the loadsettings default.
    /// </summary>
    public static int GetQualityByLogo(bool isShowLogo)
    {
        return isShowLogo ? 3 : 2;
    }

    /// <summary>
    /// Sets the custom-quality options together. Switching LGEO off selects ColorOnly, not None, so
    /// IsUseLgeo and IsUseLgeoColor stay true and only IsUseLgeoModel turns false.
    /// </summary>
    public void SetDetails(bool isUseLgeo, bool isShowStudLogo, int shadowSoftness, int maxTraceLevel)
    {
        m_useLgeo = (isUseLgeo) ? UseLgeoT.All : UseLgeoT.ColorOnly;
        m_quality = GetQualityByLogo(isShowStudLogo);     //Stud logo
        m_shadowSoftness = shadowSoftness;
        m_maxTraceLevel = maxTraceLevel;
    }

    /// <summary>
    /// A null argument falls back to the current viewport's camera or orbit control, which requires
    /// ViewportsManager to have a current viewport.
    /// </summary>
    public void SetCameraSetting(Camera camera = null,
        OrbitControl orbitControl = null)
    {
        if (camera == null) { camera = ViewportsManager.Instance.CurrentViewport.ViewportCamera_go.GetComponent<Camera>(); }
        cameraFov = camera.fieldOfView;

        if (orbitControl == null) { orbitControl = ViewportsManager.Instance.CurrentViewport.OrbitControl; }
        // A new CameraControlInfo is filled on every call. The orthographic flag and size are
        // assigned after exportTo, so the Camera's values are the ones kept.
        cameraControlInfo = new CameraControlInfo();
        orbitControl.exportTo(cameraControlInfo);
        cameraControlInfo.isOrthographicMode = camera.orthographic;
        cameraControlInfo.orthographicScale = camera.orthographicSize;

        // Position and up come from the orbit control's transform and the target from its
        // targetPos. The Camera argument supplies only field of view and projection data.
        Transform trans = orbitControl.transform;
        cameraPosition = trans.position;
        cameraTargetPos = orbitControl.targetPos;
        cameraUp = trans.up;
    }

    /// <summary>
    /// ToJsonData persists these names, and the IsUseLgeo methods compare their numeric order, so
    /// both must stay stable.
    /// </summary>
    public enum UseLgeoT
    {
        //C# 的enum索引值不會隨加減變動。
        None = 0,      //省略，負值無效
        ColorOnly = 1,   //Use LGEO colors only
        All = 2,    //Use LGEO colors and models
    };
    public UseLgeoT m_useLgeo;
    public bool m_primSub;
    public bool m_noLightGeom;
    public float m_seamWidth;
    public bool m_edges;
    public bool m_conditionalEdges;
    public float m_width;
    public float m_height;
    public float m_xPan;
    public float m_yPan;
    public float m_radius;
    public bool m_findReplacements;
    public bool m_inlinePov;
    public bool m_hideStuds;
    public bool m_smoothCurves;
    public bool m_unmirrorStuds;
    public int m_quality;
    public int m_shadowSoftness;
    public int m_maxTraceLevel;
    public bool m_floor;
    public UnityEngine.Color m_floorColor;
    public long m_floorAxis;
    public bool m_refls;
    public bool m_shads;
    public bool m_mesh2;
    /// <summary>
    /// Chooses a branch in getAspectRatioString. -1 keeps width and height independent, 0 and 2 to
    /// 5 are fixed ratios, 6 formats the current m_width/m_height, 7 uses m_customAspectRatio, and
    /// any other value, 1 included, falls to 4:3.
    /// </summary>
    public long m_selectedAspectRatio;	//Aspect Ratio:1:1~2.35:1
    //Custom Aspect Ratio:1.5
    public float m_customAspectRatio;
    //Width, Height 看m_selectAspectRatio設定動態運算。-1的時候是獨立的
    public Color m_backgroundColor;
    public float m_edgeRadius;
    public float m_ambient;
    public float m_diffuse;
    public float m_refl;
    public float m_phong;
    public float m_phongSize;
    public float m_transRefl;
    public float m_transTransmit;
    public float m_transFilter;
    public float m_transIoR;
    public float m_rubberRefl;
    public float m_rubberPhong;
    public float m_rubberPhongSize;
    public float m_chromeRefl;
    public float m_chromeAmbient;
    public float m_chromeDiffuse;
    public float m_chromeBril;
    public float m_chromeSpec;
    public float m_chromeRough;
    public string m_fileVersion;
    /// <summary>
    /// Resets every field from m_useLgeo through m_fileVersion, plus the two image sizes. Camera
    /// fields, paths, IsQueueItem, light position, format and render quality are left as they are.
    /// </summary>
    public void loadsettings()
    {
        m_primSub = true;     //Override POV-RAY's default, return "true"            
        m_noLightGeom = false;
        m_seamWidth = 0.325f;      //1 = 20ldu; 0.325 equals 5.2 ldu
                                   //subtracted from the bounds of the mesh on all inner edges of the mesh.
                                   // 設定過小，mesh的方塊格子間的縫隙看起來就會比較大
        m_edges = false;
        m_conditionalEdges = false;
        //POV: image_width, image_height, unit pixels.
        m_imageWidth = 1024;
        m_imageHeight = 768;
        // 4:3 matches the default branch of getAspectRatioString. These values only affect
        // ImageHeight once m_selectedAspectRatio is not -1.
        m_width = 4;        //Default 4
        m_height = 3;       //Default 3
        m_xPan = 0;         //0
        m_yPan = 0;         //0
        m_radius = 0;       //0
        m_findReplacements = false; //Find and use custom replacement LDraw part files 關
        m_useLgeo = UseLgeoT.All;//LGEO or standard                       
        m_inlinePov = true;          //inline checkbox enable(using inline povray file), checked/Embeded Using Crispy's mesh
        m_smoothCurves = true;       //strongly recommended
        m_hideStuds = false;//Hide studs check
        m_unmirrorStuds = true;//Unmirror Studs   
        m_quality = 2;       //2 = 標準
        m_shadowSoftness = 0;       //points = 1, Default = 0
        m_maxTraceLevel = 4;
        m_floor = true;
        m_floorAxis = 1;            //Y-axis "up"
        m_refls = true;
        m_shads = true;
        m_mesh2 = true;
        // -1 makes ImageHeight return the stored 768 unchanged.
        m_selectedAspectRatio = -1;
        m_customAspectRatio = 1.5f;
        m_backgroundColor = new Color(1f, 1f, 1f, 1f);
        m_floorColor = new Color(0.8f, 0.8f, 0.8f, 1);
        m_edgeRadius = 0.15f;       //edge 的線寬
        m_ambient = 0;//environment light
        m_diffuse = 1;//Diffuse = 1是control how bright the brick is whem lit directly
        m_refl = 0.025f;
        m_phong = 1;//On the Material tab, Plastic Phong is the larger of the two highlights (white) on the brick.
        m_phongSize = 40;//On the Material tab, Plastic Phong Size controls the size of the white highlight.
                         //smaller value means a broader highlight.
                         //Value of 40 gives a small, very bright highlight.
        m_transRefl = 0.015f;//Trans Reflectivity
        m_transFilter = 0.75f;       //Trans Filter: 不透明程度
        m_transTransmit = 0.15f;     //Trans Transmission
        m_transIoR = 1.25f;          //Trans Index Refraction
        m_rubberRefl = 0f;          //Rubber Reflectivity
        m_rubberPhong = 0.1f;        //Rubber Phong
        m_rubberPhongSize = 10;     //Rubber Phong Size
        m_chromeAmbient = 0.25f;     //Chrome Ambient
        m_chromeDiffuse = 0.6f;      //Chrome Diffuse
        m_chromeRefl = 0.5f;         //Chrome Reflectivity
        m_chromeBril = 5;            //Chrome Brilliance
        m_chromeSpec = 0.7f;         //Chrome Specularity
        m_chromeRough = 0.01f;       //Chrome Roughness
        m_fileVersion = "3.7";
    }

    /// <summary>
    /// Returns the aspect expression for the scene text. As a side effect it sets m_width and
    /// m_height to the chosen ratio, which ImageHeight then divides by. Cases -1 and 6 leave both
    /// fields as they are, and -1 returns a symbolic expression in the image size instead of
    /// numbers.
    /// </summary>
    public string getAspectRatioString()
    {
        switch (m_selectedAspectRatio)
        {
            case -1:            //Same as imagin width/height
                return "image_width/image_height";
            case 0:
                m_width = 5; m_height = 4;
                return "5/4";
            case 2:
                m_width = 3; m_height = 2;
                return "3/2";
            case 3:
                m_width = 5; m_height = 3;
                return "5/3";
            case 4:
                m_width = 16; m_height = 9;
                return "16/9";
            // 2.35:1 is kept as 235:100 so the ratio fields stay whole. With width 2350,
            // ImageHeight gives 2350 / 235 * 100 = 1000.
            case 5:
                m_width = 235; m_height = 100;
                return "2.35";
            case 6:         //custom
                return PovHelper.floatToString(m_width, 6) + "/"
                    + PovHelper.floatToString(m_height, 6);
            // The custom ratio is m_customAspectRatio over 1, formatted to at most six decimals.
            // The default 1.5 returns "1.5", and ImageHeight becomes 1024 / 1.5 ≈ 682.7.
            case 7:
                m_width = m_customAspectRatio; m_height = 1;
                return PovHelper.floatToString(m_width / m_height, 6);
            // Covers 1 and every unlisted value, resetting the ratio fields to the loadsettings
            // defaults.
            default:                    //4:3
                m_width = 4; m_height = 3;
                return "4/3";
        }
    }

    //由VerticalFov轉接一下HorizontalFov
    public float getHFov(float verticalFov)
    {
        // Passes the stored sizes truncated to int, using m_imageHeight rather than the
        // ratio-derived ImageHeight property.
        return RenderManager.GetHFov(verticalFov, (int)m_imageWidth, (int)m_imageHeight);
    }

    /// <summary>
    /// Every value is written as a string, and the key names must stay in step with the JSON
    /// constructor, which reads the same twenty keys. imageHeight is the stored field, not the
    /// ratio-derived property.
    /// </summary>
    public JsonData ToJsonData()
    {
        JsonData result = new JsonData();
        result["IsQueueItem"] = IsQueueItem.ToString();
        result["ioPath"] = this.ioPath; ;
        result["povPath"] = this.povPath; ;
        result["filePath"] = this.filePath; ;
        result["cameraFov"] = this.cameraFov.ToString();
        result["cameraPosition"] = Vector3Utility.getString(this.cameraPosition);
        result["cameraTargetPos"] = Vector3Utility.getString(this.cameraTargetPos); ;
        result["cameraUp"] = Vector3Utility.getString(this.cameraUp);
        // cameraControlInfo must be set, by SetCameraSetting or the JSON constructor, before
        // serializing, because ToString is called on it.
        result["cameraControlInfo"] = this.cameraControlInfo.ToString();
        result["lightPositionType"] = this.m_lightPositionType.ToString();
        result["imageWidth"] = this.m_imageWidth.ToString();
        result["imageHeight"] = this.m_imageHeight.ToString();
        result["imageFormat"] = this.m_imageFormat;
        result["renderQuality"] = this.m_renderQuality.ToString();
        result["useLgeo"] = this.m_useLgeo.ToString();
        result["quality"] = this.m_quality.ToString();
        result["shadowSoftness"] = this.m_shadowSoftness.ToString();
        result["maxTraceLevel"] = this.m_maxTraceLevel.ToString();
        result["floor"] = this.m_floor.ToString();
        result["floorColor"] = MyColorUtil.ColorToString(this.m_floorColor);
        return result;
    }
    /// <summary>
    /// Produces the text that the string constructor parses back.
    /// </summary>
    public override string ToString()
    {
        JsonData data = ToJsonData();
        return data.ToJson();
    }
}
