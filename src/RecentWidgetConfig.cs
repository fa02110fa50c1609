/// <summary>
/// Holds a widget's hidden flag, size and position, and round-trips them through the comma text
/// that ToString writes and the string constructor reads. Until that text has been read,
/// IsNeedToAdjustPos stays true and ToString gives "", so a never-placed widget keeps its default
/// 100x222 size.
/// </summary>
public class RecentWidgetConfig {

	private int mWidth = 100;
	private int mHeight = 222;
	private int mPosX;
	private int mPosY;
	private bool mIsHide;

	public RecentWidgetConfig() {
		IsNeedToAdjustPos = true;
	}

	public RecentWidgetConfig( string contents ) : this() {
		if( string.IsNullOrEmpty( contents ) ) {
			return;
		}
		
		// Exactly five fields in the order hide, width, height, x, y. Any other count keeps the
		// defaults, while a malformed field throws from Parse.
		string[] strs = contents.Split( ',' );
		if( strs.Length != 5 ) {
			return;
		}
		IsNeedToAdjustPos = false;
		mIsHide = bool.Parse( strs[0] );
		mWidth = int.Parse( strs[1] );
		mHeight = int.Parse( strs[2] );
		mPosX = int.Parse( strs[3] );
		mPosY = int.Parse( strs[4] );
	}

	public bool IsNeedToAdjustPos {
		get;
		set;
	}

	public int Width {
		get {
			return mWidth;
		}
		set {
			mWidth = value;
		}
	}

	public int Height {
		get {
			return mHeight;
		}
		set {
			mHeight = value;
		}
	}

	public int PosX {
		get {
			return mPosX;
		}
		set {
			mPosX = value;
		}
	}

	public int PosY {
		get {
			return mPosY;
		}
		set {
			mPosY = value;
		}
	}

	public bool IsHide {
		get {
			return mIsHide;
		}
		set {
			mIsHide = value;
		}
	}

	public override string ToString ()
	{
		string str = string.Empty;
		if (! IsNeedToAdjustPos) {
			str = mIsHide + "," + mWidth + "," + mHeight + "," + mPosX + "," + mPosY;
		}
		return str;
	}


}
