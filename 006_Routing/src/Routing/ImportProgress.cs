/*
 * Holds the observable state of one import run: its phase and how many items are done out of the
 * total. Only code in the same assembly can change the values, and everything else reads them.
 */
namespace Routing
{
	internal class ImportProgress
	{
		public bool IsRunning
		{
			get
			{
				return State == ImportProgress.ImportState.Running;
			}
		}

		/// <summary>
		/// A bar can show progress only once the total is known.
		/// </summary>
		public bool IsCalculable
		{
			get
			{
				return TotalToDo > 0;
			}
		}

		/// <summary>
		/// Starts as Idle, because Idle is the enum's zero value.
		/// </summary>
		public ImportProgress.ImportState State
		{
			get
			{
				return state;
			}
			internal set
			{
				state = value;
			}
		}

		public int NumberDone
		{
			get
			{
				return numberDone;
			}
			internal set
			{
				numberDone = value;
			}
		}

		/// <summary>
		/// Stays 0 until it is set, so IsCalculable reports false before then.
		/// </summary>
		public int TotalToDo
		{
			get
			{
				return totalToDo;
			}
			internal set
			{
				totalToDo = value;
			}
		}

		public ImportProgress()
		{
		}

		public enum ImportState
		{
			Idle,
			Running,
			Completed,
			Failed
		}

		private ImportState state;

		private int numberDone;

		private int totalToDo;
	}
}
