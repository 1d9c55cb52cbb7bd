// Stand-in for NTwain's DataSource and its capabilities (see TwainSession.cs).
using System;
using NTwain.Data;

namespace NTwain
{
    /// <summary>
    /// The one scanner. Its Name and ProductFamily are the environment variable TWAIN_SOURCE when
    /// it is set.
    /// </summary>
    public class DataSource
    {
        private readonly TwainSession session;

        internal DataSource(TwainSession session)
        {
            this.session = session;
            this.Name = Environment.GetEnvironmentVariable("TWAIN_SOURCE") ?? "TWAIN Stand-in";
            this.ProductFamily = this.Name;
        }

        public string Name { get; }

        public string ProductFamily { get; }

        public Capabilities Capabilities { get; } = new Capabilities();

        /// <summary>
        /// Opens the source: state 3 to 4.
        /// </summary>
        public ReturnCode Open()
        {
            return this.session.OpenSource(this);
        }

        /// <summary>
        /// Closes the source: state 4 to 3.
        /// </summary>
        public ReturnCode Close()
        {
            return this.session.CloseSource();
        }

        /// <summary>
        /// Starts feeding the pages (state 4 to 5). Without its own user interface the source
        /// cannot run, so NoUI fails when CapUIControllable is not supported.
        /// </summary>
        public ReturnCode Enable(SourceEnableMode mode, bool modal, IntPtr windowHandle)
        {
            if (mode == SourceEnableMode.NoUI && !this.Capabilities.CapUIControllable.IsSupported)
            {
                return ReturnCode.Failure;
            }
            return this.session.StartTransfers();
        }
    }

    public class Capabilities
    {
        public Capability<BoolType> CapIndicators { get; } = new Capability<BoolType>();
        public Capability<BoolType> CapAutoFeed { get; } = new Capability<BoolType>();
        public Capability<BoolType> CapFeederEnabled { get; } = new Capability<BoolType>();
        public Capability<BoolType> ICapAutomaticBorderDetection { get; } = new Capability<BoolType>();
        public Capability<BoolType> ICapBackRotate180_HUAGAO { get; } = new Capability<BoolType>();
        public Capability<TWFix32> ICapRotation { get; } = new Capability<TWFix32>();
        public Capability<OrientationType_Cannon> ICapOrientation_Cannon { get; } = new Capability<OrientationType_Cannon>();
        public Capability<BoolType> ICapAutomaticRotate { get; } = new Capability<BoolType>();
        public Capability<OrientationType> ICapOrientation { get; } = new Capability<OrientationType>();
        public Capability<FilterType> ICapFilter { get; } = new Capability<FilterType>();
        public Capability<BoolType> CapDuplexEnabled { get; } = new Capability<BoolType>();
        public Capability<TWFix32> ICapBrightness { get; } = new Capability<TWFix32>();
        public Capability<TWFix32> ICapXResolution { get; } = new Capability<TWFix32>();
        public Capability<TWFix32> ICapYResolution { get; } = new Capability<TWFix32>();
        public Capability<AutoSize> ICapAutoSize { get; } = new Capability<AutoSize>();
        public Capability<PixelType> ICapPixelType { get; } = new Capability<PixelType>();
        public Capability<BoolType> CapUIControllable { get; } = new Capability<BoolType>();
    }

    /// <summary>
    /// Remembers the value set on it; null until one is set.
    /// </summary>
    public class Capability<T> where T : struct
    {
        public bool IsSupported { get; set; } = true;

        public T? Value { get; private set; }

        public ReturnCode SetValue(T value)
        {
            this.Value = value;
            return ReturnCode.Success;
        }
    }
}
