/*
 * Lists the printers that NClassLib reports, checks that the named printer is among them, then
 * opens it, reads its status, prints the file's bytes as one document, lists the queue and closes
 * the printer. Every return code goes to the console. The exit code is 2 for a wrong argument
 * count, 1 for an unknown printer and otherwise 0, whatever the library returned.
 */
using System;
using System.IO;
using System.Text;

namespace NPrinterCLib.Example
{
    /// <summary>
    /// Prints a file as one document on one printer through NClassLib, showing every return code.
    /// Usage: dotnet run -- &lt;printer&gt; &lt;file&gt;
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Held in a field so that it stays reachable while the library may call it.
        /// </summary>
        private static readonly NClassLib.NCALLBACK callback = (i_prt, i_type, i_value1, i_value2) =>
            Console.WriteLine($"event: printer {i_prt}, type {i_type}, values {i_value1} {i_value2}");

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: dotnet run -- <printer> <file>");
                return 2;
            }
            string printer = args[0];
            NClassLib lib = new NClassLib();
            // The library fills this 4096-character buffer with the printer names joined by
            // commas, which is why the loop below splits on ','.
            StringBuilder printers = new StringBuilder(4096);
            Int64 size;
            Console.WriteLine($"NEnumPrinters: {lib.NEnumPrinters(printers, out size)}");
            bool found = false;
            // RemoveEmptyEntries means an empty list gives no iterations, so found stays false and
            // the program exits with 1.
            foreach (string name in printers.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                StringBuilder port = new StringBuilder(256);
                int rc = lib.NGetPrinterInf(name, port, out size);
                Console.WriteLine($"  {name}: port {port} (NGetPrinterInf: {rc})");
                // The comparison is exact and case-sensitive. Using |= keeps found true once it
                // matches, and the loop still lists every printer.
                found |= name == printer;
            }
            if (!found)
            {
                Console.WriteLine($"printer {printer} is not among them");
                return 1;
            }

            // The same static delegate is registered globally and then passed to NOpenPrinter, so
            // both routes point to one object that the field keeps alive.
            Console.WriteLine($"NSetCallback: {lib.NSetCallback(callback)}");
            Console.WriteLine($"NOpenPrinter: {lib.NOpenPrinter(printer, 1, callback)}");
            Int64 status;
            Console.WriteLine($"NGetStatus: {lib.NGetStatus(printer, out status)}, status {status}");

            Int64 jobid;
            Console.WriteLine($"NStartDoc: {lib.NStartDoc(printer, out jobid)}, job {jobid}");
            // A missing or unreadable file throws here, after NStartDoc has run, so NEndDoc and
            // NClosePrinter are not reached.
            Byte[] data = File.ReadAllBytes(args[1]);
            // jobid is overwritten here. Inside an open document, NPrint reports the document's
            // id, as the tests show.
            Console.WriteLine($"NPrint: {lib.NPrint(printer, data, (uint)data.Length, out jobid)}, job {jobid}");
            Console.WriteLine($"NEndDoc: {lib.NEndDoc(printer)}");

            StringBuilder queue = new StringBuilder(4096);
            Console.WriteLine($"NEnumDoc: {lib.NEnumDoc(printer, queue)}, queue {queue}");
            Console.WriteLine($"NClosePrinter: {lib.NClosePrinter(printer)}");
            // Returns 0 even if library calls returned negative codes.
            return 0;
        }
    }
}
