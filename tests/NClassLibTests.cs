/*
 * Drives NClassLib through printers.txt, a two-line file of name, port, ID and optional status
 * that each test writes into a fresh working directory. The tests check return codes, the per-job
 * files named printer_jobid.prn, the events collected by the callback, and queue listings. The
 * constructor resets auto-open and the global callback, then rescans, so that no test depends on
 * what an earlier one left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace NPrinterCLib.Tests
{
    /// <summary>
    /// Runs each job through NClassLib against the stand-in in stubs/. The stand-in's state belongs
    /// to the process, so all tests stay in this one class and each starts from NScanPrinters.
    /// </summary>
    public class NClassLibTests
    {
        private const string Receipt = "レシート";
        private readonly NClassLib lib = new NClassLib();
        private readonly List<string> events = new List<string>();
        private readonly NClassLib.NCALLBACK callback;

        public NClassLibTests()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "printers");
            // Deleting the folder removes the .prn and .lock files left by an earlier test.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            // Relative paths such as printers.txt, the .prn files and Label.lock resolve against
            // this folder.
            Directory.SetCurrentDirectory(Directory.CreateDirectory(folder).FullName);
            File.WriteAllText("printers.txt", Receipt + ",USB001,R1,5\nLabel,COM2,L2\n");
            // Each event is stored as "printer type value1 value2". Type 1 carries a status and
            // type 2 carries a job id and a byte count.
            callback = (prt, type, value1, value2) => events.Add($"{prt} {type} {value1} {value2}");
            lib.NAutoOpen(0);
            lib.NSetCallback(null);
            Assert.Equal(2, lib.NScanPrinters(0));
        }

        private static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text);

        /// <summary>
        /// jobid is an object so that both an Int64 and the string taken from an event text can be
        /// passed.
        /// </summary>
        private static string Job(string printer, object jobid) => File.ReadAllText($"{printer}_{jobid}.prn");

        [Fact]
        public void FindsPrinters()
        {
            StringBuilder text = new StringBuilder(256);
            Assert.Equal(2, lib.NEnumPrinters(text, out Int64 size));
            // Size counts characters: 4 for Receipt, plus 1 for the comma, plus 5 for Label, gives
            // 10.
            Assert.Equal((Receipt + ",Label", 10L), (text.ToString(), size));
            Assert.Equal(0, lib.NGetPrinterFromID("L2", text));
            Assert.Equal("Label", text.ToString());
            Assert.Equal(0, lib.NGetPrinterInf(Receipt, text, out size));
            // 6 is the length of USB001.
            Assert.Equal(("USB001", 6L), (text.ToString(), size));
        }

        [Fact]
        public void RenamesAndDeletesPrinters()
        {
            StringBuilder names = new StringBuilder(256);
            Assert.Equal(0, lib.NRenamePrinter("Label", "Tag"));
            Assert.Equal(0, lib.NDeletePrinter(Receipt));
            Assert.Equal(1, lib.NEnumPrinters(names, out Int64 size));
            Assert.Equal("Tag", names.ToString());
        }

        [Fact]
        public void OpensAndClosesWithStatusCallback()
        {
            Assert.Equal(0, lib.NOpenPrinter(Receipt, 1, callback));
            // Opening with flag 1 raises one status event carrying the file's status 5. Opening
            // with 0, as in later tests, raises none.
            Assert.Equal(new[] { Receipt + " 1 5 0" }, events);
            Assert.Equal(0, lib.NOpenPrinter("Label", 0));
            Assert.Equal(0, lib.NClosePrinter("Label"));
            // Returns 1 because only Receipt is still open after Label was closed.
            Assert.Equal(1, lib.NClosePrinters());
            Assert.Equal(-2, lib.NGetStatus(Receipt, out Int64 status));
            // With auto-open on, NGetStatus opens the closed printer itself, so NClosePrinters
            // again finds one to close.
            Assert.True(lib.NAutoOpen(1));
            Assert.Equal(0, lib.NGetStatus(Receipt, out status));
            Assert.Equal(1, lib.NClosePrinters());
        }

        [Fact]
        public void PrintsRawData()
        {
            lib.NOpenPrinter("Label", 0, callback);
            // NPrint returns the number of bytes sent, and each job raises a type-2 event with its
            // id and size.
            Assert.Equal(3, lib.NPrint("Label", Bytes("abc"), 3, out Int64 first));
            Assert.Equal(2, lib.NDPrint("Label", Bytes("de"), 2, out Int64 second));
            Assert.Equal(("abc", "de"), (Job("Label", first), Job("Label", second)));
            Assert.Equal(new[] { $"Label 2 {first} 3", $"Label 2 {second} 2" }, events);
        }

        [Fact]
        public void PrintsImagesFromMemoryAndFile()
        {
            lib.NOpenPrinter("Label", 0);
            // Pinning keeps AddrOfPinnedObject valid while both calls read from it. The handle is
            // freed only after the second call.
            GCHandle pixels = GCHandle.Alloc(Bytes("abcdefgh"), GCHandleType.Pinned);
            lib.NImagePrint("Label", pixels.AddrOfPinnedObject(), 2, 1, 0, out Int64 image);
            lib.NBitImagePrint("Label", pixels.AddrOfPinnedObject(), 9, 2, 1, out Int64 bits);
            pixels.Free();
            File.WriteAllText("logo.bmp", "BM42");
            lib.NImagePrintF("Label", "logo.bmp", 2, out Int64 file);
            Assert.Equal("IMAGE 2 1 0\nabcdefgh", Job("Label", image));
            // For arguments 9, 2, 1 only the first four bytes reach the job, while the image call
            // above wrote all eight.
            Assert.Equal("BITIMAGE 9 2 1\nabcd", Job("Label", bits));
            Assert.Equal("IMAGE 2\nBM42", Job("Label", file));
        }

        [Fact]
        public void PrintsBarcode()
        {
            lib.NOpenPrinter(Receipt, 0, callback);
            Assert.Equal(0, lib.NBarcode(Receipt, "Code39", IntPtr.Zero, 1, 2, 30, 40, Bytes("12345"), 3));
            // Only 3 of the 5 data bytes are printed, matching the count argument. The job id is
            // value1, the third field of the event text.
            Assert.Equal("BARCODE Code39 1 2 30 40\n123", Job(Receipt, events[0].Split(' ')[2]));
        }

        [Fact]
        public void BracketsDocumentsAndManagesTheQueue()
        {
            StringBuilder queue = new StringBuilder(256);
            lib.NOpenPrinter("Label", 0, callback);
            Assert.Equal(0, lib.NStartDoc("Label", out Int64 doc));
            lib.NPrint("Label", Bytes("ab"), 2, out Int64 first);
            lib.NDPrint("Label", Bytes("x"), 1, out Int64 own);
            lib.NPrint("Label", Bytes("cd"), 2, out Int64 second);
            Assert.Equal(0, lib.NEndDoc("Label"));
            // Inside a document, NPrint returns the document's id and appends to that document's
            // file, while NDPrint makes a separate job.
            Assert.Equal((doc, doc, "abcd"), (first, second, Job("Label", doc)));
            // The NDPrint job reports at once. The document reports only at NEndDoc, with its
            // total of 2 + 2 = 4 bytes.
            Assert.Equal(new[] { $"Label 2 {own} 1", $"Label 2 {doc} 4" }, events);
            Assert.Equal(2, lib.NEnumDoc("Label", queue));
            Assert.Equal($"{doc},{own}", queue.ToString());
            // Deleting the document removes its .prn file. Cancelling the next document leaves no
            // file, so only the NDPrint job stays queued.
            Assert.Equal(0, lib.NDeleteDoc("Label", doc.ToString()));
            lib.NStartDoc("Label", out Int64 cancelled);
            Assert.Equal(0, lib.NCancelDoc("Label"));
            Assert.Equal(1, lib.NEnumDoc("Label", queue));
            Assert.Equal(own.ToString(), queue.ToString());
            Assert.False(File.Exists($"Label_{doc}.prn") || File.Exists($"Label_{cancelled}.prn"));
        }

        [Fact]
        public void ReadsStatusAndInformation()
        {
            byte[] information = new byte[64];
            lib.NOpenPrinter(Receipt, 0, callback);
            lib.NGetStatus(Receipt, out Int64 status);
            Assert.Equal(5, status);
            Assert.Equal(0, lib.NResetPrinter(Receipt));
            Assert.Equal(0, lib.NResetPrinter(Receipt));
            lib.NGetStatus(Receipt, out status);
            Assert.Equal(0, status);
            // Two resets raise only one event: status 5 changes to 0 once.
            Assert.Equal(new[] { Receipt + " 1 0 0" }, events);
            // Item 1 is the ID and item 2 is the port. The return value is the text length, the
            // buffer receives a NUL-terminated copy, and time is in Unix seconds.
            Assert.Equal(2, lib.NGetInformation(Receipt, 1, information, out Int64 time));
            Assert.Equal("R1\0", Encoding.UTF8.GetString(information, 0, 3));
            Assert.InRange(time, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            Assert.Equal(6, lib.NGetInformation(Receipt, 2, information, out time));
            Assert.Equal("USB001\0", Encoding.UTF8.GetString(information, 0, 7));
        }

        [Fact]
        public void ReportsJobsToTheRegisteredCallback()
        {
            Assert.Equal(0, lib.NSetCallback(callback));
            lib.NOpenPrinter("Label", 1);
            lib.NDPrint("Label", Bytes("abc"), 3, out Int64 jobid);
            Assert.Equal(new[] { $"Label 2 {jobid} 3" }, events);
        }

        [Fact]
        public void DownloadsFirmware()
        {
            File.WriteAllText("firmware.bin", new string('z', 600));
            lib.NOpenPrinter("Label", 0);
            lib.NFirmwareDL("Label", "firmware.bin", 0, out Int16 checksum, out Int64 jobid);
            // The checksum is the byte sum taken modulo 65536: 600 × 122 = 73200, and 73200 −
            // 65536 = 7664.
            Assert.Equal((short)(600 * 'z' % 65536), checksum);
            Assert.Equal(new string('z', 600), Job("Label", jobid));
        }

        [Fact]
        public void SendsInBlocksAndLocksThePort()
        {
            lib.NOpenPrinter("Label", 0);
            Assert.Equal(0, lib.NSetWriteSize(0, 2, 1));
            Assert.Equal(0, lib.NBlockSendSetting("Label", 1));
            lib.NDPrint("Label", Bytes("abcde"), 5, out Int64 jobid);
            // Block size settings do not change the content: the job file still holds all five
            // bytes.
            Assert.Equal("abcde", Job("Label", jobid));
            Assert.Equal(0, lib.NTCPPortLock("Label", 1));
            // A second lock on an already locked port returns -5. Unlocking deletes Label.lock.
            Assert.Equal(-5, lib.NTCPPortLock("Label", 1));
            Assert.Equal(0, lib.NTCPPortLock("Label", 0));
            Assert.False(File.Exists("Label.lock"));
        }

        [Fact]
        public void RefusesUnknownAndClosedPrinters()
        {
            StringBuilder text = new StringBuilder(256);
            // -1 marks an unknown printer or ID, or a rename to an existing or empty name. -2
            // marks a known printer that is not open.
            Assert.Equal(-1, lib.NOpenPrinter("Nobody", 0));
            Assert.Equal(-1, lib.NPrint("Nobody", Bytes("a"), 1, out Int64 jobid));
            Assert.Equal(-1, lib.NGetPrinterFromID("X9", text));
            Assert.Equal(-1, lib.NRenamePrinter("Label", Receipt));
            Assert.Equal(-1, lib.NRenamePrinter("Label", ""));
            Assert.Equal(-2, lib.NPrint("Label", Bytes("a"), 1, out jobid));
        }

        [Fact]
        public void RefusesUnreadableFilesWrongDocumentStateAndUnknownItems()
        {
            lib.NOpenPrinter("Label", 0);
            // -3 is returned for a file that cannot be read, and -4 for a document call in the
            // wrong state. NBufferClear succeeds even with no document open.
            Assert.Equal(-3, lib.NImagePrintF("Label", "missing.bmp", 0, out Int64 jobid));
            Assert.Equal(-4, lib.NEndDoc("Label"));
            Assert.Equal((-4, 0), (lib.NCancelDoc("Label"), lib.NBufferClear("Label")));
            lib.NStartDoc("Label", out jobid);
            Assert.Equal(-4, lib.NStartDoc("Label", out jobid));
            // An unknown document id or information item 3 gives -1.
            Assert.Equal(-1, lib.NDeleteDoc("Label", "999"));
            Assert.Equal(-1, lib.NGetInformation("Label", 3, new byte[8], out Int64 time));
            File.Delete("printers.txt");
            // Scanning without printers.txt gives -3.
            Assert.Equal(-3, lib.NScanPrinters(0));
        }
    }
}
