using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace Scan.Core.Control
{
    /// <summary>
    /// Panel with double buffering on; OnPaint draws a one-pixel border of BorderColor around it.
    /// </summary>
    public class BorderPanel : Panel
    {
        [Browsable(true)]
        [Description("边框颜色")]
        [Category("自定义分组")]
        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }
        private Color borderColor = SystemColors.Control;

        public BorderPanel()
        {
            // Double buffering cuts flicker when the panel is repainted during resizes.
            this.DoubleBuffered = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, this.borderColor, ButtonBorderStyle.Solid);
        }
    }
}
