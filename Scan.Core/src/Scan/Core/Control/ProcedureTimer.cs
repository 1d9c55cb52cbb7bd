/*
 * Repeating timer whose ticks never overlap: each Elapsed stops the underlying timer, runs
 * ProcedureElapsed, then restarts only if Start was called and Stop has not been since, so the
 * interval counts from the end of each run. It starts out disabled until Start.
 */
using System.ComponentModel;
using System.Timers;

namespace Scan.Core.Control
{
    public class ProcedureTimer : System.Timers.Timer
    {
        private bool running = false;

        private readonly object sync = new object();

        /// <summary>
        ///  过程执行事件
        /// </summary>
        [Category("时间触发"), Description("过程执行时间触发器")]
        public event ElapsedEventHandler ProcedureElapsed;

        public ProcedureTimer()
        {
            InitializeComponent();
        }

        private void ProcedureTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            base.Stop();
            ProcedureElapsed?.Invoke(sender, e);
            // Checked and restarted under the lock that Stop() takes, so a Stop() from another
            // thread cannot fall between the two.
            lock (sync)
            {
                if (running)
                {
                    base.Start();
                }
            }
        }


        public new void Start()
        {
            // Set before starting so the restart check after the first tick sees it.
            running = true;
            base.Start();
        }

        public new void Stop()
        {
            lock (sync)
            {
                this.running = false;
                base.Stop();
            }
        }

        private void InitializeComponent()
        {
            ((ISupportInitialize)(this)).BeginInit();
            // 
            // ProcedureTimer
            // 
            this.Enabled = false;
            this.Elapsed += new ElapsedEventHandler(this.ProcedureTimer_Elapsed);
            ((ISupportInitialize)(this)).EndInit();
        }

    }
}
