/*
 * Works out and caches the absolute folders and files the program reads and writes, and checks
 * whether a file may be created or overwritten at a given path. Most path properties build their
 * value on first read, pass it through Path.GetFullPath and keep it in a static field, so later
 * reads return that same string even if the working directory changes. Bundled data paths hang off
 * AppFolderPath and many per-user paths hang off DefaultCachedAppDataDirectory, so those two roots
 * decide where most other members land. The write checks test access by opening a real file for
 * writing, then deleting it again if the check itself created it.
 */
using System;
using System.IO;
using UnityEngine;

public class StudioPathInfoManager {
    #region path property
    /// <summary>
    /// Null until AppTestFolderPath is first read, which fills it once.
    /// </summary>
    static string defaultAppTestFolderPath;

    /// <summary>
    /// Null means not yet resolved; the getter below fills it once and every later read reuses it.
    /// </summary>
    static string defaultAppFolderPath = null;
    /// <summary>
    /// Resolution order: start from the working directory; a Windows player replaces that with two
    /// levels above streamingAssetsPath; either editor then appends "DataForRelease/". Example:
    /// working directory /proj in the OS X editor gives /proj/DataForRelease/. Other platforms,
    /// such as an OS X player, keep the bare working directory.
    /// </summary>
    public static string AppFolderPath{
        get {
            if(defaultAppFolderPath == null){
                // The trailing separator lets every member built on this root append folder names
                // by plain string concatenation.
                defaultAppFolderPath = Environment.CurrentDirectory + "/";
                if (Application.platform == RuntimePlatform.WindowsPlayer ){
                    // This replaces the working-directory value rather than appending to it.
                    // GetFullPath below collapses the two ".." segments, so a streamingAssetsPath
                    // of C:/Game/Game_Data/StreamingAssets resolves to C:/Game/.
                    defaultAppFolderPath = Application.streamingAssetsPath + "/../../";
                }
                // Only editors get a subfolder; a player uses the folder found above as it is.
                if (Application.platform == RuntimePlatform.OSXEditor ){
                    defaultAppFolderPath += "DataForRelease/";
                }else if (Application.platform == RuntimePlatform.WindowsEditor){
                    defaultAppFolderPath += "DataForRelease/";
                }
                defaultAppFolderPath = Path.GetFullPath(defaultAppFolderPath);
            }
            return defaultAppFolderPath;
        }
    }

    /// <summary>
    /// Resolved exactly like AppFolderPath but with "DataForTest/" in the editors. It is cached in
    /// its own field, so the two roots differ in an editor but come out the same in a Windows
    /// player.
    /// </summary>
    public static string AppTestFolderPath{
        get {
            if(defaultAppTestFolderPath == null){
                defaultAppTestFolderPath = Environment.CurrentDirectory + "/";
                if (Application.platform == RuntimePlatform.WindowsPlayer ){
                    defaultAppTestFolderPath = Application.streamingAssetsPath + "/../../";
                }
                if (Application.platform == RuntimePlatform.OSXEditor ){
                    defaultAppTestFolderPath += "DataForTest/";
                }else if (Application.platform == RuntimePlatform.WindowsEditor){
                    defaultAppTestFolderPath += "DataForTest/";
                }
                defaultAppTestFolderPath = Path.GetFullPath(defaultAppTestFolderPath);
            }
            return defaultAppTestFolderPath;
        }
    }

    static string defaultHomeDirectory;
    public static string DefaultUserHomeDirectory{
        get {
            if (defaultHomeDirectory == null) {
                // The user's Personal folder with a trailing '/' so callers can append names
                // directly; GetFullPath normalizes the separators.
                defaultHomeDirectory = Environment.GetFolderPath (Environment.SpecialFolder.Personal) + '/';
                defaultHomeDirectory = Path.GetFullPath(defaultHomeDirectory);
            }
            return defaultHomeDirectory;
        }
    }

    static string defaultDocumentDirectory;
    public static string DefaultUserDocumentDirectory{
        get {
            if (defaultDocumentDirectory == null) {
                // Starts from the home directory. When BelleMex.IsMac is true, it switches to the
                // "Documents" subfolder, but only if that folder exists at first read.
                // Path.Combine adds no trailing separator, so the Documents form ends without one
                // while the home form ends with one; callers should join names with Path.Combine.
                defaultDocumentDirectory = DefaultUserHomeDirectory; 
                defaultDocumentDirectory = Path.GetFullPath(defaultDocumentDirectory);

                if(BelleMex.IsMac) {
                    var macDocPath = Path.Combine(defaultDocumentDirectory, "Documents");
                    if (Directory.Exists(macDocPath)) {
                        defaultDocumentDirectory = macDocPath;
                    }
                }
            }
            return defaultDocumentDirectory;
        }
    }

    static string defaultCachedAppDataDirectory;
    public static string DefaultCachedAppDataDirectory{
        get {
            if (defaultCachedAppDataDirectory == null) {
                // Per-user local application data root. The render temp, auto-save, bucket, custom
                // part, banner and instruction folders below are all built on this value.
                defaultCachedAppDataDirectory = Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData) + "/Stud.io/";
                defaultCachedAppDataDirectory = Path.GetFullPath(defaultCachedAppDataDirectory);
            }
            return defaultCachedAppDataDirectory;
        }
    }

    static string defaultCustomColorDirectory;
    public static string DefaultCustomColorDirectory{
        get {
            if (defaultCustomColorDirectory == null) {
                // On Mac custom colors sit under the per-user cached root. Elsewhere they go under
                // the ALLUSERSPROFILE folder, a machine-wide location shared by all users.
                if( BelleMex.IsMac ){
                    defaultCustomColorDirectory = DefaultCachedAppDataDirectory + "CustomColors/";
                }else{
                    defaultCustomColorDirectory = Path.Combine(System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), "Studio\\CustomColors\\");
                }
                defaultCustomColorDirectory = Path.GetFullPath(defaultCustomColorDirectory);
            }
            return defaultCustomColorDirectory;
        }
    }

    static string defaultSubmodelPaletteModelDataDirectory;
    public static string DefaultSubmodelPaletteModelDataDirectory{
        get {
            if (defaultSubmodelPaletteModelDataDirectory == null) {
                // Built straight from LocalApplicationData rather than from
                // DefaultCachedAppDataDirectory, yet it ends up as the "Folders/SubModels/"
                // subfolder of BucketFolderDirectory. If either root changes, this line must
                // change with it.
                defaultSubmodelPaletteModelDataDirectory = Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData) + "/Stud.io/Buckets/Folders/SubModels/";
                defaultSubmodelPaletteModelDataDirectory = Path.GetFullPath(defaultSubmodelPaletteModelDataDirectory);
            }
            return defaultSubmodelPaletteModelDataDirectory;
        }
    }

    static string defaultLDrawHomeDir;
    public static string LDrawHomeDirectory{
        get {
            if (defaultLDrawHomeDir == null) {
                // Built on AppFolderPath, so it uses the release data folder in the editors and
                // never the test folder.
                defaultLDrawHomeDir = AppFolderPath + "ldraw/";
                defaultLDrawHomeDir = Path.GetFullPath(defaultLDrawHomeDir);
            }
            return defaultLDrawHomeDir;
        }
    }

    static string s_newPartsDir;
    public static string NewPartsPaletteDirectory{
        get {
            if (s_newPartsDir == null) {
                // Same folder as MappingInfoDirectory; ContestPaletteDirectory and
                // ColladaMeshDirectory are subfolders of it.
                s_newPartsDir = AppFolderPath + "data/";
                s_newPartsDir = Path.GetFullPath(s_newPartsDir);
            }
            return s_newPartsDir;
        }
    }

    static string s_contestPartsDir;
    public static string ContestPaletteDirectory{
        get {
            if (s_contestPartsDir == null) {
                s_contestPartsDir = AppFolderPath + "data/Contest/";
                s_contestPartsDir = Path.GetFullPath(s_contestPartsDir);
            }
            return s_contestPartsDir;
        }
    }

    /// <summary>
    /// Outcome of TestFileOverwrite. Exceptions other than access denial are not mapped to a member
    /// and pass on to the caller.
    /// </summary>
    public enum FileOverwriteReturnT{
        Success,
        TargetDirNotExist,
        TargetDirPermission,
        Unknown
    };
    static string s_colladaMeshDir;
    public static string ColladaMeshDirectory{
        get {
            if (s_colladaMeshDir == null) {
                s_colladaMeshDir = AppFolderPath + "data/collada_mesh/";
                s_colladaMeshDir = Path.GetFullPath(s_colladaMeshDir);
            }
            return s_colladaMeshDir;
        }
    }
    /// <summary>
    /// Not cached: it is composed on each read from the cached ColladaMeshDirectory, which already
    /// ends with a separator.
    /// </summary>
    public static string ColladaMeshInfoFile {
        get {
            return ColladaMeshDirectory + "ColladaMeshInfo.txt";
        }
    }
    static string defaultPovrayHomeDir;
    public static string POVRayDirectory{
        get {
            if (defaultPovrayHomeDir == null) {
                defaultPovrayHomeDir = AppFolderPath + "povray/";
                defaultPovrayHomeDir = Path.GetFullPath(defaultPovrayHomeDir);
            }
            return defaultPovrayHomeDir;
        }
    }
    /// <summary>
    /// Mac editor or player gets the "mac/bin" binary. Every other platform gets the Windows
    /// executable whose name carries the process bit width, such as pvengine64.exe.
    /// </summary>
    public static string POVRayBinaryPath{
        get {
            // The platform is checked directly here, while other members use BelleMex.IsMac. Both
            // must agree for Mac and Windows to take the same branch.
            bool isMac = Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer;
            if( isMac ){
                return POVRayDirectory + "mac/bin/povray";
            }
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so this reflects the
            // running process, not the OS.
            int bits = IntPtr.Size == 8 ? 64 : 32;
            return POVRayDirectory + "win\\bin\\pvengine" + bits + ".exe";
        }
    }
    static string defaultPovrayCachedDataDir;
    public static string POVRayCachedDataDirectory{
        get {
            if (defaultPovrayCachedDataDir == null) {
                // The same folder PhotoRealisticRendererCachedDataDirectory uses on Mac.
                // RenderQueueCachedDataDirectory and RenderPresetsDirectory are subfolders of it.
                defaultPovrayCachedDataDir = DefaultCachedAppDataDirectory + "RenderTemp/";
                defaultPovrayCachedDataDir = Path.GetFullPath(defaultPovrayCachedDataDir);
            }
            return defaultPovrayCachedDataDir;
        }
    }
    static string defaultPhotoRealisticRendererHomeDir;
    public static string PhotoRealisticRendererDirectory{
        get {
            if (defaultPhotoRealisticRendererHomeDir == null) {
                defaultPhotoRealisticRendererHomeDir = AppFolderPath + "PhotoRealisticRenderer/";
                // Mac appends "mac/" and Windows appends "win/64/" or "win/32/" by process bit
                // width. Other platforms get no platform suffix.
                if( Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer ){
                    defaultPhotoRealisticRendererHomeDir += "mac/";
                }else if( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer ){
                    int bits = IntPtr.Size == 8 ? 64 : 32;
                    defaultPhotoRealisticRendererHomeDir = defaultPhotoRealisticRendererHomeDir + "win/" + bits + "/";
                }
                defaultPhotoRealisticRendererHomeDir = Path.GetFullPath(defaultPhotoRealisticRendererHomeDir);
            }
            return defaultPhotoRealisticRendererHomeDir;
        }
    }
    public static string PhotoRealisticRendererBinaryPath{
        get {
            // Only the ".exe" suffix depends on BelleMex.IsMac. The folder comes from
            // PhotoRealisticRendererDirectory, which checks Application.platform instead.
            if( BelleMex.IsMac ){
                return PhotoRealisticRendererDirectory + "eyesight";
            }else{
                return PhotoRealisticRendererDirectory + "eyesight.exe";
            }
        }
    }
    static string defaultPhotoRealisticRendererCachedDataDir;
    public static string PhotoRealisticRendererCachedDataDirectory{
        get {
            if (defaultPhotoRealisticRendererCachedDataDir == null) {
                // On Mac this shares the RenderTemp folder with POVRayCachedDataDirectory.
                // Elsewhere it is a subfolder of the machine-wide ALLUSERSPROFILE folder, built
                // with Path.Combine.
                if( BelleMex.IsMac ){
                    defaultPhotoRealisticRendererCachedDataDir = DefaultCachedAppDataDirectory + "RenderTemp/";
                }else{
                    defaultPhotoRealisticRendererCachedDataDir = Path.Combine(System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), "Studio\\");
                }
                defaultPhotoRealisticRendererCachedDataDir = Path.GetFullPath(defaultPhotoRealisticRendererCachedDataDir);
            }
            return defaultPhotoRealisticRendererCachedDataDir;
        }
    }

    static string defaultRenderQueueCachedDataDir;
    public static string RenderQueueCachedDataDirectory{
        get {
            if (defaultRenderQueueCachedDataDir == null) {
                defaultRenderQueueCachedDataDir = DefaultCachedAppDataDirectory + "RenderTemp/Queue/";
                defaultRenderQueueCachedDataDir = Path.GetFullPath(defaultRenderQueueCachedDataDir);
            }
            return defaultRenderQueueCachedDataDir;
        }
    }

    static string defaultRenderPresetsDataDir;
    public static string RenderPresetsDirectory{
        get {
            if (defaultRenderPresetsDataDir == null) {
                defaultRenderPresetsDataDir = DefaultCachedAppDataDirectory + "RenderTemp/Presets/";
                defaultRenderPresetsDataDir = Path.GetFullPath(defaultRenderPresetsDataDir);
            }
            return defaultRenderPresetsDataDir;
        }
    }

    static string defaultSketchfabCachedDataDir;
    public static string SketchfabCachedDataDirectory{
        get {
            if (defaultSketchfabCachedDataDir == null) {
                defaultSketchfabCachedDataDir = DefaultCachedAppDataDirectory + "Sketchfab/";
                defaultSketchfabCachedDataDir = Path.GetFullPath(defaultSketchfabCachedDataDir);
            }
            return defaultSketchfabCachedDataDir;
        }
    }
    static string defaultAutoSaveModelDir;
    public static string AutoSaveModelDirectory{
        get {
            if (defaultAutoSaveModelDir == null) {
                defaultAutoSaveModelDir = DefaultCachedAppDataDirectory + "AutoSavedModels/";
                defaultAutoSaveModelDir = Path.GetFullPath(defaultAutoSaveModelDir);
            }
            return defaultAutoSaveModelDir;
        }
    }
    static string defaultBucketFolderDir;
    public static string BucketFolderDirectory{
        get {
            if (defaultBucketFolderDir == null) {
                defaultBucketFolderDir = DefaultCachedAppDataDirectory + "Buckets/";
                defaultBucketFolderDir = Path.GetFullPath(defaultBucketFolderDir);
            }
            return defaultBucketFolderDir;
        }
    }

    static string defaultBucketDir;
    public static string BucketDirectory{
        get {
            if (defaultBucketDir == null) {
                // The bundled buckets under the application folder, apart from the per-user
                // BucketFolderDirectory.
                defaultBucketDir = AppFolderPath + "Buckets/";
                defaultBucketDir = Path.GetFullPath(defaultBucketDir);
            }
            return defaultBucketDir;
        }
    }

    static string defaultMappingInfoDir;
    public static string MappingInfoDirectory{
        get {
            if (defaultMappingInfoDir == null) {
                defaultMappingInfoDir = AppFolderPath + "data/";
                defaultMappingInfoDir = Path.GetFullPath(defaultMappingInfoDir);
            }
            return defaultMappingInfoDir;
        }
    }
    static string defaultManualDir;
    public static string ManualDirectory{
        get {
            if (defaultManualDir == null) {
                defaultManualDir = AppFolderPath + "Manual/";
                defaultManualDir = Path.GetFullPath(defaultManualDir);
            }
            return defaultManualDir;
        }
    }

    static string s_customPartsDir;
    public static string CustomPartsDir{
        get {
            if (s_customPartsDir == null) {
                // Root for per-user custom part data; CustomConnectivityDir and CustomColliderDir
                // are built inside it.
                s_customPartsDir = DefaultCachedAppDataDirectory + "CustomParts/";
                s_customPartsDir = Path.GetFullPath(s_customPartsDir);
            }
            return s_customPartsDir;
        }
    }

    static string s_customConnectivityDir;
    public static string CustomConnectivityDir{
        get {
            if (s_customConnectivityDir == null) {
                s_customConnectivityDir = CustomPartsDir + "connectivity/";
                s_customConnectivityDir = Path.GetFullPath(s_customConnectivityDir);
            }
            return s_customConnectivityDir;
        }
    }

    static string s_customColliderDir;
    public static string CustomColliderDir{
        get {
            if (s_customColliderDir == null) {
                s_customColliderDir = CustomPartsDir + "collider/";
                s_customColliderDir = Path.GetFullPath(s_customColliderDir);
            }
            return s_customColliderDir;
        }
    }

    static string s_bannerInfoDir;
    public static string BannerInfoDir{
        get {
            if (s_bannerInfoDir == null) {
                s_bannerInfoDir = DefaultCachedAppDataDirectory + "bannerInfo/";
                s_bannerInfoDir = Path.GetFullPath(s_bannerInfoDir);
            }
            return s_bannerInfoDir;
        }
    }

    static string defaultInstructionCustomLayoutDir;
    public static string InstructionCustomLayoutDirectory{
        get {
            if (defaultInstructionCustomLayoutDir == null) {
                defaultInstructionCustomLayoutDir = DefaultCachedAppDataDirectory + "Instruction/CustomLayout/";
                defaultInstructionCustomLayoutDir = Path.GetFullPath(defaultInstructionCustomLayoutDir);
            }
            return defaultInstructionCustomLayoutDir;
        }
    }
    static string defaultInstructionCustomStyleDir;
    public static string InstructionCustomStyleDirectory{
        get {
            if (defaultInstructionCustomStyleDir == null) {
                defaultInstructionCustomStyleDir = DefaultCachedAppDataDirectory + "Instruction/CustomStyle/";
                defaultInstructionCustomStyleDir = Path.GetFullPath(defaultInstructionCustomStyleDir);
            }
            return defaultInstructionCustomStyleDir;
        }
    }
    #endregion

    /// <summary>
    /// Checks whether newFilePath could be written without changing it. It returns
    /// TargetDirNotExist before touching the disk when the parent folder is missing. Otherwise it
    /// opens the file for writing and closes it at once. File.OpenWrite opens an existing file
    /// without truncating it, so existing content stays as it is.
    /// </summary>
    public static FileOverwriteReturnT TestFileOverwrite(string newFilePath){
        // For a bare file name GetDirectoryName returns an empty string, and Directory.Exists on
        // that is false, so such input reports TargetDirNotExist.
        var dirPath = Path.GetDirectoryName(newFilePath);
        if(!System.IO.Directory.Exists( dirPath )){
            return FileOverwriteReturnT.TargetDirNotExist;
        }
        try{
            // Taken before the open so cleanup deletes only a file this check created, never one
            // that was already there.
            bool didNotExist = !File.Exists( newFilePath );
            try{
                using(File.OpenWrite(newFilePath)) {}
                if( didNotExist && File.Exists( newFilePath ) ){
                    File.Delete( newFilePath );
                }
            }catch (Exception ex) {
                if( didNotExist && File.Exists( newFilePath ) ){
                    File.Delete( newFilePath );
                }
                throw ex;
            }
        }catch(UnauthorizedAccessException){
            return FileOverwriteReturnT.TargetDirPermission;
        }
        return FileOverwriteReturnT.Success;
    }

    /// <summary>
    /// The base name is the UTC time to the second as two-digit year, month, day, underscore, hour,
    /// minute, second. directory must end with a separator and extension must include its dot,
    /// since both are joined by plain concatenation. Two calls in the same second get different
    /// names only if the first file already exists on disk.
    /// </summary>
    public static string GetTempFilePath(string directory, string extension){
        string dstr = DateTime.UtcNow.ToString("yyMMdd_HHmmss");
        return GetNewFilePathWithDupCheck(directory, dstr, extension);
    }
    /// <summary>
    /// Tries the plain name, then "_2", "_3" and so on until no file exists at that path. Example:
    /// with out.png and out_2.png present, it returns out_3.png. The name is only checked, not
    /// reserved.
    /// </summary>
    public static string GetNewFilePathWithDupCheck(string dir, string filename, string extension){
        string fileFullpath = dir + filename + extension;
        int fileCnt = 2;
        while( File.Exists(fileFullpath) ){
            fileFullpath = dir + filename + "_" + fileCnt + extension;
            fileCnt++;
        }
        return fileFullpath;
    }
    public delegate bool StringDupCheckDelegator(string str);
    /// <summary>
    /// func returns true when a candidate is acceptable. The given path is tried first, then
    /// dir/name_2.ext and onward through Path.Combine, for as long as func keeps returning false.
    /// </summary>
    public static string GetNewFilePathWithDupCheck(string imagePath, StringDupCheckDelegator func){
        string dir = Path.GetDirectoryName(imagePath);
        string filename = Path.GetFileNameWithoutExtension(imagePath);
        string extension = Path.GetExtension(imagePath);
        string fileFullpath = imagePath;
        int fileCnt = 2;
        while( func.Invoke(fileFullpath) == false ){
            fileFullpath = Path.Combine( dir, filename + "_" + fileCnt + extension );
            fileCnt++;
        }
        return fileFullpath;
    }

    /// <summary>
    /// Result of CheckFileCreation; None means the file may be written.
    /// </summary>
    public enum FileWriteError{
        None,
        TargetDirNoPermission,
        TargetFileExist,
        TargetFileNoPermission,
        TargetFileNameInvalid,
        Unknown
    }
    /// <summary>
    /// For an existing file: TargetFileExist unless allowOverwrite, then a write test on the file
    /// itself. For a new file: find the nearest existing ancestor folder, test writing there, then
    /// check the file name's characters. Any exception along the way becomes Unknown.
    /// </summary>
    public static FileWriteError CheckFileCreation(string newFilePath, bool allowOverwrite = false){
        try{
            if( File.Exists(newFilePath) ){
                if(allowOverwrite){
                    if( HasWriteAccessToFile(newFilePath) == false ){
                        return FileWriteError.TargetFileNoPermission;
                    }
                }else{
                    return FileWriteError.TargetFileExist;
                }
            }else{
                // The added separator gives the walk below one form to work on, where each step
                // drops the last folder name and keeps a trailing separator.
                var dirInfo = Path.GetDirectoryName(newFilePath) + Path.DirectorySeparatorChar;
                var subDirPath = dirInfo;
                // Climbs to the nearest folder that exists. Example: for /a/b/c/ with only /a
                // present, the trimmed "/a/b/c" has its last '/' at index 4, so the path is cut to
                // "/a/b/", then to "/a/", where the walk stops.
                while(string.IsNullOrEmpty(subDirPath) == false && !Directory.Exists(subDirPath)){
                    var lastSepIdx = subDirPath.TrimEnd(Path.DirectorySeparatorChar).LastIndexOf(Path.DirectorySeparatorChar)+1;
                    // Stops the walk when a cut would not shorten the path, which would otherwise
                    // repeat forever.
                    if(lastSepIdx >= subDirPath.Length) break;
                    subDirPath = subDirPath.Remove(lastSepIdx);
                }
                // Runs before the name check, so an invalid name in a folder that cannot be
                // written reports TargetDirNoPermission.
                if( HasWriteAccessToFolder(subDirPath) == false ){
                    return FileWriteError.TargetDirNoPermission;
                }
                // The name's characters are checked only for files that do not exist yet.
                var fileInfo = Path.GetFileName(newFilePath);
                var invalidChars = Path.GetInvalidFileNameChars();
                if(fileInfo.IndexOfAny(invalidChars)>=0){
                    return FileWriteError.TargetFileNameInvalid;
                }
            }
        }catch{
            return FileWriteError.Unknown;
        }
        return FileWriteError.None;
    }
    /// <summary>
    /// Tests by creating a timestamped .txt file in folderPath and deleting it. folderPath needs a
    /// trailing separator because GetTempFilePath concatenates. Only UnauthorizedAccessException
    /// gives false; other I/O errors pass to the caller, and CheckFileCreation turns them into
    /// Unknown.
    /// </summary>
    public static bool HasWriteAccessToFolder(string folderPath){//http://stackoverflow.com/questions/78811/checking-for-folder-permissions-in-c-sharp
        string filepath = GetTempFilePath(folderPath, ".txt");
        try{
            try{
                using(File.OpenWrite(filepath)) {}
                // No existed-before guard is needed here: GetTempFilePath chose a name that had no
                // file at the time.
                if( File.Exists(filepath) ){
                    File.Delete( filepath );
                }
            }catch (Exception ex) {
                if( File.Exists(filepath) ){
                    File.Delete( filepath );
                }
                throw ex;
            }
        }catch(UnauthorizedAccessException){
            return false;
        }
        return true;
    }

    /// <summary>
    /// The write test from TestFileOverwrite without its folder check. An existing file is opened
    /// without truncation and left as it was; a missing one is created and removed again.
    /// </summary>
    public static bool HasWriteAccessToFile(string filePath){
        string filepath = filePath;
        try{
            bool didNotExist = !File.Exists( filepath );
            try{
                using(File.OpenWrite(filepath)) {}
                if( didNotExist && File.Exists( filepath ) ){
                    File.Delete( filepath );
                }
            }catch (Exception ex) {
                if( didNotExist && File.Exists( filepath ) ){
                    File.Delete( filepath );
                }
                throw ex;
            }
        }catch(UnauthorizedAccessException){
            return false;
        }
        return true;
    }
}
