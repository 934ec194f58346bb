/*
 * Declares a read-only FallbackImage property of type Media for implementers.
 */
namespace AldeVel.Models.Base
{
	public interface IHasFallbackImageMedia
	{
		Media FallbackImage { get; }
	}
}
