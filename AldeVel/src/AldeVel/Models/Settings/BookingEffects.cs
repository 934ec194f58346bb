/*
 * Booking effects with implicit values; None is 0, so an unset field reads as None.
 */
namespace AldeVel.Models.Settings
{
	public enum BookingEffects
	{
		None,
		Clip,
		Fade,
		Pan,
		PanZoomIn,
		PanZoomOut,
	}
}
