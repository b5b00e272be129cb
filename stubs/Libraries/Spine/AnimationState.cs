// Stand-in for the Spine runtime's animations and AnimationState (tracks, timing, Start/End/Complete/Event callbacks).
using System;
using System.Collections.Generic;

namespace Spine {
	public class Animation {
		public readonly string Name;
		public readonly float Duration;
		// Keyed events, fired when a playing track passes their time.
		public readonly List<Event> Events = new List<Event>();
		public Animation(string name, float duration) { Name = name; Duration = duration; }
	}

	public class EventData {
		public readonly string Name;
		public EventData(string name) { Name = name; }
	}

	public class Event {
		public readonly EventData Data;
		public readonly float Time;
		public Event(float time, EventData data) { Time = time; Data = data; }
	}

	public class TrackEntry {
		public readonly Animation Animation;
		public bool Loop;
		public float Time, TimeScale = 1;
		internal bool stepped, completed;
		internal TrackEntry(Animation animation, bool loop) { Animation = animation; Loop = loop; }
	}

	public class AnimationState {
		public delegate void StartEndDelegate(AnimationState state, int trackIndex);
		public delegate void EventDelegate(AnimationState state, int trackIndex, Spine.Event e);
		public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

		public event StartEndDelegate Start, End;
		public event EventDelegate Event;
		public event CompleteDelegate Complete;
		public float TimeScale = 1;

		readonly SkeletonData data;
		readonly List<TrackEntry> tracks = new List<TrackEntry>();

		public AnimationState(SkeletonData data) { this.data = data ?? throw new ArgumentNullException(nameof(data)); }

		public TrackEntry GetCurrent(int trackIndex) {
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) {
			return SetAnimation(trackIndex, data.FindAnimation(animationName), loop);
		}

		// The entry it replaces is interrupted: End fires for it first.
		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop) {
			if (animation == null) throw new ArgumentNullException(nameof(animation));
			ClearTrack(trackIndex);
			var entry = new TrackEntry(animation, loop);
			while (tracks.Count <= trackIndex) tracks.Add(null);
			tracks[trackIndex] = entry;
			Start?.Invoke(this, trackIndex);
			return entry;
		}

		public void ClearTrack(int trackIndex) {
			if (GetCurrent(trackIndex) == null) return;
			tracks[trackIndex] = null;
			End?.Invoke(this, trackIndex);
		}

		// Advances every track. A non-looping entry that reaches its duration fires Complete, then End,
		// and leaves its track; a looping one fires Complete at each loop end (once only when its
		// duration is 0). A step of 0 (paused) changes nothing.
		public void Update(float delta) {
			for (int i = 0; i < tracks.Count; i++) {
				TrackEntry e = tracks[i];
				if (e == null) continue;
				float step = delta * TimeScale * e.TimeScale;
				if (step <= 0) continue;
				float last = e.Time, now = last + step, dur = e.Animation.Duration;
				float from = e.stepped ? last : -1;
				e.Time = now;
				e.stepped = true;
				if (!FireEvents(i, e, from, now)) continue;
				if (e.Loop) {
					int loops = dur > 0 ? (int)(now / dur) : 1;
					if (dur > 0 ? loops > (int)(last / dur) : !e.completed) {
						e.completed = true;
						Complete?.Invoke(this, i, loops);
					}
				} else if (now >= dur) {
					Complete?.Invoke(this, i, 1);
					if (GetCurrent(i) == e) ClearTrack(i);
				}
			}
		}

		// Fires the events keyed in (from, now]; false when a handler replaced the entry.
		bool FireEvents(int track, TrackEntry e, float from, float now) {
			List<Spine.Event> keyed = e.Animation.Events;
			if (keyed.Count == 0) return true;
			float dur = e.Animation.Duration;
			bool wraps = e.Loop && dur > 0;
			int k0 = wraps ? (int)(Math.Max(from, 0) / dur) : 0, k1 = wraps ? (int)(now / dur) : 0;
			for (int k = k0; k <= k1; k++) {
				foreach (Spine.Event ev in keyed.ToArray()) {
					float t = ev.Time + k * dur;
					if (t <= from || t > now) continue;
					Event?.Invoke(this, track, ev);
					if (GetCurrent(track) != e) return false;
				}
			}
			return true;
		}
	}
}
