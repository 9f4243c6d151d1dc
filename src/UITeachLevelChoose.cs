/*
 * Builds and drives the teach-mode course picker. UpdateScrollDatas flattens the teach modules
 * into one list of scroll cells, with a matching list of cell sizes, and SetCellView gives each
 * cell its entry from that list. Clicking a free level records a timestamp and starts it, clicking
 * a paid lesson opens the level window, and the suggest cell leads through a parental lock to the
 * settings page. The inherited _handelAble flag gates input and is cleared while a transition,
 * auto-scroll or guide runs. The first show plays a guide or scroll demo, and later shows jump
 * back to the last chosen lesson.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using DG.Tweening;

public class UITeachLevelChoose : UIBase {

	/// <summary>
	/// Stored with no user suffix, so the guide runs once per device rather than once per user.
	/// </summary>
	private const string SAVEKEY_FIRST_ENTER = "FirstEnter_UITeachLevel";
	/// <summary>
	/// Read with the current user's ID appended to restore the last chosen lesson, and cleared when
	/// a free level is clicked.
	/// </summary>
	public const string SAVE_KEY_LAST_LESSON_ID = "LastLessonID";
	public const string SAVE_KEY_LAST_LEVEL_INDEX = "LastLevelIndex";
	/// <summary>
	/// Prefix for a click timestamp, suffixed with the lesson ID or the free level ID.
	/// </summary>
	public const string SAVE_KEY_TEACH_LESSON_CLICK = "TeachLessonClick";
	public const string SAVE_KEY_TEACH_LEVEL_CLICK = "TeachLevelClick";

	[SerializeField]
	private UIButton _btnBack;
	[SerializeField]
	private UIButton _btnVideo;
	[SerializeField]
	private YScroller _scroller;
	[SerializeField]
	private UITeachLevelChooseWin _levelChooseWin;
	/// <summary>
	/// Static, so it resets only when the process restarts; this makes the scroll demo run once per
	/// app launch.
	/// </summary>
	private static bool IS_FIRST_ENTER = true;		//是否首次进入教学模式
	[SerializeField]
	private GameObject _guide;
	[SerializeField]
	private GameObject _guideContent;
	[SerializeField]
	private UIButton _btnGuide;

	[SerializeField]
	private ResProvider _lessonImgRes;
	
	#region ---------------Data Define----------------
	/// <summary>
	/// The scroller passes back indexes into this list, so the list must be rebuilt together with
	/// the size array given to SetData.
	/// </summary>
	private System.Collections.Generic.List<UITeachScrollItemData> _scrolerDatas;
	/// <summary>
	/// Stays -1 until a lesson is clicked or a rebuild matches the saved last-lesson ID.
	/// </summary>
	private int _lastSelectIndex = -1;		// 选择的课程条目索引
	#endregion

	private bool _isAddListener;
	private bool _isShowingGuide;

	#region ---------------Life Cycle----------------
	public override void OnCreate(){
		base.OnCreate ();
		// Registers only once; OnDestroy removes the same handlers and clears the flag, so a later
		// OnCreate can register again.
		if (!_isAddListener) {
			_isAddListener = true;
			_btnGuide.SetClickCallback(OnGuideClick);
			_btnBack.SetClickCallback(OnBtnBackClick);
			_btnVideo.SetClickCallback(OnBtnVideoClick);
			_scroller.SetOnCellViewShowCallback(SetCellView);
			BroadcastManager.AddListener<bool>((ushort)GameEvent.LOGIN, LoginCallback);
			BroadcastManager.AddListener((ushort)GameEvent.REFRESH_TEACH, Refresh);
		}
	}

	public override void OnDestroy(){
		base.OnDestroy ();
		if (_isAddListener) {
			_btnGuide.RemoveClickCallback(OnGuideClick);
			_btnBack.RemoveClickCallback(OnBtnBackClick);
			_btnVideo.RemoveClickCallback(OnBtnVideoClick);
			_scroller.Release();
			BroadcastManager.RemoveListener<bool>((ushort)GameEvent.LOGIN, LoginCallback);
			BroadcastManager.RemoveListener((ushort)GameEvent.REFRESH_TEACH, Refresh);
			_isAddListener = false;
		}
	}

	public override void OnVisible(){
		base.OnVisible ();

		// Data must exist before ShowGuide or the auto-scroll, because both index into
		// _scrolerDatas.
		UpdateScrollDatas ();

		// There are three cases. The first show on this device runs the full guide. The first show
		// in this process plays the scroll demo with input blocked until it ends. Otherwise the
		// scroller jumps to the remembered lesson.
		if (!ShowGuide ()) {
			if (IS_FIRST_ENTER) {
				IS_FIRST_ENTER = false;
				_handelAble = false;
				_guide.SetActive (true);
				StartCoroutine (IE_AutoScroll (true));
			} else {
				if (_lastSelectIndex != -1) {
					_scroller.JumpToPos (_lastSelectIndex, 0, 70f);
				}
			}
		} else {
			// The guide already includes the scroll, so the per-launch flag is cleared here too.
			IS_FIRST_ENTER = false;
		}

		UmengHandle.Instance.Event(UmengEvent.teach, null);
	}

	protected override void GetIntentHandle (UIIntent intent)
	{
		// On return from a game, reopens the level window for the last opened lesson, unless the
		// guide is running.
		if (!_isShowingGuide && intent.ExistExtra ("isBackFromGame") && (bool)intent.GetExtra ("isBackFromGame")) {
			if (_lastSelectIndex != -1) {
				_levelChooseWin.Show (_scrolerDatas [_lastSelectIndex].LessonInfo, _scrolerDatas [_lastSelectIndex].ImgLesson);
			}
		}
	}

	public override void OnStop(){
		base.OnStop ();
	}

	public override void OnBackPressed() {
		// Back first closes the level window if it is open; only a later press leaves for the main
		// menu.
		if (_handelAble && !_isShowingGuide) {
			if (_levelChooseWin.gameObject.activeSelf) {
				_levelChooseWin.Hide(true);
				return;
			}
			OnBtnBackClick();
		}
	}

	public override void OnResume(){
		_handelAble = true;
	}
	#endregion

	#region ---------------UI Event----------------
	private void OnBtnBackClick(){
		if (!_handelAble) return;
		_handelAble = false;
		// This UI closes only in the callback, after the main menu has opened.
		UIManager.Instance.OpenUI(EUITYPE.MainMenu, (ui) => {
			UIManager.Instance.CloseUI(EUITYPE.TeachLevelChoose);
		});
		UmengHandle.Instance.Event(UmengEvent.teach_return, null);
	}
	
	private void OnBtnVideoClick () {
		if (!_handelAble) return;
		// The video page needs network; without it a toast is shown and the screen stays.
		if (!CmdNetStageWarring.CheckNetStage()) {
			CmdNetStageWarring.ShowNoneNetWorkToast();
			return;
		}
		UmengHandle.Instance.Event(UmengEvent.video_button, "核心课程");
		UIManager.Instance.OpenUI(EUITYPE.H5VideoPage);
	}
	#endregion

	#region ---------------Scroller And Item View----------------
	/// <summary>
	/// Rebuilds only after a successful login, because the saved last-lesson key depends on the
	/// current user ID.
	/// </summary>
	private void LoginCallback(bool success){
		if (success) {
			Refresh();
		}
	}

	private void Refresh(){
		UpdateScrollDatas ();

		// The open window may show a lesson whose data was just replaced, so it is hidden.
		if (_levelChooseWin.gameObject.activeSelf) {
			_levelChooseWin.Hide(false);
		}

		_scroller.Refresh ();
	}

	private void UpdateScrollDatas(){
		// Full tiles use the square size. Module name headers and the three empties beside them
		// use the short size.
		Vector2 normalCellSize = new Vector2 (228f, 228f);			// 单个课程的尺寸 228
		Vector2 moduleNameSize = new Vector2 (228f, 62f);			// 模块名称label 条目的尺寸

		// These are shared instances, so the same empty object is added many times, and the
		// coming-soon object once per module.
		UITeachScrollItemData emptyItemData = new UITeachScrollItemData ();
		emptyItemData.Type = EUITEACHLEVELITEMTYPE.Empty;
		UITeachScrollItemData commingSoonData = new UITeachScrollItemData ();
		commingSoonData.Type = EUITEACHLEVELITEMTYPE.ComingSoon;

		string lastLessonID = "";
		string key = SAVE_KEY_LAST_LESSON_ID + ProxyPlayer.Instance.CurrentUserInfo.Id;
		if (PlayerPrefs.HasKey (key)) {
			lastLessonID = PlayerPrefs.GetString (key);
		}
		Debug.Log ("用户上一次选择的课程ID:" + lastLessonID);
		
		_scrolerDatas = new System.Collections.Generic.List<UITeachScrollItemData>();
		System.Collections.Generic.List<Vector2> customCellSizeList = new System.Collections.Generic.List<Vector2> ();
		//加入空item
		void AddEmptyItem(int exitsCnt){
			int c = exitsCnt % 4;
			int cc = c > 0 ? 4 - c : 0;
			for (int i = 0; i < cc; i++) {
				_scrolerDatas.Add (emptyItemData);
				customCellSizeList.Add (normalCellSize);
			}
		}

		TeachModuleInfo[] modules = ProxyGame.Instance.GetAllTeachModuleInfo();
		// 免费课加入一个模块名称占位
		int freeCnt = 0;
		// The free section opens with a name header that has no TeachModuleInfo, followed by three
		// short empties. These fill cells 0 to 3, so cell 4 is the first free level when one
		// exists; the guide relies on this.
		UITeachScrollItemData moduleNameItemDataFree = new UITeachScrollItemData ();
		moduleNameItemDataFree.Type = EUITEACHLEVELITEMTYPE.ModuleName;
		_scrolerDatas.Add (moduleNameItemDataFree);
		customCellSizeList.Add (moduleNameSize);

		//加入一排空item进行调整
		_scrolerDatas.Add (emptyItemData);
		customCellSizeList.Add (moduleNameSize);
		_scrolerDatas.Add (emptyItemData);
		customCellSizeList.Add (moduleNameSize);
		_scrolerDatas.Add (emptyItemData);
		customCellSizeList.Add (moduleNameSize);

		// Free levels are gathered across all modules, and a lesson's free video levels come
		// before its free normal levels.
		for(int i = 0; i < modules.Length; ++i){
			for (int j = 0; j < modules [i].Lessons.Length; j++) {
				// 加入免费课
				if (modules [i].Lessons [j].ContainFreeLevel) {
					// 优先视频课的免费体验课
					if (modules [i].Lessons [j].VideoLevels != null) {
						for (int m = 0; m < modules [i].Lessons [j].VideoLevels.Length; m++) {
							if (modules [i].Lessons [j].VideoLevels [m].IsFree) {
								++freeCnt;
								UITeachScrollItemData freeItemData = new UITeachScrollItemData ();
								freeItemData.Type = EUITEACHLEVELITEMTYPE.FreeLevel;
								freeItemData.LevelInfo = modules [i].Lessons [j].VideoLevels [m];								
								if(_lessonImgRes != null)
									freeItemData.ImgLesson = _lessonImgRes.GetSprite ("UI_TeachLevel_LessonImg_" + modules [i].Lessons [j].VideoLevels [m].LevelID);

								_scrolerDatas.Add (freeItemData);
								customCellSizeList.Add (normalCellSize);
							}
						}
					}

					for (int n = 0; n < modules [i].Lessons [j].Levels.Length; n++) {
						if (modules [i].Lessons [j].Levels [n].IsFree) {
							++freeCnt;
							UITeachScrollItemData freeItemData = new UITeachScrollItemData ();
							freeItemData.Type = EUITEACHLEVELITEMTYPE.FreeLevel;
							freeItemData.LevelInfo = modules [i].Lessons [j].Levels [n];
							
							if(_lessonImgRes != null)
								freeItemData.ImgLesson = _lessonImgRes.GetSprite ("UI_TeachLevel_LessonImg_" + modules [i].Lessons [j].Levels [n].LevelID);

							_scrolerDatas.Add (freeItemData);
							customCellSizeList.Add (normalCellSize);
						}
					}
				}
			}
		}
		//加入一个建议与评价
		UITeachScrollItemData suggestData = new UITeachScrollItemData();
		// The suggest cell closes the free section, so the padding after it counts freeCnt + 1
		// cells.
		suggestData.Type = EUITEACHLEVELITEMTYPE.Suggest;
		_scrolerDatas.Add (suggestData);
		customCellSizeList.Add (normalCellSize);

		//加入空item
		AddEmptyItem(freeCnt + 1);

		//加入付费课程
		for(int i = 0; i < modules.Length; ++i){
			// Each module adds a header row (a name plus three short empties), then its lessons
			// and a coming-soon tile, then padding over cnt + 1 cells.
			UITeachScrollItemData updateItemData = new UITeachScrollItemData ();
			updateItemData.Type = EUITEACHLEVELITEMTYPE.ModuleName;
			updateItemData.TeachModuleInfo = modules [i];
			_scrolerDatas.Add (updateItemData);
			customCellSizeList.Add (moduleNameSize);
			_scrolerDatas.Add (emptyItemData);
			customCellSizeList.Add (moduleNameSize);
			_scrolerDatas.Add (emptyItemData);
			customCellSizeList.Add (moduleNameSize);
			_scrolerDatas.Add (emptyItemData);
			customCellSizeList.Add (moduleNameSize);			

			int cnt = modules[i].Lessons.Length;
			for (int j = 0; j < cnt; j++) {
				UITeachScrollItemData itemData = new UITeachScrollItemData ();
				itemData.Type = EUITEACHLEVELITEMTYPE.Normal;
				itemData.LessonInfo = modules [i].Lessons [j];

				if(_lessonImgRes != null)
					itemData.ImgLesson = _lessonImgRes.GetSprite ("UI_TeachLevel_LessonImg_" + modules [i].Lessons [j].ID);

				_scrolerDatas.Add (itemData);
				customCellSizeList.Add (normalCellSize);

				// A lesson matching the saved ID records its flat index here; if several match,
				// the last one wins.
				if (!string.IsNullOrEmpty (lastLessonID) && modules [i].Lessons [j].ID.Equals (lastLessonID)) {
					_lastSelectIndex = _scrolerDatas.Count - 1;
				}
			}
			//加入coming soon
			UITeachScrollItemData comingSoonItemData = commingSoonData;
			_scrolerDatas.Add (comingSoonItemData);
			customCellSizeList.Add (normalCellSize);
			AddEmptyItem (cnt + 1);
		}
		
		// The count and the size array stay the same length because every Add above is paired with
		// a size.
		_scroller.SetData(_scrolerDatas.Count, customCellSizeList.ToArray ());
	}

	/// <summary>
	/// Every cell view is cast to UITeachScrollItem, and its click callback receives the data
	/// index.
	/// </summary>
	private void SetCellView(YScrollerCellView cell, int dataIndex){
		((UITeachScrollItem)cell).SetData (_scrolerDatas[dataIndex], OnScrollerItemClick);
	}

	private void OnScrollerItemClick(int dataIndex){
		if (!_handelAble) return;
		if (_isShowingGuide) return;
		UITeachScrollItemData data = _scrolerDatas [dataIndex];
		// Only free, normal and suggest cells react; empty, module-name and coming-soon cells do
		// nothing.
		if (data.Type == EUITEACHLEVELITEMTYPE.FreeLevel) {
			SaveFreeLevelClickData (data.LevelInfo.LevelID);
			EnterGame (data.LevelInfo);
		} else if (data.Type == EUITEACHLEVELITEMTYPE.Normal) {
			SaveTeachLessonClickData (data.LessonInfo);
			_lastSelectIndex = dataIndex;
			_levelChooseWin.Show (data.LessonInfo, data.ImgLesson);
		} else if (data.Type == EUITEACHLEVELITEMTYPE.Suggest) {
			OpenUISuggest ();
		}
	}
	#endregion

	#region ---------------EnterGame&Tips----------------
	/// <summary>
	/// 进入关卡
	/// </summary>
	private void EnterGame(LevelInfo level){
		// Input is blocked for the transition and turned back on in each branch that stays on this
		// screen.
		_handelAble = false;
		// When the daily play allowance is used up, a tip window is shown instead of the level.
		if (!GameRest.Instance.PlayTimesPermissions()) {
			UIIntent uiIntent = new UIIntent(EUITYPE.TipWindow);
			uiIntent.PutExtra("tipWindowType", TipWindowType.Normal);
			uiIntent.PutExtra("content", "你已经完成今天的学习了\n明天再来吧");
			Callback callBack = () => {
				UIManager.Instance.CloseUI(EUITYPE.TipWindow);
			};
			uiIntent.PutExtra("btnOkName", "知道了");
			uiIntent.PutExtra("btnOkCallback", callBack);
			uiIntent.PutExtra("btnCloseCallback", callBack);
			UIManager.Instance.OpenUI(uiIntent);
			_handelAble = true;
		} else {
			if (level.Type == ELEVELTYPE.Video) {
				if (CmdNetStageWarring.CheckNetStage() == false) {
					CmdNetStageWarring.ShowNoneNetWorkToast();
					_handelAble = true;
				} else {
					// A video level opens a simple loading UI first. Once that is up, the video
					// page opens with the level's IDs, index and URL, and this UI closes.
					UIManager.Instance.OpenUI (EUITYPE.LoadingSimple, (ui) => {
						UIIntent intent = new UIIntent(EUITYPE.LessonVideo);
						intent.PutExtra("moduleID", level.ModuleID);
						intent.PutExtra("lessonID", level.LessonID);
						intent.PutExtra("levelID", level.LevelID);
						intent.PutExtra("index", level.IndexInLesson);
						intent.PutExtra("url", level.VideoData.Url);
						UIManager.Instance.OpenUI(intent);
						UIManager.Instance.CloseUI(EUITYPE.TeachLevelChoose);
					});
				}
            } else {
                // Other levels go through the game loader. When loading finishes, it starts a
                // lesson-type game built from the level's module, lesson, game and index data.
                UIIntent intent = new UIIntent(EUITYPE.LoadingGame);
                intent.PutExtra("id", level.LevelID);
                intent.PutExtra("name", DataDef.GetFreeLevelName(level.LevelID));
                intent.LoadDoneCallback = (ui) =>
                {
                    GameIntent gameIntent = new GameIntent();
                    gameIntent.Type = EGAME_TYPE.Lesson;
                    gameIntent.ModuleID = level.ModuleID;
                    gameIntent.ID = level.LessonID;
                    gameIntent.Index = level.IndexInLesson;
					// The rookie guide is requested according to whether this lesson level is
					// entered for the first time.
					gameIntent.NeedRookieGuide = ProxyGame.Instance.IsFirstEnter(EGAME_TYPE.Lesson, level.LevelID);
                    gameIntent.GameID = level.GameData.Id;
                    gameIntent.LevelIndex = level.IndexInGame;
                    GameController.Instance.Begin(gameIntent);
                };
                UIManager.Instance.OpenUI(intent);
            }
        }
	}
	#endregion

	#region ---------------Open Other UI----------------
	private void SaveTeachLessonClickData(LessonInfo info){
		//　如果课程没有解锁，不做处理。
		if (info.Mark == null) {
			return;
		}
		PlayerPrefs.SetString (SAVE_KEY_TEACH_LESSON_CLICK + info.ID, TimeUtility.GetTimeStamp (System.DateTime.Now));
		PlayerPrefs.Save ();
		// Refreshes the scroller so the visible cells are set again from the data.
		_scroller.Refresh ();
	}

	private void SaveFreeLevelClickData(string id){
		// Empties the user's saved last lesson, so the next rebuild has no lesson ID to match.
		PlayerPrefs.SetString (SAVE_KEY_LAST_LESSON_ID + ProxyPlayer.Instance.CurrentUserInfo.Id, "");
		PlayerPrefs.SetString (SAVE_KEY_TEACH_LESSON_CLICK + id, TimeUtility.GetTimeStamp (System.DateTime.Now));
		PlayerPrefs.Save ();
		_scroller.Refresh ();
	}

	/// <summary>
	/// 打开家长解锁界面并打开建议与评价界面
	/// </summary>
	private void OpenUISuggest(){
		_handelAble = false;
		// The parental lock must be passed before settings open; a failed unlock turns input back
		// on.
		UIManager.Instance.OpenUI(EUITYPE.ParentLock, (ui) => {
			((UIParentLock)ui).InitData((canEnter, chooseError) => {
				UIManager.Instance.CloseUI(EUITYPE.ParentLock);
				if (canEnter) {
					_handelAble = false;
					UIIntent intent = new UIIntent(EUITYPE.Setting);
					// Settings gets backToUI so it can return here, and this UI closes once
					// Settings has loaded.
					intent.PutExtra("backToUI", EUITYPE.TeachLevelChoose);
					intent.PutExtra("enterTapIndex", 5);
					intent.LoadDoneCallback = (_ui) => {
						UIManager.Instance.CloseUI(EUITYPE.TeachLevelChoose);
					};
					UIManager.Instance.OpenUI(intent);
				} else {
					_handelAble = true;
				}
			});
		});
	}
	#endregion

	#region ---------------Guide----------------
	private bool ShowGuide(){
		// Runs only when the device-wide key is absent. The key is saved at once, so the guide
		// never repeats, even if it is left unfinished.
		bool flag = !PlayerPrefs.HasKey (SAVEKEY_FIRST_ENTER);
		if (flag) {
			PlayerPrefs.SetInt (SAVEKEY_FIRST_ENTER, 1);
			PlayerPrefs.Save ();
			_isShowingGuide = true;
			_handelAble = false;
			StartCoroutine (IE_Guide ());
		}
		return flag;
	}

	private System.Collections.IEnumerator IE_Guide(){
		_guide.SetActive (true);

		// Input stays off during the demo scroll. The guide button is then placed over cell 4, the
		// first free level, and only after that is input turned back on.
		yield return IE_AutoScroll ();

		_btnGuide.transform.position = _scroller.GetItemPos (4);

		_guideContent.SetActive (true);

		_handelAble = true;
	}

	private void OnGuideClick(){
		if (_isShowingGuide && _handelAble) {
			// Starts the level under the guide button, clearing the guide state before EnterGame
			// blocks input.
			LevelInfo level = _scrolerDatas [4].LevelInfo;
			SaveFreeLevelClickData (level.LevelID);
			_guide.SetActive (false);
			_isShowingGuide = false;
			EnterGame (level);
		}
	}

	private System.Collections.IEnumerator IE_AutoScroll(bool setHandleAbleWhenOver = false){
		float scrollTime = 1.5f;
		// Jumps straight to the last cell, waits 0.2 s, then scrolls back to the top over 1.5 s,
		// so the whole list passes by once.
		_scroller.JumpToPos (_scrolerDatas.Count - 1, 0, 0);
		yield return new WaitForSeconds (0.2f);
		_scroller.JumpToPos (0, scrollTime, 0);
		yield return new WaitForSeconds (scrollTime);
		// Only the per-launch demo restores input and hides the overlay here; IE_Guide re-enables
		// input itself after placing its button.
		if (setHandleAbleWhenOver) {
			_handelAble = true;
			_guide.SetActive(false);
		}
	}
	#endregion

	
}
