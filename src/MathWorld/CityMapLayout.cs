/*
 * Holds the land plots of one city map prefab, forwards their clicks, and keeps their images in
 * step with the city's save data. Init stores the click callback, scales the map for wide screens,
 * and starts an intro animation and a house-shake loop. It then initialises every plot with its
 * own click handler and finally draws them from the archive. UpdateView redraws every plot, while
 * UpdateLand redraws only the plot whose LandId matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MathWorld
{
    public class CityMapLayout : MonoBehaviour
    {
        [SerializeField] private CityLandItem[] _landItemArray;
        [SerializeField] private Spine.Unity.SkeletonGraphic _skeletonMXS;
        [SerializeField] private Image _bgImg;

        private Action<CityLandItem> _landClickCallback;

        public CityLandItem[] LandItemArray { get { return _landItemArray; } }

        public void Init(CityArchive cityArchive, Action<CityLandItem> landClickCallback)
        {
            _landClickCallback = landClickCallback;
            AdapterUI();
            StartCoroutine(IInitMXSAnimat());
            StartCoroutine(IRandmoShakeHouse());
            InitLand();
            UpdateView(cityArchive);
        }

        //解决适配问题：如果满屏则放大
        private void AdapterUI()
        {
            // Example: a 2340×1080 screen gives about 2.17, above 1920/1080 ≈ 1.78, so the map is
            // scaled; if UIRootSize.x were 2340 and the background 1920 wide, the scale would be
            // about 1.22. Narrower screens keep the prefab's own scale.
            float compareRate = 1920f / 1080f;
            if (Screen.width * 1f / (Screen.height*1f) > compareRate)
            {
                float scale = UnityFramework.UIRoot.UIRootSize.x/_bgImg.rectTransform.sizeDelta.x;
                transform.localScale = Vector3.one * scale;
            }
        }

        private void InitLand()
        {
            if (_landItemArray == null || _landItemArray.Length == 0)
            {
                XMDebug.LogError("土地Item未配置");
            }
            else
            {
                foreach (var item in _landItemArray)
                {
                    item.Init(OnLandClickCallback);
                }
            }
        }

        public void UpdateView(CityArchive cityArchive)
        {
            if (cityArchive != null)
            {
                for (int i = 0; i < _landItemArray.Length; i++)
                {
                    // Each plot finds its archive entry by LandId, and a null entry clears that
                    // plot.
                    var landArchive = cityArchive.GetLandArchiveInfo(_landItemArray[i].LandId);
                    _landItemArray[i].UpdateView(landArchive);
                }
            }
            else
            {
                for (int i = 0; i < _landItemArray.Length; i++)
                {
                    _landItemArray[i].ClearView();
                }
            }
        }

        public void UpdateLand(string landId, LandArchive landArchive)
        {
            for (int i = 0; i < _landItemArray.Length; i++)
            {
                // Only the first plot with a matching LandId is redrawn; an unknown id changes
                // nothing.
                if (_landItemArray[i].LandId == landId)
                {
                    _landItemArray[i].UpdateView(landArchive);
                    break;
                }
            }
        }

        private void OnLandClickCallback(CityLandItem landItem)
        {
            if (_landClickCallback != null)
            {
                _landClickCallback(landItem);
            }
        }

        private IEnumerator IInitMXSAnimat()
        {
            if (_skeletonMXS)
            {
                _skeletonMXS.Initialize(false);
                string open_animat = "Access";
                string idle_animat = "Idle01";
                // Plays "Access" once from the setup pose, then loops "Idle01" after Access's
                // duration; if "Access" is missing, neither clip is started.
                var animat = _skeletonMXS.SkeletonData.FindAnimation(open_animat);
                if (animat != null)
                {
                    _skeletonMXS.Skeleton.SetToSetupPose();
                    _skeletonMXS.AnimationState.ClearTracks();
                    _skeletonMXS.AnimationState.SetAnimation(0, open_animat, false);
                    yield return new WaitForSeconds(animat.Duration);
                    _skeletonMXS.AnimationState.SetAnimation(0, idle_animat, true);//进入待机动画
                }
            }
        }

        private IEnumerator IRandmoShakeHouse()
        {
            // Every 7 seconds it collects the plots that currently show a house and shakes one
            // chosen at random, skipping that round when no plot has a house.
            while (true)
            {
                yield return new WaitForSeconds(7f);
                List<CityLandItem> havedList = new List<CityLandItem>();
                foreach (var item in _landItemArray)
                {
                    if (item.IsHaveHouse())
                    {
                        havedList.Add(item);
                    }
                }

                if (havedList.Count > 0)
                {
                    havedList[UnityEngine.Random.Range(0, havedList.Count)].ShakeHouse();
                }
            }
        }
    }
}
