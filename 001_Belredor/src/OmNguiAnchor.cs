using UnityEngine;

/// <summary>
/// 광고화면의 폭을 뺀 거리만큼 이동하여 말치시킴.
/// </summary>
public class OmNguiAnchor : MonoBehaviour
{
	// 이동방식
	public	Anchor		anchor				= Anchor.Center;
	private Anchor		oldAnchor			= Anchor.Center;

	// 초기 위치
	private	Vector3		baseLocalPos		= Vector3.zero;

	// 위치 갱신 여부
	private bool		isUpdatePos			= true;

	public enum Anchor
	{
		Left	= 0,
		Center = 1,
		Right   = 2,
	}

	// Use this for initialization
	void Start () {
		baseLocalPos		= transform.localPosition;
		isUpdatePos			= true;
	}
	
	void LateUpdate ()
	{
		// Recomputes only on the first frame or when anchor changes; later changes to the anchor
		// width are not picked up.
		if (isUpdatePos || oldAnchor != anchor)
		{
			// Always offsets from the Start position, so switching anchors never accumulates
			// shifts.
			Vector3	newPos			= baseLocalPos;

			// Left shifts by minus width, Right by plus width, Center keeps the start position.
			int	width				= GameManager.GetAnchorWidth();
			switch (anchor)
			{
				case Anchor.Left:		newPos.x	-= width;	break;
				case Anchor.Center: break;
				case Anchor.Right:		newPos.x	+= width;	break;
				default:	break;
			}

			transform.localPosition	= newPos;
			oldAnchor				= anchor;
			isUpdatePos				= false;
		}

	}
}
