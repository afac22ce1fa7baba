/*
 * Matrix calculation contracts that add cancellation to row events: the streaming form also raises
 * events while calculating and once calculated, and the calculator works on the row span firstRow
 * to lastRow for the given stops and partition.
 */
#region Using Directives

using System;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internal.Routing;

using Zennetia.GeoBase.Concurrency;

#endregion

namespace Zennetia.GeoBase.InternalAPI.Routing
{
    internal interface IStreamingMatrix : IRowCalculator, ICancellable
    {
        event EventHandler<MatrixEventArgs> MatrixCalculated;
        event EventHandler<MatrixEventArgs> MatrixCalculating;
    }

    internal interface IMatrixCalculator : IRowCalculator, ICancellable
    {
        #region Methods

        /// <summary>
        /// Calls CalculateExceptConstraints and ApplyConstraints.
        /// </summary>
        void Calculate(RouteStop[] stops, uint firstRow, uint lastRow, uint partition);

        #endregion
    }
}
