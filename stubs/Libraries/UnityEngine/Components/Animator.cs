// Stand-in for UnityEngine.Animator: keeps the state that Play set; the controllers are art that is not here, so a state's clip ends at once
// and the exit transition the start names (Transitions) is taken on the next frame.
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
		// Set by the start: state name -> the state its exit transition leads to.
		public static System.Collections.Generic.Dictionary<string, string> Transitions = new System.Collections.Generic.Dictionary<string, string>();

		AnimatorStateInfo state;
		string next;
		int playFrame;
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
		{
			Play(StringToHash(stateName), layer, normalizedTime);
			Transitions.TryGetValue(stateName, out next);
		}
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			state.shortNameHash = stateNameHash;
			state.normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
			next = null;
			playFrame = Time.frameCount;
		}
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (next != null && Time.frameCount > playFrame) Play(next);
			return state;
		}
	}
}
