/*
 * Plain data grouping a translation handle and a rotation handle, each with position and radius,
 * plus a scale.
 */
using UnityEngine;

namespace BeastBreaker.Animation
{
	public struct AnimationEffectorHandleData
	{
		public Vector3 translationHandlePosition;
		public float translationHandleRadius;
		
		public Vector3 rotationHandlePosition;
		public float rotationHandleRadius;

		public float scale;
	}
}
