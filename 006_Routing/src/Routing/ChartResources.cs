using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Routing
{
	[DebuggerNonUserCode]
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	internal class ChartResources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		internal ChartResources()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(ChartResources.resourceMan, null))
				{
					ChartResources.resourceMan = new ResourceManager("OBBEBEX.Resources.cert", typeof(ChartResources).Assembly);
				}
				return ChartResources.resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return ChartResources.resourceCulture;
			}
			set
			{
				ChartResources.resourceCulture = value;
			}
		}

		internal static byte[] IhoCrtData
		{
			get
			{
				return (byte[])ChartResources.ResourceManager.GetObject("IHO_CRT", ChartResources.resourceCulture);
			}
		}

		internal static byte[] IhoPubData
		{
			get
			{
				return (byte[])ChartResources.ResourceManager.GetObject("IHO_PUB", ChartResources.resourceCulture);
			}
		}
	}
}
