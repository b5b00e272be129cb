// Stand-in for Spine-Unity's sprite attachment module (a Unity Sprite as a region attachment).
using UnityEngine;

namespace Spine.Unity.Modules {
	public static class SpriteAttachmentExtensions {
		// The region's page carries a material with the named shader, as atlas pages do.
		public static RegionAttachment ToRegionAttachment(this Sprite sprite, string shaderName) {
			var page = new AtlasPage { name = sprite.name, rendererObject = new Material(Shader.Find(shaderName)) };
			var att = new RegionAttachment(sprite.name) { RendererObject = new AtlasRegion { name = sprite.name, page = page } };
			att.UpdateOffset();
			return att;
		}

		public static Attachment AttachUnitySprite(this Skeleton skeleton, string slotName, Sprite sprite, string shaderName) {
			RegionAttachment att = sprite.ToRegionAttachment(shaderName);
			Slot slot = skeleton.FindSlot(slotName);
			if (slot != null) slot.Attachment = att;
			return att;
		}
	}
}
