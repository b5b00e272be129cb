// Stand-in for UnityEngine.Animator: keeps the state that Play set (no clips, no transitions).
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }
		public float normalizedTime { get; internal set; }
	}

	public class Animator : Behaviour
	{
		AnimatorStateInfo state;
		public float speed = 1f;
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		// FNV-1a over the UTF-16 name: stable across runs.
		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name ?? "") h = (h ^ c) * 16777619;
			return (int)h;
		}
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
			=> Play(StringToHash(stateName), layer, normalizedTime);
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			state.shortNameHash = stateNameHash;
			state.normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
		}
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => state;
	}
}
