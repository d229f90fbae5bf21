/*
 * Declares static P/Invoke entry points into the native SSSE32.dll, covering a reader, a card
 * slot, APDU exchange, library info and password input. Every call returns an int, and the byte
 * arrays are buffers that the caller allocates.
 */
using System;
using System.Runtime.InteropServices;

namespace SSSEDemo
{
    class SSSE32
    {
        [DllImport("SSSE32.dll")]
        public static extern int ICC_Reader_Open(string dev_Name);

        [DllImport("SSSE32.dll")]
        public static extern int ICC_Reader_Close(int ReaderHandle);

        [DllImport("SSSE32.dll")]
        public static extern int ICC_Reader_PowerOn(int ReaderHandle, Byte ICC_Slot_No, Byte[] Response);

        [DllImport("SSSE32.dll")]
        public static extern int ICC_Reader_PowerOff(int ReaderHandle, Byte ICC_Slot_No);

        [DllImport("SSSE32.dll")]
        public static extern int ICC_Reader_GetStatus(int ReaderHandle, Byte ICC_Slot_No);

        /// <summary>
        /// Only the command length is passed; Response_APDU is a caller-sized array that the native
        /// call writes into.
        /// </summary>
        [DllImport("SSSE32.dll")]
        public static extern int ICC_Reader_Application(int ReaderHandle, Byte ICC_Slot_No, int Lenth_of_Command_APDU, Byte[] Command_APDU, Byte[] Response_APDU);

        [DllImport("SSSE32.dll")]
        public static extern int ICC_Reader_Libinfo(Byte[] readerInfo);

        /// <summary>
        /// The out parameter rlen is marshaled by reference, so the native side sets it directly.
        /// </summary>
        [DllImport("SSSE32.dll")]
        public static extern int ICC_GetInputPassEx(int ReaderHandle, Byte ctime, out Byte rlen, Byte[] cpass, Byte[] cshow, Byte cmd);
    }
}
