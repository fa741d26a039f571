/*
 * Times a block of code: ScopeTimer writes a Begin line to the debug output and starts a StopWatch
 * when built, then stops it and writes an End line when disposed, which suits a using block.
 * StopWatch accumulates elapsed wall-clock time from DateTime.Now across Start and Stop pairs and
 * can test whether a set wait time has passed.
 */
using System;

namespace Microsoft.MobileDevices.Utils
{
    public class ScopeTimer : IDisposable
    {
        private bool disposed = false;
        private string timerName;
        private StopWatch stopWatch = new StopWatch();

        public ScopeTimer( string timerName )
        {
            this.timerName = timerName;
            // This Debug.WriteLine overload treats the second argument as a category, so the
            // output reads "name: Begin".
            System.Diagnostics.Debug.WriteLine( "Begin", timerName );
            stopWatch.Start();
        }

        private void Destructor( bool finalizing )
        {
            // Only the Dispose path stops the watch and logs End; during finalization nothing is
            // written.
            if ( !finalizing )
            {
                stopWatch.Stop();
                System.Diagnostics.Debug.WriteLine( "End", timerName );
            }
        }

        public void Dispose()
        {
            if ( !disposed )
            {
                Destructor( false );
                GC.SuppressFinalize( this );
                // The flag makes repeated Dispose calls do nothing; otherwise a second Stop on the
                // watch would throw InvalidOperationException.
                disposed = true;
            }
        }

        ~ScopeTimer()
        {
            if ( !disposed )
            {
                Destructor( true );
                disposed = true;
            }
        }
    }

    public class StopWatch
    {
        #region Constructor

        public StopWatch()
        {
        }

        #endregion

        #region Override

        public override string ToString()
        {
            return "time elapsed = " + this.Elapsed.ToString();
        }

        #endregion


        #region Property

        // Get elapsed time.
        public TimeSpan Elapsed
        {
            get
            {
                TimeSpan elapsedTime = elapsed;

                // It the timer is running, include the current time between 'startTime' and now.
                if ( running )
                {
                    // While running, time since the last Start is added on top of completed
                    // intervals; for example 2 s stored plus 3 s in the current run gives 5 s.
                    elapsedTime += DateTime.Now - startTime;
                }

                return elapsedTime;
            }
        }

        #endregion


        #region Public Function

        // Start Stopwatch.
        public void Start()
        {
            if ( running )
            {
                throw new InvalidOperationException( "Can't Start StopWatch, it's already running" );
            }

            running = true;
            startTime = DateTime.Now;
        }

        // Start Stopwatch
        public void Start( TimeSpan waitTime )
        {
            this.Start();
            // The wait time is set only after Start succeeds, so calling this on a running watch
            // throws without changing the wait time.
            this.waitTime = waitTime;
        }

        // Stop Stopwatch
        public void Stop()
        {
            if ( !running )
            {
                throw new InvalidOperationException( "Can't Stop StopWatch, it's not running" );
            }

            // Stop timer and record the elapsed time.
            elapsed += DateTime.Now - startTime;
            running = false;
        }

        // Reset waiting
        public void Reset()
        {
            // Reset clears the accumulated time; if the watch is running it also restarts the
            // current interval, so timing continues from zero without stopping.
            if ( running )
            {
                // the timer is running, reset waiting time.
                startTime = DateTime.Now;
            }
            elapsed = TimeSpan.Zero;
        }

        // Check finish process.
        public bool Finished()
        {
            bool finish = false;

            // The comparison is strictly greater than; with the default wait of zero, Finished is
            // true as soon as any time has elapsed.
            if ( this.Elapsed > waitTime )
            {
                finish = true;
            }

            return finish;
        }

        #endregion

        #region Private Member

        /// <summary>
        /// startTime is meaningful only while running is true; Stop folds the open interval into
        /// elapsed.
        /// </summary>
        private DateTime startTime;
        private bool running;
        private TimeSpan waitTime = TimeSpan.Zero;
        private TimeSpan elapsed = TimeSpan.Zero;

        #endregion


    }
}
