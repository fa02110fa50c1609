/*
 * Keeps the recently opened mosaic images as two parallel lists, a path list and a config list,
 * where entry i of one always belongs to entry i of the other. Every mutator adds or removes at
 * the same index in both lists and then raises onChanged, except when it changes nothing. The
 * newest entries sit at the end and the oldest at index 0, which is the one dropped once there are
 * more than ten. ToString and the string constructor round-trip both lists as one tab-separated
 * text.
 */
using System.IO;
using System;
using System.Collections.Generic;

public class RecentlyOpenedMosaics {
	public delegate void VoidDelegate();
	/// <summary>
	/// Raised after addMosaic and Clear, and after RemoveModel and Refresh only when an entry was
	/// actually removed.
	/// </summary>
	public VoidDelegate onChanged;

	private List<string> recentlyOpenedMosaicPathList;
	private List<MosaicConfig> recentlyOpenedMosaicConfigList;

	public RecentlyOpenedMosaics() {
		recentlyOpenedMosaicPathList = new List<string>();
		recentlyOpenedMosaicConfigList = new List<MosaicConfig>();		
	}
	
	/// <summary>
	/// Reads the "path\tconfig\tpath\tconfig" text that ToString writes. Paths may hold ':' (drive
	/// letters), so fields are separated by tabs; text without a tab is read as the older
	/// "path:config:path:config" form. Empty or null text seeds the bundled samples instead.
	/// </summary>
	public RecentlyOpenedMosaics( string contents ) : this() {
		if( string.IsNullOrEmpty( contents ) ) {
			initSamples();
			return;
		}
		var modelCache = contents.Split( contents.IndexOf( '\t' ) >= 0 ? '\t' : ':' );
		// Each odd index is a config and the index before it is its path, so "a\tc1\tb\tc2" gives
		// pairs (a,c1) and (b,c2). A trailing unpaired path is dropped. In the older ':' form a
		// path containing ':' would shift every later pair.
		for( int i=1 ; i<modelCache.Length ; i++ ) {
			string line = modelCache[i];
			if( i%2 == 1 ) {
				recentlyOpenedMosaicPathList.Add( modelCache[i-1] );
				recentlyOpenedMosaicConfigList.Add( new MosaicConfig( modelCache[i] ) );
			}
		}
	}

	public List<string> RecentlyOpenedMosaicPathList {
		get {
			return recentlyOpenedMosaicPathList;
		}
	}

	public List<MosaicConfig> RecentlyOpenedMosaicConfigList {
		get {
			return recentlyOpenedMosaicConfigList;
		}
	}

	/// <summary>
	/// Seeds six sample images from the app's Sample folder, each paired with fixed mosaic
	/// settings.
	/// </summary>
	private void initSamples() {
		MosaicConfig config = null;

		recentlyOpenedMosaicPathList.Add( StudioPathInfoManager.AppFolderPath + "Sample/statue of liberty.jpg" );
		config = new MosaicConfig();
		config.BrickType = MosaicConfig.BrickTypeT.RoundPlate;
		config.Width = 64;
		config.Height = 72;
		config.H = 1.0f;
		config.S = 0.0f;
		config.V = 1.0f;
		config.Contrast = 1.2f;
		config.ColorSmoothing_Range = 0.05f;
		config.ColorSmoothing_Threshold = 0.1f;
		
		recentlyOpenedMosaicConfigList.Add( config );

		recentlyOpenedMosaicPathList.Add( StudioPathInfoManager.AppFolderPath + "Sample/Father and son.jpeg" );
		config = new MosaicConfig();
		config.BrickType = MosaicConfig.BrickTypeT.Tile;
		config.Width = 96;
		config.Height = 96;
		config.IsCrop = true;
		config.CropRect = new UnityEngine.Vector4( -39f,32f,186f,186f );
		config.H = 1.0f;
		config.S = 1.0f;
		config.V = 1.1f;
		config.Contrast = 2.0f;
		config.ColorSmoothing_Range = 0.05f;
		config.ColorSmoothing_Threshold = 0.250f;
		
		recentlyOpenedMosaicConfigList.Add( config );

		recentlyOpenedMosaicPathList.Add( StudioPathInfoManager.AppFolderPath + "Sample/Corgi puppy.jpg" );
		config = new MosaicConfig();
		config.BrickType = MosaicConfig.BrickTypeT.Tile;
		config.Width = 96;
		config.Height = 96;
		config.IsCrop = true;
		config.CropRect = new UnityEngine.Vector4( -7,26,180,180 );
		config.H = 1.0f;
		config.S = 0.7f;
		config.V = 1.1f;
		config.Contrast = 1.5f;
		config.ColorSmoothing_Range = 0.05f;
		config.ColorSmoothing_Threshold = 0.250f;
		
		recentlyOpenedMosaicConfigList.Add( config );

		recentlyOpenedMosaicPathList.Add( StudioPathInfoManager.AppFolderPath + "Sample/Hi Benny.jpg" );
		config = new MosaicConfig();
		config.BrickType = MosaicConfig.BrickTypeT.Tile;
		config.Width = 96;
		config.Height = 96;
		config.IsCrop = true;
		config.CropRect = new UnityEngine.Vector4( 1f,41f,190f,190f );
		config.H = 1.0f;
		config.S = 1.0f;
		config.V = 1.0f;
		config.Contrast = 1.0f;
		config.ColorSmoothing_Range = 0.05f;
		config.ColorSmoothing_Threshold = 0.250f;
		
		recentlyOpenedMosaicConfigList.Add( config );


		recentlyOpenedMosaicPathList.Add( StudioPathInfoManager.AppFolderPath + "Sample/minifig2.png" );
		config = new MosaicConfig();
		config.BrickType = MosaicConfig.BrickTypeT.Tile;
		config.Width = 96;
		config.Height = 96;
		config.IsCrop = false;
		config.H = 1.0f;
		config.S = 1.0f;
		config.V = 1.0f;
		config.Contrast = 1.2f;
		config.ColorSmoothing_Range = 0.00f;
		config.ColorSmoothing_Threshold = 0.00f;
		
		recentlyOpenedMosaicConfigList.Add( config );



		recentlyOpenedMosaicPathList.Add( StudioPathInfoManager.AppFolderPath + "Sample/minifig1.png" );
		config = new MosaicConfig();
		config.BrickType = MosaicConfig.BrickTypeT.Tile;
		config.Width = 64;
		config.Height = 64;
		config.IsCrop = false;
		config.H = 1.0f;
		config.S = 1.45f;
		config.V = 1.15f;
		config.Contrast = 1.7f;
		config.ColorSmoothing_Range = 0.00f;
		config.ColorSmoothing_Threshold = 0.00f;
		
		recentlyOpenedMosaicConfigList.Add( config );


	}

	/// <summary>
	/// A path already listed keeps its stored config and ignores the config argument. With
	/// moveToFirst it is moved to the end of both lists, where the newest entries sit; without it,
	/// nothing moves, but onChanged still fires.
	/// </summary>
	public void addMosaic( string modelPath, MosaicConfig config = null, bool moveToFirst = false ) {
		var index = recentlyOpenedMosaicPathList.IndexOf( modelPath );
		if( index >= 0 ) {
			if( moveToFirst ) {
				MosaicConfig tempConfig = null;
				// The path and config are taken out together and appended together, so both lists
				// stay aligned.
				if( index >= 0 && recentlyOpenedMosaicConfigList.Count > index ) {
					tempConfig = recentlyOpenedMosaicConfigList[index];
				}

				recentlyOpenedMosaicPathList.Remove( modelPath );
				recentlyOpenedMosaicConfigList.Remove( tempConfig );

				recentlyOpenedMosaicPathList.Add( modelPath );
				recentlyOpenedMosaicConfigList.Add( tempConfig );
			}

		} else {
			// A new path with no config gets a default MosaicConfig, so the config list never
			// holds null for it.
			recentlyOpenedMosaicPathList.Add( modelPath );
			if( config == null ) {
				config = new MosaicConfig( );
			}
			recentlyOpenedMosaicConfigList.Add( config );
		}
		// Only one oldest entry is dropped per call. A list loaded with more than ten entries
		// shrinks by one each time something is added.
		if( recentlyOpenedMosaicPathList.Count > 10 ) {
			recentlyOpenedMosaicPathList.RemoveAt(0);
			recentlyOpenedMosaicConfigList.RemoveAt(0);
		}

		if( onChanged != null ) {
			onChanged();
		}
	}

	/// <summary>
	/// Removes the path and its config at the same index. An unknown path returns before onChanged
	/// is raised.
	/// </summary>
	public void RemoveModel( string modelPath ) {
		var index = recentlyOpenedMosaicPathList.IndexOf( modelPath );
		if( index >= 0 ) {
			recentlyOpenedMosaicPathList.RemoveAt( index );
			recentlyOpenedMosaicConfigList.RemoveAt( index );
		} else {
			return;
		}

		if( onChanged != null ) {
			onChanged();
		}
	}

	public void Refresh() {
		// Loops over a copy so the removals don't shift the items still to be visited. The
		// separate index follows the position in the live lists. For example, with [a,b,c] and b
		// missing: a is kept and index becomes 1, b is removed at 1, and c, now at 1, is kept.
		List<string> tempStringList = new List<string>( recentlyOpenedMosaicPathList );
		bool isChanged = false;

		int index = 0;
		for( int i=0 ; i<tempStringList.Count ; i++ ) {
			string path = tempStringList[i];
			if( File.Exists( path ) == false ) {
				isChanged = true;
				recentlyOpenedMosaicPathList.RemoveAt( index );
				recentlyOpenedMosaicConfigList.RemoveAt( index );
			} else {
				index++;
			}
		}

		if( isChanged ) {
			if( onChanged != null ) {
				onChanged();
			}
		}
	}

	public void Clear() {
		recentlyOpenedMosaicPathList.Clear();
		recentlyOpenedMosaicConfigList.Clear();
		if( onChanged != null ) {
			onChanged();
		}
	}

	public override string ToString() {
		string str = string.Empty;

		for( int i=0 ; i<recentlyOpenedMosaicPathList.Count ; i++ ) {
			string path = recentlyOpenedMosaicPathList[i];
			str += path;
			str += "\t";
			str += recentlyOpenedMosaicConfigList[i].WriteToString();
			str += "\t";
		}

		// Drops the trailing tab so the text splits back into an even count of fields. An empty
		// list gives "", which the constructor reads as "seed the samples".
		if( str.Length > 0 ) {
			return str.Substring( 0, str.Length-1 );
		}
		return str;
	}


}
