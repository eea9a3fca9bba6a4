/*
 * Declares an internal class that has no state and an empty constructor.
 */
namespace CalMAN_Workflow
{
	class ChartPerfmon
	{
		public ChartPerfmon()
		{

		}

	}
}
