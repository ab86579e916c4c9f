/*
 * Holds one byte array that callers fill and read at byte offsets. The Set* methods write integers
 * least significant byte first and strings as UTF-16 or UTF-8, and each returns the count of bytes
 * written so a caller can add it to its running offset; the Get* methods read values back. The
 * string, byte-array and Base64 overloads that take no offset replace the array rather than write
 * into it, handing the old one to PELNETOMemory.FreeUp first. PELNETORijndaelProvider.GetKeyAndIV
 * uses it to turn a GUID string into key and IV bytes, and Dispose releases the array the same
 * way.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using Welvatec.LTAuditor.Windows.Auditing.Utilities.Memory;

public class PELNETOMarshalBuffer : PELNETODisposableObject
{
    /// <summary>
    /// The only state. It is null until a constructor with an argument or a replacing Set* call
    /// gives it an array; while it is null, Length reports 0 and IndexOfByte returns -1, but the
    /// offset-based Get* and Set* methods need it set.
    /// </summary>
    private Byte[] _buffer;

    /// <summary>
    /// Leaves _buffer null, so a replacing call such as SetAnsiString(string) or
    /// SetByteArray(byte[]) must come before any offset-based write, as GetKeyAndIV does.
    /// </summary>
    public PELNETOMarshalBuffer() { }
    public PELNETOMarshalBuffer(int size)
    {
        _buffer = new Byte[size];
    }
    public PELNETOMarshalBuffer(Byte[] buffer)
    {
        // Keeps the caller's array itself rather than a copy, so writes through this object change
        // that array and Dispose hands it to PELNETOMemory.FreeUp.
        _buffer = buffer;
    }
    protected override void Dispose(bool disposing)
    {
        // The release runs only once: IsDisposed stops a second call from freeing again, and both
        // catch blocks swallow any failure so that base.Dispose below still runs.
        if (disposing && !IsDisposed)
        {
            try
            {
                if (_buffer != null)
                {
                    try
                    {
                        PELNETOMemory.FreeUp(_buffer);
                        _buffer = null;
                    }
                    catch { }
                }
            }
            catch { }
        }
        base.Dispose(disposing);
    }


    /// <summary>
    /// Scans linearly from offset to the end and returns the first index that holds the byte, or -1
    /// when nothing matches or no array is set. An offset at or past Length also gives -1, because
    /// the loop never runs.
    /// </summary>
    private int IndexOfByte(int offset, byte byteToSearch)
    {
        if (_buffer == null)
            return -1;

        for (int iter = offset; iter < _buffer.Length; iter++)
        {
            if (_buffer[iter] == byteToSearch)
                return iter;
        }

        return -1;
    }

    public int Length
    {
        get { return _buffer == null ? 0 : _buffer.Length; }
        // Replaces the array with a new zero-filled one of the given size and does not keep the
        // old contents, so setting 64 on a 36-byte buffer gives 64 zero bytes.
        set
        {
            if (_buffer != null)
            {
                PELNETOMemory.FreeUp(_buffer);
                _buffer = null;
            }

            _buffer = new Byte[value];
        }
    }

    public static long VarPtr(object objToGetPtrOf)
    {
        GCHandle handle = GCHandle.Alloc(objToGetPtrOf, GCHandleType.Pinned);
        long ptr = handle.AddrOfPinnedObject().ToInt64();
        handle.Free();
        return ptr;
    }
    public object ParseStruct(int offset, Type type)
    {
        // The buffer stays pinned until it is read, so the garbage collector cannot move it away
        // from the address VarPtr gives.
        GCHandle handle = GCHandle.Alloc(_buffer, GCHandleType.Pinned);
        try
        {
            IntPtr ptr = new IntPtr(VarPtr(_buffer) + offset);
            // Marshal.PtrToStructure reads as many bytes as the marshaled size of type from that
            // address, so offset plus that size has to stay within Length.
            return Marshal.PtrToStructure(ptr, type);
        }
        finally
        {
            handle.Free();
        }
    }
    /// <summary>
    /// Encodes as UTF-16 little-endian with no byte order mark, two bytes per char, so "abc" gives
    /// 6 bytes.
    /// </summary>
    public static byte[] GetStringBytes(string dataToConvert)
    {
        System.Text.UnicodeEncoding encoding = new System.Text.UnicodeEncoding();
        return encoding.GetBytes(dataToConvert);
    }
    /// <summary>
    /// Two nulls count as equal and one null as unequal. Otherwise the arrays have to match in
    /// length and then byte by byte, and the loop returns at the first difference.
    /// </summary>
    public static bool AreEqual(byte[] data1, byte[] data2)
    {
        if (data1 == null)
        {
            if (data2 != null)
                return false;
            return true;
        }
        else if (data2 == null)
            return false;

        int len1 = data1.Length;
        int len2 = data2.Length;

        if (len1 != len2)
            return false;

        for (int iter = 0; iter < len1; iter++)
        {
            if (data1[iter] != data2[iter])
                return false;
        }

        return true;
    }
    /// <summary>
    /// Returns the number of bytes written, as every Set* method does, so a caller can add it to
    /// its running offset.
    /// </summary>
    public int SetByte(Byte valueToSet, int offset)
    {
        System.Buffer.SetByte(_buffer, offset, valueToSet);
        return 1;
    }
    public Byte GetByte(int offset)
    {
        return Buffer.GetByte(_buffer, offset);
    }
    /// <summary>
    /// Writes the least significant byte first on any platform: 0x1234 at offset 0 gives 0x34 then
    /// 0x12. GetInt16 reads back with BitConverter in the machine's byte order.
    /// </summary>
    public int SetInt16(Int16 valueToSet, int offset)
    {
        Buffer.SetByte(_buffer, offset++, (Byte)valueToSet);
        Buffer.SetByte(_buffer, offset, (Byte)(valueToSet >> 8));
        return 2;
    }
    public Int16 GetInt16(int offset)
    {
        return BitConverter.ToInt16(_buffer, offset);
    }
    public int SetInt32(Int32 valueToSet, int offset)
    {
        Buffer.SetByte(_buffer, offset++, (Byte)valueToSet);
        Buffer.SetByte(_buffer, offset++, (Byte)(valueToSet >> 8));
        Buffer.SetByte(_buffer, offset++, (Byte)(valueToSet >> 16));
        Buffer.SetByte(_buffer, offset, (Byte)(valueToSet >> 24));
        return 4;
    }
    public Int32 GetInt32(int offset)
    {
        return BitConverter.ToInt32(_buffer, offset);
    }
    /// <summary>
    /// Uses the same order over eight bytes, with byte k holding bits 8k to 8k+7, so
    /// 0x0102030405060708 is stored as 08 07 06 05 04 03 02 01.
    /// </summary>
    public int SetInt64(Int64 valueToSet, int offset)
    {
        Buffer.SetByte(_buffer, offset++, (byte)valueToSet);
        Buffer.SetByte(_buffer, offset++, (byte)(valueToSet >> 8));
        Buffer.SetByte(_buffer, offset++, (byte)(valueToSet >> 16));
        Buffer.SetByte(_buffer, offset++, (byte)(valueToSet >> 24));
        Buffer.SetByte(_buffer, offset++, (byte)(valueToSet >> 32));
        Buffer.SetByte(_buffer, offset++, (byte)(valueToSet >> 40));
        Buffer.SetByte(_buffer, offset++, (byte)(valueToSet >> 48));
        Buffer.SetByte(_buffer, offset, (byte)(valueToSet >> 56));
        return 8;
    }
    public Int64 GetInt64(int offset)
    {
        return BitConverter.ToInt64(_buffer, offset);
    }


    /// <summary>
    /// Discards the current array and allocates exactly two bytes per char before writing at offset
    /// 0, so "ab" leaves a 4-byte buffer and returns 4.
    /// </summary>
    public int SetUnicodeString(string valueToSet)
    {
        if (_buffer != null)
        {
            PELNETOMemory.FreeUp(_buffer);
            _buffer = null;
        }

        _buffer = new Byte[valueToSet.Length * 2];
        return SetUnicodeString(valueToSet, 0);
    }
    /// <summary>
    /// Writes into the existing array without resizing it; a null string writes nothing and returns
    /// 0. The array has to hold offset plus twice the string length, or Encoding.GetBytes throws.
    /// </summary>
    public int SetUnicodeString(string valueToSet, int offset)
    {
        int origOffset = offset;

        if (valueToSet == null)
            return 0;

        System.Text.Encoding.Unicode.GetBytes(valueToSet, 0, valueToSet.Length, _buffer, offset);
        offset += valueToSet.Length * 2;
        return offset - origOffset;
    }
    /// <summary>
    /// Appends the low 16 bits of delimiterToAdd after the text, so "ab" at offset 10 fills bytes
    /// 10 to 15 and returns 6.
    /// </summary>
    public int SetUnicodeString(string valueToSet, int offset, int delimiterToAdd)
    {
        int origOffset = offset;
        if (valueToSet == null)
            return 0;
        System.Text.Encoding.Unicode.GetBytes(valueToSet, 0, valueToSet.Length, _buffer, offset);
        offset += valueToSet.Length * 2;
        SetInt16((Int16)delimiterToAdd, offset);
        return offset - origOffset + 2;
    }
    /// <summary>
    /// Writes each string and then the delimiter, back to back: {"a","bc"} at offset 0 puts "a" at
    /// 0-1, a delimiter at 2-3, "bc" at 4-7 and a delimiter at 8-9, and returns 10.
    /// </summary>
    public int SetUnicodeStrings(string[] valuesToSet, int offset, Int16 delimiterToAdd)
    {
        if (valuesToSet == null)
            return 0;

        int retval = 0;
        for (int iter = 0; iter < valuesToSet.Length; iter++)
        {
            retval += SetUnicodeString(valuesToSet[iter], offset, (int)delimiterToAdd);
            offset += (valuesToSet[iter].Length * 2) + 2;
        }

        return retval;
    }

    public string GetDelimitedAnsiString(int offset, Byte delimiter)
    {
        int tempIndex = IndexOfByte(offset, delimiter);
        if (tempIndex == -1)
        { }  //delimiter not found
        return "";
    }


    /// <summary>
    /// The text is encoded as UTF-8 whatever the name says. The new array is sized by
    /// UTF8.GetByteCount so multi-byte characters fit, and no terminator is added.
    /// </summary>
    public int SetAnsiString(string valueToSet)
    {
        if (_buffer != null)
        {
            PELNETOMemory.FreeUp(_buffer);
            _buffer = null;
        }

        _buffer = new Byte[System.Text.Encoding.UTF8.GetByteCount(valueToSet)];
        return SetAnsiString(valueToSet, 0);
    }
    public int SetAnsiString(string valueToSet, int offset)
    {
        int origOffset = offset;
        if (valueToSet == null)
            return 0;
        offset += System.Text.Encoding.UTF8.GetBytes(valueToSet, 0, valueToSet.Length, _buffer, offset);
        return offset - origOffset;
    }
    /// <summary>
    /// Writes the UTF-8 bytes and then one delimiter byte, and returns their sum: "abc" gives 4.
    /// </summary>
    public int SetAnsiString(string valueToSet, int offset, Byte delimiterToAdd)
    {
        int origOffset = offset;
        if (valueToSet == null)
            return 0;
        offset += System.Text.Encoding.UTF8.GetBytes(valueToSet, 0, valueToSet.Length, _buffer, offset);
        SetByte(delimiterToAdd, offset);
        return offset - origOffset + 1;
    }
    /// <summary>
    /// Advances by the count each call returns, so entries of different UTF-8 lengths stay packed
    /// with one delimiter byte after each.
    /// </summary>
    public int SetAnsiStrings(string[] valuesToSet, int offset, Byte delimiterToAdd)
    {
        if (valuesToSet == null)
            return 0;

        int retval = 0;
        for (int iter = 0; iter < valuesToSet.Length; iter++)
        {
            int written = SetAnsiString(valuesToSet[iter], offset, delimiterToAdd);
            retval += written;
            offset += written;
        }
        return retval;
    }
    /// <summary>
    /// Returns a copy, so changing the result leaves the buffer unchanged; returns null when no
    /// array is set.
    /// </summary>
    public byte[] GetByteArray()
    {
        if (_buffer == null)
            return null;

        Byte[] retval = new Byte[_buffer.Length];
        _buffer.CopyTo(retval, 0);
        return retval;
    }
    /// <summary>
    /// Reads through a MemoryStream over the buffer. When fewer than size bytes remain after
    /// offset, the tail of the result stays zero. GetKeyAndIV takes 32 bytes and then 16 bytes this
    /// way, both from offset 0.
    /// </summary>
    public byte[] GetByteArray(int offset, int size)
    {
        Byte[] retval = new Byte[size];
        MemoryStream memMapStream = new MemoryStream(_buffer);

        memMapStream.Seek(offset, SeekOrigin.Begin);
        memMapStream.Read(retval, 0, size);

        return retval;
    }
    /// <summary>
    /// Hands the old array to PELNETOMemory.FreeUp and then adopts the given array as the buffer
    /// without copying it. A null argument leaves no array and returns 0.
    /// </summary>
    public int SetByteArray(Byte[] newByteArray)
    {
        if (_buffer != null)
        {
            PELNETOMemory.FreeUp(_buffer);
            _buffer = null;
        }

        if (newByteArray == null)
            return 0;

        _buffer = newByteArray;
        return _buffer.Length;
    }
    public int SetByteArray(Byte[] arrayToSet, int destBufferOffset)
    {
        return SetByteArray(arrayToSet, 0, arrayToSet.Length, destBufferOffset);
    }
    /// <summary>
    /// Copies bytesToCopy bytes from arrayToSet, starting at srcArrayOffset, into the buffer at
    /// destBufferOffset. The buffer is not grown.
    /// </summary>
    public int SetByteArray(Byte[] arrayToSet, int srcArrayOffset, int bytesToCopy, int destBufferOffset)
    {
        MemoryStream memMapStream = new MemoryStream(arrayToSet);
        memMapStream.Seek(srcArrayOffset, SeekOrigin.Begin);
        memMapStream.Read(_buffer, destBufferOffset, bytesToCopy);
        return bytesToCopy;
    }
    /// <summary>
    /// Replaces the buffer with the decoded bytes. A string that is not valid Base64 makes
    /// Convert.FromBase64String throw before the old array is released.
    /// </summary>
    public int SetBase64String(string valueToSet)
    {
        SetByteArray(System.Convert.FromBase64String(valueToSet));
        return Length;
    }
    public string GetBase64String()
    {
        return System.Convert.ToBase64String(_buffer);
    }
}
