/// <summary>
/// The orientations a layout applies in. All comes first, so the default applies in both.
/// </summary>
public enum OrientationApplication {
	All, Portrait, Landscape
}
