using System;

/// <summary>
/// Tells SingletonManager to load the singleton from a prefab in the resources folder
/// instead of creating an empty object. For example for a class called UI you would want
/// the component on the object at Resources/UI.prefab (the name is relative to Resources).
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class PrefabAttribute : Attribute {
    /// <summary>
    /// Passed to Resources.Load, relative to a Resources folder. Because the attribute is
    /// inherited, subclasses of a marked class load the same prefab.
    /// </summary>
    public string PrefabName { get; private set; }

    public PrefabAttribute(string name) {
        PrefabName = name;
    }
}
