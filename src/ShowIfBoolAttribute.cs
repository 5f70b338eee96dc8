using UnityEngine;

/// <summary>
/// Shows the field in the inspector only while the named bool field is true.
/// </summary>
public class ShowIfBoolAttribute : PropertyAttribute {
    public string boolName { get; private set; }

    public ShowIfBoolAttribute(string boolName) {
        this.boolName = boolName;
    }
}
