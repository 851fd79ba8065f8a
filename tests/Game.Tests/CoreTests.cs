/*
 * Pins three shared pieces to fixed numbers: the difficulty multiplier of the Globals singleton,
 * first alone and then in "infinity" mode where the current wave of a live KgGameLogic also
 * counts, the RandomDewdney sequence, and StaticObject's one-per-name rule across a scene load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CoreTests
{
	[Fact]
	public void Difficulty_rate_follows_story_difficulty_and_named_mode_wave()
	{
		Globals g = Globals.instance();
		g.m_mode = string.Empty;
		g.m_eDifficulty = Globals.DIFFICULTY.Story;
		Assert.Equal(0.75f, g.get_difficulty_rate());
		g.m_eDifficulty = Globals.DIFFICULTY.Challenge;
		Assert.Equal(1f, g.get_difficulty_rate());
		g.m_eDifficulty = Globals.DIFFICULTY.Hard;
		Assert.Equal(1.25f, g.get_difficulty_rate());
		g.m_eDifficulty = Globals.DIFFICULTY.Hell;
		Assert.Equal(2f, g.get_difficulty_rate());

		GameObject obj = new GameObject("KgGameLogic");
		KgGameLogic logic = obj.AddComponent<KgGameLogic>();
		logic.enabled = false;
		try
		{
			g.m_mode = "infinity";
			logic.m_idCurWave = 20;
			Assert.Equal(0.95f, g.get_difficulty_rate(), 4);
			logic.m_idCurWave = 40;
			Assert.Equal(1.53f, g.get_difficulty_rate(), 4);
		}
		finally
		{
			// Globals is shared with other tests, so its fields are reset here; Destroy takes
			// effect only at the end of a frame, hence the Step.
			g.m_mode = string.Empty;
			g.m_eDifficulty = Globals.DIFFICULTY.Story;
			Object.Destroy(obj);
			EngineHost.Step();
		}
	}

	[Fact]
	public void RandomDewdney_gives_the_sequence_of_its_seed_with_k_made_odd()
	{
		RandomDewdney rnd = new RandomDewdney();
		rnd.init(1, 3, 4);
		// Each expected value is three times the previous one plus five, starting from the seed 1:
		// 3·1+5 = 8, 3·8+5 = 29, 3·29+5 = 92.
		Assert.Equal(8, rnd.rand());
		Assert.Equal(29, rnd.rand());
		Assert.Equal(92, rnd.rand());
	}

	[Fact]
	public void StaticObject_keeps_the_first_of_a_name_across_scene_loads()
	{
		GameObject first = new GameObject("CoreTestsStatic");
		first.AddComponent<StaticObject>();
		GameObject second = new GameObject("CoreTestsStatic");
		second.AddComponent<StaticObject>();
		GameObject plain = new GameObject("CoreTestsPlain");
		EngineHost.Step();
		// Unity's bool conversion of an object is false once it is destroyed, so one frame has
		// removed the later duplicate of the name.
		Assert.False(second);
		Assert.True(first);

		EngineHost.RegisterScene("CoreTestsEmpty", () => { });
		SceneManager.LoadScene("CoreTestsEmpty");
		EngineHost.Step();
		Assert.True(first);
		Assert.False(plain);
	}
}
