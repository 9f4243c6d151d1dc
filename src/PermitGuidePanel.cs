/*
 * Shows step-by-step guide images for opening the settings screen, with one sprite set per vendor
 * button. Start maps each button to its sprite array, wires the click handlers and preselects a
 * button from the ROM type string the device reports. Choosing a button recolors the previous and
 * the new button's Text, hides the vendor list, and rebuilds the guide images and page dots. It
 * then hands the page count and SetPointCurrent to scrollModule, so that swipes move the
 * highlighted dot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

public class PermitGuidePanel : MonoBehaviour
{
  /// <summary>
  /// 打开设置界面按钮
  /// </summary>
  [SerializeField] Button open_btn;

  /// <summary>
  /// 手机型号文本
  /// </summary>
  [SerializeField] Text tipMobil_txt;

  /// <summary>
  /// 手机列表面板
  /// </summary>
  [SerializeField]
  GameObject mobile_panel;
  /// <summary>
  /// 手机列表父物体
  /// </summary>
  [SerializeField]
  GameObject mobile_parent;
  /// <summary>
  /// 步骤父物体
  /// </summary>
  [SerializeField]
  GameObject guide_parent;
  [SerializeField]
  Transform stepPoint_parent;
  /// <summary>
  /// 步骤图片
  /// </summary>
  public Sprite[] xiaomi_icons;
  public Sprite[] huawei_icons;
  public Sprite[] vivo_icons;
  public Sprite[] oppo_icons;
  public Sprite[] other_icons;
  /// <summary>
  /// Maps each vendor button to its step sprites. changeMobile indexes this directly, so any button
  /// passed to it must be one of the five added in Start.
  /// </summary>
  Dictionary<Button, Sprite[]> btndic = new Dictionary<Button, Sprite[]>();

  /// <summary>
  /// 手机按钮
  /// </summary>
  public Button xiaomi_btn;
  public Button vivo_btn;
  public Button oppo_btn;
  public Button huawei_btn;
  public Button other_btn;
  /// <summary>
  /// Holds the last selected vendor button, whose Text is set back to grey when another button is
  /// picked. It is null until the first selection.
  /// </summary>
  Button currentBtn;

  List<Image> guideImgArray = new List<Image>();
  List<Image> guidePointArray = new List<Image>();
  /// <summary>
  /// 图片预设
  /// </summary>
  [SerializeField]
  GameObject guidePrefab;

  /// <summary>
  /// 滑动模块
  /// </summary>
  public ScrollPermitModule scrollModule;

  /// <summary>
  /// 图片预设
  /// </summary>
  [SerializeField]
  GameObject pointPrefab;

  private void Start()
  {

    btndic.Add(xiaomi_btn, xiaomi_icons);
    btndic.Add(vivo_btn, vivo_icons);
    btndic.Add(huawei_btn, huawei_icons);
    btndic.Add(other_btn, other_icons);
    btndic.Add(oppo_btn, oppo_icons);

    open_btn.onClick.AddListener(OnOpenBtnClick);

    xiaomi_btn.onClick.AddListener(() => { OnMobliClick(xiaomi_btn); });
    vivo_btn.onClick.AddListener(() => { OnMobliClick(vivo_btn); });
    huawei_btn.onClick.AddListener(() => { OnMobliClick(huawei_btn); });
    other_btn.onClick.AddListener(() => { OnMobliClick(other_btn); });
    oppo_btn.onClick.AddListener(() => { OnMobliClick(oppo_btn); });

    // Runs the selection path once at startup so that a guide is visible before any tap.
    SetDefultMoblie(DeviceEventHandle.Instance.CallFunction<string>("GetRomType"));
  }
  /// <summary>
  /// 切换安卓型号
  /// </summary>
  void changeMobile(Button _btn)
  {
    // Destroys the previous guide images before the new set is created. Destroy is deferred to the
    // end of the frame, so the list is cleared at once to keep stale entries out of it.
    if (guideImgArray.Count > 0)
    {
      for (int i = 0; i < guideImgArray.Count; i++)
      {
        GameObject.Destroy(guideImgArray[i].gameObject);
      }
      guideImgArray.Clear();
    }
    Sprite[] _sprites = btndic[_btn];
    for (int i = 0; i < _sprites.Length; i++)
    {
      GameObject obj = Instantiate(guidePrefab, guide_parent.transform);
      obj.SetActive(true);
      obj.GetComponent<Image>().sprite = _sprites[i];
      guideImgArray.Add(obj.GetComponent<Image>());
    }

    if (guidePointArray.Count > 0)
    {
      for (int i = 0; i < guidePointArray.Count; i++)
      {
        GameObject.Destroy(guidePointArray[i].gameObject);
      }
      guidePointArray.Clear();
    }

    // Creates one dot per sprite, so 4 sprites give 4 dots. With a single sprite the lone dot is
    // hidden below, because there is nothing to page through.
    for (int i = 0; i < _sprites.Length; i++)
    {
      GameObject obj = Instantiate(pointPrefab, stepPoint_parent.transform);
      obj.SetActive(true);
      guidePointArray.Add(obj.GetComponent<Image>());
    }
    if (guidePointArray.Count == 1)
    {
      guidePointArray[0].gameObject.SetActive(false);
    }
    scrollModule.SetPageARR(_sprites.Length, SetPointCurrent);
    // This must be reset before SetPointCurrent(0), which recolors
    // guidePointArray[currentPointIndex] first. An old index of 3 against a new list of 2 dots
    // would be out of range.
    currentPointIndex = 0;
    SetPointCurrent(0);
  }

  /// <summary>
  /// 打开按钮
  /// </summary>
  void OnOpenBtnClick()
  {
    mobile_panel.gameObject.SetActive(true);
  }

  /// <summary>
  /// 手机按钮点击
  /// </summary>
  void OnMobliClick(Button btn)
  {
    if (currentBtn != null)
    {
      currentBtn.GetComponent<Text>().color = new Color(0.45f, 0.45f, 0.45f, 1);
    }
    currentBtn = btn;
    currentBtn.GetComponent<Text>().color = new Color(0.99f, 0.7f, 0f, 1f);
    mobile_panel.gameObject.SetActive(false);

    tipMobil_txt.text = btn.GetComponent<Text>().text;
    changeMobile(btn);
  }


  int currentPointIndex = 0;
  /// <summary>
  /// 设置当前页码点
  /// </summary>
  void SetPointCurrent(int i)
  {
    // Indexes beyond the dot list are ignored. Otherwise the previously current dot is greyed and
    // dot i is highlighted.
    if (i < guidePointArray.Count)
    {
      guidePointArray[currentPointIndex].GetComponent<Image>().color = new Color(0.87f, 0.87f, 0.87f, 1);
      currentPointIndex = i;
      guidePointArray[currentPointIndex].GetComponent<Image>().color = new Color(1f, 0.7f, 0f, 1);
    }
  }

  /// <summary>
  /// 安卓设置默认手机型号
  /// </summary>
  void SetDefultMoblie(string _str)
  {
    Debug.Log("权限引导图默认手机型号:" + _str);
    Button _tempBtn = null;
    // Maps the reported ROM name to a vendor button. Any other value, including an empty string or
    // null, selects other_btn.
    switch (_str)
    {
      case "MIUI":
        _tempBtn = xiaomi_btn;
        break;
      case "EMUI":
        _tempBtn = huawei_btn;
        break;
      case "ColorOS":
        _tempBtn = oppo_btn;
        break;
      case "FuntouchOS":
        _tempBtn = vivo_btn;
        break;
      default:
        _tempBtn = other_btn;
        break;
    }
    OnMobliClick(_tempBtn);
  }
}
