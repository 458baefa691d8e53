/*
 * Builds the game's objects in code rather than from scene files. Load first registers three sound
 * clips, then hands Engine.Load a callback that does the rest. The callback registers the title
 * and purchase screens as prefabs. It then creates a System root holding the network, indicator,
 * sound, purchase and push-token objects, and a Canvas holding GameActivity, its web view object
 * and a five-button footer. Child creates every object with its components under a parent, and
 * Engine.SetField fills each script's serialized fields by name.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's scene and prefabs, built as Unity's scene and prefab files would hold them.
/// </summary>
public static class GameScene
{
	public static void Load()
	{
		foreach (string clip in new[] { "bgm_title", "bgm_common", "bgm_teamwork" }) {
			// Each clip is registered under "Sound/" plus its name, so "bgm_title" is reachable as
			// "Sound/bgm_title".
			Engine.Register("Sound/" + clip, new AudioClip { name = clip });
		}

		// Nothing in this block runs here; it runs when Engine.Load calls it back, with the two
		// prefabs registered before any scene object is made.
		Engine.Load(() => {
			Engine.Register("Prefab/ActivityTitle", TitlePrefab());
			Engine.Register("Prefab/ActivityPurchase", PurchasePrefab());

			var system = new GameObject("System");
			Child("NetworkObject_Api", system).AddComponent<NetworkRequest>();

			// The indicator object holds Mask, which holds Icon. The manager gets the mask object,
			// the icon's Image and eight sprites named loading_0 to loading_7.
			var indicator = Child("IndicatorManager", system, typeof(RectTransform));
			var mask = Child("Mask", indicator, typeof(RectTransform), typeof(Image));
			var icon = Child("Icon", mask, typeof(RectTransform), typeof(Image));
			var indicatorManager = indicator.AddComponent<IndicatorManager>();
			Engine.SetField(indicatorManager, "maskObj", mask);
			Engine.SetField(indicatorManager, "imgLoadIcon", icon.GetComponent<Image>());
			Engine.SetField(indicatorManager, "sprLoadIcon", Enumerable.Range(0, 8).Select(i => new Sprite { name = "loading_" + i }).ToArray());

			Child("SoundManager", system).AddComponent<SoundManager>();
			Child("IAPManager", system).AddComponent<IAPManager>();
			Child("PushTokenManager", system).AddComponent<PushTokenManager>();

			// Canvas hangs under a new root named "Main Camera", so a footer button's path is Main
			// Camera/Canvas/GameActivity/Footer/Button1.
			var canvas = Child("Canvas", new GameObject("Main Camera"), typeof(RectTransform));
			var game = Child("GameActivity", canvas, typeof(RectTransform));
			var activity = game.AddComponent<GameActivity>();
			// This object gets no component here; Program's js command finds it by this name and
			// only acts once a WebViewObject component is on it.
			Child("WebViewObject", game);
			var footer = Child("Footer", game, typeof(RectTransform));
			footer.GetComponent<RectTransform>().sizeDelta = new Vector2(640, 100);
			var buttons = new Transform[5];
			for (int i = 0; i < buttons.Length; i++) {
				var button = Child("Button" + (i + 1), footer, typeof(RectTransform), typeof(Button));
				// The listener receives i + 1, so Button1 calls OnClickWebViewButton(1) and
				// Button5 calls it with 5.
				button.GetComponent<Button>().onClick.AddPersistentListener(activity, "OnClickWebViewButton", i + 1);
				buttons[i] = button.transform;
			}
			// The badge prefab is handed straight to the field and, unlike the two screens, is
			// never registered with Engine.Register.
			Engine.SetField(activity, "PrefabBadge", BadgePrefab());
			Engine.SetField(activity, "ObjFooter", footer);
			Engine.SetField(activity, "TrsFooterBtn", buttons);
		});
	}

	/// <summary>
	/// A GameObject with its components, already parented.
	/// </summary>
	public static GameObject Child(string name, GameObject parent, params Type[] components)
	{
		var child = new GameObject(name, components);
		// Passing false keeps the child's local position, rotation and scale as they are instead
		// of adjusting them to keep its world placement.
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	static GameObject BadgePrefab()
	{
		// The Badge root holds BadgeBase with an Image, which holds Text; the Badge component is
		// given the base object and that Text.
		var badge = Engine.Asset("Badge", typeof(RectTransform));
		var badgeBase = Child("BadgeBase", badge, typeof(RectTransform), typeof(Image));
		var text = Child("Text", badgeBase, typeof(RectTransform), typeof(Text));
		var component = badge.AddComponent<Badge>();
		Engine.SetField(component, "badgeBase", badgeBase);
		Engine.SetField(component, "badgeText", text.GetComponent<Text>());
		return badge;
	}

	static GameObject TitlePrefab()
	{
		var title = Engine.Asset("ActivityTitle", typeof(RectTransform), typeof(Image));
		var activity = title.AddComponent<TitleActivity>();
		var start = Child("StartButton", title, typeof(RectTransform), typeof(Button));
		Child("Text", start, typeof(RectTransform), typeof(Text)).GetComponent<Text>().text = "TAP TO START";
		// OnClickStart takes no argument, so the listener is added without one.
		start.GetComponent<Button>().onClick.AddPersistentListener(activity, "OnClickStart");
		return title;
	}

	static GameObject PurchasePrefab()
	{
		var shop = Engine.Asset("ActivityPurchase", typeof(RectTransform), typeof(Image));
		var activity = shop.AddComponent<PurchaseActivity>();
		var list = Child("List", shop, typeof(RectTransform));
		// The list is 600 by 800, and each item below is 600 by 120.
		list.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 800);
		var content = Child("Content", list, typeof(RectTransform));
		var scroll = list.AddComponent<ScrollRectExt>();
		// Items added to the list go under Content, since this is the content the purchase screen
		// passes to AddItem.
		scroll.content = content.GetComponent<RectTransform>();
		var close = Child("CloseButton", shop, typeof(RectTransform), typeof(Button));
		Child("Text", close, typeof(RectTransform), typeof(Text)).GetComponent<Text>().text = "閉じる";
		close.GetComponent<Button>().onClick.AddPersistentListener(activity, "OnClickClose");
		var law = Child("LawButton", shop, typeof(RectTransform), typeof(Button));
		Child("Text", law, typeof(RectTransform), typeof(Text)).GetComponent<Text>().text = "特定商取引法に基づく表記";
		law.GetComponent<Button>().onClick.AddPersistentListener(activity, "OnClickLaw");

		// Item is a separate asset, not a child of the shop. PurchaseActivity copies it once per
		// product and fills its Name, Coin and Price texts.
		var item = Engine.Asset("Item", typeof(RectTransform), typeof(Button));
		item.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 120);
		foreach (string name in new[] { "Name", "Coin", "Price" }) {
			Child(name, item, typeof(RectTransform), typeof(Text));
		}
		Engine.SetField(activity, "scrollList", scroll);
		Engine.SetField(activity, "prefabItem", item);
		return shop;
	}
}
