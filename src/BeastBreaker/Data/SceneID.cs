namespace BeastBreaker.Data
{
	/// <summary>
	/// The game's scenes, as SceneTransitioner loads them.
	/// </summary>
	public enum SceneID
	{
		None,
		Battle,
		Expedition,
		Home,
		Loading,
		MainMenu,
		IntroScene
	}
}
