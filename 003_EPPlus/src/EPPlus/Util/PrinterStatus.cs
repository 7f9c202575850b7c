/*
 * Asks a printer driver for its paper-path list through GDI ExtEscape calls. GetPaperPathInfos
 * opens a device context for the named printer and calls GetSize to learn how large the reply
 * buffer must be. It then issues a second escape with a different sub-ID into a buffer of that
 * size and reads the buffer as EPESCAPE_STRUCT_PAPERSETTINGS. The private structs define the byte
 * layout exchanged with the driver. Native memory and the device context are released in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EPPlus.Util
{
    class PrinterStatus
    {
        private static readonly int EPESCAPE_CODE_DRVGETINFO = 463392;

        /// <summary>
        /// Returns the reply size reported by the driver, or 0 when the escape returns zero or
        /// less.
        /// </summary>
        private static int GetSize(IntPtr hDc)
        {
            var iHeader = new EPESCAPE_STRUCT_IN_HEADER { nIfID = 1813, nIfsubID = 114 };
            var inSize = Marshal.SizeOf(iHeader);
            var inPtr = Marshal.AllocCoTaskMem(inSize);
            var outPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(uint)));
            var size = 0;
            try
            {
                Marshal.StructureToPtr(iHeader, inPtr, false);
                // Zeroed first so a call that writes nothing still reads back 0.
                Marshal.WriteInt32(outPtr, 0);
                if (0 < NativeMethods.ExtEscape(hDc, EPESCAPE_CODE_DRVGETINFO, inSize, inPtr, Marshal.SizeOf(typeof(uint)), outPtr))
                    size = Marshal.ReadInt32(outPtr);
            }
            finally
            {
                Marshal.FreeCoTaskMem(inPtr);
                Marshal.FreeCoTaskMem(outPtr);
            }
            // A zero here makes GetPaperPathInfos throw PrinterNotFoundException.
            return size;
        }

        /// <summary>
        /// PrinterStatusから用紙情報を取得
        /// </summary>
        /// <param name="printerName">プリンター名</param>
        /// <returns>EPESCAPE_STRUCT_PAPERPATHINFO列</returns>
        public static IEnumerable<EPESCAPE_STRUCT_PAPERPATHINFO> GetPaperPathInfos(string printerName)
        {
            // The "winspool" driver name with a printer name opens a printer device context.
            var hDc = NativeMethods.CreateDC("winspool", printerName, null, IntPtr.Zero);
            try
            {
                var size = GetSize(hDc);
                if (0 < size)
                {
                    // GetPaperInfoを呼ぶ
                    var iHeader =
                        new EPESCAPE_STRUCT_IN_HEADER { nIfID = 1813, nIfsubID = 113 }; // EPESCAPE_CODE_EPBUILDIN は 1813
                    var inSize = Marshal.SizeOf(iHeader);
                    var inPtr = Marshal.AllocCoTaskMem(inSize);
                    // The output buffer uses the driver-reported size, not the managed struct
                    // size.
                    var outPtr = Marshal.AllocCoTaskMem(size);

                    try
                    {
                        Marshal.StructureToPtr(iHeader, inPtr, false);
                        if (0 < NativeMethods.ExtEscape(hDc, EPESCAPE_CODE_DRVGETINFO, inSize, inPtr, size, outPtr))
                        {
                            // Marshals the fixed-layout struct, including its inline array of ten
                            // path entries, out of the native buffer.
                            var paperSettings =
                                (EPESCAPE_STRUCT_PAPERSETTINGS)
                                Marshal.PtrToStructure(outPtr, typeof(EPESCAPE_STRUCT_PAPERSETTINGS));
                            if (paperSettings.pPaperPathInfo != null)
                            {
                                // Yields dwPaperPathInfoCount entries from the fixed ten-slot
                                // array.
                                for (int i = 0; i < paperSettings.dwPaperPathInfoCount; ++i)
                                    yield return paperSettings.pPaperPathInfo[i];
                            }
                        }
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(inPtr);
                        Marshal.FreeCoTaskMem(outPtr);
                    }
                }
                else
                {
                    throw new PrinterNotFoundException();
                }
            }
            finally
            {
                NativeMethods.DeleteDC(hDc);
            }
        }

        /// <summary>
        /// Input header: sequential int and uint fields, 16 bytes in all. dwFlags and dwReserve
        /// stay zero because only the two IDs are set.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct EPESCAPE_STRUCT_IN_HEADER
        {
            public int nIfID;
            public int nIfsubID;
            public uint dwFlags;
            public uint dwReserve;
        }

        /// <summary>
        /// One paper path: four 16-bit fields then two 32-bit fields, 16 bytes. Field order and
        /// widths decide how the driver's bytes are read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct EPESCAPE_STRUCT_PAPERPATHINFO
        {
            public UInt16 wPaperPathID;
            public UInt16 wPaperTypeID;
            public UInt16 wPaperSizeID;
            public UInt16 wUnitOfUserDefinePaper;
            public UInt32 dwWidthOfUserDefinePaper;
            public UInt32 dwHeightOfUserDefinePaper;
        }

        /// <summary>
        /// Reply header followed by ten inline path entries. The SizeConst values fix the marshaled
        /// size, so changing them shifts every later field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct EPESCAPE_STRUCT_PAPERSETTINGS
        {
            public uint dwPaperPathInfoCount;
            public uint dwDataSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.U4)]
            public uint[] dwReserve;

            // EPESCAPE_MAXPAPERPATH 10
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public EPESCAPE_STRUCT_PAPERPATHINFO[] pPaperPathInfo;
        }

        /// <summary>
        /// Raw GDI entry points. ExtEscape results above zero are treated as success by the
        /// callers.
        /// </summary>
        private static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("gdi32.dll", EntryPoint = "CreateDC", CharSet = CharSet.Unicode)]
            public static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);
            [DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
            public static extern bool DeleteDC([In] IntPtr hdc);

            [DllImport("gdi32.dll", EntryPoint = "ExtEscape")]
            public static extern int ExtEscape(IntPtr hdc, int nEscape, int cbInput, IntPtr lpszInData, int cbOutput, IntPtr lpszOutData);
        }
    }
}
