/*
 * Converts the box colliders under this object between 3D and 2D form, choosing the direction from
 * the parent's layer. While the update flag is raised, Update records the size and offset of each
 * collider of the wrong kind in dictionaries keyed by the GameObject that owns it, then destroys
 * that collider. LateUpdate runs after every Update of the same frame, adds colliders of the other
 * kind from those records, clears them and lowers the flag. ColliderUpdate raises the flag so the
 * next frame converts again.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoxColliderConvert : MonoBehaviour
{
	/// <summary>
	/// Layer numbers compared against the parent's layer: 8 converts 3D colliders to 2D, and 9
	/// converts 2D colliders to 3D.
	/// </summary>
	const int CAMERA_LAYER_2DUI = 8;
	const int CAMERA_LAYER_3DUI = 9;
	
	/// <summary>
	/// Pending values for the next LateUpdate, keyed by the GameObject whose collider was
	/// destroyed; the first pair feeds new BoxColliders and the second pair feeds new
	/// BoxCollider2Ds.
	/// </summary>
	Dictionary<GameObject,Vector3> BoxColliderSize = new Dictionary<GameObject, Vector3>();
	Dictionary<GameObject,Vector3> BoxColliderCenter = new Dictionary<GameObject, Vector3>();
	Dictionary<GameObject,Vector2> BoxCollider2DSize = new Dictionary<GameObject, Vector2>();
	Dictionary<GameObject,Vector2> BoxCollider2DOffset = new Dictionary<GameObject, Vector2>();
	/// <summary>
	/// Starts raised so conversion runs on the first frame; it stays raised until ColliderSet
	/// rebuilds something.
	/// </summary>
	bool colliderUpdateFlag = true;
	
	void ColliderConvert () {
		if (colliderUpdateFlag) {
			// The object must have a parent, because its layer decides which kind of collider is
			// converted.
			GameObject parentObj = gameObject.transform.parent.gameObject;
			//親からKindを判定し、子にあるColliderを再構築
			if (parentObj.layer == CAMERA_LAYER_3DUI) {
				GameObjectUtility.SetLayer(gameObject,parentObj.layer);
				BoxCollider2D[] boxC2Ds = gameObject.GetComponentsInChildren<BoxCollider2D>(true);
				foreach (BoxCollider2D boxC2D in boxC2Ds) {
					GameObject parent = boxC2D.gameObject;
					// A 2D collider has no depth, so z is set to 0: a size of (2, 1) becomes (2,
					// 1, 0).
					Vector3 size = new Vector3(boxC2D.size.x,boxC2D.size.y,0);
					Vector3 center = new Vector3(boxC2D.offset.x,boxC2D.offset.y,0);
					// Dictionary.Add throws if the same GameObject holds two colliders of this
					// kind, because both would use the same key.
					BoxColliderSize.Add(parent,size);
					BoxColliderCenter.Add(parent,center);
					Destroy(boxC2D);
				}
			} else if (parentObj.layer == CAMERA_LAYER_2DUI) {
				GameObjectUtility.SetLayer(gameObject,parentObj.layer);
				BoxCollider[] boxCs = gameObject.GetComponentsInChildren<BoxCollider>(true);
				foreach (BoxCollider boxC in boxCs) {
					GameObject parent = boxC.gameObject;
					// The z of size and center is dropped: a size of (2, 1, 5) becomes (2, 1).
					Vector2 size = new Vector2(boxC.size.x,boxC.size.y);
					Vector2 offset = new Vector2(boxC.center.x,boxC.center.y);
					BoxCollider2DSize.Add(parent,size);
					BoxCollider2DOffset.Add(parent,offset);
					Destroy(boxC);
				}
			}
		}
	}
	
	void ColliderSet () {
		// Both dictionaries of a pair are always filled together in ColliderConvert, so checking
		// both counts amounts to checking whether any collider was recorded.
		if (BoxColliderSize.Count > 0 && BoxColliderCenter.Count > 0) {
			foreach(GameObject obj in BoxColliderSize.Keys) {
				BoxCollider boxC = obj.AddComponent<BoxCollider>();
				boxC.size = BoxColliderSize[obj];
				if (BoxColliderCenter.ContainsKey(obj)) {
					boxC.center = BoxColliderCenter[obj];
				}
			}
			
			//再構築完了したらクリア
			BoxColliderSize.Clear();
			BoxColliderCenter.Clear();
			// The flag is lowered only here, so if no collider of the wrong kind was found the
			// flag stays up and the hierarchy is scanned again every frame.
			colliderUpdateFlag = false;
		} else if (BoxCollider2DSize.Count > 0 && BoxCollider2DOffset.Count > 0) {
			foreach(GameObject obj in BoxCollider2DSize.Keys) {
				BoxCollider2D boxC = obj.AddComponent<BoxCollider2D>();
				boxC.size = BoxCollider2DSize[obj];
				if (BoxCollider2DOffset.ContainsKey(obj)) {
					boxC.offset = BoxCollider2DOffset[obj];
				}
			}
			
			//再構築完了したらクリア
			BoxCollider2DSize.Clear();
			BoxCollider2DOffset.Clear();
			colliderUpdateFlag = false;
		}
	}
	
	/**
	 * ##通信時、及び新規履歴ページが生成された際にコリジョンが存在しなくなる問題への対策##
	 */
	public void ColliderUpdate () {
		colliderUpdateFlag = true; //Colliderを再構築させる
	}
	
	// Update is called once per frame
	void Update ()
	{
		ColliderConvert();
	}
	
	/// <summary>
	/// LateUpdate runs after all Update calls, so the values recorded in Update are turned back
	/// into colliders in the same frame.
	/// </summary>
	void LateUpdate () {
		ColliderSet();
	}
}
