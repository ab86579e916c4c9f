/*
 * Wraps the Win32 LocalFree call and adds two helpers: one zeroes a byte array in place, the other
 * takes and releases a GC handle on an object. Both helpers ignore null input and swallow
 * exceptions.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Used to liberate memory from buffer holding structures
/// </summary>
public class PELNETOMemory
{
    /// <summary>
    /// SetLastError lets callers read the failure code through Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
    public static extern IntPtr LocalFree(IntPtr hMem);

    /// <summary>
    /// Clears the caller's own array, so the bytes no longer stay readable in memory.
    /// </summary>
    public static void ZeroOut(byte[] buffer)
    {
        if (buffer != null)
        {
            try
            {
                for(int x = 0; x < buffer.Length; x++)
                {
                    buffer[x] = 0;
                }
            }
            catch { }
        }
    }

    public static void FreeUp(object buffer)
    {
        if (buffer != null)
        {
            try
            {
                GCHandle handle = GCHandle.Alloc(buffer);

                handle.Free();
            }
            catch (Exception)
            {
            }
        }
    }
}
