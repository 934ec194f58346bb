/*
 * Lists service event kinds with implicit values from 0; UnknownEvent holds 0, so an unset value
 * reads as unknown.
 */
namespace AldeVel.Models.Events
{
	public enum ServiceEventTypes
	{
		UnknownEvent,
		PlayersChanged,
		ServiceChanged,
		ServiceRestart,
		ServiceUpgrade,
		DataSourcesChanged,
		WorkListChanged,
		UpdatePlayerPackage,
		TurnOffServerStatus,
		TurnOnServerStatus,
	}
}
