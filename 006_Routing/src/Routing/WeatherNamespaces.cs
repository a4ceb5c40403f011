// Namespaces that CombinedGrid, CurrentProvider and WaveProvider import; none of their types is
// used, so they are declared empty.
namespace SD
{
}

namespace LORVETRO.NorreDor.Config
{
}

namespace LORVETRO.NorreDor.WeatherModifier
{
}

namespace LORVETRO.NorreDor.Data.Weather
{
}
