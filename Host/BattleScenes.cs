using System;
using System.IO;
using UnityEngine;

// The battle scenes of the first act, the tower, the world boss and the guild raid (wave_table SceneName) and the arena's, as the host holds them: the battle object with Battle and
// MoveManager, the places the waves and the party stand on, the ground, the main camera, and the UI root with
// UIBattleHUD (data/Scenes/BattleUI.prefab.json); every other field is blank-filled as the editor's wiring would leave it.
public static class BattleScenes
{
	static readonly string[] s_Names = { "001_Forest/Act01_Stage01", "001_Forest/Act01_Stage02", "001_Forest/Act01_Stage03",
		"001_Forest/Tower01", "001_Forest/Boss01", "Arena/ArenaStage", "001_Forest/Raid01" };

	/// <summary>Adds the battle scenes to the build and puts their builder before the host's other scenes.</summary>
	public static void Install()
	{
		Application.SceneNames.AddRange(s_Names);
		Action<string, int> others = Application.SceneLoader;
		Application.SceneLoader = (name, index) =>
		{
			if (Array.Exists(s_Names, n => n == name || n.EndsWith("/" + name))) Load();
			else others(name, index);
		};
	}

	static void Load()
	{
		GameObject battle = Root("battleObject", typeof(Battle), typeof(MoveManager));
		// The music is blank clips.
		Battle script = battle.GetComponent<Battle>();
		script.BGM = Resources.Placeholder(typeof(AudioClip), "BGM") as AudioClip;
		script.WinBGM = Resources.Placeholder(typeof(AudioClip), "WinBGM") as AudioClip;
		script.LoseBGM = Resources.Placeholder(typeof(AudioClip), "LoseBGM") as AudioClip;
		for (int i = 0; i < 8; i++) Place(battle, CharacterPlace.EPLACE_TYPE.PLAYER, i, new Vector3(-3f - (i % 4) * 1.5f, 0f, (i / 4) * 2f - 1f));
		for (int i = 1; i <= 8; i++) Place(battle, CharacterPlace.EPLACE_TYPE.ENEMY, i, new Vector3(3f + ((i - 1) % 4) * 1.5f, 0f, ((i - 1) / 4) * 2f - 1f));
		GameObject ground = Add(battle, "Ground", typeof(BoxCollider));
		ground.tag = "Ground";
		// The main camera runs the intro that starts the fight (CameraController) and the talk boxes (UIBattleScript).
		GameObject cam = Root("Main Camera", typeof(Camera), typeof(CameraController), typeof(UIBattleScript));
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0f, 8f, -12f);
		Add(cam, "CameraTarget", typeof(CameraTargetController));
		// The HUD's UI root: the bars, skill buttons and zone panels it clones and finds by name (data/Scenes/BattleUI).
		GameObject ui = Prefab.Spawn(Read("BattleUI"), "UI Root");
		// The result screen the HUD clones at the end is a prefab asset (data/Scenes/BattleResult).
		ui.GetComponent<UIBattleHUD>().battleResultPrefab = Prefab.Build(Read("BattleResult"), "BattleResult");
		// A won stage's post scene: the HUD's stage entry plays it with the scenario player (data/Resources/Scenario), whose
		// last clip opens the same result screen.
		GameObject scenario = Prefab.Build(File.ReadAllText(Path.Combine(Resources.DataRoot, "Resources", "Scenario", "ScenarioPlayer.prefab.json")), "ScenarioPlayer");
		scenario.GetComponent<ScenarioPlayer>().resultPrefab = ui.GetComponent<UIBattleHUD>().battleResultPrefab;
		ui.GetComponent<UIBattleHUD>().enterStageScript.scenarioPrefab = scenario;
		// The party and stage-entry screens the result's replay and stage buttons, the continue and the HUD open are the
		// lobby's prefab assets (data/bundles/UIparty, UIdungeon).
		GameObject party = Prefab.Build(File.ReadAllText(Path.Combine(Resources.DataRoot, "bundles", "UIparty", "PartySetupPanel.prefab.json")), "PartySetupPanel");
		ResultScript result = ui.GetComponent<UIBattleHUD>().battleResultPrefab.GetComponent<ResultScript>();
		result.partyPrefab = script.partyPrefab = ui.GetComponent<UIBattleHUD>().PartyPrefab = party;
		result.battleEnterPrefab = Prefab.Build(File.ReadAllText(Path.Combine(Resources.DataRoot, "bundles", "UIdungeon", "EnterGamePanel.prefab.json")), "EnterGamePanel");
		// The arena's result panel on the result screen, its two teams wired (data/Scenes/ArenaResult).
		GameObject arenaResult = Prefab.Build(Read("ArenaResult"), "ArenaResult");
		arenaResult.transform.parent = result.transform;
		result.arenaResultScript = arenaResult.GetComponent<ArenaResultScript>();
		// The world boss's result panel: the score, the play time and each hero's damage (data/Scenes/BattleUIWorldBossResult).
		GameObject worldBossResult = Prefab.Build(Read("BattleUIWorldBossResult"), "WorldBossResult");
		worldBossResult.transform.parent = result.transform;
		result.worldBossResultScript = worldBossResult.GetComponent<WorldBossResultScript>();
		foreach (GameObject root in new[] { battle, cam }) Prefab.Complete(root);
		// As a loaded scene: every object is wired before the first Awake.
		foreach (GameObject root in new[] { cam, ui, battle }) root.SetActive(true);
	}

	static string Read(string prefab)
	{
		return File.ReadAllText(Path.Combine(Resources.DataRoot, "Scenes", prefab + ".prefab.json"));
	}

	static GameObject Root(string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	static GameObject Add(GameObject parent, string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	static void Place(GameObject battle, CharacterPlace.EPLACE_TYPE type, int index, Vector3 position)
	{
		GameObject go = Add(battle, type + "Place" + index, typeof(CharacterPlace));
		go.tag = "Place";
		go.transform.position = position;
		CharacterPlace place = go.GetComponent<CharacterPlace>();
		place.PlaceType = type;
		place.PlaceIndex = index;
	}
}
