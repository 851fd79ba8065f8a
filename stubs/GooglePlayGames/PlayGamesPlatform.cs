// Stand-in for the Google Play Games plugin's platform (GooglePlayGames.PlayGamesPlatform and
// GooglePlayGames.BasicApi: PlayGamesClientConfiguration, DataSource, LeaderboardScoreData). The
// sign-in service is not rebuilt: Activate makes it Social.Active, the player signs in at once as a
// local player, reported scores and progress are kept for the process, and the saved-game client
// (when the configuration enables saved games) keeps each save in a file.
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : Local
	{
		private static PlayGamesPlatform s_instance;

		private PlayGamesClientConfiguration m_configuration;
		private ISavedGameClient m_savedGame;

		private PlayGamesPlatform(PlayGamesClientConfiguration configuration)
		{
			m_configuration = configuration;
		}

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (s_instance == null)
					s_instance = new PlayGamesPlatform(new PlayGamesClientConfiguration.Builder().Build());
				return s_instance;
			}
		}

		// A second call keeps the instance (and its signed-in player) and takes the new configuration.
		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			if (s_instance == null)
				s_instance = new PlayGamesPlatform(configuration);
			else
				s_instance.m_configuration = configuration;
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		/// <summary>The saved-game client, or null when the configuration does not enable saved games.</summary>
		public ISavedGameClient SavedGame
		{
			get
			{
				if (!m_configuration.m_savedGames)
					return null;
				if (m_savedGame == null)
					m_savedGame = new SavedGameClient(this);
				return m_savedGame;
			}
		}

		internal long best_score(string board)
		{
			long best;
			return m_bestScores.TryGetValue(board, out best) ? best : 0;
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		internal bool m_savedGames;

		public class Builder
		{
			private bool m_savedGames;

			public Builder EnableSavedGames()
			{
				m_savedGames = true;
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				PlayGamesClientConfiguration configuration = new PlayGamesClientConfiguration();
				configuration.m_savedGames = m_savedGames;
				return configuration;
			}
		}
	}

	public enum DataSource { ReadCacheOrNetwork }

	/// <summary>The signed-in player's best score on a leaderboard (0 when none was reported).
	/// The constructor is public here; the game calls it directly.</summary>
	public class LeaderboardScoreData
	{
		public LeaderboardScoreData(string leaderboardId)
		{
			PlayerScore = new Score(PlayGamesPlatform.Instance.best_score(leaderboardId));
		}

		public IScore PlayerScore { get; private set; }
	}
}
