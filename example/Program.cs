/*
 * Builds a portrait phone screen with a canvas and a set of UI elements, lays them all out and
 * prints where each one landed, then turns the screen to landscape and does it again. Place and
 * Element are local functions that attach each new RectTransform to its parent and record each
 * TortazoLayout in elements, whose order is the order Layout visits them. Layout runs three passes
 * over one shared LayoutDictionary: plain elements first, then each templated one until
 * ApplyTemplated(true, ...) returns false, then one ApplyTemplated(false, ...) each.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// The engine's part: a phone held upright, a canvas as big as its screen and the UI elements
// of a scene, each field set as the inspector would set it.
Screen.SetResolution(1080, 1920, true);
// At 400 dpi the 1080 x 1920 screen is about 5.5 inches across its diagonal (2202.9 / 400), under
// the 7 inches Util.IsTablet asks for, so it counts as a phone in both orientations.
Screen.dpi = 400;
RectTransform canvas = (RectTransform)new GameObject("Canvas", typeof(RectTransform)).transform;
canvas.sizeDelta = new Vector2(Screen.width, Screen.height);

// anchoredPosition stays at zero, so the rect is centred on its anchors: Header, with sizeDelta
// (0, 100) on the top edge, spans offsets (0, -50) to (0, 50) before any layout.
RectTransform Place(GameObject go, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 sizeDelta) {
	RectTransform rt = (RectTransform)go.transform;
	rt.parent = parent;
	rt.anchorMin = anchorMin;
	rt.anchorMax = anchorMax;
	rt.sizeDelta = sizeDelta;
	return rt;
}

List<TortazoLayout> elements = new List<TortazoLayout>();
// The list keeps the order of these calls, so Header and Footer are laid out before Body, which
// glues to them.
TortazoLayout Element(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 sizeDelta) {
	TortazoLayout layout = Place(new GameObject(name, typeof(RectTransform)), parent, anchorMin, anchorMax, sizeDelta).gameObject.AddComponent<TortazoLayout>();
	layout.parentCanvas = canvas;
	elements.Add(layout);
	return layout;
}

TortazoLayout header = Element("Header", canvas, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0, 100));
header.glueTopMargin = true;
header.newHeight = 10;

TortazoLayout footer = Element("Footer", canvas, new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 150));
footer.glueBottomMargin = true;

TortazoLayout body = Element("Body", canvas, new Vector2(0, 0), new Vector2(1, 1), new Vector2(0, 0));
body.glueTopElement = (RectTransform)header.transform;
body.glueBottomElement = (RectTransform)footer.transform;
body.resizeHeightOnGlue = true;

Element("Sidebar", canvas, new Vector2(0, 0), new Vector2(0, 1), new Vector2(100, 0)).layoutStyle = "Sidebar";

TortazoLayout banner = Element("LandscapeBanner", canvas, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(200, 80));
// In portrait this layout does not apply, so the first Layout leaves the banner where Place put
// it.
banner.layoutApplication = OrientationApplication.Landscape;
banner.newRightPos = 95;
banner.newTopPos = 85;

RectTransform panel = Place(new GameObject("Panel", typeof(RectTransform), typeof(TortazoLayoutGroup)), canvas, new Vector2(0, 0), new Vector2(1, 1), new Vector2(0, 0));
panel.GetComponent<TortazoLayoutGroup>().viewLayoutGroup = TortazoLayoutGroup.ViewLayoutGroup.Main;
// The panel's group is Main, so the Alternate button is printed as not visible and keeps its
// place.
foreach (TortazoLayoutGroup.ViewLayoutGroup group in new[] { TortazoLayoutGroup.ViewLayoutGroup.Main, TortazoLayoutGroup.ViewLayoutGroup.Alternate }) {
	TortazoLayout button = Element(group + "Button", panel, new Vector2(0.5f, 0), new Vector2(0.5f, 0), new Vector2(300, 100));
	button.viewLayoutGroup = group;
	button.glueBottomMargin = true;
	button.marginBottom = 10;
}

// Two same-named cards, each with a same-named title: the first title is the master.
foreach (float left in new[] { 0f, 0.5f }) {
	RectTransform card = Place(new GameObject("Card", typeof(RectTransform)), canvas, new Vector2(left, 0.4f), new Vector2(left + 0.5f, 0.6f), new Vector2(0, 0));
	TortazoLayout title = Element("Title", card, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0, 50));
	// Both titles pair the name Card with Title, so they share one template entry; the first
	// becomes the master and the second copies its rect.
	title.parentCanvas = card;
	title.useTemplate = true;
	title.glueTopMargin = true;
	title.marginTop = 5;
	title.newHeight = 20;
}

// The game script's part: lay every element out, then print where each one landed.
LayoutDictionary templates = new LayoutDictionary();
void Layout() {
	ScreenOrientation orientation = Util.GetPerceivedOrientation();
	Console.WriteLine("Screen {0} x {1}, {2}", Screen.width, Screen.height, orientation);
	foreach (TortazoLayout element in elements) {
		element.UpdateLayoutGroup();
		element.ReloadElementConfig();
		if (!element.useTemplate) {
			element.ApplyLayoutNow(ref templates);
		}
	}
	List<TortazoLayout> templated = elements.FindAll(e => e.useTemplate);
	foreach (TortazoLayout element in templated) {
		while (element.ApplyTemplated(true, ref templates, orientation)) {
		}
	}
	foreach (TortazoLayout element in templated) {
		element.ApplyTemplated(false, ref templates, orientation);
	}
	foreach (TortazoLayout element in elements) {
		RectTransform rt = (RectTransform)element.transform;
		Console.WriteLine("  {0,-24} offsetMin {1,-16} offsetMax {2,-16} size {3:0.0} x {4:0.0}{5}", rt.parent.name + "/" + element.name,
			rt.offsetMin, rt.offsetMax, rt.rect.width, rt.rect.height, element.visible ? "" : " (not visible)");
	}
}

Layout();

// The device turns: the engine swaps the screen's sides and resizes the canvas.
Screen.SetResolution(1920, 1080, true);
// Setting the resolution does not resize the canvas, so it is resized here before laying out
// again.
canvas.sizeDelta = new Vector2(Screen.width, Screen.height);
Layout();
