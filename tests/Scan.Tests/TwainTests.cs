/*
 * Drives TwainControl against the stubbed NTwain scanner, one test class instance per test: the
 * constructor makes a fresh feeder folder, publishes it in TWAIN_FEEDER and installs a Windows
 * Forms synchronization context, and Dispose undoes all three. A test puts pages in the feeder
 * with Feed, opens a session with Open, calls StartScan, then pumps messages with WaitFor until
 * the TWAIN state it expects is reached. It ends with Free. The states checked follow the TWAIN
 * numbering: 2 loaded, 3 manager open, 4 source open, 5 enabled, 6 transfer ready, 7 transferring.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NTwain.Data;
using Scan.Core.Control;
using Xunit;

namespace Scan.Tests
{
    /// <summary>
    /// TwainControl as a host runs it on its UI thread, against the scanner stand-in of stubs/NTwain.
    /// </summary>
    public class TwainTests : IDisposable
    {
        /// <summary>
        /// Captured before the constructor replaces it, so Dispose can put the previous context
        /// back.
        /// </summary>
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        /// <summary>
        /// The GUID in "N" form gives each test instance its own folder, so pages fed by one test
        /// never reach another.
        /// </summary>
        private readonly string feeder = Path.Combine(Path.GetTempPath(), "feeder-" + Guid.NewGuid().ToString("N"));

        public TwainTests()
        {
            // Set before any TwainControl is created, so a control made in a test sees a Windows
            // Forms context as current; WaitFor pumps its messages.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Directory.CreateDirectory(this.feeder);
            Environment.SetEnvironmentVariable("TWAIN_FEEDER", this.feeder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TWAIN_FEEDER", null);
            // Cleared as well, because the test that skips Open would otherwise inherit the source
            // name an earlier test set.
            Environment.SetEnvironmentVariable("TWAIN_SOURCE", null);
            Directory.Delete(this.feeder, true);
            SynchronizationContext.SetSynchronizationContext(this.context);
        }

        /// <summary>
        /// Puts pages of the given gray levels in the feeder, in name order.
        /// </summary>
        private void Feed(params int[] grays)
        {
            for (int i = 0; i < grays.Length; i++)
            {
                // The whole page is one gray level, so the pixel at (30, 20) read by the tests has
                // that level in its red channel.
                using (var page = new Bitmap(60, 40))
                {
                    using (Graphics g = Graphics.FromImage(page))
                    {
                        g.Clear(Color.FromArgb(grays[i], grays[i], grays[i]));
                    }
                    page.Save(Path.Combine(this.feeder, "page" + i + ".png"));
                }
            }
        }

        private static TwainControl Open(string source = null)
        {
            // A null source deletes the variable, so the stub's default source is used.
            Environment.SetEnvironmentVariable("TWAIN_SOURCE", source);
            var twain = new TwainControl();
            twain.Init();
            // Init must leave the session at state 3; opening the source then takes it to 4, which
            // StartScan needs.
            Assert.Equal(3, twain.Twain.State);
            twain.Twain.Source.Open();
            return twain;
        }

        private static void WaitFor(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls for up to ten seconds, running queued messages between short sleeps.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            // Checked again after the loop so that a timeout fails the test instead of passing
            // silently.
            Assert.True(done());
        }

        [Fact]
        public void TwainControlScansEveryPageOfTheFeederInOrder()
        {
            this.Feed(0, 100, 200);
            TwainControl twain = Open();
            var states = new List<int>();
            var pages = new List<Image>();
            twain.StateChanged += (sender, e) => states.Add(twain.Twain.State);
            twain.DataTransferred += (sender, e, image) => pages.Add(image);
            var settings = new TwainSettings { ICapResolution = 150f, ICapBrightness = 10f, ICapOrientation = OrientationType.Rotate90, ICapAutomaticRotate = BoolType.True, ICapPixelType = PixelType.Gray, CapDuplexEnabled = BoolType.True };

            Assert.Equal(ReturnCode.Success, twain.StartScan(IntPtr.Zero, settings));
            // The last recorded state, not the current one, is awaited, so the whole sequence of
            // StateChanged events has been seen.
            WaitFor(() => states.LastOrDefault() == 4);

            Assert.Equal(new[] { 0, 100, 200 }, pages.Select(p => (int)((Bitmap)p).GetPixel(30, 20).R));
            // Enabled (5), then one 6 and 7 pair for each of the three pages, back to 5 after the
            // last page, and finally 4 when the source is disabled.
            Assert.Equal(new[] { 5, 6, 7, 6, 7, 6, 7, 5, 4 }, states);
            NTwain.Capabilities capabilities = twain.Twain.CurrentSource.Capabilities;
            Assert.Equal(OrientationType.Rotate90, capabilities.ICapOrientation.Value);
            Assert.Equal(BoolType.True, capabilities.ICapAutomaticRotate.Value);
            // For the default source the orientation goes through ICapOrientation and ICapRotation
            // stays unset; filter and auto size get fixed values the settings never named.
            Assert.Null(capabilities.ICapRotation.Value);
            Assert.Equal(FilterType.None, capabilities.ICapFilter.Value);
            Assert.Equal(BoolType.True, capabilities.CapDuplexEnabled.Value);
            Assert.Equal((TWFix32)10f, capabilities.ICapBrightness.Value);
            Assert.Equal((TWFix32)150f, capabilities.ICapXResolution.Value);
            Assert.Equal((TWFix32)150f, capabilities.ICapYResolution.Value);
            Assert.Equal(AutoSize.Auto, capabilities.ICapAutoSize.Value);
            Assert.Equal(PixelType.Gray, capabilities.ICapPixelType.Value);

            twain.Free();
            // Free closes both the source and the manager, leaving the library only loaded.
            Assert.Equal(2, twain.Twain.State);
        }

        [Theory]
        [InlineData("HUAGOSCAN G100")]
        [InlineData("Canon DR-C225")]
        [InlineData("KODAK i2400")]
        public void EachSourceGetsItsOwnOrientationCapabilities(string source)
        {
            TwainControl twain = Open(source);
            Assert.Equal(ReturnCode.Success, twain.StartScan(IntPtr.Zero, new TwainSettings { ICapOrientation = OrientationType.Rotate270 }));
            WaitFor(() => twain.Twain.State == 4);
            NTwain.Capabilities capabilities = twain.Twain.CurrentSource.Capabilities;
            // Only the HUAGOSCAN source gets its back-side rotation set to False.
            Assert.Equal(source.StartsWith("HUAGOSCAN") ? BoolType.False : (BoolType?)null, capabilities.ICapBackRotate180_HUAGAO.Value);
            // Rotate270 becomes 270 degrees of ICapRotation, except on Canon, which uses its own
            // orientation value RotatedLeft90 and turns automatic rotation off.
            Assert.Equal(source.StartsWith("Canon") ? null : (TWFix32?)270f, capabilities.ICapRotation.Value);
            Assert.Equal(source.StartsWith("Canon") ? OrientationType_Cannon.RotatedLeft90 : (OrientationType_Cannon?)null, capabilities.ICapOrientation_Cannon.Value);
            Assert.Equal(source.StartsWith("Canon") ? BoolType.False : (BoolType?)null, capabilities.ICapAutomaticRotate.Value);
            Assert.Null(capabilities.ICapOrientation.Value);
            // No resolution was given, so both the X and Y resolution fields stay 0.
            Assert.Equal((TWFix32)0f, capabilities.ICapXResolution.Value);
            twain.Free();
        }

        [Fact]
        public void StartScanNeedsAnOpenSourceAndShowsTheUIWhenItCannotBeHidden()
        {
            var twain = new TwainControl();
            twain.Init();
            // With the source not yet open the session is at state 3, and StartScan fails.
            Assert.Equal(ReturnCode.Failure, twain.StartScan(IntPtr.Zero, new TwainSettings()));
            twain.Twain.Source.Open();
            Assert.Null(twain.Twain.CurrentSource.Capabilities.CapAutoFeed.Value);

            // The stand-in cannot run without its own UI when the UI is not controllable.
            twain.Twain.CurrentSource.Capabilities.CapUIControllable.IsSupported = false;
            Assert.Equal(ReturnCode.Success, twain.StartScan(IntPtr.Zero, new TwainSettings()));
            WaitFor(() => twain.Twain.State == 4);
            twain.Free();
            Assert.Equal(2, twain.Twain.State);
        }

        [Fact]
        public void StopScanEndsTheBatchAndAnUnreadablePageIsATransferError()
        {
            this.Feed(0, 100, 200);
            // Overwrites the second page with text, so it cannot be decoded.
            File.WriteAllText(Path.Combine(this.feeder, "page1.png"), "not an image");
            TwainControl twain = Open();
            var pages = new List<Image>();
            int errors = 0;
            twain.TransferError += (sender, e) => errors++;
            twain.DataTransferred += (sender, e, image) => pages.Add(image);

            twain.StartScan(IntPtr.Zero, new TwainSettings());
            WaitFor(() => twain.Twain.State == 4);
            Assert.Equal(1, errors);
            // The unreadable page raises one TransferError and is skipped; the pages on either
            // side still arrive in order.
            Assert.Equal(new[] { 0, 200 }, pages.Select(p => (int)((Bitmap)p).GetPixel(30, 20).R));

            pages.Clear();
            // Handlers run in the order they were added, so the collecting handler stores the
            // first page before StopScan ends the batch.
            twain.DataTransferred += (sender, e, image) => twain.StopScan();
            twain.StartScan(IntPtr.Zero, new TwainSettings());
            WaitFor(() => twain.Twain.State == 4);
            Assert.Single(pages);

            // Freed in the middle of a page, the session steps down to 2.
            twain.DataTransferred += (sender, e, image) => twain.Free();
            // The StopScan handler still fires before Free, in the same event.
            twain.StartScan(IntPtr.Zero, new TwainSettings());
            WaitFor(() => twain.Twain.State == 2);
        }
    }
}
