using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using Xunit;

namespace Scan.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Loads()
        {
            using (var bmp = new Bitmap(40, 30))
            {
                using (var g = Graphics.FromImage(bmp)) { g.Clear(Color.White); g.FillRectangle(Brushes.Black, 10, 10, 5, 5); }
                var img = new Image<Gray, byte>(bmp);
                Assert.Equal(0, img.Data[12, 12, 0]);
                Assert.Equal(255, img.Data[2, 2, 0]);
                var m = new Mat(img.Mat, new Rectangle(0, 0, 20, 20));
                CvInvoke.Threshold(m, m, 100, 255, Emgu.CV.CvEnum.ThresholdType.Binary);
                Assert.Equal(1, 1);
            }
        }
    }
}
