/*
 * Static helpers for the POV-Ray exporter: float formatting and epsilon-grid comparison, normal
 * and matrix tests, LDraw primitive filename recognition, export message lookup, and a background
 * loader that swaps parts for render-specific models. The loader runs StartLoading on a new
 * thread. It walks the main model depth first and fills the static m_modelForRender cache, keyed
 * by lower-case bare file name, which getModelToDraw and getModelToDraw_ForReplace then read. Most
 * filename checks test the bare name and, on a "48/" or "48\\" prefix, set is48 and retry once on
 * the remainder. Export messages load lazily into a static dictionary on first lookup.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading;

public class PovHelper {
    /// <summary>
    /// Filled by loadExportMessage. While it stays empty, every getExportMessage call attempts the
    /// load again, so a missing message.ini is looked for on each call.
    /// </summary>
    private static Dictionary<string, string> exportMessages = new Dictionary<string, string>();

    /// <summary>
    /// Absolute tolerance of 0.0001 whatever the magnitude of the inputs.
    /// </summary>
    public static Boolean fEq(float x, float y) {
        return Mathf.Abs(x - y) < 0.0001f;
    }

    /// <summary>
    /// Snaps each component to the epsilon grid with epRound before the fEq test, so two points
    /// match when their components round to the same grid step.
    /// </summary>
    public static Boolean vEq(Vector3 v1, Vector3 v2, float epsilon, float invEpsilon) {
        return
            fEq(epRound(v1.x, epsilon, invEpsilon), epRound(v2.x, epsilon, invEpsilon)) &&
            fEq(epRound(v1.y, epsilon, invEpsilon), epRound(v2.y, epsilon, invEpsilon)) &&
            fEq(epRound(v1.z, epsilon, invEpsilon), epRound(v2.z, epsilon, invEpsilon));
    }

    /// <summary>
    /// Zeroes entries below 1e-6 in magnitude, in place. count defaults to 16, a flattened 4x4
    /// matrix, so shorter arrays need an explicit count or the loop indexes past their end.
    /// </summary>
    public static void cleanupFloats(float[] array, int count = 16) {
        for (int i = 0; i < count; ++i) {
            if (Math.Abs(array[i]) < 1e-06) {
                array[i] = 0;
            }
        }
    }

    /// <summary>
    /// Same idea for a single double, with the tighter 1e-9 threshold.
    /// </summary>
    public static void cleanupDouble(ref double value) {
        if (Math.Abs(value) < 1e-09) {
            value = 0;
        }
    }

    /// <summary>
    /// Goes through decimal, so the text has no exponent and at most fractionalDigits decimals.
    /// NaN, infinity or values beyond decimal's range make the cast throw, and "0" is returned
    /// instead.
    /// </summary>
    public static String floatToString(Double value, int fractionalDigits = 6) {
        try {
            return floatToString((decimal)value, fractionalDigits);
        } catch {
            return "0";
        }
    }

    /// <summary>
    /// Rounds half away from zero, so 0.0000005 at six digits becomes "0.000001". Math.Round throws
    /// for fractionalDigits outside 0 to 28; the empty catch then formats the value unrounded.
    /// InvariantCulture keeps a dot as the decimal separator on every system locale.
    /// </summary>
    public static String floatToString(Decimal value, int fractionalDigits = 6) {
        try {
            value = Math.Round(value, fractionalDigits, MidpointRounding.AwayFromZero);
        } catch {
        }

        return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Turns a torus size code into a fraction. A non-negative code with four equal digits maps to
    /// i/9, so 3333 gives 0.3333; any other code is read as ten-thousandths, so 2500 gives 0.25. A
    /// negative code uses its magnitude: three equal last digits give i/9 plus the whole thousands
    /// (-1333 gives 1 + 3/9), and other codes give thousandths (-1500 gives 1.5).
    /// </summary>
    public static float getTorusFraction(int size) {
        if (size < 0) {
            int diff = (-size) % 1000;
            size = -size;
            for (int i = 0; i < 10; ++i) {
                if (diff == (i + i * 10 + i * 100)) {
                    return i / 9.0f + size / 1000;
                }
            }
            return size / 1000.0f;
        }

        for (int i = 0; i < 10; ++i) {
            if (size == (i + i * 10 + i * 100 + i * 1000)) {
                return i / 9.0f;
            }
        }
        return size / 10000.0f;
    }

    /// <summary>
    /// normal2 is normalized and normal1 is flipped when the two face opposite half-spaces.
    /// Smoothing happens only when their dot product exceeds the fixed threshold. normal1 is used
    /// as given, so callers pass a unit vector for the threshold to act as an angle bound.
    /// </summary>
    public static Boolean shouldSmooth(Vector3 normal1, Vector3 normal2) {
        Vector3 smoothingNormal = normal2.normalized;

        float magnitudesProduct;

        if (shouldFlipNormal(normal1, smoothingNormal)) {
            magnitudesProduct = Vector3.Dot(smoothingNormal, -normal1);
        } else {
            magnitudesProduct = Vector3.Dot(smoothingNormal, normal1);
        }

        return magnitudesProduct > 0.9063077870366f;
    }

    /// <summary>
    /// Flips only when the dot product is clearly negative. A zero first normal, or a dot product
    /// within fEq's 0.0001 of zero (near-perpendicular normals), keeps the orientation.
    /// </summary>
    public static Boolean shouldFlipNormal(Vector3 normal1, Vector3 normal2) {
        if ((normal1[0] == 0 && normal1[1] == 0 && normal1[2] == 0)) {
            return false;
        }
        float magnitudesProduct = Vector3.Dot(normal1, normal2);
        if (!fEq(magnitudesProduct, 0) && magnitudesProduct < 0.0f) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Determinant of the upper-left 3x3 block, read through Matrix4x4's column-major single index
    /// (0, 1, 2 are the first column). Translation and the bottom row are ignored. A negative
    /// result means the transform mirrors geometry, which hasMirroredStud relies on.
    /// </summary>
    public static float matrixDeterminant(Matrix4x4 matrix) {
        float det = matrix[0] * (matrix[5] * matrix[10] - matrix[6] * matrix[9])
            - matrix[4] * (matrix[1] * matrix[10] -matrix[2] * matrix[9])
            + matrix[8] * (matrix[1] * matrix[6] - matrix[2] * matrix[5]);
        return det;
    }

    /// <summary>
    /// Perpendicular distance to the infinite line through p1 and p2: the cross product's length is
    /// the parallelogram area, which is divided by the base length. For point (0,1,0) and p1
    /// (0,0,0), p2 (1,0,0), the cross product is (0,0,-1), giving distance 1. Coincident p1 and p2
    /// give 0/0, i.e. NaN. Asking for segment distance throws after logging.
    /// </summary>
    public static float distToLine(Vector3 point, Vector3 p1, Vector3 p2, bool bSegment=false) {
        PovExporter.log(PovExporter.LogType.PrimSub, "p0 = " + point + ", p1 = " + p1 + ", p2 = " + p2);
        Vector3 cross = Vector3.Cross(p2 - p1, p2 - point);
        float dist = cross.magnitude / (p2 - p1).magnitude;
        if (bSegment) {
            throw new Exception("Not supported (distToLine(..., bSegment=true))");
        }
        return dist;
    }

    /// <summary>
    /// True only when a direct child part's model is named exactly "stud" without extension. Nested
    /// subparts are not searched, and the match is case-sensitive.
    /// </summary>
    public static Boolean hasStud(LDrawModel model) {
        List<LDrawPart> subLDrawPartsList = model.SubLDrawPartsList;
        if (subLDrawPartsList != null) {
            foreach (LDrawPart item in subLDrawPartsList) {
                if (item.Model.ModelNameWOExt.Equals("stud"))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Written by the loader thread and read by the drawing helpers, keyed by lower-case bare file
    /// name. A stored null marks a part whose render lookup returned nothing, and ContainsKey then
    /// keeps it from being loaded again.
    /// </summary>
    private static Dictionary<string, LDrawModel> m_modelForRender = new Dictionary<string, LDrawModel>();
    /// <summary>
    /// Single loader instance, created lazily. Its flags back IsModelLoadingForRender and
    /// QuitLoadingModelsForRendering.
    /// </summary>
    private static PovHelper m_modelLoader = null;
    private bool m_isModelLoaderRequestedStop = false;
    private bool m_isLoadingModel = false;

    /// <summary>
    /// Does nothing when the appearance RenderingQuality is 4 or more. Otherwise it reuses the one
    /// loader instance and starts a new thread on every call, without waiting for an earlier run.
    /// </summary>
    public static void LoadModelsForRendering(LDrawFile ldrawFile) {
        if (Preferences.Instance.Appearance.RenderingQuality >= 4) return;

        if (m_modelLoader == null) {
            m_modelLoader = new PovHelper();
        }

        Thread thread = new Thread(() => {
            m_modelLoader.StartLoading(ldrawFile);
        });
        thread.Start();
    }

    /// <summary>
    /// False before any loader exists; afterwards it reflects the flag StartLoading raises and
    /// clears.
    /// </summary>
    public static bool IsModelLoadingForRender() {
        if (m_modelLoader == null) return false;
        return m_modelLoader.m_isLoadingModel;
    }

    /// <summary>
    /// Only raises the stop flag. The walk checks it before each primitive, so every level of the
    /// recursion returns at its next step. m_isLoadingModel clears once StartLoading returns.
    /// </summary>
    public static void QuitLoadingModelsForRendering() {
        if (m_modelLoader != null) {
            m_modelLoader.RequestStopForModelLoader();
        }
    }

    void RequestStopForModelLoader() {
        this.m_isModelLoaderRequestedStop = true;
    }

    /// <summary>
    /// Clears the cache, so models from a previously loaded file are dropped. The main model is
    /// SubModels[0], so the file needs at least one submodel. It is cached under its FileName as
    /// is, not lower-cased like part keys.
    /// </summary>
    public void StartLoading(LDrawFile ldrawFile) {
        m_modelForRender.Clear();

        LDrawModel mainModel = ldrawFile.SubModels[0];

        m_isModelLoaderRequestedStop = false;
        m_isLoadingModel = true;

        m_modelForRender[mainModel.FileName] = mainModel;
        _StartLoading(mainModel);
        
        m_isLoadingModel = false;
    }

    /// <summary>
    /// Depth-first over every step and primitive. Hidden parts are skipped. Each part name is
    /// normalized to lower case with forward slashes and cut to the bare file name, and a name
    /// already cached is not walked again, which also ends cycles. Parts saved as submodels are
    /// cached and walked as they are; other parts go through LoadModelForRendering, and the
    /// returned model's own parts are walked.
    /// </summary>
    private void _StartLoading(LDrawModel model) {
        foreach (LDrawStep step in model.Steps) {
            foreach (LDrawPrimitive primitive in step.SubPrimitives) {
                if (m_isModelLoaderRequestedStop) {
                    return;
                }

                if (primitive is LDrawPart) {
                    if (primitive.IsHided) continue;

                    LDrawPart part = primitive as LDrawPart;
                    string partNameLower = part.PartName.ToLower();
                    partNameLower = LDrawPathLibrary.extractFileNameFromPath(partNameLower.Replace("\\", "/").Trim());

                    LDrawModel partModel = part.Model;

                    // The cache entry is written before recursing, so a model that includes itself
                    // is seen as cached on the way back in.
                    if (m_modelForRender.ContainsKey(partNameLower)) {
                        continue;
                    }

                    if (partModel != null && partModel.IsSavedAsSubModel) {
                        m_modelForRender[partNameLower] = partModel;
                        _StartLoading(partModel);
                    } else {
                        LDrawModel renderingModel = LoadModelForRendering(partNameLower, partModel);
                        m_modelForRender[partNameLower] = renderingModel;
                        if (renderingModel != null) {
                            _StartLoading(renderingModel);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// With no render-specific path, the part's original model is returned unchanged. Otherwise the
    /// file is split on line feeds and parsed into a new model whose FileName is set to its
    /// ModelName. A read error, or initWithLines returning false (turned into an exception), falls
    /// back to the model library's reloaded model for that name.
    /// </summary>
    private LDrawModel LoadModelForRendering(string fileName, LDrawModel origModel) {
        string renderPath = LDrawPathLibrary.Instance.getPartPathForRender(fileName);
        
        if (renderPath == null) {
            return origModel;
        }

        LDrawModel model = null;
        string content = null;
        try {
            content = File.ReadAllText(renderPath);

            string[] allLines = content.Split(new char[] { '\n' });
            model = new LDrawModel();
            if (model.initWithLines(allLines, new Range(0, allLines.Length), false)) {
                model.FileName = model.ModelName;
            } else {
                throw new Exception();
            }
        }
        catch {
            model = ModelLibrary.Instance.getModelForFileNameReload(fileName, false);
        }
        return model;
    }

    /// <summary>
    /// Submodels and names ending in "_divided" are drawn as they are. Other models are looked up
    /// in the render cache by normalized bare name and, if absent, fetched from the model library
    /// by their original file name. A cached null is returned as null.
    /// </summary>
    public static LDrawModel getModelToDraw(LDrawModel model) {
        LDrawModel returnModel;
        if (model.IsSavedAsSubModel || model.FileName.EndsWith("_divided")) {
            returnModel = model;
        } else {
            string partNameLower = model.FileName.ToLower().Replace("\\", "/").Trim();
            partNameLower = LDrawPathLibrary.extractFileNameFromPath(partNameLower);

            LDrawModel renderModel;
            if (m_modelForRender.TryGetValue(partNameLower, out renderModel)) {
                returnModel = renderModel;
            } else {
                returnModel = ModelLibrary.Instance.getModelForFileName(model.FileName, false);
            }
        }
        return returnModel;
    }
    /// <summary>
    /// Uses the cache only when a render path also exists for the name; otherwise it reloads
    /// through the model library. Unlike getModelToDraw, it starts from a file name, so no input
    /// model can be handed back.
    /// </summary>
    public static LDrawModel getModelToDraw_ForReplace(string fileName) {
        LDrawModel returnModel;

        {
            string fileNameLower = fileName.ToLower().Replace("\\", "/").Trim();
            fileNameLower = LDrawPathLibrary.extractFileNameFromPath(fileNameLower);
            bool renderPartExists = LDrawPathLibrary.Instance.getPartPathForRender(fileNameLower) != null;
            LDrawModel renderModel;
            if (renderPartExists && m_modelForRender.TryGetValue(fileNameLower, out renderModel)) {
                returnModel = renderModel;
            } else {
                returnModel = ModelLibrary.Instance.getModelForFileNameReload(fileName, false);
            }
        }
        return returnModel;
    }

    public static Boolean isPart(LDrawModel model) {
        return LDrawPathLibrary.Instance.getPathType(model.FileName) == LDrawPathLibrary.PathType.Parts;
    }

    /// <summary>
    /// Any non-submodel whose bare name starts with "stu" counts, case-sensitively. That is broader
    /// than hasStud's exact "stud" match.
    /// </summary>
    public static Boolean isStud(LDrawModel model) {
        if (model.IsSavedAsSubModel) {
            return false;
        }

        return model.ModelNameWOExt.StartsWith("stu");
    }

    /// <summary>
    /// True only when unmirroring is enabled, the model directly contains a stud part, and the 3x3
    /// determinant is negative. The checks short-circuit in that order.
    /// </summary>
    public static Boolean hasMirroredStud(bool configUnmirrorStuds, LDrawModel model, Matrix4x4 matrix) {
        bool doNotFlipStud = configUnmirrorStuds && hasStud(model) && (matrixDeterminant(matrix) < 0);
        return doNotFlipStud;
    }

    /// <summary>
    /// Compares lower-cased characters one by one. A prefix longer than str returns false before
    /// any indexing, and an empty prefix returns true.
    /// </summary>
    public static Boolean stringHasCaseInsensitivePrefix(String str, String prefix) {
        if (str.Length < prefix.Length) {
            return false;
        }

        int count = 0;

        foreach (char currChar in prefix) {
            if (char.ToLower(currChar) != char.ToLower(str[count])) {
                return false;
            }
            ++count;
        }

        return count == prefix.Length;
    }

    /// <summary>
    /// Walks both strings backwards comparing upper-cased characters, stopping at the first
    /// mismatch or when either string runs out. Success means every suffix character matched, so
    /// "PART.DAT" ends with ".dat" and an empty suffix always matches.
    /// </summary>
    public static Boolean stringHasCaseInsensitiveSuffix(String str, String suffix) {
        int strLength = str.Length;
        int suffixLength = suffix.Length;

        int lastCharIndex;
        for (lastCharIndex = 0;
            lastCharIndex < strLength && lastCharIndex < suffixLength &&
                char.ToUpper(str[strLength - lastCharIndex-1]).Equals(char.ToUpper(suffix[suffixLength - lastCharIndex-1]));
            ++lastCharIndex);

        return lastCharIndex == suffixLength;
    }

    public static Boolean isColorTransparent(int colorCode) {
        return ColorLibrary.Instance.GetColorForLDrawCode(colorCode).a < 1f;
    }

    /// <summary>
    /// Values go in Matrix4x4's column-major index order, so the array lists columns, not rows.
    /// Fewer than 16 values leave the rest zero, and more than 16 make the indexer throw.
    /// </summary>
    public static Matrix4x4 newMatrix(float[] values) {
        Matrix4x4 m = new Matrix4x4();
        for (int i = 0; i < values.Length; ++i) {
            m[i] = values[i];
        }

        return m;
    }

    /// <summary>
    /// Builds a new matrix on every read that scales by (1, 1, -1), negating Z.
    /// </summary>
    public static Matrix4x4 mirrorMatrix4x4 {
        get { return newMatrix(new float[] {1.0f, 0, 0, 0,
                                            0, 1.0f, 0, 0,
                                            0, 0, -1.0f, 0,
                                            0, 0, 0, 1.0f }); }
    }

    /// <summary>
    /// Post-multiplies, so points are mirrored in Z before matrix applies. The result's determinant
    /// has the opposite sign to matrix's.
    /// </summary>
    public static Matrix4x4 mirror(Matrix4x4 matrix) {
        Matrix4x4 mirrorMat = newMatrix(new float[] {1.0f, 0, 0, 0,
                                                    0, 1.0f, 0, 0,
                                                    0, 0, -1.0f, 0,
                                                    0, 0, 0, 1.0f });
        return matrix * mirrorMat;
    }

    /// <summary>
    /// Matches the color's category name by exact, case-sensitive text. Any unlisted category falls
    /// back to Solid.
    /// </summary>
    public static PovExporter.ColorType getColorType(StudioColor ldColor) {
        if (ldColor.CategoryName.Equals("Solid Colors")) {
            return PovExporter.ColorType.Solid;
        } else if (ldColor.CategoryName.Equals("Transparent Colors")) {
            return PovExporter.ColorType.Transparent;
        } else if (ldColor.CategoryName.Equals("Chrome Colors")) {
            return PovExporter.ColorType.Chrome;
        } else if (ldColor.CategoryName.Equals("Metallic Colors")) {
            return PovExporter.ColorType.Metallic;
        } else if (ldColor.CategoryName.Equals("Speckle Colors")) {
            return PovExporter.ColorType.Speckle;
        } else if (ldColor.CategoryName.Equals("Pearl Colors")) {
            return PovExporter.ColorType.Pearl;
        } else if (ldColor.CategoryName.Equals("Glitter Colors")) {
            return PovExporter.ColorType.Glitter;
        } else if (ldColor.CategoryName.Equals("Milky Colors")) {
            return PovExporter.ColorType.Milky;
        } else if (ldColor.CategoryName.Equals("Rubber Colors")) {
            return PovExporter.ColorType.Rubber;
        } else {
            return PovExporter.ColorType.Solid;
        }
    }

    public static PovExporter.ColorType getColorType(int colorCode) {
        StudioColor ldColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        return getColorType(ldColor);
    }

    /// <summary>
    /// Above 0.5 the value keeps a tenth of its distance to 1, so 0.8 gives 1 - 0.2 * 0.1 = 0.98.
    /// At or below 0.5 it is scaled by 1.5, so 0.4 gives 0.6. The curve therefore jumps from 0.75
    /// to about 0.95 across 0.5.
    /// </summary>
    public static double alphaMod(float color) {
        if (color > 0.5) {
            return 1.0 - (1.0 - color) * 0.1;
        }
        return color * 1.5;
    }

    /// <summary>
    /// Keeps the integer part and truncates (fraction + epsilon/2) * invEpsilon. The grid step is 1
    /// / invEpsilon and the half-step offset uses epsilon, so the two must be reciprocal for
    /// nearest rounding. With 0.01 and 100, 2.347 gives 2 + (int)35.2 / 100 = 2.35 and -2.347 gives
    /// -2 + (int)(-34.2) / 100 = -2.34. Epsilon 0 returns the value unchanged.
    /// </summary>
    public static float epRound(float value, float epsilon, float invEpsilon) {
        if (epsilon == 0) {
            return value;
        }

        int integ = (int)value;
        int frac = (int)(((value - integ) + (epsilon / 2)) * invEpsilon);

        return (integ + frac / invEpsilon);
    }

    /// <summary>
    /// Rounds each component of the local copy and returns it; the caller's vector is untouched.
    /// </summary>
    public static Vector3 epRound(Vector3 value, float epsilon, float invEpsilon) {
        if (epsilon == 0) {
            return value;
        }

        for (int i = 0; i < 3; ++i) {
            value[i] = epRound(value[i], epsilon, invEpsilon);
        }
        return value;
    }

    /// <summary>
    /// Lexicographic order on x, then y, then z, returning -1, 0 or 1. With a non-zero epsilon,
    /// components are compared after epRound, so points in the same grid step compare equal.
    /// Epsilon 0 compares raw floats exactly.
    /// </summary>
    public static int comparePoints(Vector3 point1, Vector3 point2, float epsilon, float invEpsilon) {
        int retVal = 0;

        if (epsilon == 0) {
            for (int i = 0; i < 3; ++i) {
                if (point1[i] != point2[i]) {
                    retVal = (point1[i] < point2[i]) ? -1 : 1;
                    break;
                }
            }
        } else {
            for (int i = 0; i < 3; ++i) {
                float round1 = epRound(point1[i], epsilon, invEpsilon);
                float round2 = epRound(point2[i], epsilon, invEpsilon);
                if (round1 != round2) {
                    retVal = (round1 < round2) ? -1 : 1;
                    break;
                }
            }
        }

        return retVal;
    }

    /// <summary>
    /// Index 0 to 2 of the triangle edge equal to lineKey under PovLineKey's == operator, or -1
    /// when none matches.
    /// </summary>
    public static int findEdge(PovSmoothTriangle triangle, PovLineKey lineKey) {
        for (int i = 0; i < 3; ++i) {
            if (triangle.lineKeys[i] == lineKey) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Looks up each of the triangle's three vertex indices in points and returns the first slot
    /// whose position matches point on the epsilon grid. Indices missing from the dictionary are
    /// skipped, and -1 means no match. points is passed by ref but only read.
    /// </summary>
    public static int findPoint(PovSmoothTriangle triangle, Vector3 point, float epsilon, float invEpsilon, ref Dictionary<int, Vector3> points) {
        for (int i = 0; i < 3; ++i) {
            Vector3 point1;
            var bFound = points.TryGetValue(triangle.vertexIndices[i], out point1);
            if (bFound && vEq(point1, point, epsilon, invEpsilon)) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Empty for plain primitives, so callers can prefix a path without branching.
    /// </summary>
    public static String get48Prefix(Boolean is48) {
        if (is48) {
            return "48/";
        }

        return String.Empty;
    }

    /// <summary>
    /// Loads messages on first use and returns an empty string if loading fails. Unknown keys yield
    /// a fixed error text. Only when arg is given are %s replaced by {0} and literal backslash-n
    /// pairs by line breaks before string.Format; such messages must hold no other braces, or
    /// Format throws.
    /// </summary>
    public static string getExportMessage(string key, string arg=null) {
        if (exportMessages.Count == 0) {
            if (!loadExportMessage()) {
                return String.Empty;
            }
        }

        string message_format;
        if (!exportMessages.TryGetValue(key, out message_format)) {
            message_format = "ERROR_EXPORT_MESSAGE_NO_SUCH_KEY";
        }
        if (arg != null) {
            string message_format2 = message_format.Replace("%s", "{0}").Replace("\\n", "\n");
            message_format = string.Format(message_format2, arg);
        }
        return message_format;
    }

    /// <summary>
    /// Reads message.ini from the platform's ini folder under PovExporter.workingDir, with forward
    /// slashes on macOS and backslashes elsewhere. Returns true whenever the file exists and is
    /// read, even with no entries. Returns false for a missing file or any exception, which is
    /// logged.
    /// </summary>
    private static Boolean loadExportMessage() {
        try {
            bool isMac = Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer;
            {
                string filePath = PovExporter.workingDir + (isMac ? "mac/ini/" : "win\\ini\\") + "message.ini";

                if (System.IO.File.Exists(filePath)) {
                    using (StreamReader sr = new StreamReader(filePath)) {
                        string lineStr = String.Empty;
                        string lastKey = String.Empty;
                        string lastMessageFormat = String.Empty;
                        while ((lineStr = sr.ReadLine()) != null) {
                            lineStr.Trim();
                            // Lines that are blank, start with ';', have nothing before '=' or
                            // nothing after it are skipped.
                            if (lineStr.Length == 0) {
                                continue;
                            }

                            if (lineStr[0] == ';') {
                                continue;
                            }

                            int spos = lineStr.IndexOf('=');
                            if (spos <= 0 || spos == lineStr.Length - 1) {
                                continue;
                            }

                            string key = lineStr.Substring(0, spos);
                            // Takes everything after the first '=', so "TITLE = Hi" yields key
                            // "TITLE " and text " Hi". Only the key is trimmed next; the text
                            // keeps its spacing and any further '=' characters.
                            string messageFomat = lineStr.Substring(spos + 1, lineStr.Length - key.Length - 1);

                            key = key.Trim();
                            if (key.Length == 0 || messageFomat.Length == 0) {
                                continue;
                            }

                            // Trailing digits mark continuation lines, which are stripped from the
                            // key and trimmed, so "ERR1" and "ERR 2" both group under "ERR". A key
                            // made only of digits is dropped.
                            int eachNumSuffixLength;
                            for (eachNumSuffixLength = 0; eachNumSuffixLength < key.Length; ++eachNumSuffixLength) {
                                if (!Char.IsDigit(key[key.Length - eachNumSuffixLength - 1])) {
                                    break;
                                }
                            }
                            bool hasNumSuffix = eachNumSuffixLength > 0;
                            if (hasNumSuffix) {
                                key = key.Substring(0, key.Length - eachNumSuffixLength).Trim();
                                if (key.Length == 0) {
                                    continue;
                                }
                            }

                            // Consecutive lines with the same numbered key are joined in file
                            // order, so ERR1=ab then ERR2=cd store ERR=abcd. A different key first
                            // flushes the pending group. It then either starts a new group, if
                            // numbered, or is stored directly.
                            if (lastMessageFormat.Length > 0) {
                                if (lastKey.Equals(key)) {
                                    lastMessageFormat += messageFomat;
                                } else {
                                    exportMessages[lastKey] = lastMessageFormat;
                                    if (hasNumSuffix) {
                                        lastKey = key;
                                        lastMessageFormat = messageFomat;
                                    } else {
                                        lastKey = String.Empty;
                                        lastMessageFormat = String.Empty;
                                        exportMessages[key] = messageFomat;
                                    }
                                }
                            } else if (hasNumSuffix) {
                                lastKey = key;
                                lastMessageFormat = messageFomat;
                            } else {
                                exportMessages[key] = messageFomat;
                            }
                        }
                        // The last group is flushed after the loop, since flushing otherwise
                        // happens only when a different key arrives.
                        if (lastKey.Length > 0) {
                            exportMessages[lastKey] = lastMessageFormat;
                        }
                    }

                    return true;
                }
            }
        } catch (Exception e) {
            Debug.Log(e);
        }

        return false;
    }

    /// <summary>
    /// Parses the first run of digits anywhere in the string, so "4-4cyli.dat" gives 4 and
    /// "ring10.dat" gives 10. With no digits the match is empty and Int32.Parse throws, as it does
    /// for a run too long for int.
    /// </summary>
    public static int startingInt(String str) {
        string numStr = Regex.Match(str, @"\d+").Value;
        String s = numStr;
        return Int32.Parse(s);
    }

    /// <summary>
    /// Strips a 48 prefix, reads the numerator as the first digit run, then scans from index 1 for
    /// '-' and reads the denominator from the digits after it. "1-4cyli.dat" sets 1 and 4 and
    /// returns 0.25, and "7-16cyli.dat" returns 0.4375. The name must contain '-' after its first
    /// character.
    /// </summary>
    public static float startingFraction(String filename, ref int filenameNumerator, ref int filenameDenom) {
        if (stringHasCaseInsensitivePrefix(filename, "48/") || stringHasCaseInsensitivePrefix(filename, "48\\")) {
            filename = filename.Substring(3);
        }
        PovExporter.log(PovExporter.LogType.PrimSub, "filename: " + filename);
        filenameNumerator = startingInt(filename);
        int startIndex = 1;
        while (!filename[startIndex].Equals('-')) {
            ++startIndex;
        }
        String nextFilename = filename.Substring(startIndex + 1);
        PovExporter.log(PovExporter.LogType.PrimSub, "filename next: " + nextFilename);
        filenameDenom = startingInt(nextFilename);
        PovExporter.log(PovExporter.LogType.PrimSub, "numerator: " + filenameNumerator + ", denom: " + filenameDenom);
        return (float)filenameNumerator / (float)filenameDenom;
    }

    /// <summary>
    /// One-digit numerator and denominator followed by a non-digit, as in "1-4cyli.dat". The name
    /// needs at least four characters, which callers ensure by checking its length first.
    /// </summary>
    public static Boolean startsWithFraction(String filename) {
        return Char.IsDigit(filename[0]) && filename[1].Equals('-') && Char.IsDigit(filename[2]) && !Char.IsDigit(filename[3]);
    }

    /// <summary>
    /// Same with a two-digit denominator, as in "7-16cyli.dat"; the name needs at least five
    /// characters.
    /// </summary>
    public static Boolean startsWithFraction2(String filename) {
        return Char.IsDigit(filename[0]) && filename[1].Equals('-') && Char.IsDigit(filename[2]) && Char.IsDigit(filename[3]) && !Char.IsDigit(filename[4]);
    }

    /// <summary>
    /// Length of a leading digits-dash-digits run, or 0 when the name does not start that way.
    /// "7-16rin3.dat" gives 4. The first loop stops one short of the end so it never indexes past
    /// it. The last loop relies on a non-digit, such as the extension's dot, following the
    /// denominator.
    /// </summary>
    private static int getStartingFractionLength(string filename) {
        int filenameLength = filename.Length;
        int i;
        for (i = 0; Char.IsDigit(filename[i]) && (i+1 < filenameLength); ++i);
        
        if (i == filenameLength || !filename[i].Equals('-')) return 0;
        ++i;

        if (i == filenameLength || !Char.IsDigit(filename[i])) return 0;
        ++i;

        for (; Char.IsDigit(filename[i]); ++i);

        return i;
    }

    /// <summary>
    /// Matches a fraction prefix followed by exactly the given suffix, case-insensitively.
    /// "1-4cyli.dat" is suffix length + 3 with a one-digit denominator. "7-16cyli.dat" is suffix
    /// length + 4 with two digits, allowed only for suffixes of up to 8 characters. With checkIs48,
    /// is48 is reset first, then set on a 48 prefix, and the rest is checked once more without
    /// further prefix stripping.
    /// </summary>
    public static Boolean isPrimitive(String filename, String suffix, ref Boolean is48, Boolean checkIs48 = true) {
        int filenameLength = filename.Length;
        int suffixLength = suffix.Length;

        if (checkIs48) is48 = false;
        if ((filenameLength == suffixLength + 3 && startsWithFraction(filename))
            || (suffixLength <= 8 && filenameLength == suffixLength + 4 && startsWithFraction2(filename))) {
            if (stringHasCaseInsensitiveSuffix(filename, suffix)) {
                return true;
            }
        }

        if (checkIs48) {
            if (stringHasCaseInsensitivePrefix(filename, "48/") || stringHasCaseInsensitivePrefix(filename, "48\\")) {
                is48 = true;
                return isPrimitive(filename.Substring(3), suffix, ref is48, false);
            }
        }

        return false;
    }

    /// <summary>
    /// Each wrapper binds isPrimitive to one primitive suffix and shares its is48 handling.
    /// </summary>
    public static Boolean isCyli(string filename, ref bool is48, Boolean checkIs48 = true) { return isPrimitive(filename, "cyli.dat", ref is48, checkIs48); }
    public static Boolean isCyls(string filename, ref bool is48, Boolean checkIs48 = true) { return isPrimitive(filename, "cyls.dat", ref is48, checkIs48); }
    public static Boolean isCyls2(string filename, ref bool is48, Boolean checkIs48 = true) { return isPrimitive(filename, "cyls2.dat", ref is48, checkIs48); }
    public static Boolean isChrd(string filename, ref bool is48, Boolean checkIs48 = true) { return isPrimitive(filename, "chrd.dat", ref is48, checkIs48); }
    public static Boolean isDisc(string filename, ref bool is48, Boolean checkIs48 = true) { return isPrimitive(filename, "disc.dat", ref is48, checkIs48); }
    public static Boolean isNdis(string filename, ref bool is48, Boolean checkIs48 = true) { return isPrimitive(filename, "ndis.dat", ref is48, checkIs48); }
    public static Boolean isEdge(string filename, ref bool is48, Boolean checkIs48 = true) { return isPrimitive(filename, "edge.dat", ref is48, checkIs48); }

    /// <summary>
    /// Exactly 11 characters: a one-digit fraction, "con", one digit and ".dat", e.g.
    /// "1-4con0.dat".
    /// </summary>
    public static Boolean is1DigitCon(String filename, ref Boolean is48, Boolean checkIs48 = true) {
        if (checkIs48) is48 = false;
        if (filename.Length == 11 && startsWithFraction(filename) && stringHasCaseInsensitivePrefix(filename.Substring(3), "con") &&
            Char.IsDigit(filename[6]) && stringHasCaseInsensitiveSuffix(filename, ".dat")) {
            return true;
        }

        if (checkIs48) {
            if (stringHasCaseInsensitivePrefix(filename, "48/") || stringHasCaseInsensitivePrefix(filename, "48\\")) {
                is48 = true;
                return is1DigitCon(filename.Substring(3), ref is48, false);
            }
        }

        return false;
    }

    /// <summary>
    /// Exactly 12 characters, with two digits after "con", e.g. "1-4con10.dat".
    /// </summary>
    public static Boolean is2DigitCon(String filename, ref Boolean is48, Boolean checkIs48 = true) {
        if (checkIs48) is48 = false;
        if (filename.Length == 12 && startsWithFraction(filename) && stringHasCaseInsensitivePrefix(filename.Substring(3), "con") &&
            Char.IsDigit(filename[6]) && Char.IsDigit(filename[7]) && stringHasCaseInsensitiveSuffix(filename, ".dat")) {
            return true;
        }

        if (checkIs48) {
            if (stringHasCaseInsensitivePrefix(filename, "48/") || stringHasCaseInsensitivePrefix(filename, "48\\")) {
                is48 = true;
                return is2DigitCon(filename.Substring(3), ref is48, false);
            }
        }

        return false;
    }

    /// <summary>
    /// If the one-digit test fails, the two-digit test resets and recomputes is48, so is48 always
    /// reflects the test that decided the result.
    /// </summary>
    public static Boolean isCon(String filename, ref Boolean is48, Boolean checkIs48 = true) {
        return is1DigitCon(filename, ref is48, checkIs48) || is2DigitCon(filename, ref is48, checkIs48);
    }

    /// <summary>
    /// Fraction-less names 9 to 12 characters long that begin with "ring" and end with ".dat", such
    /// as "ring7.dat" or "ring10.dat". The loop rejects a non-digit among the characters between
    /// them.
    /// </summary>
    public static Boolean isOldRing(String filename, ref Boolean is48, Boolean checkIs48 = true) {
        int filenameLength = filename.Length;

        if (checkIs48) is48 = false;
        
        if (filenameLength >= 9 && filenameLength <= 12 && stringHasCaseInsensitivePrefix(filename, "ring") && stringHasCaseInsensitiveSuffix(filename, ".dat")) {
            for(int i = 4; i < filenameLength - 5; ++i) {
                if (!Char.IsDigit(filename[i])) {
                    return false;
                }
            }
            return true;
        }

        if (checkIs48) {
            if (stringHasCaseInsensitivePrefix(filename, "48/") || stringHasCaseInsensitivePrefix(filename, "48\\")) {
                is48 = true;
                return isOldRing(filename.Substring(3), ref is48, false);
            }
        }

        return false;
    }

    /// <summary>
    /// Tries the old, fixed-width and short ("rin", "ri", "r") ring forms in that order. On a match
    /// it reads size from the digits at the form's size index, shifted past a 48 prefix.
    /// "ring7.dat" gives 7 at index 4, "1-4ring3.dat" gives 3 at index 7, and "4-4rin12.dat" gives
    /// 12 at fraction length 3 + rinLen 3. hasStartingFraction is false only for the old form.
    /// </summary>
    public static Boolean isRing(String filename, ref int size, ref Boolean hasStartingFraction, ref Boolean is48, Boolean checkIs48 = true) {
        int filenameRingSizeIndex = -1;
        int rinLen = -1;
        hasStartingFraction = true;
         

        if (isOldRing(filename, ref is48, checkIs48)) {
            hasStartingFraction = false;
            filenameRingSizeIndex = 4;
        } else if (isRing(filename, ref is48, checkIs48)) {
            filenameRingSizeIndex = 7;
        } else if (isRin(filename, ref rinLen, ref is48, checkIs48)) {
            int offset = is48 ? 3 : 0;
            int startingFractionLength = getStartingFractionLength(filename.Substring(offset));
            filenameRingSizeIndex = startingFractionLength + rinLen;
        }

        if (filenameRingSizeIndex >= 0) {
            if (is48) filenameRingSizeIndex += 3;
            string sizeStr = filename.Substring(filenameRingSizeIndex);
            size = PovHelper.startingInt(sizeStr);
            return true;
        }
            
        return false;
    }

    /// <summary>
    /// Exactly 12 characters: a one-digit fraction, "ring", one digit and ".dat", e.g.
    /// "1-4ring3.dat".
    /// </summary>
    public static Boolean isRing(String filename, ref Boolean is48, Boolean checkIs48 = true) {
        if (checkIs48) is48 = false;
        if (filename.Length == 12 && startsWithFraction(filename) && stringHasCaseInsensitivePrefix(filename.Substring(3), "ring") &&
            Char.IsDigit(filename[7]) && stringHasCaseInsensitiveSuffix(filename, ".dat")) {
            return true;
        }

        if (checkIs48) {
            if (stringHasCaseInsensitivePrefix(filename, "48/") || stringHasCaseInsensitivePrefix(filename, "48\\")) {
                is48 = true;
                return isRing(filename.Substring(3), ref is48, false);
            }
        }

        return false;
    }

    /// <summary>
    /// Looser form: any leading fraction, then "rin", "ri" or "r", one or more digits, and ".dat"
    /// directly after, at least 12 characters in all. The longest matching prefix is chosen, and
    /// rinLen returns its length for isRing's size index. Unlike the other checks, the 48 prefix is
    /// tested before the bare name.
    /// </summary>
    public static Boolean isRin(String filename, ref int rinLen, ref Boolean is48, Boolean checkIs48 = true) {
        rinLen = 0;
        if (checkIs48) is48 = false;

        if (checkIs48) {
            if (stringHasCaseInsensitivePrefix(filename, "48/") || stringHasCaseInsensitivePrefix(filename, "48\\")) {
                is48 = true;
                return isRin(filename.Substring(3), ref rinLen, ref is48, false);
            }
        }

        int startingFractionLength = getStartingFractionLength(filename);

        int filenameLength = filename.Length;
        if (   filenameLength >= 12 && startingFractionLength > 0
            && stringHasCaseInsensitiveSuffix(filename, ".dat")) {
            if (stringHasCaseInsensitivePrefix(filename.Substring(startingFractionLength), "rin")) {
                rinLen = 3;
            } else if (stringHasCaseInsensitivePrefix(filename.Substring(startingFractionLength), "ri")) {
                rinLen = 2;
            } else if (stringHasCaseInsensitivePrefix(filename.Substring(startingFractionLength), "r")) {
                rinLen = 1;
            }

            if (rinLen > 0) {
                int rinIndex = startingFractionLength + rinLen;
                for (; Char.IsDigit(filename[rinIndex]); ++rinIndex);

                if (rinIndex > startingFractionLength + rinLen && rinIndex == filenameLength - 4) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Torus names are exactly 12 characters. They start with T, or R when allowR is set, have
    /// digits at set positions and end in ".dat". The letter at index 3 is the kind that isTorusO,
    /// isTorusI and isTorusQ read.
    /// </summary>
    public static Boolean isTorus(String filename, Boolean allowR, ref Boolean is48, Boolean checkIs48 = true) {
        if (checkIs48) is48 = false;
        if (filename.Length == 12) {
            if (Char.ToUpper(filename[0]).Equals('T') || (Char.ToUpper(filename[0]).Equals('R') && allowR)) {
                if (Char.IsDigit(filename[1]) && Char.IsDigit(filename[2]) && Char.IsDigit(filename[4]) &&
                    Char.IsDigit(filename[7]) && Char.IsDigit(filename[6]) && Char.IsDigit(filename[7]) &&
                    stringHasCaseInsensitiveSuffix(filename, ".dat")) {
                    return true;
                }
            }
        }

        if (checkIs48) {
            if (stringHasCaseInsensitivePrefix(filename, "48/") || stringHasCaseInsensitivePrefix(filename, "48\\")) {
                is48 = true;
                return isTorus(filename.Substring(3), allowR, ref is48, false);
            }
        }

        return false;
    }

    /// <summary>
    /// isTorus always runs with prefix stripping here. The kind letter is then read at index 3, or
    /// at 6 when a 48 prefix was found and checkIs48 is set.
    /// </summary>
    public static Boolean isTorusO(String filename, ref Boolean is48, Boolean checkIs48 = true) {
        if (isTorus(filename, false, ref is48)) {
            if (checkIs48) {
                if (is48) return Char.ToUpper(filename[6]).Equals('O');
            }
            return Char.ToUpper(filename[3]).Equals('O');
        }
        return false;
    }

    /// <summary>
    /// Same position rule as isTorusO, testing for the letter I.
    /// </summary>
    public static Boolean isTorusI(String filename, ref Boolean is48, Boolean checkIs48 = true) {
        if (isTorus(filename, false, ref is48)) {
            if (checkIs48) {
                if (is48) return Char.ToUpper(filename[6]).Equals('I');
            }
            return Char.ToUpper(filename[3]).Equals('I');
        }
        return false;
    }

    /// <summary>
    /// Same position rule as isTorusO, testing for the letter Q.
    /// </summary>
    public static Boolean isTorusQ(String filename, ref Boolean is48, Boolean checkIs48 = true) {
        if (isTorus(filename, false, ref is48)) {
            if (checkIs48) {
                if (is48) return Char.ToUpper(filename[6]).Equals('Q');
            }
            return Char.ToUpper(filename[3]).Equals('Q');
        }
        return false;
    }

    /// <summary>
    /// Sign of the 2D cross product: 1 when the second vector turns counter-clockwise from the
    /// first in an x-right, y-up frame, -1 for clockwise, and 0 only for exactly parallel vectors.
    /// (1,0) then (0,1) gives 1.
    /// </summary>
    public static int turnVector(float vx1, float vy1, float vx2, float vy2) {
        float cross = vx1 * vy2 - vy1 * vx2;
        if (cross > 0) {
            return 1;
        } else if (cross < 0) {
            return -1;
        }
        return 0;
    }

    //Vector3 : Matrix4x4(float) -> Vector3(float)
    //(xv) = (m0  m4  m8  m12) (x)
    //(yv)   (m1  m5  m9  m13) (y)
    //(zv)   (m2  m6  m10 m14) (z)
    //(wv)   (m3  m7  m11 m15) (1)

    //(m0x+m4y+m8z+m12)/wv
    //(m1x+m5y+m9z+m13)/wv
    //wv = m3x+m7y+m11z+m15
    public static void transformPoint(Vector3 point, Matrix4x4 matrix, ref float tx, ref float ty) {
        // Only x and y are written back; z is dropped after the divide. With an affine matrix w is
        // 1, so a translation by (5,0,0) maps (1,2,3) to tx 6 and ty 2. A w of zero yields
        // infinities or NaN.
        float x = point[0];
        float y = point[1];
        float z = point[2];

        float invWv = 1.0f / (matrix[3] * x + matrix[7] * y + matrix[2 * 4 + 3] * z + matrix[ 3 * 4 + 3]);

        tx = (matrix[0] * x + matrix[4] * y + matrix[2 * 4 + 0] * z + matrix[3*4+0]) * invWv;
        ty = (matrix[1] * x + matrix[5] * y + matrix[2 * 4 + 1] * z + matrix[3*4+1]) * invWv;
    }
}
