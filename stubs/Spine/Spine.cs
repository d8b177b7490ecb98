// Stand-in for the Spine animation runtime (Spine, Spine.Unity, Spine.Unity.Modules): not the runtime, just enough
// for the scripts to run. Nothing is drawn; an animation set without looping completes at the next frame unless
// another one replaced it on that track meanwhile.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
	public class Animation
	{
		public string name;

		public Animation(string name)
		{
			this.name = name;
		}
	}

	public class TrackEntry
	{
		public Animation animation;
		public int trackIndex;
		public bool loop;
	}

	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);

		public event TrackEntryDelegate Complete;

		readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

		// The entry now on the track, or null.
		public TrackEntry GetCurrent(int trackIndex)
		{
			TrackEntry entry;
			tracks.TryGetValue(trackIndex, out entry);
			return entry;
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			TrackEntry entry = new TrackEntry { animation = new Animation(animationName), trackIndex = trackIndex, loop = loop };
			tracks[trackIndex] = entry;
			if (!loop)
			{
				EngineHost.Later(() =>
				{
					if (GetCurrent(trackIndex) == entry && Complete != null)
					{
						Complete(entry);
					}
				});
			}
			return entry;
		}
	}
}

namespace Spine.Unity
{
	public class SkeletonGraphic : MonoBehaviour
	{
		Spine.AnimationState state;

		public Spine.AnimationState AnimationState
		{
			get
			{
				if (state == null)
				{
					state = new Spine.AnimationState();
				}
				return state;
			}
		}
	}

	// Each object gets its own state when it wakes (a copy made by Instantiate does not share it).
	public class SkeletonAnimation : MonoBehaviour
	{
		public Spine.AnimationState state;

		void Awake()
		{
			state = new Spine.AnimationState();
		}
	}

	// Keeps the constraints (SkeletonUtilityConstraint, in the game's code) registered on it.
	public class SkeletonUtility : MonoBehaviour
	{
		public List<MonoBehaviour> constraints = new List<MonoBehaviour>();

		public void RegisterConstraint(MonoBehaviour constraint)
		{
			constraints.Add(constraint);
		}

		public void UnregisterConstraint(MonoBehaviour constraint)
		{
			constraints.Remove(constraint);
		}
	}

	public class SkeletonUtilityBone : MonoBehaviour
	{
	}
}

// Only imported by the scripts.
namespace Spine.Unity.Modules
{
	internal class ModulesImport
	{
	}
}
