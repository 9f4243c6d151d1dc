/*
 * Per-cell data; Type selects which other fields UITeachScrollItem reads.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UITeachScrollItemData
{
    public EUITEACHLEVELITEMTYPE Type;
    public TeachModuleInfo TeachModuleInfo;
    public LessonInfo LessonInfo;
    public LevelInfo LevelInfo;
    public Sprite ImgLesson;

}
