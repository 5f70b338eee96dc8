/*
 * Names asset groups twice, once as an enum and once as string constants. The string set adds Load
 * and has no None or MainMenu.
 */
namespace BeastBreaker.AssetManagement
{
	public enum BBAssetGroup
	{
		None,
		Global,
		Battle,
		HomeBase,
		Tracking,
		Scoring,
		Dialogue,
		MainMenu
	}

	public static class BBAssetGroups
	{
		public const string Global = "Global";
		public const string Battle = "Battle";
		public const string HomeBase = "HomeBase";
		public const string Tracking = "Tracking";
		public const string Scoring = "Scoring";
		public const string Dialogue = "Dialogue";
		public const string Load = "Load";
	}
}
