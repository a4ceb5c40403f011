namespace Routing
{
  internal sealed class Fnv1aHasher
  {
    /// <summary>
    /// Null returns 0. Each UTF-16 char is XORed whole, not byte by byte.
    /// </summary>
    internal static uint ComputeHash(string value)
    {
      uint hash = default(uint);
      if (value != null)
      {
        hash = 2166136261u;
        int i = 0;
        while (i < value.Length)
        {
          hash = (value[i] ^ hash) * 16777619u;
          i++;
        }
      }

      return hash;
    }
  }
}
