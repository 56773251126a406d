// Stand-in for the Unity engine's Transform and RectTransform (not the engine): no rotation or
// scale, only the anchor, offset, size and position arithmetic that UI layout relies on.
namespace UnityEngine {
	public class Transform : Component {
		public Transform parent { get; set; }
		public virtual Vector3 position { get; set; }
	}

	public class RectTransform : Transform {
		public Vector2 anchorMin { get; set; }
		public Vector2 anchorMax { get; set; }
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; }

		public Vector2 offsetMin {
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set {
				Vector2 max = offsetMax;
				sizeDelta = max - value;
				anchoredPosition = value + Vector2.Scale(sizeDelta, pivot);
			}
		}

		public Vector2 offsetMax {
			get { return anchoredPosition + Vector2.Scale(sizeDelta, new Vector2(1, 1) - pivot); }
			set {
				Vector2 min = offsetMin;
				sizeDelta = value - min;
				anchoredPosition = min + Vector2.Scale(sizeDelta, pivot);
			}
		}

		// A root, with no RectTransform parent, counts its parent as 0 wide and high.
		private Vector2 ParentSize() {
			RectTransform parentRect = parent as RectTransform;
			return parentRect == null ? new Vector2(0, 0) : new Vector2(parentRect.rect.width, parentRect.rect.height);
		}

		public Rect rect {
			get {
				Vector2 parentSize = ParentSize();
				return new Rect(parentSize.x * (anchorMax.x - anchorMin.x) + sizeDelta.x,
					parentSize.y * (anchorMax.y - anchorMin.y) + sizeDelta.y);
			}
		}

		/// <summary>
		/// The pivot's world point: the parent's position, plus the anchor reference point measured
		/// from the parent's pivot, plus anchoredPosition.
		/// </summary>
		public override Vector3 position {
			get {
				Vector2 parentSize = ParentSize();
				RectTransform parentRect = parent as RectTransform;
				Vector2 parentPivot = parentRect == null ? new Vector2(0, 0) : parentRect.pivot;
				Vector2 anchor = new Vector2(anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x, anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y);
				Vector2 local = Vector2.Scale(parentSize, anchor - parentPivot) + anchoredPosition;
				Vector3 origin = parent == null ? new Vector3(0, 0, 0) : parent.position;
				return new Vector3(origin.x + local.x, origin.y + local.y, origin.z);
			}
			set {
				Vector3 current = position;
				anchoredPosition += new Vector2(value.x - current.x, value.y - current.y);
			}
		}
	}
}
