/*
 * Shows one page of areas for the chosen stage list, ten per page, with each slot's highlight
 * colour, locked, cleared and new markers, a page range label and a hint counting the areas left
 * to the next first-clear reward. areaStep keeps a page start index per stage list. It is created
 * once on the first Init, so each list reopens on the page last viewed. Paging buttons shift that
 * start by ten and redraw through Init, and a slot button records the chosen stage and area on
 * SoloSelect before opening the confirmation panel.
 */
using UnityEngine;

public class SoloAreaSelect : MonoBehaviour {

	[SerializeField]
	private SceneSoloSelect SoloSelect;
	[SerializeField]
	private SoloConfirmation Confirmation;

	[SerializeField] private UILabel WordAreaSelect;

	[SerializeField]
	private GameObject[] AreaButton = new GameObject[0];
	[SerializeField]
	private GameObject[] AreaWhite = new GameObject[0];
	[SerializeField]
	private GameObject[] AreaOrange = new GameObject[0];
	[SerializeField]
	private GameObject[] AreaPurple = new GameObject[0];
	[SerializeField]
	private GameObject[] BtnAreaGray = new GameObject[0];
	[SerializeField]
	private UILabel[] AreaNumber = new UILabel[0];
	[SerializeField]
	private GameObject[] ImgClear = new GameObject[0];
	[SerializeField]
	private GameObject[] ImgNew = new GameObject[0];
	[SerializeField] private UILabel WordCaution;

	[SerializeField]
	private GameObject LeftButton;
	[SerializeField]
	private GameObject RightButton;
	[SerializeField]
	private UILabel SelectAreaLabel;

	/// <summary>
	/// Index of the first area shown on the current page, one entry per stage list; the shown code
	/// only moves it in steps of ten.
	/// </summary>
	private int[] areaStep;
	private bool initFirstFlag = true;

	public void Init(int listNumber)
	{
		InitFirst ();

		WordAreaSelect.text = SoloSelect.StageList [listNumber].name;

		int clearStep = 0;
		int clearCount = 0;
		// Counts cleared areas from the page start up to the first uncleared one; indexes past the
		// list's end are skipped.
		for( int i = 0; i < AreaButton.Length; i++ )
		{
			if( i + areaStep[listNumber] < SoloSelect.AreaList[listNumber].Count )
			{
				if( SoloSelect.AreaList[listNumber][i + areaStep[listNumber]].isClear == 1 )
				{
					clearCount++;
				}
				else//クリアしていないエリアがあったら抜ける
				{
					break;
				}
			}
		}
		// clearStep becomes the absolute index of the first uncleared area on this page, or the
		// index just past the last cleared one.
		clearStep = areaStep [listNumber] + clearCount;
		// The search stays on the current page and uses absolute area indexes.
		for (int i = clearStep; i < areaStep [listNumber] + AreaButton.Length; i++) {
			if (i < SoloSelect.AreaList [listNumber].Count) {
				if (SoloSelect.AreaList [listNumber] [i].stageType == 2) {
					// Moves clearStep to the first stageType 2 area at or after it on the page; if
					// none matches, it stays on the first uncleared area. With page start 10 and
					// two cleared areas the search begins at 12, and a match at 15 gives a caution
					// count of 15 - 10 - 2 + 1 = 4.
					clearStep = i;
					break;
				}
			}
		}

		string first = string.Empty;
		// The reward name stays empty when clearStep is past the list or the area has no first
		// rewards; only the first reward is named.
		if ((SoloSelect.AreaList [listNumber].Count > clearStep) && (clearStep >= 0)) {
			if (SoloSelect.AreaList [listNumber] [clearStep].FirstRewards.Count > 0) {
				first = OmGlobalValues.GetInstance ().GetParamNameById( (OmGlobalValues.ParamType)SoloSelect.AreaList [listNumber][clearStep].FirstRewards [0].type, SoloSelect.AreaList [listNumber][clearStep].FirstRewards [0].id.ToString());
			}
		}
		// The count shown is clearStep - areaStep - clearCount + 1. For example, on page 0,
		// clearStep 4 and clearCount 3 give 2.
		WordCaution.text = "※" + (clearStep - areaStep [listNumber] - clearCount + 1).ToString () + "エリア踏破すると" + first + "獲得！";

		if (SoloSelect.AreaList.Count > 0) {
			bool newFlag = true;
			for (int i = 0; i < AreaButton.Length; i++) {
		
				if (SoloSelect.AreaList [listNumber].Count > areaStep [listNumber] + i) {
					AreaButton [i].SetActive (true);
					// 1 shows white, 2 orange and any other value purple, so exactly one colour
					// object is active per slot.
					if (SoloSelect.AreaList [listNumber] [areaStep [listNumber] + i].highlightType == 1) { // アイコンの種類
						AreaWhite [i].SetActive (true);
						AreaOrange [i].SetActive (false);
						AreaPurple [i].SetActive (false);
					} else if (SoloSelect.AreaList [listNumber] [areaStep [listNumber] + i].highlightType == 2) {
						AreaWhite [i].SetActive (false);
						AreaOrange [i].SetActive (true);
						AreaPurple [i].SetActive (false);
					} else {
						AreaWhite [i].SetActive (false);
						AreaOrange [i].SetActive (false);
						AreaPurple [i].SetActive (true);
					}
					if (SoloSelect.AreaList [listNumber] [areaStep [listNumber] + i].enabledPlay == 1) {	// プレイ出来るか
						BtnAreaGray [i].SetActive (false);
					} else {
						BtnAreaGray [i].SetActive (true);
					}
					// Numbers are 1-based and padded to two digits: slot index 4 on the page
					// starting at 10 reads "15".
					string areaNum = (areaStep[listNumber] + 1 + i).ToString();
					areaNum = areaNum.PadLeft(2, '0');
					AreaNumber[i].text = areaNum;
					if (SoloSelect.AreaList[listNumber][areaStep[listNumber] + i].isClear == 1)				// クリアしたかしてないか
					{
						ImgClear[i].SetActive(true);
					}
					else
					{
						ImgClear[i].SetActive(false);
					}
					// newFlag lets only the first new area on the page show its badge; later new
					// areas stay hidden.
					if (SoloSelect.AreaList[listNumber][areaStep[listNumber] + i].isNew == 1 && newFlag)
					{
						newFlag = false;
						ImgNew[i].SetActive(true);
					}
					else
					{
						ImgNew[i].SetActive(false);
					}
				} else {
					AreaButton [i].SetActive (false);
				}
			}

			// ←ボタン
			if( areaStep[listNumber] + 10 < SoloSelect.AreaList[listNumber].Count )
			{
				bool on = true;
				// Shows the forward button only when a further page exists and all ten areas on
				// this one are cleared. The index stays in range because the outer check
				// guarantees at least eleven areas from areaStep.
				for (int i = areaStep [listNumber]; i < areaStep [listNumber] + 10; i++) {
					if (SoloSelect.AreaList [listNumber] [i].isClear != 1) {
						on = false;
					}
				} 
				if (on) {
					LeftButton.SetActive (true);
				} else {
					LeftButton.SetActive (false);
				}
			} else {
				LeftButton.SetActive (false);
			}
			// →ボタン
			if( areaStep[listNumber] == 0 )
			{
				// Hidden only on the first page, so OnRightButton is never offered when areaStep
				// is zero.
				RightButton.SetActive( false );
			}else{
				RightButton.SetActive( true );
			}

			// ページテキスト
			string left = (areaStep[listNumber] + 1).ToString();
			string right = (areaStep[listNumber] + 10).ToString();
			// On a short final page, the right side of the label is the last area number.
			if( areaStep[listNumber] + 10 > SoloSelect.AreaList[listNumber].Count )
			{
				// For example, page start 10 with 14 areas gives "11～14".
				right = SoloSelect.AreaList[listNumber].Count.ToString();
			}
			left = left.PadLeft(2, '0');
			right = right.PadLeft(2, '0');
			SelectAreaLabel.text = left + "～" + right;

			// エリア数によってボタンの表示非表示を変える
			for ( int i = 0 ; i < AreaButton.Length ; i++ ) {
				if( SoloSelect.AreaList[listNumber].Count > areaStep[listNumber] + i )
				{
					AreaButton [i].SetActive (true);
				} else {
					AreaButton [i].SetActive (false);
				}
			}
		}
	}

	public void OnAreaButton01()
	{
		// Each slot button passes the page start plus its zero-based slot, so button 03 on the
		// page starting at 20 selects index 22.
		AreaConfirmation( areaStep[SoloSelect.GetStageListNumber()] );
	}
	public void OnAreaButton02()
	{
		AreaConfirmation( areaStep[SoloSelect.GetStageListNumber()] + 1 );
	}
	public void OnAreaButton03()
	{
		AreaConfirmation( areaStep[SoloSelect.GetStageListNumber()] + 2 );
	}
	public void OnAreaButton04()
	{
		AreaConfirmation( areaStep[SoloSelect.GetStageListNumber()] + 3 );
	}
	public void OnAreaButton05()
	{
		AreaConfirmation( areaStep[SoloSelect.GetStageListNumber()] + 4 );
	}
	public void OnAreaButton06()
	{
		AreaConfirmation( areaStep[SoloSelect.GetStageListNumber()] + 5 );
	}
	public void OnAreaButton07()
	{
		AreaConfirmation( areaStep[SoloSelect.GetStageListNumber()] + 6 );
	}
	public void OnAreaButton08()
	{
		AreaConfirmation( areaStep[SoloSelect.GetStageListNumber()] + 7 );
	}
	public void OnAreaButton09()
	{
		AreaConfirmation( areaStep[SoloSelect.GetStageListNumber()] + 8 );
	}
	public void OnAreaButton10()
	{
		AreaConfirmation( areaStep[SoloSelect.GetStageListNumber()] + 9 );
	}
	private void AreaConfirmation( int areaList )
	{
		Sound.GetInstance ().PlaySE (Sound.SE_ID.ID_01);

		int stageListNumber = SoloSelect.GetStageListNumber ();
		// Selection is stored before Confirmation.Init, which reads SelectStage and SelectArea to
		// fill its panel.
		SoloSelect.SelectStage = SoloSelect.StageList[stageListNumber];
		SoloSelect.SelectArea = SoloSelect.AreaList [stageListNumber] [areaList];
		Confirmation.Init ();
		SoloSelect.ChangePage(SceneSoloSelect.Page.CONFIRMATION);
	}

	public void OnLeftButton()
	{
		Sound.GetInstance ().PlaySE (Sound.SE_ID.ID_01);

		// OnLeftButton moves forward a page and OnRightButton moves back; both redraw through Init
		// for the current list.
		areaStep [SoloSelect.GetStageListNumber()] += 10;
		Init ( SoloSelect.GetStageListNumber() );
	}

	public void OnRightButton()
	{
		Sound.GetInstance ().PlaySE (Sound.SE_ID.ID_01);

		areaStep [SoloSelect.GetStageListNumber()] -= 10;
		Init ( SoloSelect.GetStageListNumber() );
	}

	public void OnBackButtion()
	{
		Sound.GetInstance ().PlaySE (Sound.SE_ID.ID_02);

		SoloSelect.ChangePage( SceneSoloSelect.Page.STAGE_SELECT );
	}

	private void InitFirst() {
		// The flag makes this run only on the first Init, so later calls keep every list's page
		// position.
		if (initFirstFlag) {
			if (SoloSelect.AreaList.Count > 0) {
				areaStep = new int[SoloSelect.AreaList.Count];
				for (int i = 0; i < this.areaStep.Length; i++) {
					this.areaStep[i] = 0;
				}
			} else { //エリアが０の場合
				LeftButton.SetActive(false);
				RightButton.SetActive(false);
				for (int i = 0; i < AreaButton.Length; i++) {
					AreaButton[i].SetActive(false);
				}
			}
			initFirstFlag = false;
		}
	}
}
