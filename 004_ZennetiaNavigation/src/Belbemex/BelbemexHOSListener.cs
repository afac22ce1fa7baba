/*
 * Binds to an external service, found by intent action and package, and once connected polls it
 * with a status command every 60 seconds, posting each reply on the event bus wrapped in
 * BelbemexHOSData. Start binds the service. OnServiceConnected then gets the service interface,
 * refreshes at once, and creates or restarts the timer. OnServiceDisconnected and Stop halt the
 * timer, and Stop also unbinds. A refresh that throws still posts a BelbemexHOSData, built from
 * null, so subscribers always receive an update.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Com.Allera.Ignition.Communicator;
using Java.Lang;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;
using Timer = System.Timers.Timer;

namespace Zennetia.Navigation.Belbemex
{
    public class BelbemexHOSListener : Java.Lang.Object, IServiceConnection
    {
        private const string CommandGetHOSStatus = "cmd=hosstatus;version=2.0";
        /// <summary>
        /// Timer interval in milliseconds: 60000 ms is one minute.
        /// </summary>
        private const double IntervalPullHOS = 60000;
        private Timer _timer;
        private bool _isStarted;
        /// <summary>
        /// Timer ticks arrive on pool threads and RefreshHOS is public, so this lock keeps one
        /// command and post in flight at a time.
        /// </summary>
        private readonly object _lock = new object();
        private Context _context;
        private IEventBus _eventBus;

        private IIPCCommunicator _hosService;


        public BelbemexHOSListener(Context context, IEventBus eventBus)
        {
            _context = context;
            _eventBus = eventBus;
        }

        public void Start()
        {
            if (!_isStarted)
            {
                Intent intent = new Intent("com.allera.ignition.communicator.getData");
                intent.SetPackage("com.allera.ignition");
                try
                {
                    // _isStarted holds BindService's result. If binding returns false or throws,
                    // it stays false and Start can be called again.
                    _isStarted = _context.BindService(intent, this, Bind.AutoCreate);
                }
                catch (System.Exception ex)
                {
                    Logger.Log(ex.Message);
                }
            }
        }

        public void Stop()
        {
            if (_isStarted)
            {
                _timer?.Stop();
                _context.UnbindService(this);
                _isStarted = false;
            }
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            _hosService = IIPCCommunicatorStub.AsInterface(service);
            Logger.Log("Connected to the Belbemex HOS Service.");

            // The first connection creates the timer. A reconnect reuses the timer that
            // OnServiceDisconnected stopped.
            if (_hosService != null && _timer == null)
            {
                RefreshHOS();
                _timer = new Timer();
                _timer.Interval = IntervalPullHOS;
                _timer.Elapsed += (s, e) => { RefreshHOS(); };
                _timer.Enabled = true;
            }
            else if (_hosService != null)
            {
                RefreshHOS();
                _timer.Start();
            }
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            Logger.Log("Disconncted Belbemex HOS Service.");
            _timer?.Stop();
        }

        public void RefreshHOS()
        {
            try
            {
                if (_hosService != null)
                {
                    lock (_lock)
                    {
                        var hosData = new BelbemexHOSData(_hosService.SendCommandToServer(CommandGetHOSStatus));
                        _eventBus.Post(hosData);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Posting data built from null tells subscribers the pull failed.
                var hosData = new BelbemexHOSData(null);
                _eventBus.Post(hosData);
                Logger.Log(e.Message);
            }
        }

    }
}
