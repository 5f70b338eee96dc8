// Stand-in for Unity's Transform: local position, rotation and scale, with world values computed
// through the parents.
using System.Collections.Generic;

namespace UnityEngine {
    public class Transform : Component {
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent {
            get => parentField;
            set => SetParent(value, true);
        }

        public Transform root => parentField == null ? this : parentField.root;

        public Vector3 position {
            get => parentField == null ? localPosition : parentField.TransformPoint(localPosition);
            set => localPosition = parentField == null ? value : parentField.InverseTransformPoint(value);
        }

        public Quaternion rotation {
            get => parentField == null ? localRotation : parentField.rotation * localRotation;
            set => localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        /// <summary>
        /// Multiplies the scales axis by axis and ignores rotation; Unity's lossyScale is only an
        /// approximation, and it can differ when a rotated parent has non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => parentField == null ? localScale : Vector3.Scale(parentField.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 point) {
            var inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentField == null ? inParent : parentField.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point) {
            var inParent = parentField == null ? point : parentField.InverseTransformPoint(point);
            var local = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true) {
            if (newParent == parentField) return;
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            if (parentField != null) {
                if (newParent == null) go.owner = root.gameObject.owner;
                parentField.children.Remove(this);
            }
            parentField = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) {
                position = worldPosition;
                rotation = worldRotation;
                var parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
        }
    }

    public sealed class RectTransform : Transform {
    }
}
