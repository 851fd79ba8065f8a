// Stand-in for Unity's social API interfaces (UnityEngine.SocialPlatforms: ISocialPlatform,
// ILocalUser, IScore) and its built-in local platform, which Social.Active is until a platform
// such as Google Play Games is activated. The local platform signs in at once as a local player,
// keeps reported scores and achievement progress in memory and logs its UI calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}

	public interface ILocalUser
	{
		string userName { get; }
		bool authenticated { get; }
		void Authenticate(Action<bool, string> callback);
	}

	public interface IScore
	{
		long value { get; }
	}

	// A player signed in on this device: authentication succeeds at once.
	internal sealed class LocalUser : ILocalUser
	{
		public string userName { get; private set; }
		public bool authenticated { get; private set; }

		public void Authenticate(Action<bool, string> callback)
		{
			authenticated = true;
			userName = "Player";
			if (callback != null)
				callback(true, null);
		}
	}

	internal sealed class Score : IScore
	{
		public Score(long value)
		{
			this.value = value;
		}

		public long value { get; private set; }
	}

	// Unity's local platform: leaderboard bests and achievement progress kept for the process.
	public class Local : ISocialPlatform
	{
		private readonly ILocalUser m_user = new LocalUser();
		internal readonly Dictionary<string, long> m_bestScores = new Dictionary<string, long>();
		internal readonly Dictionary<string, double> m_progress = new Dictionary<string, double>();

		public ILocalUser localUser { get { return m_user; } }

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			bool ok = m_user.authenticated;
			long best;
			if (ok && (!m_bestScores.TryGetValue(board, out best) || score > best))
				m_bestScores[board] = score;
			if (callback != null)
				callback(ok);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			bool ok = m_user.authenticated;
			double done;
			if (ok && (!m_progress.TryGetValue(achievementID, out done) || progress > done))
				m_progress[achievementID] = progress;
			if (callback != null)
				callback(ok);
		}

		public void ShowAchievementsUI()
		{
			Debug.Log(GetType().Name + ": achievements UI");
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log(GetType().Name + ": leaderboard UI");
		}
	}
}
