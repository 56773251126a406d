using UnityEngine;

/// <summary>
/// Put on a parent, it gives the TortazoLayout elements below it their runtime layout group.
/// </summary>
public class TortazoLayoutGroup : MonoBehaviour {
	public enum ViewLayoutGroup {
		Undefined, Main, Alternate
	}

	public ViewLayoutGroup viewLayoutGroup;
}
