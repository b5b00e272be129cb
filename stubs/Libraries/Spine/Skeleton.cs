// Stand-in for the Spine runtime's skeleton model (data, bones, slots, skins, attachments); no rendering.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine {
	// A list whose backing array callers index directly (Items[i] for i < Count).
	public class ExposedList<T> : IEnumerable<T> {
		public T[] Items = new T[4];
		public int Count;

		public void Add(T item) {
			if (Count == Items.Length) Array.Resize(ref Items, Count * 2);
			Items[Count++] = item;
		}

		public IEnumerator<T> GetEnumerator() {
			for (int i = 0; i < Count; i++) yield return Items[i];
		}

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class SkeletonData {
		public string Name;
		public readonly ExposedList<BoneData> Bones = new ExposedList<BoneData>();
		public readonly ExposedList<SlotData> Slots = new ExposedList<SlotData>();
		public readonly ExposedList<Skin> Skins = new ExposedList<Skin>();
		public readonly ExposedList<Animation> Animations = new ExposedList<Animation>();
		public Skin DefaultSkin;
		readonly Dictionary<string, Animation> missing = new Dictionary<string, Animation>();

		// A name the data lacks gets an empty animation (duration 0), kept apart from Animations,
		// so that playing it ends at once instead of failing.
		public Animation FindAnimation(string name) {
			if (name == null) throw new ArgumentNullException(nameof(name));
			foreach (Animation a in Animations) if (a.Name == name) return a;
			Animation made;
			// The Spine runtime returns null for a name it lacks. Here a placeholder is made on
			// the first request and the same instance comes back on later ones.
			if (!missing.TryGetValue(name, out made)) missing[name] = made = new Animation(name, 0);
			return made;
		}

		public Skin FindSkin(string name) {
			// A null name is compared like any other and can match a skin whose Name is null. The
			// Spine runtime throws ArgumentNullException instead.
			foreach (Skin s in Skins) if (s.Name == name) return s;
			return null;
		}
	}

	public class BoneData {
		public readonly string Name;
		public readonly BoneData Parent;
		public float X, Y, Rotation, ScaleX = 1, ScaleY = 1;
		public BoneData(string name, BoneData parent) { Name = name; Parent = parent; }
	}

	/// <summary>
	/// Only the local setup values are kept. Unlike the runtime's Bone, no world transform is ever
	/// computed.
	/// </summary>
	public class Bone {
		public readonly BoneData Data;
		public readonly Bone Parent;
		public readonly ExposedList<Bone> Children = new ExposedList<Bone>();
		public float X, Y, Rotation, ScaleX, ScaleY;

		public Bone(BoneData data, Bone parent) {
			Data = data; Parent = parent;
			X = data.X; Y = data.Y; Rotation = data.Rotation; ScaleX = data.ScaleX; ScaleY = data.ScaleY;
		}
	}

	public class SlotData {
		public readonly int Index;
		public readonly string Name;
		public string AttachmentName;
		public SlotData(int index, string name) { Index = index; Name = name; }
	}

	public class Slot {
		public readonly SlotData Data;
		public Attachment attachment;
		public Attachment Attachment { get { return attachment; } set { attachment = value; } }
		public Slot(SlotData data) { Data = data; }
	}

	public class Skin {
		public readonly string Name;
		readonly Dictionary<KeyValuePair<int, string>, Attachment> attachments = new Dictionary<KeyValuePair<int, string>, Attachment>();
		public Skin(string name) { Name = name; }

		public Attachment GetAttachment(int slotIndex, string name) {
			Attachment a;
			return attachments.TryGetValue(new KeyValuePair<int, string>(slotIndex, name), out a) ? a : null;
		}

		public void SetAttachment(int slotIndex, string name, Attachment attachment) {
			attachments[new KeyValuePair<int, string>(slotIndex, name)] = attachment;
		}

		public void FindAttachmentsForSlot(int slotIndex, List<Attachment> found) {
			foreach (var kv in attachments) if (kv.Key.Key == slotIndex) found.Add(kv.Value);
		}
	}

	public class Attachment {
		public readonly string Name;
		public Attachment(string name) { Name = name; }
	}

	public class AtlasPage {
		public string name;
		public object rendererObject;
	}

	public class AtlasRegion {
		public string name;
		public AtlasPage page;
	}

	public class RegionAttachment : Attachment {
		public object RendererObject;
		public float X, Y, Rotation, ScaleX = 1, ScaleY = 1, Width, Height;
		public readonly float[] Offset = new float[8];
		public RegionAttachment(string name) : base(name) { }

		// Corner positions (bottom-left, top-left, top-right, bottom-right) in bone space.
		public void UpdateOffset() {
			// Corners come from the full Width and Height. The runtime's version also offsets them
			// by the atlas region's stripped whitespace, and this stub has no fields for that.
			float hw = Width * ScaleX / 2, hh = Height * ScaleY / 2;
			double r = Rotation * Math.PI / 180;
			float cos = (float)Math.Cos(r), sin = (float)Math.Sin(r);
			float[] cx = { -hw, -hw, hw, hw }, cy = { -hh, hh, hh, -hh };
			for (int i = 0; i < 4; i++) {
				Offset[i * 2] = X + cx[i] * cos - cy[i] * sin;
				Offset[i * 2 + 1] = Y + cx[i] * sin + cy[i] * cos;
			}
		}
	}

	public class Skeleton {
		public readonly SkeletonData Data;
		public readonly ExposedList<Bone> Bones = new ExposedList<Bone>();
		public readonly ExposedList<Slot> Slots = new ExposedList<Slot>();
		public Skin Skin { get; private set; }
		public float R = 1, G = 1, B = 1, A = 1;
		public Bone RootBone { get { return Bones.Count == 0 ? null : Bones.Items[0]; } }

		public Skeleton(SkeletonData data) {
			Data = data ?? throw new ArgumentNullException(nameof(data));
			var made = new Dictionary<BoneData, Bone>();
			foreach (BoneData bd in data.Bones) {
				Bone parent = bd.Parent == null ? null : made[bd.Parent];
				var bone = new Bone(bd, parent);
				if (parent != null) parent.Children.Add(bone);
				made[bd] = bone;
				Bones.Add(bone);
			}
			foreach (SlotData sd in data.Slots) Slots.Add(new Slot(sd));
			SetSlotsToSetupPose();
		}

		/// <summary>
		/// Only attachments are reset. The runtime's version also restores the draw order and each
		/// slot's setup color.
		/// </summary>
		public void SetSlotsToSetupPose() {
			foreach (Slot slot in Slots)
				slot.attachment = string.IsNullOrEmpty(slot.Data.AttachmentName) ? null : GetAttachment(slot.Data.Index, slot.Data.AttachmentName);
		}

		public Attachment GetAttachment(int slotIndex, string name) {
			Attachment a = Skin == null ? null : Skin.GetAttachment(slotIndex, name);
			if (a == null && Data.DefaultSkin != null) a = Data.DefaultSkin.GetAttachment(slotIndex, name);
			return a;
		}

		public void SetSkin(string name) {
			Skin skin = Data.FindSkin(name);
			if (skin == null) throw new ArgumentException("Skin not found: " + name, nameof(name));
			SetSkin(skin);
		}

		// A new skin shows its own attachment in each slot that has a setup attachment name.
		public void SetSkin(Skin skin) {
			if (skin == Skin) return;
			Skin = skin;
			if (skin == null) return;
			// The Spine runtime runs this setup-name pass only when no skin was set before. When
			// one skin replaces another, it instead swaps the new skin's attachments in for those
			// the old skin supplied.
			foreach (Slot slot in Slots) {
				if (string.IsNullOrEmpty(slot.Data.AttachmentName)) continue;
				Attachment a = skin.GetAttachment(slot.Data.Index, slot.Data.AttachmentName);
				if (a != null) slot.attachment = a;
			}
		}

		public Slot FindSlot(string name) {
			foreach (Slot slot in Slots) if (slot.Data.Name == name) return slot;
			return null;
		}
	}
}
