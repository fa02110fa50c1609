/*
 * Drives the POV-Ray settings panel: render quality and its detail options, floor colour with a
 * row of saved favourite colours, and light position. Tab and popup events write straight into the
 * shared PovrayPref and RenderPref singletons. The Update methods read those preferences back into
 * the widgets, so the UI shows stored values after each enable. Each floor colour that is
 * previewed, chosen or derived from the transparency setting is sent out through
 * onChangeFloorColor. Awake must run before OnEnable and Start, because both read the cached
 * povPref.
 */
using UnityEngine;
using System.Collections.Generic;

public class RenderImage_Contents_Pov : MonoBehaviour
{

  /// <summary>
  /// Receives each floor colour to preview or apply; every call site checks it for null, so it may
  /// be left unassigned.
  /// </summary>
  public ColorDelegate onChangeFloorColor;

  private PovrayPref povPref;

  public CollapsableWidget m_settings_RenderQuality;
  public CollapsableWidget m_settings_FloorColor;
  public CollapsableWidget m_settings_Light;

  public UIFlow m_Flow;
  public UIScrollView m_ScrollView;

  public SBTabControl m_RenderQualityTabControl;
  public UISprite m_RenderQualityDetailShadow;

  public SBTabControl m_UseHighQualModel;
  public SBTabControl m_StudLogo;
  public SBTabControl m_ShadowQuality;
  public SBTabControl m_MaxTraceLevel;

  public SBTabControl m_FloorColorTabControl;
  public UISprite m_FloorColorTile;
  public UIFlow m_FloorColorFavFlow;
  public SBButton m_FloorColorFavAdd;
  /// <summary>
  /// Favourite slot objects in child order, so index i here matches index i in
  /// RenderPref.Instance.Eyesight_FloorColorFav and child i of the flow.
  /// </summary>
  private List<GameObject> m_FloorColorFavItems = new List<GameObject>();
  /// <summary>
  /// Index of the highlighted favourite slot, or -1 when none is selected; editing through the tile
  /// picker resets it to -1.
  /// </summary>
  private int m_FloorColorFavSelectedIndex = -1;
  public SBPopupListRoot m_LightPositionPopupRoot;

  // Use this for initialization
  void Awake()
  {
    // Cached here because Unity calls Awake before OnEnable, and OnEnable already reads the
    // preference through initComponenets.
    povPref = Preferences.Instance.PovrayPref;
  }

  // Use this for initialization
  void Start()
  {
    initComponenets();
    initEventListener();

    UpdateFloorColor();
  }

  void OnEnable()
  {
    initComponenets();
    UpdateFloorColor();
  }

  /// <summary>
  /// Reads stored preferences into the widgets and collects the favourite slots; it runs from both
  /// Start and OnEnable.
  /// </summary>
  private void initComponenets()
  {
    UpdateRenderQuality();

    // Custom Color FavItems
    for (var i = 0; i < m_FloorColorFavFlow.transform.childCount-1; i++)
    {
      var item = m_FloorColorFavFlow.transform.GetChild(i).gameObject;
      m_FloorColorFavItems.Add(item);
    }
    UpdateFloorColor();

    // LightPosition
    string posText = RenderImage_LightPositionPopup.GetStringByLightPositionType(povPref.LightPositionType);
    m_LightPositionPopupRoot.valueLabel.text = posText;
  }

  private void initEventListener()
  {
    // Render Quality
    m_RenderQualityTabControl.onActived += (int index) =>
    {
      // The tab index is cast straight to the enum, so tab order has to follow RenderQualityT
      // order; UpdateRenderQuality then refreshes the detail tabs and the shadow.
      povPref.RenderQuality = (PovrayPref.RenderQualityT)index;
      UpdateRenderQuality();
    };

    m_UseHighQualModel.onActived += (int index) =>
    {
      // Tab 1 means on and tab 0 means off, the same mapping UpdateUseHighQualModel uses when it
      // selects the tab.
      povPref.IsUseLgeo = (index == 1);
    };
    m_StudLogo.onActived += (int index) =>
    {
      povPref.IsStudLogo = (index == 1);
    };
    m_ShadowQuality.onActived += (int index) =>
    {
      povPref.ShadowSoftness = index;
    };
    m_MaxTraceLevel.onActived += (int index) =>
    {
      // The tab index is a step, but it is stored as a trace level through
      // ConvertMaxTraceStepToLevel; UpdateMaxTraceStep selects the tab from MaxTraceStep.
      povPref.MaxTraceLevel = PovrayPref.ConvertMaxTraceStepToLevel(index);
    };


    // FloorColor
    m_FloorColorTabControl.onActived += (int index) =>
    {
      // Index 1 is the transparent tab and index 0 the solid one; UpdateFloorColor then recomputes
      // and broadcasts the floor colour.
      povPref.IsFloorTrans = (index == 1);

      UpdateFloorColor();
    };
    // Opens a picker on the current floor colour. Live changes are only previewed, Okay stores the
    // colour and paints the tile, and Cancel previews the colour captured before opening.
    m_FloorColorTile.GetComponent<UIEventListener>().onClick += (GameObject obj) => {
      // カスタムカラーの編集
      var prevColor = RenderPref.Instance.Eyesight_FloorColor;
      var colorPicker = ColorPickerDialog.Instantiate(prevColor);
      colorPicker.onColorChange += (Color color) => {
        if (onChangeFloorColor != null) 
        {
          onChangeFloorColor(color);
        }
      };
      colorPicker.onOkay += (Color color) => {
        RenderPref.Instance.Eyesight_FloorColor = color;
        m_FloorColorTile.color = color;
      };
      colorPicker.onCancel += () => 
      {
        if (onChangeFloorColor != null) 
        {
          onChangeFloorColor(prevColor);
        }
      };

      // カスタムカラー選択を解除する
      if (m_FloorColorFavSelectedIndex != -1)
      {
        m_FloorColorFavItems[m_FloorColorFavSelectedIndex].transform.Find("Highlight").gameObject.SetActive(false);
      }
      m_FloorColorFavSelectedIndex = -1;
    };
    m_FloorColorFavAdd.onClick.Add(new EventDelegate(() => { 
      // カスタムカラーをお気に入りに追加
      var color = m_FloorColorTile.color;
      RenderPref.Instance.Add_Eyesight_FloorColorFav(color);

      // 選択
      m_FloorColorFavSelectedIndex = RenderPref.Instance.Eyesight_FloorColorFav.Count-1;

      // 表示更新
      UpdateFloorColor();
    }));
    foreach (var item in m_FloorColorFavItems)
    {
      // Plain assignment replaces any click handler already on the slot rather than adding
      // another.
      item.GetComponent<UIEventListener>().onClick = OnClickFavColor;
    }

    m_LightPositionPopupRoot.GetComponent<RenderImage_LightPosition>().onChange += delegate(SBMenuItem menuItem) 
    {
      // mValue holds an enum name, parsed ignoring case; a name that is not a LightPositionT
      // member makes Enum.Parse throw.
      var posType = (PovrayPref.LightPositionT)System.Enum.Parse(typeof(PovrayPref.LightPositionT), menuItem.mValue, true);
      povPref.LightPositionType = posType;

      string posText = RenderImage_LightPositionPopup.GetStringByLightPositionType(posType);
      m_LightPositionPopupRoot.valueLabel.text = posText;
    };

    // Child CollapsableWidget StateChanged
    m_settings_RenderQuality.onFinishTween += new CollapsableWidget.VoidDelegator(handleChildCollapsableWidgetChanged);
    m_settings_FloorColor.onFinishTween += new CollapsableWidget.VoidDelegator(handleChildCollapsableWidgetChanged);
    m_settings_Light.onFinishTween += new CollapsableWidget.VoidDelegator(handleChildCollapsableWidgetChanged);
  }

  /// <summary>
  /// Called after any of the three sections finishes its tween. Reposition runs first so the flow
  /// has its new size before the scroll view recomputes its bounds and clamps its position. The
  /// state argument is unused.
  /// </summary>
  private void handleChildCollapsableWidgetChanged(bool state)
  {
    m_Flow.Reposition();
    m_ScrollView.InvalidateBounds();
    m_ScrollView.UpdatePosition();
  }

  /// <summary>
  /// Selects the floor tab from IsFloorTrans and works out the floor colour. Only solid mode paints
  /// the tile and refreshes the favourite slots. Either way the result goes to onChangeFloorColor.
  /// </summary>
  public void UpdateFloorColor()
  {
    Color floorColor;
    if (povPref.IsFloorTrans)
    {
      // Transparent
      m_FloorColorTabControl.SetActiveTab(1, false);

      // Only the PNG formats keep alpha, so a fully transparent floor is used for them.
      // Other formats preview the floor as gray.
      if (RenderPref.Instance.ImageFormat == RenderPref.ImageFormatT.PNG_8_BIT_RGBA || RenderPref.Instance.ImageFormat == RenderPref.ImageFormatT.PNG_16_BIT_RGBA)
      {
        floorColor = new Color(0, 0, 0, 0);
      }
      else
      {
        floorColor = Color.gray;
      }
    }
    else
    {
      // Solid
      m_FloorColorTabControl.SetActiveTab(0, false);
      floorColor = RenderPref.Instance.Eyesight_FloorColor;
      m_FloorColorTile.color = floorColor;

      // カスタムカラーお気に入り
      var itemCount = m_FloorColorFavFlow.transform.childCount; 
      // For example, six children give five slots; with three saved favourites, slots 0 to 2 show
      // their colours, 3 and 4 are hidden, and the add button stays visible because 3 < 5.
      var favCount = itemCount - 1;
      var favColors = RenderPref.Instance.Eyesight_FloorColorFav;
      for (int i = 0; i < favCount; i++)
      {
        var child = m_FloorColorFavFlow.transform.GetChild(i);

        // カラー表示
        if (i >= favColors.Count)
        {
          // 非表示
          child.gameObject.SetActive(false);
        }else{
          var color = favColors[i];

          child.gameObject.SetActive(true);
          child.Find("Color").GetComponent<UISprite>().color = color;
          child.Find("Highlight").gameObject.SetActive(i == m_FloorColorFavSelectedIndex);
        }
      }
      m_FloorColorFavAdd.gameObject.SetActive(favColors.Count < favCount); // 登録可能なら表示
      m_FloorColorFavFlow.Reposition();
    }

    if (onChangeFloorColor != null) 
    {
      onChangeFloorColor(floorColor);
    }
  }

  /// <summary>
  /// Selects the quality tab from the stored enum and shows the detail shadow sprite for every
  /// quality except Custom, then sets each detail tab from its stored value.
  /// </summary>
  void UpdateRenderQuality()
  {
    PovrayPref.RenderQualityT qual = povPref.RenderQuality;
    // ui update
    m_RenderQualityTabControl.SetActiveTab((int)qual, false);
    var isCustom = qual == PovrayPref.RenderQualityT.Custom;
    m_RenderQualityDetailShadow.gameObject.SetActive(!isCustom);

    // preference update
    this.UpdateUseHighQualModel(povPref.IsUseLgeo);
    this.UpdateShowStudLogo(povPref.IsStudLogo);
    this.UpdateShadowSoftness(povPref.ShadowSoftness);
    this.UpdateMaxTraceStep(povPref.MaxTraceStep);
  }

  void UpdateUseHighQualModel(bool value)
  {
    // Writes the same value back to the preference, then selects tab 1 for true and tab 0 for
    // false.
    povPref.IsUseLgeo = value ? true : false;
    m_UseHighQualModel.SetActiveTab(value ? 1 : 0, false);
  }

  void UpdateShowStudLogo(bool value)
  {
    povPref.IsStudLogo = value ? true : false;
    m_StudLogo.SetActiveTab(value ? 1 : 0, false);
  }

  void UpdateShadowSoftness(int value)
  {
    m_ShadowQuality.SetActiveTab(value, false);
  }

  void UpdateMaxTraceStep(int step)
  {
    m_MaxTraceLevel.SetActiveTab(step, false);
  }


  /// <summary>
  /// Clicking the highlighted slot opens a picker to edit that favourite; clicking another slot
  /// selects it and applies its colour to the floor. An object missing from m_FloorColorFavItems
  /// gives -1 and is ignored.
  /// </summary>
  void OnClickFavColor(GameObject go)
  {
    var index = m_FloorColorFavItems.IndexOf(go);
    if (index < 0) return;
    var favColors = RenderPref.Instance.Eyesight_FloorColorFav;
    var color = favColors[index];

    if (index == m_FloorColorFavSelectedIndex)
    {
      // 選択済みならカラーピッカー
      var prevColor = color;
      var colorPicker = ColorPickerDialog.Instantiate(prevColor);
      colorPicker.onColorChange += (Color c) => {
        if (onChangeFloorColor != null) 
        {
          onChangeFloorColor(c);
        }
      };
      // Updates the floor colour, the tile, this slot's sprite and the stored favourite at the
      // same index, so all four agree.
      colorPicker.onOkay += (c) => {
        RenderPref.Instance.Eyesight_FloorColor = c;
        m_FloorColorTile.color = c;
        m_FloorColorFavItems[index].transform.Find("Color").GetComponent<UISprite>().color = c;
        RenderPref.Instance.Set_Eyesight_FloorColorFav(index, c);
      };
      colorPicker.onCancel += () => 
      {
        if (onChangeFloorColor != null) 
        {
          onChangeFloorColor(prevColor);
        }
      };
    }else{
      // 未選択なら選択

      if (m_FloorColorFavSelectedIndex != -1)
      {
        // The previous highlight is switched off first, so at most one slot is highlighted.
        m_FloorColorFavFlow.transform.GetChild(m_FloorColorFavSelectedIndex).Find("Highlight").gameObject.SetActive(false);
      }

      m_FloorColorFavSelectedIndex = index;
      m_FloorColorFavFlow.transform.GetChild(index).Find("Highlight").gameObject.SetActive(true);


      RenderPref.Instance.Eyesight_FloorColor = color;
      m_FloorColorTile.color = color;
      if (onChangeFloorColor != null) 
      {
        onChangeFloorColor(color);
      }
    }
  }

#region Delegates

  public delegate void ColorDelegate(Color color);
  public delegate void SizeDelegate(int width, int height);

#endregion
}
