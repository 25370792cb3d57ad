/*
 * Loads an image from a stream and turns it into a packed one-bit-per-pixel raster at one of three
 * fixed widths. GetImageRasterBytes drives the work: CheckSize first scales the held bitmap to
 * ImageWidth and records the new height, then TransformToGray thresholds any bitmap that is not
 * already 1bpp, and the locked 1bpp bits are copied out and inverted. The instance owns the loaded
 * bitmap and frees it in Dispose. ImageWidth should be set before GetImageRasterBytes is called,
 * and ImageHeight stays 0 until that call.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.IO;
using BRLog;

namespace BRImage
{
    public class ImageConvert : IDisposable
    {

        int _ImageHeight;
        /// <summary>
        /// Target raster width in pixels; CheckSize replaces any value other than 1728, 2048 or
        /// 2432 with 1728.
        /// </summary>
        int _ImageWidth = 1728;
        /// <summary>
        /// Any failure to load the stream is rethrown as MyException carrying only the original
        /// message.
        /// </summary>
        public ImageConvert(System.IO.Stream imgbuf)
        {
            try
            {
                mbmp = new System.Drawing.Bitmap(imgbuf);

            }
            catch (Exception ex)
            {
                throw new MyException(ex.Message);
            }
        }
        public void Dispose()
        {
            if (mbmp != null)
            {

                mbmp.Dispose();
            }

        }


        public Int32 ImageHeight
        {
            get { return _ImageHeight; }
            set { _ImageHeight = value; }
        }
        public Int32 ImageWidth
        {
            get { return _ImageWidth; }
            set { _ImageWidth = value; }

        }

        protected Bitmap mbmp;
        /// <summary>
        /// Returns Stride * Height bytes, rows top to bottom, each row padded to a multiple of 4
        /// bytes, with a set bit for a dark pixel; returns null when no bitmap is held. As a side
        /// effect the held bitmap may be replaced by its resized copy.
        /// </summary>
        public byte[] GetImageRasterBytes()
        {

            if (mbmp == null) return null; Bitmap bitsTmp = mbmp;

            byte[] data = null; try
            {
                // Must run first: it may swap mbmp for a resized bitmap, and bounds below is taken
                // from the result.
                CheckSize(ref mbmp);
                Rectangle bounds = new Rectangle(0, 0, mbmp.Width, mbmp.Height);

                if (mbmp.PixelFormat != PixelFormat.Format1bppIndexed)
                {
                    bitsTmp = TransformToGray(mbmp);
                }

                BitmapData bmpd =
                    bitsTmp.LockBits(bounds, ImageLockMode.ReadOnly, PixelFormat.Format1bppIndexed);

                data = new byte[bmpd.Stride * bmpd.Height];
                Marshal.Copy(bmpd.Scan0, data, 0, data.Length);

                // The 1bpp data from TransformToGray holds 1 for light pixels, so inverting every
                // byte makes 1 mean dark; padding bits at row ends are inverted along with them.
                for (int j = 0; j < data.Length; j++) data[j] = (byte)(255 - data[j]);
                bitsTmp.UnlockBits(bmpd);

            }
            catch (Exception ex)
            {
                Log.Write(ex.Message + ex.StackTrace);
                throw new MyException(ex.Message);
            }
            finally
            {
                // A temporary bitmap that differs from mbmp is freed here; mbmp itself stays with
                // the instance until Dispose.
                if (bitsTmp != mbmp)
                {
                    bitsTmp.Dispose();
                }
            }
            return data;
        }
        /// <summary>
        /// Scales bmp proportionally so its width equals ImageWidth. For example, an 864 x 1100
        /// source with ImageWidth 1728 gives sr = 2 and a 1728 x 2200 result. A source already at
        /// that width is left unchanged and only its height is recorded.
        /// </summary>
        public void CheckSize(ref Bitmap bmp)
        {
            try
            {
                if (ImageWidth != 1728 && ImageWidth != 2048 && ImageWidth != 2432)
                {
                    ImageWidth = 1728;
                }
                float sr = 1;
                if (bmp.Width != ImageWidth)
                {
                    sr = (float)ImageWidth / bmp.Width;
                }
                else
                {
                    ImageHeight = bmp.Height;
                    return;
                }
                // Convert.ToInt16 rounds to the nearest value and throws OverflowException when
                // the scaled height exceeds 32767, which surfaces as MyException.
                ImageHeight = Convert.ToInt16(bmp.Height * sr);
                // Bitmap(width, height) uses 32bpp ARGB, so a resized 1bpp source is no longer
                // 1bpp and is thresholded again in GetImageRasterBytes.
                using (Bitmap tmBmp = new Bitmap(ImageWidth, ImageHeight))
                {
                    Graphics g = Graphics.FromImage(tmBmp);
                    g.InterpolationMode = InterpolationMode.High;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.DrawImage(bmp, new Rectangle(0, 0, ImageWidth, ImageHeight), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                    g.Dispose();
                    // A clone is needed because tmBmp is disposed when the using block ends. The
                    // caller's previous bitmap is disposed once it is replaced.
                    Bitmap oldBmp = bmp;
                    bmp = (Bitmap)tmBmp.Clone();
                    oldBmp.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message + ex.StackTrace);
                throw new MyException(ex.Message);
            }
        }

        /// <summary>
        /// Thresholds img to black and white and returns a new 1bpp bitmap that the caller must
        /// dispose; img itself is left unchanged.
        /// </summary>
        public static Bitmap TransformToGray(Bitmap img)
        {
            try
            {
                using (Bitmap bp = new Bitmap(img.Width, img.Height))
                {
                    Graphics g = Graphics.FromImage(bp);
                    // Painting on white first makes transparent areas of img count as light.
                    g.Clear(Color.White);
                    g.DrawImage(img, new Rectangle(0, 0, bp.Width, bp.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
                    g.Dispose();
                    Int32 iblack = Color.FromArgb(128, 128, 128).ToArgb();
                    // Bytes per row are width/8 rounded up, then raised to a multiple of 4 to
                    // match the GDI+ stride of a 1bpp bitmap. Width 10 gives 2 bytes, padded to 4;
                    // width 1728 gives 216, which is already aligned.
                    Int32 iWid = bp.Width % 8 == 0 ? bp.Width / 8 : bp.Width / 8 + 1;
                    iWid = iWid % 4 == 0 ? iWid : (iWid / 4 + 1) * 4;

                    Int32 idataTotal = bp.Height * iWid;
                    Byte[] data = new Byte[idataTotal];

                    for (int j = 0; j < bp.Height; j++)
                    {
                        // Restarts the write position at the start of row j in the padded buffer.
                        idataTotal = j * iWid;
                        int iindex = 0;
                        int idatabyte = 0;
                        for (int i = 0; i < bp.Width; i++)
                        {
                            // ToArgb packs alpha into the high byte, so the comparison is signed.
                            // An opaque pixel is negative and is above the gray threshold only
                            // when its RGB value is larger.
                            if (bp.GetPixel(i, j).ToArgb() > iblack)
                            {
                                // Bits fill from the most significant end, so the leftmost pixel
                                // of each group of eight lands in bit 7.
                                idatabyte = idatabyte * 2 + 1;
                            }
                            else
                            {
                                idatabyte = idatabyte * 2;
                            }
                            iindex++;
                            if (iindex == 8)
                            {
                                data[idataTotal++] = (byte)idatabyte;
                                idatabyte = 0;
                                iindex = 0;
                            }
                        }
                        // A partial last byte is shifted left so its pixels still start at bit 7,
                        // with the unused low bits left at 0.
                        if (iindex > 0)
                        {
                            for (int k = iindex; k < 8; k++)
                            {
                                idatabyte = idatabyte * 2;
                            }
                            data[idataTotal++] = (byte)idatabyte;
                        }
                    }
                    using (Bitmap bp2 = new Bitmap(img.Width, img.Height, PixelFormat.Format1bppIndexed))
                    {
                        BitmapData bmpd = bp2.LockBits
                               (new Rectangle(0, 0, bp2.Width, bp2.Height), ImageLockMode.ReadWrite, PixelFormat.Format1bppIndexed);

                        // A single copy of the whole buffer relies on data having exactly the row
                        // layout of the locked bits.
                        Marshal.Copy(data, 0, bmpd.Scan0, data.Length);
                        bp2.UnlockBits(bmpd);
                        // Cloned because bp2 is disposed when the using block ends.
                        return (Bitmap)bp2.Clone();
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex.Message + ex.StackTrace);
                throw new MyException(ex.Message);
            }
        }



    }
}
