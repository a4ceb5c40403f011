/*
 * Simulates a ship's passage along one leg between two waypoints. EvaluatePoints splits the leg
 * into evaluation points, looks up water depth for each and hangs finer depth points under them;
 * IsDepthAboveMinimum then reads those depths. ComputeArrivalTime walks consecutive evaluation
 * points, using the parent route's propulsion schedule, weather and propulsion model to derive
 * speed, power, RPM, fuel and time per segment. Where a schedule change falls inside a segment, it
 * inserts an extra point there. The leg's Facade supplies bathymetry, weather and propulsion; its
 * Parent route supplies settings and limits, and is told through MarkEvaluationOutdated when a
 * settable property changes. EvaluatePoints must run before ComputeArrivalTime, because the latter
 * reads and extends the list the former builds.
 */
namespace LORVETRO.NorreDor.RouteCalculator
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Text;
	using Bathymetry;
	using GeolibWrapper;
	using Routing;


	/// <summary>
	/// Base class for one leg of a Route. It holds the two end waypoints, optional intermediate
	/// control points and the evaluation points computed from them. Derived classes supply Clone
	/// and may override the time, fuel and movement hooks, which throw or do nothing here.
	/// </summary>
	[Serializable]
	public abstract class Leg : ICloneable
	{
		#region Fields

		/// <summary>
		/// Starts at Level0 in both constructors. EvaluatePoints copies it onto each evaluation
		/// point, and ComputeArrivalTime picks great-circle or rhumb interpolation from that copy
		/// when it splits a segment.
		/// </summary>
		private AccessLevel legType;
		private Waypoint waypoint1;
		private Waypoint waypoint2;
		/// <summary>
		/// Working list for EvaluatePoints and ComputeArrivalTime. ComputeArrivalTime can insert
		/// points into it at schedule changes, so the count after a timing run may be larger than
		/// the count EvaluatePoints built.
		/// </summary>
		private List<EvaluationPoint> evaluationPoints;
		/// <summary>
		/// Set by the full constructor and deep-copied by CopyFrom. It is not otherwise read in
		/// this class.
		/// </summary>
		private List<EvaluationPoint> depthEvaluationPoints;
		/// <summary>
		/// Intermediate positions between Waypoint1 and Waypoint2, visited in list order by
		/// CalculateDistance. The count also divides the evaluation point budget in
		/// CountEvaluationPoints.
		/// </summary>
		private List<ControlPoint> controlPoints;

		/// <summary>
		/// Cache flag for minimumWaterDepth. It is cleared by InjectDepthPoints and set by
		/// IsDepthAboveMinimum after one full scan.
		/// </summary>
		private bool isMinimumWaterDepthCalculated;

		/// <summary>
		/// Smallest MinimumWaterDepth found over the evaluation points on the last scan. It is
		/// valid only while isMinimumWaterDepthCalculated is true.
		/// </summary>
		private double minimumWaterDepth;

		#endregion

		#region Properties

		/// <summary>
		/// May be null for the setters, which use ?. on it. ComputeArrivalTime,
		/// CountEvaluationPoints and the depth methods dereference it directly, so they need a
		/// parent.
		/// </summary>
		[DebuggerHidden]
		public Route Parent
		{
			get;
			set;
		}

		/// <summary>
		/// Setting this marks the parent's evaluation outdated. Points already built keep the old
		/// value until EvaluatePoints runs again.
		/// </summary>
		[DebuggerHidden]
		public AccessLevel LegType
		{
			get => this.legType;
			set
			{
				this.legType = value;
				this.Parent?.MarkEvaluationOutdated();
			}
		}

		/// <summary>
		/// Replacing either waypoint marks the parent outdated. ComputeArrivalTime writes the Time
		/// of both waypoints directly, without replacing them.
		/// </summary>
		[DebuggerHidden]
		public Waypoint Waypoint1
		{
			get => this.waypoint1;
			set
			{
				this.waypoint1 = value;
				this.Parent?.MarkEvaluationOutdated();
			}
		}

		[DebuggerHidden]
		public Waypoint Waypoint2
		{
			get => this.waypoint2;
			set
			{
				this.waypoint2 = value;
				this.Parent?.MarkEvaluationOutdated();
			}
		}

		/// <summary>
		/// Only assigning a new list marks the parent outdated. The in-place Clear, Add and Insert
		/// done by EvaluatePoints and ComputeArrivalTime do not.
		/// </summary>
		[DebuggerHidden]
		public List<EvaluationPoint> EvaluationPoints
		{
			get => this.evaluationPoints;
			set
			{
				this.evaluationPoints = value;
				this.Parent?.MarkEvaluationOutdated();
			}
		}

		[DebuggerHidden]
		public List<ControlPoint> ControlPoints
		{
			get => this.controlPoints;
			set
			{
				this.controlPoints = value;
				this.Parent?.MarkEvaluationOutdated();
			}
		}

		/// <summary>
		/// In this class, only the power flags are recomputed by ComputeArrivalTime, as an OR over
		/// all evaluation points. The speed flags are only copied by CopyFrom; the RPM flags are
		/// left to derived classes.
		/// </summary>
		[DebuggerHidden]
		public bool IsMinPowerTruncated 
		{ 
			get; protected set; 
		}

		[DebuggerHidden]
		public bool IsMaxPowerTruncated
		{
			get; protected set;
		}

		[DebuggerHidden]
		public bool IsMinSpeedTruncated
		{
			get; protected set;
		}

		[DebuggerHidden]
		public bool IsMaxSpeedTruncated
		{
			get; protected set;
		}

		[DebuggerHidden]
		public bool IsMinRpmTruncated
		{
			get; protected set;
		}

		[DebuggerHidden]
		public bool IsMaxRpmTruncated
		{
			get; protected set;
		}

		/// <summary>
		/// Set to true by GetInstantaneousSpeed when the voluntary speed limit cuts the speed. It
		/// is never reset to false in this class, so it stays set across later runs on the same
		/// leg.
		/// </summary>
		[DebuggerHidden]
		public bool IsVoluntarySpeedLimited
		{
			get; protected set;
		}
		
		/// <summary>
		/// Source of bathymetry, weather and the propulsion calculator. It can only be assigned by
		/// the full constructor or CopyFrom, so a leg built with the GeoCalculator-only constructor
		/// has a null Facade until CopyFrom is called.
		/// </summary>
		protected Facade Facade
		{
			get;
			private set;
		}

		/// <summary>
		/// Geodesic helper used for distances and point splitting. It is assigned only by the
		/// constructors.
		/// </summary>
		protected GeoCalculator Geo
		{
			get;
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Leaves Parent, Facade, the waypoints and all three lists null. This suits a leg that
		/// CopyFrom fills afterwards; the list-using methods fail before then.
		/// </summary>
		protected Leg(GeoCalculator geo)
		{
			this.legType = AccessLevel.Level0;

			this.Geo = geo;
		}

		/// <summary>
		/// Writes the backing fields directly, so no MarkEvaluationOutdated call reaches the parent
		/// during construction.
		/// </summary>
		protected Leg(Route parent, Facade facade, Waypoint waypoint1, Waypoint waypoint2, GeoCalculator geo)
		{
			this.Parent = parent;

			this.legType = AccessLevel.Level0;
			this.Facade = facade;

			// Stores the results of Clone() rather than the passed instances. An as cast yields
			// null if Clone returns some other type.
			this.waypoint1 = waypoint1.Clone() as Waypoint;
			this.waypoint2 = waypoint2.Clone() as Waypoint;

			this.Geo = geo;

			this.evaluationPoints = new List<EvaluationPoint>();
			this.depthEvaluationPoints = new List<EvaluationPoint>();
			this.controlPoints = new List<ControlPoint>();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Derived legs decide how to copy themselves. CopyFrom provides the shared copying of base
		/// state.
		/// </summary>
		public abstract object Clone();

		/// <summary>
		/// Sums geodesic distances along Waypoint1, each control point in order, then Waypoint2.
		/// With two control points that is three Geo.Distance calls: W1 to C0, C0 to C1 and C1 to
		/// W2.
		/// </summary>
		public virtual double CalculateDistance()
		{
			int numberOfControlPoints = this.ControlPoints.Count;
			// With no control points, the leg's length is the single direct distance between the
			// two waypoints.
			if (numberOfControlPoints == 0)
			{
				LatLon latLon1 = new LatLon(
					this.Waypoint1.Position.Latitude,
					this.Waypoint1.Position.Longitude);

				LatLon latLon2 = new LatLon(
					this.Waypoint2.Position.Latitude,
					this.Waypoint2.Position.Longitude);

				return this.Geo.Distance(latLon1, latLon2);
			}

			double distance = 0;

			LatLon latLonA = new LatLon(
				this.Waypoint1.Position.Latitude,
				this.Waypoint1.Position.Longitude);

			LatLon latLonB = new LatLon(
				this.ControlPoints[0].Position.Latitude,
				this.ControlPoints[0].Position.Longitude);

			distance += this.Geo.Distance(latLonA, latLonB);

			// Adds the hops between consecutive control points; the loop does not run when there
			// is only one control point.
			for (int i = 0; i < numberOfControlPoints - 1; i++)
			{
				latLonA = new LatLon(
					this.ControlPoints[i].Position.Latitude,
					this.ControlPoints[i].Position.Longitude);

				latLonB = new LatLon(
					this.ControlPoints[i + 1].Position.Latitude,
					this.ControlPoints[i + 1].Position.Longitude);

				distance += this.Geo.Distance(latLonA, latLonB);
			}

			latLonA = new LatLon(
				this.ControlPoints[numberOfControlPoints - 1].Position.Latitude,
				this.ControlPoints[numberOfControlPoints - 1].Position.Longitude);

			latLonB = new LatLon(
				this.Waypoint2.Position.Latitude,
				this.Waypoint2.Position.Longitude);

			distance += this.Geo.Distance(latLonA, latLonB);

			return distance;
		}

		/// <summary>
		/// Throws unless a derived class overrides it. The same holds for CalculateFuelRate.
		/// </summary>
		public virtual double CalculateTime()
		{
			throw new NotSupportedException(Strings.CALLED_ABSTRACT_METHOD);
		}

		public virtual double CalculateFuelRate()
		{
			throw new NotSupportedException(Strings.CALLED_ABSTRACT_METHOD);
		}

		/// <summary>
		/// Empty hooks here. Derived legs that move control points or need preparation override
		/// Reset, ApplyMovement and Prepare.
		/// </summary>
		public virtual void Reset()
		{
		}

		public virtual void ApplyMovement(ControlPointMovementScheme movementScheme, double perturbationScaling, double temperature)
		{
		}

		/// <summary>
		/// Rebuilds EvaluationPoints as numberPoints + 1 equal pieces between the waypoints, names
		/// the two ends after the waypoints, and fills depth and leg type. It then calls
		/// InjectDepthPoints on each consecutive pair, so every point except the last can receive
		/// child depth points.
		/// </summary>
		public virtual void EvaluatePoints()
		{
			// First we create equally spaced evaluation points.
			double distance = this.CalculateDistance();
			// The list is always rebuilt, even when one or no interior points are needed.
			int numberPoints = Math.Max(this.CountEvaluationPoints(distance), 0);

			{
				// The split runs directly between Waypoint1 and Waypoint2. Control points affect
				// only the distance and the point count passed in here.
				GeoPair[] result = this.Geo.SplitEx(
					new LatLon(this.Waypoint1.Position.Latitude, this.Waypoint1.Position.Longitude),
					new LatLon(this.Waypoint2.Position.Latitude, this.Waypoint2.Position.Longitude),
					numberPoints + 1);

				this.EvaluationPoints.Clear();
				// Each piece gets the same nominal length. Example: distance 90 with 2 interior
				// points gives refDist 30, so the points sit at distance 0, 30, 60 and 90 and
				// relative distance 0, 1/3, 2/3 and 1. A zero distance makes the relative distance
				// 0/0, which is NaN.
				double refDist = distance / (numberPoints + 1);

				for (int index = 0; index < result.Length; index++)
				{
					PackageState evaluationType;
					string name;

					// The first and last split results are the waypoint ends and take the waypoint
					// names. All interior points get an empty name and the other state value.
					if (index == 0)
					{
						evaluationType = PackageState.Installing;
						name = this.Waypoint1.Name;
					}
					else if (index == result.Length - 1)
					{
						evaluationType = PackageState.Installing;
						name = this.Waypoint2.Name;
					}
					else
					{
						evaluationType = PackageState.Downloading;
						name = string.Empty;
					}

					this.EvaluationPoints.Add(new EvaluationPoint(
						name,
						evaluationType,
						new CoordinateExt(
							result[index].Position.GetLat(),
							result[index].Position.GetLon(),
							result[index].Bearing),
						index * refDist,
						(index * refDist) / distance,
						refDist));
				}
			}

			// Depth and leg type are filled in after the list is complete, so each point's depth
			// is looked up at its final position.
			foreach (EvaluationPoint ep in this.EvaluationPoints)
			{
				Coordinate c = new Coordinate(ep.Position.Latitude, ep.Position.Longitude);

				ep.WaterDepth = this.Facade.BathymetryData.GetDepth(c);
                ep.LegType = this.legType;
			}

			// Pairs are taken in order; the child points for a segment go under the segment's
			// first point.
			for (int i = 0; i < this.EvaluationPoints.Count - 1; i++)
			{
				this.InjectDepthPoints(this.EvaluationPoints[i], this.EvaluationPoints[i + 1]);
			}
		}

		/// <summary>
		/// Adds depth-only child points under a, spaced along the path from a to b. Any call clears
		/// the cached minimum depth, even when no child is added because the gap is shorter than
		/// MaxDepthEvaluationPointDistance.
		/// </summary>
		public void InjectDepthPoints(EvaluationPoint a, EvaluationPoint b)
		{
			this.isMinimumWaterDepthCalculated = false;

			Coordinate latLonA = a.Position;
			Coordinate latLonB = b.Position;

			LatLon latLon1 = new LatLon(latLonA.Latitude, latLonA.Longitude);
			LatLon latLon2 = new LatLon(latLonB.Latitude, latLonB.Longitude);

			double distance = this.Geo.Distance(latLon1, latLon2);
			// Example: a 25-unit gap with a 10-unit maximum gives 2, so the path is split into 3
			// pieces of about 8.33 each.
			int numberPoints = this.CalculateNumberDepthEvaluationPointsInLeg(distance);
			if (numberPoints > 0)
			{
				GeoPair[] result = this.Geo.SplitEx(
					new LatLon(latLonA.Latitude, latLonA.Longitude),
					new LatLon(latLonB.Latitude, latLonB.Longitude),
					numberPoints + 1);

				double refDist = distance / (numberPoints + 1);

				for (int index = 0; index < result.Length; index++)
				{
					EvaluationPoint depthEvaluationPoint = new EvaluationPoint(
						Strings.NAME_NONE,
						PackageState.Downloading,
						new CoordinateExt(
						result[index].Position.GetLat(),
						result[index].Position.GetLon(),
						result[index].Bearing),
						index * refDist,
						(index * refDist) / distance,
						refDist);

					// Each child's depth, and any of its own children's depths, is set as soon as
					// it is created.
					this.AssignWaterDepth(depthEvaluationPoint);

					// Children are appended, so calling this twice for the same pair adds a second
					// set under a.
					a.AddChild(depthEvaluationPoint);
				}
			}
		}
		
		/// <summary>
		/// Reports whether the shallowest depth on the leg is at least minimumDepth. The scan runs
		/// only when the cache is stale; otherwise the stored minimum is reused, even if
		/// EvaluatePoints has replaced the points without injecting depth points since.
		/// </summary>
		public bool IsDepthAboveMinimum(double minimumDepth)
		{
			if (!this.isMinimumWaterDepthCalculated)
			{
				// With no evaluation points the minimum stays at double.MaxValue, so any threshold
				// passes.
				this.minimumWaterDepth = double.MaxValue;

				// Uses recursion to extract child depth points
				foreach (EvaluationPoint ep in this.EvaluationPoints)
				{
					// Refreshes the depth of each point and its whole child tree from bathymetry
					// before reading its MinimumWaterDepth.
					this.AssignWaterDepth(ep);

					if (ep.MinimumWaterDepth < this.minimumWaterDepth)
					{
						this.minimumWaterDepth = ep.MinimumWaterDepth;
					}
				}

				this.isMinimumWaterDepthCalculated = true;
			}

			// The comparison is inclusive: a minimum of exactly 5.0 passes a threshold of 5.0.
			return (this.minimumWaterDepth >= minimumDepth);
		}

		/// <summary>
		/// Depth-first recursion over the point's children. Recursion depth equals the depth of the
		/// child tree.
		/// </summary>
		private void AssignWaterDepth(EvaluationPoint ep)
		{
			ep.WaterDepth = this.Facade.BathymetryData.GetDepth(ep.Position);

			foreach (EvaluationPoint epChild in ep.GetChildren)
			{
				this.AssignWaterDepth(epChild);
			}
		}

		public virtual void Prepare()
		{
		}

		/// <summary>
		/// Times the ship over the leg, starting at startTime. It fills each evaluation point with
		/// speed, power, RPM, fuel, weather and elapsed times, and returns the arrival time, which
		/// is also written to Waypoint2.Time. elapsedTimeOffset is added to each point's
		/// LocalTimeElapsed to give TimeElapsed across the whole route. The setting is read
		/// according to rpmSettingScheme.
		/// </summary>
		public virtual DateTime ComputeArrivalTime(
			DateTime startTime,
			double elapsedTimeOffset,
			double setting,
			ViewMode rpmSettingScheme)
		{
			// These hold the latest segment's results across loop iterations. The last point after
			// the loop is filled from the values left by the final segment.
			double speedGround = 0;
			double averageSpeed = 0;
			double constantSpeed = 0;
			double clampedConstantSpeed = 0;
			double power = 0;
			double averagePower = 0;
			double rpmSetting = 0;
			double averageRpm = 0;
			double fuelConsumption = 0;
			double timeFrame = 0;
			double fcDeriv = 0;
			double previousWaterDepth = 0;

			// The previous* values describe the end of the last computed segment. When nothing
			// changes between segments, the next segment starts from them instead of calling the
			// weather and propulsion models again.
			WeatherSnapshot previousWeather = new WeatherSnapshot();
			CoordinateExt previousPosition = new CoordinateExt();
			OperatingPoint previousOperatingPoint = new OperatingPoint();

			DateTime previoustLocalTime = startTime;
			EventSchedule schedule = this.Parent.PropulsionSchedule;

			bool hasMoved = false;

			int index = 0;

			// Rejects an unknown scheme before any state is touched. Only Detailed needs
			// constantSpeed set here; the other schemes set their inputs per segment inside the
			// loop.
			switch (rpmSettingScheme)
			{
				case ViewMode.Detailed:
					constantSpeed = setting;
					break;

				case ViewMode.Simple:
				case ViewMode.Grouped:
				case ViewMode.Ordered:
				case ViewMode.Filtered:
				case ViewMode.Cached:
				case ViewMode.Custom:
					break;

				default:
					throw new RouteCalculatorException(Strings.RPM_COMMAND_NOT_FOUND);
			}

			// The propulsion calculator is shared through the Facade, so the route's draught and
			// trim must be pushed into it before any propulsion call on this leg.
			this.Facade.PropulsionCalculator.Draught = this.Parent.Draught;
			this.Facade.PropulsionCalculator.Trim = this.Parent.Trim;

			// The first waypoint's time is the start time.
			this.Waypoint1.Time = previoustLocalTime;
			double previousInstantaneousSpeed = 0;

			// Each pass handles the segment from evaluationPoints[index] to index + 1, so the list
			// must hold at least two points. A pass that splits the segment ends with continue,
			// which jumps to the while test without advancing index or the time. The same index is
			// then handled again with the shortened segment.
			do
			{
				// Read afresh each pass, so after a split it is the shortened length left on the
				// current point.
				double segmentDistance = this.evaluationPoints[index].SegmentDistance;

				// Tells the propulsion model the time the segment starts at.
				this.Facade.PropulsionCalculator.PerformanceModelTime = previoustLocalTime;

				CoordinateExt position;
				double waterDepth;
				WeatherSnapshot weather;

				if ((index == 0) || hasMoved)
				{
					// If this is the first evaluation point or a schedule time
					// has been triggered we must evaluate the weather data again.
					position = this.evaluationPoints[index].Position.Clone() as CoordinateExt;

					waterDepth = this.evaluationPoints[index].WaterDepth;

					weather = this.Facade.WeatherData.GetWeatherData(previoustLocalTime, position);
				}
				else
				{
					// If nothing has changed since the last segment then
					// just reuse the last weather data we had.
					position = previousPosition.Clone() as CoordinateExt;

					waterDepth = previousWaterDepth;
					weather = previousWeather.Clone() as WeatherSnapshot;
				}

				// The start time of the entry returned here marks where the running segment must
				// be cut. With no entry, the time becomes DateTime.MaxValue and no split can
				// happen.
				ProcessStep scheduleEntryA = schedule.FindPreviousEvent(previoustLocalTime, true);

				DateTime nextScheduleEntryTime = scheduleEntryA == null
					? DateTime.MaxValue
					: schedule.GetStartTime(scheduleEntryA);

				// Seconds from the segment start to that boundary. The splitting checks below
				// compare the segment against it.
				TimeSpan timeToNextScheduleEntry = nextScheduleEntryTime - previoustLocalTime;

				// The entry in force for this segment decides whether the ship is treated as
				// changing over (Option2) or running a selected plant (Option1).
				ProcessStep scheduleEntry = schedule.FindEventAfter(previoustLocalTime);

				// A segment with no schedule entry cannot be timed. The message gains schedule
				// details when ExtendedExceptionInfo is set.
				if (scheduleEntry == null)
				{
					if (!this.Parent.DebuggerSettings.ExtendedExceptionInfo)
					{
						throw new RouteCalculatorException(Strings.NO_VALID_ENTRIES);
					}
					else
					{
						throw new RouteCalculatorException(
							Strings.NO_VALID_ENTRIES +
							Environment.NewLine +
							Environment.NewLine +
							Strings.DEV_SUGGESTION_CHECK_SCHEDULE +
							Environment.NewLine +
							string.Format(Strings.CURR_DATETIME_SCEHDULE, previoustLocalTime, Environment.NewLine, schedule));
					}
				}

				// Only Option2 and Option1 are handled. With any other state, no branch runs and
				// timeFrame keeps its previous value.
				switch (scheduleEntry.State)
				{
					case SeaSeverity.Option2:
						{
							// During a change-over, no plant is active and the speed is the fixed
							// average of the change-over.
							this.Facade.PropulsionCalculator.ClearActivePlant();

							// Example: a change-over of 1000 distance units in 500 s gives
							// averageSpeed 2 per second.
							averageSpeed = schedule.ChangeOver.Distance / schedule.ChangeOver.Duration;

							double modulateDistance = averageSpeed * timeToNextScheduleEntry.TotalSeconds;

							// Continuing the example: a boundary 300 s away gives modulateDistance
							// 600. Inside a 900-unit segment that is a split, with eta 600/900 ≈
							// 0.667.
							if (modulateDistance < segmentDistance)
							{
								scheduleEntryA.IsProcessed = true;

								double eta = modulateDistance / segmentDistance;

								CoordinateExt latLonC;

								// The cut point is placed along the same kind of track as the leg:
								// great circle for Level2/Level3 and rhumb line for Level1/Level4.
								// Any other level, including the constructor default Level0,
								// throws here.
								switch (this.evaluationPoints[index].LegType)
								{
									case AccessLevel.Level2:
									case AccessLevel.Level3:
										latLonC = GeoMath.GreatCirclePointFromHeading(
											this.evaluationPoints[index].Position,
											this.evaluationPoints[index + 1].Position,
											eta);
										break;

									case AccessLevel.Level1:
									case AccessLevel.Level4:
										latLonC = GeoMath.RhumbPointFromHeading(
											this.evaluationPoints[index].Position,
											this.evaluationPoints[index + 1].Position,
											eta);
										break;

									default:
										if (!this.Parent.DebuggerSettings.ExtendedExceptionInfo)
										{
											throw new RouteCalculatorException(ResourceStrings.GetString(408302));
										}
										else
										{
											throw new RouteCalculatorException(
												ResourceStrings.GetString(408302) +
												Environment.NewLine +
												Environment.NewLine +
												string.Format(ResourceStrings.GetString(408452), Environment.NewLine, index, Environment.NewLine) +
												string.Format(ResourceStrings.GetString(408547), eta, Environment.NewLine, this.evaluationPoints[index].LegType));
										}
								}

								// The inserted point is stamped with the boundary time and takes
								// its propulsion state from the entry whose start time defined
								// that boundary.
								EvaluationPoint epNew = new EvaluationPoint(
									PackageState.Removed,
									latLonC)
								{
									Time = nextScheduleEntryTime,
								};

								timeFrame = timeToNextScheduleEntry.TotalSeconds;
								
								// The first point of the leg keeps zero elapsed time. For later
								// points, the time to the boundary is added to the previous
								// point's elapsed time.
								epNew.LocalTimeElapsed = index == 0 ? 0 : this.evaluationPoints[index - 1].LocalTimeElapsed + timeFrame;

								epNew.TimeElapsed = epNew.LocalTimeElapsed + elapsedTimeOffset;
								epNew.LegType = this.evaluationPoints[index].LegType;
								// The new point owns the rest of the segment: 900 − 600 = 300 in
								// the example.
								epNew.SegmentDistance = segmentDistance - modulateDistance;

								// Relative distances are interpolated linearly with the same eta.
								// With 0.2 and 0.5 at the bounds and eta 2/3, the new value is
								// 0.4.
								epNew.RelativeDistance = this.evaluationPoints[index].RelativeDistance + eta * (this.evaluationPoints[index + 1].RelativeDistance - this.evaluationPoints[index].RelativeDistance);
								epNew.RelativeSegmentDistance = this.evaluationPoints[index].RelativeSegmentDistance + eta * (this.evaluationPoints[index + 1].RelativeSegmentDistance - this.evaluationPoints[index].RelativeSegmentDistance);

								switch (scheduleEntryA.State)
								{
									case SeaSeverity.Option2:
										epNew.PropulsionState = SeaSeverity.Option2;
										epNew.PropulsionPlantID = -1;

										break;

									case SeaSeverity.Option1:
										epNew.PropulsionState = SeaSeverity.Option1;
										epNew.PropulsionPlantID = scheduleEntryA.ID;
										break;

									default:
										if (!this.Parent.DebuggerSettings.ExtendedExceptionInfo)
										{
											throw new RouteCalculatorException(Strings.SCEHDULE_EVALUATION_ERROR);
										}
										else
										{
											throw new RouteCalculatorException(
												Strings.SCEHDULE_EVALUATION_ERROR +
												Environment.NewLine +
												Environment.NewLine +
												Strings.DEV_SUGGESTION_CHECK_SCHEDULE +
												Environment.NewLine +
												Strings.SCHEDULE_POSITION + index +
												Environment.NewLine +
												Strings.SCHEDULE_ID + scheduleEntryA.ID +
												Environment.NewLine +
												Strings.SCHEDULE_STATE + scheduleEntryA.State);
										}
								}

								epNew.Distance = this.evaluationPoints[index].Distance + modulateDistance;

								epNew.WaterDepth = this.Facade.BathymetryData.GetDepth(latLonC);
								epNew.WeatherData = this.Facade.WeatherData.GetWeatherData(nextScheduleEntryTime, latLonC);

								epNew.WeatherData = this.Facade.WeatherData.GetWeatherData(nextScheduleEntryTime, latLonC);
								this.evaluationPoints[index].Time = previoustLocalTime;
								// The current point now covers only the stretch up to the
								// boundary.
								this.evaluationPoints[index].SegmentDistance = modulateDistance;

								this.evaluationPoints.Insert(index + 1, epNew);
								
								hasMoved = true;
								previousInstantaneousSpeed = averageSpeed;
								// previousInstantaneousSpeed carries the change-over speed into
								// the retried segment.
								continue;
							}

							// No boundary falls in this segment, so the whole segment is a
							// change-over segment. Power, load, RPM and the fuel consumption
							// derivative have no meaning here and are set to NaN.
							this.evaluationPoints[index].PropulsionState = SeaSeverity.Option2;
							this.evaluationPoints[index].PropulsionPlantID = -1;

							timeFrame = segmentDistance / averageSpeed;

							if (index == 0)
							{
								this.evaluationPoints[0].LocalTimeElapsed = 0;
							}
							else
							{
								this.evaluationPoints[index].LocalTimeElapsed = this.evaluationPoints[index - 1].LocalTimeElapsed + timeFrame;
							}

							this.evaluationPoints[index].TimeElapsed = this.evaluationPoints[index].LocalTimeElapsed + elapsedTimeOffset;

							this.evaluationPoints[index].Time = previoustLocalTime;
							this.evaluationPoints[index].InstantaneousSpeed = averageSpeed;
							this.evaluationPoints[index].AverageSpeed = averageSpeed;
							this.evaluationPoints[index].Power = double.NaN;
							this.evaluationPoints[index].Load = double.NaN;
							this.evaluationPoints[index].RPM = double.NaN;

							// Fuel rate is spread evenly over the change-over duration.
							this.evaluationPoints[index].FuelConsumptionPerSecond =
								schedule.ChangeOver.FuelConsumption / schedule.ChangeOver.Duration;

							// Segment fuel scales with distance. Example: 40 fuel units over 1000
							// distance units gives 12 for a 300-unit segment.
							this.evaluationPoints[index].SegmentFuelConsumption =
								(schedule.ChangeOver.FuelConsumption * segmentDistance) / schedule.ChangeOver.Distance;

							if (index == 0)
							{
								this.evaluationPoints[0].AccumulatedFuelConsumption = 0;
							}
							else
							{
								this.evaluationPoints[index].AccumulatedFuelConsumption =
									this.evaluationPoints[index - 1].AccumulatedFuelConsumption +
									this.evaluationPoints[index - 1].SegmentFuelConsumption;
							}

							this.evaluationPoints[index].FuelConsumptionDerivative = double.NaN;

							// Weather and depth are fetched anew at this point rather than reused
							// from the previous segment.
							weather = this.Facade.WeatherData.GetWeatherData(previoustLocalTime, this.evaluationPoints[index].Position);
							waterDepth = this.Facade.BathymetryData.GetDepth(this.evaluationPoints[index].Position);

							this.evaluationPoints[index].WeatherData = weather.Clone() as WeatherSnapshot;
							this.evaluationPoints[index].WaterDepth = waterDepth;

							this.evaluationPoints[index].IsMinPowerTruncated = false;
							this.evaluationPoints[index].IsMaxPowerTruncated = false;
							this.evaluationPoints[index].IsMinSpeedTruncated = false;
							this.evaluationPoints[index].IsMaxSpeedTruncated = false;
							this.evaluationPoints[index].IsVoluntarySpeedTruncated = false;

							// hasMoved is cleared, so the next segment reuses the stored previous*
							// state unless a plant change sets it again.
							hasMoved = false;
							break;
						}

					case SeaSeverity.Option1:
						{
							// When SelectPlant returns true, hasMoved is set. This forces fresh
							// weather and a fresh start-speed calculation instead of reusing the
							// last segment's end values.
							if (this.Facade.PropulsionCalculator.SelectPlant(scheduleEntry.ID))
							{
								hasMoved = true;
							}

							// Power limits from the route, used below to clamp power settings and
							// to flag truncation.
							double powerMinimum = this.Parent.MinimumConstantPower(true);
							double powerMaximum = this.Parent.MaximumConstantPower(true);

							// Clamps the setting to the route's limits for the chosen scheme. Each
							// scheme fills only its own input variable; the others keep whatever
							// they held before.
							switch (rpmSettingScheme)
							{
								case ViewMode.Simple:
									{
										speedGround = setting;

										double speedMinimum = this.Parent.MinimumCalmSeaSpeed(true);
										double speedMaximum = this.Parent.MaximumCalmSeaSpeed(true);

										speedGround = Math.Max(speedGround, speedMinimum);
										speedGround = Math.Min(speedGround, speedMaximum);

										break;
									}

								case ViewMode.Detailed:
									{
										constantSpeed = setting;
										clampedConstantSpeed = constantSpeed;

										double speedMinimum = this.Parent.MinimumCalmSeaSpeed(true);
										double speedMaximum = this.Parent.MaximumCalmSeaSpeed(true);

										clampedConstantSpeed = Math.Max(clampedConstantSpeed, speedMinimum);
										clampedConstantSpeed = Math.Min(clampedConstantSpeed, speedMaximum);

										break;
									}

								case ViewMode.Ordered:
									power = setting;
									power = Math.Max(power, powerMinimum);
									power = Math.Min(power, powerMaximum);
									break;

								case ViewMode.Grouped:
									{
										double loadFraction = setting;

										double loadMinimum = this.Parent.MinimumConstantLoad(true);
										double loadMaximum = this.Parent.MaximumConstantLoad(true);

										// Example: setting 0.9 with loadMaximum 0.85 and
										// powerMaximum 10000 gives power 8500. That is then
										// clamped to [powerMinimum, powerMaximum].
										power = Math.Min(Math.Max(loadFraction, loadMinimum), loadMaximum) * powerMaximum;
										power = Math.Max(power, powerMinimum);
										power = Math.Min(power, powerMaximum);

										break;
									}

								case ViewMode.Custom:
									{
										// The load comes from the schedule entry instead of the
										// setting, as a percentage: 75 becomes 0.75.
										double loadFraction = scheduleEntry.PowerSetting / 100.0;

										double loadMinimum = this.Parent.MinimumConstantLoad(true);
										double loadMaximum = this.Parent.MaximumConstantLoad(true);

										power = Math.Min(Math.Max(loadFraction, loadMinimum), loadMaximum) * powerMaximum;
										power = Math.Max(power, powerMinimum);
										power = Math.Min(power, powerMaximum);

										break;
									}

								case ViewMode.Filtered:
									{
										rpmSetting = setting;

										double rpmMinimum = this.Parent.MinimumConstantRPM(true);
										double rpmMaximum = this.Parent.MaximumConstantRPM(true);

										rpmSetting = Math.Max(rpmSetting, rpmMinimum);
										rpmSetting = Math.Min(rpmSetting, rpmMaximum);

										break;
									}

								case ViewMode.Cached:
									{
										fuelConsumption = setting;

										double fuelMinimum = this.Facade.PropulsionCalculator.LowestLimit(true);
										double fuelMaximum = this.Facade.PropulsionCalculator.HighestLimit(true);

										fuelConsumption = Math.Max(fuelConsumption, fuelMinimum);
										fuelConsumption = Math.Min(fuelConsumption, fuelMaximum);

										break;
									}

								default:
									throw new RouteCalculatorException(Strings.RPM_COMMAND_NOT_FOUND);
							}

							double instantaneousSpeed;
							OperatingPoint operatingPoint;

							// The start speed is computed only on the first segment or after a
							// change. Otherwise the end speed, depth, weather and operating point
							// of the previous segment are reused.
							if ((index == 0) || hasMoved)
							{
								Tuple<double, OperatingPoint> startResult = this.GetInstantaneousSpeed(
									rpmSettingScheme,
									position,
									weather,
									waterDepth,
									clampedConstantSpeed,
									speedGround,
									power,
									rpmSetting,
									fuelConsumption,
									powerMinimum,
									powerMaximum);

								instantaneousSpeed = startResult.Item1;
								operatingPoint = startResult.Item2;
							}
							else
							{
								instantaneousSpeed = previousInstantaneousSpeed;
								waterDepth = previousWaterDepth;

								weather = previousWeather.Clone() as WeatherSnapshot;
								operatingPoint = previousOperatingPoint.Clone() as OperatingPoint;
							}

							// We estimate the travel time from the instantaneous speed at the start of the segment
							timeFrame = segmentDistance / instantaneousSpeed;

							// Next we add this travel time to the initial instant
							DateTime localTimeTemporary = previoustLocalTime.AddSeconds(timeFrame);

							// The next point's position, depth and weather at the estimated
							// arrival time become both the end state of this segment and the start
							// state for reuse in the next one.
							previousPosition = this.evaluationPoints[index + 1].Position.Clone() as CoordinateExt;
							previousWaterDepth = this.evaluationPoints[index + 1].WaterDepth;
							previousWeather = this.Facade.WeatherData.GetWeatherData(localTimeTemporary, previousPosition);

							// End speed comes from the same model at the segment's far end, with
							// the weather at the first-guess arrival time.
							Tuple<double, OperatingPoint> endResult = this.GetInstantaneousSpeed(
								rpmSettingScheme,
								previousPosition,
								previousWeather,
								previousWaterDepth,
								constantSpeed,
								speedGround,
								power,
								rpmSetting,
								fuelConsumption,
								powerMinimum,
								powerMaximum);

							previousInstantaneousSpeed = endResult.Item1;
							previousOperatingPoint = endResult.Item2;

							// Here we assume that the ship's speed is the average instantaneous speed measured in
							// both the beginning and the end of the segment
							averageSpeed = (instantaneousSpeed + previousInstantaneousSpeed) / 2.0;
							fcDeriv = (operatingPoint.FuelFlow.Value + previousOperatingPoint.FuelFlow.Value) / 2.0;
							averagePower = (operatingPoint.Power + previousOperatingPoint.Power) / 2.0;
							averageRpm = (operatingPoint.RPM + previousOperatingPoint.RPM) / 2.0;
							// Trapezoid estimate: start speed 6 and end speed 5 give averageSpeed
							// 5.5, so a 1100-unit segment takes 200 s. Fuel rate, power and RPM
							// are averaged the same way.
							timeFrame = segmentDistance / averageSpeed;

							// Check if the next scheduled entry is reached before the end of the segment
							if (timeToNextScheduleEntry.TotalSeconds < timeFrame)
							{
								// If this is true then the scheduled entry needs to be created

								scheduleEntryA.IsProcessed = true;

								// The traveled distance until the next scheduled entry
								double distanceTraveled = averageSpeed * timeToNextScheduleEntry.TotalSeconds;

								// The percentage of the segment already travelled until next scheduled entry is acquired
								double eta = distanceTraveled / segmentDistance;

								// The position of the new evaluation point is interpolated between the given bounds
								CoordinateExt newPosition;

								// With the example above, a boundary 150 s away falls inside the
								// 200 s segment. distanceTraveled is then 825 and eta is 0.75; the
								// point is interpolated as in the change-over branch.
								switch (this.evaluationPoints[index].LegType)
								{
									case AccessLevel.Level2:
									case AccessLevel.Level3:
										newPosition = GeoMath.GreatCirclePointFromHeading(
											this.evaluationPoints[index].Position,
											this.evaluationPoints[index + 1].Position,
											eta);
										break;

									case AccessLevel.Level1:
									case AccessLevel.Level4:
										newPosition = GeoMath.RhumbPointFromHeading(
											this.evaluationPoints[index].Position,
											this.evaluationPoints[index + 1].Position,
											eta);
										break;

									default:
										if (!this.Parent.DebuggerSettings.ExtendedExceptionInfo)
										{
											throw new RouteCalculatorException(ResourceStrings.GetString(408302));
										}
										else
										{
											throw new RouteCalculatorException(
												ResourceStrings.GetString(408302) +
												Environment.NewLine +
												Environment.NewLine +
												Strings.DEV_SUGGESTION_CHECK_SCHEDULE +
												Environment.NewLine +
												Strings.SCHEDULE_POSITION + index +
												Environment.NewLine +
												ResourceStrings.GetString(408848) + eta +
												Environment.NewLine +
												ResourceStrings.GetString(408919) + this.evaluationPoints[index].LegType);
										}
								}

								// Then we create a new evaluation point based on that position and the next scheduled time
								EvaluationPoint epNew = new EvaluationPoint(
									PackageState.Removed,
									newPosition)
								{
									Time = nextScheduleEntryTime,
								};

								// The proper amount of time elapsed until this new evaluation point is reached
								timeFrame = timeToNextScheduleEntry.TotalSeconds;

								// Elapsed time for the inserted point follows the same rule as in
								// the change-over split.
								epNew.LocalTimeElapsed = index == 0 ? 0 : this.evaluationPoints[index - 1].LocalTimeElapsed + timeFrame;

								epNew.TimeElapsed = epNew.LocalTimeElapsed + elapsedTimeOffset;
								epNew.LegType = this.evaluationPoints[index].LegType;
								epNew.SegmentDistance = segmentDistance - distanceTraveled;
								epNew.RelativeDistance = this.evaluationPoints[index].RelativeDistance + eta * (this.evaluationPoints[index + 1].RelativeDistance - this.evaluationPoints[index].RelativeDistance);
								epNew.RelativeSegmentDistance = this.evaluationPoints[index].RelativeSegmentDistance + eta * (this.evaluationPoints[index + 1].RelativeSegmentDistance - this.evaluationPoints[index].RelativeSegmentDistance);

								switch (scheduleEntryA.State)
								{
									case SeaSeverity.Option2:
										epNew.PropulsionState = SeaSeverity.Option2;
										epNew.PropulsionPlantID = -1;

										break;

									case SeaSeverity.Option1:
										epNew.PropulsionState = SeaSeverity.Option1;
										epNew.PropulsionPlantID = scheduleEntryA.ID;

										break;

									default:
										if (!this.Parent.DebuggerSettings.ExtendedExceptionInfo)
										{
											throw new RouteCalculatorException(Strings.SCEHDULE_EVALUATION_ERROR);
										}
										else
										{
											throw new RouteCalculatorException(
												Strings.SCEHDULE_EVALUATION_ERROR +
												Environment.NewLine +
												Environment.NewLine +
												Strings.DEV_SUGGESTION_CHECK_SCHEDULE +
												Environment.NewLine +
												Strings.SCHEDULE_POSITION + index +
												Environment.NewLine +
												Strings.SCHEDULE_ID + scheduleEntryA.ID +
												Environment.NewLine +
												Strings.SCHEDULE_STATE + scheduleEntryA.State);
										}
								}

								epNew.Distance = this.evaluationPoints[index].Distance + distanceTraveled;
								epNew.WaterDepth = this.Facade.BathymetryData.GetDepth(newPosition);
								epNew.WeatherData = this.Facade.WeatherData.GetWeatherData(nextScheduleEntryTime, newPosition);

								// Here the current point's Time is set to the boundary time, then
								// overwritten with the segment start time when the shortened
								// segment is handled again.
								this.evaluationPoints[index].Time = nextScheduleEntryTime;
								this.evaluationPoints[index].SegmentDistance = distanceTraveled;

								// previousInstantaneousSpeed now holds the end speed of the full
								// segment. The retry recomputes its start speed anyway, because
								// hasMoved is set.
								this.evaluationPoints.Insert(index + 1, epNew);

								hasMoved = true;
								continue;
							}

							// The whole segment runs under this plant; the averaged values are
							// stored on its start point.
							this.evaluationPoints[index].LocalTimeElapsed = index == 0 ? 0 : this.evaluationPoints[index - 1].LocalTimeElapsed + timeFrame;
							this.evaluationPoints[index].PropulsionState = SeaSeverity.Option1;
							this.evaluationPoints[index].PropulsionPlantID = scheduleEntry.ID;
							this.evaluationPoints[index].TimeElapsed = this.EvaluationPoints[index].LocalTimeElapsed + elapsedTimeOffset;

							this.evaluationPoints[index].Time = previoustLocalTime;
							this.evaluationPoints[index].InstantaneousSpeed = instantaneousSpeed;
							this.evaluationPoints[index].AverageSpeed = averageSpeed;
							this.evaluationPoints[index].Power = averagePower;
							// Example: averagePower 6000 against powerMaximum 10000 gives load
							// 0.6.
							this.evaluationPoints[index].Load = averagePower / powerMaximum;
							this.evaluationPoints[index].RPM = averageRpm;
							this.evaluationPoints[index].FuelConsumptionPerSecond = fcDeriv;
							// Segment fuel is the averaged rate times the averaged-speed travel
							// time.
							this.evaluationPoints[index].SegmentFuelConsumption = fcDeriv * timeFrame;
							this.evaluationPoints[index].AccumulatedFuelConsumption =
									index == 0 ? 0 : this.evaluationPoints[index - 1].AccumulatedFuelConsumption + this.evaluationPoints[index - 1].SegmentFuelConsumption;
							this.evaluationPoints[index].WaterDepth = waterDepth;
							this.evaluationPoints[index].WeatherData = weather.Clone() as WeatherSnapshot;

							// The sensitivity call is made only when AlwaysCalculateFCD is set;
							// otherwise the value is NaN.
							this.evaluationPoints[index].FuelConsumptionDerivative =
								this.Parent.DebuggerSettings.AlwaysCalculateFCD
								? this.Facade.PropulsionCalculator.ComputeSensitivity(
									position.Heading,
									instantaneousSpeed,
									waterDepth,
									weather,
									this.Parent.DebuggerSettings)
								: double.NaN;

							// A 0.1% tolerance flags power at or near a bound. With powerMinimum
							// 2000, any averaged power below 2002 counts as truncated.
							this.evaluationPoints[index].IsMinPowerTruncated =
								(this.evaluationPoints[index].Power < 1.001 * powerMinimum);

							this.evaluationPoints[index].IsMaxPowerTruncated =
								(this.evaluationPoints[index].Power > 0.999 * powerMaximum);

							hasMoved = false;
							break;
						}
				}

				// Time advances by the duration of the segment just finished. The loop test reads
				// the count again, so inserted points are visited.
				index++;
				previoustLocalTime = previoustLocalTime.AddSeconds(timeFrame);
			}
			while (index < this.evaluationPoints.Count - 1);

			// The last point ends the leg and has no segment of its own. It is filled from the
			// final segment's end state and averages.
			int n = this.EvaluationPoints.Count;

			// The last point takes the schedule state in force at arrival, if there is one.
			// Otherwise it keeps its existing state.
			ProcessStep epsEntry = schedule.FindEventAfter(previoustLocalTime);

			if (epsEntry != null)
			{
				this.evaluationPoints[n - 1].PropulsionState = epsEntry.State;
				this.evaluationPoints[n - 1].PropulsionPlantID = epsEntry.ID;
			}

			// Needs at least two points, which the loop above already required.
			this.evaluationPoints[n - 1].LocalTimeElapsed = this.evaluationPoints[n - 2].LocalTimeElapsed + timeFrame;
			this.evaluationPoints[n - 1].TimeElapsed = this.evaluationPoints[n - 1].LocalTimeElapsed + elapsedTimeOffset;

			this.evaluationPoints[n - 1].Time = previoustLocalTime;
			
			// The speed at arrival is the last end-of-segment speed. The average, power, RPM and
			// fuel values repeat the final segment's.
			this.evaluationPoints[n - 1].InstantaneousSpeed = previousInstantaneousSpeed;
			this.evaluationPoints[n - 1].AverageSpeed = averageSpeed;
			this.evaluationPoints[n - 1].Power = averagePower;
			// Unlike in the loop, the maximum power here is read again from the parent rather than
			// taken from powerMaximum.
			this.evaluationPoints[n - 1].Load = averagePower / this.Parent.MaximumConstantPower(true);
			this.evaluationPoints[n - 1].RPM = averageRpm;
			this.evaluationPoints[n - 1].FuelConsumptionPerSecond = fcDeriv;
			this.evaluationPoints[n - 1].SegmentFuelConsumption = fcDeriv * timeFrame;
			this.evaluationPoints[n - 1].AccumulatedFuelConsumption =
					this.evaluationPoints[n - 2].AccumulatedFuelConsumption +
					this.evaluationPoints[n - 2].SegmentFuelConsumption;

            // Uses the end state of the final segment, which is the arrival position, speed, depth
            // and weather.
            this.EvaluationPoints[n - 1].FuelConsumptionDerivative =
				this.Parent.DebuggerSettings.AlwaysCalculateFCD
				? this.Facade.PropulsionCalculator.ComputeSensitivity(
					previousPosition.Heading,
					previousInstantaneousSpeed,
					previousWaterDepth,
					previousWeather,
					this.Parent.DebuggerSettings)
				: double.NaN;

			this.evaluationPoints[n - 1].WeatherData = previousWeather.Clone() as WeatherSnapshot;

			// Truncated status is combined over every point of the leg
			this.IsMinPowerTruncated = false;
			this.IsMaxPowerTruncated = false;
			// A single truncated point makes the leg report truncation.
			for (int index2 = 0; index2 < n; index2++)
			{
				this.IsMinPowerTruncated = this.IsMinPowerTruncated || this.EvaluationPoints[index2].IsMinPowerTruncated;
				this.IsMaxPowerTruncated = this.IsMaxPowerTruncated || this.EvaluationPoints[index2].IsMaxPowerTruncated;
			}

			// The returned time becomes the start time for whatever the caller times next.
			this.Waypoint2.Time = previoustLocalTime;

			return previoustLocalTime;
		}

		/// <summary>
		/// Returns the speed and operating point at one position for the given scheme. It applies
		/// the voluntary speed limit, then pulls power back into [powerMinimum, powerMaximum] and
		/// re-solves speed if power was clamped. Truncation flags are written to
		/// evaluationPoints[0], whatever position is being evaluated, and the loop later overwrites
		/// them per point.
		/// </summary>
		private Tuple<double, OperatingPoint> GetInstantaneousSpeed(
			ViewMode rpmSettingScheme,
			CoordinateExt position,
			WeatherSnapshot weatherData,
			double waterDepth,
			double constantSpeed,
			double speedGround,
			double power,
			double rpmSetting,
			double fuelConsumption,
			double powerMinimum,
			double powerMaximum)
		{
			double speed;
			OperatingPoint result;

			switch (rpmSettingScheme)
			{
				// Simple takes the clamped ground speed as given; the model is not asked to solve
				// for it.
				case ViewMode.Simple:
					speed = speedGround;
					break;

				// Turns the constant speed into a power using fixed arguments and no weather, then
				// solves for the speed that power gives under the actual heading, depth and
				// weather.
				case ViewMode.Detailed:
					result = this.Facade.PropulsionCalculator.ComputePropulsion(
						0,
						constantSpeed,
						999.9,
						null,
						this.Parent.DebuggerSettings);

					speed = this.Facade.PropulsionCalculator.SolveSpeedForPower(
						null,
						position.Heading,
						result.Power,
						waterDepth,
						weatherData,
						this.Parent.DebuggerSettings);
					break;

				// Power-based schemes solve for the speed reached at the clamped power.
				case ViewMode.Grouped:
				case ViewMode.Ordered:
				case ViewMode.Custom:
					speed = this.Facade.PropulsionCalculator.SolveSpeedForPower(
						null,
						position.Heading,
						power,
						waterDepth,
						weatherData,
						this.Parent.DebuggerSettings);
					break;

				// Filtered solves for speed from the clamped RPM setting.
				case ViewMode.Filtered:
					speed = this.Facade.PropulsionCalculator.ComputeRequiredSpeed(
						null,
						position.Heading,
						rpmSetting,
						waterDepth,
						weatherData,
						this.Parent.DebuggerSettings);
					break;

				// Cached solves for speed from the clamped fuel setting, to the route's
				// FcdSolverAccuracy.
				case ViewMode.Cached:
					speed = this.Facade.PropulsionCalculator.SolveSpeedBoundary(
						position.Heading,
						fuelConsumption,
						waterDepth,
						weatherData,
						this.Parent.RouteSettings.FcdSolverAccuracy,
						this.Parent.DebuggerSettings);
					break;

				default:
					throw new RouteCalculatorException(Strings.RPM_COMMAND_NOT_FOUND);
			}

			// The wave direction is converted from degrees to radians before the limit lookup: 90°
			// becomes π/2.
			if (!this.Parent.DebuggerSettings.IgnoreVoluntarySpeedLimits)
			{
				speed = this.Parent.VoluntarySpeedLimit.GetSpeedAtWaveAndHeading(
					speed,
					weatherData.DominantWaveData.Direction * Math.PI / 180.0,
					weatherData.DominantWaveData.Height,
					position.Heading,
					out bool wasVoluntarySpeedTruncated);

				this.evaluationPoints[0].IsVoluntarySpeedTruncated = wasVoluntarySpeedTruncated;

				if (wasVoluntarySpeedTruncated)
				{
					this.IsVoluntarySpeedLimited = true;
				}
			}

			// The operating point is computed at the final speed, which may have been limited.
			result = this.Facade.PropulsionCalculator.ComputePropulsion(
				position.Heading,
				speed,
				waterDepth,
				weatherData,
				this.Parent.DebuggerSettings);

			// Assert that the power is within the bounds
			if (result.Power < powerMinimum)
			{
				result.Power = powerMinimum;
				this.evaluationPoints[0].IsMinPowerTruncated = true;
				this.evaluationPoints[0].IsMaxPowerTruncated = false;
			}
			else if (result.Power > powerMaximum)
			{
				result.Power = powerMaximum;
				this.evaluationPoints[0].IsMinPowerTruncated = false;
				this.evaluationPoints[0].IsMaxPowerTruncated = true;
			}
			else
			{
				this.evaluationPoints[0].IsMinPowerTruncated = false;
				this.evaluationPoints[0].IsMaxPowerTruncated = false;
			}

			// Power was clamped, so the speed is solved again for the clamped power and the
			// operating point is recomputed to match.
			if (this.evaluationPoints[0].IsMinPowerTruncated || this.evaluationPoints[0].IsMaxPowerTruncated)
			{
				// Recalculate the speed with the minimum or maximum power
				if (rpmSettingScheme == ViewMode.Cached)
				{
					// Cached starts the solve from 90% of the current speed. The other schemes
					// start from the speed itself. Earlier calls pass null in this position.
					speed = this.Facade.PropulsionCalculator.SolveSpeedForPower(
						0.9 * speed,
						position.Heading,
						result.Power,
						waterDepth,
						weatherData,
						this.Parent.DebuggerSettings);
				}
				else
				{
					speed = this.Facade.PropulsionCalculator.SolveSpeedForPower(
						speed,
						position.Heading,
						result.Power,
						waterDepth,
						weatherData,
						this.Parent.DebuggerSettings);
				}

				result = this.Facade.PropulsionCalculator.ComputePropulsion(
					position.Heading,
					speed,
					waterDepth,
					weatherData,
					this.Parent.DebuggerSettings);
			}

			return new Tuple<double, OperatingPoint>(speed, result);
		}

		/// <summary>
		/// Builds a one-line header of leg type and waypoints, then optional lines listing the
		/// evaluation points and control points.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(this.legType.ToString());

			if (this.waypoint1 != null)
			{
				sb.Append(" : ").Append(this.waypoint1);
			}

			if (this.waypoint2 != null)
			{
				sb.Append(" : ").Append(this.waypoint2);
			}

			if (this.evaluationPoints.Count > 0)
			{
				sb.AppendLine().Append(" > Evaluation Points: ");
				// Aggregate starts from an empty string, so the list begins with a comma: points a
				// and b give ", a, b". Null points are skipped.
				sb.Append(this.evaluationPoints.Where(ep => ep != null).Aggregate(string.Empty, (result, ep) => $"{result}, {ep}"));
			}

			if (this.controlPoints.Count > 0)
			{
				sb.AppendLine().Append(" > Control Points: ");
				sb.Append(this.controlPoints.Aggregate(string.Empty, (result, cp) => $"{result}, {cp}"));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Copies state from another leg into this one. The waypoints and the three lists are
		/// rebuilt from per-item copies, while Parent and Facade are shared with the source.
		/// Backing fields are written directly, so the parent is not marked outdated.
		/// </summary>
		public void CopyFrom(Leg from)
		{
			this.Parent = from.Parent;
			this.legType = from.LegType;
			this.waypoint1 = from.Waypoint1.Clone() as Waypoint;
			this.waypoint2 = from.Waypoint2.Clone() as Waypoint;

			// CreateCopy is called on every point, so the source list must not contain null
			// entries.
			this.evaluationPoints = from.evaluationPoints.Select(ep => ep.CreateCopy()).ToList();
			this.depthEvaluationPoints = from.depthEvaluationPoints.Select(ep => ep.CreateCopy()).ToList();
			this.controlPoints = from.controlPoints.Select(cp => cp.Clone() as ControlPoint).ToList();

			this.IsMinPowerTruncated = from.IsMinPowerTruncated;
			this.IsMaxPowerTruncated = from.IsMaxPowerTruncated;
			this.IsMinSpeedTruncated = from.IsMinSpeedTruncated;
			this.IsMaxSpeedTruncated = from.IsMaxSpeedTruncated;
			this.IsVoluntarySpeedLimited = from.IsVoluntarySpeedLimited;

			this.Facade = from.Facade;
		}

		/// <summary>
		/// Returns the number of interior evaluation points for one stretch of the leg. The leg's
		/// distance is scaled up by the number of stretches (control points + 1), the chosen scheme
		/// is applied, and the result is divided back per stretch.
		/// </summary>
		internal int CountEvaluationPoints(double distance)
		{
			int tempoRatio = 1;
			// When there is a weather time series, the allowed spacing grows with the hours
			// between weather steps. Example: 48 h over 17 steps gives 3, tripling
			// MaxEvaluationPointDistance. A ratio below 1 is forced up to 1.
			if (this.Facade.WeatherData.SignificantHeights.TimeCount > 0)
			{
				tempoRatio = (int)((this.Facade.WeatherData.SignificantHeights.EndTime - this.Facade.WeatherData.SignificantHeights.StartTime).TotalHours / (this.Facade.WeatherData.SignificantHeights.TimeCount - 1));
				tempoRatio = (tempoRatio <= 0) ? 1 : tempoRatio;
			}

			double maxEvaluationDistance = this.Parent.EvaluationSettings.MaxEvaluationPointDistance * tempoRatio;

			// Example: one control point and a distance of 30 gives 60 here. The count is divided
			// by 2 at the end.
			distance *= (this.ControlPoints.Count + 1);

			int numberEvaluationPointsForRoute;

			switch (this.Parent.EvaluationSettings.InjectionScheme)
			{
				case EvaluationPointInjectionScheme.InjectByNumber:
					numberEvaluationPointsForRoute = this.Parent.EvaluationSettings.NumberEvaluationPointsPerLeg;
					break;

				case EvaluationPointInjectionScheme.InjectByDistance:
					// Example: 100 with a maximum spacing of 20 gives 5 − 1 = 4 interior points,
					// so 5 pieces. A leg shorter than the spacing gives −1, which EvaluatePoints
					// raises to 0.
					numberEvaluationPointsForRoute = (int)(distance / maxEvaluationDistance) - 1;
					break;

				case EvaluationPointInjectionScheme.InjectByDistanceAndNumber:
					// Estimate number of points using minimum number
					numberEvaluationPointsForRoute = this.Parent.EvaluationSettings.MinimumNumberEvaluationPointsPerLeg;

					// The minimum count is kept unless it would leave pieces longer than the
					// allowed spacing. The result is then held within [Minimum,
					// Maximum]NumberEvaluationPointsPerLeg.
					if( distance / numberEvaluationPointsForRoute > maxEvaluationDistance)
					{
						numberEvaluationPointsForRoute = (int)(distance / maxEvaluationDistance) - 1;
					}

					numberEvaluationPointsForRoute = Math.Max(
						numberEvaluationPointsForRoute,
						this.Parent.EvaluationSettings.MinimumNumberEvaluationPointsPerLeg);

					numberEvaluationPointsForRoute = Math.Min(
						numberEvaluationPointsForRoute,
						this.Parent.EvaluationSettings.MaximumNumberEvaluationPointsPerLeg);
					break;

				default:
					// Unrecognised schemes fall back to the fixed per-leg number, like
					// InjectByNumber.
					numberEvaluationPointsForRoute = this.Parent.EvaluationSettings.NumberEvaluationPointsPerLeg;
					break;
			}

			// Integer division truncates, so a leg with many control points can end up at zero
			// points. In that case EvaluatePoints builds only the end points.
			numberEvaluationPointsForRoute /= (this.ControlPoints.Count + 1);

            return numberEvaluationPointsForRoute;
		}

		/// <summary>
		/// Floors the ratio, so a gap shorter than MaxDepthEvaluationPointDistance gives 0 and no
		/// depth points are injected.
		/// </summary>
		private int CalculateNumberDepthEvaluationPointsInLeg(double distance)
		{
			return (int)Math.Floor(distance / this.Parent.EvaluationSettings.MaxDepthEvaluationPointDistance);
		}
		#endregion
	}
}
