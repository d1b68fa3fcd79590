/*
 * Reads and writes another process's memory through the Win32 ReadProcessMemory and
 * WriteProcessMemory calls, using the handle of the Process it was built with. Typed readers fetch
 * a fresh byte buffer and decode it little-endian through BytesHelper. The string methods
 * interpret a game string object using the offsets below. Addresses are passed as 32-bit ints.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace DwarfManager
{
    public class MemoryAccess
    {
        #region External Access
        [DllImport("Kernel32.dll")]
        private static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, byte[] lpBuffer, int nSize, out int nRead);

        [DllImport("Kernel32.dll")]
        private static extern bool WriteProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, byte[] lpBuffer, int nSize, out int nWritten);
        #endregion

        #region The state of a string object as kept by DF
        /// <summary>
        /// The text sits inline at offset 4 when capacity is below 16; otherwise the word at offset
        /// 4 holds the address of the text.
        /// </summary>
        private const int StringBufferOffset = 0x04;
        private const int StringLengthOffset = 0x14;
        private const int StringCapOffset = 0x18;
        #endregion

        public MemoryAccess(Process process)
        {
            this.process = process;
        }

        private Process process;

        public Process Process
        {
            get { return this.process; }
        }

        public long MemorySize
        {
            get { return this.process.VirtualMemorySize64; }
        }

        /// <summary>
        /// Returns the byte count the call reported reading; the call's bool result is ignored.
        /// </summary>
        public int ReadMemory(int address, byte[] buffer, int length)
        {
            int readCount = 0;
            ReadProcessMemory(this.process.Handle, (IntPtr)address, buffer, length, out readCount);
            return readCount;
        }

        public byte[] ReadMemory(int address, int length)
        {
            // The buffer is returned whatever the read count.
            byte[] buff = new byte[length];
            this.ReadMemory(address, buff, length);
            return buff;
        }

        public byte ReadByte(int address)
        {
            byte[] b = this.ReadMemory(address, 1);
            return b[0];
        }

        public short ReadShort(int address)
        {
            byte[] b = this.ReadMemory(address, 2);
            return (short)((b[1] << 8) + b[0]);
        }

        public int ReadInt32(int address)
        {
            byte[] b = this.ReadMemory(address, 4);
            return BytesHelper.Int32FromBytes(b);
        }

        public long ReadInt64(int address)
        {
            byte[] b = this.ReadMemory(address, 8);
            return BytesHelper.Int64FromBytes(b);
        }

        public string ReadString(int address)
        {
            // Example: with capacity 15 and length 5, five bytes are read inline from address+4;
            // with capacity 31, the pointer at address+4 is read first and five bytes are read
            // from there.
            int length = this.ReadInt32(address + StringLengthOffset);
            int maxLength = this.ReadInt32(address + StringCapOffset);
            int bufferAddy = address + StringBufferOffset;
            if (maxLength >= 16)
            {
                bufferAddy = this.ReadInt32(bufferAddy);
            }
            byte[] buff = this.ReadMemory(bufferAddy, length);
            return BytesHelper.StringFromBytes(buff);
        }

        public void WriteMemory(int address, byte[] data, int length)
        {
            int written = 0;
            WriteProcessMemory(this.process.Handle, (IntPtr)address, data, length, out written);
        }

        public void WriteMemory(int address, byte[] data)
        {
            this.WriteMemory(address, data, data.Length);
        }

        public void WriteInt32(int address, int value)
        {
            this.WriteMemory(address, BytesHelper.ToBytes(value));
        }

        public void WriteString(int address, string value)
        {
            // The length is capped at the existing capacity so the text fits the space the string
            // already owns: writing 20 characters into capacity 15 stores 15 bytes and sets length
            // 15. The length is written before the text.
            int maxLength = this.ReadInt32(address + StringCapOffset);
            int bufferAddy = address + StringBufferOffset;
            if (maxLength >= 16)
            {
                bufferAddy = this.ReadInt32(bufferAddy);
            }
            byte[] strBytes = BytesHelper.ToBytes(value);
            int copyLength = Math.Min(strBytes.Length, maxLength);
            this.WriteInt32(address + StringLengthOffset, copyLength);
            this.WriteMemory(bufferAddy, strBytes, copyLength);
        }
    }
}
