/*
 * Runs one battle unit: hit points, damage and death, target selection and attacker links, skill
 * triggers, stun and freeze, and Spine animation playback. Unity lifecycle calls reset the unit on
 * enable, where new_state builds the idle and trigger state machines, and tear it down on disable.
 * Update advances the sequence and passive state managers each frame unless the game is paused or
 * the unit is neutralized. A skill goes from search_target, which fills target lists through
 * get_skill_target and the get_target_* scans over static unit lists, into fn_melee and
 * calc_damage, which end in damage on the target; a target whose HP reaches zero runs dead and its
 * death coroutine. Spine animation events start coroutines by name, passing the skill that
 * play_ani stored on the animation.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base unit that subclasses extend. The virtual hooks (_check_move, _add_attacker,
/// _release_attacker, _dead, _update_exp, _update_dir, _set_speed_agent, the co_state_* coroutines)
/// are empty or wait a single step here.
/// </summary>
public class Agent : KgUnit
{
	[HideInInspector]
	public int m_grade = 1;

	[HideInInspector]
	public ObscuredInt m_nGrowthLevel = 0;

	[HideInInspector]
	public ObscuredInt m_infinityLevel = 0;

	public bool m_isAttackInTheAir;

	public Transform m_progBG;

	public GameObject m_shadow;

	public Transform m_back;

	public Transform m_unit;

	public Transform m_effect;

	public Transform m_front;

	public SkeletonAnimation m_skeletonUnit;

	public MeshRenderer m_meshUnit;

	public Launcher[] m_launchers;

	public AudioSource m_audioSourceLoop;

	public AudioSource m_audioSource;

	public AudioClip[] m_audioClip;

	public Button m_btnTower;

	/// <summary>
	/// When a monster scan finds a unit with this flag inside the range, it clears m_isInvisible
	/// and resets the tint to white, so the unit becomes visible to towers.
	/// </summary>
	public bool m_isInvisibleToTower;

	/// <summary>
	/// The first get_target_monster overload skips monsters with this flag when the scanning unit
	/// is a tower.
	/// </summary>
	protected bool m_isInvisible;

	/// <summary>
	/// When set, every physical branch of calc_damage returns false before any damage is dealt.
	/// </summary>
	public bool m_immunePhysic;

	/// <summary>
	/// When set, the "map" and "amap" branches of calc_damage return false without damage.
	/// </summary>
	public bool m_immuneMagic;

	public Text m_txtInfinityLevel;

	[HideInInspector]
	public string m_strDataKey = string.Empty;

	[HideInInspector]
	public int m_nExp;

	/// <summary>
	/// Units with this flag are left out of every target scan and are dropped from attacker lists
	/// by update_attacker.
	/// </summary>
	[HideInInspector]
	public bool m_isUnAttackable;

	/// <summary>
	/// Two agents on the same side never become each other's target or attacker. In
	/// get_skill_target, mySide on side 0 or an enemy scan from side 1 reads s_listAlly. Side 1
	/// also takes the long death animation in co_dead.
	/// </summary>
	[HideInInspector]
	public int m_side;

	/// <summary>
	/// Animation that play_ani queues after a one-shot and that co_state_idle loops.
	/// </summary>
	public string m_idle = "idle";

	/// <summary>
	/// Kept in 0..m_fMaxHp by add_hp, add_hp_p and update_hp. damage subtracts first and clamps
	/// afterwards.
	/// </summary>
	protected float m_fHp;

	protected float m_fMaxHp;

	protected E_ATTACK_TYPE m_attackType;

	[HideInInspector]
	public Vector3 m_posDamage;

	/// <summary>
	/// Cached in _Awake so animation lengths can be looked up by name.
	/// </summary>
	private Spine.SkeletonData m_skeletonData;

	[HideInInspector]
	public _UnitInfo m_unitInfo;

	[HideInInspector]
	public _UnitStat m_unitStat;

	/// <summary>
	/// Working combat stats. init_buff rebuilds them from m_unitStat at the current level, and
	/// damage runs that through OnBuff before each hit.
	/// </summary>
	[HideInInspector]
	public _UnitCurStat m_curData;

	/// <summary>
	/// Range modifiers applied to every range in this class: fAttackRangeP scales the base range,
	/// then fAttackRange adds a flat amount.
	/// </summary>
	[HideInInspector]
	public _UnitCurStatRate m_curRate;

	[HideInInspector]
	public Dictionary<int, _UnitCurStatRate> m_skillBuff = new Dictionary<int, _UnitCurStatRate>();

	/// <summary>
	/// Main behaviour machine holding one named state (idle, move_back, attack). new_state resets
	/// it to idle.
	/// </summary>
	protected KgStateManager m_stateSequence = new KgStateManager();

	/// <summary>
	/// Runs co_state_trigger, which polls m_unitInfo.arrTrigger every frame.
	/// </summary>
	protected KgStateManager m_stateTrigger = new KgStateManager();

	/// <summary>
	/// Holds passive skills added by init_passive and add_passive_skill, updated each frame in
	/// Update.
	/// </summary>
	protected KgStatePassiveManager m_statePassive = new KgStatePassiveManager();

	protected bool m_isCoolTime;

	/// <summary>
	/// Killed and cleared in disable_agent. Its timeScale follows the game speed in _set_speed.
	/// </summary>
	protected Tween m_tweenCoolTime;

	/// <summary>
	/// Queue of skill ids; element 0 is the next skill. Enter skills are added in _Start.
	/// get_next_skill_id refills it from arrLoopSkill, or with -1 when there are none. Triggers
	/// push skills onto its front.
	/// </summary>
	protected List<int> m_listSkillLoop = new List<int>();

	/// <summary>
	/// Seeded with Unity random values in _Awake.
	/// </summary>
	protected RandomDewdney m_rand = new RandomDewdney();

	/// <summary>
	/// Agents that registered as attacking this unit through add_attacker. Used to retarget when
	/// the current target is released.
	/// </summary>
	protected List<Agent> m_listAttacker = new List<Agent>();

	/// <summary>
	/// Current target. set_target, release_attacker, check_attacker and get_skill_target change it.
	/// </summary>
	protected Agent m_target;

	protected float m_targetDirectionX = 10000f;

	protected bool m_isInvinsible;

	/// <summary>
	/// Killed and cleared in disable_agent, and its timeScale follows the game speed.
	/// </summary>
	protected Tween m_tweenMove;

	protected bool m_isMovePaused;

	[HideInInspector]
	public Vector3 m_vStandByPos;

	protected Vector3 m_vLookAt;

	/// <summary>
	/// Skeleton scale captured in _Awake. It is restored after the hit shrink in co_damaged and
	/// again in enable_agent.
	/// </summary>
	protected Vector3 m_orgScale;

	/// <summary>
	/// Facing sign, +1 or -1. set_direction writes it into m_unit's x scale, and get_damage_pos
	/// uses it to mirror offsets.
	/// </summary>
	protected float m_fDirection = 1f;

	[HideInInspector]
	public Button m_btnSite { get; set; }

	public eTowerType m_towerType;

	[HideInInspector]
	public bool m_isSimulate;

	protected int m_idSite = -1;

	/// <summary>
	/// Denominators of the ellipse test in check_area and check_barrack_area, so they act as
	/// squared half-axes along x and y.
	/// </summary>
	protected float m_areaXrp;

	protected float m_areaYrp;

	/// <summary>
	/// Cleared when the idle state starts and set when the attack state starts.
	/// </summary>
	public bool isReadyToFight { get; protected set; }

	/// <summary>
	/// First tint of the hit flash in co_damaged. COLOR_DAMAGE2 follows a step later, then white.
	/// </summary>
	protected static Color COLOR_DAMAGE = new Color(0.75f, 0f, 0f);

	protected static Color COLOR_DAMAGE2 = new Color(0.5f, 0f, 0f);

	public static float s_fDelayBetweenLaunchers = 0.125f;

	protected static Color32 s_colorAreaActivated = new Color32(byte.MaxValue, 30, 53, 134);

	protected static int[] s_expLevel = new int[9] { 100, 220, 370, 570, 820, 1140, 1470, 1870, 2370 };

	protected static int[] s_expPerTowerLevel = new int[9] { 100, 300, 800, 2000, 3500, 5000, 7000, 9000, 12000 };

	protected static Vector2[] s_posY = new Vector2[8]
	{
		new Vector2(30f, 12f),
		new Vector2(34f, -16f),
		new Vector2(38f, 16f),
		new Vector2(44f, 0f),
		new Vector2(38f, -20f),
		new Vector2(64f, 0f),
		new Vector2(58f, 6f),
		new Vector2(60f, -18f)
	};

	/// <summary>
	/// Static registries shared by all agents. set_game_pause walks all three, and the tower and
	/// ally lists feed the target scans and the self_destruct blast.
	/// </summary>
	public static List<Agent> s_listTower = new List<Agent>();

	public static List<Agent> s_listAlly = new List<Agent>();

	public static List<Agent> s_listEnemy = new List<Agent>();

	/// <summary>
	/// Position at the last update_dir call, so the next call can derive the movement direction.
	/// </summary>
	protected Vector3 m_vOldPos;

	protected Vector3 m_vDirection;

	/// <summary>
	/// Counts nested stuns so co_stun returns its effect only when none remain. m_freezeCount does
	/// the same for the ice sprite.
	/// </summary>
	private int m_stunCount;

	private int m_freezeCount;

	/// <summary>
	/// Invoked every unpaused, non-neutralized frame in Update. enable_agent clears it.
	/// </summary>
	public BuffDelegate OnBuffUI;

	/// <summary>
	/// damage invokes this without a null check before subtracting HP, so a handler must be set.
	/// enable_agent sets it to init_buff.
	/// </summary>
	public BuffDelegate OnBuff;

	/// <summary>
	/// A target counts as valid when it is non-null and not dead. The null check uses the Unity
	/// equality operator, so destroyed objects also fail.
	/// </summary>
	public static bool is_valid(Agent warTarget)
	{
		if (null == warTarget || warTarget.is_dead())
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Pauses or resumes every registered tower, ally and enemy. Resuming passes true to resume.
	/// </summary>
	public static void set_game_pause(bool _pause)
	{
		if (_pause)
		{
			for (int i = 0; i < s_listTower.Count; i++)
			{
				s_listTower[i].pause();
			}
			for (int j = 0; j < s_listAlly.Count; j++)
			{
				s_listAlly[j].pause();
			}
			for (int k = 0; k < s_listEnemy.Count; k++)
			{
				s_listEnemy[k].pause();
			}
		}
		else
		{
			for (int l = 0; l < s_listTower.Count; l++)
			{
				s_listTower[l].resume(true);
			}
			for (int m = 0; m < s_listAlly.Count; m++)
			{
				s_listAlly[m].resume(true);
			}
			for (int n = 0; n < s_listEnemy.Count; n++)
			{
				s_listEnemy[n].resume(true);
			}
		}
	}

	public float get_max_hp()
	{
		return m_fMaxHp;
	}

	public float get_hp()
	{
		return m_fHp;
	}

	/// <summary>
	/// Returns false for a heal on a unit already at full HP. Otherwise it adds the amount, clamps
	/// to 0..max and returns true. It does not refresh the HP bar; update_hp does that.
	/// </summary>
	public bool add_hp(float _hp)
	{
		if (_hp > 0f && m_fHp == m_fMaxHp)
		{
			return false;
		}
		m_fHp += _hp;
		if (m_fHp > m_fMaxHp)
		{
			m_fHp = m_fMaxHp;
		}
		if (m_fHp < 0f)
		{
			m_fHp = 0f;
		}
		return true;
	}

	/// <summary>
	/// Same as add_hp, but the amount is a fraction of max HP. For example, 0.25 on a max of 200
	/// adds 50, and -0.1 removes 20.
	/// </summary>
	public bool add_hp_p(float _hp)
	{
		if (_hp > 0f && m_fHp == m_fMaxHp)
		{
			return false;
		}
		m_fHp += m_fMaxHp * _hp;
		if (m_fHp > m_fMaxHp)
		{
			m_fHp = m_fMaxHp;
		}
		if (m_fHp < 0f)
		{
			m_fHp = 0f;
		}
		return true;
	}

	public _UnitCurStat get_data()
	{
		return m_curData;
	}

	public int get_id_site()
	{
		return m_idSite;
	}

	private void Awake()
	{
		_Awake();
	}

	/// <summary>
	/// init_unit runs before anything else here. The damage anchor is read from the "d_pos" child
	/// of m_unit.
	/// </summary>
	protected void _Awake()
	{
		init_unit();
		m_rand.init(Random.Range(1001, 65535), 9999u, (uint)Random.Range(1001, 65535), 10000u);
		m_orgScale = m_skeletonUnit.transform.localScale;
		Transform damagePos = m_unit.Find("d_pos");
		if ((bool)damagePos)
		{
			m_posDamage = damagePos.localPosition;
		}
		else
		{
			m_posDamage = Vector3.zero;
		}
		if ((bool)m_skeletonUnit)
		{
			m_skeletonData = m_skeletonUnit.skeletonDataAsset.GetSkeletonData(quiet: true);
		}
	}

	private void Start()
	{
		_Start();
	}

	/// <summary>
	/// Subscribes handle_spine_event to the skeleton's events and queues the enter skills ahead of
	/// any loop skills. _Destroy removes the subscription.
	/// </summary>
	protected void _Start()
	{
		if ((bool)m_skeletonUnit && m_skeletonUnit.state != null)
		{
			m_skeletonUnit.state.Event += handle_spine_event;
			if (m_unitInfo.arrEnterSkill != null)
			{
				int count = m_unitInfo.arrEnterSkill.Length;
				for (int i = 0; i < count; i++)
				{
					m_listSkillLoop.Add(m_unitInfo.arrEnterSkill[i]);
				}
			}
			m_skeletonUnit.skeleton.SetSlotsToSetupPose();
		}
	}

	/// <summary>
	/// Both state updates and the buff UI callback are skipped while the game is paused or while
	/// stun or freeze has neutralized the unit.
	/// </summary>
	private void Update()
	{
		if (!KgGameLogic.is_game_paused() && !m_isNeutralized)
		{
			m_stateSequence.update_state();
			m_statePassive.update_state();
			if (OnBuffUI != null)
			{
				OnBuffUI(this);
			}
		}
	}

	private void OnDestroy()
	{
		_Destroy();
	}

	/// <summary>
	/// Unsubscribes the event handler that _Start added, under the same null guards.
	/// </summary>
	protected void _Destroy()
	{
		if ((bool)m_skeletonUnit && m_skeletonUnit.state != null)
		{
			m_skeletonUnit.state.Event -= handle_spine_event;
		}
	}

	private void OnEnable()
	{
		enable_agent();
	}

	/// <summary>
	/// Resets the unit for reuse from a pool. With _dead true, level, exp and fDamageBase are kept
	/// and the other flags are reset as usual. OnBuff goes back to init_buff, and new_state
	/// restarts the idle and trigger states.
	/// </summary>
	protected void enable_agent(bool _dead = false)
	{
		enable_unit();
		m_isMovePaused = false;
		if (!_dead)
		{
			m_nLevel = 0;
			m_nExp = 0;
			m_curData.fDamageBase = 0f;
		}
		m_infinityLevel = 0;
		m_isUnAttackable = false;
		if (m_progBG != null)
		{
			m_progBG.parent.gameObject.SetActive(value: true);
		}
		if ((bool)m_shadow)
		{
			m_shadow.SetActive(value: true);
		}
		if ((bool)m_skeletonUnit)
		{
			m_skeletonUnit.transform.localScale = m_orgScale;
		}
		if ((bool)m_txtInfinityLevel)
		{
			m_txtInfinityLevel.transform.parent.gameObject.SetActive(value: false);
		}
		OnBuffUI = null;
		OnBuff = init_buff;
		new_state();
	}

	private void OnDisable()
	{
		disable_agent();
	}

	/// <summary>
	/// Stops every state, coroutine, pending Invoke and tween, and clears stun and freeze counters.
	/// It then breaks attacker links in both directions before disable_unit runs.
	/// </summary>
	protected void disable_agent()
	{
		m_stateSequence.clear_state();
		m_stateTrigger.clear_state();
		m_statePassive.clear_state();
		StopAllCoroutines();
		CancelInvoke();
		if (m_tweenCoolTime != null)
		{
			m_tweenCoolTime.Kill();
			m_tweenCoolTime = null;
		}
		if (m_tweenMove != null)
		{
			m_tweenMove.Kill();
			m_tweenMove = null;
		}
		m_isCoolTime = false;
		m_isMovePaused = false;
		m_isNeutralized = false;
		m_neutralizedCount = 0;
		m_stunCount = 0;
		m_freezeCount = 0;
		// Each attacker drops this unit from its own list and target. That call does not touch
		// this unit's list, so the forward loop is fine and the list is cleared afterwards.
		for (int i = 0; i < m_listAttacker.Count; i++)
		{
			m_listAttacker[i].release_attacker(this);
		}
		m_listAttacker.Clear();
		if (m_target != null)
		{
			m_target.release_attacker(this);
			m_target = null;
		}
		// Hides every child under m_back and m_effect, which includes pooled effects parented
		// there.
		for (int j = 0; j < m_back.childCount; j++)
		{
			m_back.GetChild(j).gameObject.SetActive(value: false);
		}
		for (int k = 0; k < m_effect.childCount; k++)
		{
			m_effect.GetChild(k).gameObject.SetActive(value: false);
		}
		if ((bool)m_audioSourceLoop && (bool)m_audioSourceLoop.clip)
		{
			m_audioSourceLoop.Stop();
		}
		disable_unit();
	}

	protected override void _pause()
	{
		m_skeletonUnit.timeScale = 0f;
		if ((bool)m_audioSourceLoop && (bool)m_audioSourceLoop.clip)
		{
			m_audioSourceLoop.Stop();
		}
	}

	/// <summary>
	/// The skeleton's rate becomes m_unitTimeScale times the base timeScale. The loop clip restarts
	/// only if sound is on.
	/// </summary>
	protected override void _resume()
	{
		float timeScale = base.timeScale;
		m_skeletonUnit.timeScale = m_unitTimeScale * timeScale;
		if (Globals.instance().soundOn && (bool)m_audioSourceLoop && (bool)m_audioSourceLoop.clip)
		{
			m_audioSourceLoop.Play();
		}
	}

	/// <summary>
	/// For example, m_unitTimeScale 0.8 and _timeScale 2 give the skeleton a rate of 1.6. Both
	/// audio sources are pitched to 2, and the two tweens run at 2.
	/// </summary>
	protected override void _set_speed(float _timeScale)
	{
		m_skeletonUnit.timeScale = m_unitTimeScale * _timeScale;
		_set_speed_agent(_timeScale);
		if (m_tweenCoolTime != null)
		{
			m_tweenCoolTime.timeScale = _timeScale;
		}
		if (m_tweenMove != null)
		{
			m_tweenMove.timeScale = _timeScale;
		}
		if ((bool)m_audioSourceLoop && (bool)m_audioSourceLoop.clip)
		{
			m_audioSourceLoop.pitch = _timeScale;
		}
		if ((bool)m_audioSource)
		{
			m_audioSource.pitch = _timeScale;
		}
	}

	protected virtual void _set_speed_agent(float _timeScale)
	{
	}

	/// <summary>
	/// Movement per unit of game time, scaled by the unit's current timeScale.
	/// </summary>
	public float get_move_speed()
	{
		return m_curData.fSpeed * base.timeScale;
	}

	public virtual void init_data(string strKey, bool _simulate = false)
	{
	}

	/// <summary>
	/// Sets the level directly, adds level × 0.02 to fDamageBase, and shows the label only when the
	/// level is above 0.
	/// </summary>
	public void set_infinity_level(int _level)
	{
		m_infinityLevel = _level;
		add_damage((int)m_infinityLevel * 0.02f);
		if ((bool)m_txtInfinityLevel)
		{
			m_txtInfinityLevel.transform.parent.gameObject.SetActive((int)m_infinityLevel > 0);
			m_txtInfinityLevel.text = string.Empty + m_infinityLevel;
		}
	}

	/// <summary>
	/// A barrack first forwards the level-up to each of its non-null warriors, then raises its own
	/// level.
	/// </summary>
	public void add_infinity_level()
	{
		if (m_towerType == eTowerType.eTYPE_BARRACK)
		{
			BarrackTower barrack = GetComponent<BarrackTower>();
			for (int i = 0; i < barrack.m_warriors.Length; i++)
			{
				if ((bool)barrack.m_warriors[i])
				{
					barrack.m_warriors[i].add_infinity_level_warrior();
				}
			}
		}
		m_infinityLevel++;
		add_damage((int)m_infinityLevel * 0.02f);
		if ((bool)m_txtInfinityLevel)
		{
			m_txtInfinityLevel.transform.parent.gameObject.SetActive((int)m_infinityLevel > 0);
			m_txtInfinityLevel.text = string.Empty + m_infinityLevel;
		}
	}

	public void add_damage(float _damage)
	{
		m_curData.fDamageBase += _damage;
	}

	public virtual Agent get_parent_tower()
	{
		return null;
	}

	public virtual Vector3 get_base_pos()
	{
		return m_vStandByPos;
	}

	public virtual void move_to_stand_by_pos(Vector3 vStandByPos)
	{
	}

	public Agent get_target()
	{
		return m_target;
	}

	/// <summary>
	/// Ignores the current target and any agent of the same side. Only unit types below TOWER
	/// register as attackers on the new target, and _check_move is called after the change.
	/// </summary>
	public void set_target(Agent _target)
	{
		if (!(m_target == _target) && _target.m_side != m_side)
		{
			m_target = _target;
			if (m_target != null && m_unitType < E_UNIT_TYPE.TOWER)
			{
				m_target.add_attacker(this);
			}
			_check_move();
		}
	}

	protected virtual void _check_move()
	{
	}

	public int get_attacker_count()
	{
		return m_listAttacker.Count;
	}

	/// <summary>
	/// Rejects same-side fighters, fighters already listed, and fighters out of both move ranges.
	/// For example, with ranges 100 and 80, a distance of 90 is accepted because it is within 100;
	/// 120 is rejected.
	/// </summary>
	public void add_attacker(Agent _fighter)
	{
		if (_fighter.m_side == m_side)
		{
			return;
		}
		float distance = Vector3.Distance(_fighter.transform.localPosition, base.transform.localPosition);
		if (distance > m_unitStat.fMoveRange[0] && distance > _fighter.m_unitStat.fMoveRange[0])
		{
			return;
		}
		for (int i = m_listAttacker.Count - 1; i >= 0; i--)
		{
			if (m_listAttacker[i] == _fighter)
			{
				return;
			}
		}
		m_listAttacker.Add(_fighter);
		_add_attacker(_fighter);
	}

	protected virtual void _add_attacker(Agent _fighter)
	{
	}

	/// <summary>
	/// Returns the fighter's list index, -1 when it is only the current target, and -2 when it is
	/// neither.
	/// </summary>
	public int get_attacker_index(Agent _fighter)
	{
		for (int i = m_listAttacker.Count - 1; i >= 0; i--)
		{
			if (m_listAttacker[i] == _fighter)
			{
				return i;
			}
		}
		if (m_target == _fighter)
		{
			return -1;
		}
		return -2;
	}

	/// <summary>
	/// Removes _target from the attacker list. If it was also the current target, the target is
	/// cleared, _release_attacker runs, and the first remaining attacker, if any, becomes the new
	/// target.
	/// </summary>
	public void release_attacker(Agent _target)
	{
		for (int i = m_listAttacker.Count - 1; i >= 0; i--)
		{
			if (m_listAttacker[i] == _target)
			{
				m_listAttacker.Remove(_target);
				if (m_target == _target)
				{
					m_target = null;
					_release_attacker(_target);
					if (m_listAttacker.Count > 0)
					{
						m_target = m_listAttacker[0];
					}
				}
				return;
			}
		}
		if (m_target == _target)
		{
			m_target = null;
			_release_attacker(_target);
			if (m_listAttacker.Count > 0)
			{
				m_target = m_listAttacker[0];
			}
		}
	}

	protected virtual void _release_attacker(Agent _target)
	{
	}

	/// <summary>
	/// Iterates backwards so removals do not skip entries. A non-null invalid or unattackable
	/// attacker also has this unit released on its side.
	/// </summary>
	public void update_attacker()
	{
		for (int i = m_listAttacker.Count - 1; i >= 0; i--)
		{
			if (!is_valid(m_listAttacker[i]) || m_listAttacker[i].m_isUnAttackable)
			{
				if (m_listAttacker[i] != null)
				{
					m_listAttacker[i].release_attacker(this);
					m_listAttacker.Remove(m_listAttacker[i]);
				}
				else
				{
					m_listAttacker.RemoveAt(i);
				}
			}
		}
	}

	/// <summary>
	/// Returns true when it sends the unit home. This happens when there is no target (or the
	/// target became invalid), no attackers remain, and the 2D distance home is over 1. Over 128
	/// uses move_to_stand_by_pos and anything shorter the move_back state; at 150 the first is
	/// used, at 60 the second, and at 0.5 nothing moves.
	/// </summary>
	protected virtual bool check_attacker()
	{
		if (m_target == null)
		{
			if (get_attacker_count() == 0)
			{
				float distance = Vector2.Distance(base.transform.localPosition, m_vStandByPos);
				if (distance > 1f)
				{
					if (distance > 128f)
					{
						move_to_stand_by_pos(m_vStandByPos);
					}
					else
					{
						m_stateSequence.new_state("move_back", co_state_move_back());
					}
					return true;
				}
			}
		}
		else if (!is_valid(m_target))
		{
			m_target = null;
			update_attacker();
			if (get_attacker_count() == 0)
			{
				float distance = Vector2.Distance(base.transform.localPosition, m_vStandByPos);
				if (distance > 1f)
				{
					if (distance > 128f)
					{
						move_to_stand_by_pos(m_vStandByPos);
					}
					else
					{
						m_stateSequence.new_state("move_back", co_state_move_back());
					}
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Rebuilds the working stats from the base stats at the current level. OnBuff points here
	/// after enable.
	/// </summary>
	public virtual void init_buff(Agent _target)
	{
		m_unitStat.copy_data(ref m_curData, (int)m_nLevel);
	}

	/// <summary>
	/// Zero or less clamps to 0 and calls dead. Full HP clamps and hides the bar; anything between
	/// shows it. The fill is HP/max, so 30 of 120 gives 0.25.
	/// </summary>
	public void update_hp(eTowerType bulletType, GameObject bullet = null)
	{
		if (m_fHp <= 0f)
		{
			m_fHp = 0f;
			dead(bulletType, bullet);
		}
		else if (m_fHp >= m_fMaxHp)
		{
			m_fHp = m_fMaxHp;
			if ((bool)m_progBG)
			{
				m_progBG.parent.gameObject.SetActive(value: false);
			}
		}
		else if ((bool)m_progBG)
		{
			m_progBG.parent.gameObject.SetActive(value: true);
		}
		if ((bool)m_progBG)
		{
			m_progBG.GetComponent<Image>().fillAmount = m_fHp / m_fMaxHp;
		}
	}

	/// <summary>
	/// Returns false when invincible, already dead or inactive. Otherwise it refreshes stats
	/// through OnBuff, subtracts the damage, starts the hit flash only if the unit survives a
	/// positive hit, handles kill rewards, then lets update_hp decide on death.
	/// </summary>
	public bool damage(Agent _attacker, float fDamage, eTowerType bulletType = eTowerType.eTYPE_NONE, GameObject bullet = null)
	{
		if (m_isInvinsible)
		{
			return false;
		}
		if (is_dead() || !base.isActiveAndEnabled)
		{
			return false;
		}
		OnBuff(this);
		m_fHp -= fDamage;
		if (m_fHp > 0f)
		{
			if (fDamage > 0f)
			{
				StartCoroutine(co_damaged(bulletType, bullet));
			}
		}
		else if (_attacker != null)
		{
			// The killer receives this unit's giveExp.
			_attacker.update_exp(m_unitInfo.giveExp);
			// A killer of type NORMAL or above whose first skill has a "summon" function spawns
			// monsters on this kill. The monster id and the count come from the param arrays at
			// the clamped level index.
			if (_attacker.m_unitType >= E_UNIT_TYPE.NORMAL && _attacker.m_unitInfo.arrSkills[0].funcs.ContainsKey("summon"))
			{
				MonProc mproc = (MonProc)_attacker;
				_FuncParam summonFunc = _attacker.m_unitInfo.arrSkills[0].funcs["summon"];
				int index = summonFunc.param["summon"].Length - 1;
				if (index > m_nLevel)
				{
					index = (int)m_nLevel;
				}
				string monId = summonFunc.param["summon"][index];
				index = summonFunc.param["count"].Length - 1;
				if (index > m_nLevel)
				{
					index = (int)m_nLevel;
				}
				int count = int.Parse(summonFunc.param["count"][index]);
				for (int i = 0; i < count; i++)
				{
					KgGameLogic.instance().summon_monster(monId, mproc);
				}
			}
		}
		// Runs after the kill bookkeeping so that dead, and its cleanup, comes last.
		update_hp(bulletType, bullet);
		// A unit whose first skill has "self_destruct" deals that function's damage, once it has
		// reached zero HP, to every living, attackable ally within the radius. The radius is 100
		// unless a "radius" param is given.
		if (m_fHp <= 0f && m_unitInfo.arrSkills[0].funcs.ContainsKey("self_destruct"))
		{
			_FuncParam func = m_unitInfo.arrSkills[0].funcs["self_destruct"];
			float range = 100f;
			if (func.param.ContainsKey("radius"))
			{
				int radiusIndex = func.param["radius"].Length - 1;
				if (radiusIndex > m_nLevel)
				{
					radiusIndex = (int)m_nLevel;
				}
				range = float.Parse(func.param["radius"][radiusIndex]);
			}
			for (int j = 0; j < s_listAlly.Count; j++)
			{
				Agent agent = s_listAlly[j];
				float distance = Vector2.Distance(agent.transform.localPosition, base.transform.localPosition);
				if (!agent.is_dead() && !agent.m_isUnAttackable && range > distance)
				{
					calc_damage(ref func, agent, false, null);
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Hit flash over a few steps: dark red tint with the skeleton shrunk to 7/8 (scale 1 becomes
	/// 0.875), then a darker tint, then back to white at the original scale. Arrow and magic hits
	/// also spawn a pooled spark at the "death" bone, or at the damage anchor, that returns to the
	/// pool after 2 seconds.
	/// </summary>
	protected IEnumerator co_damaged(eTowerType bulletType, GameObject bullet)
	{
		yield return StartCoroutine(co_wait_for_time(0f));
		m_skeletonUnit.skeleton.SetColor(COLOR_DAMAGE);
		m_skeletonUnit.transform.localScale = m_orgScale * 7f / 8f;
		if (bulletType == eTowerType.eTYPE_ARCHER)
		{
			GameObject hitEffect = PrefabPool.instance().pop_unit("Eff_Hit_Arrow");
			hitEffect.transform.SetParent(m_effect, worldPositionStays: false);
			Spine.Bone bone = m_skeletonUnit.skeleton.FindBone("death");
			if (bone != null)
			{
				hitEffect.transform.position = m_skeletonUnit.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY));
			}
			else
			{
				hitEffect.transform.localPosition = m_posDamage;
			}
			hitEffect.SetActive(value: true);
			PrefabPool.instance().return_to_pool("Eff_Hit_Arrow", hitEffect, 2f);
		}
		else if (bulletType == eTowerType.eTYPE_MAGIC)
		{
			GameObject hitEffect = PrefabPool.instance().pop_unit("Eff_Hit_Magic");
			hitEffect.transform.SetParent(m_effect, worldPositionStays: false);
			Spine.Bone bone = m_skeletonUnit.skeleton.FindBone("death");
			if (bone != null)
			{
				hitEffect.transform.position = m_skeletonUnit.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY));
			}
			else
			{
				hitEffect.transform.localPosition = m_posDamage;
			}
			hitEffect.SetActive(value: true);
			PrefabPool.instance().return_to_pool("Eff_Hit_Magic", hitEffect, 2f);
		}
		yield return StartCoroutine(co_wait_for_time(0f));
		m_skeletonUnit.skeleton.SetColor(COLOR_DAMAGE2);
		yield return StartCoroutine(co_wait_for_time(0f));
		m_skeletonUnit.skeleton.SetColor(Color.white);
		m_skeletonUnit.transform.localScale = m_orgScale;
	}

	/// <summary>
	/// Marks the unit dead, tears down state through disable_agent, hides the HP bar and shadow,
	/// runs the _dead hook and resets speed to 1. The death coroutine starts only if the object is
	/// still active.
	/// </summary>
	public void dead(eTowerType bulletType, GameObject _bullet)
	{
		m_isDied = true;
		disable_agent();
		if (m_progBG != null)
		{
			m_progBG.parent.gameObject.SetActive(value: false);
		}
		if ((bool)m_shadow)
		{
			m_shadow.SetActive(value: false);
		}
		_dead();
		update_speed(1f);
		if (base.isActiveAndEnabled)
		{
			StartCoroutine(co_dead(bulletType, _bullet));
		}
	}

	public virtual void _dead()
	{
	}

	/// <summary>
	/// For side 1 it notifies the game logic, plays "death" with a weapon-specific pooled effect,
	/// waits out the animation, plays "death_idle" for 3 seconds and then "death_end" if present,
	/// and releases after 0.5. Other sides go through _co_dead.
	/// </summary>
	protected virtual IEnumerator co_dead(eTowerType bulletType, GameObject _bullet)
	{
		yield return StartCoroutine(co_wait_for_time(0f));
		if (m_side == 1)
		{
			KgGameLogic.instance().StartCoroutine(KgGameLogic.instance().co_monster_killed(base.gameObject));
			float duration = set_ani("death");
			if (bulletType == eTowerType.eTYPE_CANNON)
			{
				Spine.Bone bone = m_skeletonUnit.skeleton.FindBone("death");
				if (bone != null)
				{
					Vector3 position = m_skeletonUnit.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY));
					GameObject deathEffect = PrefabPool.instance().pop_unit("Eff_DeathByCannon");
					deathEffect.transform.SetParent(m_effect, worldPositionStays: false);
					deathEffect.transform.position = position;
					deathEffect.SetActive(value: true);
					PrefabPool.instance().return_to_pool("Eff_DeathByCannon", deathEffect, 3f);
				}
			}
			else if (bulletType == eTowerType.eTYPE_ARCHER)
			{
				Spine.Bone bone = m_skeletonUnit.skeleton.FindBone("death_archer");
				if (bone != null)
				{
					GameObject deathEffect = PrefabPool.instance().pop_unit("Eff_DeathByArcher");
					deathEffect.transform.SetParent(m_effect, worldPositionStays: false);
					deathEffect.SetActive(value: true);
					BoneFollower follower = deathEffect.GetComponent<BoneFollower>();
					follower.followBoneRotation = false;
					follower.boneName = "death_archer";
					follower.SkeletonRenderer = m_skeletonUnit;
					deathEffect.transform.Find("spineEff").GetComponent<MeshRenderer>().sortingOrder = m_meshUnit.sortingOrder;
					PrefabPool.instance().return_to_pool("Eff_DeathByArcher", deathEffect, 3.25f);
				}
			}
			else if (bulletType == eTowerType.eTYPE_MAGIC)
			{
				Spine.Bone bone = m_skeletonUnit.skeleton.FindBone("death");
				if (bone != null)
				{
					Vector3 position = m_skeletonUnit.transform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY));
					GameObject deathEffect = PrefabPool.instance().pop_unit("Eff_DeathByMagic");
					deathEffect.transform.SetParent(m_effect, worldPositionStays: false);
					deathEffect.transform.position = position;
					deathEffect.SetActive(value: true);
					PrefabPool.instance().return_to_pool("Eff_DeathByMagic", deathEffect, 3f);
				}
			}
			yield return StartCoroutine(co_wait_for_time(duration));
			// Looked up in the skeleton data because set_ani reports 0 for a missing animation.
			Spine.Animation animation = m_skeletonData.FindAnimation("death_idle");
			if (animation != null)
			{
				m_skeletonUnit.state.SetAnimation(0, "death_idle", loop: true);
				yield return StartCoroutine(co_wait_for_time(3f));
				yield return StartCoroutine(co_wait_for_time(set_ani("death_end")));
			}
			m_skeletonUnit.skeleton.SetColor(Color.white);
			release(0.5f);
			yield break;
		}
		float fWait = 0f;
		m_skeletonUnit.skeleton.SetColor(Color.white);
		_co_dead(fWait);
	}

	/// <summary>
	/// Release waits for the death animation plus 0.5. A 1.2 second death, for example, gives
	/// release(1.7).
	/// </summary>
	protected virtual void _co_dead(float _wait)
	{
		_wait += set_ani("death");
		if (Globals.instance().soundOn && (bool)m_audioSource && m_audioClip.Length > 1 && (bool)m_audioClip[0])
		{
			m_audioSource.PlayOneShot(m_audioClip[0]);
		}
		release(_wait + 0.5f);
	}

	/// <summary>
	/// The Unity null check makes calls on a destroyed agent do nothing. A WARRIOR also gives an
	/// integer share of the exp to each living hero inside its 200 by 150 ellipse, so 100 exp over
	/// 3 heroes adds 33 to each hero's m_nExp.
	/// </summary>
	public void update_exp(int _giveExp)
	{
		if (this == null)
		{
			return;
		}
		if (m_unitType == E_UNIT_TYPE.WARRIOR)
		{
			List<HeroProc> heroes = new List<HeroProc>();
			for (int i = 0; i < HeroProc.s_listHero.Count; i++)
			{
				if (HeroProc.s_listHero[i] != null)
				{
					HeroProc hero = HeroProc.s_listHero[i].GetComponent<HeroProc>();
					if (!(null == hero) && !hero.is_dead() && check_area(hero.transform.localPosition, 200f * 200f, 150f * 150f))
					{
						heroes.Add(hero);
					}
				}
			}
			if (heroes.Count > 0)
			{
				int share = _giveExp / heroes.Count;
				for (int j = 0; j < heroes.Count; j++)
				{
					HeroProc heroProc = heroes[j];
					heroProc.m_nExp += share;
					heroProc._update_exp(_giveExp);
				}
			}
		}
		m_nExp += _giveExp;
		_update_exp(_giveExp);
	}

	public virtual void _update_exp(int _giveExp)
	{
	}

	/// <summary>
	/// Direction is the normalized movement since the last call, and zero if the unit did not move.
	/// Sorting order falls as y rises, so y 100 gives 380 and y 10.3 gives 470, and lower units
	/// draw in front.
	/// </summary>
	public void update_dir()
	{
		m_vDirection = base.transform.localPosition - m_vOldPos;
		m_vDirection.Normalize();
		_update_dir();
		m_vOldPos = base.transform.localPosition;
		if (null != m_meshUnit)
		{
			m_meshUnit.sortingOrder = 480 - (int)(m_vOldPos.y + 0.5f);
		}
	}

	protected virtual void _update_dir()
	{
	}

	/// <summary>
	/// Equal x keeps the old facing. Otherwise it faces +1 when looking to the right and -1 when
	/// looking to the left.
	/// </summary>
	protected void set_direction(float fCurX, float fLookAtX)
	{
		if (fCurX != fLookAtX)
		{
			m_fDirection = ((!(fCurX < fLookAtX)) ? (-1) : 1);
			m_unit.localScale = new Vector3(m_fDirection, 1f, 1f);
		}
	}

	public Vector3 get_direction()
	{
		return m_vDirection;
	}

	public float direction()
	{
		return m_fDirection;
	}

	/// <summary>
	/// Returns an offset, not a position. Direction (1,0), duration 0.5, game speed 2 and move
	/// speed 30 give (30,0,0).
	/// </summary>
	public Vector3 predict_position(float _duration)
	{
		return get_direction() * (_duration * KgGameLogic.get_game_speed() * get_move_speed());
	}

	/// <summary>
	/// Mirrors the x of the anchor by facing, so an anchor at (10,20) becomes (-10,20) when the
	/// unit faces left.
	/// </summary>
	public Vector3 get_damage_pos()
	{
		Vector3 result = m_posDamage;
		result.x *= m_fDirection;
		return result;
	}

	/// <summary>
	/// Falls back to the unit's own GameObject when m_unit has no "d_pos" child.
	/// </summary>
	public GameObject get_damage_pos_object()
	{
		Transform damagePos = m_unit.Find("d_pos");
		if ((bool)damagePos)
		{
			return damagePos.gameObject;
		}
		return base.gameObject;
	}

	/// <summary>
	/// Show and hide the "imgArea" child while the stand-by position is being chosen.
	/// </summary>
	public void on_ready_reset_stand_by_pos()
	{
		base.transform.Find("imgArea").gameObject.SetActive(value: true);
	}

	public void on_cancel_reset_stand_by_pos()
	{
		base.transform.Find("imgArea").gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Scales every path point by 1.25 and finds the nearest point without UnAttackable. It then
	/// samples the segments to its neighbours and returns whichever candidate lies closest to
	/// ptTowerPos. A zero vector means "no candidate", so a neighbour or result at the origin is
	/// ignored.
	/// </summary>
	protected Vector2 calculate_closest_point_through_path(Vector2 ptTowerPos, Transform[] vPoints)
	{
		Vector2 closest = Vector2.zero;
		Vector2 prev = Vector2.zero;
		Vector2 next = Vector2.zero;
		float minDistance = 10000f;
		for (int i = 0; i < vPoints.Length; i++)
		{
			if (!(vPoints[i].GetComponent<UnAttackable>() != null))
			{
				Vector3 point = vPoints[i].localPosition;
				point.x *= 1.25f;
				point.y *= 1.25f;
				float distance = Vector2.Distance(ptTowerPos, point);
				if (distance < minDistance)
				{
					minDistance = distance;
					closest = point;
					if (i > 0)
					{
						prev = vPoints[i - 1].localPosition;
						prev.x *= 1.25f;
						prev.y *= 1.25f;
					}
					if (i < vPoints.Length - 1)
					{
						next = vPoints[i + 1].localPosition;
						next.x *= 1.25f;
						next.y *= 1.25f;
					}
				}
			}
		}
		Vector2 onPrevLine = Vector2.zero;
		if (!prev.Equals(Vector2.zero))
		{
			onPrevLine = find_shortest_pos_on_line(ptTowerPos, closest, prev, 10);
		}
		Vector2 onNextLine = Vector2.zero;
		if (!next.Equals(Vector2.zero))
		{
			onNextLine = find_shortest_pos_on_line(ptTowerPos, closest, next, 10);
		}
		Vector2 result = Vector2.zero;
		minDistance = 10000f;
		Vector2[] candidates = new Vector2[3] { closest, onPrevLine, onNextLine };
		for (int j = 0; j < 3; j++)
		{
			if (!candidates[j].Equals(Vector2.zero))
			{
				float distance = Vector2.Distance(candidates[j], ptTowerPos);
				if (distance < minDistance)
				{
					minDistance = distance;
					result = candidates[j];
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Samples cntDensity points from vLineA toward vLineB at t = i/cntDensity. With 10 these are t
	/// = 0, 0.1 … 0.9, so vLineB itself is not tested.
	/// </summary>
	private Vector2 find_shortest_pos_on_line(Vector2 vPos, Vector2 vLineA, Vector2 vLineB, int cntDensity)
	{
		float minDistance = 10000f;
		Vector2 pos = new Vector2(0f, 0f);
		Vector2 closest = new Vector2(0f, 0f);
		for (int i = 0; i < cntDensity; i++)
		{
			pos = Vector2.Lerp(vLineA, vLineB, (float)i * (1f / (float)cntDensity));
			float distance = Vector2.Distance(pos, vPos);
			if (distance < minDistance)
			{
				minDistance = distance;
				closest = pos;
			}
		}
		return closest;
	}

	/// <summary>
	/// Ellipse test around this unit. With m_areaXrp 40000 and m_areaYrp 22500, an offset of
	/// (100,75) gives 0.25 + 0.25 = 0.5 &lt; 1, so it is inside; (200,0) gives exactly 1, so it is
	/// outside.
	/// </summary>
	public bool check_area(Vector3 _position)
	{
		float dx = base.transform.localPosition.x - _position.x;
		float dy = base.transform.localPosition.y - _position.y;
		float value = dx * dx / m_areaXrp + dy * dy / m_areaYrp;
		if (value < 1f)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same ellipse test, centred on the stand-by position instead of the current one.
	/// </summary>
	public bool check_barrack_area(Vector3 _position)
	{
		float dx = m_vStandByPos.x - _position.x;
		float dy = m_vStandByPos.y - _position.y;
		if (dx * dx / m_areaXrp + dy * dy / m_areaYrp < 1f)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Starts a one-shot and returns its length, or 0 without touching the animation if the name is
	/// missing. The skill is stored on the animation so handle_spine_event can hand it to event
	/// coroutines, and the idle loop is queued to follow.
	/// </summary>
	protected float play_ani(string _ani, ref _AgentSkill _skill, bool _addIdle = true)
	{
		m_skeletonUnit.state.SetAnimation(0, _ani, loop: false);
		update_dir();
		Spine.Animation animation = m_skeletonData.FindAnimation(_ani);
		if (animation == null)
		{
			return 0f;
		}
		animation.m_skill = _skill;
		if (_addIdle)
		{
			m_skeletonUnit.state.AddAnimation(0, m_idle, loop: true, 0f);
		}
		return animation.duration;
	}

	/// <summary>
	/// Like play_ani, but it can loop, attaches no skill and queues no idle.
	/// </summary>
	protected float set_ani(string _ani, bool _loop = false)
	{
		m_skeletonUnit.state.SetAnimation(0, _ani, _loop);
		update_dir();
		Spine.Animation animation = m_skeletonData.FindAnimation(_ani);
		if (animation == null)
		{
			return 0f;
		}
		return animation.duration;
	}

	protected void add_ani(string _ani, bool _loop = true, float _delay = 0f)
	{
		m_skeletonUnit.state.AddAnimation(0, _ani, _loop, _delay);
	}

	/// <summary>
	/// Clears the cooldown flag and rebuilds both machines: the sequence starts in "idle" and the
	/// trigger machine runs co_state_trigger.
	/// </summary>
	public virtual void new_state()
	{
		m_isCoolTime = false;
		m_stateSequence.init(this);
		m_stateSequence.new_state("idle", co_state_idle());
		m_stateTrigger.init(this);
		m_stateTrigger.new_state("trigger", co_state_trigger());
	}

	public string get_sequence_state_name()
	{
		return m_stateSequence.m_name;
	}

	/// <summary>
	/// The trigger machine gets one immediate update so triggers are evaluated as soon as the state
	/// starts.
	/// </summary>
	public virtual void start_state()
	{
		m_stateSequence.start_state();
		m_stateTrigger.start_state();
		m_stateTrigger.update_state();
		m_statePassive.start_state();
	}

	public virtual void stop_state()
	{
		m_stateSequence.stop_state();
		m_stateTrigger.stop_state();
		m_statePassive.stop_state();
	}

	protected virtual IEnumerator co_state_idle()
	{
		isReadyToFight = false;
		yield return StartCoroutine(co_wait_for_time(0f));
		if (m_skeletonUnit.AnimationName != m_idle)
		{
			set_ani(m_idle, _loop: true);
		}
	}

	protected virtual IEnumerator co_state_move_to_target(_AgentSkill _skill)
	{
		yield return StartCoroutine(co_wait_for_time(0f));
	}

	protected virtual IEnumerator co_state_attack(_AgentSkill skill, bool isMoveToStandByPos = false, string stateName = "attack")
	{
		isReadyToFight = true;
		yield return StartCoroutine(co_wait_for_time(0f));
	}

	protected virtual IEnumerator co_state_damage()
	{
		yield return StartCoroutine(co_wait_for_time(0f));
	}

	protected virtual IEnumerator co_state_move_back()
	{
		yield return StartCoroutine(co_wait_for_time(0f));
	}

	/// <summary>
	/// Each frame, for each trigger with uses left and an open level: count down fCurDelay first,
	/// then fCurCoolTime, by frame time × game speed; then test the condition. _TriggerParam is
	/// copied out, so every change is written back into the array.
	/// </summary>
	protected IEnumerator co_state_trigger()
	{
		yield return StartCoroutine(co_wait_for_time(0f));
		while (true)
		{
			float diffTime = Time.deltaTime * KgGameLogic.get_game_speed();
			for (int i = 0; i < m_unitInfo.arrTrigger.Length; i++)
			{
				_TriggerParam trigger = m_unitInfo.arrTrigger[i];
				if (!(trigger.fRemainCount <= 0f) && trigger.openLevel <= m_nLevel)
				{
					if (trigger.fCurDelay <= 0f)
					{
						if (trigger.fCurCoolTime <= 0f)
						{
							if (check_trigger(ref trigger))
							{
								// On firing, one use is spent and both delay and cooldown are
								// reloaded. With fDelay 0.5 and fCoolTime [3,2] at level 1, the
								// next check comes after 0.5 + 2 game seconds.
								trigger.fRemainCount -= 1f;
								trigger.fCurDelay = trigger.fDelay;
								int index = trigger.fCoolTime.Length - 1;
								if (index > m_nLevel)
								{
									index = (int)m_nLevel;
								}
								trigger.fCurCoolTime = trigger.fCoolTime[index];
								run_triggered_skill(ref trigger);
								m_unitInfo.arrTrigger[i] = trigger;
							}
						}
						else
						{
							trigger.fCurCoolTime -= diffTime;
							m_unitInfo.arrTrigger[i] = trigger;
						}
					}
					else
					{
						trigger.fCurDelay -= diffTime;
						m_unitInfo.arrTrigger[i] = trigger;
					}
				}
			}
			yield return StartCoroutine(co_wait_for_time(0f));
		}
	}

	/// <summary>
	/// Loop triggers become passive skills and end their uses. Idle triggers attack only while the
	/// sequence is idle. Named triggers run through Invoke. Any other trigger pushes its skill to
	/// the front of the loop queue.
	/// </summary>
	protected void run_triggered_skill(ref _TriggerParam trigger)
	{
		if (trigger.isLoop)
		{
			trigger.fRemainCount = 0f;
			add_passive_skill(trigger.nSkill);
		}
		else if (trigger.isIdle)
		{
			if (m_stateSequence.m_name == "idle")
			{
				m_stateSequence.new_state("attack", co_state_attack(m_unitInfo.arrSkills[trigger.nSkill]));
			}
		}
		else if (trigger.execute != null)
		{
			Invoke(trigger.execute, 0f);
		}
		else
		{
			m_listSkillLoop.Insert(0, trigger.nSkill);
		}
	}

	/// <summary>
	/// "Dead" fires at zero HP and "Time" fires whenever the timers allow. "HP_P" compares HP as a
	/// percentage, so 30 of 120 is 25 and fires "&lt;" with value "30"; an unrecognised op compares
	/// for equality. "Distance" looks for a valid warrior (side 0) or a valid monster (otherwise)
	/// inside the range.
	/// </summary>
	protected bool check_trigger(ref _TriggerParam trigger)
	{
		if (trigger.type == "Dead" && m_fHp <= 0f)
		{
			return true;
		}
		if (trigger.type == "HP_P")
		{
			float hpRate = m_fHp / m_fMaxHp * 100f;
			if (trigger.op == "<")
			{
				if (hpRate < float.Parse(trigger.value[0]))
				{
					return true;
				}
			}
			else if (trigger.op == "<=")
			{
				if (hpRate <= float.Parse(trigger.value[0]))
				{
					return true;
				}
			}
			else if (trigger.op == ">")
			{
				if (hpRate > float.Parse(trigger.value[0]))
				{
					return true;
				}
			}
			else if (trigger.op == ">=")
			{
				if (hpRate >= float.Parse(trigger.value[0]))
				{
					return true;
				}
			}
			else if (hpRate == float.Parse(trigger.value[0]))
			{
				return true;
			}
		}
		else
		{
			if (trigger.type == "Time")
			{
				return true;
			}
			if (trigger.type == "Distance")
			{
				int index = trigger.value.Length - 1;
				if (index > m_nLevel)
				{
					index = (int)m_nLevel;
				}
				// Value "100" with fAttackRangeP 0.1 and fAttackRange 5 gives 115, and the inner
				// range is 86.25. Both are squared before check_area.
				float range = float.Parse(trigger.value[index]);
				range += range * m_curRate.fAttackRangeP;
				range += m_curRate.fAttackRange;
				float innerRange = range * 0.75f;
				int side = 1;
				if (trigger.param.ContainsKey("side"))
				{
					side = int.Parse(trigger.param["side"]);
				}
				if (side == 0)
				{
					for (int i = WarriorProc.s_listWarriors.Count - 1; i >= 0; i--)
					{
						Agent agent = WarriorProc.s_listWarriors[i];
						if (is_valid(agent) && check_area(agent.transform.localPosition, range * range, innerRange * innerRange))
						{
							return true;
						}
					}
				}
				else
				{
					for (int i = 0; i < MonProc.s_listMonster.Count; i++)
					{
						Agent agent = MonProc.s_listMonster[i];
						if (is_valid(agent) && check_area(agent.transform.localPosition, range * range, innerRange * innerRange))
						{
							return true;
						}
					}
				}
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// Resets the passive machine and registers each listed passive skill.
	/// </summary>
	public void init_passive()
	{
		m_statePassive.init(this);
		if (m_unitInfo.arrPassiveSkill != null)
		{
			for (int i = 0; i < m_unitInfo.arrPassiveSkill.Length; i++)
			{
				int skillId = m_unitInfo.arrPassiveSkill[i];
				add_passive_skill(skillId);
			}
		}
	}

	/// <summary>
	/// Skills without execFunc are skipped. A "rollback" param on the exec function replaces the
	/// cooldown.
	/// </summary>
	public void add_passive_skill(int skillId)
	{
		_AgentSkill skill = m_unitInfo.arrSkills[skillId];
		if (skill.execFunc != null)
		{
			float coolTime = skill.fCoolTime;
			if (skill.funcs.ContainsKey(skill.execFunc) && skill.funcs[skill.execFunc].param.ContainsKey("rollback"))
			{
				coolTime = float.Parse(skill.funcs[skill.execFunc].param["rollback"][0]);
			}
			m_statePassive.new_state(skill.execFunc, ref skill, coolTime);
		}
	}

	/// <summary>
	/// Skips an empty execFunc. Otherwise it waits the skill's execute delay and starts the
	/// coroutine named by execFunc, passing the skill as its argument.
	/// </summary>
	protected IEnumerator co_execute_func(_AgentSkill skill)
	{
		if (!(skill.execFunc == string.Empty))
		{
			yield return StartCoroutine(co_wait_for_time(skill.fExecuteDelay));
			StartCoroutine(skill.execFunc, new object[1] { skill });
		}
	}

	/// <summary>
	/// Peeks at the queue. When it is empty, the queue is refilled from arrLoopSkill, or gets -1
	/// when there are no loop skills. pop_next_skill_id removes the peeked entry.
	/// </summary>
	protected int get_next_skill_id()
	{
		if (m_listSkillLoop.Count == 0)
		{
			if (m_unitInfo.arrLoopSkill != null)
			{
				int count = m_unitInfo.arrLoopSkill.Length;
				for (int i = 0; i < count; i++)
				{
					m_listSkillLoop.Add(m_unitInfo.arrLoopSkill[i]);
				}
			}
			else
			{
				m_listSkillLoop.Add(-1);
			}
		}
		return m_listSkillLoop[0];
	}

	protected void pop_next_skill_id()
	{
		if (m_listSkillLoop.Count > 0)
		{
			m_listSkillLoop.RemoveAt(0);
		}
	}

	/// <summary>
	/// Returns true when no target was found. A rate roll of 0..99 above the rate swaps in
	/// noRateSkill, so a rate of 30 swaps on 69 of 100 rolls. When nothing is hit, a fallback
	/// skillForNoTarget above 0 is tried and replaces the skill if it finds targets.
	/// </summary>
	protected virtual bool search_target(ref _AgentSkill skill)
	{
		if (skill.mainTarget.type == null)
		{
			return false;
		}
		if (skill.rate != null)
		{
			int rate = 0;
			if (skill.growth.ContainsKey("rate"))
			{
				rate = (int)skill.growth["rate"][m_nGrowthLevel];
			}
			int index = skill.rate.Length - 1;
			if (index > m_nLevel)
			{
				index = (int)m_nLevel;
			}
			rate += skill.rate[index];
			if (Random.Range(0, 100) > rate)
			{
				skill = m_unitInfo.arrSkills[skill.noRateSkill];
			}
		}
		skill.init();
		int targetCount = get_skill_target(ref skill.mainTarget);
		if (targetCount == 0 && skill.skillForNoTarget > 0)
		{
			_AgentSkill noTargetSkill = m_unitInfo.arrSkills[skill.skillForNoTarget];
			targetCount = get_skill_target(ref noTargetSkill.mainTarget);
			if (targetCount > 0)
			{
				skill = noTargetSkill;
			}
		}
		if (targetCount <= 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Fills target.curTarget or target.curPos and returns how many entries it has. "Pos" and
	/// "Self" add one entry directly. Move or keep-target skills try the current target first, then
	/// the side scan fills up to the level-indexed count.
	/// </summary>
	protected int get_skill_target(ref _TargetParam target)
	{
		// Level-indexed arrays are read at min(level, length-1). nCount of length 3 at level 5
		// uses index 2, and at level 1 it uses index 1.
		int index = target.nCount.Length - 1;
		if (index > m_nLevel)
		{
			index = (int)m_nLevel;
		}
		int maxCount = target.nCount[index];
		if (target.type[0] == "Pos")
		{
			if (target.curPos == null)
			{
				target.curPos = new List<Vector3>();
			}
			int posIndex = target.param["x"].Length - 1;
			if (posIndex > m_nLevel)
			{
				posIndex = (int)m_nLevel;
			}
			target.curPos.Add(base.transform.localPosition + new Vector3(float.Parse(target.param["x"][posIndex]), float.Parse(target.param["y"][posIndex])));
			return 1;
		}
		if (target.type[0] == "Self")
		{
			if (target.curTarget == null)
			{
				target.curTarget = new List<Agent>();
			}
			target.curTarget.Add(this);
			return 1;
		}
		if (target.isMove || target.isKeepTarget)
		{
			if (target.curTarget == null)
			{
				target.curTarget = new List<Agent>();
			}
			// The current target is kept if it is valid, attackable, and either not flying or the
			// skill hits flyers. "All" lifts the cap to 1000. Otherwise the target must be within
			// the move range or inside the skill range; a warrior measures that range from its
			// parent tower's stand-by point.
			if (is_valid(m_target) && !m_target.m_isUnAttackable && (!m_target.m_unitInfo.isFlying || target.isFly))
			{
				if (target.type[0] == "All")
				{
					target.curTarget.Add(m_target);
					maxCount = 1000;
				}
				else if (Vector3.Distance(base.transform.localPosition, m_target.transform.localPosition) <= m_unitStat.fMoveRange[0])
				{
					target.curTarget.Add(m_target);
				}
				else
				{
					int rxIndex = target.fRx.Length - 1;
					if (rxIndex > m_nLevel)
					{
						rxIndex = (int)m_nLevel;
					}
					float range = target.fRx[rxIndex];
					range += range * m_curRate.fAttackRangeP;
					range += m_curRate.fAttackRange;
					float innerRange = range * 0.75f;
					innerRange *= innerRange;
					range *= range;
					if (m_unitType == E_UNIT_TYPE.WARRIOR)
					{
						Agent parentTower = get_parent_tower();
						if (parentTower != null && check_area(parentTower.m_vStandByPos, m_target.transform.localPosition, range, innerRange))
						{
							target.curTarget.Add(m_target);
						}
					}
					else if (check_area(m_target.transform.localPosition, range, innerRange))
					{
						target.curTarget.Add(m_target);
					}
				}
			}
			else
			{
				// An unusable current target is dropped here, but the scan below still runs.
				m_target = null;
			}
			// Stops early once the kept target alone fills the cap.
			if (maxCount > 0 && maxCount == target.curTarget.Count)
			{
				return target.curTarget.Count;
			}
		}
		// "tower" params scan towers. Friendly scans from side 0 and enemy scans from side 1 use
		// s_listAlly. All other cases scan monsters.
		List<Target> targets = new List<Target>();
		if (target.param.ContainsKey("tower"))
		{
			if (target.curTarget == null)
			{
				target.curTarget = new List<Agent>();
			}
			get_target_tower(ref targets, target);
		}
		else if ((target.mySide && m_side == 0) || (!target.mySide && m_side == 1))
		{
			get_target_warrior(ref targets, target);
		}
		else
		{
			get_target_monster(ref targets, target);
		}
		// "Random" removes random entries until the count fits the cap.
		if (target.type.Length > 1 && target.type[1] == "Random")
		{
			while (targets.Count > maxCount)
			{
				targets.RemoveAt(Random.Range(0, targets.Count - 1));
			}
		}
		// "TargetPos" aims ahead of each target. The lead is 1/game speed game-seconds of the
		// target's movement, plus the dx/dy offset. At game speed 2, a target moving 30 along
		// (1,0) is led by 15.
		if (target.type[0] == "TargetPos")
		{
			if (target.curTarget == null)
			{
				target.curTarget = new List<Agent>();
			}
			if (target.curPos == null)
			{
				target.curPos = new List<Vector3>();
			}
			int offsetIndex = target.param["dx"].Length - 1;
			if (offsetIndex > m_nLevel)
			{
				offsetIndex = (int)m_nLevel;
			}
			float gameSpeed = KgGameLogic.get_game_speed();
			for (int i = 0; i < targets.Count && i < maxCount; i++)
			{
				Agent agent = targets[i].m_agent;
				target.curTarget.Add(agent);
				Vector3 pos = agent.transform.localPosition;
				float lead = 1f / gameSpeed;
				pos += agent.get_direction() * (lead * agent.get_move_speed());
				pos.z = 0f;
				target.curPos.Add(pos + new Vector3(float.Parse(target.param["dx"][offsetIndex]), float.Parse(target.param["dy"][offsetIndex])));
			}
			return target.curPos.Count;
		}
		if (target.curTarget == null)
		{
			target.curTarget = new List<Agent>();
		}
		for (int j = 0; j < targets.Count && j < maxCount; j++)
		{
			target.curTarget.Add(targets[j].m_agent);
		}
		// Move or keep-target skills lock onto the first chosen agent through set_target.
		if ((target.isMove || target.isKeepTarget) && target.curTarget.Count > 0)
		{
			set_target(target.curTarget[0]);
		}
		return target.curTarget.Count;
	}

	/// <summary>
	/// Maps tower names to types, with unknown names becoming eTYPE_NONE. It then collects living,
	/// attackable towers of those types that pass the flying filter. "Area" and "TargetPos" also
	/// require the scaled range; "Near" stores the distance as the sort key and other modes store
	/// the list index.
	/// </summary>
	protected void get_target_tower(ref List<Target> curTarget, _TargetParam target)
	{
		int towerCount = target.param["tower"].Length;
		eTowerType[] towerTypes = new eTowerType[towerCount];
		for (int i = 0; i < towerCount; i++)
		{
			switch (target.param["tower"][i])
			{
			case "Archer":
				towerTypes[i] = eTowerType.eTYPE_ARCHER;
				break;
			case "Barrack":
				towerTypes[i] = eTowerType.eTYPE_BARRACK;
				break;
			case "Cannon":
				towerTypes[i] = eTowerType.eTYPE_CANNON;
				break;
			case "Magic":
				towerTypes[i] = eTowerType.eTYPE_MAGIC;
				break;
			default:
				towerTypes[i] = eTowerType.eTYPE_NONE;
				break;
			}
		}
		if (target.type[0] == "Area" || target.type[0] == "TargetPos")
		{
			int index = target.fRx.Length - 1;
			if (index > m_nLevel)
			{
				index = (int)m_nLevel;
			}
			float range = target.fRx[index];
			range += range * m_curRate.fAttackRangeP;
			range += m_curRate.fAttackRange;
			float innerRange = range * 0.75f;
			innerRange *= innerRange;
			range *= range;
			for (int i = s_listTower.Count - 1; i >= 0; i--)
			{
				Agent agent = s_listTower[i];
				if (null == agent || agent.is_dead() || agent.m_isUnAttackable)
				{
					continue;
				}
				bool excluded = true;
				for (int j = 0; j < towerCount; j++)
				{
					if (towerTypes[j] == agent.m_towerType)
					{
						excluded = false;
						break;
					}
				}
				if (excluded)
				{
					continue;
				}
				// isFly without isGround keeps only flyers, isFly with isGround keeps both, and no
				// isFly keeps only ground units. The same filter is used in every scan.
				if (target.isFly)
				{
					if (!target.isGround && !agent.m_unitInfo.isFlying)
					{
						continue;
					}
				}
				else if (agent.m_unitInfo.isFlying)
				{
					continue;
				}
				if (check_area(agent.transform.localPosition, range, innerRange))
				{
					if (target.type.Length > 1 && target.type[1] == "Near")
					{
						curTarget.Add(new Target(agent, Vector2.Distance(base.transform.localPosition, agent.transform.localPosition)));
					}
					else
					{
						curTarget.Add(new Target(agent, i));
					}
				}
			}
			if (target.type.Length > 1 && (target.type[1] == "Near" || target.type[1] == "Idx"))
			{
				curTarget.Sort();
			}
		}
		else
		{
			for (int i = s_listTower.Count - 1; i >= 0; i--)
			{
				Agent agent = s_listTower[i];
				if (null == agent || agent.is_dead() || agent.m_isUnAttackable)
				{
					continue;
				}
				bool excluded = true;
				for (int j = 0; j < towerCount; j++)
				{
					if (towerTypes[j] == agent.m_towerType)
					{
						excluded = false;
						break;
					}
				}
				if (!excluded)
				{
					if (target.isFly)
					{
						if (!target.isGround && !agent.m_unitInfo.isFlying)
						{
							continue;
						}
					}
					else if (agent.m_unitInfo.isFlying)
					{
						continue;
					}
					curTarget.Add(new Target(agent, 0f));
				}
			}
		}
	}

	/// <summary>
	/// Same filtering and keys as the tower scan, applied to s_listAlly with no tower-type check.
	/// </summary>
	protected void get_target_warrior(ref List<Target> curTarget, _TargetParam target)
	{
		if (target.type[0] == "Area" || target.type[0] == "TargetPos")
		{
			int index = target.fRx.Length - 1;
			if (index > m_nLevel)
			{
				index = (int)m_nLevel;
			}
			float range = target.fRx[index];
			range += range * m_curRate.fAttackRangeP;
			range += m_curRate.fAttackRange;
			float innerRange = range * 0.75f;
			innerRange *= innerRange;
			range *= range;
			for (int i = s_listAlly.Count - 1; i >= 0; i--)
			{
				Agent agent = s_listAlly[i];
				if (null == agent || agent.is_dead() || agent.m_isUnAttackable)
				{
					continue;
				}
				if (target.isFly)
				{
					if (!target.isGround && !agent.m_unitInfo.isFlying)
					{
						continue;
					}
				}
				else if (agent.m_unitInfo.isFlying)
				{
					continue;
				}
				if (check_area(agent.transform.localPosition, range, innerRange))
				{
					if (target.type.Length > 1 && target.type[1] == "Near")
					{
						curTarget.Add(new Target(agent, Vector2.Distance(base.transform.localPosition, agent.transform.localPosition)));
						continue;
					}
					Target item = new Target(agent, i);
					curTarget.Add(item);
				}
			}
			if (target.type.Length > 1 && (target.type[1] == "Near" || target.type[1] == "Idx"))
			{
				curTarget.Sort();
			}
		}
		else
		{
			for (int i = s_listAlly.Count - 1; i >= 0; i--)
			{
				Agent agent = s_listAlly[i];
				if (null == agent || agent.is_dead() || agent.m_isUnAttackable)
				{
					continue;
				}
				if (target.isFly)
				{
					if (!target.isGround && !agent.m_unitInfo.isFlying)
					{
						continue;
					}
				}
				else if (agent.m_unitInfo.isFlying)
				{
					continue;
				}
				Target item = new Target(agent, 0f);
				curTarget.Add(item);
			}
		}
	}

	/// <summary>
	/// Scans MonProc.s_listMonster forward. A tower skips monsters with m_isInvisible. In area
	/// modes the list is sorted only for "Near" or "Idx" and only when it is non-empty.
	/// </summary>
	protected void get_target_monster(ref List<Target> curTarget, _TargetParam target)
	{
		if (target.type[0] == "Area" || target.type[0] == "TargetPos")
		{
			int index = target.fRx.Length - 1;
			if (index > m_nLevel)
			{
				index = (int)m_nLevel;
			}
			float range = target.fRx[index];
			range += range * m_curRate.fAttackRangeP;
			range += m_curRate.fAttackRange;
			float innerRange = range * 0.75f;
			innerRange *= innerRange;
			range *= range;
			for (int i = 0; i < MonProc.s_listMonster.Count; i++)
			{
				MonProc monProc = MonProc.s_listMonster[i];
				if (null == monProc || monProc.is_dead() || monProc.m_isUnAttackable || (m_unitType == E_UNIT_TYPE.TOWER && monProc.m_isInvisible))
				{
					continue;
				}
				if (target.isFly)
				{
					if (!target.isGround && !monProc.m_unitInfo.isFlying)
					{
						continue;
					}
				}
				else if (monProc.m_unitInfo.isFlying)
				{
					continue;
				}
				if (!check_area(monProc.transform.localPosition, range, innerRange))
				{
					continue;
				}
				// Being caught in a scan reveals a unit that hides from towers, for all later
				// tower scans too.
				if (monProc.m_isInvisibleToTower)
				{
					monProc.m_isInvisible = false;
					monProc.m_skeletonUnit.skeleton.SetColor(Color.white);
				}
				if (target.type.Length > 1 && target.type[1] == "Near")
				{
					curTarget.Add(new Target(monProc, Vector2.Distance(base.transform.localPosition, monProc.transform.localPosition)));
					continue;
				}
				Target item = new Target(monProc, i);
				curTarget.Add(item);
			}
			if (target.type.Length <= 1)
			{
				return;
			}
			if (target.type[1] == "Near" || target.type[1] == "Idx")
			{
				if (curTarget.Count > 0)
				{
					curTarget.Sort();
				}
			}
		}
		else
		{
			for (int i = 0; i < MonProc.s_listMonster.Count; i++)
			{
				MonProc monProc = MonProc.s_listMonster[i];
				if (null == monProc || monProc.is_dead() || monProc.m_isUnAttackable || (m_unitType == E_UNIT_TYPE.TOWER && monProc.m_isInvisible))
				{
					continue;
				}
				if (target.isFly)
				{
					if (!target.isGround && !monProc.m_unitInfo.isFlying)
					{
						continue;
					}
				}
				else if (monProc.m_unitInfo.isFlying)
				{
					continue;
				}
				if (monProc.m_isInvisibleToTower)
				{
					monProc.m_isInvisible = false;
					monProc.m_skeletonUnit.skeleton.SetColor(Color.white);
				}
				Target item = new Target(monProc, 0f);
				curTarget.Add(item);
			}
		}
	}

	/// <summary>
	/// Area-only variant that measures the range from _myPos and does no invisibility filtering.
	/// "Near" keys still use the distance from this unit's own position. Non-area types add
	/// nothing.
	/// </summary>
	protected void get_target_monster(ref List<Target> curTarget, _TargetParam target, Vector3 _myPos)
	{
		if (!(target.type[0] == "Area") && !(target.type[0] == "TargetPos"))
		{
			return;
		}
		int index = target.fRx.Length - 1;
		if (index > m_nLevel)
		{
			index = (int)m_nLevel;
		}
		float range = target.fRx[index];
		range += range * m_curRate.fAttackRangeP;
		range += m_curRate.fAttackRange;
		float innerRange = range * 0.75f;
		innerRange *= innerRange;
		range *= range;
		for (int i = 0; i < MonProc.s_listMonster.Count; i++)
		{
			MonProc monProc = MonProc.s_listMonster[i];
			if (null == monProc || monProc.is_dead() || monProc.m_isUnAttackable)
			{
				continue;
			}
			if (target.isFly)
			{
				if (!target.isGround && !monProc.m_unitInfo.isFlying)
				{
					continue;
				}
			}
			else if (monProc.m_unitInfo.isFlying)
			{
				continue;
			}
			if (!check_area(_myPos, monProc.transform.localPosition, range, innerRange))
			{
				continue;
			}
			if (monProc.m_isInvisibleToTower)
			{
				monProc.m_isInvisible = false;
				monProc.m_skeletonUnit.skeleton.SetColor(Color.white);
			}
			if (target.type.Length > 1 && target.type[1] == "Near")
			{
				curTarget.Add(new Target(monProc, Vector2.Distance(base.transform.localPosition, monProc.transform.localPosition)));
				continue;
			}
			Target item = new Target(monProc, i);
			curTarget.Add(item);
		}
		if (target.type.Length <= 1)
		{
			return;
		}
		if (target.type[1] == "Near" || target.type[1] == "Idx")
		{
			if (curTarget.Count > 0)
			{
				curTarget.Sort();
			}
		}
	}

	/// <summary>
	/// Uses the target list registered under paramKey, or the main target list if there is none. It
	/// maps the skill's weapon name to a hit-effect type and runs calc_damage once per listed
	/// target.
	/// </summary>
	public void fn_melee(ref _AgentSkill skill, string paramKey, float _rate = 1f)
	{
		if (skill.funcs != null && skill.funcs.ContainsKey(paramKey))
		{
			_FuncParam func = skill.funcs[paramKey];
			_TargetParam targetParam = ((!skill.targets.ContainsKey(paramKey)) ? skill.mainTarget : skill.targets[paramKey]);
			eTowerType weaponType = eTowerType.eTYPE_NONE;
			switch (skill.weapon)
			{
			case "Arrow":
				weaponType = eTowerType.eTYPE_ARCHER;
				break;
			case "Bomb":
				weaponType = eTowerType.eTYPE_CANNON;
				break;
			case "Magic":
				weaponType = eTowerType.eTYPE_MAGIC;
				break;
			}
			if (targetParam.curTarget != null)
			{
				for (int i = 0; i < targetParam.curTarget.Count; i++)
				{
					Agent monTarget = targetParam.curTarget[i];
					calc_damage(ref func, monTarget, targetParam.isMove, skill.growth, _rate, skill.isCritical, weaponType);
				}
			}
		}
	}

	/// <summary>
	/// Rolls an attack value from the branch that func.param selects and reduces it by the matching
	/// defense. The result is scaled by the rate plus damage bonuses, optionally multiplied by the
	/// critical factor, floored at 1 and applied through damage. An invalid target returns false
	/// and, for move skills, is released first.
	/// </summary>
	public bool calc_damage(ref _FuncParam func, Agent monTarget, bool isMove, Dictionary<string, float[]> growth, float _rate = 1f, bool isCritical = false, eTowerType _weaponType = eTowerType.eTYPE_NONE, GameObject _bullet = null)
	{
		if (!is_valid(monTarget))
		{
			if (isMove)
			{
				release_attacker(monTarget);
			}
			return false;
		}
		if (m_isInvinsible)
		{
			return false;
		}
		float attack = 0f;
		float defense = 0f;
		// Which key is present in func.param picks the formula. "map" and "amap" roll magic attack
		// against the target's fMdp. "ap_p", "aap" and the default roll physical attack against
		// fDp. A target immune to that kind of attack takes no damage.
		if (func.param.ContainsKey("map"))
		{
			if (monTarget.m_immuneMagic)
			{
				return false;
			}
			int index = func.param["map"].Length - 1;
			if (index > m_nLevel)
			{
				index = (int)m_nLevel;
			}
			float min = m_curData.fMap + float.Parse(func.param["map"][index]);
			float max = m_curData.fMapMax + float.Parse(func.param["map_max"][index]);
			if (growth != null)
			{
				if (growth.ContainsKey("map"))
				{
					min += (int)growth["map"][m_nGrowthLevel];
				}
				if (growth.ContainsKey("map_max"))
				{
					max += (int)growth["map_max"][m_nGrowthLevel];
				}
			}
			// Accuracy lifts the low end toward the high end. Min 10, max 20 and accuracy 0.5 give
			// a roll between 15 and 20.
			float bonus = (max - min) * m_curData.fAccuracy;
			min += bonus;
			attack = Random.Range(min, max);
			defense = monTarget.m_curData.fMdp;
		}
		else if (func.param.ContainsKey("amap"))
		{
			if (monTarget.m_immuneMagic)
			{
				return false;
			}
			int index = func.param["amap"].Length - 1;
			if (index > m_nLevel)
			{
				index = (int)m_nLevel;
			}
			float min = m_curData.fMap + float.Parse(func.param["amap"][index]);
			float max = m_curData.fMapMax + float.Parse(func.param["map_max"][index]);
			if (growth != null)
			{
				if (growth.ContainsKey("map"))
				{
					min += (int)growth["map"][m_nGrowthLevel];
				}
				if (growth.ContainsKey("map_max"))
				{
					max += (int)growth["map_max"][m_nGrowthLevel];
				}
			}
			float bonus = (max - min) * m_curData.fAccuracy;
			min += bonus;
			attack = Random.Range(min, max);
			defense = monTarget.m_curData.fMdp;
		}
		else if (func.param.ContainsKey("ap_p"))
		{
			if (monTarget.m_immunePhysic)
			{
				return false;
			}
			int index = func.param["ap_p"].Length - 1;
			if (index > m_nLevel)
			{
				index = (int)m_nLevel;
			}
			// Damage based on this unit's own max HP. With max HP 200 and "10", attack is 20;
			// accuracy 0.25 adds 5, so the roll runs from 15 to 25. If growth pushes the low end
			// above 20, it is pulled back to 20.
			float rate = float.Parse(func.param["ap_p"][index]) * 0.01f;
			attack = m_fMaxHp * rate;
			float halfAttack = attack * 0.5f;
			float bonus = attack * m_curData.fAccuracy;
			if (attack < bonus)
			{
				bonus = attack;
			}
			float max = attack + bonus;
			float min = halfAttack + bonus;
			if (growth != null)
			{
				if (growth.ContainsKey("ap"))
				{
					min += (int)growth["ap"][m_nGrowthLevel];
				}
				if (growth.ContainsKey("ap_max"))
				{
					max += (int)growth["ap_max"][m_nGrowthLevel];
				}
			}
			if (attack < min)
			{
				min = attack;
			}
			attack = Random.Range(min, max);
			defense = monTarget.m_curData.fDp;
		}
		else if (func.param.ContainsKey("aap"))
		{
			if (monTarget.m_immunePhysic)
			{
				return false;
			}
			int index = func.param["aap"].Length - 1;
			if (index > m_nLevel)
			{
				index = (int)m_nLevel;
			}
			// Uses the param values alone, with no stat base, before growth and accuracy are
			// applied.
			float min = float.Parse(func.param["aap"][index]);
			float max = float.Parse(func.param["ap_max"][index]);
			if (growth != null)
			{
				if (growth.ContainsKey("ap"))
				{
					min += (int)growth["ap"][m_nGrowthLevel];
				}
				if (growth.ContainsKey("ap_max"))
				{
					max += (int)growth["ap_max"][m_nGrowthLevel];
				}
			}
			float bonus = (max - min) * m_curData.fAccuracy;
			min += bonus;
			attack = Random.Range(min, max);
			defense = monTarget.m_curData.fDp;
		}
		else
		{
			if (monTarget.m_immunePhysic)
			{
				return false;
			}
			// In this default physical branch "lower" starts from fAp and "upper" from fApMax, and
			// the growth "ap" value goes to lower while "ap_max" goes to upper.
			float upper = m_curData.fApMax;
			float lower = m_curData.fAp;
			if (growth != null)
			{
				if (growth.ContainsKey("ap"))
				{
					lower += (int)growth["ap"][m_nGrowthLevel];
				}
				if (growth.ContainsKey("ap_max"))
				{
					upper += (int)growth["ap_max"][m_nGrowthLevel];
				}
			}
			if (func.param.ContainsKey("ap"))
			{
				int index = func.param["ap"].Length - 1;
				if (index > m_nLevel)
				{
					index = (int)m_nLevel;
				}
				lower += float.Parse(func.param["ap"][index]);
				upper += float.Parse(func.param["ap_max"][index]);
			}
			float bonus = (upper - lower) * m_curData.fAccuracy;
			lower += bonus;
			attack = Random.Range(lower, upper);
			defense = monTarget.m_curData.fDp;
		}
		// Attack 50 against defense 25 gives 50 × 100 / 125 = 40. A rate of 1 with fDamageBase
		// 0.02 and fDamage 0 then gives 40.8.
		float finalDamage = attack * 100f / (100f + defense) * (_rate + m_curData.fDamageBase + m_curData.fDamage);
		if (isCritical)
		{
			finalDamage *= m_curData.fCritical;
		}
		if (finalDamage < 1f)
		{
			finalDamage = 1f;
		}
		monTarget.damage(this, finalDamage, _weaponType, _bullet);
		return true;
	}

	/// <summary>
	/// Spine event names are used as coroutine method names on this component, called with the
	/// skill that play_ani stored on the current animation. Events on an inactive object are
	/// ignored.
	/// </summary>
	protected void handle_spine_event(Spine.TrackEntry entry, Spine.Event e)
	{
		if (base.gameObject.activeSelf)
		{
			StartCoroutine(e.Data.Name, new object[1] { entry.animation.m_skill });
		}
	}

	/// <summary>
	/// Stun and freeze share m_neutralizedCount. The unit stays paused until every stun and freeze
	/// has been undone, so after two stuns one un_stun leaves it still paused.
	/// </summary>
	public void stun()
	{
		m_isNeutralized = true;
		m_neutralizedCount++;
		m_stunCount++;
		pause();
	}

	public void un_stun()
	{
		m_stunCount--;
		m_neutralizedCount--;
		if (m_neutralizedCount <= 0)
		{
			m_isNeutralized = false;
			resume(false);
		}
	}

	/// <summary>
	/// Fades the ice sprite in over 0.375 seconds, drawn just above the unit's mesh, then
	/// neutralizes and pauses the unit.
	/// </summary>
	public void freeze()
	{
		SpriteRenderer imgIceSpr = m_effect.Find("imgIce").GetComponent<SpriteRenderer>();
		imgIceSpr.gameObject.SetActive(value: true);
		imgIceSpr.DOKill();
		imgIceSpr.color = new Color(1f, 1f, 1f, 0f);
		imgIceSpr.DOFade(1f, 0.375f);
		imgIceSpr.sortingOrder = m_meshUnit.sortingOrder + 1;
		m_isNeutralized = true;
		m_neutralizedCount++;
		m_freezeCount++;
		pause();
	}

	/// <summary>
	/// The ice fades out over 0.25 seconds and is hidden only after the last freeze ends. The unit
	/// resumes only when no stun or freeze remains.
	/// </summary>
	public void un_freeze()
	{
		m_freezeCount--;
		if (m_freezeCount <= 0)
		{
			SpriteRenderer imgIce = m_effect.Find("imgIce").GetComponent<SpriteRenderer>();
			imgIce.DOKill();
			imgIce.DOFade(0f, 0.25f).OnComplete(delegate
			{
				imgIce.gameObject.SetActive(value: false);
			});
		}
		m_neutralizedCount--;
		if (m_neutralizedCount <= 0)
		{
			m_isNeutralized = false;
			resume(false);
		}
	}

	/// <summary>
	/// After the initial delay, deals the function's damage "count" times, one tick per "duration",
	/// until the game ends or this unit is no longer valid. Each tick spawns a blood effect that
	/// returns to the pool 0.25 seconds before the next tick.
	/// </summary>
	public IEnumerator co_dot_damage(_AgentSkill _skill, string _func)
	{
		_FuncParam func = _skill.funcs[_func];
		int index = func.param["count"].Length - 1;
		if (index > m_nLevel)
		{
			index = (int)m_nLevel;
		}
		int dotCount = int.Parse(func.param["count"][index]);
		index = func.param["delay"].Length - 1;
		if (index > m_nLevel)
		{
			index = (int)m_nLevel;
		}
		float delay = float.Parse(func.param["delay"][index]);
		yield return StartCoroutine(co_wait_for_time(delay));
		index = func.param["duration"].Length - 1;
		if (index > m_nLevel)
		{
			index = (int)m_nLevel;
		}
		float duration = float.Parse(func.param["duration"][index]);
		while (!KgGameLogic.s_isGameOver && 0 < dotCount)
		{
			if (!is_valid(this))
			{
				break;
			}
			fn_melee(ref _skill, _func);
			dotCount--;
			GameObject fx = PrefabPool.instance().pop_unit("Eff_Blood");
			fx.transform.SetParent(m_effect, worldPositionStays: false);
			fx.transform.localPosition = get_damage_pos();
			// Sorting orders 482 and 483 use the same y rule as the unit's own 480, so the blood
			// particles draw just in front of it.
			fx.transform.Find("Bllod_Part/Par_Blood Spray").GetComponent<ParticleSystemRenderer>().sortingOrder = 482 - (int)(base.transform.localPosition.y + 0.5f);
			fx.transform.Find("Bllod_Part/Par_Blood").GetComponent<ParticleSystemRenderer>().sortingOrder = 483 - (int)(base.transform.localPosition.y + 0.5f);
			fx.SetActive(value: true);
			PrefabPool.instance().return_to_pool("Eff_Blood", fx, duration - 0.25f);
			yield return StartCoroutine(co_wait_for_time(duration));
		}
	}

	/// <summary>
	/// Converts an absolute slowdown into a fraction of the level's base speed: base 40 and speedA
	/// 10 give 0.75. It applies that value through add_speed and removes it with sub_speed after
	/// the duration.
	/// </summary>
	public IEnumerator co_speed_a_buff(float speedA, float duration)
	{
		int countIdx = m_unitStat.fSpeed.Length - 1;
		if (countIdx > m_nLevel)
		{
			countIdx = (int)m_nLevel;
		}
		float speed = (m_unitStat.fSpeed[countIdx] - speedA) / m_unitStat.fSpeed[countIdx];
		add_speed(speed);
		yield return StartCoroutine(co_wait_for_time(duration));
		sub_speed(speed);
	}

	/// <summary>
	/// Applies a fractional speed change for the duration, then removes it.
	/// </summary>
	public IEnumerator co_speed_p_buff(float speed, float duration)
	{
		add_speed(speed);
		yield return StartCoroutine(co_wait_for_time(duration));
		sub_speed(speed);
	}

	/// <summary>
	/// Reuses a stun effect already parented under m_effect, or takes one from the pool. The effect
	/// sits 8 units above the HP bar, and it goes back to the pool only after the last overlapping
	/// stun ends.
	/// </summary>
	public IEnumerator co_stun(float _duration)
	{
		Transform eff = m_effect.Find("Eff_Stun(Clone)");
		if (eff == null)
		{
			eff = PrefabPool.instance().pop_unit("Eff_Stun").transform;
			eff.SetParent(m_effect, worldPositionStays: false);
		}
		eff.localPosition = m_progBG.parent.localPosition + new Vector3(0f, 8f);
		eff.gameObject.SetActive(value: true);
		stun();
		yield return StartCoroutine(co_wait_for_time(_duration, true));
		un_stun();
		if (m_stunCount <= 0)
		{
			PrefabPool.instance().return_to_pool("Eff_Stun", eff.gameObject, 0f);
		}
	}
}
