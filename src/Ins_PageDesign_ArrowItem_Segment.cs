/*
 * Draws one straight piece of an arrow with NGUI sprites. Redraw places the segment at its first
 * point and rotates the content and controller widgets toward the second point. It then stretches
 * the line sprite through its anchors, puts a corner cap at the far end and picks the start head
 * through UpdateHeadStyle. Hover and selection are plain flags, and SetActiveControllers shows or
 * hides the grab handle.
 */
using UnityEngine;

public class Ins_PageDesign_ArrowItem_Segment : MonoBehaviour {
    public UIPanel m_OverlayPanel;

    public UIWidget m_Widget_Contents;
    public UIWidget m_Widget_Controllers;

    public UISprite m_Sprite_SnapInGuideLine;

    public UISprite m_Sprite_Line;
    public UIEventListener m_EventListener_Line;

    public UISprite m_Sprite_Corner;
    public UIWidget m_Widget_StartHead;

    public UIEventListener m_EventListener_Controller;
    public UISprite m_Sprite_Controller;
    public UISprite m_Highlight;

    // Note: we use 'point1' to mean the segment head, 'point2' to mean the segment tail
    protected Vector2 m_point1 = Vector2.zero;
    protected Vector2 m_point2 = Vector2.zero;
    public Ins_PageDesign_ArrowItem ParentArrow { get; set; }

    protected bool m_IsHover = false;
    public bool IsHover {
        get { return m_IsHover; }
        set {
            m_IsHover = value;
        }
    }

    protected bool m_IsSelected = false;
    public bool IsSelected {
        get { return m_IsSelected; }
        set {
            m_IsSelected = value;
        }
    }

	// Use this for initialization
	void Start () {
        // A new segment starts with its highlight hidden and its overlay panel shown.
        m_Highlight.gameObject.SetActive(false);
        m_OverlayPanel.gameObject.SetActive(true);
	}
	
	// Update is called once per frame
	void Update () {
	    
	}

    public virtual void SetActiveControllers(bool isActive) {
        m_EventListener_Controller.gameObject.SetActive(isActive);
        // Hiding the controllers also clears selection; showing them leaves IsSelected unchanged.
        if (isActive == false) {
            IsSelected = false;
        }
        else {
            
        }
    }

    public virtual void ClearControllerHighlight() {
        m_Sprite_Controller.color = Color.gray;
    }

    public virtual void Redraw(Vector2 p1, Vector2 p2, Color color, int thickness, Ins_StyleHelper.ArrowStyleT startStyle) {
        #region Calculate angle  
        float length = Vector2.Distance(p1, p2);

        float xdiff = p2.x - p1.x;
        float ydiff = p2.y - p1.y;
        // The angle from p1 to p2 is in degrees: p1 (0,0) and p2 (0,10) give 90.
        float angle = Mathf.Atan2(ydiff, xdiff) * 180.0f / Mathf.PI;
        #endregion

        #region Draw Arrow 
        // The origin sits at p1 and both widget groups share one rotation, so everything below is
        // laid out along local +x from 0 to length.
        transform.localPosition = p1;
        m_Widget_Contents.transform.localRotation = m_Widget_Controllers.transform.localRotation = Quaternion.Euler(0, 0, angle);

        // Thickness is split around the axis: thickness 5 gives head 2 below and tail 3 above, so
        // the odd pixel goes to the top.
        int head = Mathf.FloorToInt(((float)thickness) / 2.0f);
        int tail = Mathf.CeilToInt(((float)thickness) / 2.0f);

        // start pulls the line's left end in from p1 by a style-dependent amount. Triangles use
        // thickness, empty circle or rectangle use 3*thickness minus tail (thickness 4 gives
        // 12-2=10), and a plain line uses tail. Any other style starts at 0.
        int start = 0;
        // all styles set their end style, so we just need to calculate the start style.
        if (startStyle == Ins_StyleHelper.ArrowStyleT.TriangleEmpty || startStyle == Ins_StyleHelper.ArrowStyleT.TriangleFilled) {
            start = thickness; 
        }
        else if (startStyle == Ins_StyleHelper.ArrowStyleT.CircleEmpty || startStyle == Ins_StyleHelper.ArrowStyleT.RectangleEmpty) {
            start = (thickness * 6) / 2 - tail;
        }
        else if (startStyle == Ins_StyleHelper.ArrowStyleT.Line) {
            start = tail;
        }

        m_Sprite_Line.bottomAnchor.absolute = -head;
        m_Sprite_Line.topAnchor.absolute = tail;
        m_Sprite_Line.leftAnchor.absolute = start;
        // The right anchor at the rounded length makes the line reach p2.
        m_Sprite_Line.rightAnchor.absolute = Mathf.RoundToInt(length);
        m_Sprite_Line.color = color;

        // The corner sprite sits at length, so it stays at p2 whatever the start offset.
        m_Sprite_Corner.transform.localPosition = new Vector3(length, 0.0f, 0.0f);
        // The cap scale is half the thickness with a floor of 2 pixels: thickness 1 gives 1.0 and
        // thickness 6 gives 3.0. Zero thickness keeps the previous scale.
        if (thickness > 0) {
            int diameter = Mathf.Max(thickness, 2);
            float scale = ((float)diameter) / 2.0f;
            m_Sprite_Corner.transform.localScale = new Vector3(scale, scale, 1.0f);
        }
        m_Sprite_Corner.color = color;

        // The start head is chosen and tinted first, then scaled with the same formula as the
        // corner.
        UpdateHeadStyle(m_Widget_StartHead, startStyle, color, thickness);
        if (thickness > 0) {
            int diameter = Mathf.Max(thickness, 2);
            float scale = ((float)diameter) / 2.0f;
            m_Widget_StartHead.transform.localScale =  new Vector3(scale, scale, 1.0f);
        }
        #endregion
        // The drawn end points are kept for later use by this segment.
        m_point1 = p1;
        m_point2 = p2;
    }

    /// <summary>
    /// Only the child named "Arrow" plus the style's numeric value stays active. Below thickness 4
    /// its sprite name gets "-half" appended once, otherwise the suffix is stripped, so repeated
    /// calls never stack it.
    /// </summary>
    public void UpdateHeadStyle(UIWidget container, Ins_StyleHelper.ArrowStyleT arrowStyle, Color color, int thickness) {
        string childName = "Arrow" + (int)arrowStyle;
        for (int i = 0; i < container.transform.childCount; ++i) {
            Transform child = container.transform.GetChild(i);
            bool isActive = child.name.Equals(childName);
            child.gameObject.SetActive(isActive);
            if (isActive) { 
                string half_suffix = "-half";
                UISprite sprite = child.GetComponent<UISprite>();
                if (thickness < 4) {
                    if (!sprite.spriteName.EndsWith(half_suffix)) {
                        sprite.spriteName += half_suffix;
                    }
                }
                else {
                    if (sprite.spriteName.EndsWith(half_suffix)) {
                        sprite.spriteName = sprite.spriteName.Substring(0, sprite.spriteName.Length - half_suffix.Length);
                    }
                }
            }
        }

        // GetComponentsInChildren without includeInactive returns only active sprites, so hidden
        // head variants keep their old color.
        UISprite[] sprites = container.GetComponentsInChildren<UISprite>();
        foreach (var sp in sprites) {
            sp.color = color;
        }
    }
}
