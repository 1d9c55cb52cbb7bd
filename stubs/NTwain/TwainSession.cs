// Stand-in for NTwain (not served by any registry here): the TWAIN source manager with one
// scanner, a device that is not rebuilt. The scanner's feeder is the folder named by the
// environment variable TWAIN_FEEDER: its files, in name order, are the pages. States follow
// TWAIN's numbers: 2 loaded, 3 manager open, 4 source open, 5 enabled, 6 transfer ready,
// 7 transferring.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using NTwain.Data;

namespace NTwain
{
    public class TwainSession
    {
        private readonly object gate = new object();

        /// <summary>
        /// Counts the batches; stepping down ends the one that runs.
        /// </summary>
        private int batch;

        public TwainSession(DataGroups dataGroup)
        {
            this.State = 2;
            this.Source = new DataSource(this);
        }

        public event EventHandler StateChanged;

        public event EventHandler<TransferErrorEventArgs> TransferError;

        public event EventHandler<DataTransferredEventArgs> DataTransferred;

        public event EventHandler<TransferReadyEventArgs> TransferReady;

        public int State { get; private set; }

        /// <summary>
        /// Where the events are raised; without one they are raised on the transfer thread.
        /// </summary>
        public SynchronizationContext SynchronizationContext { get; set; }

        /// <summary>
        /// The one scanner, opened with its Open().
        /// </summary>
        public DataSource Source { get; }

        public DataSource CurrentSource { get; private set; }

        public ReturnCode Open()
        {
            return this.Step(2, 3);
        }

        public ReturnCode Close()
        {
            return this.Step(3, 2);
        }

        /// <summary>
        /// Steps down to the given state, ending a batch that runs.
        /// </summary>
        public ReturnCode ForceStepDown(int state)
        {
            lock (this.gate)
            {
                this.batch++;
            }
            while (this.State > state)
            {
                this.Step(this.State, this.State - 1);
            }
            if (this.State < 4)
            {
                this.CurrentSource = null;
            }
            return ReturnCode.Success;
        }

        internal ReturnCode OpenSource(DataSource source)
        {
            ReturnCode code = this.Step(3, 4);
            if (code == ReturnCode.Success)
            {
                this.CurrentSource = source;
            }
            return code;
        }

        internal ReturnCode CloseSource()
        {
            ReturnCode code = this.Step(4, 3);
            if (code == ReturnCode.Success)
            {
                this.CurrentSource = null;
            }
            return code;
        }

        /// <summary>
        /// Enables the source and feeds the pages on a worker thread.
        /// </summary>
        internal ReturnCode StartTransfers()
        {
            string feeder = Environment.GetEnvironmentVariable("TWAIN_FEEDER");
            string[] pages = Directory.Exists(feeder) ? Directory.GetFiles(feeder).OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];
            ReturnCode code = this.Step(4, 5);
            if (code == ReturnCode.Success)
            {
                int current = this.batch;
                new Thread(() => this.Transfer(pages, current)) { IsBackground = true }.Start();
            }
            return code;
        }

        private void Transfer(string[] pages, int current)
        {
            foreach (string page in pages)
            {
                if (!this.Advance(current, 6))
                {
                    return;
                }
                var ready = new TransferReadyEventArgs();
                this.Raise(() => this.TransferReady?.Invoke(this, ready));
                if (ready.CancelAll || !this.Advance(current, 7))
                {
                    break;
                }
                byte[] data;
                try
                {
                    data = File.ReadAllBytes(page);
                    using (System.Drawing.Image.FromStream(new MemoryStream(data)))
                    {
                    }
                }
                catch (Exception)
                {
                    this.Raise(() => this.TransferError?.Invoke(this, new TransferErrorEventArgs()));
                    continue;
                }
                using (var transferred = new DataTransferredEventArgs(data))
                {
                    this.Raise(() => this.DataTransferred?.Invoke(this, transferred));
                }
            }
            if (this.Advance(current, 5))
            {
                this.Advance(current, 4);
            }
        }

        /// <summary>
        /// Moves from one state to the next, or fails when the session is in another state.
        /// </summary>
        private ReturnCode Step(int from, int to)
        {
            lock (this.gate)
            {
                if (this.State != from)
                {
                    return ReturnCode.Failure;
                }
                this.State = to;
            }
            this.Raise(() => this.StateChanged?.Invoke(this, EventArgs.Empty));
            return ReturnCode.Success;
        }

        /// <summary>
        /// Moves a batch on to the given state, unless the batch has been ended.
        /// </summary>
        private bool Advance(int current, int to)
        {
            lock (this.gate)
            {
                if (current != this.batch)
                {
                    return false;
                }
                this.State = to;
            }
            this.Raise(() => this.StateChanged?.Invoke(this, EventArgs.Empty));
            return true;
        }

        private void Raise(Action raise)
        {
            SynchronizationContext context = this.SynchronizationContext;
            if (context == null)
            {
                raise();
            }
            else
            {
                context.Send(state => raise(), null);
            }
        }
    }

    public class PlatformInfo
    {
        public static PlatformInfo Current { get; } = new PlatformInfo();

        public bool PreferNewDSM { get; set; }
    }

    public class TransferErrorEventArgs : EventArgs
    {
    }

    public class TransferReadyEventArgs : EventArgs
    {
        /// <summary>
        /// Set by a handler to end the batch before this page.
        /// </summary>
        public bool CancelAll { get; set; }
    }

    /// <summary>
    /// One page: its file's bytes in native memory while the event is raised.
    /// </summary>
    public class DataTransferredEventArgs : EventArgs, IDisposable
    {
        private readonly int length;

        internal DataTransferredEventArgs(byte[] data)
        {
            this.length = data.Length;
            this.NativeData = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, this.NativeData, data.Length);
        }

        public IntPtr NativeData { get; private set; }

        public Stream GetNativeImageStream()
        {
            var data = new byte[this.length];
            Marshal.Copy(this.NativeData, data, 0, this.length);
            return new MemoryStream(data);
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal(this.NativeData);
            this.NativeData = IntPtr.Zero;
        }
    }
}
