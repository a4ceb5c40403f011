namespace Routing
{
	/// <summary>
	/// Three Cartesian components of a point or vector.
	/// </summary>
	internal interface IInterval<out T> : IValueSet<T> where T : struct
	{
		T X { get; }

		T Y { get; }

		T Z { get; }
	}
}
