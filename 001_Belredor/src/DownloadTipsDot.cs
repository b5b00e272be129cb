/*
 * Builds one page-indicator dot per tips image and keeps the lit dot in step with the tips
 * carousel. Start clones the template DotObject for each extra image and spreads all dots 35 units
 * apart, centred on where they stood. The first Update lights dot 0. The left and right handlers
 * move the selection with wraparound, ignoring input while SceneDownload.tipsMoveFlag reports a
 * slide in progress.
 */
using UnityEngine;
using System.Collections.Generic;

public class DownloadTipsDot : MonoBehaviour
{
	public SceneDownload Download;
	private float tipsBitRange = 35f;
	private float tipsBitStartX;
	public GameObject omNGUIRootFront;
	float rootScale = 1f;
	public GameObject DotObject;
	private List<UIToggle> DotList = new List<UIToggle>();
	int nowSelecNumber = 0;
	bool dotSelectInitFlag = true;

	void Start ()
	{
		if (omNGUIRootFront) {
			rootScale = omNGUIRootFront.transform.localScale.x;
		}
		if (Download.TipsImage.Length > 0) {
			DotList.Add (DotObject.GetComponent<UIToggle> ());
			for (int i = 1; i < Download.TipsImage.Length; i++) {
				GameObject o = Object.Instantiate (DotObject) as GameObject;
				o.transform.SetParent (transform.gameObject.transform, false);
				o.name = "DotOff[" + i.ToString () + "]";
				DotList.Add (o.GetComponent<UIToggle> ());
			}
			// Offset of the first dot so the row is centred: with 11 images it is -175, and dot i
			// sits at -175 + 35*i, ending at +175, each offset scaled by the root's x scale.
			tipsBitStartX = (DotList.Count - 1) * tipsBitRange / -2;
			for (int i = 0; i < DotList.Count; i++) {
				// Dots are found by name; clones are named DotOff[1] onward above, so dot 0 is
				// found only if the template object is named DotOff[0].
				GameObject obj = GameObject.Find ("DotOff[" + i.ToString () + "]");
				obj.transform.position = new Vector3 (obj.transform.position.x + (tipsBitStartX + i * tipsBitRange) * rootScale,
					obj.transform.position.y,
					obj.transform.position.z);
			}
			
		} else {
			// With no tips images the whole indicator hides itself.
			DotObject.SetActive (false);
			gameObject.SetActive (false);
		}
	}

	void DotSelectInit ()
	{
		// Runs once, on the first Update after Start has filled DotList.
		if (dotSelectInitFlag) {
			DotSelect (nowSelecNumber);
			dotSelectInitFlag = false;
		}
	}

	void Update ()
	{
		DotSelectInit ();
	}

	void DotSelect (int selectNumber)
	{
		DotList [selectNumber].value = true;
	}

	public void OnDotLeftButton ()
	{
		if (!Download.tipsMoveFlag) {
			nowSelecNumber--;
			// Wraps from the first dot to the last.
			if (nowSelecNumber < 0) {
				nowSelecNumber = DotList.Count - 1;
			}
			DotSelect (nowSelecNumber);
		}
	}

	public void OnDotRightButton ()
	{
		if (!Download.tipsMoveFlag) {
			nowSelecNumber++;
			if (nowSelecNumber >= DotList.Count) {
				nowSelecNumber = 0;
			}
			DotSelect (nowSelecNumber);
		}
	}


}
