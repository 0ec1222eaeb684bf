/*
 * Holds one shared counters instance, created by the static constructor and initialized with the
 * driver's source name and category description.
 */
namespace Caldevan.Data.SqlClient
{
	sealed internal class PsqlCounters : MiviTra.Common.CommonCounters 
	{
		public static readonly PsqlCounters SingletonInstance;
		static PsqlCounters ()
		{
			SingletonInstance = new PsqlCounters ();
		}

		private PsqlCounters() 
		{
			InitCounters(CaldevanStrings.SOURCE_NAME, CaldevanStrings.COUNTER_CATEGORY_DESCRIPTION);
		}
	}
}
