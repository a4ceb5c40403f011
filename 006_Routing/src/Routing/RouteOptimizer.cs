using LORVETRO.NorreDor.Bathymetry;
using LORVETRO.NorreDor.Data;
using LORVETRO.NorreDor.RouteCalculator;
using LORVETRO.NorreDor.Weather;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
	/// <summary>
	/// Class to run a route optimization in the background
	/// </summary>
	internal class RouteOptimizer
	{
		/// <summary>
		/// The progress reporter
		/// </summary>
		private IProgress<SeriesKey> progressReporter;

		/// <summary>
		/// The StringBuilder instance where stats are collected
		/// </summary>
		private StringBuilder statsBuilder;

		/// <summary>
		/// Backing field for the notes
		/// </summary>
		private string notes;

		/// <summary>
		/// Backing field for the weather directory
		/// </summary>
		private string weatherDirectory;

		/// <summary>
		/// The full path of the optimization folder
		/// </summary>
		private readonly string wroFolder;

		/// <summary>
		/// Backing field for the can optimize flag
		/// </summary>
		private bool canOptimize;

		/// <summary>
		/// Backing field for the can full optimize flag
		/// </summary>
		private bool canFullOptimize;

		/// <summary>
		/// Backing field for the has new route flag
		/// </summary>
		private bool hasNewRoute;

		/// <summary>
		/// The cancelllation token
		/// </summary>
		private CancellationToken cancellationToken = CancellationToken.None;

		/// <summary>
		/// The leg length from which a leg is fully optimized
		/// </summary>
		private static Length2 fullOptimizationThreshold = new Length2(1000.0, Length2.LengthUnit.NauticalMiles);

		/// <summary>
		/// Initializes a new instance of the <see cref="RouteOptimizer" /> class
		/// </summary>
		/// <param name="progressIndicator">Instance of a progress reporter</param>
		/// <param name="weatherDirectory">The weather directory</param>
		public RouteOptimizer(IProgress<SeriesKey> progressIndicator, string weatherDirectory)
		{
			progressReporter = progressIndicator;

			Notes = ResourceStrings.GetString(77007);

			WeatherDirectory = Path.Combine(weatherDirectory, ResourceStrings.GetString(1915));
			wroFolder = Path.Combine(weatherDirectory, ResourceStrings.GetString(1924));
		}

		/// <summary>
		/// Evaluate the route
		/// </summary>
		/// <param name="optimizee">The route to be evaluated</param>
		public void CheckRoute(Route5 optimizee)
		{
			CanOptimize = false;

			CanFullOptimize = false;

			if (!File.Exists(GetSettingsFilePath()))
			{
				Notes = ResourceStrings.GetString(74117);

				return;
			}

			if (optimizee == null)
			{
				Notes = ResourceStrings.GetString(74226);
				return;
			}

			// First() throws on a route with no waypoints. An exception here escapes, because the
			// try block below does not cover it.
			if (!optimizee.Waypoints.First().Eta.HasValue)
			{
				Notes = ResourceStrings.GetString(74267);

				return;
			}

			var sb = new StringBuilder();

			try
			{
				ValidateRoute(optimizee, sb);
			}
			catch (Exception ex)
			{
				sb.AppendLine();
				sb.AppendLine(ResourceStrings.GetString(74328));
				sb.AppendLine(ex.Message);
				Notes = sb.ToString();
			}
		}

		/// <summary>
		/// Evaluate the route
		/// </summary>
		/// <param name="og"></param>
		/// <param name="sb"></param>
		/// <exception cref="FileNotFoundException"></exception>
		private void ValidateRoute(Route5 og, StringBuilder sb)
		{
			var cal = ReadSettings();

			// This overwrites the static threshold, which is shared by every instance. GetLegType
			// and ValidateLeg read it, so the settings must be loaded before those run.
			fullOptimizationThreshold = new Length2(cal.FullOptimizationLegLengthThresholdNM, Length2.LengthUnit.NauticalMiles);

			var shallowLegsExist = false;
			var legsExceedThreshold = false;
			var routingDonePreviousIteration = true;
			var canOptimize = false;

			// Waypoints inserted by an earlier optimization are skipped so the check runs only on
			// the user's own waypoints.
			var welt = og.Waypoints
				.Where(wp => !wp.InsertedByRouteOptimization)
				.ToArray();

			//Validations
			for (var i = 0; i < welt.Length - 1; i++)
			{
				var thisWaypoint = welt[i];
				var nextWaypoint = welt[i + 1];

				if (thisWaypoint.HasExtraValue)
				{
					if (thisWaypoint.ExtraValueEnabled)
					{
						// routingDonePreviousIteration keeps its value from one waypoint to the
						// next. Only a waypoint with a speed setting switches optimization on or
						// off for the legs that follow.
						routingDonePreviousIteration = true;

						sb.AppendLine(ResourceStrings.GetString(74365) + thisWaypoint.Name);
					}
					else
					{
						routingDonePreviousIteration = false;

						sb.AppendLine(ResourceStrings.GetString(74404) + thisWaypoint.Name);
					}
				}

				// A leg is counted only when its waypoint has a Leg and speed optimization is
				// currently on.
				if (thisWaypoint.Leg == null || !routingDonePreviousIteration) continue;

				canOptimize = true;

				if (Length2.IsGreaterThanOrEqual(GetLegLength(thisWaypoint.Leg.GreatCircle, thisWaypoint, nextWaypoint), fullOptimizationThreshold))
				{
					sb.AppendLine(ResourceStrings.GetString(74447) +
								  (thisWaypoint.Leg.GreatCircle ? ResourceStrings.GetString(74469) : ResourceStrings.GetString(74458)) +
								  ResourceStrings.GetString(74474) + thisWaypoint.Name + ResourceStrings.GetString(74497) + nextWaypoint.Name + ResourceStrings.GetString(74510));

					legsExceedThreshold = true;
				}
				else
				{
					// Despite the name, this flag marks legs shorter than the threshold, not legs
					// too shallow to sail.
					shallowLegsExist = true;
				}
			}

			if (legsExceedThreshold && shallowLegsExist)
			{
				sb.AppendLine(ResourceStrings.GetString(74559));
			}

			if (!canOptimize)
			{
				sb.AppendLine(ResourceStrings.GetString(74638));
			}

			Notes = sb.ToString();

			CanOptimize = canOptimize;

			// Full optimization also needs at least one leg that is at or above the threshold.
			CanFullOptimize = canOptimize && legsExceedThreshold;
		}
		/// <summary>
		/// Returns the length of the leg between two waypoints
		/// </summary>
		/// <param name="greatCircle"></param>
		/// <param name="waypoint1"></param>
		/// <param name="waypoint2"></param>
		/// <returns></returns>
		private static Length2 GetLegLength(bool greatCircle, Waypoint4 waypoint1, Waypoint4 waypoint2)
		{
			if (!greatCircle)
			{
				// greatCircle false gives a GreatCircleArc and true gives a GeodesicLine. This
				// matches the arguments callers pass in.
				return new GreatCircleArc(Coordinate3.FromAngles(waypoint1.Lat, waypoint1.Lon, Severity2.None), Coordinate3.FromAngles(waypoint2.Lat, waypoint2.Lon, Severity2.None)).
					GetLength();
			}

			return new GeodesicLine(Coordinate3.FromAngles(waypoint1.Lat, waypoint1.Lon, Severity2.None), Coordinate3.FromAngles(waypoint2.Lat, waypoint2.Lon, Severity2.None)).
				GetLength();
		}
		/// <summary>
		/// Optimize the route
		/// </summary>
		/// <param name="offshoreRoute">The route data</param>
		/// <returns>The optimized route data</returns>
		public async Task<Route5> OptimizeAsync(OptimizationRequest offshoreRoute)
		{
			// The first waypoint's ETA is preferred and the last one's is used only when the first
			// has none. BuildRoute still reads both OptimizeFrom.Eta and the last waypoint's ETA.
			var eta = offshoreRoute.InputRoute.Waypoints.First().Eta ?? offshoreRoute.InputRoute.Waypoints.Last().Eta;

			if (!eta.HasValue)
			{
				throw new InvalidDataException(ResourceStrings.GetString(464529));
			}

			Route5 winner;

			try
			{
				cancellationToken = offshoreRoute.Cancellation;

				var task = Task.Run(() =>
				{
					return RunOptimization(offshoreRoute);

				});

				// Cancellation is usually caught inside RunOptimization, which returns null. The
				// catch here only handles a cancellation that escapes it.
				winner = await task;
			}
			catch (OperationCanceledException)
			{
				winner = null;
			}

			return winner;
		}

		/// <summary>
		/// Report a status message
		/// </summary>
		/// <param name="message">Message to be reported</param>
		private void ReportStatus(string message)
		{
			statsBuilder?.AppendLine();

			statsBuilder?.AppendLine(message);

			progressReporter.Report(new SeriesKey(message));
		}

		/// <summary>
		/// Optimize the route
		/// </summary>
		/// <param name="original">The route data</param>
		/// <returns>The optimized route data</returns>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="DirectoryNotFoundException"></exception>
		/// <exception cref="FileNotFoundException"></exception>
		/// <exception cref="Exception"></exception>
		private Route5 RunOptimization(OptimizationRequest original)
		{
			statsBuilder = new StringBuilder();

			var now = DateTime.UtcNow;

			try
			{
				statsBuilder.AppendLine(ResourceStrings.GetString(74693) + now.ToString(CultureInfo.InvariantCulture));

				return OptimizeRoute(original);
			}
			catch (TaskCanceledException)
			{
				ReportStatus(ResourceStrings.GetString(56434));
				return null;
			}
			catch (OperationCanceledException)
			{
				ReportStatus(ResourceStrings.GetString(56434));
				return null;
			}
			catch (Exception ex)
			{
				statsBuilder.AppendLine(ResourceStrings.GetString(74710));
				statsBuilder.AppendLine(ex.ToString());
				throw;
			}
			finally
			{
				// The log is written in the finally block, so it exists for successful, cancelled
				// and failed runs alike. The file name includes the start time, so each run writes
				// a new file.
				var took = DateTime.UtcNow - now;

				statsBuilder.AppendLine(string.Format(ResourceStrings.GetString(74741), took));

				File.WriteAllText(Path.Combine(WROFolder, ResourceStrings.GetString(74794) + now.ToString(ResourceStrings.GetString(2800), CultureInfo.InvariantCulture) + ResourceStrings.GetString(39047)), statsBuilder.ToString());
			}
		}

		/// <summary>
		/// Return the path of the WRO json file
		/// </summary>
		/// <returns></returns>
		private string GetSettingsFilePath()
		{
			return Path.Combine(WROFolder, ResourceStrings.GetString(15839));
		}

		/// <summary>
		/// Read the settings returns a CalculationSettings file
		/// </summary>
		/// <returns></returns>
		/// <exception cref="DirectoryNotFoundException"></exception>
		/// <exception cref="FileNotFoundException"></exception>
		private VesselSpecification ReadSettings()
		{
			// The folder is created first so the settings lookup and the log write below have a
			// directory to work in.
			var directoryInfo = Directory.CreateDirectory(WROFolder);

			var file = GetSettingsFilePath();

			if (File.Exists(file))
			{
				var calcSettings = VesselSpecification.FromXml(File.ReadAllText(file));

				var isValid = calcSettings.Validate();

				if (!isValid.Item1)
				{
					throw new ArgumentException(isValid.Item2);
				}

				return calcSettings;
			}
			else
			{
				throw new FileNotFoundException(ResourceStrings.GetString(74819), GetSettingsFilePath());
			}
		}

		/// <summary>
		/// Optimize the route
		/// </summary>
		/// <param name="offshoreRoute"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="Exception"></exception>
		private Route5 OptimizeRoute(OptimizationRequest offshoreRoute)
		{
			var inputRoute = offshoreRoute.InputRoute;

			statsBuilder.AppendLine(ResourceStrings.GetString(74876) + inputRoute.Name + ResourceStrings.GetString(74913) + offshoreRoute.OptimizeFromName);

			ReportStatus(ResourceStrings.GetString(74930));

			var cal = ReadSettings();

			var vesselModel = cal.BuildVesselModel();

			// A mean draught deeper than the hull's summer draught stops the run before any
			// weather or depth data is loaded.
			if (GetDraught(offshoreRoute.InputRoute) > vesselModel.Hull.SummerDraught)
			{
				throw new Exception(ResourceStrings.GetString(74971));
			}

			fullOptimizationThreshold = new Length2(cal.FullOptimizationLegLengthThresholdNM, Length2.LengthUnit.NauticalMiles);

			statsBuilder.AppendLine(cal.ToString());

			ReportStatus(ResourceStrings.GetString(75096));

			var weatherDataInfo = new ForecastConverter(WeatherDirectory, WROFolder);

			cancellationToken.ThrowIfCancellationRequested();

			ReportStatus(ResourceStrings.GetString(75159));

			statsBuilder.AppendLine(weatherDataInfo.OutputFile);

			var wdf = LoadWeather(weatherDataInfo.OutputFile);

			cancellationToken.ThrowIfCancellationRequested();

			ReportStatus(ResourceStrings.GetString(75190));

			var bathymetryDataPath = Path.Combine(GetProgramDirectory(), ResourceStrings.GetString(75227));

			statsBuilder.AppendLine(bathymetryDataPath);

			var bathymetryFile = new GridStore();

			if (!bathymetryFile.Load(bathymetryDataPath))
			{
				throw new Exception(ResourceStrings.GetString(75252));
			}

			cancellationToken.ThrowIfCancellationRequested();

			ReportStatus(ResourceStrings.GetString(75315));

			var settingsFilePath = Path.Combine(WROFolder, ResourceStrings.GetString(75372));

			// The copy in the optimization folder takes priority, and the one in the program
			// directory is the fallback.
			if (!File.Exists(settingsFilePath))
			{
				statsBuilder.AppendLine(ResourceStrings.GetString(75423) + settingsFilePath);
				settingsFilePath = Path.Combine(GetProgramDirectory(), ResourceStrings.GetString(75372));
			}

			statsBuilder.AppendLine(settingsFilePath);

			var c = new CalculatorSettings
			{
				FilePath = settingsFilePath
			};

			c.Deserialize();

			// These two settings are forced whatever the settings file says.
			c.OptimizerSettings.OptimizationType = OptimizationTypes.ExtendedFixedETA;
			c.OptimizerSettings.SplitIntoLegsAtControlPoints = true;

			ReportStatus(ResourceStrings.GetString(75488));

			var route = CalculateRoute(offshoreRoute, vesselModel, bathymetryFile, wdf, c);

			if (route != null)
			{
				if (HasNewRoute)
				{
					var bestRoute = route.BestRoute;

					//Formatting stuff
					ReportStatus(ResourceStrings.GetString(75531));

					statsBuilder.AppendLine(bestRoute.ToString());

					var info = new ReportHeader
					{
						Channel = offshoreRoute.Approach,
						Start = DateTimeOffset.UtcNow,
						End = (DateTimeOffset)weatherDataInfo.ForecastTime,
						Title = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
						Priority = inputRoute.Id
					};

					return CreateOptimizedRoute(offshoreRoute, bestRoute, info);
				}
			}

			statsBuilder.AppendLine(ResourceStrings.GetString(75588));

			return null;
		}

		/// <summary>
		/// Create a new offshore route from the given route
		/// </summary>
		/// <param name="offshoreRoute">The input route</param>
		/// <param name="route">The optimized route</param>
		/// <param name="info">The optimization info</param>
		/// <exception cref="ArgumentNullException"></exception>
		private Route5 CreateOptimizedRoute(OptimizationRequest offshoreRoute, Route route, ReportHeader info)
		{
			var legs = route.Legs;

			var offshoreOptimizedRoute = new Route5()
			{
				AutoRoute = false,
				Name = info.TrimAtMarker(offshoreRoute.RouteName) + info.BuildFileName(),
				Comment = offshoreRoute.InputRoute.Comment + ResourceStrings.GetString(70376) + info.Describe(),
				Properties = offshoreRoute.InputRoute.Properties
			};

			info.WriteTo(offshoreOptimizedRoute.Properties);

			var firstWaypoints = offshoreRoute
					.EnumerateOtherWaypoints().Select(cp => cp.Clone())
					.ToList();

			var waypoints = GetTargetPoints(route);
			var i = 0;

			var controlPoints = offshoreRoute.GetWaypointsAfterOrigin();

			var secondWaypoints = waypoints
				.Select(wp =>
				{
					wp.Position.GetDegrees(out var lat, out var lon);

					// Only points of type Installing correspond to the input control points. All
					// other points are marked as inserted by the optimization.
					bool insertedError = !(wp.Type == PackageState.Installing);

					var cp = new Waypoint4
					{
						Name = wp.Name,
						Lat = lat,
						Lon = lon,
						Eta = wp.Time,
						EtaFixed = true,
						InsertedByRouteOptimization = insertedError,
						Leg = CreateLeg(wp)
					};

					if (!insertedError)
					{
						//Use the properties of the input waypoint
						var input = controlPoints[i];
						cp.IsSignificant = input.IsSignificant;
						cp.Comment = input.Comment;
						cp.Properties = input.Properties;

						i++;
					}

					return cp;
				})
				.ToList();

			// The waypoints before the optimized section are cloned unchanged and placed ahead of
			// the optimized points.
			offshoreOptimizedRoute.Waypoints = firstWaypoints.Concat(secondWaypoints).ToList();

			return offshoreOptimizedRoute;
		}

		/// <summary>
		/// Create a leg for from an evaluation point
		/// </summary>
		/// <param name="evaluationPoint">Evaluation point</param>
		/// <returns>Readonly leg</returns>
		/// <exception cref="NotImplementedException"></exception>
		private Leg3 CreateLeg(EvaluationPoint evaluationPoint)
		{
			var readonlyLeg = new Leg3();

			switch (evaluationPoint.LegType)
			{
				case AccessLevel.Level1: //EcaArc,
				case AccessLevel.Level4: //EcaExit,
				case AccessLevel.Level5: //EcaMid,
				case AccessLevel.Level6: //Const,
				case AccessLevel.Level7: //Arrival
				case AccessLevel.Level8: //Departure
					readonlyLeg.GreatCircle = false;
					break;


				case AccessLevel.Level2: //GCEcaArc,
				case AccessLevel.Level3: //GCConst
					readonlyLeg.GreatCircle = true;
					break;

				case AccessLevel.Level0: //ExtDepIsoChrone
					throw new NotImplementedException(ResourceStrings.GetString(75641));

				default:
					throw new NotImplementedException(ResourceStrings.GetString(75686));
			}

			return readonlyLeg;
		}

		/// <summary>
		/// Select the evaluation points that make up the optimized route
		/// </summary>
		/// <param name="route">The route</param>
		/// <returns>A list of evaluation points</returns>
		private static List<EvaluationPoint> GetTargetPoints(Route route)
		{
			//Use detailed points here and not route points. This way a little extra points may be added
			var detailePoints = route.GetEvaluationPointsByTime(false);

			var targetPpoints = new List<EvaluationPoint>();
			// The first point is always kept. After it, Downloading points are kept only when they
			// lie at least 25 NM from the last point kept, which thins the detailed track.
			targetPpoints.Add(detailePoints.First());

			foreach (var detailedPoint in detailePoints.Skip(1))
			{
				if (detailedPoint.Type == PackageState.Installing ||
					detailedPoint.Type == PackageState.Downloaded
					)
				{
					targetPpoints.Add(detailedPoint);
				}
				else if (detailedPoint.Type == PackageState.Downloading)
				{
					targetPpoints.Last().Position.GetDegrees(out var lat1, out var lon1);
					detailedPoint.Position.GetDegrees(out var lat2, out var lon2);

					var distanceToLastPoint = new GeodesicLine(Coordinate3.FromAngles(lat1, lon1, Severity2.None),
						Coordinate3.FromAngles(lat2, lon2, Severity2.None)).
						GetLength();

					if (distanceToLastPoint.ValueIn(Length2.LengthUnit.NauticalMiles) >= 25)
					{
						targetPpoints.Add(detailedPoint);
					}
				}
			}

			return targetPpoints;
		}

		/// <summary>
		/// Build, check and evaluate the route calculation
		/// </summary>
		/// <param name="inputRoute">The input route</param>
		/// <param name="vesselModel">The vessel model to use</param>
		/// <param name="bathymetryStorage">The bathymetry storage</param>
		/// <param name="wdf">The weather data facade</param>
		/// <param name="cs">The calculator settings</param>
		/// <returns>The route calculation, or null if shallow legs are not excluded</returns>
		private RouteCalculation CalculateRoute(OptimizationRequest inputRoute, VesselModel vesselModel, GridStore bathymetryStorage, WeatherDataFacade wdf, CalculatorSettings cs)
		{
			//Optimize the route
			HasNewRoute = false;

			// The first pass excludes no legs. Its depth check decides whether a second pass is
			// built with the shallow legs forced to Level6.
			var bestRoute = BuildRoute(inputRoute, vesselModel, bathymetryStorage, wdf, cs, new int[] { });

			var sb = new StringBuilder();

			var shallowLegs = GetShallowLegs(bestRoute, sb);

			// When shallow legs are not to be excluded, the method returns null, and OptimizeRoute
			// then logs that no route was produced and returns null as well.
			if (inputRoute.ExcludeShallowLegs && shallowLegs.Any())
			{
				ReportStatus(ResourceStrings.GetString(75725) + sb.ToString());

				//Optimize the route
				bestRoute = BuildRoute(inputRoute, vesselModel, bathymetryStorage, wdf, cs, shallowLegs);

			}
			else if (!inputRoute.ExcludeShallowLegs && shallowLegs.Any())
			{
				//Take the early out
				ReportStatus(ResourceStrings.GetString(75808) + sb.ToString());

				return null;
			}

			statsBuilder.AppendLine(ResourceStrings.GetString(75911));
			statsBuilder.AppendLine(bestRoute.ToString());

			var r = new RouteCalculation(bestRoute);

			// The handler is attached before Evaluate so that every status event, including the
			// one that sets HasNewRoute at IterationEnded, reaches OnCalculationStatus.
			r.StatusChanged += new RouteEventHandler(OnCalculationStatus); //Status events
			r.Evaluate(); //Evaluate

			// Cancellation seen during Evaluate only stops the calculation through the handler.
			// This check turns it into an OperationCanceledException, which RunOptimization
			// catches.
			cancellationToken.ThrowIfCancellationRequested();

			return r;
		}

		/// <summary>
		/// Do the route optimization
		/// </summary>
		/// <param name="vesselModel">The vessel model to use</param>
		/// <param name="bathymetryStorage">The bathymetry storage</param>
		/// <param name="wdf">The weather data facade</param>
		/// <param name="cs">The calculator settings</param>
		/// <param name="inputRoute">The input route</param>
		/// <returns>Returns the best fitting route</returns>
		private Route BuildRoute(OptimizationRequest inputRoute, VesselModel vesselModel, GridStore bathymetryStorage, WeatherDataFacade wdf, CalculatorSettings cs, int[] shallowLegs)
		{
			var overrideDraught = GetDraught(inputRoute.InputRoute);
			var overrideTrim = GetTrim(inputRoute.InputRoute);

			var facade = new Facade
			{
				BathymetryData = new BathymetryDataFacade(true)
				{
					BathymetryStorage = bathymetryStorage
				},
				PropulsionCalculator = new PropulsionCalculatorFacade(vesselModel, true, false, false),
				WeatherData = wdf
			};

			var route = new Route(facade, (DateTime)inputRoute.OptimizeFrom.Eta, (DateTime)inputRoute.InputRoute.Waypoints.Last().Eta, cs.OptimizerSettings.OptimizationType)
			{
				Name = inputRoute.InputRoute.Name,

				Draught = overrideDraught,
				Trim = overrideTrim,

				OptimizerSettings = cs.OptimizerSettings,
				EvaluationSettings = cs.EvaluationSettings,
				RouteSettings = cs.RouteSettings,
				SaSettings = cs.SaSettings,
				DebuggerSettings = cs.DebuggerSettings
			};

			var controlPoints = inputRoute.GetWaypointsAfterOrigin();

			//Leg types to use in the optimizaition
			var legTypes = GetLegTypes(inputRoute.Approach, controlPoints, shallowLegs);

			//Rebuild the route
			var waypoints = new List<Waypoint>(controlPoints.Length);

			var waypointsLength = controlPoints.Length - 1;

			for (var i = 0; i < controlPoints.Length; i++)
			{
				var controlPoint = controlPoints[i];
				// legTypes has one entry per control point and its last entry is always Level6, so
				// indexing by i never runs past the end, and a closing Level6 counts as
				// prevLegType only when i is the last index.
				var legType = legTypes[i];

				var prevLegType = (i == 0) ? legType : legTypes[i - 1];

				// A waypoint gets a fixed ETA when it starts or ends a Level6 leg, is the first or
				// last point, or has EtaFixed set. Every other waypoint is added without a time,
				// so the optimizer is free to choose when the vessel passes it.
				if (legType == AccessLevel.Level6 ||
					prevLegType == AccessLevel.Level6 ||
					i == 0 ||
					i == waypointsLength ||
					controlPoint.EtaFixed
					) //Need some fixed point to start off with
				{
					waypoints.Add(new Waypoint(controlPoint.Name, (DateTime)controlPoint.Eta, Coordinate.FromDegrees(controlPoint.Lat, controlPoint.Lon)));
				}
				else
				{
					waypoints.Add(new Waypoint(controlPoint.Name, Coordinate.FromDegrees(controlPoint.Lat, controlPoint.Lon)));
				}
			}

			// There are controlPoints.Length - 1 legs; leg i joins waypoint i to waypoint i + 1.
			// Only Level6 legs get a duration, which is the scheduled ETA gap, for example 06:00
			// to 18:00 giving 43200 seconds.
			for (var i = 0; i < waypointsLength; i++)
			{
				var currentLegType = legTypes[i];

				// The ETAs stay nullable here; the time difference is only read for Level6 legs,
				// whose end points always have a fixed ETA.
				var nextTime = controlPoints[i + 1].Eta;
				var prevTime = controlPoints[i].Eta;

				var timeDiff = nextTime - prevTime;

				if (currentLegType == AccessLevel.Level6)
				{
					route.AddLeg(
						waypoints[i], waypoints[i + 1],
						currentLegType,
						timeDiff.Value.TotalSeconds
					);
				}
				else
				{
					route.AddLeg(waypoints[i], waypoints[i + 1], currentLegType);
				}
			}

			return route;
		}

		/// <summary>
		/// Get the mean draught of the route
		/// </summary>
		/// <param name="route">The route</param>
		/// <returns>The mean draught</returns>
		/// <exception cref="Exception"></exception>
		private double GetDraught(Route5 route)
		{
			var sp = route.PlannedAftDraft;
			var ep = route.PlannedBowDraft;

			// Both draughts must be present and greater than zero. The mean of 8 m aft and 10 m
			// forward is 9 m.
			if (sp.HasValue && Length2.IsGreaterThan(sp, Length2.Zero) &&
				ep.HasValue && Length2.IsGreaterThan(ep, Length2.Zero))
			{
				//Average draught fore and aft
				return (sp.Meters + ep.Meters) / 2.0;
			}
			else
			{
				throw new Exception(ResourceStrings.GetString(75950));
			}
		}

		/// <summary>
		/// Get trim of the route
		/// </summary>
		/// <param name="route">The route</param>
		/// <returns>The trim</returns>
		/// <exception cref="Exception"></exception>
		private double GetTrim(Route5 route)
		{
			var sp = route.PlannedAftDraft;
			var ep = route.PlannedBowDraft;

			if (sp.HasValue && Length2.IsGreaterThan(sp, Length2.Zero) &&
				ep.HasValue && Length2.IsGreaterThan(ep, Length2.Zero))
			{
				// Trim is forward minus aft, so 10 m forward and 8 m aft gives +2.
				return Length2.Subtract(ep, sp).Meters;
			}
			else
			{
				throw new Exception(ResourceStrings.GetString(76061));
			}
		}

		/// <summary>
		/// Creates the Leg type array for the optimization. This array is the size of the control points
		/// </summary>
		/// <param name="approach">The type of approach</param>
		/// <param name="controlPoints">The control points</param>
		/// <returns>The leg types array</returns>
		private List<AccessLevel> GetLegTypes(Direction3 approach, Waypoint4[] controlPoints, int[] shallowLegs)
		{
			//Leg types of the input
			var legTypes = new List<AccessLevel>(controlPoints.Length);

			var ecaArc = false;

			for (var i = 0; i < controlPoints.Length - 1; i++)
			{
				var legType = GetLegType(approach, controlPoints[i], controlPoints[i + 1]);

				// ecaArc keeps its value across waypoints. A speed setting switches arc mode on or
				// off for every following leg until the next waypoint that has its own speed
				// setting.
				if (controlPoints[i].HasExtraValue)
				{
					ecaArc = !controlPoints[i].ExtraValueEnabled;
				}

				if (ecaArc)
				{
					//Need to check here for shallow legs
					ValidateLeg(controlPoints[i], controlPoints[i + 1], true);

					legType = AccessLevel.Level6;
				}
				else if (shallowLegs.Contains(i))
				{
					ValidateLeg(controlPoints[i], controlPoints[i + 1], false);

					//Make it a time leg
					legType = AccessLevel.Level6;
				}

				legTypes.Add(legType);
			}

			legTypes.Add(AccessLevel.Level6); //Last is const

			return legTypes;
		}

		/// <summary>
		/// Validates a leg
		/// </summary>
		/// <param name="form"></param>
		/// <param name="to"></param>
		/// <exception cref="InvalidOperationException"></exception>
		private static void ValidateLeg(Waypoint4 form, Waypoint4 to, bool arc)
		{
			var greatCircle = form.Leg.GreatCircle;

			var rhumbline = !greatCircle;

			// Great-circle legs forced to Level6 may not be longer than 100 NM, and this is true
			// for both arc legs and shallow legs.
			if (greatCircle)
			{
				//Bad
				if (Length2.IsGreaterThan(GetLegLength(true, form, to), new Length2(100.0, Length2.LengthUnit.NauticalMiles)))
				{
					throw new InvalidOperationException(ResourceStrings.GetString(76150) + form.Name);
				}
			}

			if (!arc)
			{
				if (rhumbline)
				{
					//Calculate the threshold, calculate the length
					if (Length2.IsGreaterThanOrEqual(GetLegLength(true, form, to), fullOptimizationThreshold))
					{
						throw new InvalidOperationException(ResourceStrings.GetString(76392) + form.Name);
					}
				}
			}
		}

		/// <summary>
		/// Return the legs with shallow draught
		/// </summary>
		/// <param name="bestRoute">The route</param>
		/// <param name="sb">String buffer for storing the status</param>
		/// <returns>A int array containg the legs with shallow draught</returns>
		private int[] GetShallowLegs(Route bestRoute, StringBuilder sb)
		{
			List<int> shallowLegs = new List<int>();

			if (!bestRoute.PerformEvaluation().HasSufficientWaterDepth)
			{
				for (int i = 0; i < bestRoute.Legs.Count; i++)
				{
					Leg leg = bestRoute.Legs[i];

					if (leg.LegType != AccessLevel.Level6)
					{
						//This leg has insufficient water
						//At the moment we simply have to confirm that the lowest point of the leg has sufficient draught, evem if the minimum waterdepth
						//along the great circle line on the leg used for insufficient water depth
						//The other more accurate (PIFC) method would be to check at speed loss points. At the moment these loss points are not 
						//calculated. When doing route optimzation these points are needed.

						if (!leg.IsDepthAboveMinimum(bestRoute.GetRequiredDepth()))
						{
							shallowLegs.Add(i);

							sb.AppendLine(string.Format(ResourceStrings.GetString(76724), i + 1, leg.Waypoint1.Name, leg.Waypoint2.Name));
						}
					}

				}
			}

			return shallowLegs.ToArray();
		}

		/// <summary>
		/// Handles the status events of the route calculation, reports progress and stops the calculation
		/// when the optimization was cancelled
		/// </summary>
		/// <param name="s">The route calculation raising the event</param>
		/// <param name="args">Event args</param>
		private void OnCalculationStatus(object s, CalculationStatusEventArgs args)
		{
			//If the outer ETA Optimization was cancalled, exit here to return control to user quickly
			if (cancellationToken.IsCancellationRequested)
			{
				progressReporter.Report(new SeriesKey(ResourceStrings.GetString(5849)));

				(s as RouteCalculation).Cancel();
				return;
			}

			var status = args.Status;
			var progress = args.Progress;

			var percentage = (int?)0;
			var text = string.Empty;

			//Calculate percentage estimation
			if (progress.MaxCalculationCycles != 0)
			{
				// The value is cast to an int, so fractions are dropped, for example 37 of 120
				// cycles gives 30. When MaxCalculationCycles is 0 the percentage stays at 0, which
				// avoids dividing by zero.
				percentage = (int?)(100.0 * progress.NumberCalculationCycles / progress.MaxCalculationCycles);
			}

			switch (status)
			{
				case Phase4.Idle:
					text = string.Empty;
					break;

				case Phase4.IterationEnded:

					//Do report on end iteration only
					HasNewRoute = args.EvaluationStatus == PeriodCode.NewRouteFound;

					text = ResourceStrings.GetString(76801) + args.StatusText;
					break;

				case Phase4.Initializing:
					text = ResourceStrings.GetString(76820) + args.StatusText;
					break;

				case Phase4.Optimizing:
					text = ResourceStrings.GetString(76841) + args.StatusText;
					break;

				case Phase4.Evaluating:
					text = ResourceStrings.GetString(76856) + args.StatusText;
					break;

				case Phase4.Completed:
					text = ResourceStrings.GetString(76873) + args.StatusText;
					break;

				case Phase4.Failed:
					text = ResourceStrings.GetString(76894) + args.StatusText;
					break;
			}

			if (!string.IsNullOrEmpty(text))
			{
				statsBuilder.AppendLine(text);

				statsBuilder.AppendLine(string.Format(ResourceStrings.GetString(76921), percentage));
			}

			// Progress is reported even when the text is empty, for example while Idle, so the
			// percentage still moves forward.
			progressReporter.Report(new SeriesKey(text, percentage));

		}


		/// <summary>
		/// Create a leg type
		/// </summary>
		/// <param name="approach">The alternative to use</param>
		/// <param name="waypoint1">The start coordinate of the leg</param>
		/// <param name="waypoint2">The coordinte coordinate of the leg</param>
		/// <returns>Returns the leg type</returns>
		/// <exception cref="ArgumentException"></exception>
		private static AccessLevel GetLegType(Direction3 approach, Waypoint4 waypoint1, Waypoint4 waypoint2)
		{
			if (waypoint1.Leg == null)
			{
				throw new ArgumentException();
			}

			bool greatCircle = waypoint1.Leg.GreatCircle;

			// Only a Direct approach gets the long-leg types Level3 or Level4, and only for legs
			// at or above fullOptimizationThreshold. Every other leg becomes Level2 or Level1.
			if (approach == Direction3.Direct)
			{
				if (Length2.IsGreaterThanOrEqual(GetLegLength(greatCircle, waypoint1, waypoint2), fullOptimizationThreshold))
				{
					return greatCircle ? AccessLevel.Level3 : AccessLevel.Level4;
				}
			}

			return greatCircle ? AccessLevel.Level2 : AccessLevel.Level1;
		}

		/// <summary>
		/// Create a weather data facade from a weather data file
		/// </summary>
		/// <param name="weatherDataFilepath">The file path</param>
		/// <returns>The weather data facade</returns>
		/// <exception cref="Exception"></exception>
		private WeatherDataFacade LoadWeather(string weatherDataFilepath)
		{
			WeatherLoader cwa = new WeatherLoader(weatherDataFilepath);

			if (cwa.Succeeded)
			{
				return cwa.Weather;
			}

			var sb = new StringBuilder();

			sb.AppendLine(ResourceStrings.GetString(76962));
			foreach (var error in cwa.Errors)
			{
				sb.AppendLine(ResourceStrings.GetString(52866) + error);
			}

			// Every loader error is collected into a single exception message.
			throw new Exception(sb.ToString());
		}

		/// <summary>
		/// Gets the optimization notes
		/// </summary>
		public string Notes
		{
			get
			{
				return notes;
			}
			private set
			{
				notes = value;
			}
		}

		/// <summary>
		/// Returns the full path of the weather directory containing the weather data file
		/// </summary>
		public string WeatherDirectory
		{
			get
			{
				return weatherDirectory;
			}
			private set
			{
				weatherDirectory = value;
			}
		}

		/// <summary>
		/// Gets the folder holding the optimization files
		/// </summary>
		public string WROFolder
		{
			get
			{
				return wroFolder;
			}
		}

		/// <summary>
		/// Return true if the route can be optimized, this requires at least one asail leg with speed optimization enabled
		/// </summary>
		public bool CanOptimize
		{
			get
			{
				return canOptimize;
			}

			private set
			{
				canOptimize = value;
			}
		}

		/// <summary>
		/// Return true if the route can be fully optimized, this requires at least one asail leg with speed optimization enabled
		/// </summary>
		public bool CanFullOptimize
		{
			get
			{
				return canFullOptimize;
			}

			private set
			{
				canFullOptimize = value;
			}
		}

		/// <summary>
		/// Returns true if the last optimization returned a new route
		/// </summary>
		private bool HasNewRoute
		{
			get
			{
				return hasNewRoute;
			}

			set
			{
				hasNewRoute = value;
			}
		}

		/// <summary>
		/// Gets the directory of the currently executing program.
		/// </summary>
		/// <returns>The current path</returns>
		private static string GetProgramDirectory()
		{
			var curProc = Process.GetCurrentProcess();

			var pid = curProc.Id;

			// The result is the folder of the main module's executable.
			return Path.GetDirectoryName(curProc.MainModule.FileName);
		}
	}
}
