/*
 * Importer contract: CanHandle tests a path, and RunAsync imports it with progress and
 * cancellation, while events report start, finish and messages.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
	[ComVisible(false)]
	public interface IFileImporter
	{
		Task RunAsync(string path, IProgress<ProgressState> progress, CancellationToken cancellationToken);

		event Action Started;

		event Action Finished;

		event Action<string> MessageReported;

		void ReportMessage(string message);

		bool CanHandle(string path);
	}
}
