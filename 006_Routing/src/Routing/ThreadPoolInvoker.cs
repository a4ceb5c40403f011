/*
 * Runs a delegate with the given arguments on a thread-pool thread and does not wait for it.
 * TryInvokeAsync wraps both in an InvocationState and queues the shared callback, which makes the
 * late-bound call. A queuing failure returns false; an exception from the call itself is
 * swallowed, so callers see neither a result nor an error.
 */
using System;
using System.Threading;

namespace Routing
{
	internal static class ThreadPoolInvoker
	{
		private static readonly WaitCallback InvokeCallback = Invoke;

		private static void Invoke(object state)
		{
			InvocationState invocation = (InvocationState)state;
			try
			{
				invocation.TargetDelegate.DynamicInvoke(invocation.TargetArguments);
			}
			catch (Exception)
			{
			}
		}

		public static bool TryInvokeAsync(Delegate target, params object[] arguments)
		{
			try
			{
				ThreadPool.QueueUserWorkItem(InvokeCallback, new InvocationState(target, arguments));
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		private class InvocationState
		{
			private readonly Delegate _targetDelegate;
			private readonly object[] _targetArguments;

			internal InvocationState(Delegate targetDelegate, object[] targetArguments)
			{
				_targetDelegate = targetDelegate;
				_targetArguments = targetArguments;
			}

			internal Delegate TargetDelegate => _targetDelegate;

			internal object[] TargetArguments => _targetArguments;
		}
	}
}
