/*
 * Reports progress on a named task in units of work.
 */
namespace DwarfManager.Util
{
	public interface IProgressMonitor
	{
		void StartTask(string name, int work);
		void Step(int work);
		void Step();
		void EndTask();
	}
}
