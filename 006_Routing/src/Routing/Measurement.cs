/*
 * Describes one measured quantity by its FlagCode kind, an index, a low and high bound, and a
 * scale factor. GetSymbol and GetDescription map the same twelve kinds to a short symbol and a
 * longer description read from resource strings. Any other kind makes both methods throw
 * ArgumentException.
 */
using System;
namespace Routing
{
	internal struct Measurement
	{
		/// <summary>
		/// Factor defaults to 1.0 when omitted. No check is made that Low is below High or that
		/// Factor is nonzero.
		/// </summary>
		public Measurement(FlagCode kind, int index, double low, double high, double factor = 1.0)
		{
			this.Kind = kind;
			this.Index = index;
			this.Low = low;
			this.High = high;
			this.Factor = factor;
		}

		public string GetSymbol()
		{
			FlagCode kind = this.Kind;
			// Kinds are split into two switches by whether they compare at or below Flag32. A kind
			// with no case in the branch it lands in falls through to the throw.
			if (kind <= FlagCode.Flag32)
			{
				switch (kind)
				{
				case FlagCode.Flag31:
					return ResourceStrings.GetString(77129);
				case FlagCode.Flag32:
					return ResourceStrings.GetString(77156);
				case FlagCode.Flag2:
					return ResourceStrings.GetString(77939);
				}
			}
			else
			{
				switch (kind)
				{
				case FlagCode.Flag47:
					return ResourceStrings.GetString(77175);
				case FlagCode.Flag238:
					return ResourceStrings.GetString(77233);
				case FlagCode.Flag234:
					return ResourceStrings.GetString(77091);
				case FlagCode.Flag237:
					return ResourceStrings.GetString(77262);
				case FlagCode.Flag48:
					return ResourceStrings.GetString(77208);
				case FlagCode.Flag235:
					return ResourceStrings.GetString(77066);
				case FlagCode.Flag236:
					return ResourceStrings.GetString(77110);
				case FlagCode.Flag239:
					return ResourceStrings.GetString(77285);
				case FlagCode.Flag229:
					return ResourceStrings.GetString(77956);
				}
			}
			// The message includes the unmatched kind so the failing value shows in the exception.
			throw new ArgumentException(string.Format(ResourceStrings.GetString(77977), this.Kind));
		}

		/// <summary>
		/// Covers exactly the same twelve kinds as GetSymbol; when a kind is added, both switches
		/// must be extended together or one method will throw for it.
		/// </summary>
		public string GetDescription()
		{
			FlagCode kind = this.Kind;
			if (kind <= FlagCode.Flag32)
			{
				switch (kind)
				{
				case FlagCode.Flag31:
					return ResourceStrings.GetString(78026);
				case FlagCode.Flag32:
					return ResourceStrings.GetString(78055);
				case FlagCode.Flag2:
					return ResourceStrings.GetString(78134);
				}
			}
			else
			{
				switch (kind)
				{
				case FlagCode.Flag47:
					return ResourceStrings.GetString(78076);
				case FlagCode.Flag238:
					return ResourceStrings.GetString(78220);
				case FlagCode.Flag234:
					return ResourceStrings.GetString(78178);
				case FlagCode.Flag237:
					return ResourceStrings.GetString(78251);
				case FlagCode.Flag48:
					return ResourceStrings.GetString(78109);
				case FlagCode.Flag235:
					return ResourceStrings.GetString(78151);
				case FlagCode.Flag236:
					return ResourceStrings.GetString(78199);
				case FlagCode.Flag239:
					return ResourceStrings.GetString(78276);
				case FlagCode.Flag229:
					return ResourceStrings.GetString(78301);
				}
			}
			throw new ArgumentException(string.Format(ResourceStrings.GetString(77977), this.Kind));
		}

		/// <summary>
		/// Public mutable fields in a struct: a copy changed through one variable does not affect
		/// another.
		/// </summary>
		public FlagCode Kind;

		public int Index;

		public double Low;

		public double High;

		public double Factor;
	}
}
