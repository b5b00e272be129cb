/*
 * Slides a send panel and a bottom bar in from off screen with iTween, and slides a receive panel
 * in separately. When the bottom bar's tween ends, iTween calls OnEndMoveInBottoms, which shows
 * the message labels and lets Update scroll them left every frame as a looping ticker. The labels
 * sit end to end, starting at topLabelIndex and wrapping through the list. When the leading label
 * passes MOVE_LABEL_LOOP_X, the next label becomes the leader. Clicks are passed on to the
 * callbacks given to the two Open methods.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Belredor.Battle
{
    public class ResultNoticeUI : MonoBehaviour
    {
        /// <summary>
        /// Wrap limit: once the top label's right end (x plus width) is left of this x, the next
        /// label in the list takes the top position.
        /// </summary>
        const float MOVE_LABEL_LOOP_X = -430f;

        [SerializeField]
        private GameObject sendObj;
        [SerializeField]
        private GameObject receiveObj;
        [SerializeField]
        private GameObject bottomObj;
        /// <summary>
        /// Captured in Awake before the objects are hidden, and used as tween targets so that every
        /// open slides back to the same resting place.
        /// </summary>
        private Vector3	baseSendPos;
        private Vector3	baseReceiveos;
        private Vector3	baseBottomPos;


        private System.Action callbackClickTop;
        private System.Action callbackClickReceived;



        [SerializeField]
        private List<UILabel> messageLabelList = new List<UILabel>();


        /// <summary>
        /// Index of the leftmost ticker label. The modulo in UpdateMoveMessageLabels keeps it in
        /// the range 0 to Count-1.
        /// </summary>
        [SerializeField]
        private int topLabelIndex = 0;

        /// <summary>
        /// Set only by the bottom bar's tween completion, so scrolling starts only after
        /// OpenSendAppeal's bottom animation has finished.
        /// </summary>
        private bool isEndMoveBottoms = false;


        private void Awake()
        {
            if (sendObj != null)
            {
                baseSendPos = sendObj.transform.localPosition;
                sendObj.gameObject.SetActive(false);
            }
            if (receiveObj != null)
            {
                baseReceiveos = receiveObj.transform.localPosition;
                receiveObj.SetActive(false);
            }

            if (bottomObj != null)
            {
                baseBottomPos = bottomObj.transform.localPosition;
                bottomObj.SetActive(false);
            }

        }

		private void Start()
		{
			foreach (var l in messageLabelList)
			{
				l.gameObject.SetActive(false);
			}

		}

		private void Update()
		{
			if (isEndMoveBottoms)
			{
				UpdateMoveMessageLabels();
			}
		}

		private void UpdateMoveMessageLabels()
		{
			// The list must hold at least one label here, because it is indexed directly.
			UILabel topLabel = messageLabelList[topLabelIndex];

			Vector3 pos = topLabel.transform.localPosition;
			// Moves 10 units per frame, so the scroll speed follows the frame rate.
			pos.x -= 10f;
			// Walks Count labels starting at the top, wrapping with modulo, and places each one
			// right after the previous one's width. Example: with 3 labels and top index 2, the
			// order is 2, 0, 1.
			for (int ii = topLabelIndex; ii < topLabelIndex + messageLabelList.Count; ii++)
			{
				int index = ii % messageLabelList.Count;
				messageLabelList[index].transform.localPosition = pos;
				pos.x += messageLabelList[index].width;
			}


			

			// Reads the position just written by the loop, so the check uses this frame's shift.
			float check = topLabel.transform.localPosition.x + topLabel.width;

			if (check < MOVE_LABEL_LOOP_X)
			{
				// Example with 3 labels: top index 2 becomes (2+1)%3 = 0.
				topLabelIndex = (topLabelIndex + 1) % messageLabelList.Count;
				// topLabelIndexを先頭にもっていく

				UILabel moveObj = messageLabelList[topLabelIndex];
				Vector3 vv = moveObj.transform.localPosition;
				vv.x += moveObj.width;

				// The old top is placed right after the new top for now. On the next frame the
				// layout loop starts from the new top, which puts the old top last in the row.
				topLabel.transform.localPosition = vv;

			}

		}
        public void OpenSendAppeal(System.Action _callbackClickTop = null)
        {
			gameObject.SetActive(true);
			callbackClickTop = _callbackClickTop;

			receiveObj.SetActive(false);

            Vector3 sendPos = baseSendPos;
            // Starts off to the right at x 1024, keeping the base y and z, then slides back to its
            // base position linearly over 0.5 seconds.
            sendPos.x = 1024;
            sendObj.transform.localPosition = sendPos;
            sendObj.SetActive(true);

            iTween.MoveTo(sendObj, iTween.Hash(
                "x", baseSendPos.x,
                "y", baseSendPos.y,
                "z", baseSendPos.z,
                "easetype", "linear",
                "islocal", true,
                "time", 0.5f
            ));

			bottomObj.SetActive(true);
			Vector3 bottomPos = baseBottomPos;
			// The bottom bar enters from the left side, at x -1024.
			bottomPos.x = -1024f;
			bottomObj.transform.localPosition = bottomPos;
			// "oncomplete" names a method that iTween calls by message on gameObject, so
			// OnEndMoveInBottoms has to keep that name.
			iTween.MoveTo(bottomObj, iTween.Hash(
				"x", baseBottomPos.x,
				"y", baseBottomPos.y,
				"z", baseBottomPos.z,
				"easetype", "linear",
				"islocal", true,
				"time", 0.5f,
				"oncomplete", "OnEndMoveInBottoms",
				"oncompletetarget", gameObject
			));
		}

		/// <summary>
		/// Unlike OpenSendAppeal, this does not activate gameObject. It hides sendObj after the
		/// receive panel's tween has started.
		/// </summary>
		public void OpenReceiveAppeal(System.Action _callbackClickReceived = null)
        {
			callbackClickReceived = _callbackClickReceived;

            Vector3 receivedPos = baseReceiveos;
            receivedPos.x = 1024;
            receiveObj.transform.localPosition = receivedPos;
            receiveObj.SetActive(true);

            iTween.MoveTo(receiveObj, iTween.Hash(
                "x", baseReceiveos.x,
                "y", baseReceiveos.y,
                "z", baseReceiveos.z,
                "easetype", "linear",
                "islocal", true,
                "time", 0.5f
            ));

			sendObj.SetActive(false);

        }


        public void Close()
		{
		}

        public void OnClickTop()
        {
			// Does nothing when OpenSendAppeal was given no callback.
			if (callbackClickTop != null)
			{
				callbackClickTop();
			}
        }

        public void OnClickReceived()
        {
            if (callbackClickReceived != null)
            {
                callbackClickReceived();
            }
        }

        /// <summary>
        /// boottomの移動アニメが終わった
        /// </summary>
        private void OnEndMoveInBottoms()
        {
            isEndMoveBottoms = true;
            foreach(var l in messageLabelList)
            {
                l.gameObject.SetActive(true);
            }
        }

    }
}
