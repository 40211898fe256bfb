using System.ServiceProcess;
using System.Threading;
using LoggerNet;

namespace syleZa
{
    /// <summary>
    /// Represents the shared hotels Microsoft Windows Service
    /// </summary>
    class WindowsService : ServiceBase
    {
        private Thread _mainThread; 
        private MessageHandler _messHandler;      
        private ManualResetEvent _pause;
       
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsService"/> class
        /// </summary>
        public WindowsService(string[] args)
        {
            // Configure the service isntallation
            this.ServiceName = "3cx Phone System for Hotel";
            this.CanStop = true;
            this.CanPauseAndContinue = true;
            _messHandler = new MessageHandler();
             _pause = new ManualResetEvent(false);

        }

       
        /// <summary>
        /// Main method
        /// </summary>
        static void Main(string[] args)
        {
            ServiceBase.Run(new WindowsService(args));
        }

        /// <summary>
        /// Releses the resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Service on start event handler
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            // when the service is not started create a new thread for message handling
            if (_mainThread == null || (_mainThread.ThreadState & (ThreadState.Unstarted | ThreadState.Stopped)) != 0)
            {
                _mainThread = new Thread(_messHandler.Initialize);
                // Background, so a still-running handler does not keep the process alive after the
                // service stops.
                _mainThread.IsBackground = true;
                
                Log.Info("Starting the service");
                // The running flag and the pause signal are set before Start so the handler begins
                // unpaused.
                _messHandler._running = true;
                // signal the event
                _pause.Set();
                _mainThread.Start(new Pair(_pause, this));
            }

            base.OnStart(args);
        }

        /// <summary>
        /// Service on stop event handler
        /// </summary>
        protected override void OnStop()
        {
            if ((_mainThread != null) && (_mainThread.IsAlive))
            {
                Log.Info("Service stopped");

                // The link is closed before the pause event is reset, so the handler is not left
                // waiting on a dead connection.
                _messHandler.CloseConnection();

                _pause.Reset();
            }

            // Asks the service control manager for 4 more seconds to finish stopping. Mono has no
            // such manager and throws NotImplementedException, which must not end the stop.
            try
            {
                this.RequestAdditionalTime(4000);
            }
            catch (System.NotImplementedException)
            {
            }
            base.OnStop();
            ExitCode = 0;

            Log.Info("Service Closed Successful");
        }

        /// <summary>
        /// Service on pause event handler
        /// </summary>
        protected override void OnPause()
        {            
            // Resetting the event blocks the handler the next time it waits on it.
            _pause.Reset();
            Log.Info("Service OnPause");
            
            base.OnPause();
        }
        /// <summary>
        /// Service on continue event handler
        /// </summary>
        protected override void OnContinue()
        {
            //if there is a thread and its state or'ed with waitsleep join is true
            //signal the pause event
            if ((_mainThread != null) && ((_mainThread.ThreadState & ThreadState.WaitSleepJoin) != 0))
            {
                _pause.Set();
                Log.Info("Services OnContinue");
            }

            base.OnContinue();
        }

        /// <summary>
        /// Service on shutdown event handler
        /// </summary>
        protected override void OnShutdown()
        {
            base.OnShutdown();
        }

        /// <summary>
        /// Service on customer command event handler
        /// </summary>
        protected override void OnCustomCommand(int command)
        {
            base.OnCustomCommand(command);
        }

        /// <summary>
        /// Service on power event handler 
        /// </summary>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            return base.OnPowerEvent(powerStatus);
        }

        /// <summary>
        /// Service on session change event handler
        /// </summary>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            base.OnSessionChange(changeDescription);
        }
    }
}
