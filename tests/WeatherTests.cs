using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LORVETRO.NorreDor.Weather.WeatherDMI;
using Xunit;

namespace Routing.Tests
{
    public class WeatherTests
    {
        /// <summary>
        /// A forecast file in the format the weather importer reads for route optimisation: one
        /// grid with two valid times of one parameter, and a critical area.
        /// </summary>
        const string Forecast =
            "<seaPlanner><content>" +
            "<gridData firstLatitude='55' firstLongitude='5' numberOfLatitudes='2' numberOfLongitudes='2'" +
            " latitudeIncrement='0.5' longitudeIncrement='0.5' scan='incrementLatitudeFirst'>" +
            "<analyseTime>2026-03-01T00:00:00Z</analyseTime>" +
            "<validTimeList>2026-03-01T00:00:00Z 2026-03-01T06:00:00Z</validTimeList>" +
            "<parameters><parameter id='wave' undefined='-9999' scalingOffset='0' scalingMultiply='0.1'>" +
            "<list>10 20 30 -9999</list><list>15 25 35 45</list></parameter></parameters></gridData>" +
            "<criticalAreas><criticalArea type='ice' issueTime='2026-02-28T12:00:00Z'>" +
            "<latitudeList>60 61.5 61</latitudeList><longitudeList>-5 -4 -3</longitudeList>" +
            "<description>ice edge</description></criticalArea></criticalAreas>" +
            "</content></seaPlanner>";

        [Fact]
        public void ForecastFileIsReadIntoItsGridScansAndCriticalAreas()
        {
            var forecast = (WeatherForecast)new XmlSerializer(typeof(WeatherForecast)).Deserialize(new StringReader(Forecast));

            var grid = forecast.Content.GridData;
            Assert.Equal(Routing.AxisOrder.IncrementLatitudeFirst, grid.ScanOrder);
            Assert.Equal(new[] { 6.0 }, grid.ValidTimeList.Skip(1).Select(t => (t - grid.ValidTimeList.First()).TotalHours));
            var wave = Assert.Single(grid.Parameters);
            Assert.Equal(new[] { 15, 25, 35, 45 }, wave.DataScans[1]);
            Assert.Equal(-9999, wave.DataScans[0].Last());

            var area = CriticalAreaCoordinates.FromCriticalArea(Assert.Single(forecast.Content.CriticalAreas));
            Assert.Equal(new DateTime(2026, 2, 28, 12, 0, 0), area.IssueTime.ToUniversalTime());
            area.GetCoordinate(1).GetDegrees(out var latitude, out var longitude);
            Assert.Equal(61.5, latitude, 6);
            Assert.Equal(-4, longitude, 6);
        }
    }
}
