/*
 * Maps five fixed product type Guids to their type names and back. GetTypeName and IsKnownType
 * compare a Guid against each constant in turn, ParseTypeGuid turns a full name into its Guid, and
 * ParseShortTypeGuid does the same for short codes.
 */
using System;

namespace Routing
{
	internal static class ProductGuids
	{
		public static Guid FirstTypeId = Guid.Parse("19686187-01F0-476E-B959-EF9C98DD42E6");

        public static Guid SecondTypeId = Guid.Parse("371F5E43-D2FE-4E07-8BF4-FF0DC400EC9E");

        public static Guid ThirdTypeId = Guid.Parse("18769D21-841F-4CAA-A16D-A0AEC951EC17");

        public static Guid FourthTypeId = Guid.Parse("8F1B43DA-463B-4057-A205-57FA4B07AA5E");

        public static Guid FifthTypeId = Guid.Parse("09F0A898-7453-484D-BED0-CE1F8B2DDB42");

		public static string GetTypeName(Guid typeId)
		{
			if (typeId == ProductGuids.FirstTypeId)
			{
				return "AVCS";
			}
			if (typeId == ProductGuids.SecondTypeId)
			{
				return "CARIS_BASE";
			}
			if (typeId == ProductGuids.ThirdTypeId)
			{
				return "CARIS_DELTA";
			}
			if (typeId == ProductGuids.FourthTypeId)
			{
				return "CARIS_FULL_UPDATE";
			}
			if (typeId == ProductGuids.FifthTypeId)
			{
				return "PUBLIC_SENC";
			}
			// An unknown Guid falls back to its standard string form, so the result is never null.
			return typeId.ToString();
		}

		public static bool IsKnownType(Guid typeId)
		{
			if (typeId == ProductGuids.FirstTypeId)
			{
				return true;
			}
			if (typeId == ProductGuids.SecondTypeId)
			{
				return true;
			}
			if (typeId == ProductGuids.ThirdTypeId)
			{
				return true;
			}
			if (typeId == ProductGuids.FourthTypeId)
			{
				return true;
			}
			if (typeId == ProductGuids.FifthTypeId)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Matching ignores letter case because the input is upper-cased first, so "avcs" gives
		/// FirstTypeId; each name GetTypeName returns for a known Guid parses back to that Guid.
		/// </summary>
		public static Guid ParseTypeGuid(string typeName)
		{
			string upper = typeName.ToUpperInvariant();
			if (upper == "AVCS")
			{
				return ProductGuids.FirstTypeId;
			}
			if (upper == "CARIS_DELTA")
			{
				return ProductGuids.ThirdTypeId;
			}
			if (upper == "CARIS_BASE")
			{
				return ProductGuids.SecondTypeId;
			}
			if (upper == "CARIS_FULL_UPDATE")
			{
				return ProductGuids.FourthTypeId;
			}
			if (upper == "PUBLIC_SENC")
			{
				return ProductGuids.FifthTypeId;
			}
			// The unmatched input is passed as the exception's parameter name.
			throw new ArgumentOutOfRangeException(typeName, "Cell Type string does not correspond to a type.");
		}

		/// <summary>
		/// Unlike ParseTypeGuid, this compares case-sensitively and has no code for FifthTypeId: D,
		/// C, CARIS_BASE and BU give FirstTypeId, ThirdTypeId, SecondTypeId and FourthTypeId
		/// respectively.
		/// </summary>
		public static Guid ParseShortTypeGuid(string shortName)
		{
			if (!(shortName == "D"))
			{
				if (!(shortName == "C"))
				{
					if (!(shortName == "CARIS_BASE"))
					{
						if (!(shortName == "BU"))
						{
							throw new ArgumentOutOfRangeException(shortName, "Cell Type string does not correspond to a type.");
						}
						return ProductGuids.FourthTypeId;
					}
					else
					{
						return ProductGuids.SecondTypeId;
					}
				}
				else
				{
					return ProductGuids.ThirdTypeId;
				}
			}
			else
			{
				return ProductGuids.FirstTypeId;
			}
		}
	}
}
