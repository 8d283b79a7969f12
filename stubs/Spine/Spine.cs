// Stand-in for the Spine runtime, in the namespaces the game's scripts use. A skeleton asset is a blank
// placeholder: every animation and skin asked for exists, each animation lasts its set duration (1 s
// unless the scene says otherwise), and the scene data says which animation fires which named event
// at which time. AnimationState fires Event and Complete in time with the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using Spine.Asset_Types;
using UnityEngine;

namespace Spine
{
    public class EventData
    {
        public string Name { get; }
        public EventData(string name) { Name = name; }
    }
    public class Event
    {
        public EventData Data { get; }
        public float Time { get; }
        public Event(EventData data, float time) { Data = data; Time = time; }
    }
    public class Skin
    {
        public string Name { get; }
        public Skin(string name) { Name = name; }
    }
    public class Animation
    {
        public string Name { get; }
        public float Duration { get; }
        public Animation(string name, float duration) { Name = name; Duration = duration; }
    }

    public class SkeletonData
    {
        internal readonly SkeletonDataAsset asset;
        public SkeletonData(SkeletonDataAsset asset) { this.asset = asset; }
        /// <summary>
        /// Any non-null name gives a skin here, where Spine returns null for a skin the skeleton
        /// data lacks.
        /// </summary>
        public Skin FindSkin(string skinName) => skinName == null ? null : new Skin(skinName);
        /// <summary>
        /// Never null in this stub; Spine returns null for an animation the skeleton data does not
        /// have.
        /// </summary>
        public Animation FindAnimation(string name) => new Animation(name, asset.DurationOf(name));
    }

    public class Skeleton
    {
        public SkeletonData data { get; }
        public SkeletonData Data => data;
        public Skin Skin { get; private set; }
        public Skeleton(SkeletonData data) { this.data = data; }
        public void SetSkin(string skinName) => Skin = data.FindSkin(skinName);
        /// <summary>
        /// Does nothing here; in Spine it resets bones and slots to the setup pose.
        /// </summary>
        public void SetToSetupPose() { }
    }

    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        public bool Loop { get; internal set; }
        public float timeScale { get; set; } = 1f;
        public float TimeScale { get => timeScale; set => timeScale = value; }
        public float Delay { get; internal set; }
        public float TrackTime { get; internal set; }
        public event AnimationState.TrackEntryDelegate Complete;
        public event AnimationState.TrackEntryEventDelegate Event;
        internal void FireComplete() => Complete?.Invoke(this);
        internal void FireEvent(Event e) => Event?.Invoke(this, e);
    }

    /// <summary>
    /// Only Event and Complete exist here; Spine's AnimationState also raises Start, Interrupt, End
    /// and Dispose, and mixes from one animation to the next.
    /// </summary>
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);
        /// <summary>A public field, as the game compares it with null.</summary>
        public TrackEntryEventDelegate Event;
        public TrackEntryDelegate Complete;
        public float TimeScale { get; set; } = 1f;
        readonly SkeletonData data;
        readonly Dictionary<int, TrackEntry> current = new Dictionary<int, TrackEntry>();
        readonly Dictionary<int, List<TrackEntry>> queued = new Dictionary<int, List<TrackEntry>>();

        public AnimationState(SkeletonData data) { this.data = data; }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var e = new TrackEntry { Animation = data.FindAnimation(animationName), Loop = loop };
            current[trackIndex] = e;
            queued[trackIndex] = new List<TrackEntry>();
            return e;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            if (!current.ContainsKey(trackIndex)) return SetAnimation(trackIndex, animationName, loop);
            var q = queued[trackIndex];
            var prev = q.Count > 0 ? q[q.Count - 1] : current[trackIndex];
            // For a delay of 0 or less Spine also subtracts the mix duration; with no mixing here
            // the delay is the previous duration plus delay.
            var e = new TrackEntry { Animation = data.FindAnimation(animationName), Loop = loop, Delay = delay <= 0 ? prev.Animation.Duration + delay : delay };
            q.Add(e);
            return e;
        }

        /// <summary>
        /// Removes the entries silently here, where Spine also raises End for them.
        /// </summary>
        public void ClearTrack(int trackIndex) { current.Remove(trackIndex); queued.Remove(trackIndex); }
        public void ClearTracks() { current.Clear(); queued.Clear(); }

        public void Update(float delta)
        {
            foreach (var track in current.Keys.ToList())
            {
                if (!current.TryGetValue(track, out var e)) continue;
                float dt = delta * TimeScale * e.timeScale;
                float before = e.TrackTime, after = before + dt;
                float dur = Math.Max(0.0001f, e.Animation.Duration);
                foreach (var key in data.asset.EventsOf(e.Animation.Name))
                {
                    for (float baseT = e.Loop ? (float)Math.Floor(before / dur) * dur : 0; baseT <= after; baseT += dur)
                    {
                        float at = baseT + key.time;
                        if (at > before && at <= after) FireEvent(e, new Event(new EventData(key.name), key.time));
                        if (!e.Loop) break;
                    }
                    if (current.TryGetValue(track, out var now) && now != e) break;
                }
                if (!current.TryGetValue(track, out var still) || still != e) continue;
                e.TrackTime = after;
                int loopsBefore = (int)(before / dur), loopsAfter = (int)(after / dur);
                if (e.Loop ? loopsAfter > loopsBefore : before < dur && after >= dur)
                {
                    e.FireComplete();
                    Complete?.Invoke(e);
                }
                if (!current.TryGetValue(track, out still) || still != e) continue;
                var q = queued[track];
                if (q.Count > 0 && e.TrackTime >= q[0].Delay)
                {
                    var next = q[0];
                    q.RemoveAt(0);
                    current[track] = next;
                }
            }
        }

        void FireEvent(TrackEntry e, Event ev)
        {
            e.FireEvent(ev);
            Event?.Invoke(e, ev);
        }
    }
}

namespace Spine.Asset_Types
{
    public class SkeletonDataAsset : ScriptableObject
    {
        /// <summary>Animation durations in seconds; an animation not listed lasts DefaultDuration.</summary>
        public Dictionary<string, float> Durations = new Dictionary<string, float>();
        public float DefaultDuration = 1f;
        /// <summary>Which animation fires which named event, and when.</summary>
        public List<(string animation, string name, float time)> Events = new List<(string, string, float)>();
        SkeletonData data;
        internal float DurationOf(string animation) => animation != null && Durations.TryGetValue(animation, out var d) ? d : DefaultDuration;
        internal IEnumerable<(string name, float time)> EventsOf(string animation) => Events.Where(e => e.animation == animation).Select(e => (e.name, e.time)).ToList();
        public SkeletonData GetSkeletonData(bool quiet) => data ?? (data = new SkeletonData(this));
    }
}

namespace Spine.Unity
{
    public class SpineAttributeBase : PropertyAttribute { }
}

namespace Spine.Modules
{
    public interface ISkeletonComponent { }
}

namespace Spine.Components
{
    public class SpineAnimation : Spine.Unity.SpineAttributeBase
    {
        public SpineAnimation(string startsWith = "", string dataField = "") { }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        [NonSerialized] public Skeleton skeleton;
        public Skeleton Skeleton { get { if (skeleton == null) Initialize(false); return skeleton; } }
        public virtual void ClearState() { }
        public virtual void Initialize(bool overwrite)
        {
            if (skeleton != null && !overwrite) return;
            if (skeletonDataAsset == null) throw new ArgumentException("Missing SkeletonData asset.");
            skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
            if (!string.IsNullOrEmpty(initialSkinName)) skeleton.SetSkin(initialSkinName);
        }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        public bool loop;
        public bool clearStateOnDisable;
        public string AnimationName;
        [NonSerialized] AnimationState state;
        public AnimationState AnimationState { get { if (state == null) Initialize(false); return state; } }
        public override void Initialize(bool overwrite)
        {
            if (state != null && skeleton != null && !overwrite) return;
            base.Initialize(overwrite || skeleton == null);
            state = new AnimationState(skeleton.data);
            if (!string.IsNullOrEmpty(AnimationName)) state.SetAnimation(0, AnimationName, loop);
        }
        public override void ClearState() => state?.ClearTracks();
        void OnDisable() { if (clearStateOnDisable) ClearState(); }
        /// <summary>
        /// Only advances the state; Spine's SkeletonAnimation also applies the state to the
        /// skeleton.
        /// </summary>
        void Update() { if (skeletonDataAsset != null) AnimationState.Update(Time.deltaTime); }
    }
}

namespace Spine.Modules.SkeletonGraphic
{
    public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public float timeScale = 1f;
        [NonSerialized] Skeleton skeleton;
        [NonSerialized] AnimationState state;
        public Skeleton Skeleton { get { if (skeleton == null) Initialize(false); return skeleton; } }
        public AnimationState AnimationState { get { if (state == null) Initialize(false); return state; } }
        public void Initialize(bool overwrite)
        {
            if (state != null && !overwrite) return;
            if (skeletonDataAsset == null) throw new ArgumentException("Missing SkeletonData asset.");
            skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
            if (!string.IsNullOrEmpty(initialSkinName)) skeleton.SetSkin(initialSkinName);
            state = new AnimationState(skeleton.data);
        }
        void Update() { if (skeletonDataAsset != null) AnimationState.Update(Time.deltaTime * timeScale); }
    }
}
