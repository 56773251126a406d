using UnityEngine;

/// <summary>
/// Marks a field that the inspector shows but that is set at run time only.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute {
}
