using UnityEngine;
using Torteza.Resource;

/// <summary>
/// Label클래스롤 매시간마다 text문자열을 변화시킴. 지정된 문자열에 대해서만 동작함.
/// 예. set string text: "abc" => set Label.text: "abc", "abc.", "abc..", "abc...", "abc", "abc.", .....
/// </summary>
public class OmAutoExchangeLabel : MonoBehaviour
{
	private UILabel		baseLabel;

	// 문자열 뒤쪽에 추가될 문자열 값. 현재는 고정 "..."이지만, 변수화하여 조정가능함.
	public	string		suffixText = "...";
	// 문자열을 추가할 시간단위, 지속적인 값변화가 필요로 하므로, UILabel클래스에는 변화시키지 않음.
	public float		intervalSeconds = 0.2f;

	// UILabel.text는 변화값으로 사용하므로, 원본*.label.text를 복사하여 연산함.
	private	string		baseText = string.Empty;

	/// <summary>
	/// Label 계산용 변수.
	/// </summary>
	private float		runTempSeconds;
	private int			runTextPos;
	// UILabel의 text는 "prefix_변환될 문자열_sufix" 형태로 구성시킴. 예. "text...", suffix.Length = 3;
	private	int			suffixTextLen;

	// Use this for initialization
	void Start ()
	{
		baseLabel		= gameObject.GetComponent<UILabel>();

		// The cycle length is this length plus one, so the label shows every prefix of suffixText
		// from empty to full; suffixText is read only here, so later edits to it do not change the
		// cycle length.
		suffixTextLen = suffixText.Length;

		if (baseLabel)
		{
			baseText	= baseLabel.text;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		{
			// 시간지연 계산
			runTempSeconds	+= Time.deltaTime;
			if (intervalSeconds <= runTempSeconds)
			{
				// Several intervals may pass in one slow frame; e.g. 0.5s elapsed at 0.2s interval
				// advances two steps and keeps 0.1s.
				int frameCnt	= (int)((float)runTempSeconds / intervalSeconds);
				runTextPos		+= frameCnt;
				runTempSeconds	-= frameCnt * intervalSeconds;
			}
			// 문자열 개수가 suffix.Length+1개가 되면 0부터 다시시작함.
			runTextPos		= runTextPos % (suffixTextLen+1);

			// 변화시킬 문자열 
			string	createText	= suffixText.Substring(0, runTextPos);
			// Uses the text captured in Start, so any text set on the label afterwards is
			// overwritten every frame.
			baseLabel.text	= baseText + createText;
		}
	}

}
