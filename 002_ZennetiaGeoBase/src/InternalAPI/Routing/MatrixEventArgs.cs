/*
 * Event data pairing a route matrix with its RouteMatrixType; both fields are set once in the
 * constructor and are read-only after that.
 */
using System;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
    public class MatrixEventArgs : EventArgs
    {
        public readonly IRouteMatrix Matrix;
        public readonly RouteMatrixType MatrixType;

        public MatrixEventArgs(IRouteMatrix matrix, RouteMatrixType matrixType)
        {
            this.Matrix = matrix;
            this.MatrixType = matrixType;
        }
    }
}
