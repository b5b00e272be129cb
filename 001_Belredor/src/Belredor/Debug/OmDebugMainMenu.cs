/*
 * Debug screen that fills a grid with copies of a Spine sample prefab and lets the user choose the
 * sample type, how many copies show and which animation they play. Choosing a type runs
 * RemakePlayerByType, which destroys the old copies, creates 25 new ones and builds one motion
 * button per animation of the first copy. Motion buttons call OnPlayMotion. The plus and minus
 * handlers move viewPlayerCount, keeping the first viewPlayerCount copies in spineObjs active.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Torteza.Resource;

namespace Belredor.Debug
{
	/// <summary>
	/// スパインのデバッグ用画面
	/// </summary>
	public class OmDebugMainMenu : MonoBehaviour
	{
		/// <summary>
		/// ユニット大きさ
		/// </summary>
		private const float PLAYER_OBJ_SCALE = 15.0f;

		/// <summary>
		/// ユニット間、横幅の距離
		/// </summary>
		private const float PLAYER_SPAN_WIDTH = 100.0f;

		/// <summary>
		/// ユニット間、縦幅の距離
		/// </summary>
		private const float PLAYER_SPAN_HEIGHT = 130.0f;

		/// <summary>
		/// ユニットのスタート位置（ＸＹは左下の座標に指定）
		/// プレイヤー時は-200, -150
		/// </summary>
		private const float PLAYER_START_X = -200.0f;

		/// <summary>
		/// プレイヤーの、Ｙスタート地点
		/// </summary>
		private const float PLAYER_START_Y = -150.0f;

		/// <summary>
		/// プレイヤー画像の一番多い列
		/// </summary>
		private const int PLAYER_COLUMN_MAX = 5;

		/// <summary>
		/// プレイヤー画像の一番多い行
		/// </summary>
		private const int PLAYER_ROW_MAX = 5;

		/// <summary>
		/// スパインたちを生成するルート
		/// </summary>
		public Transform spineObjectRoot;

		/// <summary>
		/// モーションの一覧を表示するルート
		/// </summary>
		public GameObject motionListObj;

		/// <summary>
		/// プレイヤーのタイプ名
		/// </summary>
		public UILabel playerTypeLabel;

		/// <summary>
		/// プレイヤーの数ラベル
		/// </summary>
		public UILabel playerCountLabel;

		/// <summary>
		/// 表示するスパインオブジェクトのリスト
		/// </summary>
		private List<GameObject> spineObjs = new List<GameObject>();

		/// <summary>
		/// モーションアイテムのリスト
		/// </summary>
		private List<GameObject> motionItems = new List<GameObject>();

		/// <summary>
		/// 表示するユニットの数
		/// </summary>
		private int viewPlayerCount = 1;

		/// <summary>
		/// タイプ選択リストのルートオブジェクト
		/// </summary>
		public GameObject typeListObj;

		/// <summary>
		/// スロットに対するアタッチメントのテーブル
		/// </summary>
		private Dictionary<Spine.Slot, List<Spine.Attachment>> attachmentTable = new Dictionary<Spine.Slot, List<Spine.Attachment>>();

		/// <summary>
		/// 開始時
		/// </summary>
		private void Start()
		{
			// Caps rendering at 30 FPS with physics steps of about 1/30 s; vSyncCount must be 0
			// because Unity ignores targetFrameRate while vSync is on.
			Application.targetFrameRate = 30;
			Time.maximumDeltaTime = 0.1f;
			Time.fixedDeltaTime = 0.03333333f;
			QualitySettings.vSyncCount = 0;
			RemakePlayerByType( 1, "Default" );
		}

		/// <summary>
		/// 更新時
		/// </summary>
		private void Update()
		{
		}

		/// <summary>
		/// モーションリストの開閉
		/// </summary>
		public void OnToggleMotionList()
		{
			if (motionListObj != null)
			{
				motionListObj.SetActive(!motionListObj.activeSelf);
			}
		}

		/// <summary>
		/// モーション再生
		/// </summary>
		public void OnPlayMotion(string name)
		{
			foreach (var obj in spineObjs)
			{
				var anime = obj.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
				
				if (anime != null)
				{
					// Clearing the name first makes picking the motion that is already playing
					// restart it, since the Spine setter skips a value equal to the current one.
					anime.AnimationName = null;
					anime.AnimationName = name;
				}

			}
		}

		/// <summary>
		/// プレイヤーの表示数を増やす
		/// </summary>
		public void OnPlayerPlus()
		{
			// The first viewPlayerCount copies are active, so this index is the next hidden one;
			// at 3 of 25 it shows index 3 and the count becomes 4.
			if (this.viewPlayerCount < spineObjs.Count)
			{
				spineObjs[this.viewPlayerCount].SetActive(true);
				this.viewPlayerCount++;
				RefreshPlayerCount();
			}
		}

		/// <summary>
		/// プレイヤーの表示数を減らす
		/// </summary>
		public void OnPlayerMinus()
		{
			if (this.viewPlayerCount > 1)
			{
				// Decrementing before hiding makes the index point at the last visible copy; the
				// count stays at least 1, so index 0 is never hidden.
				this.viewPlayerCount--;
				spineObjs[this.viewPlayerCount].SetActive(false);
				RefreshPlayerCount();
			}
		}
		
		/// <summary>
		/// タイプ選択リストの開閉
		/// </summary>
		public void OnTogglePlayerTypeList()
		{
			if (typeListObj != null)
			{
				typeListObj.SetActive(!typeListObj.activeSelf);
			}
		}

		/// <summary>
		/// プレイヤーのタイプ変更
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="label"></param>
		public void OnChangePlayerType(GameObject obj, UILabel label)
		{
			// Button names carry the type, e.g. "Type3" gives 3; a name that does not parse leaves
			// the current players untouched.
			var name = (obj.name).Replace("Type", string.Empty);
			var type = 0;
			if (int.TryParse(name, out type))
			{
				RemakePlayerByType(type, label.text);

				if (typeListObj != null)
				{
					typeListObj.SetActive(false);
				}
			}
		}

		/// <summary>
		/// タイプから、プレイヤーを再生成する
		/// </summary>
		/// <param name="type"></param>
		private void RemakePlayerByType(int type, string typeName)
		{
			DestroySpineObjects();

			if (playerTypeLabel != null)
			{
				playerTypeLabel.text = typeName;
			}

			// Nothing is built without both roots, since the motion buttons are parented under
			// motionListObj.
			if (spineObjectRoot != null && motionListObj != null)
			{
				var rootScale = 1.1f;
				var objectScale = PLAYER_OBJ_SCALE;
				// Types below 2 use a small root and large copies; higher types use root 6 and
				// copies 3.
				if (type > 1)
				{
					rootScale = 6;
					objectScale = 3;
				}
				
				spineObjectRoot.transform.localScale = new Vector3(rootScale, rootScale, rootScale);

				float px;
				float py;

				// Builds a 5 by 5 grid of 25 copies: x runs from -200 to 200 in steps of 100, and
				// y from -150 to 370 in steps of 130.
				for ( int i = 0; i < PLAYER_COLUMN_MAX; i++ )
				{
					px = PLAYER_START_X + PLAYER_SPAN_WIDTH * i;

					for ( int k = 0; k < PLAYER_ROW_MAX; k++ )
					{
						py = PLAYER_START_Y + PLAYER_SPAN_HEIGHT * k;

						// 該当プレイヤータイプの、スパインロード
						var obj = GameObject.Instantiate(ResourceManager.LoadLocalPrefab("Prefabs/Spine/Sample/SpineSample" + type)) as GameObject;
						
						// The prefab path ends in the type number, e.g. SpineSample2; parenting
						// applies the root scale on top of objectScale.
						obj.transform.parent = spineObjectRoot;
						obj.transform.localScale = new Vector3(objectScale, objectScale, objectScale);
						obj.transform.localPosition = new Vector3(px, py, 0.0f);
						
						var render = obj.GetComponentInChildren<Spine.Unity.SkeletonRenderer>();
						var data = render.skeletonDataAsset.GetSkeletonData(true);
						
						// モーションリストの生成
						// 最初の一回のみ
						if (spineObjs.Count == 0)
						{
							// spineObjs is empty only for the first copy after
							// DestroySpineObjects, so that copy alone builds the motion list and
							// stays visible, matching viewPlayerCount of 1.
							RemakeMotionList(data);
						}
						else
						{
							// The other 24 copies start hidden until OnPlayerPlus reveals them.
							obj.SetActive(false);
						}
						
						// リストに追加
						spineObjs.Add(obj);
					}
				}
				
				// 表示数の更新
				this.viewPlayerCount = 1;
				RefreshPlayerCount();
			}
		}


		/// <summary>
		/// 現在ある、スパインをすべて削除する
		/// </summary>
		private void DestroySpineObjects()
		{
			foreach (var obj in spineObjs)
			{
				Destroy(obj);
			}
			spineObjs.Clear();
			// Lets Unity release prefab assets that the destroyed copies no longer reference.
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// モーションリストの再作成
		/// </summary>
		/// <param name="data"></param>
		private void RemakeMotionList(Spine.SkeletonData data)
		{
			
			foreach (var item in motionItems)
			{
				Destroy(item);
			}
			motionItems.Clear();

			var currentYPos = 0.0f;
			var motionSpan = 82.0f;
			int idx = 0;
			
			foreach (var m in data.Animations)
			{
				// Stacks buttons downward 82 units apart: index 0 sits at 0, index 2 at -164.
				currentYPos = (idx * motionSpan) * -1.0f;

				var motionItem = GameObject.Instantiate(ResourceManager.LoadLocalPrefab("Prefabs/Debug/SpineMotionListItem")) as GameObject;
				motionItem.transform.parent = motionListObj.transform;
				var p = new Vector3(0.0f, currentYPos, 0.0f);
				motionItem.transform.localPosition = p;
				motionItem.transform.localScale = Vector3.one;

				var item = motionItem.GetComponent<OmDebugSpineMotionItem>();
				if (item != null)
				{
					item.SetSpineMotionName(m.Name);
					// Each button passes its animation name to OnPlayMotion, which applies it to
					// the copies in spineObjs.
					item.callback = OnPlayMotion;
				}

				motionItems.Add(motionItem);
				
				idx++;
			}
		}

		/// <summary>
		/// プレイヤー数の再表示
		/// </summary>
		private void RefreshPlayerCount()
		{
			if (playerCountLabel != null)
			{
				playerCountLabel.text = viewPlayerCount + "/" + spineObjs.Count;
			}
		}
	}
}
