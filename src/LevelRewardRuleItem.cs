/*
 * Fills one row of the level rule list with a grade sprite, the level as "LV:" text and the
 * experience value as plain text.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelRewardRuleItem : YScrollerCellView
{
    [SerializeField]
    private Image _gradeImg;
    [SerializeField]
    private Text _levelTxt;
    [SerializeField]
    private Text _expTxt;

    public void SetData(Sprite grade, float level, float exp)
    {
        _gradeImg.sprite = grade;
        _levelTxt.text = "LV:" + level;
        _expTxt.text = exp.ToString();
    }
}
