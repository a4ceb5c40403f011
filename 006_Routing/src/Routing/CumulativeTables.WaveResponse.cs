/*
 * Computes wave-induced added resistance for a vessel in two wave systems, which may be a swell
 * and a wind sea. A response table is read from a file into draught groups, each holding angle
 * groups of frequency samples. ComputeResponse interpolates between draught groups, ComputeTotal
 * between angles, and ComputeSingle integrates response times spectrum over frequency for one
 * angle group. When the table is not used, ComputeAddedResistance uses the load cases from
 * AddWavePoints or an empirical estimate. The table is loaded lazily on the first ComputeResponse
 * call, and ComputeSingle writes its intermediate values back into the shared samples.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LORVETRO.Calculations;
using LORVETRO.Propulsion;

namespace Routing
{
	public partial class CumulativeTables : IWaveResponseModel
	{
		internal double Gravity { get { return gravity; } set { gravity = value; } }
		internal double Density { get { return density; } set { density = value; } }
		/// <summary>
		/// When true, ComputeAddedResistance takes the file-based table path, not the load cases or
		/// the empirical estimate.
		/// </summary>
		public bool UseResponseTable { get { return responseTableReady; } set { responseTableReady = value; } }
		public List<VesselLoadCase> WaveResponseDataPoints { get { return dataPoints; } set { dataPoints = value; } }

		/// <summary>
		/// Direction must hold at least one entry, because Last() on the sorted copy throws on an
		/// empty sequence.
		/// </summary>
		public void AddWavePoints(double Drt, double Trim, double Kg, double Kmt, double Kml, double Kxx, double Kyy, double Kzz, double Speed, IEnumerable<DirectionalResponse> Direction)
		{
			(WaveResponseDataPoints ?? (WaveResponseDataPoints = new List<VesselLoadCase>())).Add(new VesselLoadCase
			{
				Draught = Drt,
				Trim = Trim,
				Kg = Kg,
				Kmt = Kmt,
				Kml = Kml,
				Kxx = Kxx,
				Kyy = Kyy,
				Kzz = Kzz,
				Speed = Speed
			});
			var DirectionSorted = new List<DirectionalResponse>();
			DirectionSorted.AddRange(Direction);
			DirectionSorted.Sort(new DirComparer());
			// When no heading lies beyond 180 degrees, only one side is given; the oblique
			// headings are mirrored to 360 minus their heading, so 30 becomes 330, and their
			// responses pass through HalfPhaseShift.
			if (DirectionSorted.Last().Dir <= 180.0001)
			{
				// Mirror ship positions
				var mirrored = new List<DirectionalResponse>();
				foreach (DirectionalResponse resp in DirectionSorted.Where(DelegateCache.Instance.IsOblique).Select(DelegateCache.Instance.MirrorHeading))
				{
					resp.Dir = 360 - resp.Dir;
					List<MotionResponse> newEntry = new List<MotionResponse>(resp.Response.Length);
					newEntry.AddRange(resp.Response.Select(DelegateCache.Instance.HalfPhaseShift));
					resp.Response = newEntry.ToArray();
					mirrored.Add(resp);
				}
				DirectionSorted.AddRange(mirrored);
				DirectionSorted.Sort(new DirComparer());
			}
			// The new case is still last here, so it gets the directions before the list sort
			// below moves it; addedCase keeps a reference to it.
			WaveResponseDataPoints.Last().Direction = DirectionSorted;
			WaveResponseDataPoints.Last().SortDirections();
			var addedCase = WaveResponseDataPoints.Last();
			WaveResponseDataPoints.Sort(new DataPointComparer());

			//Sub list sort order
			foreach (DirectionalResponse rw in addedCase.Direction)
			{
				Array.Sort(rw.Response, new OmegaComparer());
			}

			// The deep-water cache is built only when none exists, so it holds the points present
			// at the first call in deep water.
			if (isDeepWater && dataDictionaryCache == null)
			{
				DataDictionaryBuilder tempBlock = new DataDictionaryBuilder(WaveResponseDataPoints);
				dataDictionaryCache = new DataDictionaryCache(tempBlock.DataDict);
			}
		}

		/// <summary>
		/// Skips four header lines, then reads each row as five ';'-separated fields: draught,
		/// angle, omega0, omegaE and the response value. The groups are not cleared, so every call
		/// adds the rows again.
		/// </summary>
		public void Reset()
		{
			using (StreamReader file = File.OpenText(ResourceStrings.GetString(400744)))
			{
				var line1 = file.ReadLine();
				var line2 = file.ReadLine();
				var line3 = file.ReadLine();
				var line4 = file.ReadLine();

				while (!file.EndOfStream)
				{
					var line = file.ReadLine();
					if (line != null)
					{
						var splits = line.Split(';');
						// Each field has one resource string replaced by another, then is parsed
						// with a fixed culture, so the result does not depend on the machine's
						// locale.
						var draught = Double.Parse(splits[0].Replace(ResourceStrings.GetString(2283), ResourceStrings.GetString(61712)), new CultureInfo(ResourceStrings.GetString(113956), false));
						var angle = Double.Parse(splits[1].Replace(ResourceStrings.GetString(2283), ResourceStrings.GetString(61712)), new CultureInfo(ResourceStrings.GetString(113956), false));
						var omega0 = Double.Parse(splits[2].Replace(ResourceStrings.GetString(2283), ResourceStrings.GetString(61712)), new CultureInfo(ResourceStrings.GetString(113956), false));
						var omegaE = Double.Parse(splits[3].Replace(ResourceStrings.GetString(2283), ResourceStrings.GetString(61712)), new CultureInfo(ResourceStrings.GetString(113956), false));
						var sigmaAw = Double.Parse(splits[4].Replace(ResourceStrings.GetString(2283), ResourceStrings.GetString(61712)), new CultureInfo(ResourceStrings.GetString(113956), false));
						this.SetBoundaries(draught, angle, omega0, omegaE, sigmaAw);
					}
				}
			}
		}

		/// <summary>
		/// Files one sample under its draught group and angle group, creating either group if no
		/// match exists; samples keep their call order.
		/// </summary>
		public void SetBoundaries(double draught, double angle, double Omega0, double omegaE, double SigmaAw)
		{
			CaseMatchers newelement = new CaseMatchers
			{
				targetDraught = draught,
				targetAngle = angle
			};

			if (draughtGroups == null)
			{
				draughtGroups = new List<DraughtCase>();
			}
			DraughtCase block = draughtGroups.Find(newelement.MatchesDraught);
			if (block == null)
			{
				block = new DraughtCase
				{
					Draught = newelement.targetDraught,
					RAOArray = new List<AngleGroup>()
				};

				draughtGroups.Add(block);
				// Groups are sorted by draught as they are added, which lets ComputeResponse
				// bracket a draught by scanning forward.
				draughtGroups.Sort(new DraughtComparer());
			}
			if (block.RAOArray == null)
			{
				block.RAOArray = new List<AngleGroup>();
			}

			AngleGroup trm = block.RAOArray.Find(newelement.MatchesAngle);

			if (trm != null)
			{
				trm.Raw.Add(new RaoSample
				{
					OmegaE = omegaE,
					Omega0 = Omega0,
					SigmaAw = SigmaAw
				});
			}
			else
			{
				RaoSample n1 = new RaoSample()
				{
					OmegaE = omegaE,
					Omega0 = Omega0,
					SigmaAw = SigmaAw,
				};

				var raws = new List<RaoSample>() { n1 };
				block.RAOArray.Add(new AngleGroup
				{
					Angle = newelement.targetAngle,
					Raw = raws
				});
				block.RAOArray.Sort(new AngleComparer());
			}
		}

		/// <summary>
		/// Assumes the file yields at least one draught group. A draught at or outside the first or
		/// last group uses that group alone; otherwise the result is interpolated between the two
		/// bracketing groups.
		/// </summary>
		public double ComputeResponse(double length, double breadth, double draught, double speed, double waveHeight, double? period, double heading)
		{
			if (!fileLoaded)
			{
				Reset();
				fileLoaded = true;
			}
			var blockscount = draughtGroups.Count;
			if (blockscount.Equals(1))
			{
				return ComputeTotal(draughtGroups[0].RAOArray, length, breadth, speed, waveHeight, period, heading);
			}
			if (draughtGroups[0].Draught >= draught)
			{
				return ComputeTotal(draughtGroups[0].RAOArray, length, breadth, speed, waveHeight, period, heading);
			}
			if (draughtGroups.Last().Draught <= draught)
			{
				return ComputeTotal(draughtGroups.Last().RAOArray, length, breadth, speed, waveHeight, period, heading);
			}
			int elements = 0;
			// Stops at the first group deeper than the requested draught. With draughts 5, 8 and
			// 11 and a draught of 9, the scan ends at index 2, so the groups at 8 and 11 are used.
			while (draughtGroups[elements].Draught <= draught && elements + 1 < draughtGroups.Count)
			{
				elements++;
			}
			var Ans1 = ComputeTotal(draughtGroups[elements - 1].RAOArray, length, breadth, speed, waveHeight, period, heading);
			var Ans2 = ComputeTotal(draughtGroups[elements].RAOArray, length, breadth, speed, waveHeight, period, heading);

			return Routing.Interpolation.Interpolate(draughtGroups[elements - 1].Draught, draughtGroups[elements].Draught, draught, Ans1, Ans2);
		}

		/// <summary>
		/// The context fields get the arguments in positional order and are passed to ComputeSingle
		/// in the same order, so each call receives the original values unchanged.
		/// </summary>
		public double ComputeTotal(List<AngleGroup> rao, double length, double breadth, double speed, double waveHeight, double? period, double heading)
		{
			var curves = new InterpolationContext();
			curves.Owner = this;
			curves.Height = length;
			curves.Period = breadth;
			curves.Depth = speed;
			curves.Speed = waveHeight;
			curves.Heading = period;

			if (rao.Count.Equals(1))
			{
				return ComputeSingle(rao[0], curves.Height, curves.Period, curves.Depth, curves.Speed, curves.Heading);
			}
			// A heading outside the angle range uses the nearest end group and is not
			// extrapolated.
			if (rao[0].Angle >= heading)
			{
				return ComputeSingle(rao[0], curves.Height, curves.Period, curves.Depth, curves.Speed, curves.Heading);
			}
			if (rao.Last().Angle <= heading)
			{
				return ComputeSingle(rao.Last(), curves.Height, curves.Period, curves.Depth, curves.Speed, curves.Heading);
			}

			// For a heading inside the range, each angle group is turned into a point by
			// curves.Create and ToPolarPoint, and a cubic interpolation over those points is
			// evaluated at the heading.
			return new CubicInterpolator(rao.Select(curves.Create).Select(DelegateCache.Instance.ToPolarPoint).ToList()).Interpolate(heading);
		}

		public double ComputeSingle(AngleGroup group, double length, double breadth, double speed, double waveHeight, double? period)
		{
			var cav = 0d;
			var SwordFish = group.Raw;
			double SAW;
			double BSOE;
			// With a positive period, both spectrum coefficients come from the period and wave
			// height. Without one, the first is fixed by gravity and the second scales with the
			// inverse square of the wave height.
			if (period.HasValue && period > 0)
			{
				var WL83 = period.Value * 0.772;
				var WL8384 = WL83 * WL83 * WL83 * WL83;
				SAW = 172.75 * waveHeight * waveHeight / WL8384;
				BSOE = 691 / WL8384;
			}
			else
			{
				SAW = 0.0081 * Gravity * Gravity;
				BSOE = SAW * 4 / (waveHeight * waveHeight);
			}

			// Above 90 degrees, each sample is moved to the wave frequency whose encounter
			// frequency is OmegaE. These are roots of OmegaE = Omega0 - Omega0² * speed *
			// cos(angle) / g.
			if (group.Angle > 90.01)
			{
				foreach (var raw in SwordFish)
				{
					// At zero speed the two frequencies coincide.
					if ((group.Angle >= 89.9 && group.Angle <= 90.1) || speed == 0)
					{
						raw.Omega0 = raw.OmegaE;
					}
					else
					{
						var discriminate = 1 - 4 * speed * raw.OmegaE * Math.Cos(group.Angle * Math.PI / 180) / Gravity;
						// A negative discriminant has no real root and raises a
						// PropulsionModuleException.
						if (discriminate < 0)
						{
							throw new PropulsionModuleException(ResourceStrings.GetString(400767));
						}
						if (Math.Abs(discriminate - 0) < double.Epsilon)
						{
							raw.Omega0 = 1 / (2 * speed * Math.Cos(group.Angle * Math.PI / 180) / Gravity);
						}
						else
						{
							var Y = (1 + Math.Sqrt(discriminate)) / (2 * speed * Math.Cos(group.Angle * Math.PI / 180) / Gravity);
							var B = (1 - Math.Sqrt(discriminate)) / (2 * speed * Math.Cos(group.Angle * Math.PI / 180) / Gravity);
							if (Y >= 0 && B < 0)
							{
								raw.Omega0 = Y;
							}
							else if (B >= 0 && Y < 0)
							{
								raw.Omega0 = B;
							}
							else
							{
								// When both roots have the same sign, the one nearer the sample's
								// current Omega0 wins. That value comes from the file or from an
								// earlier call, because Omega0 is overwritten in place.
								raw.Omega0 = Math.Abs(Y - raw.Omega0) < Math.Abs(B - raw.Omega0) ? Y : B;
							}
						}
					}

					var tau0 = raw.Omega0 * raw.Omega0 * raw.Omega0 * raw.Omega0;
					// The spectrum takes the form A * exp(-B / ω⁴) / ω⁵ at the wave frequency.
					// Dividing by |1 - 2ω * speed * cos(angle) / g|, the derivative of encounter
					// frequency with respect to wave frequency, rescales it to encounter
					// frequency.
					var lambda = SAW * Math.Exp(-BSOE / tau0) / (tau0 * raw.Omega0);
					raw.S_OmegaE = lambda / Math.Abs(1 - 2 * raw.Omega0 * speed * Math.Cos(group.Angle * Math.PI / 180) / Gravity);
					// The response is scaled to force by density * g * breadth² / length.
					raw.Raw = raw.SigmaAw * Density * Gravity * breadth * breadth / length;
				}

				// Trapezoidal integration over OmegaE between each adjacent pair, doubled; the sum
				// is positive when the samples run in descending frequency.
				for (var i = 0; i <= SwordFish.Count - 2; i++)
				{
					var I = (SwordFish[i].OmegaE - SwordFish[i + 1].OmegaE) * (SwordFish[i].Raw * SwordFish[i].S_OmegaE + SwordFish[i + 1].Raw * SwordFish[i + 1].S_OmegaE) / 2;
					cav += 2 * I;
				}

				return cav;
			}

			// At 90 degrees or less, Omega0 from the file is used as given, and the spectrum and
			// integration use it directly with no encounter correction.
			foreach (var raw in SwordFish)
			{
				var tau0 = raw.Omega0 * raw.Omega0 * raw.Omega0 * raw.Omega0;
				raw.S_Omega0 = SAW * Math.Exp(-BSOE / tau0) / (tau0 * raw.Omega0);
				raw.Raw = raw.SigmaAw * Density * Gravity * breadth * breadth / length;
			}

			for (var i = 0; i <= SwordFish.Count - 2; i++)
			{
				var I = (SwordFish[i].Omega0 - SwordFish[i + 1].Omega0) * (SwordFish[i].Raw * SwordFish[i].S_Omega0 + SwordFish[i + 1].Raw * SwordFish[i + 1].S_Omega0) / 2;
				cav += 2 * I;
			}

			return cav;
		}

		public double ComputeAddedResistance(double length, double waterlineLength, double breadth, double draught, double trim, double verticalCentre, double coefficient, double speed, double waveHeight, double heading, double? period, double waveHeight2, double heading2, double? period2)
		{
			// Each heading is folded into 0 to 180 degrees: -30 becomes 330 and then 30, and 250
			// becomes 110.
			if (heading < 0)
			{
				heading += 360;
			}
			if (heading > 180)
			{
				heading = 360 - heading;
			}
			if (heading2 < 0)
			{
				heading2 += 360;
			}
			if (heading2 > 180)
			{
				heading2 = 360 - heading2;
			}

			double total;
			if (UseResponseTable)
			{
				// The table is queried at 180 minus the folded heading, so a heading of 30 looks
				// up angle 150; the results for both wave systems are summed.
				total = ComputeResponse(length, breadth, draught, speed, waveHeight, period, 180 - heading);
				total += ComputeResponse(length, breadth, draught, speed, waveHeight2, period2, 180 - heading2);
				var froude = speed / Math.Sqrt(Gravity * waterlineLength);
				// At low Froude numbers the sum is scaled down. The factor goes from 1 at Froude
				// 0.1 to 0.72 at 0.05, and from 0.72 at 0.05 to 0.1 at zero.
				if (froude < 0.1 && froude >= 0.05)
				{
					total = Routing.Interpolation.Interpolate(0.05, 0.1, froude, total * 0.72, total);
				}
				else if (froude < 0.05)
				{
					total = Routing.Interpolation.Interpolate(0, 0.05, froude, total * 0.1, total * 0.72);
				}
			}
			else
			{
				if (WaveResponseDataPoints != null && WaveResponseDataPoints.Any())
				{
					// Missing periods default to 10 for the first wave system and 20 for the
					// second.
					if (!period.HasValue)
					{
						period = 10d;
					}
					if (!period2.HasValue)
					{
						period2 = 20d;
					}
					total = isDeepWater ? ComputeDriftForce(length, draught, trim, verticalCentre, speed, waveHeight, heading, period.Value, waveHeight2, heading2, period2.Value) : Evaluate(length, draught, trim, verticalCentre, speed, waveHeight, heading, period.Value, waveHeight2, heading2, period2.Value, true, true);
				}
				else
				{
					// With no load cases, each wave system gets an empirical value, deep or
					// shallow water by isDeepWater, scaled by GetSeriesValue for its own height
					// and heading.
					double first = isDeepWater ? ComputeDamping(length, waterlineLength, breadth, draught, coefficient, speed, waveHeight) : ComputeShift(length, waterlineLength, breadth, draught, coefficient, speed, waveHeight);
					double factor = GetSeriesValue(coefficient, waveHeight, heading);
					double firstScaled = first * factor;
					double second = isDeepWater ? ComputeDamping(length, waterlineLength, breadth, draught, coefficient, speed, waveHeight2) : ComputeShift(length, waterlineLength, breadth, draught, coefficient, speed, waveHeight2);
					factor = GetSeriesValue(coefficient, waveHeight2, heading2);
					second *= factor;
					total = firstScaled + second;
				}
			}
			return total;
		}

		/// <summary>
		/// Uses one load case for the given draught, trim, vertical centre and speed. Each wave
		/// system adds its height squared times its wave load and is skipped when its height is
		/// zero or less; the sum is multiplied by -density * g * length.
		/// </summary>
		public double Evaluate(double length, double draught, double trim, double verticalCentre, double speed, double waveHeight, double heading, double period, double waveHeight2, double heading2, double period2, bool interpolateSpeeds = true, bool interpolateDraghts = true)
		{
			double sum = 0d;
			VesselLoadCase loadCase = GetWaveResponse(draught, trim, verticalCentre, speed);
			if (waveHeight > 0)
			{
				sum += PowerFunctions.Square(waveHeight) * CalculateWaveLoad(period, heading, interpolateSpeeds, interpolateDraghts, loadCase);
			}
			if (waveHeight2 > 0)
			{
				sum += PowerFunctions.Square(waveHeight2) * CalculateWaveLoad(period2, heading2, interpolateSpeeds, interpolateDraghts, loadCase);
			}
			return -Density * Gravity * length * sum;
		}
	}
}
