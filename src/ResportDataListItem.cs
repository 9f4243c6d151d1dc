/*
 * Two report row components. Each SetData writes a caption, a count and an image or a progress bar
 * into its serialized UI fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReportExerciseDataItem : MonoBehaviour
{
    public RectTransform RectTransform;
    [SerializeField] Text _txtName;
    [SerializeField] Text _txtPlayCnt;
    [SerializeField] Image _img;
    public void SetData(string name, int cnt, Sprite pic)
    {
        _txtName.text = name;
        _txtPlayCnt.text = string.Format("已强化<color=#FF3533>{0}</color>次", cnt);
        _img.sprite = pic;
    }
}

public class ReportLearnDataItem : MonoBehaviour
{
    public RectTransform RectTransform;
    [SerializeField] Text _txtModuleName;
    [SerializeField] Text _txtLessonCnt;
    [SerializeField] Text _txtPercent;
    [SerializeField] Text _txtTotalCnt;
    [SerializeField] Slider _slider;
    public void SetData(string name, int totalCnt, int passCnt)
    {
        _txtModuleName.text = name;
        _txtLessonCnt.text = string.Format("完成了{0}个课时", passCnt);
        // The pass ratio drives both the slider and a whole-number percentage: 3 of 4 gives 0.75,
        // shown as 75% and 3/4.
        float value = passCnt * 1.0f / (totalCnt * 1.0f);
        _slider.value = value;
        _txtPercent.text = string.Format("{0:0}%", value * 100);
        _txtTotalCnt.text = passCnt + "/" + totalCnt;
    }
}
