/*
 * Positions and sizes a UI RectTransform by snapping its edges to the canvas edges or to other
 * elements, aligning edges with other elements, or moving it to percentage positions and sizes of
 * the canvas. Settings come from inspector fields, and ReloadElementConfig can override them from
 * style values. ApplyLayoutNow calls Apply repeatedly, and Apply checks applicability before
 * ApplyForced does the geometry. Every write goes through CheckNewLayoutValues, which ignores tiny
 * deltas and reports whether anything moved. In templated mode, LayoutDictionary shares one master
 * element's RectTransform with other elements that have the same key, and ApplyTemplated copies
 * its values onto them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TortazoLayout : TortazoComponent {
	/// <summary>
	/// Selects which RectTransform property CheckNewLayoutValues writes the new vector into.
	/// </summary>
	private enum PositionChange {
		Min, Max, AnchoredPosition, SizeDelta
	}

	[Header("Layout General")]
	public bool useTemplate;
	/// <summary>
	/// Passed to GetStyleValue along with each key pattern that contains "{0}". When it is empty
	/// and baseStyle is the default, ReloadElementConfig skips style loading.
	/// </summary>
	public string layoutStyle;
	public RectTransform parentCanvas;

	[Header("Debug options")]
	public bool debugIsApplicable;
	public bool debugApply;
	public bool debugApplyForced;
	public bool debugApplyTemplated;

	[Header("Runtime Values")]
	[ReadOnly]
	public TortazoLayoutGroup.ViewLayoutGroup runtimeLayoutGroup;
	[ReadOnly]
	public bool isMasterTemplate;

	[Header("Applicability")]
	public bool visible = true;
	/// <summary>
	/// Undefined means the layout applies in every group. Any other value limits it to the matching
	/// runtime group.
	/// </summary>
	public TortazoLayoutGroup.ViewLayoutGroup viewLayoutGroup;
	public OrientationApplication layoutApplication;

	[Header("Glue")]
	public bool glueTopMargin;
	public bool glueBottomMargin;
	public bool glueLeftMargin;
	public bool glueRightMargin;
	/// <summary>
	/// When true, a glue moves only that edge, so the rect stretches or shrinks. When false, the
	/// whole rect is shifted through anchoredPosition and its size is kept.
	/// </summary>
	public bool resizeHeightOnGlue;
	public bool resizeWidthOnGlue;
	public RectTransform glueTopElement;
	public RectTransform glueBottomElement;
	public RectTransform glueLeftElement;
	public RectTransform glueRightElement;
	/// <summary>
	/// Makes newWidth and newHeight percentages of the screen size instead of the canvas size.
	/// </summary>
	public bool sizeRelativeToScreen;

	[Header("Alignment")]
	public RectTransform alignTopWith;
	public RectTransform alignBottomWith;
	public RectTransform alignLeftWith;
	public RectTransform alignRightWith;

	[Header("Margins")]
	public int marginTop;
	public int marginBottom;
	public int marginLeft;
	public int marginRight;

	[Header("Move to new position")]
	public int newLeftPos = -1;
	public int newRightPos = -1;
	public int newWidth = -1;

	public int newTopPos = -1;
	public int newBottomPos = -1;
	public int newHeight = -1;

	[ReadOnly]
	public string layoutKey = string.Empty;			// For templates
	/// <summary>
	/// Scratch copies of the other element's offsets. Each edge branch in ApplyForced overwrites
	/// them.
	/// </summary>
	protected Vector2 otherOffsetMin;
	protected Vector2 otherOffsetMax;
	/// <summary>
	/// Refreshed at the start of every ApplyForced, from parentCanvas or from the screen.
	/// </summary>
	protected float canvasWidth;						// Memorized canvas size
	protected float canvasHeight;
	protected float screenWidth;
	protected float screenHeight;

	public TortazoLayout() {
		runtimeLayoutGroup = TortazoLayoutGroup.ViewLayoutGroup.Undefined;
		layoutKey = string.Empty;
		isMasterTemplate = false;
	}

	/// <summary>
	/// Fills the inherited baseStyle with the default style root when it is null or empty. Awake
	/// calls it, so it runs before any config reload that happens after Awake.
	/// </summary>
	private void CheckBaseStyle() {
		if (string.IsNullOrEmpty(baseStyle)) {
				baseStyle = "TortazoLayoutStyle";
			}
		}

	void Awake() {
		CheckBaseStyle();
	}

	void Start() {
	}

	/// <summary>
	/// Each style value overrides its field only when GetStyleValue returns non-null, so missing
	/// keys keep the inspector values. Malformed text makes Boolean.Parse or int.Parse throw, which
	/// stops loading the remaining keys.
	/// </summary>
	public override void ReloadElementConfig() {
		base.ReloadElementConfig();

		// Ignore base style.
		//
		// Load specific values for this game
		bool ignoreStyle = false;
		// Style loading is skipped only when both baseStyle is default or empty and layoutStyle is
		// empty. A custom baseStyle alone still loads.
		if (baseStyle == "TortazoLayoutStyle" || string.IsNullOrEmpty(baseStyle)) {
			if (string.IsNullOrEmpty(layoutStyle)) {
				ignoreStyle = true;
			}
		}

		if (!ignoreStyle) {
			string configValue = null;

			configValue = GetStyleValue(baseStyle + ".{0}.GlueTopMargin", layoutStyle, false);
			if (configValue != null) {
				this.glueTopMargin = Boolean.Parse(configValue);
			}

			configValue = GetStyleValue(baseStyle + ".{0}.GlueBottomMargin", layoutStyle, false);
			if (configValue != null) {
				this.glueBottomMargin = Boolean.Parse(configValue);
			}

			configValue = GetStyleValue(baseStyle + ".{0}.GlueLeftMargin", layoutStyle, false);
			if (configValue != null) {
				this.glueLeftMargin = Boolean.Parse(configValue);
			}

			configValue = GetStyleValue(baseStyle + ".{0}.GlueRightMargin", layoutStyle, false);
			if (configValue != null) {
				this.glueRightMargin = Boolean.Parse(configValue);
			}

			configValue = GetStyleValue(baseStyle + ".{0}.ResizeHeightOnGlue", layoutStyle, false);
			if (configValue != null) {
				this.resizeHeightOnGlue = Boolean.Parse(configValue);
			}

			configValue = GetStyleValue(baseStyle + ".{0}.ResizeWidthOnGlue", layoutStyle, false);
			if (configValue != null) {
				this.resizeWidthOnGlue = Boolean.Parse(configValue);
			}

			// A loaded value of -1 or any negative number keeps the corresponding move disabled in
			// ApplyForced.
			configValue = GetStyleValue(baseStyle + ".{0}.NewLeftPos", layoutStyle, false);
			if (configValue != null) {
				this.newLeftPos = int.Parse(configValue);
			}

			configValue = GetStyleValue(baseStyle + ".{0}.NewRightPos", layoutStyle, false);
			if (configValue != null) {
				this.newRightPos = int.Parse(configValue);
			}

			configValue = GetStyleValue(baseStyle + ".{0}.NewWidth", layoutStyle, false);
			if (configValue != null) {
				this.newWidth = int.Parse(configValue);
			}

			configValue = GetStyleValue(baseStyle + ".{0}.NewTopPos", layoutStyle, false);
			if (configValue != null) {
				this.newTopPos = int.Parse(configValue);
			}

			configValue = GetStyleValue(baseStyle + ".{0}.NewBottomPos", layoutStyle, false);
			if (configValue != null) {
				this.newBottomPos = int.Parse(configValue);
			}

			configValue = GetStyleValue(baseStyle + ".{0}.NewHeight", layoutStyle, false);
			if (configValue != null) {
				this.newHeight = int.Parse(configValue);
			}

			configValue = GetStyleValue(baseStyle + ".{0}.MarginTop", layoutStyle, false);
			if (configValue != null) {
				this.marginTop = int.Parse(configValue);
			}

			configValue = GetStyleValue(baseStyle + ".{0}.MarginBottom", layoutStyle, false);
			if (configValue != null) {
				this.marginBottom = int.Parse(configValue);
			}

			configValue = GetStyleValue(baseStyle + ".{0}.MarginLeft", layoutStyle, false);
			if (configValue != null) {
				this.marginLeft = int.Parse(configValue);
			}

			configValue = GetStyleValue(baseStyle + ".{0}.MarginRight", layoutStyle, false);
			if (configValue != null) {
				this.marginRight = int.Parse(configValue);
			}
		}
	}

	/// <summary>
	/// Runs up to 21 passes and stops at the first pass that changes nothing or where Apply reports
	/// not applicable. Later steps in ApplyForced read the rect after earlier steps have moved it,
	/// so one pass can leave earlier edges off target. The cap bounds the loop when the constraints
	/// never settle.
	/// </summary>
	public void ApplyLayoutNow(ref LayoutDictionary layoutDictionary) {
		if (!visible) {
			return;
		}
		ScreenOrientation currentOrientation = Util.GetPerceivedOrientation();

		for (int ix = 0; ix <= 20; ix++) {
			if (!Apply(ref layoutDictionary, currentOrientation, false)) {
				break;
			}
		}
	}

	/// <summary>
	/// Visible becomes true when this element has no group of its own (Undefined) or its group
	/// equals the new one. Otherwise it becomes false.
	/// </summary>
	public void UpdateLayoutGroup(TortazoLayoutGroup.ViewLayoutGroup newLayoutGroup) {
		runtimeLayoutGroup = newLayoutGroup;
		visible = viewLayoutGroup == TortazoLayoutGroup.ViewLayoutGroup.Undefined || viewLayoutGroup == newLayoutGroup;
	}

	/// <summary>
	/// Walks up the ancestors to the nearest TortazoLayoutGroup. If there is none, Undefined is
	/// used.
	/// </summary>
	public void UpdateLayoutGroup() {
		// The search starts at the parent, so a TortazoLayoutGroup on this same GameObject is not
		// considered.
		Transform p = this.transform.parent;
		TortazoLayoutGroup.ViewLayoutGroup vlg = TortazoLayoutGroup.ViewLayoutGroup.Undefined;
		while (p != null) {
			GameObject go = p.gameObject;
			TortazoLayoutGroup elg = go.GetComponent<TortazoLayoutGroup>();
			if (elg == null) {
				p = p.parent;		// Ascend one gen
			} else {
				vlg = elg.viewLayoutGroup;
				break;
			}
		}
		UpdateLayoutGroup(vlg);
	}

	/// <summary>
	/// Writes the vector only when |delta| &gt; 0.01 and returns true in that case. For example, a
	/// delta of 0.005 writes nothing and returns false. ApplyForced ORs these results into
	/// layoutChanged.
	/// </summary>
	private bool CheckNewLayoutValues(ref LayoutDictionary layoutDictionary, ref RectTransform rt, float delta, PositionChange oc, float vectorX, float vectorY) {
		if (Math.Abs(delta) > 0.01f) {
			switch (oc) {
				case PositionChange.Min:
					rt.offsetMin = new Vector2(vectorX, vectorY);
					break;
				case PositionChange.Max:
					rt.offsetMax = new Vector2(vectorX, vectorY);
					break;
				case PositionChange.AnchoredPosition:
					rt.anchoredPosition = new Vector2(vectorX, vectorY);
					break;
				case PositionChange.SizeDelta:
					rt.sizeDelta = new Vector2(vectorX, vectorY);
					break;
				default:
					// Not handled at this time yet.
					return false;
			}

			// A master re-records its RectTransform after each change so templated copies read its
			// current layout.
			if (useTemplate && isMasterTemplate && layoutDictionary != null) {
				layoutDictionary.UpdateKey(layoutKey, rt);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Uses a coarser threshold of 1 unit. With resize, it moves just the chosen edge. Without
	/// resize, it sets anchoredPosition, which shifts both edges by the same amount. With resize
	/// and an oc other than Min or Max, it writes nothing and returns false.
	/// </summary>
	private bool CheckNewLayoutValues(ref LayoutDictionary layoutDictionary, ref RectTransform rt, float delta,
					bool resize, PositionChange oc, float vectorResizeX, float vectorResizeY, float newAnchoredPositionX, float newAnchoredPositionY) {
		if (Math.Abs(delta) > 1.0) {
			if (resize) {
				switch (oc) {
					case PositionChange.Min:
						rt.offsetMin = new Vector2(vectorResizeX, vectorResizeY);
						break;
					case PositionChange.Max:
						rt.offsetMax = new Vector2(vectorResizeX, vectorResizeY);
						break;
					default:
						// Not handled at this time yet.
						return false;
				}
			} else {
				rt.anchoredPosition = new Vector2(newAnchoredPositionX, newAnchoredPositionY);
			}
			if (useTemplate && isMasterTemplate && layoutDictionary != null) {
				layoutDictionary.UpdateKey(layoutKey, rt);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only Portrait and LandscapeLeft are matched. Every other orientation leaves apply false, so
	/// the layout is skipped.
	/// </summary>
	protected bool ShallApplyLayout(ScreenOrientation currentOrientation) {
		if (viewLayoutGroup != TortazoLayoutGroup.ViewLayoutGroup.Undefined &&
			runtimeLayoutGroup != viewLayoutGroup) {
			return false;
		}

		bool apply = false;
		switch (currentOrientation) {
			case ScreenOrientation.Portrait:
				apply = layoutApplication == OrientationApplication.All || layoutApplication == OrientationApplication.Portrait;
				break;
			case ScreenOrientation.LandscapeLeft:
				apply = layoutApplication == OrientationApplication.All || layoutApplication == OrientationApplication.Landscape;
				break;
		}
		return apply;
	}

	/// <summary>
	/// Checks run in this order: enabled, VisibleOnThisDevice, then orientation unless overridden.
	/// The first failure decides. The why text only feeds the debug log.
	/// </summary>
	public bool IsApplicable(ScreenOrientation currentOrientation, bool overrideOrientationCheck = false) {
		bool ret = true;
		string why = "Yes";
		if (!this.enabled) {
			why = "Not enabled";
			ret = false;
		}
	
		if (ret && !VisibleOnThisDevice()) {
			why = "Not VisibleOnThisDevice()";
			ret = false;
		}

		if (ret && !overrideOrientationCheck && !ShallApplyLayout(currentOrientation)) {
			why = "Not suitable of current orientation";
			ret = false;
		}
		if (debugIsApplicable) {
			Debug.LogFormat("TortazoLayout::IsApplicable() name:{0}, layoutKey:{1}, ret:{2}; IsApplicable:{3}.", name, layoutKey, ret, why);
		}
		return ret;
	}

	/// <summary>
	/// Returns true only when the element is applicable and ApplyForced changed at least one value.
	/// ApplyLayoutNow relies on this to stop looping.
	/// </summary>
	public virtual bool Apply(ref LayoutDictionary layoutDictionary, ScreenOrientation currentOrientation, bool overrideOrientationCheck = false) {
		if (!IsApplicable(currentOrientation, overrideOrientationCheck)) {
			return false;
		}

		return ApplyForced(ref layoutDictionary, currentOrientation, overrideOrientationCheck);
	}

	/// <summary>
	/// With applyOnMaster true, only master elements lay themselves out. With it false, masters
	/// return at once and non-masters copy the master's RectTransform values. The method returns
	/// true only for a master whose ApplyForced changed something. A copy returns false even when
	/// it moved.
	/// </summary>
	public virtual bool ApplyTemplated(bool applyOnMaster, ref LayoutDictionary layoutDictionary, ScreenOrientation currentOrientation, bool overrideOrientationCheck = false) {
		if (debugApplyTemplated) {
			Debug.LogFormat("TortazoLayout::ApplyTemplated() name:{0}, layoutKey:{1}", name, layoutKey);
		}

		// Example: a parent named "Panel" and an element named "Button" give "Panel-Button".
		// Elements whose parent and own names match share a key, and the first one processed
		// becomes the master.
		if (layoutKey == string.Empty) {
			if (this.transform.parent != null) {
				layoutKey = this.transform.parent.name + "-" + this.name;
			} else {
				layoutKey = this.name;
			}
		}

		// With a null dictionary, an element never becomes master here, so it cannot lay itself
		// out through this method.
		if (!isMasterTemplate && layoutDictionary != null) {
			if (!layoutDictionary.ContainsKey(layoutKey)) {
				isMasterTemplate = true;
			}
		}

		if (isMasterTemplate) {
			if (!applyOnMaster) {
				return false;
			}
			bool ret = ApplyForced(ref layoutDictionary, currentOrientation, overrideOrientationCheck);
			if (ret) {
				// Records the master's RectTransform under its key even when CheckNewLayoutValues
				// already did so. It also covers a master with no changes recorded during that
				// pass.
				RectTransform rt = gameObject.GetComponent<RectTransform>();
				if (rt != null && layoutDictionary != null) {
					layoutDictionary.UpdateKey(layoutKey, rt);
					if (debugApplyTemplated) {
						Debug.LogFormat("TortazoLayout::ApplyTemplated() isMasterTemplate={0} ret={1} rt={2}", isMasterTemplate, ret, new LayoutTemplate(rt).ToString());
					}
				}
			} else if (debugApplyTemplated) {
				RectTransform rt = gameObject.GetComponent<RectTransform>();
				Debug.LogFormat("TortazoLayout::ApplyTemplated() isMasterTemplate={0} ret={1} rt={2}", isMasterTemplate, ret, new LayoutTemplate(rt).ToString());
			}
			return ret;
		}

		if (debugApplyTemplated) {
			Debug.LogFormat("TortazoLayout::ApplyTemplated() applyOnMaster={0}", applyOnMaster);
		}

		// A non-master in the master phase does nothing.
		if (applyOnMaster) {
			return false;
		}

		LayoutTemplate lt;
		// The offsets are assigned after the anchors, so they are taken relative to the copied
		// anchors. Together they fix the final rect, and the earlier position assignment is
		// superseded. The template holds the master's live RectTransform, so its values at this
		// moment are copied.
		if (layoutDictionary != null && layoutDictionary.ContainsKey(layoutKey) && layoutDictionary.TryGetValue(layoutKey, out lt)) {
			RectTransform rt = gameObject.GetComponent<RectTransform>();
			if (rt != null) {
				rt.position = lt.rt.position;
				rt.anchorMin = lt.rt.anchorMin;
				rt.anchorMax = lt.rt.anchorMax;
				rt.anchoredPosition = lt.rt.anchoredPosition;
				rt.offsetMin = lt.rt.offsetMin;
				rt.offsetMax = lt.rt.offsetMax;
				if (debugApplyTemplated) {
					Debug.LogFormat("TortazoLayout::ApplyTemplated() new coordinates rt={0}", lt.ToString());
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Edges are adjusted in this order: top, bottom, right, left. Then come the percentage moves,
	/// then height and width. Each step computes a target offset from the element's own anchor in
	/// canvas units, compares it with the current offset, and writes through CheckNewLayoutValues.
	/// </summary>
	public virtual bool ApplyForced(ref LayoutDictionary layoutDictionary, ScreenOrientation currentOrientation, bool overrideOrientationCheck = false) {
		if (debugApplyForced) {
			Debug.LogFormat("TortazoLayout::ApplyForced() name:{0}, layoutKey:{1}", name, layoutKey);
		}

		bool layoutChanged = false;

		// Contains info from last Apply
		screenWidth = Util.GetScreenWidth();
		screenHeight = Util.GetScreenHeight();
		// Without parentCanvas, the screen size stands in for the canvas. For example, a 1080x1920
		// screen gives canvasWidth 1080 and canvasHeight 1920.
		if (parentCanvas == null) {
			canvasWidth = screenWidth;
			canvasHeight = screenHeight;
		} else {
			RectTransform parentRT = parentCanvas.GetComponent<RectTransform>();
			canvasWidth = parentRT.rect.width;
			canvasHeight = parentRT.rect.height;
		}

		// Assumes the GameObject has a RectTransform. The edge branches below dereference it
		// without a null check.
		RectTransform mine = gameObject.GetComponent<RectTransform>();
		if (glueTopMargin) {
			// Get height
			float myMaxHeight = canvasHeight - (mine.anchorMax.y) * canvasHeight;
			myMaxHeight -= (marginTop * canvasHeight / 100.0f);
			float delta = myMaxHeight - mine.offsetMax.y;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, delta, resizeHeightOnGlue, PositionChange.Max,
				mine.offsetMax.x, myMaxHeight, mine.anchoredPosition.x, mine.anchoredPosition.y + delta);
		} else  if (glueTopElement != null) {
			// GET HEIGHT
			otherOffsetMax = glueTopElement.offsetMax;
			otherOffsetMin = glueTopElement.offsetMin;
			// The other element's bottom edge is anchorMin.y*H + offsetMin.y. Both elements are
			// measured with this element's canvas size. Example: H 1000, other anchorMin.y 0.8,
			// offsetMin.y -20 give 780. Minus mine anchorMax.y 0.5 (500) gives 280, then margins
			// 2+3 percent remove 50, giving 230.
			float myMaxHeight = (glueTopElement.anchorMin.y * canvasHeight) + otherOffsetMin.y - (mine.anchorMax.y * canvasHeight);
			TortazoLayout otherLayout = glueTopElement.gameObject.GetComponent<TortazoLayout>();
			// Both elements' facing margins add up. An element without a TortazoLayout adds 0.
			int otherMarginBottom = otherLayout == null ? 0 : otherLayout.marginBottom;
			myMaxHeight -= ((marginTop + otherMarginBottom) * canvasHeight / 100.0f);
			float delta = myMaxHeight - mine.offsetMax.y;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, delta, resizeHeightOnGlue, PositionChange.Max,
				mine.offsetMax.x, myMaxHeight, mine.anchoredPosition.x, mine.anchoredPosition.y + delta);
		} else if (alignTopWith != null) {
			otherOffsetMax = alignTopWith.offsetMax;
			otherOffsetMin = alignTopWith.offsetMin;
			// Aligns with the other element's top edge instead of its bottom. Only this element's
			// marginTop is applied.
			float myMaxHeight = (alignTopWith.anchorMax.y * canvasHeight) + otherOffsetMax.y - (mine.anchorMax.y * canvasHeight);
			myMaxHeight -= (marginTop * canvasHeight / 100.0f);
			float delta = myMaxHeight - mine.offsetMax.y;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, delta, resizeHeightOnGlue, PositionChange.Max,
				mine.offsetMax.x, myMaxHeight, mine.anchoredPosition.x, mine.anchoredPosition.y + delta);
		}

		if (glueBottomMargin) {
			// The target offsetMin.y puts the bottom edge on the canvas bottom, raised by
			// marginBottom percent of the height.
			float myMinHeight = 0 - (mine.anchorMin.y) * canvasHeight;
			myMinHeight += (marginBottom * canvasHeight / 100.0f);
			float delta = myMinHeight - mine.offsetMin.y;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, delta, resizeHeightOnGlue, PositionChange.Min,
				mine.offsetMin.x, myMinHeight, mine.anchoredPosition.x, mine.anchoredPosition.y + delta);
		} else if (glueBottomElement != null) {
			// GET HEIGHT
			otherOffsetMax = glueBottomElement.offsetMax;
			otherOffsetMin = glueBottomElement.offsetMin;
			// Uses the other element's top edge, anchorMax.y*H + offsetMax.y, plus both facing
			// margins.
			float myMinHeight = (glueBottomElement.anchorMax.y * canvasHeight) + otherOffsetMax.y - (mine.anchorMin.y * canvasHeight);
			TortazoLayout otherLayout = glueBottomElement.gameObject.GetComponent<TortazoLayout>();
			int otherMarginTop = otherLayout == null ? 0 : otherLayout.marginTop;
			myMinHeight += ((marginBottom + otherMarginTop) * canvasHeight / 100.0f);
			float delta = myMinHeight - mine.offsetMin.y;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, delta, resizeHeightOnGlue, PositionChange.Min,
				mine.offsetMin.x, myMinHeight, mine.anchoredPosition.x, mine.anchoredPosition.y + delta);
		} else if (alignBottomWith != null) {
			otherOffsetMax = alignBottomWith.offsetMax;
			otherOffsetMin = alignBottomWith.offsetMin;
			// Matches the other element's bottom edge, offset by this element's marginBottom only.
			float myMinHeight = (alignBottomWith.anchorMin.y * canvasHeight) + otherOffsetMin.y - (mine.anchorMin.y * canvasHeight);
			myMinHeight += (marginBottom * canvasHeight / 100.0f);
			float delta = myMinHeight - mine.offsetMin.y;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, delta, resizeHeightOnGlue, PositionChange.Min,
				mine.offsetMin.x, myMinHeight, mine.anchoredPosition.x, mine.anchoredPosition.y + delta);
		}

		if (glueRightMargin) {
			// Example: canvasWidth 800, anchorMax.x 1 and marginRight 5 give 0 - 40 = -40 for
			// offsetMax.x, pulling the right edge 40 units in from the canvas edge.
			float myMaxWidth = canvasWidth - (mine.anchorMax.x) * canvasWidth;
			myMaxWidth -= (marginRight * canvasWidth / 100.0f);
			float delta = myMaxWidth - mine.offsetMax.x;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, delta, resizeWidthOnGlue, PositionChange.Max,
				myMaxWidth, mine.offsetMax.y, mine.anchoredPosition.x + delta, mine.anchoredPosition.y);
			if (debugApplyForced) {
				Debug.LogFormat("TortazoLayout::ApplyForced() glueRightMargin. me.offsetMax.x: {0:0.0} newOffsetMaxX:{1:0.0}, deltaX:{2:0.0} layoutChanged:{3}",
					mine.offsetMax.x, myMaxWidth, delta, layoutChanged);
			}
		} else if (glueRightElement != null) {
			// GET WIDTH
			otherOffsetMax = glueRightElement.offsetMax;
			otherOffsetMin = glueRightElement.offsetMin;
			// The other element's left edge minus this element's right anchor. The result is
			// reduced by both facing margins.
			float myMaxWidth = (glueRightElement.anchorMin.x * canvasWidth) + otherOffsetMin.x - (mine.anchorMax.x * canvasWidth);
			TortazoLayout otherLayout = glueRightElement.gameObject.GetComponent<TortazoLayout>();
			int otherMarginLeft = otherLayout == null ? 0 : otherLayout.marginLeft;
			myMaxWidth -= ((marginRight + otherMarginLeft) * canvasWidth / 100.0f);
			float delta = myMaxWidth - mine.offsetMax.x;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, delta, resizeWidthOnGlue, PositionChange.Max,
				myMaxWidth, mine.offsetMax.y, mine.anchoredPosition.x + delta, mine.anchoredPosition.y);
			if (debugApplyForced) {
				Debug.LogFormat("TortazoLayout::ApplyForced() glueRightElement:{4}. me.offsetMax.x: {0:0.0} newOffsetMaxX:{1:0.0}, deltaX:{2:0.0} layoutChanged:{3}",
					mine.offsetMax.x, myMaxWidth, delta, layoutChanged, glueRightElement.ToString());
			}
		} else if (alignRightWith != null) {
			otherOffsetMax = alignRightWith.offsetMax;
			otherOffsetMin = alignRightWith.offsetMin;
			// Matches the other element's right edge, reduced by this element's marginRight only.
			float myMaxWidth = (alignRightWith.anchorMax.x * canvasWidth) + otherOffsetMax.x - (mine.anchorMax.x * canvasWidth);
			myMaxWidth -= (marginRight * canvasWidth / 100.0f);
			float delta = myMaxWidth - mine.offsetMax.x;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, delta, resizeWidthOnGlue, PositionChange.Max,
				myMaxWidth, mine.offsetMax.y, mine.anchoredPosition.x + delta, mine.anchoredPosition.y);
			if (debugApplyForced) {
				Debug.LogFormat("TortazoLayout::ApplyForced() alignRightWith:{4}. me.offsetMax.x: {0:0.0} newOffsetMaxX:{1:0.0}, deltaX:{2:0.0} layoutChanged:{3}",
					mine.offsetMax.x, myMaxWidth, delta, layoutChanged, alignRightWith.ToString());
			}
		}
		
		if (glueLeftMargin) {
			// The target offsetMin.x puts the left edge on the canvas left side, pushed in by
			// marginLeft percent.
			float myMinWidth = 0 - mine.anchorMin.x * canvasWidth;
			myMinWidth += (marginLeft * canvasWidth / 100.0f);
			float delta = myMinWidth - mine.offsetMin.x;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, delta, resizeWidthOnGlue, PositionChange.Min,
				myMinWidth, mine.offsetMin.y, mine.anchoredPosition.x + delta, mine.anchoredPosition.y);
			if (debugApplyForced) {
				Debug.LogFormat("TortazoLayout::ApplyForced() glueLeftMargin. me.offsetMin.x: {0:0.0} newOffsetMinX:{1:0.0}, deltaX:{2:0.0} layoutChanged:{3}",
					mine.offsetMin.x, myMinWidth, delta, layoutChanged);
			}
		} else if (glueLeftElement != null) {
			// GET WIDTH
			otherOffsetMax = glueLeftElement.offsetMax;
			otherOffsetMin = glueLeftElement.offsetMin;
			// Uses the other element's right edge, anchorMax.x*W + offsetMax.x, plus both facing
			// margins.
			float myMinWidth = (glueLeftElement.anchorMax.x * canvasWidth) + otherOffsetMax.x - (mine.anchorMin.x * canvasWidth);
			TortazoLayout otherLayout = glueLeftElement.gameObject.GetComponent<TortazoLayout>();
			int otherMarginRight = otherLayout == null ? 0 : otherLayout.marginRight;
			myMinWidth += ((marginLeft + otherMarginRight) * canvasWidth / 100.0f);
			float delta = myMinWidth - mine.offsetMin.x;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, delta, resizeWidthOnGlue, PositionChange.Min,
				myMinWidth, mine.offsetMin.y, mine.anchoredPosition.x + delta, mine.anchoredPosition.y);
			if (debugApplyForced) {
				Debug.LogFormat("TortazoLayout::ApplyForced() glueLeftElement:{4}. me.offsetMin.x: {0:0.0} newOffsetMinX:{1:0.0}, deltaX:{2:0.0} layoutChanged:{3}",
					mine.offsetMin.x, myMinWidth, delta, layoutChanged, glueLeftElement.ToString());
			}
		} else if (alignLeftWith != null) {
			otherOffsetMax = alignLeftWith.offsetMax;
			otherOffsetMin = alignLeftWith.offsetMin;
			// Matches the other element's left edge, offset by this element's marginLeft only.
			float myMinWidth = (alignLeftWith.anchorMin.x * canvasWidth) + otherOffsetMin.x - (mine.anchorMin.x * canvasWidth);
			myMinWidth += (marginLeft * canvasWidth / 100.0f);
			float delta = myMinWidth - mine.offsetMin.x;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, delta, resizeWidthOnGlue, PositionChange.Min,
				myMinWidth, mine.offsetMin.y, mine.anchoredPosition.x + delta, mine.anchoredPosition.y);
			if (debugApplyForced) {
				Debug.LogFormat("TortazoLayout::ApplyForced() alignLeftWith:{4}. me.offsetMin.x: {0:0.0} newOffsetMinX:{1:0.0}, deltaX:{2:0.0} layoutChanged:{3}",
					mine.offsetMin.x, myMinWidth, delta, layoutChanged, alignLeftWith.ToString());
			}
		}
		
		// Move to another position
		//
		if (newLeftPos >= 0) {
			// Always moves through anchoredPosition, with a 0.01 threshold, so the size is kept.
			// Example: W 800, newLeftPos 25, anchorMin.x 0 and marginLeft 5 give 200 + 40 = 240 as
			// the target left offset.
			float newOffsetMinX = (newLeftPos * canvasWidth / 100.0f) - (mine.anchorMin.x * canvasWidth);
			newOffsetMinX += (marginLeft * canvasWidth / 100.0f);
			float delta = newOffsetMinX - mine.offsetMin.x;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, delta, PositionChange.AnchoredPosition,
				mine.anchoredPosition.x + delta, mine.anchoredPosition.y);
		}

		// Moves the bottom edge to newBottomPos percent of the canvas height plus marginBottom,
		// keeping the size.
		if (newBottomPos >= 0) {
			float newBottomPosY = (newBottomPos * canvasHeight / 100.0f) - (mine.anchorMin.y * canvasHeight);
			newBottomPosY += (marginBottom * canvasHeight / 100.0f);
			float delta = newBottomPosY - mine.offsetMin.y;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, delta, PositionChange.AnchoredPosition,
				mine.anchoredPosition.x, mine.anchoredPosition.y + delta);
		}

		// Uses the resizing overload, so with resizeWidthOnGlue the right edge stretches instead
		// of shifting. Example: W 800, newRightPos 90, anchorMax.x 1 and marginRight 5 give 720 -
		// 800 - 40 = -120.
		if (newRightPos >= 0) {
			float newRightOffsetX = (canvasWidth * newRightPos / 100.0f) - (mine.anchorMax.x * canvasWidth);
			newRightOffsetX -= (marginRight * canvasWidth / 100.0f);
			float delta = newRightOffsetX - mine.offsetMax.x;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, delta, resizeWidthOnGlue, PositionChange.Max,
				newRightOffsetX, mine.offsetMax.y, mine.anchoredPosition.x + delta, mine.anchoredPosition.y);
		}

		// Sets the top edge to newTopPos percent of the canvas height, minus marginTop. It
		// stretches when resizeHeightOnGlue is set.
		if (newTopPos >= 0) {
			float newTopOffsetY = (canvasHeight * newTopPos / 100.0f) - (mine.anchorMax.y * canvasHeight);
			newTopOffsetY -= (marginTop * canvasHeight / 100.0f);
			float delta = newTopOffsetY - mine.offsetMax.y;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, delta, resizeHeightOnGlue, PositionChange.Max,
				mine.offsetMax.x, newTopOffsetY, mine.anchoredPosition.x, mine.anchoredPosition.y + delta);
		}

		if (newHeight >= 0) {
			// parentHeight is the element's current height, anchor span times the reference plus
			// sizeDelta.y. Example: H 1000, anchors 0.2 to 0.4 and sizeDelta.y 50 give 250. A
			// newHeight of 30 targets 300, so sizeDelta.y grows by 50.
			float parentScreen = sizeRelativeToScreen ? screenHeight : canvasHeight;
			float parentHeight = parentScreen * (mine.anchorMax.y - mine.anchorMin.y) + mine.sizeDelta.y;
			float newSizeDeltaY = parentScreen * newHeight / 100.0f - parentHeight;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, newSizeDeltaY, PositionChange.SizeDelta,
				mine.sizeDelta.x, mine.sizeDelta.y + newSizeDeltaY);
		}

		if (newWidth >= 0) {
			// Same computation as height on the horizontal axis. Example: W 800, anchors 0 to 0.5
			// and sizeDelta.x 0 give 400. A newWidth of 60 targets 480, adding 80.
			float parentScreen = sizeRelativeToScreen ? screenWidth : canvasWidth;
			float parentWidth = parentScreen * (mine.anchorMax.x - mine.anchorMin.x) + mine.sizeDelta.x;
			float newSizeDeltaX = parentScreen * newWidth / 100.0f - parentWidth;
			layoutChanged |= CheckNewLayoutValues(ref layoutDictionary, ref mine, newSizeDeltaX, PositionChange.SizeDelta,
				mine.sizeDelta.x + newSizeDeltaX, mine.sizeDelta.y);
		}

		if (debugApplyForced) {
			Debug.LogFormat("TortazoLayout::ApplyForced() layoutChanged={0}", layoutChanged);
		}

		return layoutChanged;
	}
}

/// <summary>
/// Holds a reference to a live RectTransform, not a snapshot, so readers see that transform's
/// current values. ToString prints its world position.
/// </summary>
public class LayoutTemplate {
	public RectTransform rt;

	public LayoutTemplate(RectTransform rt) {
		this.rt = rt;
	}

	public override string ToString() {
		return string.Format("X:{0:0.0} Y:{1:0.0}", rt.position.x, rt.position.y);
	}
}

/// <summary>
/// Maps template keys to the master element's RectTransform. One key holds one entry, and the last
/// UpdateKey wins.
/// </summary>
public class LayoutDictionary {
	private Dictionary<string, LayoutTemplate> dictionary = new Dictionary<string, LayoutTemplate>();

	public void UpdateKey(string key, RectTransform rt) {
		if (dictionary.ContainsKey(key)) {
			dictionary.Remove(key);
		}
		// Removing first avoids the ArgumentException that Dictionary.Add throws on a duplicate
		// key.
		dictionary.Add(key, new LayoutTemplate(rt));
	}

	public bool ContainsKey(string key) {
		return dictionary.ContainsKey(key);
	}

	/// <summary>
	/// Elements already flagged as masters keep isMasterTemplate after a Clear. Only non-masters
	/// re-check their key on the next ApplyTemplated.
	/// </summary>
	public void Clear() {
		dictionary.Clear();
	}

	public bool TryGetValue(string key, out LayoutTemplate layoutTemplate) {
		return dictionary.TryGetValue(key, out layoutTemplate);
	}
}
