/*
 * Wraps an NTwain session for image scanning. Init creates the session, subscribes to its state,
 * error, transfer-ready and data events and opens the data source manager; a source must then be
 * open on Twain (TWAIN state 4) before StartScan writes the capabilities from TwainSettings and
 * enables it. Session events are passed on to this component's events, with native transfer data
 * decoded into an Image first and remaining transfers cancelled once StopScan has set the stop
 * flag. Free steps the session back down to state 2.
 */
using NTwain;
using NTwain.Data;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;

namespace Scan.Core.Control
{
    /// <summary>
    /// Twain控件
    /// </summary>
    public partial class TwainControl : Component
    {
        /// <summary>
        /// TWain会话对象
        /// </summary>
        private TwainSession _twain;
        /// <summary>
        /// 主动停止扫描
        /// </summary>
        private bool _stopScan;

        /// <summary>
        /// TWain会话对象
        /// </summary>
        public TwainSession Twain => _twain;

        /// <summary>
        /// 构造对象
        /// </summary>
        public TwainControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 创建对象
        /// </summary>
        /// <param name="container"></param>
        public TwainControl(IContainer container)
        {
            // Registering with the container lets the container dispose this component along with
            // its other members.
            container.Add(this);
            InitializeComponent();
        }

        /// <summary>
        /// 初始化Twain对象
        /// </summary>
        public void Init()
        {
            // The session is created for the image data group only; each call replaces the
            // previous session object.
            _twain = new TwainSession(DataGroups.Image);
            // Set ahead of Open() below so the data source manager choice is in place when it is
            // loaded.
            PlatformInfo.Current.PreferNewDSM = false;
            _twain.StateChanged += new EventHandler(TwainStateChanged);
            _twain.TransferError += new EventHandler<TransferErrorEventArgs>(TwainTransferError);
            _twain.DataTransferred += new EventHandler<DataTransferredEventArgs>(TwainDataTransferred);
            _twain.TransferReady += new EventHandler<TransferReadyEventArgs>(TwainTransferReady);

            // Captures the calling thread's context so NTwain raises the session events there;
            // calling Init from the UI thread keeps handlers on that thread.
            _twain.SynchronizationContext = SynchronizationContext.Current;
            // Below state 3 the data source manager is not open yet, so Open() moves the session
            // to state 3.
            if (this._twain.State < 3)
            {
                this._twain.Open();
            }
        }
        /// <summary>
        /// 手动停止扫描
        /// </summary>
        public void StopScan()
        {
            // Only raises the flag; the next TransferReady reads it and cancels the remaining
            // transfers, and StartScan clears it again.
            this._stopScan = true;
        }

        /// <summary>
        /// 开始扫描
        /// </summary>
        /// <param name="handle">影响父窗口</param>
        /// <param name="settings">扫描配置</param>
        /// <returns></returns>
        public ReturnCode StartScan(IntPtr handle, TwainSettings settings)
        {
            // Stays Failure unless a source is open (state 4); in any other state nothing is
            // configured and nothing is enabled.
            ReturnCode capturing = ReturnCode.Failure;
            if (this._twain.State == 4)
            {
                // Feeder, indicator and border settings are written for every source before the
                // source-specific rotation handling.
                this._twain.CurrentSource.Capabilities.CapIndicators.SetValue(settings.CapIndicators);
                this._twain.CurrentSource.Capabilities.CapAutoFeed.SetValue(settings.CapAutoFeed);
                this._twain.CurrentSource.Capabilities.CapFeederEnabled.SetValue(settings.CapFeederEnabled);
                this._twain.CurrentSource.Capabilities.ICapAutomaticBorderDetection.SetValue(settings.ICapAutomaticBorderDetection);

                // Rotation is set per source family: this name-matched family first turns off its
                // own back-side rotate capability, then maps the four orientations to 0, 90, 180
                // or 270 degrees; any other orientation value leaves rotation unset.
                if (this._twain.CurrentSource.Name.Contains("HUAGOSCAN"))
                {
                    this._twain.CurrentSource.Capabilities.ICapBackRotate180_HUAGAO.SetValue(BoolType.False);
                    if (settings.ICapOrientation == OrientationType.Rotate0)
                    {
                        this._twain.CurrentSource.Capabilities.ICapRotation.SetValue(0f);
                    }
                    else if (settings.ICapOrientation == OrientationType.Rotate90)
                    {
                        this._twain.CurrentSource.Capabilities.ICapRotation.SetValue(90f);
                    }
                    else if (settings.ICapOrientation == OrientationType.Rotate180)
                    {
                        this._twain.CurrentSource.Capabilities.ICapRotation.SetValue(180f);
                    }
                    else if (settings.ICapOrientation == OrientationType.Rotate270)
                    {
                        this._twain.CurrentSource.Capabilities.ICapRotation.SetValue(270f);
                    }
                }
                else if (this._twain.CurrentSource.ProductFamily.ToLower().Contains("canon") || this._twain.CurrentSource.ProductFamily.ToLower().Contains("dr-g2000"))
                {
                    if (settings.ICapOrientation == OrientationType.Rotate0)
                    {
                        this._twain.CurrentSource.Capabilities.ICapOrientation_Cannon.SetValue(OrientationType_Cannon.Auto);
                    }
                    else if (settings.ICapOrientation == OrientationType.Rotate90)
                    {
                        this._twain.CurrentSource.Capabilities.ICapOrientation_Cannon.SetValue(OrientationType_Cannon.Landscape80);
                    }
                    else if (settings.ICapOrientation == OrientationType.Rotate180)
                    {
                        this._twain.CurrentSource.Capabilities.ICapOrientation_Cannon.SetValue(OrientationType_Cannon.Rotated180);
                    }
                    else if (settings.ICapOrientation == OrientationType.Rotate270)
                    {
                        this._twain.CurrentSource.Capabilities.ICapOrientation_Cannon.SetValue(OrientationType_Cannon.RotatedLeft90);
                    }
                    this._twain.CurrentSource.Capabilities.ICapAutomaticRotate.SetValue(settings.ICapAutomaticRotate);
                }
                else if (this._twain.CurrentSource.Name.Contains("KODAK"))
                {
                    if (settings.ICapOrientation == OrientationType.Rotate0)
                    {
                        this._twain.CurrentSource.Capabilities.ICapRotation.SetValue(0f);
                    }
                    else if (settings.ICapOrientation == OrientationType.Rotate90)
                    {
                        this._twain.CurrentSource.Capabilities.ICapRotation.SetValue(90f);
                    }
                    else if (settings.ICapOrientation == OrientationType.Rotate180)
                    {
                        this._twain.CurrentSource.Capabilities.ICapRotation.SetValue(180f);
                    }
                    else if (settings.ICapOrientation == OrientationType.Rotate270)
                    {
                        this._twain.CurrentSource.Capabilities.ICapRotation.SetValue(270f);
                    }
                }
                else
                {
                    // Sources matching no family get the standard orientation capability plus
                    // automatic rotation.
                    this._twain.CurrentSource.Capabilities.ICapOrientation.SetValue(settings.ICapOrientation);
                    this._twain.CurrentSource.Capabilities.ICapAutomaticRotate.SetValue(settings.ICapAutomaticRotate);
                }
                this._twain.CurrentSource.Capabilities.ICapFilter.SetValue(settings.ICapFilter);
                this._twain.CurrentSource.Capabilities.CapDuplexEnabled.SetValue(settings.CapDuplexEnabled);
                this._twain.CurrentSource.Capabilities.ICapBrightness.SetValue(settings.ICapBrightness);
                // One resolution value drives both axes, so 300 in settings gives 300 × 300.
                this._twain.CurrentSource.Capabilities.ICapXResolution.SetValue(settings.ICapResolution);
                this._twain.CurrentSource.Capabilities.ICapYResolution.SetValue(settings.ICapResolution);
                this._twain.CurrentSource.Capabilities.ICapAutoSize.SetValue(AutoSize.Auto);
                this._twain.CurrentSource.Capabilities.ICapPixelType.SetValue(settings.ICapPixelType);
                // Cleared just before enabling so a StopScan from an earlier run cannot cancel
                // this one.
                this._stopScan = false;
                // The UI is hidden only when the source reports CapUIControllable as supported and
                // ShowUI is false; otherwise the source's own UI is shown even if ShowUI is false.
                // The second argument asks for a non-modal enable, parented to handle.
                if (this._twain.CurrentSource.Capabilities.CapUIControllable.IsSupported && !settings.ShowUI)
                {
                    //不显示UI
                    capturing = this._twain.CurrentSource.Enable(SourceEnableMode.NoUI, false, handle);
                }
                else
                {
                    //显示UI
                    capturing = this._twain.CurrentSource.Enable(SourceEnableMode.ShowUI, false, handle);
                }
            }
            // Either Failure from the state check or the code returned by Enable.
            return capturing;
        }

        /// <summary>
        /// 释放Twain
        /// </summary>
        public void Free()
        {
            // Steps down in order: closing an open source moves it from 4 to 3, which lets the
            // next check close the manager; a session still above 2, such as one at state 6
            // mid-transfer, skips both and is forced down to 2.
            if (this._twain != null)
            {
                if (this._twain.State == 4)
                {
                    this._twain.CurrentSource.Close();
                }
                if (this._twain.State == 3)
                {
                    this._twain.Close();
                }
                if (this._twain.State > 2)
                {
                    this._twain.ForceStepDown(2);
                }
            }
        }

        /// <summary>
        /// 状态改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void TwainStateChanged(object sender, EventArgs e)
        {
            //如果订阅了状态改变事件，则执行它
            StateChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// 转换错误
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void TwainTransferError(object sender, TransferErrorEventArgs e)
        {
            //如果订阅了转换错误事件，则执行它
            TransferError?.Invoke(sender, e);
        }

        /// <summary>
        /// 扫描数据处理
        /// </summary>
        /// <remarks></remarks>
        protected void TwainDataTransferred(object sender, DataTransferredEventArgs e)
        {
            // Only transfers with native data raise DataTransferred. The stream is not closed here
            // because GDI+ needs it for as long as the Image is used. Each call hands a new Image
            // to the subscriber to dispose; with no subscriber, nothing is decoded.
            if (e.NativeData != IntPtr.Zero)
            {
                //直接读取非托管数据
                System.IO.Stream stream = e.GetNativeImageStream();
                // A null stream means there is nothing to decode, so no event is raised.
                if (stream != null && DataTransferred != null)
                {
                    // The stream is left open because the decoded Image keeps reading from it.
                    Image img = Image.FromStream(stream);
                    // 如果订阅了数据转换事件，则执行它
                    DataTransferred?.Invoke(sender, e, img);
                }
            }
        }

        /// <summary>
        /// 转换准备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void TwainTransferReady(object sender, TransferReadyEventArgs e)
        {
            //标记手动停止
            e.CancelAll = _stopScan;
            //如果订阅了转换准备事件，则执行它
            TransferReady?.Invoke(sender, e);
        }

        /// <summary>
        /// 状态改变
        /// </summary>
        public event EventHandler StateChanged;
        /// <summary>
        /// 转换错误
        /// </summary>
        public event EventHandler<TransferErrorEventArgs> TransferError;
        /// <summary>
        /// Adds the decoded Image to NTwain's arguments so subscribers get both the raw transfer
        /// details and a ready bitmap.
        /// </summary>
        public delegate void DataTransferrEventHandler(object sender, DataTransferredEventArgs e, Image image);
        /// <summary>
        /// 数据转换
        /// </summary>
        public event DataTransferrEventHandler DataTransferred;
        /// <summary>
        /// 准备转换
        /// </summary>
        public event EventHandler<TransferReadyEventArgs> TransferReady;
    }


    /// <summary>
    /// Twain参数
    /// </summary>
    public class TwainSettings
    {
        /// <summary>
        /// No initializer, so the enum's default value is written to the source unless the caller
        /// sets it.
        /// </summary>
        public BoolType CapIndicators { get; set; }
        /// <summary>
        /// Feeder, auto-feed and border detection default to True and the filter to None; the
        /// properties without initializers keep their type's default.
        /// </summary>
        public BoolType CapAutoFeed { get; set; } = BoolType.True;
        public BoolType CapFeederEnabled { get; set; } = BoolType.True;
        public BoolType ICapAutomaticBorderDetection { get; set; } = BoolType.True;
        public FilterType ICapFilter { get; set; } = FilterType.None;
        public BoolType ICapAutomaticRotate { get; set; }
        public BoolType CapDuplexEnabled { get; set; }
        /// <summary>
        /// Sent unchanged as ICapBrightness by StartScan.
        /// </summary>
        public TWFix32 ICapBrightness { get; set; }
        /// <summary>
        /// No initializer; StartScan sends this single value for both X and Y resolution.
        /// </summary>
        public TWFix32 ICapResolution { get; set; }
        /// <summary>
        /// Only the four fixed rotations are translated for the name-matched source families; other
        /// sources receive this value directly.
        /// </summary>
        public OrientationType ICapOrientation { get; set; }
        public PixelType ICapPixelType { get; set; }
        /// <summary>
        /// Honoured only when the source supports CapUIControllable; otherwise the source UI is
        /// shown anyway.
        /// </summary>
        public Boolean ShowUI { get; set; }
        public TwainSettings() { }
    }
}
