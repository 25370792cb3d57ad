/*
 * Holds the pieces of a Tiff file header and its image file directory as raw byte arrays, plus a
 * string form of each directory entry and a bag of decoded image properties. The header and each
 * directory entry keep their fields as separate arrays and also as one combined buffer; Join
 * copies the fields into that buffer in file order, so call it after setting the fields and before
 * reading GetAllBytes. Clone on the header, directory and entry types gives a deep copy whose
 * arrays and lists are not shared with the source. Getters and setters pass array and list
 * references through without copying.
 */
using System;
using System.Collections.Generic;

namespace BRImage
{
    /// <summary>
    /// Tiff图片的文件头
    /// </summary>
    public class IfhStruct
         : ICloneable
    {
        /// <summary>
        /// Sized for the 8-byte header, which is exactly the 2 + 2 + 4 bytes of the three field
        /// arrays below, so Join fills it completely.
        /// </summary>
        private byte[] _AllBytes = new byte[ByteLength.Ifh];
        private byte[] _ByteOrder = new byte[2];
        private byte[] _Vesion = new byte[2];
        private byte[] _FirstIfdPos = new byte[4];

        public byte[] GetAllBytes()
        {
            return _AllBytes;
        }
        /// <summary>
        /// The given array is stored as is, and Join later writes into it; if it is shorter than 8
        /// bytes, Join throws ArgumentException from Array.Copy.
        /// </summary>
        public void SetAllBytes(byte[] value)
        {
            _AllBytes = value;
        }

        public byte[] GetByteOrder()
        {
            return this._ByteOrder;
        }
        public void SetByteOrder(byte[] value)
        {
            this._ByteOrder = value;
        }

        public byte[] GetVesion()
        {
            return _Vesion;
        }
        public void SetVesion(byte[] value)
        {
            _Vesion = value;
        }

        public byte[] GetFirstIfdPos()
        {
            return _FirstIfdPos;
        }
        public void SetFirstIfdPos(byte[] value)
        {
            _FirstIfdPos = value;
        }

        /// <summary>
        /// Every array is cloned, so changing the copy's bytes never affects this instance; since
        /// byte is a value type, Array.Clone already yields fully independent data.
        /// </summary>
        public System.Object Clone()
        {            
            return new IfhStruct
            {
                _AllBytes = (byte[])_AllBytes.Clone(),
                _ByteOrder = (byte[])_ByteOrder.Clone(),
                _Vesion = (byte[])_Vesion.Clone(),
                _FirstIfdPos = (byte[])_FirstIfdPos.Clone()
            };
        }
        /// <summary>
        /// Lays the fields out back to back: byte order at 0–1, version at 2–3, first directory
        /// offset at 4–7. The bytes are copied verbatim with no swapping, so each field must
        /// already be in the file's byte order. If a setter stored a longer array, e.g. a 3-byte
        /// version, the total becomes 9 and the last copy throws.
        /// </summary>
        public void Join()
        {
            int index = 0;

            Array.Copy(_ByteOrder, 0, _AllBytes, index, _ByteOrder.Length);
            index += _ByteOrder.Length;

            Array.Copy(_Vesion, 0, _AllBytes, index, _Vesion.Length);
            index += _Vesion.Length;

            Array.Copy(_FirstIfdPos, 0, _AllBytes, index, _FirstIfdPos.Length);
        }
    }
    /// <summary>
    /// Tiff图片的目录文件块(IFD)
    /// </summary>
    public class IfdStruct
        : ICloneable
    {
        /// <summary>
        /// This field and the two lists start as null, and Clone dereferences all three, so they
        /// must be set before cloning or it throws NullReferenceException.
        /// </summary>
        private byte[] _AllBytes = null;
        private List<DEStruct> _Des = null;
        private List<DevalueStruct> _DEValues = null;
        /// <summary>
        /// Two-byte field whose name says it holds the number of directory entries, which in the
        /// Tiff layout comes before the entries; 87 is the four-byte offset of the next directory.
        /// </summary>
        private byte[] _DELength = new byte[2];
        private byte[] _NextIfdPos = new byte[4];

        public byte[] GetAllBytes()
        {
            return _AllBytes;
        }
        public void SetAllBytes(byte[] value)
        {
            _AllBytes = value;
        }

        public IList<DEStruct> Des
        {
            get { return _Des; }
        }
        /// <summary>
        /// The argument is cast to List&lt;DEStruct&gt;, so another IList implementation such as an
        /// array throws InvalidCastException, while null passes. The list itself is kept, so later
        /// changes by the caller show through Des.
        /// </summary>
        public void SetDes(IList<DEStruct> value)
        {
            _Des = (List<DEStruct>)value;
        }

        public IList<DevalueStruct> DEValues
        {
            get { return _DEValues; }
        }
        public void SetDEValues(IList<DevalueStruct> value)
        {
            _DEValues = (List<DevalueStruct>)value;
        }

        public byte[] GetDELength()
        {
            return _DELength;
        }
        public void SetDELength(byte[] value)
        {
            _DELength = value;
        }

        public byte[] GetNextIfdPos()
        {
            return _NextIfdPos;
        }
        public void SetNextIfdPos(byte[] value)
        {
            _NextIfdPos = value;
        }

        /// <summary>
        /// Each entry and each string value is cloned through its own Clone into new lists, so the
        /// copy shares no entry objects with this directory.
        /// </summary>
        public Object Clone()
        {
            IfdStruct s = new IfdStruct();
            s._AllBytes = (byte[])_AllBytes.Clone();

            s._Des = new List<DEStruct>();
            foreach (DEStruct o in this._Des)
            {
                s._Des.Add((DEStruct)o.Clone());
            }

            s._DEValues = new List<DevalueStruct>();
            foreach (DevalueStruct o in this._DEValues)
            {
                s._DEValues.Add((DevalueStruct)o.Clone());
            }

            s._DELength = (byte[])_DELength.Clone();
            s._NextIfdPos = (byte[])_NextIfdPos.Clone();

            return s;
        }        
    }

    /// <summary>
    /// Tiff图片的目录索引(DE)
    /// </summary>
    public class DEStruct
        : ICloneable
    {
        /// <summary>
        /// 12 bytes, matching tag 2 + type 2 + count 4 + value 4 from the field arrays below.
        /// </summary>
        private byte[] _AllBytes = new byte[ByteLength.IfdDEContent];
        private byte[] _TagId = new byte[2];
        private byte[] _DEType = new byte[2];
        private byte[] _Length = new byte[4];
        private byte[] _Value = new byte[4];

        /// <summary>
        /// DE在文件中的偏移位置(根据Offset和4字节的Value区域的值解析此DE项的详细内容)
        /// </summary>
        private long _Offset = 0;
        /// <summary>
        /// Clone copies this position, but Join does not write it, so it never appears in AllBytes.
        /// </summary>
        public long Offset
        {
            get { return this._Offset; }
            set { this._Offset = value; }
        }
        public byte[] GetAllBytes()
        {
            return _AllBytes;
        }
        public void SetAllBytes(byte[] value)
        {
            _AllBytes = value;
        }

        /// <summary>
        /// 字段名
        /// </summary>
        public byte[] GetTagId()
        {
            return _TagId;
        }
        public void SetTagId(byte[] value)
        {
            _TagId = value;
        }

        /// <summary>
        /// 值类型
        /// </summary>
        public byte[] GetDEType()
        {
            return _DEType;
        }
        /// <summary>
        /// Setter that pairs with GetDEType; it replaces the stored array reference.
        /// </summary>
        public void SetType(byte[] value)
        {
            this._DEType = value;
        }

        /// <summary>
        /// DEContent项的长度(注意它的值在DE文件里是保存值的个数不是字节数)
        /// </summary>
        public byte[] GetLength()
        {
            return _Length;
        }
        public void SetLength(byte[] value)
        {
            _Length = value;
        }

        /// <summary>
        /// 值或值偏移地址
        /// </summary>
        public byte[] GetValue()
        {
            return _Value;
        }
        public void SetValue(byte[] value)
        {
            _Value = value;
        }
        public object Clone()
        {
            return new DEStruct
            {
                _Offset = this._Offset,
                _AllBytes = (byte[])_AllBytes.Clone(),
                _TagId = (byte[])_TagId.Clone(),
                _DEType = (byte[])_DEType.Clone(),
                _Length = (byte[])_Length.Clone(),
                _Value = (byte[])_Value.Clone()
            };
        }
        /// <summary>
        /// Layout of one 12-byte entry: tag at 0–1, type at 2–3, count at 4–7, value or offset at
        /// 8–11. As with the header, bytes are copied unchanged, and oversized field arrays make
        /// Array.Copy throw.
        /// </summary>
        public void Join()
        {
            int index = 0;
            Array.Copy(_TagId, 0, _AllBytes, index, _TagId.Length);
            index += this._TagId.Length;

            Array.Copy(this._DEType, 0, this._AllBytes, index, this._DEType.Length);
            index += this._DEType.Length;

            Array.Copy(this._Length, 0, this._AllBytes, index, this._Length.Length);
            index += this._Length.Length;

            Array.Copy(this._Value, 0, this._AllBytes, index, this._Value.Length);
        }
    }

    /// <summary>
    /// 图片的DE属性值(中间表示数据)
    /// </summary>
    public class DevalueStruct
        : ICloneable
    {
        /// <summary>
        /// Every field of this entry form is a string, so Offset, Length and Value are textual
        /// forms rather than numbers.
        /// </summary>
        private string _Offset;
        public string Offset
        {
            get { return _Offset; }
            set { _Offset = value; }
        }

        private string _TagId;
        public string TagId
        {
            get { return _TagId; }
            set { _TagId = value; }
        }

        private string _DEType;
        public string DEType
        {
            get { return this._DEType; }
            set { this._DEType = value; }
        }

        private string _Length;
        public string Length
        {
            get { return _Length; }
            set { _Length = value; }
        }

        private string _Value;
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        private string _Description;
        public string Description
        {
            get { return this._Description; }
            set { this._Description = value; }
        }        
        
        /// <summary>
        /// MemberwiseClone is enough here because every field is an immutable string, so the copy
        /// and the original cannot affect each other.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Flat holder for decoded image settings; unlike the types above it has no Clone and no byte
    /// buffer.
    /// </summary>
    public class ImagePropertyStruct
    {
        private int _ImageWidth;
        public int ImageWidth
        {
            get { return this._ImageWidth; }
            set {this._ImageWidth = value;}
        }

        private int _ImageHeigth;
        public int ImageHeigth
        {
            get { return this._ImageHeigth; }
            set {this._ImageHeigth = value;}
        }

        private CompressType _Compression;
        public CompressType Compression
        {
            get { return _Compression; }
            set { _Compression = value; }
        }

        /// <summary>
        /// The setter stores the caller's array, so the caller and this object see the same
        /// per-sample values.
        /// </summary>
        private int[] _BitsPerSample;
        public int[] GetBitsPerSample()
        {
            return _BitsPerSample;
        }
        public void SetBitsPerSample(int[] value)
        {
            _BitsPerSample = value;
        }


        private bool _PhotometricInterpretation;
        public bool PhotometricInterpretation
        {
            get { return _PhotometricInterpretation; }
            set { _PhotometricInterpretation = value; }
        }

        private int _FillOrder;
        public int FillOrder
        {
            get { return this._FillOrder; }
            set {this._FillOrder = value;}
        }

        /// <summary>
        /// Stored by reference; as the Tiff strip tags are laid out, index i here is read together
        /// with index i of the strip byte counts at 389.
        /// </summary>
        private long[] _StripOffsets;
        public long[] GetStripOffsets()
        {
            return _StripOffsets;
        }

        public void SetStripOffsets(long[] bytes)
        {
            _StripOffsets = bytes;
        }
        private int _SamplesPerPixel;
        public int SamplesPerPixel
        {
            get { return this._SamplesPerPixel; }
            set {this._SamplesPerPixel = value;}
        }

        private int _RowsPerStrip;
        public int RowsPerStrip
        {
            get { return _RowsPerStrip; }
            set { _RowsPerStrip = value; }
        }

        private long[] _StripByteCounts;
        public long[] GetStripByteCounts()
        {
            return _StripByteCounts;
        }

        public void SetStripByteCounts(long[] bytes)
        {
            _StripByteCounts = bytes;
        }

        private string _XResolution;
        public string XResolution
        {
            get { return _XResolution; }
            set { _XResolution = value; }
        }

        private string _YResolution;
        public string YResolution
        {
            get { return _YResolution; }
            set { _YResolution = value; }
        }

        private int _T4Option;
        public int T4Option
        {
            get { return _T4Option; }
            set { _T4Option = value; }
        }

        private int _ResolutionUnit;
        public int ResolutionUnit
        {
            get { return _ResolutionUnit; }
            set { _ResolutionUnit = value; }
        }

        private int _PageNumber;
        public int PageNumber
        {
            get { return _PageNumber; }
            set { _PageNumber = value; }
        }

        /// <summary>
        /// SetImageStripBuffs casts to List&lt;byte[]&gt;, so it throws InvalidCastException for
        /// any other IList; the list is kept without copying.
        /// </summary>
        private List<byte[]> _ImageStripBuffs;
        public IList<byte[]> ImageStripBuffs
        {
            get { return _ImageStripBuffs; }
        }
        public void SetImageStripBuffs(IList<byte[]> value)
        {
            _ImageStripBuffs = (List<byte[]>)value;
        }
    }

    /// <summary>
    /// Raw byte sizes of the fixed parts of a Tiff file
    /// </summary>
    public static class ByteLength
    {
        /// <summary>
        /// File header: byte order (2), version (2), first directory offset (4)
        /// </summary>
        public const int Ifh = 8;
        /// <summary>
        /// One directory entry: tag (2), type (2), count (4), value or offset (4)
        /// </summary>
        public const int IfdDEContent = 12;
    }

    /// <summary>
    /// Values of the Tiff Compression tag (259) for a fax page
    /// </summary>
    public enum CompressType
    {
        /// <summary>
        /// The numbers equal the Compression tag codes, so a tag value can be cast straight to this
        /// enum; an integer not listed, such as 5, casts without error to an unnamed value, so
        /// callers must check it.
        /// </summary>
        None = 1,
        /// <summary>
        /// CCITT one-dimensional, modified Huffman
        /// </summary>
        CCITT1D = 2,
        /// <summary>
        /// Group 3 fax (T.4)
        /// </summary>
        Group3Fax = 3,
        /// <summary>
        /// Group 4 fax (T.6)
        /// </summary>
        Group4Fax = 4
    }
}
