/*
 * Collects diagnostic information about the local Windows machine into a temporary work folder,
 * zips that folder to a path the caller chooses, and then removes the folder. Start launches a
 * worker thread that runs ThreadGather. ThreadGather clears and recreates the work folder, then
 * calls RunPart repeatedly; each call performs the single collection task named by _step and then
 * sets _step to the next task, until END or a cancel request. Progress is raised around every step
 * and Complete once at the end, both on the worker thread, not on the thread that called Start. A
 * collection task that fails lowers the status to NGPart and writes the exception text into the
 * file it would have produced, so it still ends up in the zip; a failed zip sets NG.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace LogGatherTool
{
    public class Gather
    {
        /// <summary>
        /// Final outcome passed to Complete: Cancel when Cancel was requested (this overrides any
        /// other result), NG when creating the zip threw, NGPart when at least one collection task
        /// failed but the zip was still attempted, and OK otherwise.
        /// </summary>
        public enum Status
        {
            Cancel,
            OK,
            NG,
            NGPart,
        }

        /// <summary>
        /// Destination of the zip archive, set by Start. ZipFile.CreateFromDirectory throws if this
        /// file already exists, which makes the run end with NG.
        /// </summary>
        private string _zipPath = string.Empty;

        /// <summary>
        /// Created at the start of each run on the worker thread and disposed and set to null at
        /// its end, so the helpers that copy or delete files through it can only be used while a
        /// run is in progress.
        /// </summary>
        private FileUtility _fileUtility;
        private Thread _thread;
        private string _workPath = string.Empty;
        /// <summary>
        /// Current position in the step sequence. It starts at START, the enum's default value, and
        /// only RunPart advances it.
        /// </summary>
        private Step _step;
        /// <summary>
        /// Set by Cancel from the caller's thread and read by the worker between steps. A step that
        /// is already running, including any external process it waits on, always runs to
        /// completion first.
        /// </summary>
        private bool _cancel;
        /// <summary>
        /// Starts at OK. Collection tasks can lower it to NGPart and the zip step to NG; since ZIP
        /// comes after every collection step, an NG is never overwritten except by Cancel.
        /// </summary>
        private Status _status = Status.OK;
        /// <summary>
        /// Upper bound on how many of the newest entries GetEvent scans in each matching event log.
        /// </summary>
        private readonly int MaxCount = 3000;

        /// <summary>
        /// inTotal is always Step.TotalStep (17) and inCurrent is the step index, from 0 up to 17.
        /// For example, after GET_PROGRAM_FILELIST the handler receives (17, 9), which is about 53
        /// percent.
        /// </summary>
        public delegate void ProgressHandler(int inTotal, int inCurrent);
        public event ProgressHandler Progress;

        /// <summary>
        /// Raised exactly once per run, after the last progress report and before the file helper
        /// is disposed.
        /// </summary>
        public delegate void CompleteHandler(Status inStatus);
        public event CompleteHandler Complete;

        public Gather()
        {
        }

        /// <summary>
        /// Returns immediately; all collection work happens on a new thread, and the caller learns
        /// the result only through Complete. The thread is a foreground thread by default, so the
        /// process stays alive until the gather finishes.
        /// </summary>
        public void Start(string inZipPath)
        {
            _zipPath = inZipPath;
            _thread = new Thread(ThreadGather);
            _thread.Start();
        }

        /// <summary>
        /// Only raises a flag. The worker notices it after the current step returns, then deletes
        /// the work folder and reports Cancel.
        /// </summary>
        public void Cancel()
        {
            _cancel = true;
        }

        /// <summary>
        /// Runs on the worker thread created by Start and drives the whole collection from start to
        /// finish.
        /// </summary>
        private void ThreadGather()
        {
            _fileUtility = new FileUtility();
            // The work folder name is fixed, so every run uses the same folder under the user's
            // temp directory.
            _workPath = Path.Combine(Path.GetTempPath(), "xSyncClassroomLog");
            // Clears anything left over from an earlier run so that the zip contains only this
            // run's output. This call has to come after the FileUtility is created, because
            // DeleteTempFiles deletes through it.
            DeleteTempFiles();
            _fileUtility.CreateDirectory(_workPath);

            // First report, which is (17, 0), sent before any work has been done.
            Progress?.Invoke((int)Step.TotalStep, (int)_step);

            // One RunPart call executes one step. Cancel is checked both here and right after each
            // step, so at most one further step runs once Cancel is called.
            while (_step != Step.END && !_cancel)
            {
                RunPart();
                Progress?.Invoke((int)Step.TotalStep, (int)_step);

                if (_cancel)
                {
                    break;
                }
            }

            // Sends the final position once more. On a normal run this repeats (17, 17); after a
            // cancel it shows how far the run got.
            Progress?.Invoke((int)Step.TotalStep, (int)_step);

            // A cancel discards the partly collected files. A zip already written to _zipPath by
            // the ZIP step is not touched here.
            if (_cancel)
            {
                _status = Status.Cancel;
                DeleteTempFiles();
            }

            Complete?.Invoke(_status);

            // Runs only after Complete handlers return, so the file helper is still available to
            // them.
            _fileUtility.Dispose();
            _fileUtility = null;
        }

        /// <summary>
        /// Each case in RunPart hard-codes the step that follows it, so adding a member here also
        /// means changing the preceding case to point to it. TotalStep is an alias of END and
        /// always equals the number of steps before END.
        /// </summary>
        private enum Step
        {
            START,
            GET_IP_INFO,
            GET_DX_INFO,
            GET_SYSINFO,
            GET_EVENT_SYSTEM,
            GET_EVENT_APP,
            GET_MONITOR_INFO,
            GET_DRIVE_INFO,
            GET_WINDOWSUPDATELOG,
            GET_PROGRAM_FILELIST,
            GET_STARTUP_FILELIST,
            GET_REGISTRY,
            GET_INSTALLAPP,
            GET_TASKLIST,
            COPY_LOGFILES,
            ZIP,
            DELETE_TEMP_FILES,
            END,
            TotalStep = END,
        }

        /// <summary>
        /// Performs the work for the current _step and advances it. Most cases follow the same
        /// pattern: an inner catch records NGPart and overwrites the target file with the exception
        /// message and stack trace, and an outer catch covers a failure while writing that message,
        /// so no step can end the thread with an exception and the sequence always moves on.
        /// </summary>
        private void RunPart()
        {
            switch (_step)
            {
                // Does no work; it exists so that the first progress report shows index 0 before
                // any collection starts.
                case Step.START:
                    {
                        _step = Step.GET_IP_INFO;
                    }
                    break;
                case Step.GET_IP_INFO:
                    {
                        try
                        {
                            string ipinfo_log_file = Path.Combine(_workPath, @"ipinfo.txt");
                            try
                            {
                                using (Process proc = new Process())
                                {
                                    // Runs ipconfig /all with its output redirected, so the text
                                    // is captured directly instead of appearing in a console
                                    // window.
                                    proc.StartInfo.FileName = "ipconfig";
                                    proc.StartInfo.UseShellExecute = false;
                                    proc.StartInfo.RedirectStandardOutput = true;
                                    proc.StartInfo.CreateNoWindow = true;
                                    proc.StartInfo.WorkingDirectory = _workPath;
                                    proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                                    proc.StartInfo.Arguments = " /all";

                                    proc.Start();
                                    // ReadToEnd returns only once ipconfig closes its output, so
                                    // the whole output is captured even though the code never
                                    // waits for the process to exit.
                                    string str = proc.StandardOutput.ReadToEnd();
                                    using (StreamWriter wr = File.CreateText(ipinfo_log_file))
                                    {
                                        wr.Write(str);
                                    }
                                }
                            }
                            catch (Exception error)
                            {
                                _status = Status.NGPart;
                                string msg = string.Format("Exception: Msg={0} Stack={1}", error.Message, error.StackTrace);
                                // new StreamWriter(path) replaces the file's content, so any
                                // partial output is swapped for the exception text.
                                using (StreamWriter wr = new StreamWriter(ipinfo_log_file))
                                {
                                    wr.Write(msg);
                                }
                            }
                        }
                        catch
                        {
                            _status = Status.NGPart;
                        }

                        _step = Step.GET_DX_INFO;
                    }
                    break;
                case Step.GET_DX_INFO:
                    {
                        try
                        {
                            string dxinfo_log_file = Path.Combine(_workPath, @"dxdiag.txt");
                            try
                            {
                                using (Process proc = new Process())
                                {
                                    // Dxdiag writes the report file itself through the /t option
                                    // instead of to standard output, so nothing is redirected
                                    // here.
                                    proc.StartInfo.FileName = "Dxdiag";
                                    proc.StartInfo.WorkingDirectory = _workPath;
                                    proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                    proc.StartInfo.CreateNoWindow = true;
                                    // The target path is quoted because the user's temp directory
                                    // can contain spaces.
                                    proc.StartInfo.Arguments = " /t \"" + dxinfo_log_file + "\"";

                                    proc.Start();
                                    // Waiting is required because dxdiag writes its file on its
                                    // own; without this wait the later steps, and above all the
                                    // zip, could run before the file exists.
                                    proc.WaitForExit();
                                }
                            }
                            catch (Exception error)
                            {
                                _status = Status.NGPart;
                                string msg = string.Format("Exception: Msg={0} Stack={1}", error.Message, error.StackTrace);
                                using (StreamWriter wr = new StreamWriter(dxinfo_log_file))
                                {
                                    wr.Write(msg);
                                }
                            }
                        }
                        catch
                        {
                            _status = Status.NGPart;
                        }
                        _step = Step.GET_SYSINFO;
                    }
                    break;
                case Step.GET_SYSINFO:
                    {
                        try
                        {
                            string sys_log_file = Path.Combine(_workPath, @"sysinfo.txt");
                            try
                            {
                                using (Process proc = new Process())
                                {
                                    // systeminfo.exe is handled the same way as ipconfig: its
                                    // standard output is read to the end and saved.
                                    proc.StartInfo.FileName = "systeminfo.exe";
                                    proc.StartInfo.UseShellExecute = false;
                                    proc.StartInfo.RedirectStandardOutput = true;
                                    proc.StartInfo.CreateNoWindow = true;
                                    proc.StartInfo.WorkingDirectory = _workPath;
                                    proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                                    proc.StartInfo.Arguments = string.Empty;

                                    proc.Start();
                                    string str = proc.StandardOutput.ReadToEnd();
                                    using (StreamWriter wr = File.CreateText(sys_log_file))
                                    {
                                        wr.Write(str);
                                    }
                                }
                            }
                            catch (Exception error)
                            {
                                _status = Status.NGPart;
                                string msg = string.Format("Exception: Msg={0} Stack={1}", error.Message, error.StackTrace);
                                using (StreamWriter wr = new StreamWriter(sys_log_file))
                                {
                                    wr.Write(msg);
                                }
                            }
                        }
                        catch
                        {
                            _status = Status.NGPart;
                        }

                        _step = Step.GET_EVENT_SYSTEM;
                    }
                    break;
                case Step.GET_EVENT_SYSTEM:
                    {
                        try
                        {
                            // This name has to match the one GetEvent builds ("Event" + "System" +
                            // ".txt"), so that on failure the error text replaces that same file.
                            string log_file = Path.Combine(_workPath, "EventSystem.txt");
                            try
                            {
                                GetEvent("System");
                            }

                            catch (Exception error)
                            {
                                _status = Status.NGPart;
                                string msg = string.Format("Exception: Msg={0} Stack={1}", error.Message, error.StackTrace);
                                using (StreamWriter wr = new StreamWriter(log_file))
                                {
                                    wr.Write(msg);
                                }
                            }
                        }
                        catch
                        {
                            _status = Status.NGPart;
                        }

                        _step = Step.GET_EVENT_APP;
                    }
                    break;
                case Step.GET_EVENT_APP:
                    {
                        try
                        {
                            // Must match GetEvent's name for "Application", for the same reason as
                            // in the system log step.
                            string log_file = Path.Combine(_workPath, "EventApplication.txt");
                            try
                            {
                                GetEvent("Application");
                            }

                            catch (Exception error)
                            {
                                _status = Status.NGPart;
                                string msg = string.Format("Exception: Msg={0} Stack={1}", error.Message, error.StackTrace);
                                using (StreamWriter wr = new StreamWriter(log_file))
                                {
                                    wr.Write(msg);
                                }
                            }
                        }
                        catch
                        {
                            _status = Status.NGPart;
                        }

                        _step = Step.GET_MONITOR_INFO;
                    }
                    break;
                case Step.GET_MONITOR_INFO:
                    {
                        try
                        {
                            string log_file = Path.Combine(_workPath, "MonitorInfo.txt");
                            try
                            {
                                // Writes the monitor count followed by one line per screen,
                                // numbered from 1, with its bounds rectangle and colour depth in
                                // bits per pixel.
                                var allScreens = System.Windows.Forms.Screen.AllScreens;
                                string str = string.Format("Number of Monitors: {0}\r\n", allScreens.Length);
                                for(int i=0; i<allScreens.Length; i++) {
                                    str += string.Format("Monitor {0}: Rectangle={1}, Depth={2}\r\n", (i + 1), allScreens[i].Bounds.ToString(), allScreens[i].BitsPerPixel);
                                }

                                using (StreamWriter wr = File.CreateText(log_file))
                                {
                                    wr.Write(str);
                                }
                            }

                            catch (Exception error)
                            {
                                _status = Status.NGPart;
                                string msg = string.Format("Exception: Msg={0} Stack={1}", error.Message, error.StackTrace);
                                using (StreamWriter wr = new StreamWriter(log_file))
                                {
                                    wr.Write(msg);
                                }
                            }
                        }
                        catch
                        {
                            _status = Status.NGPart;
                        }

                        _step = Step.GET_DRIVE_INFO;
                    }
                    break;
                case Step.GET_DRIVE_INFO:
                    {
                        try
                        {
                            string log_file = Path.Combine(_workPath, "DriveInfo.txt");
                            try
                            {
                                string str = string.Empty;
                                // Fixed and RAM drives get total and free size with thousands
                                // separators (format N0, for example 256,060,514,304); every other
                                // drive type gets only its root name, so those drives' sizes are
                                // never queried.
                                var drive_infos = DriveInfo.GetDrives();
                                for (int i = 0; i < drive_infos.Length; i++)
                                {
                                    // A drive that throws while being read, for instance a fixed
                                    // drive that is not ready when its size is queried, is left
                                    // out of the list without changing the status.
                                    try
                                    {
                                        DirectoryInfo info = drive_infos[i].RootDirectory;
                                        switch (drive_infos[i].DriveType)
                                        {
                                            case DriveType.CDRom:
                                                {
                                                    str += string.Format("DriveInfo: {0}, CD-ROM drive\r\n", info.Name);
                                                }
                                                break;
                                            case DriveType.Fixed:
                                                {
                                                    str += string.Format("DriveInfo: {0}, Fixed drive, Total={1:N0}[bytes], Free={2:N0}[bytes]\r\n", info.Name, drive_infos[i].TotalSize, drive_infos[i].AvailableFreeSpace);
                                                }
                                                break;
                                            case DriveType.Network:
                                                {
                                                    str += string.Format("DriveInfo: {0}, Network drive\r\n", info.Name);
                                                }
                                                break;
                                            case DriveType.NoRootDirectory:
                                                {
                                                    str += string.Format("DriveInfo: {0}, NoRootDirectory\r\n", info.Name);
                                                }
                                                break;
                                            case DriveType.Ram:
                                                {
                                                    str += string.Format("DriveInfo: {0}, RAM drive, Total={1:N0}[bytes], Free={2:N0}[bytes]\r\n", info.Name, drive_infos[i].TotalSize, drive_infos[i].AvailableFreeSpace);
                                                }
                                                break;
                                            case DriveType.Removable:
                                                {
                                                    str += string.Format("DriveInfo: {0}, Removable drive\r\n", info.Name);
                                                }
                                                break;
                                            case DriveType.Unknown:
                                                {
                                                    str += string.Format("DriveInfo: {0}, Unknown drive\r\n", info.Name);
                                                }
                                                break;
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }

                                // The file is written only after every drive has been checked, so
                                // a failure before this point leaves no partial file behind.
                                using (StreamWriter wr = File.CreateText(log_file))
                                {
                                    wr.Write(str);
                                }
                            }

                            catch (Exception error)
                            {
                                _status = Status.NGPart;
                                string msg = string.Format("Exception: Msg={0} Stack={1}", error.Message, error.StackTrace);
                                using (StreamWriter wr = new StreamWriter(log_file))
                                {
                                    wr.Write(msg);
                                }
                            }
                        }
                        catch
                        {
                            _status = Status.NGPart;
                        }

                        _step = Step.GET_WINDOWSUPDATELOG;
                    }
                    break;
                case Step.GET_WINDOWSUPDATELOG:
                    {
                        try
                        {
                            string log_file = Path.Combine(_workPath, "WindowsUpdate.log");
                            try
                            {
                                // Copies WindowsUpdate.log from the Windows directory. If
                                // SystemRoot is not set, Path.Combine throws and the error text
                                // becomes the content of WindowsUpdate.log in the work folder.
                                string fileName = Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "WindowsUpdate.log");
                                _fileUtility.CopyFile(fileName, log_file, true);
                            }

                            catch (Exception error)
                            {
                                _status = Status.NGPart;
                                string msg = string.Format("Exception: Msg={0} Stack={1}", error.Message, error.StackTrace);
                                using (StreamWriter wr = new StreamWriter(log_file))
                                {
                                    wr.Write(msg);
                                }
                            }
                        }
                        catch
                        {
                            _status = Status.NGPart;
                        }

                        _step = Step.GET_PROGRAM_FILELIST;
                    }
                    break;
                case Step.GET_PROGRAM_FILELIST:
                    {
                        try
                        {
                            // The client and host lists each have their own try block, so a
                            // failure in one still lets the other be written.
                            string log_file = Path.Combine(_workPath, "ProgramModuleListClient.csv");
                            try
                            {
                                string strBin = PathClient.GetClientCommonBinPath();
                                // If LogFileInfo throws part-way through, this writer is disposed
                                // before the catch runs, and the catch then overwrites the partial
                                // CSV with the error text.
                                using (StreamWriter wr = new StreamWriter(log_file, false, Encoding.Default))
                                {
                                    LogCsvHeader(wr);
                                    LogFileInfo(wr, strBin, "*.*");
                                }
                            }
                            catch (Exception error)
                            {
                                _status = Status.NGPart;
                                string msg = string.Format("Exception: Msg={0} Stack={1}", error.Message, error.StackTrace);
                                using (StreamWriter wr = new StreamWriter(log_file))
                                {
                                    wr.Write(msg);
                                }
                            }

                            // The same log_file variable is reused for the host list, so its catch
                            // writes to the host CSV and not to the client CSV.
                            log_file = Path.Combine(_workPath, "ProgramModuleListHost.csv");
                            try
                            {
                                string strBin = PathHost.GetBinPath();
                                using (StreamWriter wr = new StreamWriter(log_file, false, Encoding.Default))
                                {
                                    LogCsvHeader(wr);
                                    LogFileInfo(wr, strBin, "*.*");
                                }
                            }
                            catch (Exception error)
                            {
                                _status = Status.NGPart;
                                string msg = string.Format("Exception: Msg={0} Stack={1}", error.Message, error.StackTrace);
                                using (StreamWriter wr = new StreamWriter(log_file))
                                {
                                    wr.Write(msg);
                                }
                            }
                        }
                        catch
                        {
                            _status = Status.NGPart;
                        }

                        _step = Step.GET_STARTUP_FILELIST;
                    }
                    break;
                case Step.GET_STARTUP_FILELIST:
                    {
                        try
                        {
                            string log_file = Path.Combine(_workPath, "StartupModuleList.csv");
                            try
                            {
                                // Both the all-users startup folder and the current user's startup
                                // folder go into one CSV under a single header line, all-users
                                // entries first.
                                string commonStartupDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);
                                string startupDir = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                                using (StreamWriter wr = new StreamWriter(log_file, false, Encoding.Default))
                                {
                                    LogCsvHeader(wr);
                                    LogFileInfo(wr, commonStartupDir, "*.*");
                                    LogFileInfo(wr, startupDir, "*.*");
                                }
                            }
                            catch (Exception error)
                            {
                                _status = Status.NGPart;
                                string msg = string.Format("Exception: Msg={0} Stack={1}", error.Message, error.StackTrace);
                                using (StreamWriter wr = new StreamWriter(log_file))
                                {
                                    wr.Write(msg);
                                }
                            }
                        }
                        catch
                        {
                            _status = Status.NGPart;
                        }

                        _step = Step.GET_REGISTRY;
                    }
                    break;
                case Step.GET_REGISTRY:
                    {
                        // LogRegistry handles its own errors, so each key is saved to its own file
                        // whether or not the others succeed.
                        LogRegistry(@"HKLM\HARDWARE\DESCRIPTION\System\CentralProcessor", @"reg_CPU.txt");
                        LogRegistry(@"HKLM\Software\Microsoft\NET Framework Setup", @"reg_NETFrameworkSetup.txt");
                        _step = Step.GET_INSTALLAPP;
                    }
                    break;
                case Step.GET_INSTALLAPP:
                    {
                        LogRegistry(@"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", @"reg_Uninstall_HKLM.txt");
                        // The 32-bit uninstall key is queried separately from the native one, so
                        // both lists of installed applications appear in the output.
                        LogRegistry(@"HKLM\SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall", @"reg_Uninstall_HKLM_Wow6432Node.txt");
                        LogRegistry(@"HKCU\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", @"reg_Uninstall_HKCU.txt");
                        _step = Step.GET_TASKLIST;
                    }
                    break;
                case Step.GET_TASKLIST:
                    {
                        try
                        {
                            string log_file = Path.Combine(_workPath, "tasklist.txt");
                            try
                            {
                                // GetTasklist writes tasklist.txt itself; log_file is used here
                                // only to receive error text.
                                GetTasklist(log_file);
                            }

                            catch (Exception error)
                            {
                                _status = Status.NGPart;
                                string msg = string.Format("Exception: Msg={0} Stack={1}", error.Message, error.StackTrace);
                                using (StreamWriter wr = new StreamWriter(log_file))
                                {
                                    wr.Write(msg);
                                }
                            }
                        }
                        catch
                        {
                            _status = Status.NGPart;
                        }

                        _step = Step.COPY_LOGFILES;
                    }
                    break;
                case Step.COPY_LOGFILES:
                    {
                        try
                        {
                            // LogClient.txt and LogHost.txt are created only when copying the
                            // client or host files throws, and then they hold only the error
                            // message.
                            string log_file = Path.Combine(_workPath, "LogClient.txt");
                            try
                            {
                                // The same exclusion names apply to both the common tree and the
                                // user tree. They filter directories only and are compared at
                                // every depth.
                                string[] exclude_array = PathClient.ExcludePathArray;
                                string src = PathClient.GetClientCommonPath();
                                // Files are copied into Client\Common and Client\User inside the
                                // work folder, which keeps the two trees apart in the zip.
                                string dst = Path.Combine(_workPath, "Client", "Common");
                                CopyLogFiles(src, dst, exclude_array);
                                src = PathClient.GetClientUserPath();
                                dst = Path.Combine(_workPath, "Client", "User");
                                CopyLogFiles(src, dst, exclude_array);
                            }
                            catch (Exception error)
                            {
                                _status = Status.NGPart;
                                string msg = string.Format("Exception: Msg={0} Stack={1}", error.Message, error.StackTrace);
                                using (StreamWriter wr = new StreamWriter(log_file))
                                {
                                    wr.Write(msg);
                                }
                            }

                            // The host copy has its own try block, so a client failure does not
                            // prevent the host files from being collected.
                            log_file = Path.Combine(_workPath, "LogHost.txt");
                            try
                            {
                                string[] exclude_array = PathHost.ExcludePathArray;
                                string src = PathHost.GetAllUsersProfilePath();
                                string dst = Path.Combine(_workPath, "Host", "Common");
                                CopyLogFiles(src, dst, exclude_array);
                                src = PathHost.GetAppDataPath();
                                dst = Path.Combine(_workPath, "Host", "User");
                                CopyLogFiles(src, dst, exclude_array);
                            }
                            catch (Exception error)
                            {
                                _status = Status.NGPart;
                                string msg = string.Format("Exception: Msg={0} Stack={1}", error.Message, error.StackTrace);
                                using (StreamWriter wr = new StreamWriter(log_file))
                                {
                                    wr.Write(msg);
                                }
                            }
                        }
                        catch
                        {
                            _status = Status.NGPart;
                        }

                        _step = Step.ZIP;
                    }
                    break;
                case Step.ZIP:
                    {
                        try
                        {
                            // Archives the contents of the work folder. This is the only step
                            // whose failure sets NG instead of NGPart.
                            ZipFile.CreateFromDirectory(_workPath, _zipPath);
                        }
                        catch (Exception error)
                        {
                            _status = Status.NG;
                            string.Format("Exception: Msg={0} Stack={1}", error.Message, error.StackTrace);
                        }
                        // The work folder is removed whether or not the zip succeeded.
                        _step = Step.DELETE_TEMP_FILES;
                    }
                    break;
                case Step.DELETE_TEMP_FILES:
                    {
                        DeleteTempFiles();
                        // END stops the loop in ThreadGather.
                        _step = Step.END;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes the recent entries of each event log whose name contains eventType into
        /// Event&lt;eventType&gt;.txt in the work folder. Because the match is on a substring, more
        /// than one log can match; each match then creates the same file anew, so only the last
        /// matching log's entries remain.
        /// </summary>
        private void GetEvent(string eventType)
        {
            EventLog[] eventLogs = EventLog.GetEventLogs();
            foreach (System.Diagnostics.EventLog log in eventLogs)
            {
                if (log.Log.Contains(eventType))
                {
                    using (TextWriter tw = new StreamWriter(Path.Combine(_workPath, "Event" + eventType + ".txt")))
                    {
                        // Only the newest MaxCount entries are scanned. For example, with 5000
                        // entries firstIndex is 2000 and indices 2000 to 4999 are read; with 1200
                        // entries it is 0 and all of them are read.
                        int firstIndex = Math.Max(0, log.Entries.Count - MaxCount);
                        // The entry count is read once, so entries added while the loop runs are
                        // not included.
                        for (int count = log.Entries.Count, index = firstIndex; index < count; index++)
                        {
                            // Keeps only entries generated within the last month, measured from
                            // the moment each entry is checked.
                            if (DateTime.Compare(log.Entries[index].TimeGenerated, DateTime.Now.AddMonths(-1)) > 0)
                            {
                                string header_line0 = log.Entries[index].TimeGenerated.ToString();
                                string header_line1 = string.Format("{0}\t{1}\t{2}\t{3}", log.Entries[index].EntryType.ToString(), log.Entries[index].Category, log.Entries[index].Source, log.Entries[index].InstanceId.ToString());
                                // Line endings are normalised to \n before splitting, so both CRLF
                                // and LF messages split into single lines.
                                string[] msg_list = log.Entries[index].Message.Replace("\r\n", "\n").Split('\n');
                                // The counter also advances on blank lines, so each written line
                                // keeps its original position; for example, "A\r\n\r\nB" produces
                                // lines numbered (0) and (2).
                                int msg_num = 0;
                                foreach (string msg in msg_list)
                                {
                                    if (msg.Trim() != "")
                                    {
                                        // Tab-separated fields: time, (line number), entry type,
                                        // category, source, instance id, message line. Every line
                                        // of a message repeats the same header fields.
                                        tw.WriteLine(string.Format("{0}\t({1})\t{2}\t{3}", header_line0, msg_num.ToString(), header_line1, msg));
                                    }
                                    msg_num++;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Column header for the CSVs filled by LogFileInfo, whose rows follow this column order.
        /// </summary>
        private void LogCsvHeader(StreamWriter inStream)
        {
            inStream.WriteLine("FilePath,CompanyName,ProductName,ProductVersion,FileVersion,AssemblyName,AssemblyVersion,FileSize,FileCreationDateTime,FileUpdateDateTime");
        }

        /// <summary>
        /// Appends one CSV row for each file under inPath and all its subfolders, in the same
        /// stream. A missing folder adds nothing and is not treated as an error; a file that fails
        /// produces an exception row instead of stopping the list.
        /// </summary>
        private void LogFileInfo(StreamWriter inStream, string inPath, string inSearchPattern)
        {
            if (!Directory.Exists(inPath))
            {
                return;
            }

            string[] files = Directory.GetFiles(inPath, inSearchPattern, SearchOption.AllDirectories);
            foreach (string file in files)
            {
                string filePath = file;
                string str = string.Empty;
                try
                {
                    // Shortcut files are recognised by extension, compared case-insensitively, so
                    // ".LNK" matches as well.
                    if (string.Compare(Path.GetExtension(filePath), ".lnk", true) == 0)
                    {
                        // The row written for a shortcut holds its path, target, arguments,
                        // description and working directory, and does not follow the header's
                        // columns. A second row with the target's own details follows it.
                        Shortcut shortcut = new Shortcut();
                        shortcut.Load(filePath);

                        string strShortcut = string.Format("{0},{1},{2},{3},{4}",
                        filePath,
                        shortcut.TargetPath,
                        shortcut.Arguments,
                        shortcut.Description,
                        shortcut.WorkingDirectory);
                        inStream.WriteLine(strShortcut);

                        // From here on the shortcut's target is described instead of the .lnk
                        // file. A target that cannot be read ends up as an exception row.
                        filePath = shortcut.TargetPath;
                    }

                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(filePath);
                    FileInfo fileinfo = new FileInfo(filePath);
                    string CompanyName = info.CompanyName;
                    string ProductName = info.ProductName;
                    string ProductVersion = info.ProductVersion;
                    string FileVersion = info.FileVersion;
                    // Commas inside version strings would add columns to the CSV, so they are
                    // replaced with dots; for example "1, 0, 0, 5" becomes "1. 0. 0. 5".
                    if (!String.IsNullOrEmpty(FileVersion))
                    {
                        FileVersion = FileVersion.Replace(',', '.');
                        ProductVersion = ProductVersion.Replace(',', '.');
                    }
                    string AssemblyName = string.Empty;
                    string AssemblyVersion = string.Empty;
                    try
                    {
                        // GetAssemblyName throws for files that are not .NET assemblies; the empty
                        // catch leaves both assembly columns empty for such files.
                        System.Reflection.AssemblyName asmName = System.Reflection.AssemblyName.GetAssemblyName(filePath);
                        AssemblyName = asmName.Name;
                        AssemblyVersion = asmName.Version.ToString();
                    }
                    catch
                    {

                    }

                    // Twelve values fill ten columns: the creation date and time share one column,
                    // separated by a space, and so do the last-write date and time, both formatted
                    // by the current culture.
                    str = string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8} {9},{10} {11}",
                    filePath,
                    CompanyName,
                    ProductName,
                    ProductVersion,
                    FileVersion,
                    AssemblyName,
                    AssemblyVersion,
                    fileinfo.Length,
                    fileinfo.CreationTime.ToShortDateString(), fileinfo.CreationTime.ToLongTimeString(),
                    fileinfo.LastWriteTime.ToShortDateString(), fileinfo.LastWriteTime.ToLongTimeString());
                }
                catch (Exception error)
                {
                    // The exception row contains a line break, so it spans two lines of the CSV.
                    str = string.Format("Exception: Path({0})\r\n Msg={1} Stack={2}", filePath, error.Message, error.StackTrace);
                }
                if (!string.IsNullOrEmpty(str))
                {
                    inStream.WriteLine(str);
                }
            }
        }

        /// <summary>
        /// Saves the recursive output of "reg query &lt;key&gt; /s" to inFilePath inside the work
        /// folder. Only standard output is captured, so anything reg prints to standard error is
        /// not saved and does not change the status.
        /// </summary>
        private void LogRegistry(string inRegistryPath, string inFilePath)
        {
            try
            {
                string logFilePath = Path.Combine(_workPath, inFilePath);
                try
                {
                    using (Process proc = new Process())
                    {
                        proc.StartInfo.FileName = "reg";
                        proc.StartInfo.UseShellExecute = false;
                        proc.StartInfo.RedirectStandardOutput = true;
                        proc.StartInfo.CreateNoWindow = true;
                        proc.StartInfo.WorkingDirectory = _workPath;
                        proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                        proc.StartInfo.Arguments = string.Format("query \"{0}\" /s", inRegistryPath);
                        proc.Start();
                        string str = proc.StandardOutput.ReadToEnd();
                        using (StreamWriter wr = File.CreateText(logFilePath))
                        {
                            wr.Write(str);
                        }
                    }
                }
                catch (Exception error)
                {
                    _status = Status.NGPart;
                    string msg = string.Format("Exception: Msg={0} Stack={1}", error.Message, error.StackTrace);
                    // Overwrites whatever partial output was already written with the exception
                    // text, as the steps in RunPart do.
                    using (StreamWriter wr = new StreamWriter(logFilePath))
                    {
                        wr.Write(msg);
                    }
                }
            }
            catch
            {
                _status = Status.NGPart;
            }
        }

        /// <summary>
        /// Builds a text block for each running process and writes it all to inLogFile in one go at
        /// the end.
        /// </summary>
        private void GetTasklist(string inLogFile)
        {
            Process[] procs = System.Diagnostics.Process.GetProcesses();
            StringBuilder sb = new StringBuilder();
            foreach (Process proc in procs)
            {
                try
                {
                    // The name is appended before MainModule is touched. A process whose module
                    // cannot be read, for example because access is denied, therefore shows its
                    // name followed by "No Information".
                    sb.AppendLine(string.Format("ProcessName: {0}", proc.ProcessName));
                    sb.AppendLine(string.Format("FileName: {0}", proc.MainModule.FileName));
                    sb.AppendLine(string.Format("PeakWorkingSet64: {0:#,0}", proc.PeakWorkingSet64));
                    sb.AppendLine(string.Format("MaxWorkingSet: {0:#,0}", proc.MaxWorkingSet.ToInt64()));
                    sb.AppendLine(string.Format("MinWorkingSet: {0:#,0}", proc.MinWorkingSet.ToInt64()));
                    sb.AppendLine("info:");
                    // Multi-line version details of the process's main executable end each process
                    // block.
                    sb.AppendLine(proc.MainModule.FileVersionInfo.ToString());
                }
                catch
                {
                    sb.AppendLine("No Information");
                    sb.AppendLine(" ");
                }
            }
            using (TextWriter tw = new StreamWriter(inLogFile))
            {
                tw.Write(sb.ToString());
            }
        }

        /// <summary>
        /// Recursively copies the tree at inSrcPath into inDstPath, skipping any subdirectory whose
        /// name exactly equals (case-sensitively) an entry of inExcludeArray, at every depth. A
        /// source folder that does not exist copies nothing.
        /// </summary>
        private void CopyLogFiles(string inSrcPath, string inDstPath, string[] inExcludeArray)
        {
            if (!Directory.Exists(inSrcPath))
            {
                return;
            }

            // Directory
            string[] dir_array = Directory.GetDirectories(inSrcPath, "*.*", SearchOption.TopDirectoryOnly);
            // Subdirectories are handled before the files at each level, and each destination
            // subfolder is created before recursing, so empty folders that are not excluded still
            // appear in the copy.
            foreach (string dir in dir_array)
            {
                string dir_name = Path.GetFileName(dir);

                bool exclude_flag = false;
                foreach (string exclude_name in inExcludeArray)
                {
                    if (exclude_name == dir_name)
                    {
                        exclude_flag = true;
                        break;
                    }
                }
                if (exclude_flag)
                {
                    continue;
                }

                string dst = Path.Combine(inDstPath, dir_name);
                _fileUtility.CreateDirectory(dst);
                CopyLogFiles(dir, dst, inExcludeArray);
            }

            // File
            string[] file_array = Directory.GetFiles(inSrcPath, "*.*", SearchOption.TopDirectoryOnly);
            // Every file at this level is copied; exclusion applies only to directory names.
            foreach (string file in file_array)
            {
                string file_name = Path.GetFileName(file);

                string dst = Path.Combine(inDstPath, file_name);

                _fileUtility.CopyFile(file, dst, true);
            }
        }

        /// <summary>
        /// Removes the work folder along with everything in it. Called before a run, after zipping,
        /// and on cancel; returns early when the folder does not exist, as on the first run.
        /// </summary>
        private void DeleteTempFiles()
        {
            if (!Directory.Exists(_workPath))
            {
                return;
            }

            // Every file at every depth is deleted first, then every subdirectory, and only then
            // the root folder.
            string[] files = Directory.GetFiles(_workPath, "*.*", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                _fileUtility.DeleteFile(file);
            }
            string[] dirs = Directory.GetDirectories(_workPath, "*.*", SearchOption.AllDirectories);
            foreach (string dir in dirs)
            {
                _fileUtility.DeleteDirectory(dir);
            }

            _fileUtility.DeleteDirectory(_workPath);
        }
    }
}
