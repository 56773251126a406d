using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base of the Tortazo components: reads the named styles and tells whether the element shows on
/// this device.
/// </summary>
public class TortazoComponent : MonoBehaviour {
	[Header("Style")]
	public string baseStyle;

	[Header("Device")]
	public bool visibleOnPhone = true;
	public bool visibleOnTablet = true;

	// The style resource, one key=value a line, shared by all components.
	private static Dictionary<string, string> styleValues = new Dictionary<string, string>();

	public virtual void ReloadElementConfig() {
		Dictionary<string, string> values = new Dictionary<string, string>();
		TextAsset styles = Resources.Load<TextAsset>("TortazoStyles");
		if (styles != null) {
			foreach (string line in styles.text.Split('\n')) {
				int separator = line.IndexOf('=');
				if (separator > 0) {
					values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
				}
			}
		}
		styleValues = values;
	}

	/// <summary>
	/// The value under string.Format(keyFormat, style), or null when the style has none.
	/// </summary>
	protected string GetStyleValue(string keyFormat, string style, bool logIfMissing) {
		string key = string.Format(keyFormat, style);
		string value;
		if (styleValues.TryGetValue(key, out value)) {
			return value;
		}
		if (logIfMissing) {
			Debug.LogError("TortazoComponent::GetStyleValue() missing key " + key);
		}
		return null;
	}

	public bool VisibleOnThisDevice() {
		return Util.IsTablet() ? visibleOnTablet : visibleOnPhone;
	}
}
