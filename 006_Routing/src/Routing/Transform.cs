namespace Routing
{
	/// <summary>
	/// A real function of one real variable, as the root solvers and UnivariateFunctions take it.
	/// </summary>
	internal delegate double Transform(double x);
}
