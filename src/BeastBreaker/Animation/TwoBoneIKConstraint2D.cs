/*
 * A 2D two-bone IK rig constraint. The binder binds the root, mid and tip bones plus a read-only
 * target. Each frame with positive weight, the job bends the mid joint so the root-to-tip distance
 * matches the distance to the target, capped at the chain's reach. It then swings the root so the
 * bent tip points at the target and turns the tip toward the target's rotation, each blended by
 * the constraint weight.
 */
using System;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;

namespace BeastBreaker.Animation
{
	public struct TwoBoneIKConstraint2DJob : IWeightedAnimationJob
	{
		public FloatProperty jobWeight { get; set; }

		public ReadWriteTransformHandle root;
		public ReadWriteTransformHandle mid;
		public ReadWriteTransformHandle tip;
		public ReadOnlyTransformHandle target;

		public BoolProperty flip;

		public void ProcessRootMotion(AnimationStream stream)
		{
		}

		public void ProcessAnimation(AnimationStream stream)
		{
			var w = jobWeight.Get(stream);

			if (w > 0f)
			{
				var rootPosition = root.GetPosition(stream);
				var midPosition = mid.GetPosition(stream);
				var tipPosition = tip.GetPosition(stream);
				var targetPosition = target.GetPosition(stream);

				var rootRotation = root.GetRotation(stream);
				var midRotation = mid.GetRotation(stream);
				var tipRotation = tip.GetRotation(stream);
				var targetRotation = target.GetRotation(stream);

				var rootJointVector = midPosition - rootPosition;
				var jointTipVector = tipPosition - midPosition;
				var rootTipVector = tipPosition - rootPosition;
				var rootTargetVector = targetPosition - rootPosition;

				// Total chain length; dt caps the target distance at it, so a target out of reach
				// gives a fully straight chain aimed at it.
				var d = rootJointVector.magnitude + jointTipVector.magnitude;
				var l = rootTipVector.magnitude;
				var dt = Mathf.Min(rootTargetVector.magnitude, d);

				// aR is the current interior angle at the mid joint, aT the angle that would put
				// the tip dt from the root. Two bones of length 1 held straight (l = 2, aR = 180
				// degrees) with the target at distance 1 give aT = 60 degrees, so the joint turns
				// 120 degrees.
				var aR = TriangleAngle(rootJointVector, jointTipVector, l);
				var aT = TriangleAngle(rootJointVector, jointTipVector, dt);

				// Rotate the joint towards the target
				var axis = flip.Get(stream) ? Vector3.back : Vector3.forward;
				// flip reverses the rotation axis, choosing which side the joint bends toward.
				var midRot = Quaternion.AngleAxis((aR - aT) * Mathf.Rad2Deg, axis);
				mid.SetRotation(stream, midRot * midRotation);

				// The tip is read after the full, unweighted bend, so the root alignment below
				// aims the fully bent chain; the next write then replaces the mid's rotation with
				// the weighted bend.
				var tipPositionNew = tip.GetPosition(stream); // static
				
				mid.SetRotation(stream, Quaternion.Slerp(midRotation, midRot * midRotation, w)); // w/ weight
				
				// Rotate the root so that the tip blends towards the target
				rootTipVector = tipPositionNew - rootPosition;
				// Turns the root so the root-to-bent-tip direction lines up with the
				// root-to-target direction; with w below 1 only part of the turn is applied.
				var rootRot = Quaternion.FromToRotation(rootTipVector, rootTargetVector);
				root.SetRotation(stream, Quaternion.Slerp(rootRotation, rootRot * rootRotation, w));
				
				// The tip copies the target's rotation, blended by weight; its position comes only
				// from the turns of the root and mid.
				tip.SetRotation(stream, Quaternion.Slerp(tipRotation, targetRotation, w));
			}
		}

		/// <summary>
		/// Law of cosines giving the interior angle between the two bones when the root-to-tip side
		/// has length l; the clamp keeps Acos in range when l is longer than the bones can span.
		/// </summary>
		private float TriangleAngle(Vector3 v1, Vector3 v2, float l)
		{
			var d1 = v1.magnitude;
			var d2 = v2.magnitude;

			return Mathf.Acos(Mathf.Clamp((d1 * d1 + d2 * d2 - l * l) / (d1 * d2) / 2f, -1f, 1f));
		}
	}

	[Serializable]
	public struct TwoBoneIKConstraint2DJobData : IAnimationJobData
	{
		public Transform root;
		public Transform mid;
		public Transform tip;
		public Transform target;

		[SyncSceneToStream]
		public bool flip;

		public bool IsValid()
		{
			// All four transforms are required, because the job reads every handle without
			// checking it.
			return root != null && mid != null && tip != null && target != null;
		}

		public void SetDefaultValues()
		{
			root = mid = tip = target = null;
			flip = false;
		}
	}

	public class TwoBoneIKConstraint2DJobBinder : AnimationJobBinder<TwoBoneIKConstraint2DJob, TwoBoneIKConstraint2DJobData>
	{
		public override TwoBoneIKConstraint2DJob Create(Animator animator, ref TwoBoneIKConstraint2DJobData data, Component component)
		{
			return new TwoBoneIKConstraint2DJob
			{
				root = ReadWriteTransformHandle.Bind(animator, data.root),
				mid = ReadWriteTransformHandle.Bind(animator, data.mid),
				tip = ReadWriteTransformHandle.Bind(animator, data.tip),
				target = ReadOnlyTransformHandle.Bind(animator, data.target),
				flip = BoolProperty.Bind(animator, component, PropertyUtils.ConstructConstraintDataPropertyName(nameof(data.flip)))
			};
		}

		public override void Destroy(TwoBoneIKConstraint2DJob job)
		{
		}
	}
	
	public class TwoBoneIKConstraint2D : RigConstraint<TwoBoneIKConstraint2DJob, TwoBoneIKConstraint2DJobData, TwoBoneIKConstraint2DJobBinder>
	{
	}
}
