/*
 * A rig constraint that mirrors up to three transforms by rewriting their local scale. The binder
 * binds whichever transforms are set, plus two flags copied from the scene. Each frame with
 * positive weight, every valid handle gets an X and Y scale of -1 or 1 from the flags and keeps
 * its own Z scale.
 */
using System;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;

namespace BeastBreaker.Animation
{
	public struct FlipConstraintJob : IWeightedAnimationJob
	{
		public FloatProperty jobWeight { get; set; }

		/// <summary>
		/// Any of these may be unset; the job checks each handle before writing, matching IsValid,
		/// which needs only one.
		/// </summary>
		public ReadWriteTransformHandle transformOne;
		public ReadWriteTransformHandle transformTwo;
		public ReadWriteTransformHandle transformThree;

		public BoolProperty flipHorizontally;
		public BoolProperty flipVertically;

		public void ProcessRootMotion(AnimationStream stream)
		{
		}

		public void ProcessAnimation(AnimationStream stream)
		{
			var w = jobWeight.Get(stream);

			// The weight is never blended in, so the flip is all-or-nothing.
			if (w > 0f)
			{
				if (transformOne.IsValid(stream))
				{
					// X and Y are replaced, not multiplied: a local scale of (2, 3, 5) with only
					// flipHorizontally set becomes (-1, 1, 5).
					var scale = transformOne.GetLocalScale(stream);
					var horizontalDirection = flipHorizontally.Get(stream) ? -1f : 1f;
					var verticalDirection = flipVertically.Get(stream) ? -1f : 1f;
					var z = scale.z;

					transformOne.SetLocalScale(stream, new Vector3(horizontalDirection, verticalDirection, z));
				}

				if (transformTwo.IsValid(stream))
				{
					var scale = transformTwo.GetLocalScale(stream);
					var horizontalDirection = flipHorizontally.Get(stream) ? -1f : 1f;
					var verticalDirection = flipVertically.Get(stream) ? -1f : 1f;
					var z = scale.z;

					transformTwo.SetLocalScale(stream, new Vector3(horizontalDirection, verticalDirection, z));
				}

				if (transformThree.IsValid(stream))
				{
					var scale = transformThree.GetLocalScale(stream);
					var horizontalDirection = flipHorizontally.Get(stream) ? -1f : 1f;
					var verticalDirection = flipVertically.Get(stream) ? -1f : 1f;
					var z = scale.z;

					transformThree.SetLocalScale(stream, new Vector3(horizontalDirection, verticalDirection, z));
				}
			}
		}

		/// <summary>
		/// Law of cosines: the angle, in radians, between sides of lengths |v1| and |v2| when the
		/// third side has length l. The clamp keeps Acos in range when the lengths cannot form a
		/// triangle; for 1, 1 and l = 1 it returns pi/3 (60 degrees).
		/// </summary>
		private float TriangleAngle(Vector3 v1, Vector3 v2, float l)
		{
			var d1 = v1.magnitude;
			var d2 = v2.magnitude;

			return Mathf.Acos(Mathf.Clamp((d1 * d1 + d2 * d2 - l * l) / (d1 * d2) / 2f, -1f, 1f));
		}
	}

	[Serializable]
	public struct FlipConstraintJobData : IAnimationJobData
	{
		public Transform transformOne;
		public Transform transformTwo;
		public Transform transformThree;

		/// <summary>
		/// Copied from the scene into the stream, so the flip can be toggled or animated while
		/// running.
		/// </summary>
		[SyncSceneToStream]
		public bool flipHorizontally;

		[SyncSceneToStream]
		public bool flipVertically;

		public bool IsValid()
		{
			// At least one transform is enough; the job skips the unset ones.
			return transformOne != null || transformTwo != null || transformThree != null;
		}

		public void SetDefaultValues()
		{
			transformOne = null;
			transformTwo = null;
			transformThree = null;

			flipHorizontally = false;
			flipVertically = false;
		}
	}

	public class FlipConstraintJobBinder : AnimationJobBinder<FlipConstraintJob, FlipConstraintJobData>
	{
		/// <summary>
		/// Binds all three slots whether set or not; the job's per-handle IsValid checks decide
		/// which are written.
		/// </summary>
		public override FlipConstraintJob Create(Animator animator, ref FlipConstraintJobData data, Component component)
		{
			return new FlipConstraintJob
			{
				transformOne = ReadWriteTransformHandle.Bind(animator, data.transformOne),
				transformTwo = ReadWriteTransformHandle.Bind(animator, data.transformTwo),
				transformThree = ReadWriteTransformHandle.Bind(animator, data.transformThree),

				flipHorizontally = BoolProperty.Bind(animator, component, PropertyUtils.ConstructConstraintDataPropertyName(nameof(data.flipHorizontally))),
				flipVertically = BoolProperty.Bind(animator, component, PropertyUtils.ConstructConstraintDataPropertyName(nameof(data.flipVertically)))
			};
		}

		public override void Destroy(FlipConstraintJob job)
		{
		}
	}
	
	public class FlipConstraint : RigConstraint<FlipConstraintJob, FlipConstraintJobData, FlipConstraintJobBinder>
	{
	}
}
