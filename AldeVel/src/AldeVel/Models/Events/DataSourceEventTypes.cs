/*
 * Lists data source event kinds; UnknownEvent, at 0, is the default value.
 */
namespace AldeVel.Models.Events
{
	public enum DataSourceEventTypes
	{
		UnknownEvent,
		DataSourceChanged,
		SyncNow,
	}
}
