/*
 * Two merge modes; Shuffle is 0, so an unset value means Shuffle, not Standard.
 */
namespace AldeVel.Models.Settings
{
	public enum MergeType
	{
		Shuffle,
		Standard
	}
}
