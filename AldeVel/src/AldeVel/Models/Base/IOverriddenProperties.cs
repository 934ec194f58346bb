/*
 * Declares OverriddenProperties as one string, unlike the list form in IOverridableProperties.
 */
namespace AldeVel.Models.Base
{
	public interface IOverriddenProperties
	{
		string OverriddenProperties { get; set; }
	}
}
