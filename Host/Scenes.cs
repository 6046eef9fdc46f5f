using System;
using System.Reflection;
using UnityEngine;

// The scenes of the build, as the host holds them: only their root objects and the scripts on them, wired where a
// script needs a particular component; every other field is blank-filled as the editor's wiring would leave it.
public static class Scenes
{
	public const string Splash = "Splash";
	public const string Title = "Title";
	public const string WorldMap = "000_WorldMap/WorldMap";
	public const string Catalogue = "Catalogue/CatalogueStageWithN2";
	public const string HallOfHonor = "HallOfHonor/ArenaGlory";

	public static void Install()
	{
		Application.SceneNames.Clear();
		Application.SceneNames.AddRange(new[] { Splash, Title, WorldMap });
		Application.SceneLoader = Load;
		BattleScenes.Install();
		Application.SceneNames.Add(Catalogue);
		Application.SceneNames.Add(HallOfHonor);
	}

	static void Load(string name, int index)
	{
		GameObject root;
		if (name == Title) { BuildBugReport(); root = BuildTitle(); }
		else if (name == WorldMap || WorldMap.EndsWith("/" + name)) { BuildChatManager(); root = BuildWorldMap(); }
		else if (name == Catalogue || Catalogue.EndsWith("/" + name)) root = BuildCatalogue();
		else if (name == HallOfHonor || HallOfHonor.EndsWith("/" + name)) root = Prefab.Spawn(System.IO.File.ReadAllText(System.IO.Path.Combine(Resources.DataRoot, "Scenes", "ArenaGlory.prefab.json")), "UI Root");
		else { Debug.LogWarning("Scene '" + name + "' (" + index + ") is not held by this host"); return; }
		Prefab.Complete(root);
		if (root.GetComponent<WorldMapScript>() != null) WireLobbyHeader(root.GetComponent<WorldMapScript>());
		// As a loaded scene: every object is wired before the first Awake.
		root.SetActive(true);
	}

	static GameObject Add(GameObject parent, string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		if (parent == null) go.SetActive(false);
		else go.transform.parent = parent.transform;
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	static GameObject Button(GameObject parent, string name, MonoBehaviour target, string handler)
	{
		GameObject go = Add(parent, name, typeof(UIButton));
		go.GetComponent<UIButton>().onClick.Add(new EventDelegate(target, handler));
		return go;
	}

	static GameObject Hidden(GameObject go)
	{
		go.SetActive(false);
		return go;
	}

	// Scene 1: the title, TitleScript under the 2D UI root's camera.
	static GameObject BuildTitle()
	{
		GameObject root = Add(null, "UI Root (2D)", typeof(UIRoot));
		GameObject cam = Add(root, "Camera", typeof(Camera), typeof(UICamera));
		GameObject go = Add(cam, "Title");
		TitleScript title = go.AddComponent<TitleScript>();
		title.statusLabel = Hidden(Add(go, "Status", typeof(UILabel), typeof(UILocalize), typeof(TweenAlpha)));
		title.startLabel = Hidden(Add(go, "StartLabel", typeof(UILabel)));
		title.firstLoginButton = Hidden(Add(go, "FirstLogin"));
		Button(title.firstLoginButton, "LoginButton", title, "OnPushStart");
		Button(title.firstLoginButton, "GuestStartButton", title, "OnPushGuestStart");
		title.nicknameBox = Hidden(Add(go, "NicknameBox"));
		GameObject input = Add(title.nicknameBox, "Input", typeof(UIInput));
		input.GetComponent<UIInput>().label = Add(input, "Label", typeof(UILabel)).GetComponent<UILabel>();
		Button(title.nicknameBox, "OkButton", title, "OnNickname");
		title.TermObj = Hidden(Add(go, "Terms"));
		// The terms' two agreement toggles, each handing itself to its handler, and the two links.
		Toggle(title.TermObj, "Term1", title, "OnToggleTermButton1");
		Toggle(title.TermObj, "Term2", title, "OnToggleTermButton2");
		Button(title.TermObj, "TermLink", title, "OnTermLink");
		Button(title.TermObj, "PrivacyLink", title, "OnPrivacyLink");
		// The test-ID box (OnTestIDButton opens it): its input, and the OK handing the input to InputTestIDOK.
		title.TestIDInputObject = Hidden(Add(go, "TestIDBox"));
		GameObject testId = Add(title.TestIDInputObject, "TestIDInput", typeof(UIInput));
		testId.GetComponent<UIInput>().label = Add(testId, "Label", typeof(UILabel)).GetComponent<UILabel>();
		Button(title.TestIDInputObject, "TestIDOkButton", title, "InputTestIDOK").GetComponent<UIButton>().onClick[0].parameters[0] = new EventDelegate.Parameter(testId.GetComponent<UIInput>());
		return root;
	}

	static GameObject Toggle(GameObject parent, string name, MonoBehaviour target, string handler)
	{
		GameObject go = Add(parent, name, typeof(UIToggle));
		EventDelegate call = new EventDelegate(target, handler);
		call.parameters[0] = new EventDelegate.Parameter(go.GetComponent<UIToggle>());
		go.GetComponent<UIToggle>().onChange.Add(call);
		return go;
	}

	// "000_WorldMap/WorldMap": the lobby, WorldMapScript on the UI root (a panel, as NGUI's root is), with the UI camera under it. The fade panel is
	// a texture; the town holds the four places of the party's heroes; the BGM is a blank clip; the summon panel starts
	// closed; the summon card fields hold prefabs (assets), kept out of play.
	static GameObject BuildWorldMap()
	{
		GameObject root = Add(null, "UI Root", typeof(UIRoot), typeof(UIPanel));
		Add(root, "Camera", typeof(Camera), typeof(UICamera));
		WorldMapScript map = root.AddComponent<WorldMapScript>();
		Wire(map, "summonScript", Hidden(Add(root, "SummonPanel", typeof(SummonScript))).GetComponent<SummonScript>());
		Wire(map, "summonCardPrefab", Hidden(Add(root, "SummonCard", typeof(SummonCardScript))).GetComponent<SummonCardScript>());
		Wire(map, "summonCard10Prefab", Hidden(Add(root, "SummonCard10", typeof(ElevenSummonScript))).GetComponent<ElevenSummonScript>());
		// The lobby's header (MyInfoScript): the player's resources and the chat, mail and option buttons; its worldScript is the lobby.
		MyInfoScript header = Add(root, "MyInfo", typeof(MyInfoScript)).GetComponent<MyInfoScript>();
		header.worldScript = map;
		header.dungeonCostLabel = new[] { Add(header.gameObject, "dungeonCostLabel", typeof(UILabel)).GetComponent<UILabel>() };
		Wire(map, "myInfoScript", header);
		Wire(map, "fadePanel", Add(root, "FadePanel", typeof(UITexture), typeof(StartFadeScript)).GetComponent<StartFadeScript>());
		Wire(map, "BGM", Resources.Placeholder(typeof(AudioClip), "BGM"));
		Wire(map, "previewCamForInv", Hidden(Add(root, "PreviewCamForInv", typeof(Camera))));
		GameObject town = Add(root, "TownMap");
		Wire(map, "TownMap", town);
		GameObject heroes = Add(town, "HeroPositions");
		map.hero_positions = new[] { Add(heroes, "Hero0"), Add(heroes, "Hero1"), Add(heroes, "Hero2"), Add(heroes, "Hero3") };
		// The shop and dungeon submenus under one object carrying their SubmenuScript (the submenus' buttons' target, which
		// OpenShopSubMenu and OpenDungeonSubMenu find as the dungeon submenu's parent), under the camera, beneath the screens.
		GameObject submenus = Add(root.transform.Find("Camera").gameObject, "SubMenus", typeof(SubmenuScript));
		Wire(map, "ShopSubMenu", Add(submenus, "ShopSubMenu"));
		Wire(map, "DungeonSubMenus", Add(submenus, "DungeonSubMenus"));
		// The middle menu (event, festival, monthly card and attendance-package buttons) under the camera, beneath the screens
		// opened later: the package button template it clones (a tap runs its OnButtonClicked), and the festival button's collider it switches.
		MiddleMenuScript middle = Add(root.transform.Find("Camera").gameObject, "MiddleMenu", typeof(MiddleMenuScript)).GetComponent<MiddleMenuScript>();
		Wire(map, "middleMenu", middle.gameObject);
		middle.AttendancePackageBase = Hidden(Add(middle.gameObject, "AttendancePackageBase", typeof(AttendancePackageMiddleMenuButton), typeof(UIButton)));
		middle.AttendancePackageBase.GetComponent<UIButton>().onClick.Add(new EventDelegate(middle.AttendancePackageBase.GetComponent<AttendancePackageMiddleMenuButton>(), "OnButtonClicked"));
		middle.FestivalButtonObject = Add(middle.gameObject, "FestivalButtonObject", typeof(BoxCollider));
		// Beside it the hot-time and buff buttons, each opening its panel; their containers show how many are on.
		HotTimeScript hotTime = Add(middle.transform.parent.gameObject, "HotTime", typeof(HotTimeScript), typeof(UIButton)).GetComponent<HotTimeScript>();
		hotTime.GetComponent<UIButton>().onClick.Add(new EventDelegate(hotTime, "OnOpen"));
		hotTime.HotTimeContainer = Add(hotTime.gameObject, "HotTimeContainer");
		hotTime.InfoLabel = Add(hotTime.HotTimeContainer, "InfoLabel", typeof(UILabel)).GetComponent<UILabel>();
		BuffTimeScript buffTime = Add(middle.transform.parent.gameObject, "BuffTime", typeof(BuffTimeScript), typeof(UIButton)).GetComponent<BuffTimeScript>();
		buffTime.GetComponent<UIButton>().onClick.Add(new EventDelegate(buffTime, "OnOpen"));
		buffTime.BuffTimeContainer = Add(buffTime.gameObject, "BuffTimeContainer");
		buffTime.InfoLabel = Add(buffTime.BuffTimeContainer, "InfoLabel", typeof(UILabel)).GetComponent<UILabel>();
		// The way back from a visited town, which the visit shows.
		Wire(map, "returnMyWorldBtn", Hidden(Button(middle.transform.parent.gameObject, "ReturnMyWorldBtn", map, "CloseOtherUser")));
		return root;
	}

	// The title scene's bug reporter (dev mode; it keeps itself across scenes): its button, and the report panel with the
	// screenshot, the message input and the send and cancel buttons.
	static void BuildBugReport()
	{
		GameObject go = Add(null, "BugReport");
		BugReportScript report = go.AddComponent<BugReportScript>();
		report.ButtonWidget = Button(go, "BugButton", report, "OnBugReport").AddComponent<UIWidget>();
		report.ReportPanel = Hidden(Add(go, "ReportPanel"));
		report.CapturedScreen = Add(report.ReportPanel, "CapturedScreen", typeof(UITexture)).GetComponent<UITexture>();
		report.MessageInput = Add(report.ReportPanel, "MessageInput", typeof(UIInput)).GetComponent<UIInput>();
		report.MessageInput.label = Add(report.MessageInput.gameObject, "Label", typeof(UILabel)).GetComponent<UILabel>();
		Button(report.ReportPanel, "ReportSendButton", report, "OnSend");
		Button(report.ReportPanel, "ReportCancelButton", report, "OnCancel");
		Prefab.Complete(go);
		go.SetActive(true);
	}

	// "Catalogue/CatalogueStageWithN2": the hero catalogue (WorldMapScript.OnGoCatalogue), the UI root with its camera and the
	// catalogue screen, and the main camera that frames the model (data/Scenes/CatalogueStageWithN2).
	static GameObject BuildCatalogue()
	{
		return Prefab.Spawn(System.IO.File.ReadAllText(System.IO.Path.Combine(Resources.DataRoot, "Scenes", "CatalogueStageWithN2.prefab.json")), "UI Root");
	}

	// The lobby's chat connection: a root object ChatManager.Instance() finds by name.
	static void BuildChatManager()
	{
		GameObject chat = Add(null, "chatManagerObject", typeof(ChatManager));
		Prefab.Complete(chat);
		chat.SetActive(true);
	}

	// The lobby's header: its chat, mail and option prefab fields and its my-info popup are None, as the lobby scene wires
	// them, so its buttons open the lobby's own panels (the lobby opens the my-info panel from its bundle).
	static void WireLobbyHeader(WorldMapScript map)
	{
		MyInfoScript header = (MyInfoScript)typeof(WorldMapScript).GetField("myInfoScript", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(map);
		foreach (GameObject blank in new[] { header.ChatPrefab, header.MailPrefab, header.OptionPrefab, header.myInfoPopup.gameObject }) UnityEngine.Object.DestroyImmediate(blank);
		header.ChatPrefab = header.MailPrefab = header.OptionPrefab = null;
		header.myInfoPopup = null;
	}

	static void Wire(Component c, string field, object value)
	{
		c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(c, value);
	}
}
