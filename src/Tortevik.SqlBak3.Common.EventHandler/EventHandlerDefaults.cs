/*
 * Event handlers by default do not continue after an error and have no time limit.
 */
namespace Tortevik.SqlBak3.Common.EventHandler
{
	public static class EventHandlerDefaults
	{
		public const bool ContinueOnError = false;
		public const int Timeout = 0; // unlimited timeout 
	}
}
