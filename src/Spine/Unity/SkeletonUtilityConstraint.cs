/*
 * Base for constraints on a skeleton utility bone: enabling registers it with the nearest
 * SkeletonUtility, disabling unregisters it, and subclasses implement DoUpdate.
 */
using UnityEngine;

namespace Spine.Unity {
	[RequireComponent(typeof(SkeletonUtilityBone))]
	[ExecuteInEditMode]
	public abstract class SkeletonUtilityConstraint : MonoBehaviour {

		protected SkeletonUtilityBone utilBone;
		protected SkeletonUtility skeletonUtility;

		public abstract void DoUpdate ();
		protected virtual void OnEnable () {
			utilBone = GetComponent<SkeletonUtilityBone>();
			// GetComponentInParent checks this object before its ancestors.
			skeletonUtility = transform.GetComponentInParent<SkeletonUtility>();
			skeletonUtility.RegisterConstraint(this);
		}
		protected virtual void OnDisable () {
			skeletonUtility.UnregisterConstraint(this);
		}
	}

}
