/*
 * Keeps this object placed under a target Spine sprite every frame. It follows the hip bone when
 * there is one and otherwise the sprite's own position, copies the sprite's local scale, and adds
 * a fixed local offset.
 */
using UnityEngine;

namespace Belredor.UnitySpine
{
	public class SpineShadowAttach : MonoBehaviour
	{
		public SpineBaseSprite TargetSprite;

        public Vector3 DeltaLocalPosition = Vector3.zero;

        public void SetVisible(bool _visible)
        {
            // Positions the object before activating it, because Update does not run while the
            // object is inactive.
            UpdateTransform();
            gameObject.SetActive(_visible);
        }
			
		private void Update()
		{
            UpdateTransform();
		}

        private void UpdateTransform()
        {
            if (TargetSprite != null)
            {
				if (TargetSprite.hipTransform != null) {

					// x and z come from the hip bone and y from the root transform. The offset is
					// added after the position is reset, so it does not build up across frames.
					transform.position = new Vector3(TargetSprite.hipTransform.position.x, TargetSprite.rootTransform.position.y, TargetSprite.hipTransform.position.z);
					this.transform.localScale = TargetSprite.transform.localScale;
					this.transform.localPosition += DeltaLocalPosition;
				} else {
					transform.position = TargetSprite.transform.position;
					this.transform.localScale = TargetSprite.transform.localScale;
					this.transform.localPosition += DeltaLocalPosition;
				}
            }
        }
    }
}
