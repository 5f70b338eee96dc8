/*
 * Plain data holding an anchor with its radius, two handle positions sharing one radius, and a
 * scale.
 */
using UnityEngine;

namespace BeastBreaker.Animation
{
	public struct BezierEffectorData
	{
		public Vector3 anchorPosition;
		public float anchorRadius;

		public Vector3 handle1Position;
		public Vector3 handle2Position;
		public float handleRadius;

		public float scale;
	}
}
