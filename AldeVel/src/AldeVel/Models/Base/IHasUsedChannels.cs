/*
 * Declares a settable UsedChannels value, held as one string, not a collection.
 */
namespace AldeVel.Models.Base
{
	public interface IHasUsedChannels
	{
		string UsedChannels { get; set; }
	}
}
