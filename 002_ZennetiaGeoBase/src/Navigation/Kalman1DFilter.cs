/*
 * Tracks one scalar quantity with a Kalman-style filter whose state holds value, velocity and
 * acceleration, and whose covariance is kept as four doubles. Reset must run first to set the
 * noise terms, the gain cap and the starting value. Each Update then predicts forward by dt and
 * grows the covariance. It blends measured and optional device velocity, then corrects the state
 * by a capped gain. PredictValue extrapolates without changing state, using a running average of
 * real seconds between updates for optional smoothing toward the last prediction.
 */
using System;

namespace Zennetia.GeoBase.Navigation
{
    internal class Kalman1DFilter
    {
        #region Constants

        private const double TimeUntilStopsAcceleration = 1;
        private const double TimeUntilDecelerates = 2;
        private const double DecelerationPercentagePerSecond = 0.25;
        /// <summary>
        /// Update mixes a supplied velocity at 0.6 with the velocity derived from consecutive
        /// measurements at 0.4. When no velocity is supplied, both parts equal the measured one.
        /// </summary>
        private const double DeviceVelocityWeighting = 0.6;
        private const double MeasuredVelocityWeighting = 0.4;

        #endregion

        #region Member Variables

        /// <summary>
        /// Index 0 is the value, 1 the velocity and 2 the acceleration.
        /// </summary>
        readonly double[] _state = new double[3];
        /// <summary>
        /// Entries in row order: Reset sets 0 and 3 to the initial variance and 1 and 2 to zero,
        /// and each Update shrinks all four by the same gain.
        /// </summary>
        readonly double[] _covariance = new double[4];
        readonly double[] _minimalCovariance = new double[4];

        private double _minimalInnovativeCovariance;
        private double _maximumGain;
        private double _incrementTotals;

        private int _numIncrements;

        DateTime _timeOfLastUpdate;

        private double _previousPredictionForCurrentValue;
        private bool _hasPreviousPrediction;

        #endregion

        #region Setup

        public Kalman1DFilter()
        {
            UsesAcceleration = true;
            UsesSmoothing = true;
        }

        #endregion

        #region Properties

        public double Value
        {
            get { return _state[0]; }
            set { _state[0] = value; }
        }
        public double Velocity { get { return _state[1]; } }
        /// <summary>
        /// With acceleration disabled, Update still changes the stored acceleration, but this
        /// property returns 0, so PredictValue ignores it.
        /// </summary>
        public double Acceleration { get { return UsesAcceleration ? _state[2] : 0; } }
        public bool UsesAcceleration { get; set; }
        public bool UsesSmoothing { get; set; }

        public double LastGain { get; protected set; }

        /// <summary>
        /// Extrapolates in pieces. Acceleration applies for at most the first second, and the
        /// velocity reached then carries on for up to one more second. Past two seconds, motion
        /// continues at 25% per second deceleration for at most 4 seconds. Example with value 0,
        /// velocity 10, acceleration 2 and dt 3: the first second gives 11, the new velocity 12
        /// adds 12, and the third second adds 12 - 0.25*12/2 = 10.5, for a total of 33.5.
        /// </summary>
        public double PredictValue(double dt)
        {
            var accelerationTime = Math.Min(dt, TimeUntilStopsAcceleration);
            var predicted = Value + accelerationTime*Velocity;
            predicted += accelerationTime*accelerationTime*Acceleration/2;

            var newVelocity = Velocity + Acceleration*TimeUntilStopsAcceleration;

            if (dt > TimeUntilStopsAcceleration)
            {
                var constantVelocityTime = Math.Min(dt - TimeUntilStopsAcceleration, TimeUntilStopsAcceleration);
                predicted += newVelocity*constantVelocityTime;
            }

            if (dt > TimeUntilDecelerates)
            {
                var decelerationTime = Math.Min(dt - TimeUntilDecelerates, 4);
                predicted += newVelocity*decelerationTime -
                             DecelerationPercentagePerSecond*newVelocity*decelerationTime*decelerationTime/2;
            }

            // Only for calls sooner than the average update interval. The ratio runs from 1 at dt
            // 0 down to 0 at the average interval, pulling short-range readings toward the
            // prediction stored by the last Update.
            if (UsesSmoothing && _hasPreviousPrediction && dt < AverageUpdateFrequency)
            {
                var smoothingRatio = 1 - (dt/AverageUpdateFrequency);
                predicted += (_previousPredictionForCurrentValue - Value)*smoothingRatio;
            }

            return predicted;
        }

        /// <summary>
        /// Uses the same position covariance growth as Update, without storing it.
        /// </summary>
        public double Variance(double dt)
        {
            return _covariance[0] + dt*(_covariance[2] + _covariance[1]) +
                   dt*dt*_covariance[3] + _minimalCovariance[0];
        }

        #endregion

        #region Interface

        public void Reset(double qx, double qv, double r, double pd, double maxGain, double ix)
        {
            _minimalCovariance[0] = qx;
            _minimalCovariance[1] = qv;
            _minimalInnovativeCovariance = r;

            _covariance[0] = pd;
            _covariance[3] = pd;
            _covariance[1] = 0;
            _covariance[2] = 0;

            _state[0] = ix;
            _state[1] = 0;
            _state[2] = 0;

            _maximumGain = maxGain;

            // Seeds the interval average as one second over one sample.
            _incrementTotals = 1;
            _numIncrements = 1;

            _timeOfLastUpdate = DateTime.Now;
        }

        /// <summary>
        /// A dmdt of Double.MaxValue means no device velocity, and the measured velocity is then
        /// used for both weights. Returns the corrected value.
        /// </summary>
        public double Update(double m, double dt, double dmdt = Double.MaxValue)
        {
            UpdateAverageFrequency();

            // Kept so the measured velocity is the change from the last corrected value, not from
            // the prediction.
            var previousValue = _state[0];

            _state[0] = PredictValue(dt);

            // Stored after prediction but before correction, for the smoothing step in
            // PredictValue.
            _previousPredictionForCurrentValue = _state[0];
            _hasPreviousPrediction = true;

            _covariance[0] = _covariance[0] + dt*(_covariance[2] + _covariance[1]) +
                             dt*dt*_covariance[3] + _minimalCovariance[0];
            _covariance[1] = _covariance[1] + dt*_covariance[3] + _minimalCovariance[1];
            _covariance[2] = _covariance[2] + dt*_covariance[3] + _minimalCovariance[2];
            _covariance[3] = _covariance[3] + _minimalCovariance[3];

            var res = m - _state[0];

            var measuredVelocity = (m - previousValue)/dt;
            var trueVelocity = (dmdt == Double.MaxValue) ? measuredVelocity : dmdt;

            var newVelocity = (measuredVelocity*MeasuredVelocityWeighting + trueVelocity*DeviceVelocityWeighting);

            var deltaResidual = newVelocity - _state[1];
            var accelerationResidual = (deltaResidual/dt) - _state[2];

            // The gain is prior variance over prior variance plus measurement noise, then capped.
            // For example, 0.0001 against noise 0.00001 gives about 0.91, which a cap of 0.4
            // clips.
            var total = _covariance[0] + _minimalInnovativeCovariance;
            var gain = _covariance[0]/total;

            if (gain > _maximumGain)
                gain = _maximumGain;

            LastGain = gain;

            _state[0] += res*gain;
            _state[1] += deltaResidual*gain;

            // When the velocity correction opposes the current velocity, the acceleration residual
            // applies in full; otherwise it is scaled by the gain.
            var progressingNormally = (deltaResidual*_state[1] < 0);

            _state[2] += accelerationResidual*(progressingNormally ? 1 : gain);

            for (var i = 0; i < 4; i++)
                _covariance[i] = _covariance[i] - gain*_covariance[i];

            return _state[0];
        }

        private void UpdateAverageFrequency()
        {
            var timeNow = DateTime.Now;
            // Uses wall-clock seconds between calls, not dt, so the average reflects how often
            // Update is actually called.
            _incrementTotals += timeNow.Subtract(_timeOfLastUpdate).TotalSeconds;
            _numIncrements += 1;
            _timeOfLastUpdate = DateTime.Now;
        }

        private double AverageUpdateFrequency
        {
            get { return _incrementTotals/_numIncrements; }
        }

        #endregion
    }
}
