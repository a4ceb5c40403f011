using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
	[ComVisible(false)]
	public interface IFileImporter
	{
		/// <summary>
		/// Progress and cancellation are passed in by the caller.
		/// </summary>
		Task ImportAsync(string path, IProgress<ProgressState> progress, CancellationToken cancellationToken);

		event Action ImportStarted;

		event Action ImportFinished;

		event Action<string> MessageReported;

		void Load(string path);

		/// <summary>
		/// Returns whether this importer accepts the given path.
		/// </summary>
		bool CanHandle(string path);
	}
}
