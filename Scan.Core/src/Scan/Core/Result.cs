/*
 * Holds what recognizing one scanned sheet produced: whether a locator point was lost, the
 * objective answer string, the A/B card choice, a status message and code, per-question results
 * split into objective, subjective and optional groups, and the grayscale page images. The
 * DefaultValue attributes set no values, so AB and ResultMsg start null and Flag starts 0 until
 * assigned.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using System.Collections.Generic;
using System.ComponentModel;

namespace Scan.Core
{
    /// <summary>
    /// 扫描识别结果类
    /// </summary>
    public class Result
    {
        /// <summary>
        /// 是否存在定位点丢失
        /// </summary>
        public bool Loss { get; set; }

        /// <summary>
        /// 客观题答案，如：A,A,B,A,D
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// AB卡选择
        /// </summary>
        [DefaultValue("A")]
        public string AB { get; set; }

        /// <summary>
        /// 识别结果
        /// </summary>
        [DefaultValue("完成")]
        public string ResultMsg { get; set; }

        /// <summary>
        /// 图片识别异常代码
        /// </summary>
        [DefaultValue(0)]
        public int Flag { get; set; }

        /// <summary>
        /// 客观题结果
        /// </summary>
        public Dictionary<int, Question> ObjectQuestion
        {
            get { return _objectQuestion; }
            set { _objectQuestion = value; }
        }

        /// <summary>
        /// The three question dictionaries start empty rather than null, so results can be added
        /// directly; their setters still allow replacing them with another dictionary or null.
        /// </summary>
        private Dictionary<int, Question> _objectQuestion = new Dictionary<int, Question>();

        /// <summary>
        /// 主观题结果
        /// </summary>
        public Dictionary<int, Question> SubjectQuestion
        {
            get { return _subjectQuestion; }
            set { _subjectQuestion = value; }
        }

        private Dictionary<int, Question> _subjectQuestion = new Dictionary<int, Question>();

        /// <summary>
        /// 选做题结果
        /// </summary>
        public Dictionary<int, Question> ChooseQuestion
        {
            get { return _chooseQuestion; }
            set { _chooseQuestion = value; }
        }

        private Dictionary<int, Question> _chooseQuestion = new Dictionary<int, Question>();

        /// <summary>
        /// 试卷图片
        /// </summary>
        public Image<Gray, byte>[] Images { get; set; }
    }
}
