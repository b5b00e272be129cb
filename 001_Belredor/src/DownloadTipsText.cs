/*
 * Parses the tips text asset into titles and details and shows one pair at a time, stepping
 * through them with wraparound from the arrow handlers unless SceneDownload.tipsMoveFlag is set.
 */
using UnityEngine;

public class DownloadTipsText : MonoBehaviour
{
	public SceneDownload Download;
	public UILabel TipsTitel;
	public UILabel TipsDetail;
	int nowSelecNumber = 0;
	string[] textTitel;
	string[] textDetail;
	
	void Start ()
	{
		if(Download.TispText){
			// Each line is one tip: text before the first tab is the title and the rest is the
			// detail; a line with no tab becomes a title with a null detail.
			string[] rowTextList = Download.TispText.text.Split(new char[]{'\n'}); // 項目ごとに切ったリストを作る.
			textTitel = new string[rowTextList.Length];
			textDetail = new string[rowTextList.Length];
			for(int i = 0; i < textTitel.Length; i++){
				bool titelFlag = true;
				for(int j = 0; j < rowTextList[i].Length;j++){
					if(titelFlag){
						if(rowTextList[i][j] == '\t'){
							titelFlag = false;
							continue;
						} else {
							textTitel[i] += rowTextList[i][j];
						}
					}else{
						// In the detail, a backslash followed by n becomes a real newline, so
						// "a\nb" shows on two lines; a backslash not followed by n is dropped.
						if(rowTextList[i][j] == '\\'){
							if(j + 1 < rowTextList[i].Length && rowTextList[i][j + 1] == 'n'){
								textDetail[i] += '\n';
								j++;
							}
						} else {
							textDetail[i] += rowTextList[i][j];
						}
					}
				}
				
			}
			TipsSelect(nowSelecNumber);
		}else{
			// Without a text asset the tips text panel is hidden.
			this.gameObject.SetActive(false);
		}
	}
	
	private void TipsSelect(int selectNumber)
	{
		TipsTitel.text = textTitel[selectNumber];
		TipsDetail.text = textDetail[selectNumber];
	}
	
	public void OnTextLeftButton()
	{
		if(!Download.tipsMoveFlag){
			nowSelecNumber--;
			if(nowSelecNumber < 0){
				// Wraps by the number of text lines, which need not equal the number of images or
				// dots.
				nowSelecNumber = textTitel.Length - 1;
			}
			TipsSelect(nowSelecNumber);
		}
	}
	
	public void OnTextRightButton()
	{
		if(!Download.tipsMoveFlag){
			nowSelecNumber++;
			if(nowSelecNumber >= textTitel.Length){
				nowSelecNumber = 0;
			}
			TipsSelect(nowSelecNumber);
		}
	}
	
}
