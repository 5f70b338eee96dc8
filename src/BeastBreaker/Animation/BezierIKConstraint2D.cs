/*
 * A 2D rig constraint that lays a bone chain along a cubic Bezier curve defined by four
 * transforms. The binder walks from the tip's parent up to the root, storing up to eight
 * in-between bones, and binds them with the root, the tip and the anchor and handle transforms.
 * Each frame with positive weight, the job moves and turns the root and the tip onto the end
 * anchors when their flags allow. It spreads the in-between bones along the curve at even steps
 * and turns every bone to face along the curve, all blended by the constraint weight.
 */
using System;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;

namespace BeastBreaker.Animation
{
	public struct BezierIKConstraint2DJob : IWeightedAnimationJob
	{
		public FloatProperty jobWeight { get; set; }

		public ReadWriteTransformHandle root;
		/// <summary>
		/// The job reads only the positions of rootAnchor, rootHandle, tipHandle and tipAnchor, in
		/// that order, as the curve's four control points.
		/// </summary>
		public ReadOnlyTransformHandle rootAnchor;
		public ReadOnlyTransformHandle rootHandle;
		public BoolProperty translateRoot;
		public BoolProperty rotateRoot;

		public ReadWriteTransformHandle tip;
		public ReadOnlyTransformHandle tipAnchor;
		public ReadOnlyTransformHandle tipHandle;
		public BoolProperty translateTip;
		public BoolProperty rotateTip;

		/// <summary>
		/// The binder fills these from the tip upward, so mid1 is the tip's parent; slots beyond
		/// the chain length are given no transform.
		/// </summary>
		public ReadWriteTransformHandle mid1;
		public ReadWriteTransformHandle mid2;
		public ReadWriteTransformHandle mid3;
		public ReadWriteTransformHandle mid4;
		public ReadWriteTransformHandle mid5;
		public ReadWriteTransformHandle mid6;
		public ReadWriteTransformHandle mid7;
		public ReadWriteTransformHandle mid8;

		public void ProcessRootMotion(AnimationStream stream)
		{
		}

		public void ProcessAnimation(AnimationStream stream)
		{
			var w = jobWeight.Get(stream);

			if (w > 0f)
			{
				// Checks from the top slot down, so the highest valid slot sets the count; the
				// binder fills slots contiguously from mid1.
				var intermediateCount = 0;
				if (mid8.IsValid(stream)) intermediateCount = 8;
				else if (mid7.IsValid(stream)) intermediateCount = 7;
				else if (mid6.IsValid(stream)) intermediateCount = 6;
				else if (mid5.IsValid(stream)) intermediateCount = 5;
				else if (mid4.IsValid(stream)) intermediateCount = 4;
				else if (mid3.IsValid(stream)) intermediateCount = 3;
				else if (mid2.IsValid(stream)) intermediateCount = 2;
				else if (mid1.IsValid(stream)) intermediateCount = 1;

				var rA = rootAnchor.GetPosition(stream);
				var rH = rootHandle.GetPosition(stream);
				var tH = tipHandle.GetPosition(stream);
				var tA = tipAnchor.GetPosition(stream);

				if (translateRoot.Get(stream))
				{
					root.SetPosition(stream, Vector3.Lerp(root.GetPosition(stream), rA, w));
				}

				if (rotateRoot.Get(stream))
				{
					// The root faces along the curve's start tangent, from the first anchor to its
					// handle; atan2 gives the angle in the XY plane, applied about Z.
					var delta = rH - rA;
					var angle = (float) Math.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
					root.SetRotation(stream, Quaternion.Slerp(root.GetRotation(stream), Quaternion.Euler(0f, 0f, angle), w));
				}

				// Runs from the bone nearest the root toward the tip, after the root itself, so
				// each bone is written after its parent.
				for (var i = intermediateCount; i >= 1; i--)
				{
					ReadWriteTransformHandle mid;
					if (i == 1) mid = mid1;
					else if (i == 2) mid = mid2;
					else if (i == 3) mid = mid3;
					else if (i == 4) mid = mid4;
					else if (i == 5) mid = mid5;
					else if (i == 6) mid = mid6;
					else if (i == 7) mid = mid7;
					else mid = mid8;
					
					// Curve parameter t, evenly spaced and never reaching either end: with three
					// mids, i = 3, 2, 1 gives 0.25, 0.5, 0.75, so mid3, nearest the root, sits a
					// quarter of the way along.
					var wA = (float) (intermediateCount + 1 - i) / (intermediateCount + 1);
					var wH = 1f - wA;

					// Position
					{
						// Cubic Bezier in Bernstein form with t = wA; at t = 0.5 the four weights
						// are 1/8, 3/8, 3/8 and 1/8.
						var position = rA * (wH * wH * wH) + rH * (3f * wA * wH * wH) + tH * (3f * wA * wA * wH) + tA * (wA * wA * wA);

						mid.SetPosition(stream, Vector3.Lerp(mid.GetPosition(stream), position, w));
					}

					// Rotation
					{
						// Derivative of the same curve at t, i.e. the tangent; only its direction
						// matters to atan2, so its length has no effect.
						var delta = (rH - rA) * (3f * wH * wH) + (tH - rH) * (6f * wA * wH) + (tA - tH) * (3f * wA * wA);
						var angle = (float) Math.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;

						mid.SetRotation(stream, Quaternion.Slerp(mid.GetRotation(stream), Quaternion.Euler(0f, 0f, angle), w));
					}
				}

				if (translateTip.Get(stream))
				{
					tip.SetPosition(stream, Vector3.Lerp(tip.GetPosition(stream), tA, w));
				}

				if (rotateTip.Get(stream))
				{
					// The tip faces along the end tangent, from the tip handle to the tip anchor.
					var delta = tA - tH;
					var angle = (float) Math.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
					tip.SetRotation(stream, Quaternion.Slerp(tip.GetRotation(stream), Quaternion.Euler(0f, 0f, angle), w));
				}
			}
		}
	}

	[Serializable]
	public struct BezierIKConstraint2DJobData : IAnimationJobData
	{
		public Transform root;
		public Transform rootAnchor;
		public Transform rootHandle;

		/// <summary>
		/// SyncSceneToStream copies the component's flag value into the stream, so the job reads it
		/// through a BoolProperty each frame.
		/// </summary>
		[SyncSceneToStream]
		public bool translateRoot;

		[SyncSceneToStream]
		public bool rotateRoot;

		public Transform tip;
		public Transform tipAnchor;
		public Transform tipHandle;

		[SyncSceneToStream]
		public bool translateTip;

		[SyncSceneToStream]
		public bool rotateTip;
		
		/// <summary>
		/// Mid bones are not part of the data; the binder finds them from the hierarchy, so only
		/// the six ends need checking.
		/// </summary>
		public bool IsValid()
		{
			return root != null &&
				   rootAnchor != null &&
				   rootHandle != null &&
				   tip != null &&
				   tipAnchor != null &&
				   tipHandle != null;
		}

		public void SetDefaultValues()
		{
			root = null;
			rootAnchor = null;
			rootHandle = null;
			// All four move and turn flags default on, so a new constraint drives both ends.
			translateRoot = true;
			rotateRoot = true;
			tip = null;
			tipAnchor = null;
			tipHandle = null;
			translateTip = true;
			rotateTip = true;
		}
	}

	public class BezierIKConstraint2DJobBinder : AnimationJobBinder<BezierIKConstraint2DJob, BezierIKConstraint2DJobData>
	{
		/// <summary>
		/// Reads data.tip and data.root directly, so it relies on IsValid having found them set;
		/// when tip and root are the same object, no in-between bones are collected.
		/// </summary>
		public override BezierIKConstraint2DJob Create(Animator animator, ref BezierIKConstraint2DJobData data, Component component)
		{
			Transform mid1 = null, mid2 = null, mid3 = null, mid4 = null, mid5 = null, mid6 = null, mid7 = null, mid8 = null;
			if (data.tip.gameObject != data.root.gameObject)
			{
				var mid = data.tip.parent;
				// Stops on reaching the root or running out of parents; bones past the eighth are
				// still walked but not stored.
				while (mid != null && mid.gameObject != data.root.gameObject)
				{
					if (mid1 == null) mid1 = mid;
					else if (mid2 == null) mid2 = mid;
					else if (mid3 == null) mid3 = mid;
					else if (mid4 == null) mid4 = mid;
					else if (mid5 == null) mid5 = mid;
					else if (mid6 == null) mid6 = mid;
					else if (mid7 == null) mid7 = mid;
					else if (mid8 == null) mid8 = mid;

					mid = mid.parent;
				}
			}

			return new BezierIKConstraint2DJob
			{
				root = ReadWriteTransformHandle.Bind(animator, data.root),
				rootAnchor = ReadOnlyTransformHandle.Bind(animator, data.rootAnchor),
				rootHandle = ReadOnlyTransformHandle.Bind(animator, data.rootHandle),
				translateRoot = BoolProperty.Bind(animator, component, PropertyUtils.ConstructConstraintDataPropertyName(nameof(data.translateRoot))),
				rotateRoot = BoolProperty.Bind(animator, component, PropertyUtils.ConstructConstraintDataPropertyName(nameof(data.rotateRoot))),

				tip = ReadWriteTransformHandle.Bind(animator, data.tip),
				tipAnchor = ReadOnlyTransformHandle.Bind(animator, data.tipAnchor),
				tipHandle = ReadOnlyTransformHandle.Bind(animator, data.tipHandle),
				translateTip = BoolProperty.Bind(animator, component, PropertyUtils.ConstructConstraintDataPropertyName(nameof(data.translateTip))),
				rotateTip = BoolProperty.Bind(animator, component, PropertyUtils.ConstructConstraintDataPropertyName(nameof(data.rotateTip))),

				mid1 = ReadWriteTransformHandle.Bind(animator, mid1),
				mid2 = ReadWriteTransformHandle.Bind(animator, mid2),
				mid3 = ReadWriteTransformHandle.Bind(animator, mid3),
				mid4 = ReadWriteTransformHandle.Bind(animator, mid4),
				mid5 = ReadWriteTransformHandle.Bind(animator, mid5),
				mid6 = ReadWriteTransformHandle.Bind(animator, mid6),
				mid7 = ReadWriteTransformHandle.Bind(animator, mid7),
				mid8 = ReadWriteTransformHandle.Bind(animator, mid8),
			};
		}

		public override void Destroy(BezierIKConstraint2DJob job)
		{
		}
	}
	
	public class BezierIKConstraint2D : RigConstraint<BezierIKConstraint2DJob, BezierIKConstraint2DJobData, BezierIKConstraint2DJobBinder>
	{
	}
}
