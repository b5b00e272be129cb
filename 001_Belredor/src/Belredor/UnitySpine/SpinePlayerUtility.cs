/*
 * Builds a SpinePlayerSprite at startup by wrapping the inspector fields in a PlayerData. It then
 * copies the layer, atlas JSON and texture-cloning option onto the new sprite, rescales its "Skin"
 * child if there is one, and disables itself after its first Update.
 */
using UnityEngine;
using Belredor.Data;

namespace Belredor.UnitySpine
{
	public class SpinePlayerUtility : MonoBehaviour
	{
		public int Layer;
		public string PlayerName = "Player";
		public Spine.Unity.SkeletonDataAsset DataAsset;
		public SpinePlayerSprite Sprite;
		public Vector3 ViewScale = SpineBaseSprite.SKIN_SCALE;
		public bool isCloneTexture = false;
		public TextAsset atlasJson;

		private PlayerData data;
		private void Start()
		{
			data = new PlayerData();
			data.PlayerName = PlayerName;
			data.SkeletonAsset = DataAsset;
			
			Sprite = SpinePlayerSprite.Create(data, transform);
			Sprite.Layer = Layer;
			Sprite.atlasJson = atlasJson;
			Sprite.isCloneTexture = isCloneTexture;
			
			var skin = Sprite.transform.FindChild ("Skin");
			if (skin != null) {
				skin.localScale = ViewScale;
			}
		}

		private void Update()
		{
			// Start has already done all the work, so turning the component off stops any further
			// per-frame calls.
			this.enabled = false;
		}
	}
}
