using UnityEngine;
using System;

public static class Util {
	// Screens with a diagonal of at least this many inches count as tablets.
	private const float tabletMinDiagonalInches = 7.0f;

	public static int GetScreenWidth() {
		return Screen.width;
	}

	public static int GetScreenHeight() {
		return Screen.height;
	}

	/// <summary>
	/// Portrait when the screen is at least as tall as it is wide, else LandscapeLeft.
	/// </summary>
	public static ScreenOrientation GetPerceivedOrientation() {
		return Screen.height >= Screen.width ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
	}

	/// <summary>
	/// Measures the screen's diagonal in inches. A device that reports no dpi counts as a phone.
	/// </summary>
	public static bool IsTablet() {
		if (Screen.dpi <= 0) {
			return false;
		}
		double diagonalInches = Math.Sqrt((double)Screen.width * Screen.width + (double)Screen.height * Screen.height) / Screen.dpi;
		return diagonalInches >= tabletMinDiagonalInches;
	}
}
