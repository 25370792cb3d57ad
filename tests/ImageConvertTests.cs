/*
 * Checks how ImageConvert turns a picture stream into a one-bit page raster by drawing pictures in
 * memory, converting them, and comparing page size and raster bits with worked numbers. In the
 * raster a set bit is a dark pixel, bits run from the high bit of each byte, and a row takes
 * width/8 bytes. Pictures are scaled to the page width with their aspect ratio kept, and failures
 * surface as MyException and add lines to BRLog.log.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using BRLog;
using Xunit;

namespace BRImage.Tests
{
    public class ImageConvertTests
    {
        /// <summary>
        /// A white PNG picture with its left half painted in the given colour
        /// </summary>
        static MemoryStream Picture(int width, int height, Color left)
        {
            var stream = new MemoryStream();
            using (var bmp = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                using (var brush = new SolidBrush(left))
                {
                    // width/2 rounds down, so an odd width leaves the middle column white.
                    g.FillRectangle(brush, 0, 0, width / 2, height);
                }
                bmp.Save(stream, ImageFormat.Png);
            }
            // The stream is rewound so ImageConvert reads the PNG from its start.
            stream.Position = 0;
            return stream;
        }

        static int DarkPixels(byte[] data)
        {
            int n = 0;
            foreach (byte b in data)
            {
                // Counts set bits by shifting right until none is left, e.g. 0xA0 gives 2.
                for (int v = b; v != 0; v >>= 1) n += v & 1;
            }
            return n;
        }

        [Fact]
        public void HalfBlackPictureGivesLeftHalfSetAtFaxWidth()
        {
            // 864 is half of the default 1728, so the picture is doubled: 10 rows become 20, each
            // 1728/8 = 216 bytes, and the black half fills the first 108 bytes of every row.
            using (var conv = new ImageConvert(Picture(864, 10, Color.Black)))
            {
                byte[] data = conv.GetImageRasterBytes();
                Assert.Equal(20, conv.ImageHeight);
                Assert.Equal(20 * 216, data.Length);
                for (int i = 0; i < data.Length; i++)
                {
                    Assert.Equal(i % 216 < 108 ? 0xFF : 0x00, data[i]);
                }
            }
        }

        [Theory]
        [InlineData(2048, 2048, 256)]
        [InlineData(1000, 1728, 216)]
        public void WidthIsAFaxLineWidthOr1728(int asked, int width, int rowBytes)
        {
            // A width of 1000 falls back to 1728, and the height follows the 200x10 ratio:
            // 2048*10/200 = 102.4, truncated to 102, which equals 2048/20.
            using (var conv = new ImageConvert(Picture(200, 10, Color.Black)))
            {
                conv.ImageWidth = asked;
                byte[] data = conv.GetImageRasterBytes();
                Assert.Equal(width, conv.ImageWidth);
                Assert.Equal(width / 20, conv.ImageHeight);
                Assert.Equal(conv.ImageHeight * rowBytes, data.Length);
            }
        }

        [Fact]
        public void OneBitPictureAtFaxWidthIsNotScaled()
        {
            var stream = new MemoryStream();
            using (var bmp = new Bitmap(1728, 5, PixelFormat.Format1bppIndexed))
            {
                BitmapData bd = bmp.LockBits(new Rectangle(0, 0, 1728, 5), ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
                // Stride is 216 bytes here because 1728/8 is already a multiple of four, so the
                // buffer covers exactly the five rows.
                byte[] white = new byte[bd.Stride * 5];
                for (int i = 0; i < white.Length; i++) white[i] = 0xFF;
                // In the default 1-bit palette a clear bit is black, so 0x7F darkens only the
                // first pixel; the raster flips the sense and shows it as 0x80 with one set bit.
                white[0] = 0x7F;
                System.Runtime.InteropServices.Marshal.Copy(white, 0, bd.Scan0, white.Length);
                bmp.UnlockBits(bd);
                bmp.Save(stream, ImageFormat.Bmp);
            }
            stream.Position = 0;
            using (var conv = new ImageConvert(stream))
            {
                byte[] data = conv.GetImageRasterBytes();
                Assert.Equal(5, conv.ImageHeight);
                Assert.Equal(5 * 216, data.Length);
                Assert.Equal(0x80, data[0]);
                Assert.Equal(1, DarkPixels(data));
            }
        }

        [Fact]
        public void ScaledWhitePictureHasNoDarkPixel()
        {
            using (var conv = new ImageConvert(Picture(100, 50, Color.White)))
            {
                Assert.Equal(0, DarkPixels(conv.GetImageRasterBytes()));
                // 100x50 scaled to 1728 wide gives 1728*50/100 = 864 rows.
                Assert.Equal(864, conv.ImageHeight);
            }
        }

        [Fact]
        public void FailuresThrowMyExceptionAndAreLogged()
        {
            // Four bytes are no image format, so the constructor itself fails.
            Assert.Throws<MyException>(() => new ImageConvert(new MemoryStream(new byte[] { 1, 2, 3, 4 })));

            string log = Path.Combine(AppContext.BaseDirectory, "BRLog.log");
            // Counting lines first lets the assertion see a line appended by the call made after
            // Dispose.
            long before = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
            var conv = new ImageConvert(Picture(100, 50, Color.White));
            conv.Dispose();
            Assert.Throws<MyException>(() => conv.GetImageRasterBytes());
            Assert.True(File.ReadAllLines(log).Length > before);
        }
    }
}
