/*
 * Coroutine task contracts: Run returns the enumerator to step, and Activate accepts a task and
 * reports success.
 */
using System.Collections;

namespace Systems.Online.Common.Tasks
{
	public interface IAsyncTask
	{
		IEnumerator Run();
	}
	
	public interface IAsyncTaskLauncher
	{
		bool Activate(IAsyncTask task);
	}
}
