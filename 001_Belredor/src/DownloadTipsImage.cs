/*
 * Runs the tips image carousel with three slots that slide 500 units sideways per step, triggered
 * by the arrow buttons or automatically every 5.5 seconds. TipsImageNumber holds the image index
 * shown in each slot. After a slide, the slot pushed past the far end jumps to the opposite side
 * and receives the next or previous image through ChangeTexture. While a slide runs it keeps
 * SceneDownload.tipsMoveFlag set, which blocks the dot and text handlers, and it clears the flag
 * when the slide ends. Positions are compared after dividing by the root's x scale, so the
 * distances hold at any scale.
 */
using UnityEngine;

public class DownloadTipsImage : MonoBehaviour
{
	[SerializeField]
	private SceneDownload Download;
	
	[SerializeField]
	private DownloadTipsDot TipsDot;
	
	[SerializeField]
	private DownloadTipsText TipsText;
	
	/// <summary>
	/// The three on-screen slots; each slot's texture index sits at the same position in
	/// TipsImageNumber.
	/// </summary>
	public GameObject[] TipsImageObject = new GameObject[3];
        
	public GameObject OmNGUIRootFront;

	public GameObject TipsButtonLeft;
	public GameObject TipsButtonRight;

	bool leftMoveFlag = false;
	bool rightMoveFlag = false;
	const float autoMoveTime = 5.5f;
	float nowAutoMoveTime = 0f;
	/// <summary>
	/// Unscaled x of each slot when the current slide began; the slide ends at this plus or minus
	/// moveRange.
	/// </summary>
	float[] moveStartPosition = new float[3];

	int[] TipsImageNumber = new int[3];
	/// <summary>
	/// Units per frame at 60 fps; Update multiplies by Time.deltaTime * 60, so the speed stays
	/// about 1320 units per second at other frame rates.
	/// </summary>
	float moveSpeed = 22f;
	float moveRange = 500f;
	float rootScale = 1f;
	bool initFlag = true;
	
	void Start ()
	{
		// Without the scene or its images, the arrow buttons and this carousel are hidden.
		if(Download && Download.TipsImage.Length > 0){
			if (OmNGUIRootFront) {
				rootScale = OmNGUIRootFront.transform.localScale.x;
			}
			for (int i = 0; i < TipsImageObject.Length; i++) {
				moveStartPosition [i] = TipsImageObject [i].transform.position.x / rootScale;
			}
		} else {
			if (TipsButtonLeft) {
				TipsButtonLeft.SetActive(false);
			}
			if (TipsButtonRight) {
				TipsButtonRight.SetActive(false);
			}
			gameObject.SetActive(false);
		}
		
	}

	void Init ()
	{
		if (initFlag) {
			// Starts with the last image on the left, image 0 in the middle and image 1 on the
			// right; with a single image all three slots show image 0.
			TipsImageNumber [0] = Download.TipsImage.Length - 1;
			TipsImageNumber [1] = 0;
			if (Download.TipsImage.Length > 1) {
				TipsImageNumber [2] = 1;
			} else {
				TipsImageNumber [2] = 0;
			}
			for(int i = 0; i < TipsImageObject.Length; i++){
				TipsImageObject[i].GetComponent<UITexture>().mainTexture = Download.TipsImage[TipsImageNumber[i]];
			}
			initFlag = false;
		}
	}
	
	void Update ()
	{
		// Texture setup waits for the first Update, so it reads TipsImage after that frame's Start
		// calls have run.
		Init ();
		if (leftMoveFlag) {
			// Held true for the whole slide so the dot and text handlers ignore input meanwhile.
			Download.tipsMoveFlag = true;
			// Step in world units: at 60 fps and root scale 1 this is 22 per frame, so a 500 unit
			// slide takes about 23 frames.
			float moveDis = moveSpeed * Time.deltaTime * 60 * rootScale;
			for (int i = 0; i < TipsImageObject.Length; i++) {
				// Takes a full step while that keeps the slot short of its target; otherwise the
				// slot snaps exactly onto start plus moveRange.
				if (moveStartPosition [i] + moveRange - moveDis / rootScale > (TipsImageObject [i].transform.position.x + moveDis ) / rootScale) {
					TipsImageObject [i].transform.position = new Vector3 ( TipsImageObject [i].transform.position.x + moveDis, TipsImageObject [i].transform.position.y, TipsImageObject [i].transform.position.z);
				} else {
					TipsImageObject [i].transform.position = new Vector3 ( (moveStartPosition [i] + moveRange) * rootScale, TipsImageObject [i].transform.position.y, TipsImageObject [i].transform.position.z);
					// A slot that ends at 1000 or more unscaled, i.e. one that started at 500 or
					// beyond, wraps round to -500, and its arrival ends the slide.
					if (TipsImageObject [i].transform.position.x / rootScale >= moveRange * 2) {
						TipsImageObject [i].transform.position = new Vector3 ( -moveRange * rootScale, TipsImageObject [i].transform.position.y, TipsImageObject [i].transform.position.z);
						// ChangeTexture must run while leftMoveFlag is still true, since it picks
						// the left or right rule from these flags.
						ChangeTexture (i);
						leftMoveFlag = false;
						Download.tipsMoveFlag = false;
						nowAutoMoveTime = 0;
					}
				}
			}
		} else if (rightMoveFlag) {
			Download.tipsMoveFlag = true;
			float moveDis = moveSpeed * Time.deltaTime * 60 * rootScale;
			for (int i = 0; i < TipsImageObject.Length; i++) {
				// Mirror of the left slide: slots move toward -x, and a slot that ends at -1000 or
				// below wraps round to +500.
				if (moveStartPosition [i] - moveRange + moveDis / rootScale < (TipsImageObject [i].transform.position.x - moveDis ) / rootScale) {
					TipsImageObject [i].transform.position = new Vector3 ( TipsImageObject [i].transform.position.x - moveDis, TipsImageObject [i].transform.position.y, TipsImageObject [i].transform.position.z);
				} else {
					TipsImageObject [i].transform.position = new Vector3 ( (moveStartPosition [i] - moveRange) * rootScale, TipsImageObject [i].transform.position.y, TipsImageObject [i].transform.position.z);
					if (TipsImageObject [i].transform.position.x / rootScale <= -moveRange * 2) {
						TipsImageObject [i].transform.position = new Vector3 ( moveRange * rootScale, TipsImageObject [i].transform.position.y, TipsImageObject [i].transform.position.z);
						ChangeTexture (i);
						rightMoveFlag = false;
						Download.tipsMoveFlag = false;
						nowAutoMoveTime = 0;
					}
				}
			}
		} else {
			nowAutoMoveTime += Time.deltaTime;
			// Auto-advance fires only when no slide is running and the idle time since the last
			// slide reaches 5.5 s.
			if (nowAutoMoveTime >= autoMoveTime && !Download.tipsMoveFlag) {
				for (int i = 0; i < TipsImageObject.Length; i++) {
					moveStartPosition [i] = TipsImageObject [i].transform.position.x / rootScale;
				}
				// Dot and text advance first, while tipsMoveFlag is still false; once the slide
				// starts they would ignore the call.
				TipsDot.OnDotRightButton();
				TipsText.OnTextRightButton();
				rightMoveFlag = true;
				nowAutoMoveTime = 0;
			}
			
		}
	}

	void ChangeTexture (int ChangeObjectNumber)
	{
		// Left slide: the wrapped slot lands at the left end, so it takes the index before that of
		// its new right-hand neighbour, wrapping to the last image; with 11 images and slots
		// holding 10, 0, 1, slot 2 wraps and gets 10 - 1 = 9.
		if (leftMoveFlag) {
			if (ChangeObjectNumber == 0) {
				if (TipsImageNumber [1] - 1 >= 0) {
					TipsImageNumber [0] = TipsImageNumber [1] - 1;
				} else {
					TipsImageNumber [0] = Download.TipsImage.Length - 1;
				}
			} else if (ChangeObjectNumber == 1) {
				if (TipsImageNumber [2] - 1 >= 0) {
					TipsImageNumber [1] = TipsImageNumber [2] - 1;
				} else {
					TipsImageNumber [1] = Download.TipsImage.Length - 1;
				}
			} else if (ChangeObjectNumber == 2) {
				if (TipsImageNumber [0] - 1 >= 0) {
					TipsImageNumber [2] = TipsImageNumber [0] - 1;
				} else {
					TipsImageNumber [2] = Download.TipsImage.Length - 1;
				}
			}
		} else if (rightMoveFlag) {
			// Right slide: the wrapped slot lands at the right end and takes the index after that
			// of its new left-hand neighbour, wrapping to 0; with 10, 0, 1, slot 0 wraps and gets
			// 1 + 1 = 2.
			if (ChangeObjectNumber == 0) {
				if (TipsImageNumber [2] + 1 < Download.TipsImage.Length) {
					TipsImageNumber [0] = TipsImageNumber [2] + 1;
				} else {
					TipsImageNumber [0] = 0;
				}
			} else if (ChangeObjectNumber == 1) {
				if (TipsImageNumber [0] + 1 < Download.TipsImage.Length) {
					TipsImageNumber [1] = TipsImageNumber [0] + 1;
				} else {
					TipsImageNumber [1] = 0;
				}
			} else if (ChangeObjectNumber == 2) {
				if (TipsImageNumber [1] + 1 < Download.TipsImage.Length) {
					TipsImageNumber [2] = TipsImageNumber [1] + 1;
				} else {
					TipsImageNumber [2] = 0;
				}
			}
		}
		TipsImageObject[ChangeObjectNumber].GetComponent<UITexture>().mainTexture = Download.TipsImage[TipsImageNumber[ChangeObjectNumber]];
	}

	public void OnImageLeftButton ()
	{
		
		// Ignored while any slide runs; start positions are recorded before the flag is set so the
		// slide is measured from where the slots stand now.
		if (!leftMoveFlag && !rightMoveFlag && !Download.tipsMoveFlag) {
			for (int i = 0; i < TipsImageObject.Length; i++) {
				moveStartPosition [i] = TipsImageObject [i].transform.position.x / rootScale;
			}
			leftMoveFlag = true;
		}
	}

	public void OnImageRightButton ()
	{
		
		if (!leftMoveFlag && !rightMoveFlag && !Download.tipsMoveFlag) {
			for (int i = 0; i < TipsImageObject.Length; i++) {
				moveStartPosition [i] = TipsImageObject [i].transform.position.x / rootScale;
			}
			rightMoveFlag = true;
		}
	}


}
