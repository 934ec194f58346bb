/*
 * Two animation modes; Scrolling is 0, so an unset value means Scrolling.
 */
namespace AldeVel.Models.Settings
{
	public enum AnimationModes
	{
		Scrolling,
		Sequence
	}
}
