using System;
using System.Collections.Generic;

/// <summary>
/// Keeps two parallel lists, paths and camera states, where entry i of one always belongs to entry
/// i of the other. The newest entry sits at the end. Each camera entry holds one CameraControlInfo
/// per viewport, indexed by the viewport's LocalIndex.
/// </summary>
public class RecentlyOpenedModels {
	public delegate void VoidDelegate();
	public VoidDelegate onChanged;

	private List<string> recentlyOpenedModelPathList;
	private List<List<CameraControlInfo>> recentlyOpenedModelCameraControlList;

	public RecentlyOpenedModels() {
		recentlyOpenedModelPathList = new List<string>();
		recentlyOpenedModelCameraControlList = new List<List<CameraControlInfo>>();
	}

	/// <summary>
	/// Reads the text that ToString writes: one line a model, the path first and then one
	/// CameraControlInfo string per viewport, separated by tabs. Paths may hold ':' (drive letters),
	/// so neither separator can occur in them.
	/// </summary>
	public RecentlyOpenedModels( string contents ) : this() {
		if( string.IsNullOrEmpty( contents ) ) {
			return;
		}
		foreach( string line in contents.Split( '\n' ) ) {
			if( line.Length == 0 ) {
				continue;
			}
			string[] fields = line.Split( '\t' );
			List<CameraControlInfo> cameraControlList = new List<CameraControlInfo>();
			for( int i=1 ; i<fields.Length ; i++ ) {
				cameraControlList.Add( new CameraControlInfo( fields[i] ) );
			}
			recentlyOpenedModelPathList.Add( fields[0] );
			recentlyOpenedModelCameraControlList.Add( cameraControlList );
		}
	}

	public List<string> RecentlyOpenedModelPathList {
		get {
			return recentlyOpenedModelPathList;
		}
	}

	public List<List<CameraControlInfo>> RecentlyOpenedModelCameraControlList {
		get {
			return recentlyOpenedModelCameraControlList;
		}
	}

	/// <summary>
	/// Opening a model adds its path with isSaved false: a known path keeps its place and its
	/// cameras. Saving passes true: the path moves to the end of the lists, the newest slot, and
	/// takes the cameras of the open viewports, which the viewports apply when the model is opened
	/// again.
	/// </summary>
	public void addModel( string modelPath, bool isSaved ) {
		var index = recentlyOpenedModelPathList.IndexOf( modelPath );
		if( index >= 0 ) {
			if( isSaved ) {
				recentlyOpenedModelPathList.RemoveAt( index );
				recentlyOpenedModelCameraControlList.RemoveAt( index );

				recentlyOpenedModelPathList.Add( modelPath );
				recentlyOpenedModelCameraControlList.Add( getCurrentCameraControlList() );
			}
		} else {
			recentlyOpenedModelPathList.Add( modelPath );
			recentlyOpenedModelCameraControlList.Add( isSaved ? getCurrentCameraControlList() : new List<CameraControlInfo>() );
		}
		// Caps the list at ten by dropping index 0, the oldest entry.
		if( recentlyOpenedModelPathList.Count > 10 ) {
			recentlyOpenedModelPathList.RemoveAt(0);
			recentlyOpenedModelCameraControlList.RemoveAt(0);
		}

		if( onChanged != null ) {
			onChanged();
		}
	}

	/// <summary>
	/// One entry per viewport slot; a slot with no viewport keeps a default camera.
	/// </summary>
	private List<CameraControlInfo> getCurrentCameraControlList() {
		List<CameraControlInfo> cameraControlList = new List<CameraControlInfo>();
		foreach( Viewport viewport in ViewportsManager.Instance.ViewportList ) {
			if( viewport.LocalIndex < 0 ) {
				continue;
			}
			while( cameraControlList.Count <= viewport.LocalIndex ) {
				cameraControlList.Add( new CameraControlInfo() );
			}
			CameraControlInfo info = cameraControlList[viewport.LocalIndex];
			viewport.OrbitControl.exportTo( info );
			info.isOrthographicMode = viewport.IsOrthogonalViewMode;
		}
		return cameraControlList;
	}

	/// <summary>
	/// An unknown path returns early without raising onChanged.
	/// </summary>
	public void RemoveModel( string modelPath ) {
		var index = recentlyOpenedModelPathList.IndexOf( modelPath );
		if( index >= 0 ) {
			recentlyOpenedModelPathList.RemoveAt( index );
			recentlyOpenedModelCameraControlList.RemoveAt( index );
		} else {
			return;
		}

		if( onChanged != null ) {
			onChanged();
		}
	}

	public void Clear() {
		recentlyOpenedModelPathList.Clear();
		recentlyOpenedModelCameraControlList.Clear();
		if( onChanged != null ) {
			onChanged();
		}
	}

	public override string ToString() {
		System.Text.StringBuilder str = new System.Text.StringBuilder();

		for( int i=0 ; i<recentlyOpenedModelPathList.Count ; i++ ) {
			str.Append( recentlyOpenedModelPathList[i] );
			foreach( CameraControlInfo info in recentlyOpenedModelCameraControlList[i] ) {
				str.Append( '\t' );
				str.Append( info.WriteToString() );
			}
			str.Append( '\n' );
		}

		return str.ToString();
	}
}
