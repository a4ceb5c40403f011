/*
 * Declares one base exception type and four types derived from it; each passes its message, and
 * optionally an inner exception, straight to Exception without adding state.
 */
using System;

namespace Routing;

/// <summary>
/// A handler that catches PortException also catches all four derived types, since each inherits
/// from it.
/// </summary>
internal class PortException : Exception
{
	public PortException(string message)
		: base(message)
	{
	}

	/// <summary>
	/// Keeps the caught exception as InnerException when a lower-level failure is rethrown as a
	/// port error.
	/// </summary>
	public PortException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
internal class PortLoadException : PortException
{
	public PortLoadException(string message)
		: base(message)
	{
	}

	public PortLoadException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
internal class PortParseException : PortException
{
	public PortParseException(string message)
		: base(message)
	{
	}

	public PortParseException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
internal class PortLookupException : PortException
{
	public PortLookupException(string message)
		: base(message)
	{
	}

	public PortLookupException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
internal class PortValidationException : PortException
{
	public PortValidationException(string message)
		: base(message)
	{
	}

	public PortValidationException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
