/*
 * Declares an IsActive flag and a Tags string for implementing models.
 */
namespace AldeVel.Models.Base
{
	public interface IInheretedProperties
	{
		bool IsActive { get; set; }
		string Tags { get; set; }
	}

}
