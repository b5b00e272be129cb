/*
 * Drives the rank-up part of the Kitsuneko screen from state held on SceneKitsuneko. Boot fills
 * the count labels, enables the growth button, builds one rank item per bonus effect in a
 * horizontal row, places the frame on the current rank, writes the effect text and centers the
 * scroll view. After Boot, Update counts the bonus time down by one each second and refreshes its
 * label until TimeCountStop is called. Reboot destroys the row and calls Boot again.
 * PlayRankUpAnimation is a coroutine that waits until the Spine end handler hides the animation
 * object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using Torteza.Resource;

/**
 * @brief キツネコ画面に表示されるランクアップ部分の表示制御
 */
public class SceneKitsunekoRankUp : MonoBehaviour
{
	
	/// <summary>
	/// Rank r is placed at x = -214 + (r - 1) * 107, so rank 1 sits at -214, rank 3 at 0 and rank 5
	/// at 214.
	/// </summary>
	private const float RANK_OBJ_DEFAULT_X = -214.0f;    // ランクフレームの開始座標X
	private const float RANK_OBJ_DELTA_X = 107.0f;       // ランク幅
	private const string KITSUNEKO_ANIM_NAME = "neko_evolution_end";  // キツネコ成長アニメーション名
	private const string BACK_ANIM_NAME = "strengthen_great_success";  // キツネコ成長時背景アニメーション名
	/// <summary>
	/// Width of one rank item; the widget width is this times the number of ranks, for example 10
	/// ranks give 1070.
	/// </summary>
	private const int WIDGET_WIDTH_BASE = 107;
	
	private List<GameObject> rankItemList = new List<GameObject>();  // ランク生成用リスト
	
	private SceneKitsuneko sceneKitsuneko = null;  // キツネコ画面制御クラス
	
	// pref系
	[SerializeField]
	private UILabel sakanaageCountLabel = null;       // 初期化時設定用サカナアゲ個数ラベル
	[SerializeField]
	private UILabel vipEffectRemainLabel = null;      // ボーナス効果時間系：残り時間
	[SerializeField]
	private UILabel vipEffectDetail = null;           // ボーナス効果系：内容
	[SerializeField]
	private UITexture kitsunekoTexture = null;        // キツネコ立ち絵
	
	// キツネコ系
	[SerializeField][Header("キツネコ成長")]
	private UILabel kitsunekoRankLabel = null;        // 初期化表示用キツネコランクラベル
	[SerializeField]
	private UILabel nextRankRemainLabel = null;       // 進化までの残り個数ラベル
	[SerializeField]
	private UIButton kitsunekoGrowthButton = null;    // キツネコ育てるボタン
	[SerializeField]
	private GameObject rankUpAnimation = null;        // キツネコ成長アニメーションオブジェクト
	[SerializeField]
	private SkeletonAnimation kitsunekoRenderer = null;         // キツネコアニメーション表示クラス
	[SerializeField]
	private SkeletonAnimation backRenderer = null;         // キツネコ成長時背景アニメーション表示クラス
	
	// ランク系
	[SerializeField][Header("ランクのスクロール部分系")]
	private GameObject rankFrameObject = null;        // ランク：ランクフレーム
	[SerializeField]
	private UIScrollView scrollViewObject = null;     // ランク：ランクカスタムスクロールバー
	[SerializeField]
	private GameObject rankItemParentObject = null;   // ランク：ランク生成の親オブジェクト
	[SerializeField]
	private GameObject kitsunekoRankObject = null;    // ランク：ランク生成用オブジェクト
	[SerializeField]
	private UIWidget widget = null;
	
	// 内部専用系
	private float timeCount = 0.0f;    // 残り時間カウント用
	private bool isBooted = false;     // 初期化管理用フラグ
	private bool isFirstAnimation = false;  // 初回アニメーション判定用
	
	
	// Update is called once per frame
	void Update ()
	{
		// isBooted is checked first, so sceneKitsuneko is not touched before Boot sets it; the
		// countdown stops once the time reaches 0.
		if (isBooted && sceneKitsuneko.bonusRemainTime > 0) {
			timeCount += Time.deltaTime;
			
			// On a tick the gathered time resets to 0 rather than subtracting one second, so any
			// excess is dropped: a count of 1.03 starts again from 0.
			if ((int)timeCount >= 1) {
				sceneKitsuneko.bonusRemainTime--;
				GetRemainTime();
				timeCount = 0.0f;
			}			
		}
	}
	
	/**
	 * @brief  初回ダミー対策関数
	 */ 
	public void DummyDisactive() {
		// Hides the labels until Boot has real values; Boot and GetRemainTime turn each of them
		// back on.
		sakanaageCountLabel.gameObject.SetActive(false);
		vipEffectRemainLabel.gameObject.SetActive(false);
		vipEffectDetail.gameObject.SetActive(false);
		kitsunekoRankLabel.gameObject.SetActive(false);
		nextRankRemainLabel.gameObject.SetActive(false);
	}
	
	/**
     * @brief キツネコ画面表示制御クラスより初期化開始
     */
	public void Boot(SceneKitsuneko _scene)
	{
		sceneKitsuneko = _scene;  // キツネコ画面表示制御クラスを保存しておく
		
		int count = 0;
		// The count stays 0 when there is no type-1 entry.
		SakanaageInfo info = sceneKitsuneko.sakanaageInfo.Find(x => x.type == 1);
		if (info != null) {
			count = sceneKitsuneko.sakanaageInfo.Find(x => x.type == 1).count;
		}
		sakanaageCountLabel.text = count.ToString();   // サカナアゲ個数を表示
		
		// キツネコ部分初期化
		kitsunekoRankLabel.text = sceneKitsuneko.rank.ToString();       // キツネコランクの表示
		nextRankRemainLabel.text = sceneKitsuneko.nextRankUpCount.ToString();  // 進化までに残り何個か
		// The button is enabled only when CheckGrowthable allows growth with the count just read.
		kitsunekoGrowthButton.isEnabled = CheckGrowthable(count);  // 進化実行できるかどうか計算
		
		// ボーナス効果部分初期化
		foreach(VipBonusEffect effect in sceneKitsuneko.bonusEffectInfo) {
			GameObject obj = NGUITools.AddChild(rankItemParentObject,kitsunekoRankObject);
			// Items are placed by the effect's rank rather than by list order; for example, rank 4
			// gives 3 * 107 = 321, so x = 107.
			float addDeltaX = (effect.rank - 1) * RANK_OBJ_DELTA_X;
			obj.transform.localPosition = new Vector3(RANK_OBJ_DEFAULT_X + addDeltaX,0,0);
			KitsunekoRankItem component = obj.GetComponent<KitsunekoRankItem>();
			if (component != null) {
				component.Boot(sceneKitsuneko.rank,effect.rank,ShowBonusEffectPopup);
			}
			// Items are stored in bonusEffectInfo order, but they are later looked up by rank - 1,
			// so the list must run in rank order from 1 without gaps.
			rankItemList.Add(obj);
		}
		if(widget!=null){
			widget.width = WIDGET_WIDTH_BASE*sceneKitsuneko.bonusEffectInfo.Count;
		}
		
		// The current rank must be between 1 and the number of bonus effects for this index to be
		// valid.
		rankFrameObject.transform.localPosition = rankItemList[sceneKitsuneko.rank - 1].transform.localPosition;
		vipEffectDetail.text = GetBonusEffect();
		vipEffectDetail.gameObject.SetActive(true);
		GetRemainTime();
		
		// センタリング処理
		if (sceneKitsuneko.rank <= 2) {
			// The centered index is clamped to the range 2 to count - 3, and it needs at least 3
			// items. With 10 items, rank 1 or 2 centers index 2, rank 5 centers index 4, and ranks
			// 8 to 10 center index 7.
			scrollViewObject.centerOnChild.CenterOn(rankItemList[2].transform);
		} else if (sceneKitsuneko.rank >= sceneKitsuneko.bonusEffectInfo.Count - 2) {
			scrollViewObject.centerOnChild.CenterOn(rankItemList[sceneKitsuneko.bonusEffectInfo.Count - 3].transform);
		} else {
			scrollViewObject.centerOnChild.CenterOn(rankItemList[sceneKitsuneko.rank - 1].transform);
		}
		
		sakanaageCountLabel.gameObject.SetActive(true);
		kitsunekoRankLabel.gameObject.SetActive(true);
		nextRankRemainLabel.gameObject.SetActive(true);
		
		// Starts the per-second countdown in Update.
		isBooted = true;
	}
	
	/**
     * @brief キツネコ成長可能かどうか
     */
	private bool CheckGrowthable (int count) {
		// 最高ランクならfalse
		if (sceneKitsuneko.rank >= sceneKitsuneko.bonusEffectInfo.Count) {
			// At or above the last rank there is no next rank to grow into.
			return false;
		}
		
		// 進化に必要な個数に足りていないならfalse
		if (count < sceneKitsuneko.nextRankUpCount) {
			return false;
		}
		
		// A required count of 0 or less would pass the count check above, so it is rejected here.
		if (sceneKitsuneko.nextRankUpCount <= 0) {
			return false;
		}
		
		return true;
	}
	
	/**
     * @brief キツネコ画面外部から時間カウントを停止させるためのメソッド
     */
	public void TimeCountStop() {
		isBooted = false;
		timeCount = 0.0f;
	}
	
	/**
     * @brief キツネコ成長後の再起動メソッド
     */
	public void Reboot(SceneKitsuneko _scene) {
		foreach (GameObject item in rankItemList) {
			// Detaching first removes the item from the parent right away, because Destroy only
			// takes effect at the end of the frame and Boot adds the new items before then.
			item.transform.parent = null;
			Destroy(item);
		}
		rankItemList.Clear();
		
		Boot(_scene);
	}
	
	/**
     * @brief 現在ランクのボーナス効果取得メソッド
     */
	private string GetBonusEffect () {
		string result = string.Empty;
		VipBonusEffect vipBonus = sceneKitsuneko.bonusEffectInfo.Find(x => x.rank == sceneKitsuneko.rank);
		if (vipBonus != null && vipBonus.effects.Count > 0) {
			// typeでソート
			vipBonus.effects = vipBonus.effects.OrderBy(x=>x.type).ToList();
			foreach(VipBonusEffectInfo effect in vipBonus.effects) {
				switch(effect.type) {
				case 1: // ご縁ゲージ下がり率
					// Type 1 is formatted from valueFloat, and the other types from the integer
					// value.
					result += string.Format(Torteza.Localize.GetWord("vip_bonus_effect_otona_gauge"),effect.valueFloat);
					break;
				case 2: // 所持環数
					result += string.Format(Torteza.Localize.GetWord("vip_bonus_effect_shikidama"),effect.value);
					break;
				case 3: // スタミナブレスレット効果時間
					result += string.Format(Torteza.Localize.GetWord("vip_bonus_effect_stamina_time"),effect.value);
					break;
				case 4: // スタミナ回復
					result += string.Format(Torteza.Localize.GetWord("vip_bonus_effect_stamina_recover"),effect.value);
					break;
				case 5: // 残機回復確率
					result += string.Format(Torteza.Localize.GetWord("vip_bonus_effect_soro_resurrect"),effect.value);
					break;
				case 6: // クエスト報酬
					result += string.Format(Torteza.Localize.GetWord("vip_bonus_effect_quest_reward"),effect.value);
					break;
				}
				// A newline follows every effect, so the text ends with one, and an unlisted type
				// leaves an empty line.
				result += "\n";
			}
		} else {
			result += Torteza.Localize.GetWord("vip_bonus_effect_none");
		}
		
		return result;
	}
	
	/**
     * @brief ボーナス効果残り時間取得
     */
	private void GetRemainTime () {
		string result  = string.Empty;
		if (sceneKitsuneko.bonusRemainTime <= 0) {
			result += Torteza.Localize.GetWord("vip_bonus_remain_time_none");
		}else{
			result += Torteza.Localize.GetWord("vip_bonus_remain_time");
			// 3600 or more is shown in the hour unit and anything less in minutes, so 3599 falls
			// into the minute branch.
			if (sceneKitsuneko.bonusRemainTime / 3600 >= 1) {
				result += string.Format(Torteza.Localize.GetWord("vip_bonus_remain_time_count"),(sceneKitsuneko.bonusRemainTime / 3600));
				result += Torteza.Localize.GetWord("vip_bonus_remain_unit_hour");
			} else {
				result += string.Format(Torteza.Localize.GetWord("vip_bonus_remain_time_count"),(sceneKitsuneko.bonusRemainTime / 60));
				result += Torteza.Localize.GetWord("vip_bonus_remain_unit_minute");
			}
		}
		vipEffectRemainLabel.text = result;
		vipEffectRemainLabel.gameObject.SetActive(true);
	}
	
	/**
     * @brief 指定ランクのボーナス効果を確認するポップアップを開く
     */
	private void ShowBonusEffectPopup(int _rank) {
		VipBonusEffect bonusEffect = sceneKitsuneko.bonusEffectInfo.Find(x => x.rank == _rank);
		
		// The popup opens only if an entry exists for the clicked rank.
		if (bonusEffect != null) {
			GameObject popup = sceneKitsuneko.OpenPopup(SceneKitsuneko.PopupType.CheckVipBonus);
			if (popup != null){
				KitsunekoPopupCheckBonus component = popup.GetComponent<KitsunekoPopupCheckBonus>();
				if (component != null) {
					component.Boot(bonusEffect);
					// OK on the popup closes it through the scene's ClosePopup.
					component.callbackOk = sceneKitsuneko.ClosePopup;
				}
			}
		}
	}
	
	/**
     * @brief キツネコ成長アニメーション
     */
	public IEnumerator PlayRankUpAnimation () {
		// Ends at once when no renderer is assigned, so the caller's yield finishes immediately.
		if (kitsunekoRenderer == null) yield break;
		
		// The active state of this object is what the wait loop below watches; OnEndAnimation
		// turns it off.
		rankUpAnimation.SetActive(true);
		Spine.AnimationState.StartEndDelegate endDel = OnEndAnimation;
		// These handlers are added each time this runs and removed once the animation ends.
		kitsunekoRenderer.state.End += endDel;
		Spine.AnimationState.EventDelegate eventDel = GameManager.OnSpineEventSound;
		kitsunekoRenderer.state.Event += eventDel;
		
		// 初回アニメーション対策
		if (isFirstAnimation) {
			kitsunekoRenderer.AnimationName = string.Empty;
			backRenderer.AnimationName = string.Empty;
			yield return null;
			kitsunekoRenderer.AnimationName = KITSUNEKO_ANIM_NAME;
			backRenderer.AnimationName = BACK_ANIM_NAME;
		}
		
		
		// The loop continues until the Spine end event deactivates the object; if that event never
		// fires, the coroutine never finishes.
		while(rankUpAnimation.activeSelf) {
			yield return null;
		}
		kitsunekoRenderer.state.End -= endDel;
		kitsunekoRenderer.state.Event -= eventDel;
		
		if (!isFirstAnimation) {
			isFirstAnimation = true;
		}
		
		yield break;
	}
	
	/**
     * @brief アニメーション終了時に呼ばれるハンドラ
     */
	private void OnEndAnimation (Spine.AnimationState state,int trackIndex) {
		// Runs for an animation ending on any track of the renderer's state, and it releases the
		// wait in PlayRankUpAnimation.
		rankUpAnimation.SetActive(false);
	}
	
	/**
     * @brief キツネコ育てるボタンが押されたとき
     */
	public void OnGrowthButton () {
		// The growth itself is done by the scene; this button is enabled only when CheckGrowthable
		// returned true during Boot.
		sceneKitsuneko.ExecuteGrowth();
	}
}
