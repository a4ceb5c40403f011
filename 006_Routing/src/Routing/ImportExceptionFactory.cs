/*
 * Builds the exceptions an exchange-set import throws, joining fixed resource text with the path
 * or week values involved. Every method is virtual, so a subclass can change the message or the
 * exception type each one produces.
 */
using System;
using System.IO;
using System.Text;
using Zalvedor.Ucsx.ExchangeSet;

namespace Routing
{
	internal class ImportExceptionFactory
	{
		public ImportExceptionFactory()
		{
		}

		public virtual ExchangeSetImportException CreateDefaultException()
		{
			return new ExchangeSetImportException(ResourceStrings.GetString(377765));
		}

		/// <summary>
		/// The message is made of three resource fragments with the two weeks' short forms placed
		/// between them, in the order a and then b.
		/// </summary>
		public virtual ExchangeSetImportException CreateConflictException(YearWeek a, YearWeek b)
		{
			return new ExchangeSetImportException(ResourceStrings.GetString(377822) + a.ToShortString() + ResourceStrings.GetString(377883) + b.ToShortString() + ResourceStrings.GetString(377936));
		}

		public virtual FileNotFoundException CreateFileNotFoundException(string path)
		{
			return new FileNotFoundException(ResourceStrings.GetString(378043) + path);
		}

		/// <summary>
		/// Keeps the original exception as the inner exception, so its stack trace survives
		/// alongside the path.
		/// </summary>
		public virtual ExchangeSetImportException CreateWrappedException(string path, Exception innerException)
		{
			return new ExchangeSetImportException(ResourceStrings.GetString(378108) + path, innerException);
		}

		public virtual ExchangeSetImportException CreateAbortException()
		{
			return new ExchangeSetImportException(ResourceStrings.GetString(378181));
		}
	}
}
