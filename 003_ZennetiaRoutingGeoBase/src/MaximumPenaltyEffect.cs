namespace Zennetia.Routing.Constraints
{
	/// <summary>
	/// The largest time penalty there is (TimeSpan.MaxValue): the links are avoided whenever
	/// any other way exists. Carries no data, so any two instances compare equal.
	/// </summary>
	public struct MaximumPenaltyEffect : IConstraintEffect
	{
		public string Description { get { return "Maximum Penalty"; } }
	}
}
