using Zennetia.GeoBase;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;
using Zennetia.Tests.GeoBase;

namespace Zennetia.Tests.Navigation.Guidance
{
	/// <summary>
	/// The onboard route calculator's work behind GeoBase's routing licence check (which
	/// LocalRouteCalculator's new Route() makes): the route over the navigator's map data, as an
	/// UncheckedRoute.
	/// </summary>
	class UncheckedRouteCalculator : IRouteCalculator
	{
		readonly LocalRepository _repository;

		public UncheckedRouteCalculator(LocalRepository repository) => _repository = repository;

		public Directions Directions { get; private set; }

		public VehicleSpec VehicleSpec { get; set; }

		public MessagesBundle MessagesBundle { get; set; }

		public void UpdatePosition(Position pos)
		{
		}

		public bool RecalculateRoute(RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress) =>
			CalculateRoute(start, dest, strategy, routeProgress, new CancellationToken());

		public bool CalculateRoute(RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress, CancellationToken cancellationToken)
		{
			var previous = Repository.CurrentRepositoryOrNull;
			Repository.CurrentThreadRepository = _repository;
			try
			{
				// The departure names the street it starts on, which directions would reverse-geocode
				// (a licensed feature): the geocoder's work behind that check.
				if (string.IsNullOrEmpty(start.Description))
					start.Description = new Data.UncheckedReverseGeoCoder().ReverseGeoCodeFull(start.Location)?.Address.Names[0];
				using (var route = new UncheckedRoute(start, dest) { Strategy = strategy })
				{
					Directions = route.GetDirections(cancellationToken);
					Directions.MessagesBundle = MessagesBundle;
					return true;
				}
			}
			finally
			{
				Repository.CurrentThreadRepository = previous;
			}
		}

		public void CancelRouteCalculation()
		{
		}

		public void Dispose()
		{
		}
	}
}
