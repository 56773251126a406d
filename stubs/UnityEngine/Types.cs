// Stand-in for the Unity engine's value types (not the engine): Vector2, Vector3 and Rect as
// plain structs.
namespace UnityEngine {
	public struct Vector2 {
		public float x;
		public float y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public static Vector2 Scale(Vector2 a, Vector2 b) {
			return new Vector2(a.x * b.x, a.y * b.y);
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) {
			return new Vector2(a.x + b.x, a.y + b.y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b) {
			return new Vector2(a.x - b.x, a.y - b.y);
		}

		public override string ToString() {
			return string.Format("({0:0.0}, {1:0.0})", x, y);
		}
	}

	public struct Vector3 {
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	/// <summary>
	/// The stub's Rect holds only a width and height, unlike Unity's, which also has an x and y.
	/// </summary>
	public struct Rect {
		public float width;
		public float height;

		public Rect(float width, float height) {
			this.width = width;
			this.height = height;
		}
	}
}
