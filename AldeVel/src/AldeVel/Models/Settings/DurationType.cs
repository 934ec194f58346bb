/*
 * Two duration kinds; Standard is 0 and therefore the default value.
 */
namespace AldeVel.Models.Settings
{
	public enum DurationType
	{
		Standard,
		Auto,
	}
}
