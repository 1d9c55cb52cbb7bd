/*
 * Template settings for one annotation type; DrawParameterCollection stores these keyed by Type
 * and copies the values onto each new Graph it creates.
 */
using System;
using System.Drawing;

namespace Scan.Core.Control
{
    public class DrawParameter
    {
        public Color Color { get; set; }

        public SolidBrush Brush { get; set; }

        public string Type { get; set; }

        public bool Fill { get; set; }

        public bool AutoResizeable { get; set; }

        public bool CanDoubleClick { get; set; }

        public bool IsDrawOnImage { get; set; }

        public float Width { get; set; }

        public bool IsRead { get; set; }

        public bool IsOnly { get; set; }

        public bool Enable { get; set; }

        public bool Visible { get; set; }

        public string Text { get; set; }
    }
}
