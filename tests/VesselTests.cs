/*
 * Checks that vessel specifications are read, validated, built into vessel models and written
 * back. XML is made with the element and attribute names the reader looks up, so each test starts
 * from a file shaped as the pane saves it. Other tests feed in wrong dimensions or duplicate speed
 * limits, swap the dimensions for a serialized vessel model file, and build a performance
 * calculator from a stripped-down model. The tests share no state; the model-file test makes its
 * own temporary folder and deletes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using LORVETRO.NorreDor.Data;
using Xunit;

namespace Routing.Tests
{
    public class VesselTests
    {
        static string S(int id) => ResourceStrings.GetString(id);

        /// <summary>
        /// A vessel specification as the vessel pane saves it, with the element names the reader
        /// looks for.
        /// </summary>
        static string SpecificationXml(double lbp, double breadth, string vmXmlPath, bool useVmXml, params double[] speedLimitLengths)
        {
            // Each value in speedLimitLengths becomes one speed-limit element with the same five
            // fixed attributes, so passing 3, 3 gives two entries of equal length.
            return new XElement(S(73512),
                new XAttribute(S(73547), 1),
                new XElement(S(15333), "Tanker"),
                new XElement(S(73562), lbp),
                new XElement(S(73629), breadth),
                new XElement(S(73656), 12.5),
                new XElement(S(73695), 40000),
                new XElement(S(73732), useVmXml),
                new XElement(S(73749), vmXmlPath),
                new XElement(S(15816), speedLimitLengths.Select(length => new XElement(S(73841),
                    new XAttribute(S(73862), length),
                    new XAttribute(S(14160), 2.5),
                    new XAttribute(S(14133), 3),
                    new XAttribute(S(14116), 4),
                    new XAttribute(S(14085), 5),
                    new XAttribute(S(14058), 6))))).ToString();
        }

        [Fact]
        public void VesselSpecificationIsReadValidatedAndWrittenBack()
        {
            var spec = VesselSpecification.FromXml(SpecificationXml(200, 32.2, "", false, 2, 4));

            Assert.Equal(Adept.WeatherRouteOptimization.VesselType.Tanker, spec.VesselType);
            Assert.Equal(1000, spec.FullOptimizationLegLengthThresholdNM);
            Assert.Equal(new[] { 2.0, 4.0 }, spec.SpeedLimits.Select(l => l.Length));
            // Validate returns a pair: Item1 says whether the specification passed and Item2 holds
            // the message, which the rejection test checks for the duplicated value.
            Assert.True(spec.Validate().Item1);

            var model = spec.BuildVesselModel();
            Assert.Equal(200, model.Hull.LengthBetweenPerpendiculars);
            Assert.Equal(2, model.VoluntarySpeedLimit.Details.Count);

            spec.FullOptimizationLegLengthThresholdNM = 750;
            // A round trip through ToXml and FromXml must give the same ToString text and keep the
            // threshold changed to 750.
            var again = VesselSpecification.FromXml(spec.ToXml());
            Assert.Equal(spec.ToString(), again.ToString());
            Assert.Equal(750, again.FullOptimizationLegLengthThresholdNM);
            Assert.Equal(32.2, again.BreadthMetres);
        }

        [Fact]
        public void VesselSpecificationRejectsTheMistakesItChecksFor()
        {
            // Breadth above the length between perpendiculars.
            Assert.False(VesselSpecification.FromXml(SpecificationXml(30, 32.2, "", false)).Validate().Item1);
            // Two speed limits for the same sea state.
            var duplicate = VesselSpecification.FromXml(SpecificationXml(200, 32.2, "", false, 3, 3)).Validate();
            Assert.False(duplicate.Item1);
            Assert.EndsWith("3", duplicate.Item2);
            // Dimensions that pass the pane's checks but not the hull builder's: the displacement
            // does not fit in the box around the hull.
            var spec = VesselSpecification.FromXml(SpecificationXml(200, 32.2, "", false));
            // The helper fixes the third dimension at 12.5, so the box is 200 × 32.2 × 12.5 =
            // 80,500; adding 1 puts the displacement just past it.
            spec.DisplacementTonnes = 200 * 32.2 * 12.5 + 1;
            Assert.False(spec.Validate().Item1);
        }

        [Fact]
        public void ALoggedCalculatedDistanceKeepsItsOwnStatisticApartFromMassFlow()
        {
            // The value is read back after each assignment, so the setter must store the
            // calculated-distance name and then the mass-flow name as given.
            var logged = new LoggedDistance { ParameterUniqueIdentifierString = nameof(StatId.GGA_CALCULATED_DistanceOverGround) };
            Assert.Equal(nameof(StatId.GGA_CALCULATED_DistanceOverGround), logged.ParameterUniqueIdentifierString);
            logged.ParameterUniqueIdentifierString = nameof(StatId.F_MassFlow_31);
            Assert.Equal(nameof(StatId.F_MassFlow_31), logged.ParameterUniqueIdentifierString);
        }

        [Fact]
        public void VesselModelFileIsCheckedAndReported()
        {
            var dir = Directory.CreateTempSubdirectory("vessel");
            try
            {
                // The model is serialized with XmlSerializer, so the file has the same form as one
                // the reader accepts.
                var model = VesselModelBuilder.BuildVesselModelFromCode(StageCode.Option2, "9123456", "Test Vessel", 180, 30, 11, 45000);
                var modelPath = Path.Combine(dir.FullName, "model.xml");
                using (var stream = File.Create(modelPath))
                    new XmlSerializer(typeof(VesselModel)).Serialize(stream, model);
                var brokenPath = Path.Combine(dir.FullName, "broken.xml");
                // The elements are left unclosed, so the file cannot be parsed as a vessel model.
                File.WriteAllText(brokenPath, "<VesselModel><Hull>");

                Assert.True(VesselSpecification.IsValidVmXml(modelPath));
                Assert.False(VesselSpecification.IsValidVmXml(brokenPath));
                // A path to a file that does not exist gives false rather than an exception.
                Assert.False(VesselSpecification.IsValidVmXml(Path.Combine(dir.FullName, "missing.xml")));

                // With a model file the dimensions of the specification play no part.
                var spec = VesselSpecification.FromXml(SpecificationXml(1, 1, modelPath, true, 2));
                Assert.True(spec.Validate().Item1);
                var fromFile = spec.BuildVesselModel();
                // The length of 180 and the IMO number come from the model file, not from the 1 ×
                // 1 specification; only the single speed limit, of length 2, comes from the
                // specification.
                Assert.Equal(180, fromFile.Hull.LengthBetweenPerpendiculars);
                Assert.Equal("9123456", fromFile.IMONumber);
                Assert.Single(fromFile.VoluntarySpeedLimit.Details);

                // Validation reads whichever file VmXmlPath names at the time of the call, so
                // pointing it at the broken file makes it fail.
                spec.VmXmlPath = brokenPath;
                Assert.False(spec.Validate().Item1);
            }
            finally
            {
                // The recursive delete removes both written files even when an assertion above has
                // failed.
                dir.Delete(true);
            }
        }

        [Fact]
        public void CalculatorIsBuiltForAVesselModelWithoutHullAndWaveModels()
        {
            var model = VesselModelBuilder.BuildVesselModelFromCode(StageCode.Option2, "9123456", "Test Vessel", 180, 30, 11, 45000);
            // With the hull removed and the wave models cleared, the builder must still produce
            // propulsion trains from the single plant it is given.
            model.Hull = null;
            model.WaveModels.Clear();
            var pm = ShipPerformanceBuilder.Build(model, ShipPerformanceBuilder.GetSinglePlant(model.PropulsionPlants), true, false, false);
            Assert.NotEmpty(pm.PP.PropulsionTrains);
        }
    }
}
