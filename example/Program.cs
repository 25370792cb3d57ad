using System;
using System.IO;
using System.Text;
using BRImage;
using BRLog;

namespace Example
{
    /// <summary>
    /// Turns a picture into a fax page raster, writes it beside the picture as PICTURE.pbm, and
    /// prints the bytes of a TIFF header and of the page's ImageWidth entry.
    /// Usage: dotnet run --project example -- PICTURE [WIDTH]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: dotnet run --project example -- PICTURE [WIDTH]");
                return 2;
            }
            try
            {
                using (FileStream file = File.OpenRead(args[0]))
                using (ImageConvert conv = new ImageConvert(file))
                {
                    if (args.Length > 1)
                    {
                        conv.ImageWidth = int.Parse(args[1]);
                    }
                    byte[] data = conv.GetImageRasterBytes();
                    Console.WriteLine("page: " + conv.ImageWidth + " x " + conv.ImageHeight + ", raster " + data.Length + " bytes");

                    // At the fax widths a row is exactly width/8 bytes, so the raster is P4's body.
                    string pbm = args[0] + ".pbm";
                    using (FileStream outFile = File.Create(pbm))
                    {
                        byte[] header = Encoding.ASCII.GetBytes("P4\n" + conv.ImageWidth + " " + conv.ImageHeight + "\n");
                        outFile.Write(header, 0, header.Length);
                        outFile.Write(data, 0, data.Length);
                    }
                    Console.WriteLine("wrote " + pbm);

                    IfhStruct ifh = new IfhStruct();
                    ifh.SetByteOrder(new byte[] { (byte)'I', (byte)'I' });
                    ifh.SetVesion(new byte[] { 42, 0 });
                    ifh.SetFirstIfdPos(new byte[] { 8, 0, 0, 0 });
                    ifh.Join();
                    Console.WriteLine("TIFF header:      " + Hex(ifh.GetAllBytes()));

                    DEStruct de = new DEStruct();
                    de.SetTagId(new byte[] { 0, 1 });
                    de.SetType(new byte[] { 3, 0 });
                    de.SetLength(new byte[] { 1, 0, 0, 0 });
                    de.SetValue(new byte[] { (byte)conv.ImageWidth, (byte)(conv.ImageWidth >> 8) });
                    de.Join();
                    Console.WriteLine("ImageWidth entry: " + Hex(de.GetAllBytes()));
                }
                return 0;
            }
            catch (MyException ex)
            {
                Console.WriteLine("error: " + ex.Message);
                return 1;
            }
        }

        static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", " ");
        }
    }
}
