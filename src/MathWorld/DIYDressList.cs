/*
 * Builds and keeps the scrollable list of dress items for one dress type. Each item pairs a
 * catalogue entry with its owned count from ProxyMathWorld. Init stores the type and click
 * callback, hooks SetCellView into the DIYYScroller, then calls the private UpdateView, which
 * rebuilds the shown list and a local copy of the counts. Later changes come through
 * UpdateView(string) or AddDressInfoAmount. These update the local count, then either refresh the
 * visible cells or insert the item at a sorted position and give the scroller the new count. Cell
 * clicks go back to the caller with the item's new-tag state, and RemoveNewTag clears that state
 * locally before sending a request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace MathWorld
{

    public class DIYDressList : MonoBehaviour
    {

        LandDressType _dressType;
        public DIYYScroller YScroller { get; private set; }

        /// <summary>
        /// Items in display order; scroller data indices index straight into this list in
        /// SetCellView and OnScrollerItemClick.
        /// </summary>
        List<MathWorldDressData> _showDressDataList;

        Action<MathWorldDressData, bool> _dressClickCallBack;
        /// <summary>
        /// Ids flagged as new for this type; their order decides the top of the list, and
        /// membership drives the new marker, the click callback flag and which items
        /// AddDressToShowList skips when sorting.
        /// </summary>
        List<string> newTagIdList;
        /// <summary>
        /// Ids whose catalogue Coin is -1, collected during a rebuild; each cell receives
        /// membership here as its reward flag.
        /// </summary>
        List<string> _rewardIdList;

        /// <summary>
        /// Local owned counts keyed by dress id, read by cells and GetDressInfoAmount.
        /// </summary>
        Dictionary<string, MathWorldDressInfo> _dressInfoDic;

        public void Init(LandDressType type, Action<MathWorldDressData, bool> callBack)
        {
            _dressType = type;
            _dressClickCallBack = callBack;

            // UpdateView calls YScroller.SetData, so the scroller must be fetched and the cell
            // callback registered before the first rebuild.
            YScroller = GetComponent<DIYYScroller>();
            YScroller.SetOnCellViewShowCallback(SetCellView);
            UpdateView();
        }

        void UpdateView()
        {
            Dictionary<string, MathWorldDressInfo> serverInfoDic = ProxyMathWorld.Instance.GetDressInfoDicByType(_dressType);
            // Each server entry goes into a new MathWorldDressInfo, so later Count edits here
            // change these objects rather than the proxy's entries.
            _dressInfoDic = new Dictionary<string, MathWorldDressInfo>();
            if (serverInfoDic != null)
            {
                foreach (var one in serverInfoDic)
                {
                    _dressInfoDic.Add(one.Key, new MathWorldDressInfo(one.Value.DressType, one.Value.Id, one.Value.Count));
                }
            }
            _showDressDataList = new List<MathWorldDressData>();

            // A null tag list becomes empty, so the Contains checks here and in the cell callbacks
            // need no null test.
            newTagIdList = ProxyMathWorld.Instance.GetDressNewTag(_dressType) != null ? ProxyMathWorld.Instance.GetDressNewTag(_dressType) : new List<string>();

            var cityidlist = ProxyMathWorld.Instance.UnlockedCityIdList();

            List<MathWorldDressData> newTagDress = new List<MathWorldDressData>();
            // New-tagged items go to a side list so they can be placed first after the loop; all
            // others keep catalogue order.
            Action<MathWorldDressData> addItem = (MathWorldDressData data) =>
            {
                if (newTagIdList.Contains(data.Id))
                {
                    newTagDress.Add(data);
                }
                else
                {
                    _showDressDataList.Add(data);
                }
            };

            MathWorldDressData[] serverData = ProxyMathWorld.Instance.DressXmlData.GetTypeData(_dressType);
            _rewardIdList = new List<string>();
            foreach (var one in serverData)
            {
                // An unlock city of "-" means no city requirement; otherwise the item shows only
                // when its city is unlocked. Coin >= 0 items always show; Coin -1 items are
                // recorded as rewards and show only with a count above 0; other negative Coin
                // values are not shown.
                if (one.UnlockCityid == "-")
                {
                    if (one.Coin >= 0)
                    {
                        addItem.Invoke(one);
                    }
                    else
                    {
                        if (one.Coin == -1)
                        {
                            if (!_rewardIdList.Contains(one.Id))
                            {
                                _rewardIdList.Add(one.Id);
                            }
                            MathWorldDressInfo info = ProxyMathWorld.Instance.GetDressInfo(one.Type, one.Id);
                            if (info != null && info.Count > 0)
                            {
                                addItem.Invoke(one);
                            }
                        }
                    }
                }
                else
                {
                    if (cityidlist.Contains(one.UnlockCityid))
                    {
                        addItem.Invoke(one);
                    }
                }
            }

            // Each tag id in turn inserts its matching item at index 0, so the last tag ends on
            // top: tags [A, B] give [B, A, ...rest]. Tag ids with no shown item add nothing.
            for (int i = 0; i < newTagIdList.Count; i++)
            {
                for (int j = 0; j < newTagDress.Count; j++)
                {
                    if (newTagDress[j].Id == newTagIdList[i])
                    {
                        _showDressDataList.Insert(0, newTagDress[j]);
                        break;
                    }
                }
            }

            YScroller.SetData(_showDressDataList.Count);
        }

        /// <summary>
        /// Re-reads one item's count from the proxy (0 when the proxy has none), creating the local
        /// entry first if missing. An item already shown only needs a cell refresh; a newly owned
        /// one, such as a reward, is inserted and the scroller gets the new length.
        /// </summary>
        public void UpdateView(string dressId)
        {
            if (!_dressInfoDic.ContainsKey(dressId))
            {
                _dressInfoDic.Add(dressId, new MathWorldDressInfo(_dressType, dressId, 0));
            }

            MathWorldDressInfo info = ProxyMathWorld.Instance.GetDressInfo(_dressType, dressId);
            if (info != null)
            {
                _dressInfoDic[dressId].Count = info.Count;
            }
            else
            {
                _dressInfoDic[dressId].Count = 0;
            }

            if (IsDressInShowList(dressId))
            {
                YScroller.Refresh();
            }
            else
            {
                AddDressToShowList(dressId);
                YScroller.SetData(_showDressDataList.Count);
            }

        }

        /// <summary>
        /// Adjusts the local count by value, which may be negative, without asking the proxy; shown
        /// or inserted the same way as UpdateView(string).
        /// </summary>
        public void AddDressInfoAmount(string dressId, int value)
        {
            if (!_dressInfoDic.ContainsKey(dressId))
            {
                _dressInfoDic.Add(dressId, new MathWorldDressInfo(_dressType, dressId, 0));
            }

            _dressInfoDic[dressId].Count += value;

            if (IsDressInShowList(dressId))
            {
                YScroller.Refresh();
            }
            else
            {
                AddDressToShowList(dressId);
                YScroller.SetData(_showDressDataList.Count);
            }

        }

        /// <summary>
        /// Linear scan by id over the shown list.
        /// </summary>
        bool IsDressInShowList(string dressId)
        {
            bool result = false;

            for (int i = 0; i < _showDressDataList.Count; i++)
            {
                if (_showDressDataList[i].Id == dressId)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Places the new item after the last ordinary (not new-tagged) item whose numeric id is
        /// &lt;= its own, keeping numeric order below the new-tagged block. With ids [5(new), 1, 3,
        /// 7], adding 4 gives [5, 1, 3, 4, 7]. A non-numeric id, or one smaller than every other,
        /// goes to the end.
        /// </summary>
        void AddDressToShowList(string dressId)
        {
            if (!IsDressInShowList(dressId))
            {
                MathWorldDressData newData = ProxyMathWorld.Instance.DressXmlData.GetDataById(_dressType, dressId);
                int insertPos = _showDressDataList.Count;

                int idNum = 0;
                if (int.TryParse(newData.Id, out idNum))
                {
                    for (int i = 0; i < _showDressDataList.Count; i++)
                    {
                        if (!newTagIdList.Contains(_showDressDataList[i].Id))
                        {
                            int tempNum = 0;
                            if (int.TryParse(_showDressDataList[i].Id, out tempNum))
                            {
                                if (idNum >= tempNum)
                                {
                                    insertPos = i + 1;
                                }
                            }
                        }
                    }
                }

                _showDressDataList.Insert(insertPos, newData);
            }
        }

        /// <returns>
        /// is not has return 0
        /// </returns>
        public int GetDressInfoAmount(string id)
        {
            // Reads the local copy, which can differ from the proxy after AddDressInfoAmount.
            int result = 0;

            if (_dressInfoDic.ContainsKey(id))
            {
                result = _dressInfoDic[id].Count;
            }

            return result;
        }

        /// <summary>
        /// Called by the scroller when a cell becomes visible; the cell is treated as a
        /// DIYDressItem and given the count, click handler, new flag and reward flag.
        /// </summary>
        void SetCellView(YScrollerCellView cell, int dataIndex)
        {
            DIYDressItem item = cell as DIYDressItem;

            MathWorldDressData data = _showDressDataList[dataIndex];
            item.SetData(data, _dressInfoDic.ContainsKey(data.Id) ? _dressInfoDic[data.Id].Count : 0, OnScrollerItemClick, newTagIdList.Contains(data.Id), _rewardIdList.Contains(data.Id));
        }

        void OnScrollerItemClick(int dataIndex)
        {
            // The new-tag state is read at click time, so it reflects any earlier RemoveNewTag.
            MathWorldDressData data = _showDressDataList[dataIndex];
            _dressClickCallBack?.Invoke(data, newTagIdList.Contains(data.Id));
        }

        /// <summary>
        /// The marker updates at once through Refresh, but the item keeps its place until the next
        /// full rebuild. The request goes out only when the id was still tagged, so repeated calls
        /// send it once.
        /// </summary>
        public void RemoveNewTag(MathWorldDressData data)
        {
            if (newTagIdList != null)
            {
                if (newTagIdList.Contains(data.Id))
                {
                    newTagIdList.Remove(data.Id);
                    YScroller.Refresh();

                    ProxyMathWorld.Instance.OnSendServerRequest(new RemoveDressNewTagRequest(data.Type, data.Id));
                }
            }
        }

        /// <summary>
        /// Height is 0.18 per shown item, e.g. 10 items give 1.8. The scroller jumps to the last
        /// index, then to index 0 with that height as the offset, and the height is returned to the
        /// caller.
        /// </summary>
        public float ListDownToUp()
        {
            float height = 0f;
            if (_showDressDataList != null)
            {
                height = _showDressDataList.Count * 0.18f;
            }

            YScroller.JumpToPos(_showDressDataList.Count - 1, 0, 0f);
            YScroller.JumpToPos(0, height, 0f);

            return height;
        }

    }
}
