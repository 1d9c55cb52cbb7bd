/*
 * Holds the scanning and mark-recognition settings as plain get/set properties, each with its
 * default in a private field at the end of the class. Each property carries a Chinese
 * DescriptionAttribute, which reflection or TypeDescriptor can read for display. No setter checks
 * ranges or how values relate to each other, so any value assigned is kept as given.
 */
using System.ComponentModel;
namespace Scan.Model
{
    public class Parameter
    {
        /// <summary>
        /// Default true. The description advises manual loading when a joint exam has more than
        /// 100,000 people.
        /// </summary>
        [Description("自动加载学生信息，建议联考模式下人员10万人以上改为手动")]
        public bool AutoStudentInfo
        {
            get { return autoStudentInfo; }
            set { autoStudentInfo = value; }
        }
        /// <summary>
        /// Default 0.3. An input image whose width-to-height ratio differs from the expected one by
        /// more than this counts as two sheets fed together.
        /// </summary>
        [Description("录入图像最大宽高比率差，超过即为双张")]
        public decimal PaperSizeZoomRatio
        {
            get
            {
                return paperSizeZoomRatio;
            }
            set
            {
                paperSizeZoomRatio = value;
            }
        }
        /// <summary>
        /// Default 100. The largest gray difference allowed between filled bubbles on a
        /// multiple-choice item.
        /// </summary>
        [Description("多选最大允许灰度差")]
        public int MultiMaxDiff
        {
            get
            {
                return multiMaxDiff;
            }
            set
            {
                multiMaxDiff = value;
            }
        }
        /// <summary>
        /// Default 30. The largest gray difference allowed when a single-choice item looks filled
        /// more than once.
        /// </summary>
        [Description("单选多涂最大允许灰度差")]
        public int SingleMaxDiff
        {
            get
            {
                return singleMaxDiff;
            }
            set
            {
                singleMaxDiff = value;
            }
        }
        /// <summary>
        /// Default 0.4. The share of a bubble's area that must be filled for the mark to count.
        /// </summary>
        [Description("有效填涂面积比率")]
        public decimal RegRatio
        {
            get
            {
                return regRatio;
            }
            set
            {
                regRatio = value;
            }
        }
        /// <summary>
        /// Default 180. The gray threshold that a pixel must pass to count during recognition.
        /// </summary>
        [Description("默认识别有效灰度阀值")]
        public int RegThresholdValue
        {
            get
            {
                return regThresholdValue;
            }
            set
            {
                regThresholdValue = value;
            }
        }
        /// <summary>
        /// Default 0.4, which is lower than ABMinMatch's 0.8. The smallest match score accepted
        /// when locating a page image.
        /// </summary>
        [Description("图像定位最小匹配度")]
        public double PicLocateMinMatch
        {
            get
            {
                return picLocateMinMatch;
            }
            set
            {
                picLocateMinMatch = value;
            }
        }
        [Description("AB最小匹配度")]
        public double ABMinMatch
        {
            get
            {
                return abMinMatch;
            }
            set
            {
                abMinMatch = value;
            }
        }
        /// <summary>
        /// Default 150, the same as PointLocateMinGray.
        /// </summary>
        [Description("图像定位查找有效灰度")]
        public int PicLocateMinGray
        {
            get
            {
                return picLocateMinGray;
            }
            set
            {
                picLocateMinGray = value;
            }
        }
        /// <summary>
        /// Default 1.5, paired with PointSearchMinSquareRatio at 0.5, so by default a locating
        /// mark's area is searched between half and one and a half times its size. Nothing keeps
        /// the minimum below the maximum.
        /// </summary>
        [Description("定位点查找面积最大比率")]
        public decimal PointSearchMaxSquareRatio
        {
            get
            {
                return pointSearchMaxSquareRatio;
            }
            set
            {
                pointSearchMaxSquareRatio = value;
            }
        }
        [Description("定位点查找面积最小比率")]
        public decimal PointSearchMinSquareRatio
        {
            get
            {
                return pointSearchMinSquareRatio;
            }
            set
            {
                pointSearchMinSquareRatio = value;
            }
        }
        /// <summary>
        /// Pixels added above and below a bubble before reading; a negative value shrinks it.
        /// </summary>
        [Description("有效填涂高度缩进（正数扩大，负数缩小）")]
        public int BoardHeightOffset { get; set; }
        [Description("定位点查找有效灰度")]
        public int PointLocateMinGray
        {
            get
            {
                return pointLocateMinGray;
            }
            set
            {
                pointLocateMinGray = value;
            }
        }
        /// <summary>
        /// An auto-property with no initializer, so it starts at 0, like BoardHeightOffset, and
        /// leaves the bubble width unchanged.
        /// </summary>
        [Description("有效填涂宽度缩进（正数扩大，负数缩小）")]
        public int BoardWidthOffset { get; set; }
        /// <summary>
        /// Default 10. The largest number of papers sent in one upload.
        /// </summary>
        [Description("单次最大上传试卷份数")]
        public int MaxPaperCount
        {
            get
            {
                return maxPaperCount;
            }
            set
            {
                maxPaperCount = value;
            }
        }
        /// <summary>
        /// Default 150, which matches the value named in the description.
        /// </summary>
        [Description("默认扫描 Dpi：150")]
        public int Dpi
        {
            get
            {
                return dpi;
            }
            set
            {
                dpi = value;
            }
        }
        /// <summary>
        /// Stored as free text with the default "BlackAndWhite". The description lists
        /// BlackAndWhite, GreyScale and Colour as the accepted values, but the setter does not
        /// check them.
        /// </summary>
        [Description("默认扫描 ColorSetting：BlackAndWhite,可用值：BlackAndWhite（黑白），GreyScale（灰度），Colour（彩色）")]
        public string ColorSetting { get => colorSetting; set => colorSetting = value; }
        /// <summary>
        /// Default false. Controls whether the TWAIN driver's own dialog appears during a scan.
        /// </summary>
        [Description("扫描时是否显示TwainUI")]
        public bool ShowTwainUI { get => showTwainUI; set => showTwainUI = value; }
        /// <summary>
        /// These initializers supply every default the properties above return until a setter
        /// replaces it.
        /// </summary>
        private bool showTwainUI = false;
        private int pointLocateMinGray = 150;
        private decimal pointSearchMinSquareRatio = 0.5m;
        private decimal pointSearchMaxSquareRatio = 1.5m;
        private int picLocateMinGray = 150;
        private double picLocateMinMatch = 0.4;
        private int regThresholdValue = 180;
        private decimal regRatio = 0.4m;
        private int singleMaxDiff = 30;
        private int multiMaxDiff = 100;
        private decimal paperSizeZoomRatio = 0.3m;
        private int maxPaperCount = 10;
        private int dpi = 150;
        private string colorSetting = "BlackAndWhite";
        private bool autoStudentInfo = true;
        private double abMinMatch = 0.8;
    }
}
