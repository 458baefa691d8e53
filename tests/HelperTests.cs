/*
 * Unit-checks the helper code outside the full game. It covers the JsonData, string, image and
 * vector extensions, prefab lookup and the canvas lookup, plus Util's hashing, date and rectangle
 * rules. It also covers the double-tap guard, the ScrollRectExt list, Badge, the loading indicator
 * and DemoInventory. Objects that the scene normally wires are built by hand, and their serialized
 * private fields are filled with Engine.SetField inside Engine.Load. Timing checks advance engine
 * time with Wait and fake touches through Input.touches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class HelperTests : GameTest
{
	/// <summary>
	/// Creates a child with a RectTransform under the parent, as UI objects in the scene have.
	/// </summary>
	static GameObject Child(string name, GameObject parent) { return GameScene.Child(name, parent, typeof(RectTransform)); }

	/// <summary>The indicator as the scene holds it; call inside Engine.Load.</summary>
	static IndicatorManager Indicator(params Sprite[] sprites)
	{
		var indicator = new GameObject("IndicatorManager");
		var manager = indicator.AddComponent<IndicatorManager>();
		// Fills the serialized private fields that the scene would otherwise supply: the mask, the
		// icon image and the animation sprites.
		Engine.SetField(manager, "maskObj", Child("Mask", indicator));
		Engine.SetField(manager, "imgLoadIcon", indicator.AddComponent<Image>());
		Engine.SetField(manager, "sprLoadIcon", sprites);
		return manager;
	}

	static void TouchDown()
	{
		// A single Began touch lasts for one 0.05 s step and is then removed, so it is seen as one
		// tap.
		Input.touches = new[] { new Touch { phase = TouchPhase.Began } };
		Wait(0.05f);
		Input.touches = new Touch[0];
	}

	[Fact]
	public void JsonDataExtensions()
	{
		var json = JsonMapper.ToObject("{\"n\":12,\"f\":1.5,\"s\":\"x\",\"b\":true,\"one\":1,\"two\":2,\"nul\":null,\"arr\":[1,2],\"bad\":[1,\"x\"]}");

		Assert.Equal("def", json.GetString("missing", "def"));
		Assert.Equal("x", json.GetString("s"));
		// A key that holds null gives the third argument, and a missing key gives the second.
		Assert.Equal("err", json.GetString("nul", "def", "err"));
		Assert.Equal(12, json.GetInt("n"));
		Assert.Equal(7, json.GetInt("missing", 7));
		// The non-integer 1.5 gives int.MaxValue rather than 1 or the default.
		Assert.Equal(int.MaxValue, json.GetInt("f"));
		Assert.True(json.GetBoolInt("one"));
		// With these arguments the number 2 counts as false, while 1 counts as true.
		Assert.False(json.GetBoolInt("two", true, true));
		Assert.True(json.GetBoolInt("b", false, true));
		Assert.True(json.GetBoolean("b"));
		// With the third argument true, the number 1 is also read as a boolean true.
		Assert.True(json.GetBoolean("one", false, true));
		Assert.True(json.GetBoolean("nul", true));
		Assert.Equal(new List<int> { 1, 2 }, json.GetIntArray("arr"));
		// A mixed array gives null, but a missing key or a null value gives an empty list.
		Assert.Null(json.GetIntArray("bad"));
		Assert.Empty(json.GetIntArray("missing"));
		Assert.Empty(json.GetIntArray("nul"));
	}

	[Fact]
	public void StringImageAndVectorExtensions()
	{
		Assert.Equal("a-1", "{0}-{1}".Formats("a", 1));
		Assert.True(((string)null).IsNullOrEmpty());
		Assert.True("b".Contains("a", "b"));
		Assert.False("c".Contains("a", "b"));
		// Time prefixes the text with a bracketed two-digit date and time stamp.
		Assert.Matches(@"^\[\d\d/\d\d \d\d:\d\d:\d\d\] log$", "log".Time());

		var image = new GameObject("Image").AddComponent<Image>();
		image.SetColorA(0.5f);
		// Components are given on the 0 to 255 scale: 255 becomes 1 and 51/255 becomes 0.2, and
		// the alpha of 0.5 set before is kept.
		image.SetColorRGB(255, 0, 51);
		Assert.Equal(new Color(1f, 0f, 0.2f, 0.5f), image.color);
		image.SetColorRGBA(0, 0, 0, 255);
		Assert.Equal(1f, image.color.a);

		var v = new Vector3(1f, 2f, 3f);
		Assert.Equal(v, v.Clone());
		Assert.Equal(new Vector2(1f, 2f), new Vector2(1f, 2f).Clone());
	}

	[Fact]
	public void PrefabUtilAndCanvas()
	{
		var prefab = Engine.Asset("Panel");
		var parent = new GameObject("Parent");
		Engine.Register("Prefab/Panel", prefab);

		// Create gives the instance the prefab's name without a clone suffix, and it parents the
		// instance.
		var created = PrefabUtil.Create(prefab, parent.transform);
		Assert.Equal("Panel", created.name);
		Assert.Same(parent.transform, created.parent);
		// FindOrCreate returns the existing child named after the path's last part, so no second
		// instance is made and childCount stays 1.
		Assert.Same(created, PrefabUtil.FindOrCreate<Transform>("Prefab/Panel", parent.transform));
		Assert.Equal(1, parent.transform.childCount);
		var other = new GameObject("Other");
		Assert.Equal("Panel", PrefabUtil.FindOrCreate<Transform>("Prefab/Panel", other.transform).name);
		// Find gives null for an unknown path and for a null parent.
		Assert.Null(PrefabUtil.Find<Transform>("Prefab/Missing", parent.transform));
		Assert.Null(PrefabUtil.Find<Transform>("Prefab/Panel", null));

		// No canvas exists until a Canvas object is placed under Main Camera; after that both
		// lookups return it.
		Assert.Null(Constant.Static.GetCanvas<RectTransform>());
		var canvas = Child("Canvas", new GameObject("Main Camera"));
		Assert.Same(canvas.transform, Constant.Static.GetCanvas<RectTransform>());
		Assert.Same(canvas.transform, Constant.Static.TrsCanvas);
	}

	[Fact]
	public void UtilRules()
	{
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Util.md5("abc"));
		Assert.Matches("^[0-9a-f]{32}$", Util.randomUUID());
		// Only the dash form with a time part is parsed, and the slash date gives null.
		Assert.Null(Util.dateFromString("2020/01/02"));
		Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), Util.dateFromString("2020-01-02 03:04:05"));
		// fromUTC and toUTC undo each other for these epoch seconds.
		Assert.Equal(1577836800L, Util.toUTC(Util.fromUTC(1577836800L)));

		Assert.True(Util.IsInsideRect(new Vector2(5, 5), new Vector2(0, 0), new Vector2(10, 10)));
		Assert.False(Util.IsInsideRect(new Vector2(11, 5), new Vector2(0, 0), new Vector2(10, 10)));
		// Both rectangles are origin plus size: (9,9) overlaps the 10 by 10 square at its corner,
		// while a rectangle starting at y 11 lies past its top edge of 10.
		Assert.True(Util.IsIntersectRect(new Vector2(0, 0), new Vector2(10, 10), new Vector2(9, 9), new Vector2(10, 10)));
		Assert.False(Util.IsIntersectRect(new Vector2(0, 0), new Vector2(10, 10), new Vector2(0, 11), new Vector2(10, 10)));

		var root = new GameObject("Root", typeof(RectTransform));
		var a = Child("A", root).GetComponent<RectTransform>();
		var b = Child("B", root).GetComponent<RectTransform>();
		Child("A1", a.gameObject);
		a.sizeDelta = b.sizeDelta = new Vector2(10, 10);
		// Two 10-wide rectangles overlap at an offset of 8 but not at 11.
		b.anchoredPosition = new Vector2(8, 0);
		Assert.True(Util.IsIntersectRect(a, b));
		b.anchoredPosition = new Vector2(11, 0);
		Assert.False(Util.IsIntersectRect(a, b));
		// Descendants come depth first and leave out the root: A, then its child A1, then B.
		Assert.Equal(new[] { "A", "A1", "B" }, Util.GetChildTransforms(root).Select(o => o.name));

		Rect screen = Util.GetScreenRect(0.5f);
		Assert.Equal(Screen.height * 1.1f, screen.height);
		Assert.True(Util.IsInsideScreenRect(screen, b));
		// At x -5 the 10-wide rectangle still partly overlaps the screen rect, which passes the
		// rectangle test but not the point test; at -20 neither passes.
		b.anchoredPosition = new Vector2(-5, 100);
		Assert.True(Util.IsInsideScreenRect(screen, b));
		Assert.False(Util.IsInsideScreenPoint(screen, b));
		b.anchoredPosition = new Vector2(-20, 100);
		Assert.False(Util.IsInsideScreenRect(screen, b));
	}

	[Fact]
	public void DoubleClickRefusesQuickSecondTapIndicatorAndScroll()
	{
		ScrollRectExt scroll = null;
		Engine.Load(() => {
			// An indicator is built because the double-tap guard also refuses taps while
			// IndicatorManager.isDisp is set.
			Indicator(new Sprite());
			scroll = new GameObject("List", typeof(RectTransform)).AddComponent<ScrollRectExt>();
		});
		Wait(0.1f);
		int calls = 0;

		// The second immediate tap is refused, and after the 0.9 s gap a tap is still refused
		// while the indicator shows.
		DoubleClick.Check(() => calls++);
		DoubleClick.Check(() => calls++);
		Assert.Equal(1, calls);
		Wait(0.9f);
		IndicatorManager.isDisp = true;
		DoubleClick.Check(() => calls++);
		IndicatorManager.isDisp = false;
		Assert.Equal(1, calls);

		var button = new GameObject("Button").AddComponent<Button>();
		// The listener ties the button to the list, so its clicks pass only while the list is not
		// being dragged.
		DoubleClick.AddClickListener(scroll.GetComponent<RectTransform>(), button, () => calls++);
		button.OnPointerClick(new PointerEventData());
		Assert.Equal(2, calls);
		Wait(0.9f);
		((IBeginDragHandler)scroll).OnBeginDrag(new PointerEventData());
		button.OnPointerClick(new PointerEventData());
		Assert.Equal(2, calls);
	}

	[Fact]
	public void ScrollRectExtPullAutoLoadClicksAndItems()
	{
		ScrollRectExt scroll = null;
		RectTransform content = null;
		Engine.Load(() => {
			var list = new GameObject("List", typeof(RectTransform));
			content = Child("Content", list).GetComponent<RectTransform>();
			scroll = list.AddComponent<ScrollRectExt>();
			scroll.content = content;
			scroll.scrollViewHeight = 100f;
		});
		int refresh = 0, load = 0;
		scroll.eventPullToRefresh.AddListener(() => refresh++);
		scroll.eventAutoLoad.AddListener(() => load++);
		var item = Engine.Asset("Item", typeof(RectTransform));
		item.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 120);

		// Items stack downwards: the second sits at y -120, the first item's height, and the
		// content grows to 240 high.
		ScrollRectExt.AddItem(item, content);
		var second = ScrollRectExt.AddItem(item, content);
		Assert.Equal(new Vector2(0, -120), second.anchoredPosition);
		Assert.Equal(new Vector2(0, 240), content.sizeDelta);
		Assert.Same(content, second.parent);

		content.anchoredPosition = new Vector2(0, -150);
		// A Wait lets the list's LateUpdate report the new position through onValueChanged before
		// the drag ends.
		Wait(0.05f);
		scroll.OnEndDrag(new PointerEventData());
		// Pulled to -150 does not refresh when the drag ends, but -300 does.
		Assert.Equal(0, refresh);
		content.anchoredPosition = new Vector2(0, -300);
		Wait(0.05f);
		scroll.OnEndDrag(new PointerEventData());
		Assert.Equal(1, refresh);
		Assert.Equal(0, load);
		// Scrolled to 200 triggers auto-load through the position report alone, with no drag end.
		content.anchoredPosition = new Vector2(0, 200);
		Wait(0.05f);
		Assert.Equal(1, load);

		Assert.True(scroll.IsEnableClick());
		scroll.velocity = new Vector2(0, 50);
		Wait(0.05f);
		// A touch while the list still has velocity disables clicks; once the velocity is zero a
		// touch enables them again, and beginning a drag disables them.
		TouchDown();
		Assert.False(scroll.IsEnableClick());
		scroll.velocity = new Vector2(0, 0);
		Wait(0.05f);
		TouchDown();
		Assert.True(scroll.IsEnableClick());
		((IBeginDragHandler)scroll).OnBeginDrag(new PointerEventData());
		Assert.False(scroll.IsEnableClick());
	}

	[Fact]
	public void BadgeAndIndicator()
	{
		Badge badge = null;
		GameObject badgeBase = null;
		IndicatorManager manager = null;
		Engine.Load(() => {
			var root = new GameObject("Badge", typeof(RectTransform));
			badgeBase = Child("BadgeBase", root);
			badge = root.AddComponent<Badge>();
			Engine.SetField(badge, "badgeBase", badgeBase);
			Engine.SetField(badge, "badgeText", Child("Text", badgeBase).AddComponent<Text>());
			manager = Indicator(new Sprite { name = "0" }, new Sprite { name = "1" }, new Sprite { name = "2" });
		});
		GameObject mask = manager.transform.Find("Mask").gameObject;
		Image icon = manager.GetComponent<Image>();

		Assert.False(badgeBase.activeSelf);
		// A count above 0 shows the base with the number as text, and 0 hides it.
		badge.Count = 5;
		Assert.True(badgeBase.activeSelf);
		Assert.Equal("5", badgeBase.transform.Find<Text>("Text").text);
		badge.Count = 0;
		Assert.False(badgeBase.activeSelf);
		badge.SetPos(35, 22);
		Assert.Equal(new Vector2(35, 22), badge.GetComponent<RectTransform>().anchoredPosition);

		Assert.False(mask.activeSelf);
		// Setting isDisp shows the mask and starts the icon at sprite "1". It moves to "2" after
		// 0.15 s and wraps back to "0" after another 0.1 s.
		IndicatorManager.isDisp = true;
		Assert.True(mask.activeSelf);
		Assert.Equal("1", icon.sprite.name);
		Wait(0.15f);
		Assert.Equal("2", icon.sprite.name);
		Wait(0.1f);
		Assert.Equal("0", icon.sprite.name);
		IndicatorManager.isDisp = false;
		Assert.False(IndicatorManager.isDisp);
	}

	[Fact]
	public void DemoInventoryFulfills()
	{
		var inventory = new GameObject("Inventory").AddComponent<DemoInventory>();
		// A known product id logs the money message; an unknown one logs its id as unrecognized.
		inventory.Fulfill("100.gold.coins");
		inventory.Fulfill("gems");
		Assert.True(Saw("log: You Got Money!"));
		Assert.True(Saw("log: Unrecognized productId \"gems\""));
	}
}
