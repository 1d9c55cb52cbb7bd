/*
 * Holds one question's option regions, keyed by option name, and the options detected as marked.
 * Result joins the marked option keys in sorted order, so keys "C" and "A" give "AC", or "#" when
 * none are marked.
 */
using Scan.Core.Control;
using System.Collections.Generic;
using System.Linq;

namespace Scan.Core
{
    public class Question
    {
        public Dictionary<string, int> OptionResult
        {
            get
            {
                return optionResult;
            }
        }

        public int Index { get; set; }

        public string Name { get; set; }

        public Dictionary<string, Graph> Rect
        {
            get
            {
                return rect;
            }
            set
            {
                rect = value;
            }
        }

        public int DanDuoXuan { get; set; }

        /// <summary>
        /// Only the keys of OptionResult matter here. Callers fill the dictionary, because the
        /// property returns the live instance.
        /// </summary>
        public string Result
        {
            get
            {
                if (optionResult.Count <= 0)
                {
                    return "#";
                }
                return string.Join("", optionResult.Keys.OrderBy(x => x).ToArray());
            }
        }

        public int ChooseIndex { get; set; }

        private Dictionary<string, Graph> rect = new Dictionary<string, Graph>();
        private readonly Dictionary<string, int> optionResult = new Dictionary<string, int>();
    }
}
