/*
 * Drives the stage list screen. Init labels each stage with its userStageID and greys out
 * unplayable ones. The six buttons map to list indices 0 to 5, and a playable stage opens the area
 * page once its areas are loaded. The back button fades to the battle select scene.
 */
using UnityEngine;

public class SoloStageSelect : MonoBehaviour {

	// エリアリストナンバー
	private const int AreaFireListNumber = 0;
	private const int AreaWaterListNumber = 1;
	private const int AreaWoodListNumber = 2;
	private const int AreaMetalListNumber = 3;
	private const int AreaEarthListNumber = 4;
	private const int AreaSpecialListNumber = 5;

	// 特殊エリア解放条件
	private const int bossStage = 5;


	[SerializeField]
	private SceneSoloSelect SoloSelect;

	[SerializeField]
	private GameObject[] grayBG;

	[SerializeField]
	private UILabel[] AreaPoint;
	[SerializeField]
	private UILabel CautionText;

	public void Init() {

		for( int i = 0; i < SoloSelect.StageList.Count; i++ )
		{
			if( i < AreaPoint.Length )
			{
				AreaPoint[i].gameObject.SetActive( true );
				AreaPoint[i].text = SoloSelect.StageList[i].userStageID.ToString();
			}
			
			if( SoloSelect.StageList[i].enabledPlay != 1 )  // プレイ出来るか出来ないか
			{
				grayBG[i].SetActive(true);
				// Index 5 equals AreaSpecialListNumber; when that stage is locked, its unlock
				// count is shown in CautionText.
				if( i == bossStage )
				{
					CautionText.text = "全エリア" + SoloSelect.StageList[i].openConditionCnt.ToString() + '\n' + "到達で解放";
				}
			}
			else if( i < bossStage ) 
			{
				// A playable stage at index 5 or above keeps whatever grey state it already has.
				grayBG[i].SetActive(false);
			}
		}

	}

	public void OnBtnAreaFire() {
		AreaSelect(AreaFireListNumber);
	}

	public void OnBtnAreaWater() {
		AreaSelect(AreaWaterListNumber);
	}

	public void OnBtnAreaWood() {
		AreaSelect(AreaWoodListNumber);
	}

	public void OnBtnAreaMetal() {
		AreaSelect(AreaMetalListNumber);
	}

	public void OnBtnAreaEarth() {
		AreaSelect(AreaEarthListNumber);
	}

	public void OnBtnAreaSpecial() {
		AreaSelect(AreaSpecialListNumber);
	}

	private void AreaSelect( int listNumber )
	{
		if( SoloSelect.StageList.Count > listNumber )
		{
			if( SoloSelect.StageList[listNumber].enabledPlay == 1 ) // プレイ出来るか出来ないか
			{
				SoloSelect.SetStageListNumber(listNumber);
				// The list number is stored even when areas aren't loaded yet, in which case the
				// page stays unchanged.
				if (SoloSelect.StageList [listNumber].areaLoadFlag) {
					SoloSelect.ChangePage (SceneSoloSelect.Page.AREA_SELECT);
				}
			}
		}
	}

	public void OnBackButtion()
	{
		Sound.GetInstance ().PlaySE (Sound.SE_ID.ID_02);

		// 前のシーンへ遷移する
		GameManager.EndFade ();
		// The scene change runs as the fade's completion callback.
		GameManager.PlayFade (GameManager.Fade.BlackOut,0.15f,ChengeScene);
	}
	private void ChengeScene()
	{
		GameManager.ChangeScene (GameManager.Scene.BattleSelect, GameManager.Fade.None, 0.5f, 0, true);
	}

}
