/*
 * Groups the switches for which zone kinds are scanned along a route with a set of RoutingOptions.
 * The constructor is private, so instances come only from Create.
 */
namespace Routing
{
	internal class ScanOptions
	{
		private ScanOptions()
		{
		}

		public bool EnableEcaScanning
		{
			get
			{
				return ecaScanning;
			}
			set
			{
				ecaScanning = value;
			}
		}

		public bool EnableAntipiracyScanning
		{
			get
			{
				return antipiracyScanning;
			}
			set
			{
				antipiracyScanning = value;
			}
		}

		public bool EnableLoadLineZoneScanning
		{
			get
			{
				return loadLineZoneScanning;
			}
			set
			{
				loadLineZoneScanning = value;
			}
		}

		public bool EnableMarpolScanning
		{
			get
			{
				return marpolScanning;
			}
			set
			{
				marpolScanning = value;
			}
		}

		public RoutingOptions AdvancedVoyageOptions
		{
			get
			{
				return advancedVoyageOptions;
			}
			set
			{
				advancedVoyageOptions = value;
			}
		}

		/// <summary>
		/// Each new instance starts with all four scan flags false.
		/// </summary>
		internal static ScanOptions Create()
		{
			return new ScanOptions();
		}

		private bool ecaScanning;

		private bool antipiracyScanning;

		private bool loadLineZoneScanning;

		private bool marpolScanning;

		/// <summary>
		/// Each ScanOptions gets its own RoutingOptions instance, so changing one object's advanced
		/// options does not affect another's unless the property is set to a shared object.
		/// </summary>
		private RoutingOptions advancedVoyageOptions = new RoutingOptions();
	}
}
