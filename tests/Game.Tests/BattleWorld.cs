using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// What a battle needs that the repository does not hold, handed in as the game would load it: the stage map
// and the prefabs of units, towers, bullets and effects (engine assets, registered at the paths BundleManager
// and PrefabPool load them from), and the stage definition (hidden; a _StageLevel given to
// StageInfoLoader.set_stage). Start loads "play" through the example's scene list.
public static class BattleWorld
{
	// The map in map units; the battle shows it 1.25 times larger (battle-local point = map point x 1.25).
	// Two paths from left to right, three waypoints each (none at the origin, which Agent's path search takes
	// for "no point").
	public static readonly Vector3[][] PATHS =
	{
		new[] { new Vector3(-400f, 8f), new Vector3(0f, 8f), new Vector3(400f, 8f) },
		new[] { new Vector3(-400f, -280f), new Vector3(0f, -280f), new Vector3(400f, -280f) },
	};
	// btnSite1 covers the middle of path 1 within an archer's range; btnSite2 reaches no path.
	public static readonly Vector3[] SITES = { new Vector3(0f, 70f), new Vector3(400f, 200f) };
	// Where hero 1 stands: out of reach of both paths.
	public static readonly Vector3 HERO = new Vector3(0f, 200f);
	public const int STAGE = 3;
	// mon20 (525 hp in story mode) outlasts a bomb or a thunderbolt.
	public static readonly string[] MONSTERS = { "mon1", "mon2", "mon20" };

	static bool s_registered;

	/// <summary>A level: lives, gold, stars at star2 / all lives left, towers up to grade 2, the waves.</summary>
	public static _StageLevel Level(int lives, int gold, params _StageWave[] waves)
	{
		_StageLevel level = new _StageLevel { nLife = lives, nGold = gold, nMaxTowerGrade = 2, star2 = lives / 2, star3 = lives };
		level.listWaves.AddRange(waves);
		return level;
	}

	/// <summary>A wave: the monsters on path (1-based), one a second from the start; the last ends the wave.</summary>
	public static _StageWave Wave(int path, params string[] monsters)
	{
		_StageWave wave = new _StageWave();
		OnPath(wave, path, monsters);
		wave.listPathAttacks[0].listttacks[monsters.Length - 1].isLastAttackInThisWave = true;
		return wave;
	}

	/// <summary>More monsters of the wave on another path, at the same times.</summary>
	public static _StageWave OnPath(this _StageWave wave, int path, params string[] monsters)
	{
		_StagePathAttack attack = new _StagePathAttack { id = path };
		for (int i = 0; i < monsters.Length; i++)
			attack.listttacks.Add(new _StageAttack { fDelay = i, strMonName = monsters[i] });
		wave.listPathAttacks.Add(attack);
		return wave;
	}

	/// <summary>Starts the battle on the level: a story stage, or a mode ("infinity") when given, with hero 1 at
	/// its first grade and no hero 2; returns once Start is done and the first wave waits.</summary>
	public static KgGameLogic Start(_StageLevel level, int stage = STAGE, string mode = "")
	{
		Register(stage);
		Globals g = Globals.instance();
		g.m_level = stage;
		g.m_mode = mode;
		g.m_eDifficulty = Globals.DIFFICULTY.Story;
		g.firstHeroIndex = 1;
		g.secondHeroIndex = 0;
		g.gameSpeed = 1;
		DataManager.instance().get_unit_user_data(1, "Hero", true);
		BundleManager.instance().load_stage(mode == "" ? "stage/stage" + stage : "stage/stage_" + mode);
		StageInfoLoader.instance().set_stage(level);
		SceneBuilder.RegisterAll();
		SceneManager.LoadScene(PlayScene.NAME);
		if (!EngineHost.RunUntil(() => KgGameLogic.instance() != null && KgGameLogic.instance().m_bAwakeFinished, 10f))
			throw new TimeoutException("the battle did not start");
		EngineHost.Step(2);
		return KgGameLogic.instance();
	}

	/// <summary>Leaves the battle for an empty scene, the game unpaused, at speed 1, in story mode.</summary>
	public static void Leave()
	{
		KgGameLogic logic = KgGameLogic.instance();
		if (logic != null)
		{
			logic.resume();
			logic.set_game_speed(1);
		}
		KgGameLogic.s_isGameOver = false;
		Globals.instance().m_mode = string.Empty;
		EngineHost.RegisterScene("BattleWorldEmpty", () => { });
		SceneManager.LoadScene("BattleWorldEmpty");
		EngineHost.Step();
	}

	/// <summary>The monsters on the field.</summary>
	public static List<MonProc> Monsters()
	{
		return MonProc.s_listMonster.FindAll(m => m != null);
	}

	/// <summary>A map site button (1-based) of the running battle.</summary>
	public static Button Site(int id)
	{
		return KgGameLogic.instance().m_mapCanvas.transform.Find("btnSites/btnSite" + id).GetComponent<Button>();
	}

	/// <summary>A tap on the site, then on the tower twice (range, then build); the tower built.</summary>
	public static Agent Build(ScenePlay play, int site, string key)
	{
		Site(site).onClick.Invoke();
		play.m_popupTowerBuild.on_btn_build(key);
		play.m_popupTowerBuild.on_btn_build(key);
		return Agent.s_listTower[Agent.s_listTower.Count - 1];
	}

	// ---- assets -------------------------------------------------------------------------------------------

	static GameObject s_map;

	static void Register(int stage)
	{
		if (s_map == null)
			s_map = Map();
		EngineHost.RegisterAsset("stage/stage" + stage + "/CanvasLevel_" + stage, s_map);
		EngineHost.RegisterAsset("stage/stage_infinity/CanvasLevel_infinity", s_map);
		if (s_registered) return;
		s_registered = true;

		List<GameObject> prefabs = new List<GameObject>();
		foreach (string mon in MONSTERS)
			prefabs.Add(Unit("avatar/Monster/" + mon, typeof(MonProc)));
		GameObject hero = Unit("avatar/Warrior/hero1", typeof(HeroProc), typeof(AStar));
		Child(hero, "btnSelect", typeof(Image), typeof(Button));
		prefabs.Add(hero);
		prefabs.Add(Tower("tower/AT_1", typeof(ArcherTower)));
		prefabs.Add(Tower("tower/AT_2", typeof(ArcherTower)));
		prefabs.Add(Tower("tower/CT_1", typeof(CannonTower)));
		prefabs.Add(Tower("tower/BT_1", typeof(BarrackTower)));
		prefabs.Add(Unit("avatar/Warrior/war1", typeof(WarriorProc)));
		prefabs.Add(Asset("prefab/Bullet/blt_arrow_1", typeof(BltArrow)));
		// The controls: mercenary 1 with its summon effect, the super bomb's bombs and the thrown bomb.
		prefabs.Add(Unit("avatar/Warrior/mer1", typeof(MercenaryProc)));
		prefabs.Add(Asset("prefab/Bullet/blt_super_bomb", typeof(BltBomb)));
		Asset("avatar/Warrior/EFF_SummonMercenary", typeof(SkeletonAnimation), typeof(MeshRenderer));
		Asset("prefab/Bullet/sprBigBomb", typeof(SpriteRenderer));
		foreach (GameObject prefab in prefabs)
			EngineHost.FillBlanks(prefab);

		Asset("s_play/Prefabs/sprGold", typeof(SkeletonAnimation));
		Asset("s_play/Prefabs/Text_Gold", typeof(Text));
		Asset("s_play/Prefabs/portal", typeof(Animator));
		Asset("prefab/Effect/sprBombMark", typeof(SpriteRenderer));
		Asset("prefab/Bullet/sprArrowGround0", typeof(SpriteRenderer));
		foreach (string key in new[] { "Button_HonPath", "Button_FollowStart" })
			Child(Asset("s_play/Prefabs/" + key, typeof(FollowButton), typeof(Image), typeof(Button)), "imgDisabled", typeof(Image));
	}

	// The stage canvas: "heroPos" (its children are the hero points), "imgBG" (a child per path, its children
	// the waypoints), "btnSites", "Tree" and "Goal".
	static GameObject Map()
	{
		GameObject map = Asset("stage/CanvasLevel", typeof(Canvas), typeof(GraphicRaycaster));
		((RectTransform)map.transform).sizeDelta = new Vector2(1600f, 1000f);
		map.transform.localScale = new Vector3(1.25f, 1.25f, 1f);
		Child(map, "heroPos/hero1").transform.localPosition = HERO;
		for (int i = 0; i < PATHS.Length; i++)
			for (int j = 0; j < PATHS[i].Length; j++)
				Child(map, "imgBG/path" + (i + 1) + "/" + j).transform.localPosition = PATHS[i][j];
		for (int i = 0; i < SITES.Length; i++)
		{
			GameObject site = Child(map, "btnSites/btnSite" + (i + 1), typeof(Image), typeof(Button));
			site.transform.localPosition = SITES[i];
			((RectTransform)site.transform).sizeDelta = new Vector2(80f, 60f);
		}
		Child(map, "Tree");
		Child(map, "Goal");
		return map;
	}

	// A tower: a unit with "imgArea" and its menu button "btnTower", two levels under the tower.
	static GameObject Tower(string path, Type type)
	{
		GameObject tower = Unit(path, type);
		Child(tower, "imgArea").SetActive(false);
		tower.GetComponent<Agent>().m_btnTower = Child(tower, "menu/btnTower", typeof(Image), typeof(Button)).GetComponent<Button>();
		return tower;
	}

	/// <summary>A unit prefab at an asset path with the parts Agent reads that blanks cannot stand for: its
	/// skeleton and body, back, effects (with "imgIce"), the hp bar and level badge each under its own object.
	/// Add its own parts, then EngineHost.FillBlanks(prefab) sets the other inspector references.</summary>
	public static GameObject Unit(string path, params Type[] components)
	{
		GameObject go = Asset(path, components);
		Agent agent = go.GetComponent<Agent>();
		agent.m_unit = Child(go, "unit").transform;
		agent.m_skeletonUnit = Child(go, "unit/skeleton", typeof(SkeletonAnimation), typeof(MeshRenderer)).GetComponent<SkeletonAnimation>();
		agent.m_meshUnit = agent.m_skeletonUnit.GetComponent<MeshRenderer>();
		agent.m_back = Child(go, "back").transform;
		agent.m_effect = Child(go, "effect").transform;
		Child(go, "effect/imgIce", typeof(SpriteRenderer));
		agent.m_progBG = Child(go, "bar/progBG", typeof(Image)).transform;
		agent.m_txtInfinityLevel = Child(go, "badge/txtLevel", typeof(Text)).GetComponent<Text>();
		return go;
	}

	/// <summary>A prefab (kept out of the scene) at an asset path, with its components.</summary>
	public static GameObject Asset(string path, params Type[] components)
	{
		GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
		EngineHost.RegisterAsset(path, go);
		foreach (Type t in components)
			go.AddComponent(t);
		return go;
	}

	/// <summary>The object at a path under parent ("a/b"), made with its missing parents.</summary>
	public static GameObject Child(GameObject parent, string path, params Type[] components)
	{
		Transform t = parent.transform;
		foreach (string part in path.Split('/'))
		{
			Transform next = t.Find(part);
			if (next == null)
			{
				next = new GameObject(part).transform;
				next.SetParent(t, false);
			}
			t = next;
		}
		foreach (Type c in components)
			t.gameObject.AddComponent(c);
		return t.gameObject;
	}
}
