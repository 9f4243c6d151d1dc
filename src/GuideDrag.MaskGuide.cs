/*
 * Shows a drag hint over a dimming mask. Awake caches the hand, guide and mask images from child
 * objects. OpenGuide activates the object, kills any running hand tween, stores the positions and
 * loop delay, places the hand at the start and the guide at the end, and fades the mask in. After
 * maskTime seconds HandTransform starts the hand looping along the path. CloseGuide kills the hand
 * tween and hides the object.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GuideDrag : MonoBehaviour {

	public Sprite[] HandleSprites;

	private Image handleImg;
	private Image guideImg;
	private Image maskImg;

	private Vector3 beginPos = Vector3.zero;
	private Vector3 endPos = Vector3.zero;
	//引导箭头循环播放间隔
	private float interval = 7f;
	private float maskAlpha = 0.7f;
	//遮罩动画播放时间，6帧
	private float maskTime = 0.2f;

	void Awake(){
		// Needs children named Image (holding Hand and Guide) and Mask; a missing one throws here.
		Transform parent = transform.Find ("Image");
		handleImg = parent.Find ("Hand").GetComponent<Image> ();
		guideImg = parent.Find ("Guide").GetComponent<Image> ();
		maskImg = transform.Find ("Mask").GetComponent<Image> ();
	}
	//构建引导图片，遮罩层透明度太低跟背景很像，引起混淆；太深遮罩引导拖拽的物体看不清
    public void OpenGuide(Vector3 aBeginPos, Vector3 aEndPos, float aInterval = 7 , float aMaskAlpha = 0.7f)
    {
		if (!gameObject) return;
		if (!gameObject.activeSelf) gameObject.SetActive (true);
		if (DOTween.IsTweening (handleImg.rectTransform)) {
			DOTween.Kill (handleImg.rectTransform, false);
		}
		beginPos = aBeginPos;
		endPos = aEndPos;
		// With the default 7, the stored delay is 7 - 0.2 = 6.8 seconds.
		interval = aInterval - maskTime;
		maskAlpha = aMaskAlpha;

		handleImg.rectTransform.localPosition = beginPos;
		guideImg.rectTransform.localPosition = endPos;
		//遮罩动画
		UpdateMask (maskAlpha);
		Invoke ("HandTransform", maskTime);

    }

	public void CloseGuide()
	{
		if (!gameObject) return;
		if (DOTween.IsTweening (handleImg.rectTransform)) {
			DOTween.Kill (handleImg.rectTransform, false);
		}
		gameObject.SetActive (false);

	}

	private void HandTransform()
	{
		if (!gameObject) return;
		Tweener mytween = handleImg.rectTransform.DOLocalPath (new Vector3[]{beginPos, endPos}, 1f, PathType.CatmullRom, PathMode.Ignore);
		mytween.OnWaypointChange ((int way) => {
			if (way == 2){
				handleImg.sprite = HandleSprites[1];
			}else if (way == 3){
				handleImg.sprite = HandleSprites[2];
			}
			//解决在切换的时候，图片闪烁的问题
			handleImg.rectTransform.sizeDelta = new Vector2(handleImg.mainTexture.width, handleImg.mainTexture.height);
		});
		// -1 loops forever, and Restart jumps the hand back to beginPos on each loop.
		mytween.SetLoops (-1, LoopType.Restart).SetDelay (interval);
	}

	//遮罩的表现层级逻辑处理，待引导物体在遮罩之上(4帧遮罩5帧物体)(用layout的时候物体不能依赖父子关系)
	private void UpdateMask(float aMaskAlpha)
	{
		// The getter always returns transparent black, so the fade runs from alpha 0 to maskAlpha
		// over maskTime.
		Tweener tween = DOTween.ToAlpha (() => {
			return new Color (0.0f,0.0f,0.0f,0.0f);
		}, x => maskImg.color = x, maskAlpha, maskTime);
		tween.SetAutoKill (true);

		tween.Play ();
	}
}
