/*
 * Toolbar button for the medium grid whose icon follows the current grid type. On each grid-type
 * change, and once in Start, it forces the Pressed look and picks a sprite for coarse, medium or
 * fine. The plate label is shown only for Medium_Plate, which uses the medium sprite. A click
 * chooses between the two medium variants.
 */
using UnityEngine;

public class ToolBar_Grid : MonoBehaviour {
	SBButton button;
	BoxCollider boxCollider;
	
	public GameObject m_plateLabelGo;
	public UISprite		m_Sprite;
	
	void SetState(SBButtonColor.State state, bool immediate) {
		if( state == SBButtonColor.State.Disabled ) {
			boxCollider.enabled = false;
		}
		else {
			boxCollider.enabled = true;
		}
		
		button.SetState(state, immediate);
	}
	
	void getComponents() {
		button = GetComponent<SBButton>();
		boxCollider = GetComponent<BoxCollider>();
	}
	
	void OnClickItem() {
        // The plate label is active only while the type is Medium_Plate, so a click keeps
        // Medium_Plate when it is already set and picks Medium otherwise.
        if (m_plateLabelGo.activeSelf) {
            Preferences.Instance.BelleMexConfig.GridType = GridType.Medium_Plate;
        } else {
            Preferences.Instance.BelleMexConfig.GridType = GridType.Medium;
        }
	}
	
	void handleEvent() {
		// Pressed is applied whatever the grid type is.
		SetState( SBButtonColor.State.Pressed, false );

        if (Preferences.Instance.BelleMexConfig.GridType == GridType.Medium_Plate) {
			m_plateLabelGo.SetActive( true );
			m_Sprite.spriteName = "grid-medium";
		}
		else {
			m_plateLabelGo.SetActive( false );

            if (Preferences.Instance.BelleMexConfig.GridType == GridType.Coarse) {
				m_Sprite.spriteName = "grid-coarse";
            } else if (Preferences.Instance.BelleMexConfig.GridType == GridType.Medium) {
				m_Sprite.spriteName = "grid-medium";
            } else if (Preferences.Instance.BelleMexConfig.GridType == GridType.Fine) {
				m_Sprite.spriteName = "grid-fine";
			}
		}
	}
	
	void initEventHandler() {
        Preferences.Instance.BelleMexConfig.onChangedGridType += handleEvent;
	}
	
	void OnDestroy() {
        Preferences.Instance.BelleMexConfig.onChangedGridType -= handleEvent;
	}
	
	// Use this for initialization
	void Start () {
		getComponents();
		initEventHandler();
		handleEvent();
	}
	
	void OnTooltip(bool isShow) {
		if( isShow ) {
			UITooltip.Show( "Medium grid" );
		}
	}
}
