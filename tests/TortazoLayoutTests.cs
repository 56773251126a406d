/*
 * Checks TortazoLayout's placement rules one by one against corners worked out by hand. xUnit
 * builds a new instance for each fact, so the constructor resets the static Screen to a 1000 x
 * 2000 phone with no dpi, and each fact gets a fresh canvas and template dictionary; facts that
 * change Screen rely on that reset. Element attaches each new element to the canvas or a given
 * parent, and AssertOffsets compares the resulting corners to two decimals.
 */
using UnityEngine;
using System;
using System.IO;
using Xunit;

/// <summary>
/// Each case builds its scene as a game does: a 1000 x 800 canvas on a 1000 x 2000 phone held
/// upright, elements added with AddComponent, fields set as the inspector would, then the public
/// call that a game script makes. With the anchors at 0, offsets are canvas coordinates, and a
/// margin of 1 is 10 units across and 8 units up.
/// </summary>
public class TortazoLayoutTests {
	private readonly RectTransform canvas;
	private LayoutDictionary templates = new LayoutDictionary();

	public TortazoLayoutTests() {
		Screen.SetResolution(1000, 2000, true);
		// A dpi of 0 makes Util.IsTablet report a phone, so visibleOnTablet plays no part unless a
		// fact sets a dpi.
		Screen.dpi = 0;
		canvas = (RectTransform)new GameObject("Canvas", typeof(RectTransform)).transform;
		canvas.sizeDelta = new Vector2(1000, 800);
	}

	private TortazoLayout Element(float minX, float minY, float maxX, float maxY, Transform parent = null, string name = "Element") {
		RectTransform rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
		rt.parent = parent ?? canvas;
		// Anchors stay at (0, 0), so these offsets are the element's corners in canvas units; each
		// setter keeps the opposite corner, so after both the rect spans exactly the given points.
		rt.offsetMin = new Vector2(minX, minY);
		rt.offsetMax = new Vector2(maxX, maxY);
		TortazoLayout layout = rt.gameObject.AddComponent<TortazoLayout>();
		// parentCanvas is the canvas even for elements placed under another parent, so percentages
		// stay shares of 1000 x 800.
		layout.parentCanvas = canvas;
		return layout;
	}

	private static void AssertOffsets(TortazoLayout element, float minX, float minY, float maxX, float maxY) {
		RectTransform rt = (RectTransform)element.transform;
		Assert.Equal(minX, rt.offsetMin.x, 2);
		Assert.Equal(minY, rt.offsetMin.y, 2);
		Assert.Equal(maxX, rt.offsetMax.x, 2);
		Assert.Equal(maxY, rt.offsetMax.y, 2);
	}

	[Fact]
	public void GlueToCanvasEdgesMovesOrResizes() {
		TortazoLayout moved = Element(0, 0, 100, 100);
		moved.glueTopMargin = moved.glueRightMargin = true;
		moved.marginTop = moved.marginRight = 10;
		TortazoLayout resized = Element(0, 0, 100, 100);
		resized.glueTopMargin = resized.glueBottomMargin = resized.glueLeftMargin = resized.glueRightMargin = true;
		resized.resizeHeightOnGlue = resized.resizeWidthOnGlue = true;
		resized.marginTop = resized.marginBottom = resized.marginLeft = resized.marginRight = 5;

		moved.ApplyLayoutNow(ref templates);
		resized.ApplyLayoutNow(ref templates);

		// Margin 10 is 100 across and 80 up: the top edge goes to 800 - 80 = 720 and the right
		// edge to 1000 - 100 = 900, with the size unchanged; the resized element insets all four
		// edges by 50 and 40.
		AssertOffsets(moved, 800, 620, 900, 720);
		AssertOffsets(resized, 50, 40, 950, 760);
	}

	[Fact]
	public void GlueToNeighboursAddsBothFacingMargins() {
		TortazoLayout above = Element(0, 600, 1000, 800);
		above.marginBottom = 1;
		TortazoLayout below = Element(0, 0, 1000, 100);
		below.marginTop = 1;
		TortazoLayout left = Element(0, 100, 100, 600);
		left.marginRight = 1;
		TortazoLayout right = Element(900, 100, 1000, 600);
		TortazoLayout boxed = Element(400, 300, 600, 400);
		boxed.glueTopElement = (RectTransform)above.transform;
		boxed.glueBottomElement = (RectTransform)below.transform;
		boxed.glueLeftElement = (RectTransform)left.transform;
		boxed.glueRightElement = (RectTransform)right.transform;
		boxed.resizeHeightOnGlue = boxed.resizeWidthOnGlue = true;
		boxed.marginTop = 1;
		boxed.marginRight = 2;

		boxed.ApplyLayoutNow(ref templates);

		// Facing margins add: the top is 600 - 8 (above.marginBottom) - 8 (boxed.marginTop) = 584,
		// the bottom 100 + 8 = 108, the left 100 + 10 = 110 and the right 900 - 20 = 880.
		AssertOffsets(boxed, 110, 108, 880, 584);
	}

	// Each margin insets its edge, the right one included.
	[Fact]
	public void AlignWithAnotherElementInsetsEachEdge() {
		TortazoLayout other = Element(200, 200, 700, 500);
		TortazoLayout aligned = Element(0, 0, 100, 100);
		aligned.alignTopWith = aligned.alignBottomWith = aligned.alignLeftWith = aligned.alignRightWith = (RectTransform)other.transform;
		aligned.resizeHeightOnGlue = aligned.resizeWidthOnGlue = true;
		aligned.marginTop = aligned.marginBottom = aligned.marginLeft = aligned.marginRight = 1;

		aligned.ApplyLayoutNow(ref templates);

		// Margin 1 insets the other element's 200..700 by 10 and its 200..500 by 8, giving
		// 210..690 and 208..492.
		AssertOffsets(aligned, 210, 208, 690, 492);
	}

	// newBottomPos adds marginBottom; a marginTop set beside it plays no part.
	[Fact]
	public void MoveToPositionsKeepsTheSize() {
		TortazoLayout leftBottom = Element(0, 0, 100, 100);
		leftBottom.newLeftPos = 10;
		leftBottom.newBottomPos = 10;
		leftBottom.marginBottom = 5;
		leftBottom.marginTop = 3;
		TortazoLayout rightTop = Element(0, 0, 100, 100);
		rightTop.newRightPos = 90;
		rightTop.newTopPos = 75;
		rightTop.marginTop = 3;

		leftBottom.ApplyLayoutNow(ref templates);
		rightTop.ApplyLayoutNow(ref templates);

		// newLeftPos 10 and newBottomPos 10 are 10% of 1000 and of 800, so the left edge lands at
		// 100 and the bottom at 80 + 5 x 8 = 120; newRightPos 90 puts the right edge at 900, and
		// newTopPos 75 puts the top at 600 - 3 x 8 = 576.
		AssertOffsets(leftBottom, 100, 120, 200, 220);
		AssertOffsets(rightTop, 800, 476, 900, 576);
	}

	[Fact]
	public void SizeToShareOfCanvasOrScreen() {
		TortazoLayout ofCanvas = Element(0, 0, 100, 100);
		ofCanvas.newWidth = 50;
		ofCanvas.newHeight = 25;
		TortazoLayout ofScreen = Element(0, 0, 100, 100);
		ofScreen.newHeight = 25;
		ofScreen.sizeRelativeToScreen = true;

		ofCanvas.ApplyLayoutNow(ref templates);
		ofScreen.ApplyLayoutNow(ref templates);

		// newWidth 50 and newHeight 25 are shares of the 1000 x 800 canvas; with
		// sizeRelativeToScreen the 25 is taken of the screen's height of 2000 instead.
		Assert.Equal(500, ((RectTransform)ofCanvas.transform).rect.width, 2);
		Assert.Equal(200, ((RectTransform)ofCanvas.transform).rect.height, 2);
		Assert.Equal(500, ((RectTransform)ofScreen.transform).rect.height, 2);
	}

	[Fact]
	public void LandscapeLayoutAppliesOnlyOnceTheScreenTurns() {
		TortazoLayout landscapeOnly = Element(0, 0, 100, 100);
		landscapeOnly.layoutApplication = OrientationApplication.Landscape;
		landscapeOnly.glueTopMargin = true;
		landscapeOnly.debugIsApplicable = true;
		// The debugIsApplicable output reaches Console.Out through Debug.LogFormat, so it is
		// captured here, and finally puts the old writer back even when an assertion fails.
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try {
			landscapeOnly.ApplyLayoutNow(ref templates);
			AssertOffsets(landscapeOnly, 0, 0, 100, 100);

			Screen.SetResolution(2000, 1000, true);
			landscapeOnly.ApplyLayoutNow(ref templates);
			// Only the screen turns; the canvas stays 1000 x 800, so gluing to its top puts the
			// element at 700..800.
			AssertOffsets(landscapeOnly, 0, 700, 100, 800);
		} finally {
			Console.SetOut(console);
		}
		Assert.Contains("ret:False; IsApplicable:Not suitable of current orientation", log.ToString());
		Assert.Contains("ret:True; IsApplicable:Yes", log.ToString());
	}

	// overrideOrientationCheck skips only the orientation and group checks, not enabled or device.
	[Fact]
	public void ApplicabilityChecks() {
		TortazoLayout element = Element(0, 0, 100, 100);
		ScreenOrientation portrait = Util.GetPerceivedOrientation();
		Assert.True(element.IsApplicable(portrait));

		element.layoutApplication = OrientationApplication.Landscape;
		element.viewLayoutGroup = TortazoLayoutGroup.ViewLayoutGroup.Main;
		Assert.False(element.IsApplicable(portrait));
		Assert.True(element.IsApplicable(portrait, true));
		element.layoutApplication = OrientationApplication.All;
		Assert.False(element.IsApplicable(portrait));
		element.UpdateLayoutGroup(TortazoLayoutGroup.ViewLayoutGroup.Main);
		Assert.True(element.IsApplicable(portrait));

		element.visibleOnTablet = false;
		Assert.True(element.IsApplicable(portrait));
		// At 100 dpi the 1000 x 2000 screen is about 22.4 inches across (2236.1 / 100), a tablet,
		// so visibleOnTablet = false fails even with the override.
		Screen.dpi = 100;
		Assert.False(element.IsApplicable(portrait, true));
		Screen.dpi = 0;

		element.enabled = false;
		Assert.False(element.IsApplicable(portrait, true));
		Assert.False(element.Apply(ref templates, portrait, true));
	}

	[Fact]
	public void LayoutGroupComesFromTheNearestAncestor() {
		GameObject panel = new GameObject("Panel", typeof(RectTransform), typeof(TortazoLayoutGroup));
		panel.transform.parent = canvas;
		panel.GetComponent<TortazoLayoutGroup>().viewLayoutGroup = TortazoLayoutGroup.ViewLayoutGroup.Main;
		// Row has no TortazoLayoutGroup, so the elements below it take their group from Panel, one
		// level further up.
		GameObject row = new GameObject("Row", typeof(RectTransform));
		row.transform.parent = panel.transform;
		TortazoLayout main = Element(0, 0, 100, 100, row.transform);
		main.viewLayoutGroup = TortazoLayoutGroup.ViewLayoutGroup.Main;
		TortazoLayout alternate = Element(0, 0, 100, 100, row.transform);
		alternate.viewLayoutGroup = TortazoLayoutGroup.ViewLayoutGroup.Alternate;
		alternate.glueTopMargin = true;
		TortazoLayout outside = Element(0, 0, 100, 100);

		main.UpdateLayoutGroup();
		alternate.UpdateLayoutGroup();
		outside.UpdateLayoutGroup();
		alternate.ApplyLayoutNow(ref templates);

		Assert.Equal(TortazoLayoutGroup.ViewLayoutGroup.Main, main.runtimeLayoutGroup);
		Assert.True(main.visible);
		Assert.Equal(TortazoLayoutGroup.ViewLayoutGroup.Main, alternate.runtimeLayoutGroup);
		Assert.False(alternate.visible);
		// The Alternate element under a Main group is not visible, so its glue to the top is never
		// applied and it keeps its offsets.
		AssertOffsets(alternate, 0, 0, 100, 100);
		Assert.Equal(TortazoLayoutGroup.ViewLayoutGroup.Undefined, outside.runtimeLayoutGroup);
	}

	// TortazoStyles.txt holds GlueLeftMargin, MarginLeft and NewWidth for the Sidebar style.
	[Fact]
	public void StyleOverridesOnlyTheKeysItHolds() {
		TortazoLayout sidebar = Element(0, 0, 100, 800);
		sidebar.layoutStyle = "Sidebar";
		sidebar.newHeight = 50;

		sidebar.ReloadElementConfig();
		sidebar.ApplyLayoutNow(ref templates);

		Assert.Equal("TortazoLayoutStyle", sidebar.baseStyle);
		Assert.Equal(50, sidebar.newHeight);
		// The kept newHeight of 50 gives 400 of the canvas's 800, centred on the old centre at
		// 400, hence 200..600.
		AssertOffsets(sidebar, 20, 200, 220, 600);
	}

	[Fact]
	public void TemplateCopyTakesTheMastersRect() {
		TortazoLayout[] titles = new TortazoLayout[2];
		for (int ix = 0; ix < 2; ix++) {
			RectTransform card = (RectTransform)new GameObject("Card", typeof(RectTransform)).transform;
			card.parent = canvas;
			titles[ix] = Element(0, 0, 100, 100, card, "Title");
			titles[ix].useTemplate = true;
			titles[ix].glueTopMargin = true;
			titles[ix].newWidth = 30;
		}
		ScreenOrientation orientation = Util.GetPerceivedOrientation();

		foreach (TortazoLayout title in titles) {
			while (title.ApplyTemplated(true, ref templates, orientation)) {
			}
		}
		// The pass with true leaves the second title where it was; only the pass with false copies
		// the master's rect onto it.
		AssertOffsets(titles[1], 0, 0, 100, 100);
		foreach (TortazoLayout title in titles) {
			Assert.False(title.ApplyTemplated(false, ref templates, orientation));
		}

		Assert.True(titles[0].isMasterTemplate);
		Assert.False(titles[1].isMasterTemplate);
		Assert.True(templates.ContainsKey("Card-Title"));
		// newWidth 30 makes each title 300 wide around its old centre at 50, so -100..200, and
		// glueTopMargin puts it at 700..800.
		AssertOffsets(titles[0], -100, 700, 200, 800);
		AssertOffsets(titles[1], -100, 700, 200, 800);
	}

	// One pass leaves the top off the edge after newHeight resizes around the pivot; an invisible
	// element is not laid out at all.
	[Fact]
	public void ApplyLayoutNowSettlesOverPassesUnlessInvisible() {
		TortazoLayout header = Element(0, 700, 1000, 800);
		header.glueTopMargin = true;
		header.newHeight = 10;
		TortazoLayout hidden = Element(0, 700, 1000, 800);
		hidden.glueTopMargin = true;
		hidden.newHeight = 10;
		hidden.visible = false;

		header.ApplyLayoutNow(ref templates);
		hidden.ApplyLayoutNow(ref templates);

		// newHeight 10 makes the header 80 high, and its top ends at the canvas edge of 800, so
		// 720..800.
		AssertOffsets(header, 0, 720, 1000, 800);
		AssertOffsets(hidden, 0, 700, 1000, 800);
	}
}
