/*
 * Moves the attached object down by a fixed step while the pointer stays held over one chosen
 * collider after OnPress, and snaps it back to its start position once the pointer leaves that
 * collider or is released. Start looks up the camera by name and checks whether the collider
 * object carries a 2D or a 3D box collider. It disables the component if the camera, the collider
 * object or a box collider is missing. Update does nothing until OnPress sets the press flag, and
 * then calls Touch every frame to raycast from the mouse position. OnDisable also puts the object
 * back at its start position.
 */
using UnityEngine;
using Torteza;

/// <summary>
/// ボタンプレス時移動.
/// </summary>
public class ButtonTouchMove : MonoBehaviour {

	//必要なオブジェクトを記入するのを怠りがちなので
	[SerializeField]
	private string	ParentCameraName = "";
	private Camera	ParentCamera = null;
	private bool	BoxCollider2DFlag = true;

	[SerializeField]
	private GameObject	BoxColliderObject = null;
	private bool	pressFlag = false;
	/// <summary>
	/// Step applied in one move. Update only moves while y is above start minus this value, so from
	/// a start y of 10 one step gives 6.5, then 6.5 &gt; 6.5 fails and the object stays sunk by
	/// 3.5.
	/// </summary>
	private float	moveRange = 3.5f;
	private Vector3	StartPosition = new Vector3( 0.0f, 0.0f, 0.0f );

	//ここから
	//----------------------------------------------------------------------------
	// Use this for initialization
	private void Start(){

		StartPosition = base.gameObject.transform.localPosition;
		GameObject parentCameraObject = GameObject.Find ( ParentCameraName );
		if( parentCameraObject )
		{
			ParentCamera = parentCameraObject.GetComponent<Camera>();
		}
		else
		{
			base.gameObject.GetComponent<ButtonTouchMove>().enabled = false;
		}

		// The collider type found here picks the physics system Touch uses. The 2D check comes
		// first, so an object with both colliders is treated as 2D.
		if( BoxColliderObject ){

			if( BoxColliderObject.GetComponent<BoxCollider2D>() ){
				BoxCollider2DFlag = true;
			}
			else if( BoxColliderObject.GetComponent<BoxCollider>() ){
				BoxCollider2DFlag = false;
			}
			else{
				base.gameObject.GetComponent<ButtonTouchMove>().enabled = false;
			}
			
		}else{
			base.gameObject.GetComponent<ButtonTouchMove>().enabled = false;
		}
	
		StartPosition = base.gameObject.transform.localPosition;
	}



	//----------------------------------------------------------------------------
	// 毎Ｆの処理
	private void Update(){
		if( pressFlag ){
			GameObject	TouchObject	= Touch();
			// A null from Touch (button released or nothing hit) also fails this test, so the
			// object resets and the press flag clears; a further OnPress is needed to sink it
			// again.
			if( TouchObject == BoxColliderObject ){
			
				if( base.gameObject.transform.localPosition.y > StartPosition.y - moveRange )
				{
					base.gameObject.transform.localPosition = new Vector3( base.gameObject.transform.localPosition.x, base.gameObject.transform.localPosition.y - moveRange, base.gameObject.transform.localPosition.z );
				}
			}else{
				base.gameObject.transform.localPosition = StartPosition;
				pressFlag = false;
			}
		}
	}


	//-------------------------------------
	/// <summary>
	/// タッチの処理.
	/// </summary>
	private GameObject Touch(){

		if( BoxCollider2DFlag ){
			if( Input.GetMouseButton(0) )
			{							
	            // The 2D branch converts the point with Camera.main, not ParentCamera, and casts
	            // downward from it; the first collider hit is returned.
	            Vector2 touchPosWorldSpace = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
	            RaycastHit2D hitInfo = Physics2D.Raycast(touchPosWorldSpace, -Vector2.up);
	            
	            if (hitInfo)
	            {
	                return hitInfo.collider.gameObject;   
	            }
	        }
	    }else{
	        if( Input.GetMouseButton(0) )
			{	
				Ray ray = ParentCamera.ScreenPointToRay(Input.mousePosition);
	            RaycastHit hit;	            
	            // The 3D branch only hits colliders within 100 units along the ray from
	            // ParentCamera.
	            if (Physics.Raycast(ray, out hit, 100))
	            {	                
	                return hit.collider.gameObject;
	            }
	        }				
		}
		return null;
	}

	private void OnDisable(){
		// Restoring the start position here keeps the button from staying sunk when the component
		// is disabled during a press.
		base.gameObject.transform.localPosition = this.StartPosition;
	}

	//=====================================
	/// <summary>
	/// ボタンタッチした際の処理.
	/// </summary>
	public void OnPress(){
		pressFlag = true;
	}
	//ここまで
}
