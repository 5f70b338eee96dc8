/*
 * Option enums for behaviour at a resource's maximum and for spend order.
 */
namespace BeastBreaker.Resources
{
	public enum ResourceMaxBehaviour
	{
		NoChange,
		FillToMax,
		GainDifference
	}

	public enum SpendMethod
	{
		FIRST,
		LAST,
		RANDOM
	}
}
