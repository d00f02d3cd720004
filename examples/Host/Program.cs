/*
 * Runs one library feature per subcommand chosen by the first argument: a TCP command server with
 * callbacks, the dependency installer, login validation, a CSV export to Excel, a Hirox image
 * capture and a message box. Strings go to the NativeExports functions as pinned UTF-16 pointers
 * through Call, and char* results are read back with new string. A missing or unknown subcommand
 * prints the usage; missing or malformed arguments throw out of Main.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GarreMex;
using ManagedCSharp;

namespace Host
{
    /// <summary>
    /// Does the host program's part: calls the libraries as the host does, one subcommand a purpose.
    /// </summary>
    static unsafe class Program
    {
        static void Main(string[] args)
        {
            switch (args.FirstOrDefault())
            {
                case "socket": Socket(int.Parse(args[1]), int.Parse(args[2])); break;
                case "setup": Setup(args[1], args[2]); break;
                case "login": Login(args[1], args[2], args[3], args[4]); break;
                case "excel": Excel(args[1], args[2], args[3]); break;
                case "sheets": Console.WriteLine(Call(args[1], book => new string(NativeExports.GetWorkbookSheets(book)))); break;
                case "hirox": Hirox(args[1]); break;
                case "message": int n = int.Parse(args[1]); NativeExports.ShowMessageBox(&n); break;
                default:
                    Console.WriteLine("Host socket PORT STATE | setup install|uninstall FOLDER | login windows|domain|directory USER PASSWORD DOMAIN");
                    Console.WriteLine("     excel CSV BOOK|new SHEET | sheets BOOK | hirox IMAGE | message N");
                    break;
            }
        }

        /// <summary>
        /// Pointer types cannot be generic type arguments, so Func&lt;char*, T&gt; is not possible
        /// and this delegate takes its place.
        /// </summary>
        delegate T WithChars<T>(char* chars);

        /// <summary>
        /// Hands the text to the call as the host does: a null-terminated UTF-16 string.
        /// </summary>
        static T Call<T>(string text, WithChars<T> call)
        {
            // fixed pins the string for the call and C# strings end in a null char; the pointer is
            // valid only until call returns and must not be kept.
            fixed (char* chars = text)
            {
                return call(chars);
            }
        }

        static void Socket(int port, int state)
        {
            int runNo = 0;
            // Both callbacks write through the ref argument: this one always reports the state
            // from the command line, the next counts calls, giving 1, 2, 3 and so on. The
            // GC.KeepAlive calls at the end keep both delegates alive while the native side may
            // still call them through their function pointers.
            ZalrorelSocketApi.ScriptManagerProcessCommand testState = (ref int value) => value = state;
            ZalrorelSocketApi.ScriptManagerProcessCommand runNumber = (ref int value) => value = ++runNo;
            ZalrorelSocketApi.TcpSetSocketResponseCommand(Marshal.GetFunctionPointerForDelegate(testState));
            ZalrorelSocketApi.TcpSetSocketRunNoResponseCommand(Marshal.GetFunctionPointerForDelegate(runNumber));
            ZalrorelSocketApi.SetTcpPort(port);
            bool started = ZalrorelSocketApi.Start();
            Console.WriteLine("Start: " + started);
            // Enter is read on a task so the loop can keep polling; the loop does not run at all
            // when Start fails.
            Task enter = Task.Run(() => Console.ReadLine());
            while (started && !enter.IsCompleted)
            {
                // Drains all pending commands, then waits 100 ms before polling again.
                while (ZalrorelSocketApi.IsPendingCommand())
                {
                    Console.WriteLine("command: " + ZalrorelSocketApi.GetCommandFromList());
                }
                Thread.Sleep(100);
            }
            GC.KeepAlive(testState);
            GC.KeepAlive(runNumber);
        }

        static void Setup(string action, string folder)
        {
            var installer = new DependencyInst.Installer { Context = new InstallContext() };
            // The installer takes its folder from this path.
            installer.Context.Parameters["assemblypath"] = folder + "\\DependencyInst.exe";
            if (action == "install")
            {
                var state = new Hashtable();
                // Install and Commit share one state dictionary; Uninstall is given none.
                installer.Install(state);
                installer.Commit(state);
            }
            else
            {
                installer.Uninstall(null);
            }
        }

        static void Login(string kind, string user, string password, string domain)
        {
            Console.WriteLine(LoginValidator.GetLoggedInUserName());
            // Any kind other than windows or domain uses the directory validator.
            Func<string, string, string, int> validate = kind == "windows" ? LoginValidator.ValidateUsingWindows
                : kind == "domain" ? (Func<string, string, string, int>)LoginValidator.LoginWithDomain : LoginValidator.LoginWithActiveDirectory;
            Console.WriteLine(validate(user, password, domain));
        }

        static void Excel(string csv, string book, string sheet)
        {
            // Lines are split at every comma with no quoting, and the first line gives the titles.
            string[][] rows = File.ReadAllLines(csv).Select(line => line.Split(',')).ToArray();
            string[] titles = rows[0];
            bool opened = book == "new" ? NativeExports.OpenNewWorkbook()
                : Call(book, path => Call(sheet, name => NativeExports.OpenExistingWorkbook(path, 0, name)));
            if (!opened)
            {
                Console.WriteLine(new string(NativeExports.LastException()));
                return;
            }
            // The titles are written below the last used row, so appending to a sheet repeats the
            // title row.
            Console.WriteLine("rows already there: " + NativeExports.SetAppendData(titles.Length));
            for (int col = 1; col <= titles.Length; col++)
            {
                // Titles go in row 1 with fill 15, centre alignment, thin borders on all edges and
                // width 15.
                Call(titles[col - 1], title => { NativeExports.SendCurrentCellDataStr(col, 1, title); return 0; });
                NativeExports.SetCurrentCellColor(col, 1, 15);
                NativeExports.SetCurrentCellAlignment(col, 1, -4108);
                NativeExports.SetCurrentCellBorders(col, 1, 1, 1, 1, 1);
                NativeExports.SetCurrentSheetColumnWidth(col, 15);
            }
            // IndexOf gives -1 for a missing title, so the column becomes 0 and no table column is
            // treated as a date or time.
            NativeExports.SetDateCol(Array.IndexOf(titles, "date") + 1);
            NativeExports.SetTimeCol(Array.IndexOf(titles, "time") + 1);
            // Table row 1 stays empty: the titles are there.
            NativeExports.SetupExcelTable(rows.Length);
            for (int row = 1; row < rows.Length; row++)
            {
                // Each cell is right-aligned (-4152) with thin borders.
                MxExcelCellData[] cells = rows[row].Select(text => new MxExcelCellData { alignment = -4152, left = 1, top = 1, right = 1, bottom = 1 }).ToArray();
                fixed (MxExcelCellData* cdata = cells)
                {
                    // A fixed local may not be used inside a lambda, so the pointer is copied to
                    // an ordinary local; the array stays pinned because the call runs inside the
                    // fixed block.
                    MxExcelCellData* data = cdata;
                    // CSV line row becomes table row row + 1, which lands under the titles.
                    Call(string.Join("\t", rows[row]), text => { NativeExports.SendCellDataAlignmentBorders(1, row + 1, text, data, cells.Length); return 0; });
                }
            }
            // After the rows are handed over, the sheet is printed and the book closed with
            // saving.
            NativeExports.UpdateExcelSheet(false);
            NativeExports.PrintSheet();
            NativeExports.CloseExcel(true);
        }

        static void Hirox(string image)
        {
            using (var window = new Form())
            {
                // The form is never shown; it only gives the SDK a window handle, and Cleanup runs
                // before the form is disposed.
                NativeExports.Hirox_Connect((HWND__*)window.Handle);
                Console.WriteLine("image taken: " + Call(image, path => NativeExports.Hirox_GetImage(path)));
                NativeExports.Hirox_Cleanup();
            }
        }
    }
}
