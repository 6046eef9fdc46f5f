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

	public static void Install()
	{
		Application.SceneNames.Clear();
		Application.SceneNames.AddRange(new[] { Splash, Title, WorldMap });
		Application.SceneLoader = Load;
		BattleScenes.Install();
	}

	static void Load(string name, int index)
	{
		GameObject root;
		if (name == Title) root = BuildTitle();
		else if (name == WorldMap || WorldMap.EndsWith("/" + name)) { BuildChatManager(); root = BuildWorldMap(); }
		else { Debug.LogWarning("Scene '" + name + "' (" + index + ") is not held by this host"); return; }
		Prefab.Complete(root);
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
		return root;
	}

	// "000_WorldMap/WorldMap": the lobby, WorldMapScript on the UI root, with the UI camera under it. The fade panel is
	// a texture; the town holds the four places of the party's heroes; the BGM is a blank clip; the summon panel starts
	// closed; the summon card fields hold prefabs (assets), kept out of play.
	static GameObject BuildWorldMap()
	{
		GameObject root = Add(null, "UI Root", typeof(UIRoot));
		Add(root, "Camera", typeof(Camera), typeof(UICamera));
		WorldMapScript map = root.AddComponent<WorldMapScript>();
		Wire(map, "summonScript", Hidden(Add(root, "SummonPanel", typeof(SummonScript))).GetComponent<SummonScript>());
		Wire(map, "summonCardPrefab", Hidden(Add(root, "SummonCard", typeof(SummonCardScript))).GetComponent<SummonCardScript>());
		Wire(map, "summonCard10Prefab", Hidden(Add(root, "SummonCard10", typeof(ElevenSummonScript))).GetComponent<ElevenSummonScript>());
		Wire(map, "fadePanel", Add(root, "FadePanel", typeof(UITexture), typeof(StartFadeScript)).GetComponent<StartFadeScript>());
		Wire(map, "BGM", Resources.Placeholder(typeof(AudioClip), "BGM"));
		Wire(map, "previewCamForInv", Hidden(Add(root, "PreviewCamForInv", typeof(Camera))));
		GameObject town = Add(root, "TownMap");
		Wire(map, "TownMap", town);
		GameObject heroes = Add(town, "HeroPositions");
		map.hero_positions = new[] { Add(heroes, "Hero0"), Add(heroes, "Hero1"), Add(heroes, "Hero2"), Add(heroes, "Hero3") };
		return root;
	}

	// The lobby's chat connection: a root object ChatManager.Instance() finds by name.
	static void BuildChatManager()
	{
		GameObject chat = Add(null, "chatManagerObject", typeof(ChatManager));
		Prefab.Complete(chat);
		chat.SetActive(true);
	}

	static void Wire(Component c, string field, object value)
	{
		c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(c, value);
	}
}
