/*
 * Computes a route between two stops by building a RemoteRoute from the stored repository, vehicle
 * spec, start time and optional path service settings, then keeping the result in Directions.
 * CalculateRoute makes its repository the thread's current one for the duration of the call and
 * restores the previous one afterwards. RecalculateRoute uses the shared cancellation token, which
 * CancelRouteCalculation and Dispose cancel under a lock. After each calculation that token is
 * replaced, so a cancellation does not carry over to the next call.
 */
using System;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Navigation
{
	public class GeoStreamRouteCalculator : IHasPathServiceConnector, IRouteCalculator, IDisposable, IHasRouteStartTime
	{
		private VehicleSpec m_VehicleSpec;
		private GeoStreamRepository m_repo;
		public GeoStreamRouteCalculator (GeoStreamRepository repo) : this (repo, null)
		{
		}

		private CancellationToken _cancellationToken = new CancellationToken ();
		private object _lockCancelToken = new object ();
		private MessagesBundle _messagesBundle;

		/// <summary>
		/// A null repo falls back to the thread's current repository, but only when that repository
		/// is a GeoStream one; otherwise NoRemoteDataException is thrown.
		/// </summary>
		public GeoStreamRouteCalculator (GeoStreamRepository repo, MessagesBundle messagesBundle)
		{
			if (repo == null)
			{
				if (Repository.IsCurrentRepositoryGeoStream)
				{
					repo = Repository.CurrentThreadRepository as GeoStreamRepository;
				}
				else
				{
					throw new NoRemoteDataException ();
				}
			}
			m_repo = repo;
			_messagesBundle = messagesBundle;
		}

		public Directions Directions { get; private set; }
		public VehicleSpec VehicleSpec { get { return m_VehicleSpec; } set { this.m_VehicleSpec = value; } }
		public MessagesBundle MessagesBundle { get { return _messagesBundle; } set { _messagesBundle = value; } }
		public PathServiceConnection PathServiceConnection { get; set; }

		public void UpdatePosition (Position pos)
		{
		}

		private DateTime _routeStartTime = DateTime.MinValue;
		/// <summary>
		/// While no start time has been set, each read returns the current time.
		/// </summary>
		DateTime IHasRouteStartTime.RouteStartTime { get { return (_routeStartTime == DateTime.MinValue) ? DateTime.Now : _routeStartTime; } set { _routeStartTime = value; } }
		private bool _requestStandardDirections = true;
		public bool RequestStandardDirections { get { return _requestStandardDirections; } set { this._requestStandardDirections = value; } }

		public bool RecalculateRoute (RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress)
		{
			CalculateRoute (start, dest, strategy, routeProgress, _cancellationToken);
			return true;
		}

		public bool CalculateRoute (RouteStop start, RouteStop dest, RoutingStrategy strategy, RouteProgress routeProgress, CancellationToken cancellationToken)
		{
			// Saved so the finally block can restore the caller's repository even when getting
			// directions throws.
			var oldRepo = Repository.CurrentRepositoryOrNull;
			Repository.CurrentThreadRepository = m_repo;

			try
			{
				// Cleared first so a failed calculation leaves Directions null rather than holding
				// the previous route.
				Directions = null;
				RemoteRoute route = new RemoteRoute ();
				route.Start = start;
				route.End = dest;
				route.Strategy = strategy;
				route.VehicleSpec = m_VehicleSpec;
				route.CurrentTime = ((IHasRouteStartTime)this).RouteStartTime;

				// Path service settings are copied only when a connection exists and has
				// UsePathService enabled; otherwise they stay unset on the route.
				if (PathServiceConnection != null && PathServiceConnection.UsePathService)
				{
					//pass the contraction hierarchy information to the route
					route.ContractionHierarchyServerHostName = PathServiceConnection.PathServiceUrl;
					route.ContractionHierarchyServerPort = PathServiceConnection.PathServicePort;
					route.ContractionHierarchiesTimeout = PathServiceConnection.PathServiceTimeout;
					route.ContractionHierarchyAllowFallback = PathServiceConnection.PathServiceAllowFallback;
					route.ContractionHierarchyAllowDetour = PathServiceConnection.PathServiceAllowDetour;
					route.UseContractionHierarchies = PathServiceConnection.UsePathService;
					route.ContractionHierarchiesClientProperties = PathServiceConnection.PathserviceClientProperties;
				}
				if (_requestStandardDirections)
				{
					Directions = route.GetDirections (cancellationToken);
				}
				else
				{
					Directions = route.GetDirectionsNavigation (cancellationToken);
				}
				if (Directions != null)
				{
					Directions.MessagesBundle = _messagesBundle;
				}
				return true;
			}
			catch
			{
				throw;
			}
			finally
			{
				lock (_lockCancelToken)
				{
					// Only the shared token is replaced; a token passed in by the caller is never
					// cancelled by CancelRouteCalculation.
					_cancellationToken = new CancellationToken ();
				} Repository.CurrentThreadRepository = oldRepo;
			}
		}

		public void CancelRouteCalculation ()
		{
			lock (_lockCancelToken)
			{
				// Skips tokens that have already been cancelled, so repeated calls cancel at most
				// once.
				if (_cancellationToken != null && !_cancellationToken.IsCancellationRequested)
				{
					_cancellationToken.Cancel ();
				}
			}
		}

		public void Dispose ()
		{
			CancelRouteCalculation ();
		}
	}
}
