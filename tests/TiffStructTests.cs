/*
 * Checks that the TIFF header and directory entry classes join their set fields into bytes in file
 * order, and that Clone gives copies whose arrays, entries and values can change without touching
 * the source. Getters hand back the stored arrays, so changes made through them show up after the
 * next Join.
 */
using System.Collections.Generic;
using BRImage;
using Xunit;

namespace BRImage.Tests
{
    public class TiffStructTests
    {
        [Fact]
        public void HeaderJoinsInFileOrderAndCloneIsIndependent()
        {
            var ifh = new IfhStruct();
            ifh.SetByteOrder(new byte[] { 0x49, 0x49 });
            ifh.SetVesion(new byte[] { 42, 0 });
            ifh.SetFirstIfdPos(new byte[] { 8, 0, 0, 0 });
            ifh.Join();
            // Byte order "II" for little-endian, version 42, and the first directory at offset 8,
            // just past this eight-byte header.
            byte[] expected = { 0x49, 0x49, 42, 0, 8, 0, 0, 0 };
            Assert.Equal(expected, ifh.GetAllBytes());

            var copy = (IfhStruct)ifh.Clone();
            copy.GetByteOrder()[0] = 0x4D;
            copy.SetFirstIfdPos(new byte[] { 0, 0, 0, 16 });
            copy.Join();
            Assert.Equal(new byte[] { 0x4D, 0x49, 42, 0, 0, 0, 0, 16 }, copy.GetAllBytes());
            Assert.Equal(expected, ifh.GetAllBytes());
            Assert.Equal(0x49, ifh.GetByteOrder()[0]);
        }

        static DEStruct WidthEntry()
        {
            var de = new DEStruct();
            // Tag 256 (ImageWidth) in little-endian order, type 3 (SHORT), count 1, value 0x06C0 =
            // 1728.
            de.SetTagId(new byte[] { 0x00, 0x01 });
            de.SetType(new byte[] { 3, 0 });
            de.SetLength(new byte[] { 1, 0, 0, 0 });
            de.SetValue(new byte[] { 0xC0, 0x06 });
            de.Join();
            return de;
        }

        [Fact]
        public void EntryJoinsTagTypeCountValueAndCloneIsIndependent()
        {
            var de = WidthEntry();
            // The two value bytes are padded with two zeros to fill the four-byte value field,
            // giving a twelve-byte entry.
            byte[] expected = { 0x00, 0x01, 3, 0, 1, 0, 0, 0, 0xC0, 0x06, 0, 0 };
            Assert.Equal(expected, de.GetAllBytes());

            de.Offset = 10;
            var copy = (DEStruct)de.Clone();
            // Clone carries Offset over as well as the byte fields.
            Assert.Equal(10, copy.Offset);
            copy.GetValue()[0] = 0x00;
            copy.SetLength(new byte[] { 2, 0, 0, 0 });
            copy.Join();
            Assert.Equal(new byte[] { 0x00, 0x01, 3, 0, 2, 0, 0, 0, 0x00, 0x06, 0, 0 }, copy.GetAllBytes());
            Assert.Equal(expected, de.GetAllBytes());
            Assert.Equal(0xC0, de.GetValue()[0]);
        }

        [Fact]
        public void DirectoryCloneCopiesEntriesAndValuesOneByOne()
        {
            var ifd = new IfdStruct();
            ifd.SetAllBytes(new byte[] { 1, 0 });
            ifd.SetDes(new List<DEStruct> { WidthEntry() });
            ifd.SetDEValues(new List<DevalueStruct> { new DevalueStruct { TagId = "256", Value = "1728" } });

            var copy = (IfdStruct)ifd.Clone();
            Assert.NotSame(ifd.Des, copy.Des);
            // The list is a new one, but the entry inside holds the same bytes.
            Assert.Equal(ifd.Des[0].GetAllBytes(), copy.Des[0].GetAllBytes());
            Assert.Equal("1728", copy.DEValues[0].Value);

            copy.Des[0].GetTagId()[0] = 0x03;
            copy.DEValues[0].Value = "2048";
            copy.GetAllBytes()[0] = 9;
            Assert.Equal(0x00, ifd.Des[0].GetTagId()[0]);
            Assert.Equal("1728", ifd.DEValues[0].Value);
            Assert.Equal(1, ifd.GetAllBytes()[0]);
        }

        [Fact]
        public void PagePropertiesCarryTheTiffCompressionValues()
        {
            // CompressType values match the TIFF Compression field codes 1 to 4.
            var page = new ImagePropertyStruct { Compression = CompressType.Group3Fax };
            Assert.Equal(3, (int)page.Compression);
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { (int)CompressType.None, (int)CompressType.CCITT1D,
                (int)CompressType.Group3Fax, (int)CompressType.Group4Fax });
        }
    }
}
