/*
 * Lazily creates one shared instance that reads and writes the client version record in
 * version.txt under the app folder. getVersionInfo returns null if the file is missing or fails to
 * parse, and UpdateVersionInfo overwrites the file, discarding any exception.
 */
using UnityEngine;
using System.IO;
using LitJson;
using Ionic.Zip;



public class LocalRepository {
	static LocalRepository _instance = null;
	private static object syncRoot = new object ();

	private string 
		localVersionInfoPath;

	private LocalRepository () {
		localVersionInfoPath = StudioPathInfoManager.AppFolderPath + "version.txt";
	}

	public static LocalRepository Instance {
		get{ 
			// Locking around both the check and the creation stops concurrent first callers from
			// building two instances.
			lock (syncRoot) {
				if (_instance == null) {
					_instance = new LocalRepository();
				}	
				return _instance;
			}
		}
	}

	public VersionInfoForClient getVersionInfo() {
		if (File.Exists (localVersionInfoPath) == false) {
			return null;
		}

		string localVersionInfoText = File.ReadAllText(localVersionInfoPath);
		VersionInfoForClient localVersionInfo = new VersionInfoForClient ();
		if (localVersionInfo.parseString (localVersionInfoText) == false) {
			return null;
		}

		return localVersionInfo;
	}

	public void UpdateVersionInfo(VersionInfoForClient versionInfo) {
		try {
			File.WriteAllText (localVersionInfoPath, versionInfo.write ());
		}
		catch {
		}
	}

}
