/*
 * Shared enums: log categories and the operations available for modifying a value.
 */
namespace BeastBreaker
{
	public enum LogFilter
	{
		System,
		Game,
		Beast,
		Audio,
		Input,
		UI,
		Save,
		Animation,
		ReactionTree,
		SceneTransitioner,
		MissingAsset
	}

	public enum ModifyOp
	{
		Set,
		Add,
		Subtract,
		Multiply,
		Divide,
	}
}
