/*
 * Binds a slider to the building palette texture width in preferences, mapping slider values 0 to
 * 1 linearly onto widths 64 to 144.
 */
using UnityEngine;

public class BuildingPalette_GalleryViewControl : MonoBehaviour {

		private	 UIScrollBar scrollBar;
		// Use this for initialization
		void Start () {
		scrollBar=transform.Find("Slider").GetComponent<UIScrollBar>();
				scrollBar.value=(Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth-64)/80f;
				EventDelegate.Add(scrollBar.onChange,OnChangedSlider);
		}
		
		private void OnChangedSlider(){
			// The cast truncates, so a slider value of 0.51 gives 64 + 40.8, which becomes 104.
			Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth=(int)(64+scrollBar.value*80f);

		}
}
