using UnityEngine;

/// <summary>
/// Draws a string field as a choice of the project's sorting layers.
/// </summary>
public class SortingLayerAttribute : PropertyAttribute {
}
