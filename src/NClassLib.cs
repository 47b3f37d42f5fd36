/*
 * Exposes the functions of the native NPrinterLib.dll to .NET code through platform invoke. Each
 * public method is an instance wrapper that hands its arguments unchanged to a private static
 * extern declaration and returns the native result as is. Nothing is checked, converted or cached
 * on the managed side, and the class keeps no state. Any rule about which calls must come first,
 * or what a return code means, lives in the native library.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace NPrinterCLib
{
    /// <summary>
    /// Marked CLS-compliant as a whole, so each public member with an unsigned parameter has to opt
    /// out one by one. Otherwise the compiler warns when the assembly also claims compliance.
    /// Instances carry no fields, so any instance reaches the same native state.
    /// </summary>
    [System.CLSCompliant(true)]
    public class NClassLib{
        /// <summary>
        /// Only the EntryPoint is set on these imports, so the default calling convention and
        /// character set apply. Strings travel in whatever form each parameter's MarshalAs
        /// attribute asks for.
        /// </summary>
        [DllImport("NPrinterLib.dll", EntryPoint = "NEnumPrinters")] 
        private static extern int NEnumPrintersNet([MarshalAs(UnmanagedType.LPWStr)] StringBuilder o_printers, out Int64 o_size);
        [DllImport("NPrinterLib.dll", EntryPoint = "NGetPrinterFromID")] 
        private static extern int NGetPrinterFromIDNet([MarshalAs(UnmanagedType.LPWStr)] string i_ID, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder o_printer);
        [DllImport("NPrinterLib.dll", EntryPoint = "NDeletePrinter")] 
        private static extern int NDeletePrinterNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt);
        [DllImport("NPrinterLib.dll", EntryPoint = "NRenamePrinter")] 
        private static extern int NRenamePrinterNet([MarshalAs(UnmanagedType.LPWStr)] string i_beforeprt, [MarshalAs(UnmanagedType.LPWStr)] string i_afterprt);
        [DllImport("NPrinterLib.dll", EntryPoint = "NGetPrinterInf")] 
        private static extern int NGetPrinterInfNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder o_ports, out Int64 o_size);
        /// <summary>
        /// With no MarshalAs on the return value, the bool is read as a 4-byte Win32 BOOL. Any
        /// nonzero value becomes true.
        /// </summary>
        [DllImport("NPrinterLib.dll", EntryPoint = "NAutoOpen")]
        private static extern bool NAutoOpenNet(int i_flg);
        /// <summary>
        /// The optional callback is turned into a native function pointer for this call only. The
        /// runtime does not keep the delegate alive afterwards on the native side's behalf.
        /// </summary>
        [DllImport("NPrinterLib.dll", EntryPoint = "NOpenPrinter")]
        private static extern int NOpenPrinterNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, Byte i_statusFlg, NCALLBACK i_callback = null);
        [DllImport("NPrinterLib.dll", EntryPoint = "NClosePrinter")] 
        private static extern int NClosePrinterNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt);
        [DllImport("NPrinterLib.dll", EntryPoint = "NClosePrinters")]
        private static extern int NClosePrintersNet();
        [DllImport("NPrinterLib.dll", EntryPoint = "NPrint")] 
        private static extern int NPrintNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPArray)] Byte[] i_dat, uint i_size, out Int64 o_jobid);
        [DllImport("NPrinterLib.dll", EntryPoint = "NDPrint")] 
        private static extern int NDPrintNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPArray)] Byte[] i_dat, uint i_size, out Int64 o_jobid);
        [DllImport("NPrinterLib.dll", EntryPoint = "NImagePrint")] 
        private static extern int NImagePrintNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, IntPtr i_bmp, int i_width, int i_height, Byte i_putType, out Int64 io_jobid);
        /// <summary>
        /// The bitmap path is sent as an ANSI string in the system code page, unlike the UTF-16
        /// printer name. Characters outside that code page are replaced during the conversion.
        /// </summary>
        [DllImport("NPrinterLib.dll", EntryPoint = "NImagePrintF")] 
        private static extern int NImagePrintFNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPStr)] string i_bmp, Byte i_putType, out Int64 o_jobid);
        [DllImport("NPrinterLib.dll", EntryPoint = "NBitImagePrint")] 
        private static extern int NBitImagePrintNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, IntPtr i_bmp, int i_width, int i_height, Byte i_putType, out Int64 io_jobid);
        [DllImport("NPrinterLib.dll", EntryPoint = "NBitImagePrintF")] 
        private static extern int NBitImagePrintFNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPStr)] string i_bmp, Byte i_putType, out Int64 o_jobid);
        [DllImport("NPrinterLib.dll", EntryPoint = "NGetStatus")] 
        private static extern int NGetStatusNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, out Int64 o_status);
        /// <summary>
        /// o_dat is pinned for the call, so whatever the native code writes into it can be seen in
        /// the caller's array afterwards. The caller supplies the array, and the declaration sets
        /// no size for it.
        /// </summary>
        [DllImport("NPrinterLib.dll", EntryPoint = "NGetInformation")] 
        private static extern int NGetInformationNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, Byte i_id, [MarshalAs(UnmanagedType.LPArray)] Byte[] o_dat, out Int64 o_time);
        [DllImport("NPrinterLib.dll", EntryPoint = "NResetPrinter")] 
        private static extern int NResetPrinterNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt);
        [DllImport("NPrinterLib.dll", EntryPoint = "NStartDoc")] 
        private static extern int NStartDocNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, out Int64 o_jobid);
        [DllImport("NPrinterLib.dll", EntryPoint = "NEndDoc")] 
        private static extern int NEndDocNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt);
        [DllImport("NPrinterLib.dll", EntryPoint = "NCancelDoc")] 
        private static extern int NCancelDocNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt);
        [DllImport("NPrinterLib.dll", EntryPoint = "NEnumDoc")] 
        private static extern int NEnumDocNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder o_docnolist);
        [DllImport("NPrinterLib.dll", EntryPoint = "NDeleteDoc")] 
        private static extern int NDeleteDocNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPWStr)] string i_docno);
        /// <summary>
        /// i_dat has no MarshalAs here, but a byte[] parameter is still passed as a pinned pointer.
        /// i_size carries its length.
        /// </summary>
        [DllImport("NPrinterLib.dll", EntryPoint = "NBarcode")] 
        private static extern int NBarcodeNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPWStr)] string i_fontName, IntPtr i_bmp, int i_x, int i_y, int i_width, int i_height, Byte[] i_dat, int i_size);
        /// <summary>
        /// The checksum is a 16-bit out value. Despite the io_ prefix, C# out means any value the
        /// caller set beforehand is not passed in.
        /// </summary>
        [DllImport("NPrinterLib.dll", EntryPoint = "NFirmwareDL")] 
        private static extern int NFirmwareDLNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPWStr)] string i_file, Byte i_errflg, out Int16 io_chksum, out Int64 io_jobid);
        [DllImport("NPrinterLib.dll", EntryPoint = "NScanPrinters")] 
        private static extern int NScanPrintersNet(uint i_waitmsec);
        [DllImport("NPrinterLib.dll", EntryPoint = "NSetWriteSize")] 
        private static extern int NSetWriteSizeNet(Byte i_type, uint i_size, uint i_interval);
        [DllImport("NPrinterLib.dll", EntryPoint = "NTCPPortLock")] 
        private static extern int NTCPPortLockNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, Byte i_type);
        [DllImport("NPrinterLib.dll", EntryPoint = "NBufferClear")] 
        private static extern int NBufferClearNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt);
        [DllImport("NPrinterLib.dll", EntryPoint = "NBlockSendSetting")] 
        private static extern int NBlockSendSettingNet([MarshalAs(UnmanagedType.LPWStr)] string i_prt, Byte i_type);
        [DllImport("NPrinterLib.dll", EntryPoint = "NSetCallback")] 
        private static extern int NSetCallbackNet(NCALLBACK i_callback);
        [DllImport("NPrinterLib.dll", EntryPoint = "NInitializeNetwork")] 
        private static extern int NInitializeNetworkNet(int i_flg);
        
        /// <summary>
        /// Native code calls this delegate with four arguments. The default on i_value2 only
        /// matters when managed code invokes the delegate directly. The printer name comes back as
        /// an ANSI string. Keep a reference to any instance given to NOpenPrinter or NSetCallback
        /// for as long as native code may call it. Otherwise the garbage collector can free it and
        /// leave the native pointer dangling.
        /// </summary>
        public delegate void NCALLBACK([MarshalAs(UnmanagedType.LPStr)] string   i_prt, int i_type, int i_value1, int i_value2 = 0);

        /// <summary>
        /// A StringBuilder buffer is passed with room for its Capacity, not its Length. The caller
        /// must size it before the call, for example new StringBuilder(1024). The MarshalAs
        /// attributes on wrapper parameters like these play no part in marshaling; only those on
        /// the extern declarations do.
        /// </summary>
        public int NEnumPrinters([MarshalAs(UnmanagedType.LPWStr)] StringBuilder o_printers, out Int64 o_size)
        {
            return NEnumPrintersNet(o_printers, out o_size);
        }
        public int NGetPrinterFromID([MarshalAs(UnmanagedType.LPWStr)] string i_ID, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder o_printer)
        {
            return NGetPrinterFromIDNet(i_ID, o_printer);
        }
        public int NDeletePrinter([MarshalAs(UnmanagedType.LPWStr)] string i_prt)
        {
            return NDeletePrinterNet(i_prt);
        }
        public int NRenamePrinter([MarshalAs(UnmanagedType.LPWStr)] string i_beforeprt, [MarshalAs(UnmanagedType.LPWStr)] string i_afterprt)
        {
            return NRenamePrinterNet(i_beforeprt, i_afterprt);
        }
        public int NGetPrinterInf([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder o_ports, out Int64 o_size)
        {
            return NGetPrinterInfNet(i_prt, o_ports, out o_size);
        }
        /// <summary>
        /// Returns the native BOOL already converted to Boolean. It does not use the int result
        /// code that the other wrappers return.
        /// </summary>
        public Boolean NAutoOpen(Int32 i_flg)
        {
            return NAutoOpenNet(i_flg);
        }
        /// <summary>
        /// Passing null for i_callback sends a null function pointer. Passing a delegate here is
        /// subject to the same lifetime rule as NSetCallback.
        /// </summary>
        public int NOpenPrinter([MarshalAs(UnmanagedType.LPWStr)] string i_prt, Byte i_statusFlg, NCALLBACK i_callback = null)
        {
            return NOpenPrinterNet(i_prt, i_statusFlg, i_callback);
        }
        public int NClosePrinter([MarshalAs(UnmanagedType.LPWStr)] string i_prt)
        {
            return NClosePrinterNet(i_prt);
        }
        public int NClosePrinters()
        {
            return NClosePrintersNet();
        }
        /// <summary>
        /// Opts out of CLS compliance because i_size is a uint. A byte[] of n bytes is usually
        /// printed by passing (uint)n.
        /// </summary>
        [System.CLSCompliant(false)]
        public int NPrint([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPArray)] Byte[] i_dat, uint i_size, out Int64 o_jobid)
        {
            return NPrintNet(i_prt, i_dat, i_size, out o_jobid);
        }
        [System.CLSCompliant(false)]
        public int NDPrint([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPArray)] Byte[] i_dat, uint i_size, out Int64 o_jobid)
        {
            return NDPrintNet(i_prt, i_dat, i_size, out o_jobid);
        }
        /// <summary>
        /// i_bmp is a raw pointer to image memory that the caller owns. The caller must keep that
        /// memory valid and unmoved until the call returns, which for managed memory means pinning
        /// or allocating it unmanaged. The width and height are passed through unchecked.
        /// </summary>
        public int NImagePrint([MarshalAs(UnmanagedType.LPWStr)] string i_prt, IntPtr i_bmp, int i_width, int i_height, Byte i_putType, out Int64 io_jobid)
        {
            return NImagePrintNet(i_prt, i_bmp, i_width, i_height, i_putType, out io_jobid);
        }
        public int NImagePrintF([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPStr)] string i_bmp, Byte i_putType, out Int64 io_jobid)
        {
            return NImagePrintFNet(i_prt, i_bmp, i_putType, out io_jobid);
        }
        public int NBitImagePrint([MarshalAs(UnmanagedType.LPWStr)] string i_prt, IntPtr i_bmp, int i_width, int i_height, Byte i_putType, out Int64 io_jobid)
        {
            return NBitImagePrintNet(i_prt, i_bmp, i_width, i_height, i_putType, out io_jobid);
        }
        public int NBitImagePrintF([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPStr)] string i_bmp, Byte i_putType, out Int64 io_jobid)
        {
            return NBitImagePrintFNet(i_prt, i_bmp, i_putType, out io_jobid);
        }
        public int NGetStatus([MarshalAs(UnmanagedType.LPWStr)] string i_prt, out Int64 o_status)
        {
            return NGetStatusNet(i_prt, out o_status);
        }
        /// <summary>
        /// i_id is passed as a single byte, so it is limited to 0–255. Which values are valid is up
        /// to the native library.
        /// </summary>
        public int NGetInformation([MarshalAs(UnmanagedType.LPWStr)] string i_prt, Byte i_id, [MarshalAs(UnmanagedType.LPArray)] Byte[] o_dat, out Int64 o_time)
        {
            return NGetInformationNet(i_prt, i_id, o_dat, out o_time);
        }
        public int NResetPrinter([MarshalAs(UnmanagedType.LPWStr)] string i_prt)
        {
            return NResetPrinterNet(i_prt);
        }
        /// <summary>
        /// The job id comes back through a 64-bit out value. The library's other job-related calls
        /// identify the printer by name rather than by this id.
        /// </summary>
        public int NStartDoc([MarshalAs(UnmanagedType.LPWStr)] string i_prt, out Int64 o_jobid)
        {
            return NStartDocNet(i_prt, out o_jobid);
        }
        public int NEndDoc([MarshalAs(UnmanagedType.LPWStr)] string i_prt)
        {
            return NEndDocNet(i_prt);
        }
        public int NCancelDoc([MarshalAs(UnmanagedType.LPWStr)] string i_prt)
        {
            return NCancelDocNet(i_prt);
        }
        public int NEnumDoc([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder o_docnolist)
        {
            return NEnumDocNet(i_prt, o_docnolist);
        }
        /// <summary>
        /// The document number is passed as a string. It matches the text form of the list that
        /// NEnumDoc writes into its StringBuilder.
        /// </summary>
        public int NDeleteDoc([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPWStr)] string i_docno)
        {
            return NDeleteDocNet(i_prt, i_docno);
        }
        /// <summary>
        /// Takes both a raw bitmap pointer and a byte buffer with an explicit int size. The size
        /// should not exceed i_dat.Length, because the array is passed as a bare pointer.
        /// </summary>
        public int NBarcode([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPWStr)] string i_fontName, IntPtr i_bmp, int i_x, int i_y, int i_width, int i_height, Byte[] i_dat, int i_size)
        {
            return NBarcodeNet(i_prt, i_fontName, i_bmp, i_x, i_y, i_width, i_height, i_dat, i_size);
        }
        public int NFirmwareDL([MarshalAs(UnmanagedType.LPWStr)] string i_prt, [MarshalAs(UnmanagedType.LPWStr)] string i_file, Byte i_errflg, out Int16 io_chksum, out Int64 io_jobid)
        {
            return NFirmwareDLNet(i_prt, i_file, i_errflg, out io_chksum, out io_jobid);
        }
        /// <summary>
        /// The wait time is a uint in milliseconds, which keeps this member out of CLS compliance.
        /// A value of 0 is passed through as is.
        /// </summary>
        [System.CLSCompliant(false)]
        public int NScanPrinters(uint i_waitmsec)
        {
            return NScanPrintersNet(i_waitmsec);
        }
        /// <summary>
        /// Both the size and the interval are unsigned, hence the opt-out. i_type is one byte, so
        /// it ranges 0–255.
        /// </summary>
        [System.CLSCompliant(false)]
        public int NSetWriteSize(Byte i_type, uint i_size, uint i_interval)
        {
            return NSetWriteSizeNet(i_type, i_size, i_interval);
        }
        public int NTCPPortLock([MarshalAs(UnmanagedType.LPWStr)] string i_prt, Byte i_type)
        {
            return NTCPPortLockNet(i_prt, i_type);
        }
        public int NBufferClear([MarshalAs(UnmanagedType.LPWStr)] string i_prt)
        {
            return NBufferClearNet(i_prt);
        }
        public int NBlockSendSetting([MarshalAs(UnmanagedType.LPWStr)] string i_prt, Byte i_type)
        {
            return NBlockSendSettingNet(i_prt, i_type);
        }
        /// <summary>
        /// Registers the callback with the native library as a function pointer. The managed
        /// delegate has to stay referenced for as long as that registration is in effect, because
        /// the runtime does not root it.
        /// </summary>
        public int NSetCallback(NCALLBACK i_callback)
        {
            return NSetCallbackNet(i_callback);
        }
        /// <summary>
        /// Forwards a flag that is not interpreted here. Any required order of this call relative
        /// to NScanPrinters or NOpenPrinter is enforced only inside the native library, if at all.
        /// </summary>
        public int NInitializeNetwork(int i_flg)
        {
            return NInitializeNetworkNet(i_flg);
        }
    };
}
