/*
 * Shows one graph's gray region image in a window sized to that image, titled with the graph's
 * type and name, and disposes the shown bitmap and the image when the window closes.
 */
using System.Windows.Forms;
using Emgu.CV;
using Emgu.CV.Structure;

namespace Scan.Core.Control
{
    /// <summary>
    /// 查看图形窗口
    /// </summary>
    public class Viewer : Form
    {
        /// <summary>
        /// 图形区域图像
        /// </summary>
        private readonly Image<Gray, byte> image;

        /// <summary>
        /// 图片框
        /// </summary>
        private readonly PictureBox pictureBox;

        private Viewer(Image<Gray, byte> image, Graph graph)
        {
            this.image = image;
            this.pictureBox = new PictureBox() { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.CenterImage, Image = image.Bitmap };
            this.Text = "查看图形 " + graph.Type + " " + graph.Property.Name;
            this.ClientSize = image.Size;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Controls.Add(this.pictureBox);
        }

        /// <summary>
        /// 创建查看窗口
        /// </summary>
        /// <param name="image">图形区域图像</param>
        /// <param name="graph">图形</param>
        public static Viewer Instance(Image<Gray, byte> image, Graph graph)
        {
            // The window owns the image from here on and disposes it on close, so the caller must
            // not dispose it or use it after the window is closed.
            return new Viewer(image, graph);
        }

        /// <summary>
        /// 关闭时释放图像
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The base call comes first so that FormClosed handlers still see a live image before
            // both are disposed.
            base.OnFormClosed(e);
            this.pictureBox.Image.Dispose();
            this.image.Dispose();
        }
    }
}
