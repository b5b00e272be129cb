// Stand-in for the Spine-Unity components and assets (SkeletonDataAsset, SkeletonRenderer, SkeletonAnimation, SkeletonUtility); no mesh is built.
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity {
	public class AtlasAsset : UnityEngine.Object {
		public TextAsset atlasFile;
		public Material[] materials = new Material[0];

		// Drops the loaded atlas; nothing is loaded from atlas files here.
		public void Reset() { }
	}

	public class SkeletonDataAsset : UnityEngine.Object {
		public AtlasAsset[] atlasAssets = new AtlasAsset[0];
		SkeletonData skeletonData;

		// Skeleton files are not read: the data is empty but for what every exported skeleton has,
		// a "root" bone (with the chain of bones the players' sprites look up by path) and a "default" skin, one slot showing a region of one atlas page (a blank material
		// and texture), and empty animations for callers that set up on the first or play them by position.
		// Animations looked up by name come back empty (duration 0).
		public SkeletonData GetSkeletonData(bool quiet) {
			if (skeletonData == null) {
				skeletonData = new SkeletonData { Name = name };
				skeletonData.Bones.Add(new BoneData("root", null));
				foreach (string bone in new[] { "Move", "Rot", "hip", "spine", "head" })
					skeletonData.Bones.Add(new BoneData(bone, skeletonData.Bones.Items[skeletonData.Bones.Count - 1]));
				skeletonData.DefaultSkin = new Skin("default");
				skeletonData.Skins.Add(skeletonData.DefaultSkin);
				skeletonData.Slots.Add(new SlotData(0, "slot") { AttachmentName = "region" });
				var page = new AtlasPage { name = name, rendererObject = new Material((Shader)null) { name = name, mainTexture = new Texture2D(2, 2) { name = name } } };
				skeletonData.DefaultSkin.SetAttachment(0, "region", new RegionAttachment("region") { RendererObject = new AtlasRegion { name = "region", page = page } });
				for (int i = 0; i < 24; i++) skeletonData.Animations.Add(new Animation("animation_" + i.ToString("D2"), 0));
			}
			return skeletonData;
		}

		public void Reset() { skeletonData = null; }
	}

	public class SkeletonRenderer : MonoBehaviour {
		public SkeletonDataAsset skeletonDataAsset;
		public string initialSkinName;
		public bool valid;
		public Skeleton skeleton;
		public Dictionary<Material, Material> CustomMaterialOverride = new Dictionary<Material, Material>();

		public Skeleton Skeleton { get { Initialize(false); return skeleton; } }

		public virtual void Awake() {
			// The renderer needs a MeshRenderer beside it, as its RequireComponent does in Unity.
			if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>();
			// Run-time state is not serialized in Unity: a copy made by Instantiate starts afresh.
			valid = false;
			CustomMaterialOverride = new Dictionary<Material, Material>();
			Initialize(false);
		}

		public virtual void Initialize(bool overwrite) {
			if (valid && !overwrite) return;
			valid = false;
			skeleton = null;
			if (skeletonDataAsset == null) return;
			SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
			if (data == null) return;
			skeleton = new Skeleton(data);
			skeleton.SetSkin(string.IsNullOrEmpty(initialSkinName) ? data.DefaultSkin : data.FindSkin(initialSkinName) ?? data.DefaultSkin);
			valid = true;
		}

		// Unity calls this to rebuild the mesh; nothing is drawn here.
		public virtual void LateUpdate() { }
	}

	public class SkeletonAnimation : SkeletonRenderer {
		public AnimationState state;
		public bool loop;
		public float timeScale = 1;
		string _animationName;

		// Reads the animation playing on track 0; setting a name plays it there (an empty name
		// clears the track). Setting the name already playing changes nothing.
		public string AnimationName {
			get {
				if (!valid || state == null) return _animationName;
				TrackEntry entry = state.GetCurrent(0);
				return entry == null ? null : entry.Animation.Name;
			}
			set {
				string current = AnimationName;
				_animationName = value;
				if (!valid || state == null || current == value) return;
				if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
				else state.SetAnimation(0, value, loop);
			}
		}

		public override void Initialize(bool overwrite) {
			if (valid && !overwrite) return;
			base.Initialize(overwrite);
			state = null;
			if (!valid) return;
			state = new AnimationState(skeleton.Data);
			if (!string.IsNullOrEmpty(_animationName)) {
				state.SetAnimation(0, _animationName, loop);
				Update(0);
			}
		}

		public virtual void Update() { Update(Time.deltaTime); }

		public virtual void Update(float deltaTime) {
			if (!valid || state == null) return;
			state.Update(deltaTime * timeScale);
		}
	}

	public class SkeletonUtility : MonoBehaviour {
		public SkeletonRenderer skeletonRenderer;
		public Transform boneRoot;

		public Transform GetBoneRoot() {
			if (boneRoot != null) return boneRoot;
			var go = new GameObject("SkeletonUtility-Root");
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			boneRoot = go.transform;
			return boneRoot;
		}

		public GameObject SpawnRoot(SkeletonUtilityBone.Mode mode, bool pos, bool rot, bool sca) {
			return Spawn(RootBone(), GetBoneRoot(), mode, pos, rot, sca, false);
		}

		public GameObject SpawnHierarchy(SkeletonUtilityBone.Mode mode, bool pos, bool rot, bool sca) {
			return Spawn(RootBone(), GetBoneRoot(), mode, pos, rot, sca, true);
		}

		Bone RootBone() {
			if (skeletonRenderer == null) skeletonRenderer = GetComponent<SkeletonRenderer>();
			Skeleton sk = skeletonRenderer == null ? null : skeletonRenderer.Skeleton;
			return sk == null ? null : sk.RootBone;
		}

		// One GameObject per bone, named after it, placed at the bone's local pose.
		GameObject Spawn(Bone bone, Transform parent, SkeletonUtilityBone.Mode mode, bool pos, bool rot, bool sca, bool children) {
			if (bone == null) return null;
			var go = new GameObject(bone.Data.Name);
			go.transform.parent = parent;
			SkeletonUtilityBone b = go.AddComponent<SkeletonUtilityBone>();
			b.skeletonUtility = this; b.bone = bone; b.boneName = bone.Data.Name;
			b.mode = mode; b.position = pos; b.rotation = rot; b.scale = sca;
			go.transform.localPosition = new Vector3(bone.X, bone.Y, 0);
			go.transform.localRotation = Quaternion.Euler(0, 0, bone.Rotation);
			go.transform.localScale = new Vector3(bone.ScaleX, bone.ScaleY, 1);
			if (children) foreach (Bone child in bone.Children) Spawn(child, go.transform, mode, pos, rot, sca, true);
			return go;
		}
	}

	public class SkeletonUtilityBone : MonoBehaviour {
		public enum Mode { Follow, Override }
		public string boneName;
		public Mode mode;
		public bool position, rotation, scale;
		public Bone bone;
		public SkeletonUtility skeletonUtility;
	}
}
