/*
 * Holds the pixel sizes and collapse flags of the editor's left, bottom and right panels. It loads
 * them from a comma-separated string and writes them back through ToString. Each property setter
 * stores a value only when it differs from the stored one, then invokes the matching delegate so
 * listeners can lay the panels out again. The size getters report 0 for a panel that is minimized
 * or hidden by the palette orientation. ToString first clamps the stored sizes against the current
 * Screen size, so calling it changes the object.
 */
using UnityEngine;

public class LayoutInfo {
	/// <summary>
	/// These defaults apply to any field the string constructor does not find. The split array
	/// holds two divider positions and the collapse array holds three flags, which are the indices
	/// ToString reads.
	/// </summary>
	public LayoutInfo() {
		bottomHeight = 220;
		rightWidth = 220;
		leftWidth = 230;

		rightChildSplitPosY = new int[2];
		rightChildSplitPosY[0] = 200;
		rightChildSplitPosY[1] = 200;

		rightChildIsCollapsed = new bool[3];
		rightChildIsCollapsed [0] = rightChildIsCollapsed [1] = rightChildIsCollapsed [2] = false;

		mIsRightPanelMinimized = false;
		mIsBuildingPalettePaneleMinimized = false;
	}

	/// <summary>
	/// Fields are read by position, so a shorter string fills only its leading fields and the rest
	/// keep the defaults set by this(). A non-numeric or non-boolean token throws from int.Parse or
	/// bool.Parse, because nothing here catches it. The ", " separator that ToString writes leaves
	/// a leading space on each token, which both parsers accept.
	/// </summary>
	public LayoutInfo(string contents)
		: this() {
		if (string.IsNullOrEmpty(contents)) {
			return;
		}

		string[] splits = contents.Split(',');

		if (splits.Length > 0) {
			bottomHeight = int.Parse(splits[0]);
		}
		if (splits.Length > 1) {
			// The right width read back is raised to at least 220, so 150 loads as 220.
			// bottomHeight at index 0 gets no such floor.
			rightWidth = Mathf.Max(int.Parse(splits [1]), 220);
		}
		if (splits.Length > 2) {
			rightChildSplitPosY [0] = int.Parse (splits [2]);
		}
		if (splits.Length > 3) {
			rightChildSplitPosY [1] = int.Parse (splits [3]);
		}
		if (splits.Length > 4) {
			rightChildIsCollapsed[0] = bool.Parse (splits [4]);
		}
		if (splits.Length > 5) {
			rightChildIsCollapsed[1] = bool.Parse (splits [5]);
		}
		if (splits.Length > 6) {
			rightChildIsCollapsed[2] = bool.Parse (splits [6]);
		}
		if (splits.Length > 7) {
			mIsRightPanelMinimized = bool.Parse (splits [7]);
		}
		if (splits.Length > 8) {
			mIsBuildingPalettePaneleMinimized = bool.Parse (splits [8]);
		}
		if (splits.Length > 9) {
			// The left width has a floor of 230, so a saved 100 loads as 230.
			leftWidth = Mathf.Max (int.Parse (splits [9]), 230);
		}

		if (splits.Length > 10) {
			// This is set through the property, but the delegate fields are still null during
			// construction, so no handler runs.
			IsUseVerticalBuildingPalette = bool.Parse (splits [10]);
		}

		if (splits.Length > 11) {
			IsCategoryPanelCollapsed = bool.Parse (splits [11]);
		}
	}

	public delegate void VoidDelegate();

	// Delegates
	public VoidDelegate onChangedRightPanelSize;
	public VoidDelegate onChangedBuildingPalettePanelSize;
	public VoidDelegate onBuildingPalettePanelExpandingStateChanged;
	public VoidDelegate onBuildingPalettePanelStyleChanged;
	public VoidDelegate onCategoryPanelCollapsingStateChanged; // Event Handler

	// Building Palette Panel
	private bool m_IsUseVerticalBuildingPalette = true;
	/// <summary>
	/// Switching orientation invokes the style delegate before the size one, because BottomHeight
	/// and LeftWidth swap which of them reports 0.
	/// </summary>
	public bool IsUseVerticalBuildingPalette {
		get { return m_IsUseVerticalBuildingPalette; }
		set {
			if (m_IsUseVerticalBuildingPalette != value) {
				m_IsUseVerticalBuildingPalette = value;

				if (onBuildingPalettePanelStyleChanged != null) {
					onBuildingPalettePanelStyleChanged.Invoke ();
				}

				if (onChangedBuildingPalettePanelSize != null) {
					onChangedBuildingPalettePanelSize.Invoke ();
				}
			}
		}
	}

	// Main Panel
	private bool mIsRightPanelMinimized;
	public bool IsRightPanelMinimized {
		get { return mIsRightPanelMinimized; }
		set {
			if (mIsRightPanelMinimized != value) {
				mIsRightPanelMinimized = value;
				if (onChangedRightPanelSize != null) {
					onChangedRightPanelSize.Invoke ();
				}
			}
		}
	}

	private bool mIsBuildingPalettePaneleMinimized;
	public bool IsBuildingPalettePanelMinimized {
		get { return mIsBuildingPalettePaneleMinimized; }
		set {
			if (mIsBuildingPalettePaneleMinimized != value) {
				mIsBuildingPalettePaneleMinimized = value;
				if (onChangedBuildingPalettePanelSize != null) {
					onChangedBuildingPalettePanelSize.Invoke ();
				}
			}
		}
	}

	private int bottomHeight;
	public int BottomHeight {
		// This reports 0 while the palette is minimized or vertical, so only an expanded
		// horizontal palette takes bottom space. The setter still stores and compares the raw
		// height.
		get { return mIsBuildingPalettePaneleMinimized || IsUseVerticalBuildingPalette ? 0 : bottomHeight; }
		set {
			if (bottomHeight != value) {
				bottomHeight = value;
				if (onChangedBuildingPalettePanelSize != null) {
					onChangedBuildingPalettePanelSize.Invoke ();
				}
			}
		}
	}

	private int leftWidth;
	public int LeftWidth {
		// This mirrors BottomHeight: it is non-zero only for an expanded vertical palette.
		get { return mIsBuildingPalettePaneleMinimized || !IsUseVerticalBuildingPalette ? 0 : leftWidth; }
		set {
			if (leftWidth != value) {
				leftWidth = value;
				if (onChangedBuildingPalettePanelSize != null) {
					onChangedBuildingPalettePanelSize.Invoke ();
				}
			}
		}
	}

	private int rightWidth;
	public int RightWidth {
		// This reads 0 while the right panel is minimized, but the stored width is kept, so
		// restoring the panel brings back its old size.
		get { return mIsRightPanelMinimized ? 0 : rightWidth; }
		set {
			if (rightWidth != value) {
				rightWidth = value;
				if (onChangedRightPanelSize != null) {
					onChangedRightPanelSize.Invoke ();
				}
			}
		}
	}

	private int[] rightChildSplitPosY; // Divider Positions of Sub Panels within Right Main Panel : Include Y-Axis Position of Minimize Button.
	/// <summary>
	/// The getter and setter hand over the live array without copying it or invoking any delegate.
	/// ToString reads indices 0 and 1, so an assigned array needs at least two elements.
	/// </summary>
	public int[] RightChildSplitPosY {
		get { return rightChildSplitPosY; }
		set {
			rightChildSplitPosY = value;
		}
	}

	private bool[] rightChildIsCollapsed;
	/// <summary>
	/// ToString reads three entries, so a replacement array needs at least three.
	/// </summary>
	public bool[] RightChildIsCollapsed {
		get { return rightChildIsCollapsed; }
		set {
			rightChildIsCollapsed = value;
		}
	}

	/// <summary>
	/// Is the category panel collpased?
	/// </summary>
	private bool m_isCategoryPanelCollapsed = false;
	public bool IsCategoryPanelCollapsed {
		get { return m_isCategoryPanelCollapsed; }
		set {
			if (m_isCategoryPanelCollapsed == value) {
				return;
			}
			m_isCategoryPanelCollapsed = value;
			if (onCategoryPanelCollapsingStateChanged != null) {
				onCategoryPanelCollapsingStateChanged.Invoke ();
			}
		}
	}

	/// <summary>
	/// The stored fields are clamped in place before being written, without invoking any delegate.
	/// On a 1920x1080 screen, a bottom height of 1000 becomes 880 and a right width of 1800 becomes
	/// 1720.
	/// </summary>
	public override string ToString() {
		if (bottomHeight < 20) {
			bottomHeight = 20;
		}
		if (bottomHeight >= Screen.height - 200) {
			bottomHeight = Screen.height - 200;
		}
		if (rightWidth < 20) {
			rightWidth = 20;
		}
		if (rightWidth > Screen.width - 200) {
			rightWidth = Screen.width - 200;
		}

		if (leftWidth < 20) {
			leftWidth = 20;
		}
		if (leftWidth >= Screen.width - 200) {
			leftWidth = Screen.width - 200;
		}

		// Divider [0] is kept between 20 and Screen.height - 30, and then [1] is kept at least 20
		// below it. With a height of 800, [0] = 900 becomes 770, and [1] = 780 then becomes 750.
		if (rightChildSplitPosY [1] < 20) {
			rightChildSplitPosY [1] = 20;
		}
		if (rightChildSplitPosY [0] > Screen.height - 30) {
			rightChildSplitPosY [0] = Screen.height - 30;
		}
		if (rightChildSplitPosY [0] <= 20) {
			rightChildSplitPosY [0] = 20;
		}
		if (rightChildSplitPosY [1] > rightChildSplitPosY [0] - 20) {
			rightChildSplitPosY [1] = rightChildSplitPosY [0] - 20;
		}

		// The field order here matches the index order the string constructor reads. Raw fields
		// are written rather than the getters, so minimized panels keep their sizes.
		return bottomHeight + ", " + rightWidth + ", "
			+ rightChildSplitPosY [0] + ", " + rightChildSplitPosY [1] + ", "
			+ rightChildIsCollapsed [0] + ", " + rightChildIsCollapsed [1] + ", " + rightChildIsCollapsed [2] + ", "
			+ mIsRightPanelMinimized + ", " + mIsBuildingPalettePaneleMinimized + ", "
			+ leftWidth + ", " + m_IsUseVerticalBuildingPalette + "," + m_isCategoryPanelCollapsed;
	}

	/// <summary>
	/// This changes no state and only forwards the expanding-state notification to its delegate.
	/// </summary>
	public void NotifyBottomPanelExpandingStateChanged() {
		if (onBuildingPalettePanelExpandingStateChanged != null) {
			onBuildingPalettePanelExpandingStateChanged.Invoke ();
		}
	}
}
