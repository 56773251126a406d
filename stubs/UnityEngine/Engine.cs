// Stand-in for the Unity engine's services (not the engine): the screen of the device, the
// console log, resources read from files, inspector attributes and the orientation enum.
using System;
using System.IO;

namespace UnityEngine {
	public enum ScreenOrientation {
		Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight
	}

	/// <summary>
	/// The device's screen: SetResolution and dpi set it as a device would have it.
	/// </summary>
	public static class Screen {
		public static int width { get; private set; } = 1080;
		public static int height { get; private set; } = 1920;
		public static float dpi { get; set; }

		public static void SetResolution(int width, int height, bool fullscreen) {
			Screen.width = width;
			Screen.height = height;
		}
	}

	public static class Debug {
		public static void LogFormat(string format, params object[] args) {
			Console.WriteLine(format, args);
		}

		public static void LogError(object message) {
			Console.Error.WriteLine(message);
		}
	}

	public class TextAsset : Object {
		public string text { get; private set; }

		public TextAsset(string text) {
			this.text = text;
		}
	}

	/// <summary>
	/// Reads Resources/&lt;path&gt;.txt beside the running program; null when there is none.
	/// </summary>
	public static class Resources {
		public static T Load<T>(string path) where T : Object {
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			return File.Exists(file) ? new TextAsset(File.ReadAllText(file)) as T : null;
		}
	}

	public class PropertyAttribute : Attribute {
	}

	public class HeaderAttribute : PropertyAttribute {
		public HeaderAttribute(string header) {
		}
	}
}
