/*
 * Shows the drop-rate popup for one gacha. Boot stores the scene and detail, sets the title from
 * the gacha id, and points the embedded web view at a help page built from that id and the current
 * fever flag. The two toggle buttons flip isFever, swap which of the normal or fever containers is
 * active, and reload the page with the new flag. A helper can also build per-rarity rate labels by
 * cloning template objects, keeping the clones in lists so LabelResets can destroy them.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class GashaPopupProvideRate : MonoBehaviour {

	// ガチャシーン.
	private SceneGasha sceneGasha;

	// 共通ラベル.
	[Header("共通部分")]
	[SerializeField] UILabel gashaTitleLabel;
	[SerializeField] UILabel gashaPeriodLabel;

	// 通常時の提供割合.
	[SerializeField]
	[Header("通常時提供割合")]
	GameObject normalProvideObject;
	[SerializeField] GameObject ratiryLabel_normal;
	[SerializeField] GameObject rateLabel_normal;
	[SerializeField] UIButton changeFeverButton;

	// 確変時の提供割合.
	[SerializeField]
	[Header("確変時提供割合")]
	GameObject feverProvideObject;
	[SerializeField] GameObject rarityLabel_fever;
	[SerializeField] GameObject rateLabel_fever;
	[SerializeField] UIButton changeNormalButton;

	// WebView.
	[SerializeField]
	[Header("WebView")]
	Gui.WebViewParts webView = null;

	// コールバック.
	[HideInInspector]
	public System.Action callbackClose;

	// レア➡Ⅴ、Ⅳ、Ⅲ
	float[] positionY_3 = new float[3]{40, 0, -40};
	// レア➡Ⅴ、Ⅳ、Ⅲ、Ⅱ
	float[] positionY_4 = new float[4]{45, 15, -15, -45};
	// レア➡Ⅴ、ss、Ⅳ、Ⅲ、Ⅱ
	float[] positionY_5 = new float[5]{50, 25, 0, -25, -50};
	// レア➡Ⅴ、4+、4、Ⅳ、Ⅲ、Ⅱ
	float[] positionY_6 = new float[6]{55, 33, 11, -11, -33, -55};

	// レアリティ表記のX座標.
	float[] rarityPositionX = new float[2]{-60, -80};
	// レアリティ(%)のX座標.
	float[] ratePositionX = new float[3]{80, 175, 210};

	// 通常時のレアリティ.
	private List<GameObject> normalRaritys = new List<GameObject>();
	// 通常時の提供割合.
	private List<GameObject> normalRates = new List<GameObject>();
	// 確変時のレアリティ.
	private List<GameObject> feverRaritys = new List<GameObject>();
	// 確変時の提供割合.
	private List<GameObject> feverRates = new List<GameObject>();

	// フィーバー時フラグ.
	private bool isFever;

	// ガチャ提供割合情報.
	private GashaDetail gashaDetail;
	
	/// <summary>
	/// Boot does not reset isFever, so it starts false on a fresh popup, and a reused popup opens
	/// in the mode left by its last toggle.
	/// </summary>
	public void Boot(SceneGasha _scene, GashaDetail _detail) {
		sceneGasha = _scene;

		gashaDetail = _detail;

		// タイトル.
		string tmpGashaTitle = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Gacha, _detail.id.ToString());
		// A missing title is shown as an empty label.
		if (string.IsNullOrEmpty(tmpGashaTitle)) {
			tmpGashaTitle = string.Empty;
		}
		gashaTitleLabel.text = tmpGashaTitle;

		ShowWebviewPage ();
	}

	// 提供割合表示ページ
	private void ShowWebviewPage() {
		// With id 12 and isFever true, the result is the app domain followed by
		// /help/provides-percentage?id=12&fever=1.
		string tmpUrl = Torteza.AppConfig.GetAppDomain() + "/help/provides-percentage?id={0}&fever={1}";
		tmpUrl = string.Format (tmpUrl, gashaDetail.id, (isFever ? 1 : 0));

		// If no web view is assigned, the URL is built but not used.
		if(webView != null) webView.url = tmpUrl;
	}

	// 通常時と確変時の割合情報
	private void SetPriovideRateLabels(GameObject parent, GameObject rarityObj, GameObject rateObj, List<GashaRarityRate> list, bool isNormal) {
		// tmpRarity holds the rarity of the last pickup row, so a later non-pickup row of that
		// same rarity gets the not-pickup wording and the indented X positions.
		int tmpRarity = 0;
		float[] posY = null;

		// Counts 3 to 6 choose the matching row layout, and any other count falls back to the
		// three-row one.
		switch (list.Count) {
			case 3:
				posY = positionY_3;
				break;
			case 4:
				posY = positionY_4;
				break;
			case 5:
				posY = positionY_5;
				break;
			case 6:
				posY = positionY_6;
				break;
			default:
				posY = positionY_3;
				break;
		}

		// The templates are activated so each clone starts active, then they are deactivated again
		// after the loop.
		rarityObj.SetActive (true);
		rateObj.SetActive (true);

		for (int i=0; i<list.Count; i++) {
			GameObject tmpObj_r = Instantiate (rarityObj) as GameObject;
			GameObject tmpObj_p = Instantiate (rateObj) as GameObject;

			// Reparenting through transform.parent keeps world scale, so local scale is reset to
			// one afterwards.
			tmpObj_r.transform.parent = parent.transform;
			tmpObj_p.transform.parent = parent.transform;

			tmpObj_r.transform.localScale = Vector3.one;
			tmpObj_p.transform.localScale = Vector3.one;

			UILabel rarityLabel = tmpObj_r.GetComponent<UILabel> ();
			UILabel rateLabel = tmpObj_p.GetComponent<UILabel> ();

			float rarityLabelPosX = 0;
			float rateLabelPosX = 0;

			// If either clone lacks a UILabel, it keeps the template's text and position but is
			// still added to the lists below.
			if (rarityLabel != null && rateLabel != null) {
				// ピックアップ表示.
				if (list [i].isPickup == 1) {
					tmpRarity = list [i].rarity;
					rarityLabel.text = string.Format (Torteza.Localize.GetWord ("gasha_rarity_rate_pickup"), list [i].rarity);
					rarityLabelPosX = rarityPositionX [1];
					rateLabelPosX = ratePositionX [1];
				} else {
					// ピックアップ以外の同レア.
					if (tmpRarity == list[i].rarity) {
						rarityLabel.text = string.Format (Torteza.Localize.GetWord ("gasha_rarity_rate_not_pickup"), list [i].rarity);
						rarityLabelPosX = rarityPositionX [1];
						rateLabelPosX = ratePositionX [2];
					} else {
						rarityLabel.text = string.Format (Torteza.Localize.GetWord ("gasha_rarity_rate_normal"), list [i].rarity);
						rarityLabelPosX = rarityPositionX [0];
						rateLabelPosX = ratePositionX [0];
					}
				}
				rateLabel.text = list [i].rate.ToString () + "%";

				// Y位置（レア➡Ⅴ、Ⅳ、Ⅲ）
				Vector3 tmpRarityPos = new Vector3 (rarityLabelPosX, posY[i], 0);
				rarityLabel.transform.localPosition = tmpRarityPos;
				Vector3 tmpRatePos = new Vector3 (rateLabelPosX, posY[i], 0);
				rateLabel.transform.localPosition = tmpRatePos;
			}

			// The flag decides which pair of lists owns the clones and is cleared by LabelResets.
			if (isNormal) {
				normalRaritys.Add (tmpObj_r);
				normalRates.Add (tmpObj_p);
			} else {
				feverRaritys.Add (tmpObj_r);
				feverRates.Add (tmpObj_p);
			}
		}
		rarityObj.SetActive (false);
		rateObj.SetActive (false);
	}

	// 表示切り替え.
	private void ChangeRateView(){
		// Only one container is active at a time, matching isFever.
		if (isFever) {
			// フィーバー時の割合（フィーバー時オンで切り替え）
			normalProvideObject.SetActive (false);
			feverProvideObject.SetActive (true);
		} else {
			// 通常時の割合（フィーバー時オフで切り替え）
			feverProvideObject.SetActive (false);
			normalProvideObject.SetActive (true);
		}
	}

	// ラベルのリセット.
	private void LabelResets(List<GameObject> list){
		// Destroy finishes at the end of the frame, so each clone is detached first to leave the
		// hierarchy at once.
		if (list.Count > 0) {
			foreach (GameObject l in list) {
				// レアリティ.
				l.transform.parent = null;
				Destroy (l);
			}
		}
		// The list is cleared so it keeps no references to destroyed objects.
		list.Clear ();
	}

	// 戻る👈
	public void OnCloseButton() {
		if(callbackClose != null) callbackClose();
	}

	// 通常時の割合切り替えボタン.
	public void OnChangeNormalButton() {
		// The flag is set first because both ChangeRateView and ShowWebviewPage read it.
		isFever = false;
		ChangeRateView ();
		ShowWebviewPage ();
	}
	// 確変時の割合切り替えボタン.
	public void OnChangeFeverButton() {
		isFever = true;
		ChangeRateView ();
		ShowWebviewPage ();
	}
}
