/*
 * Sets the current thread's culture from a resource string until Dispose restores the saved one;
 * if that culture can't be created, the thread's culture stays unchanged.
 */
using System;
using System.Globalization;
using System.Threading;
namespace Routing
{
	internal class CultureScope : IDisposable
	{
		public CultureScope()
		{
			this.previousCulture = Thread.CurrentThread.CurrentCulture;
			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo(ResourceStrings.GetString(79004));
			}
			catch (Exception)
			{
			}
		}

		public void Dispose()
		{
			Thread.CurrentThread.CurrentCulture = this.previousCulture;
		}

		private readonly CultureInfo previousCulture;
	}
}
