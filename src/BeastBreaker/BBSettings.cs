using System;

namespace BeastBreaker
{
	/// <summary>
	/// The player's settings, as SettingsController holds them.
	/// </summary>
	[Serializable]
	public class BBSettings
	{
		public GameSettings game = new GameSettings();

		[Serializable]
		public class GameSettings
		{
			public float shakeIntensity = 1f;
		}
	}
}
