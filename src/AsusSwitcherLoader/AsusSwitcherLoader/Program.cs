/*
 * Keeps AsusSwitcher running in the current session and starts it again whenever it exits. Main
 * quits if another loader already runs in this session, kills any AsusSwitcher already running
 * here, then loops launching it through RunExternalExe, which blocks until the child ends. A first
 * argument of "--boot" or "--install" passes "--boot" to the first launch only.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Reflection;
using System.Threading;


//exe application that watch for other instances to kill and restart the target executable file when close
namespace AsusSwitcherLoader
{
    static class Program
    {
        static int Main(string[] args)
        {
            bool enabledWakeupOnBoot = false;

            //args
            if (args.GetLength(0) >= 1)
            {
                if (args[0] == "--boot" || args[0] == "--install")
                {
                    enabledWakeupOnBoot = true;
                }
            }

            //avoid multi instance
            Process myProc = System.Diagnostics.Process.GetCurrentProcess();
            String myProcName = "AsusSwitcherLoader";

            System.Diagnostics.Process[] myProcList = System.Diagnostics.Process.GetProcessesByName(myProcName);
            if (myProcList.Length > 1)
            {
                for (int i = 0; i < myProcList.Length; i++)
                {
                    // Instances in other sessions are ignored, so each logged-on user can run one
                    // loader; with two loaders in this session the method returns 2.
                    if (myProcList[i].SessionId == myProc.SessionId && myProcList[i].Id != myProc.Id)
                    {
                        return myProcList.Length;
                    }
                }
            }

            //stop the application if exists
            String watchForProcName = "AsusSwitcher";
            System.Diagnostics.Process[] procList =
                System.Diagnostics.Process.GetProcessesByName(watchForProcName);

            for (int i = 0; i < procList.Length; i++)
            {
                if (procList[i].SessionId == myProc.SessionId)
                {
                    // Killing the running copy makes the loop below start a fresh one; the 500 ms
                    // pause after each kill gives it time to close first.
                    procList[i].Kill();
                    System.Threading.Thread.Sleep(500);
                }
            }

            try
            {
                String exeToStart = "AsusSwitcher.exe";

                //always use the current dir
                Directory.SetCurrentDirectory(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

                // Each pass waits 1 s, runs the target until it exits, then waits 2 s, so the
                // target comes back about 3 s after it closes. The loop ends only when an
                // exception is thrown.
                while (true)
                {
                    System.Threading.Thread.Sleep(1000);

                    if (enabledWakeupOnBoot)
                    {
                        //disable Wake-up on boot on first run
                        RunExternalExe(exeToStart, "--boot");
                        // Later launches get no arguments.
                        enabledWakeupOnBoot = false;
                    }
                    else
                    {
                        RunExternalExe(exeToStart);
                    }

                    System.Threading.Thread.Sleep(2000);
                }
            }
            catch
            {
                // Any failure to set the directory or start the target ends the restart loop here.
                System.Console.WriteLine("Can't find AsusSwitcher ?");
            }

            return myProcList.Length;
        }

        /// <summary>
        /// Starts the target hidden and waits for it to exit. A start failure is rethrown with the
        /// file name and arguments added to the message.
        /// </summary>
        private static string RunExternalExe(string filename, string arguments = null)
        {
            var process = new Process();

            process.StartInfo.FileName = filename;
            // A null or empty value leaves Arguments unset.
            if (!string.IsNullOrEmpty(arguments))
            {
                process.StartInfo.Arguments = arguments;
            }

            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.UseShellExecute = false;

            StringBuilder stdOutput = new StringBuilder();
            process.OutputDataReceived += (sender, args) => stdOutput.Append(args.Data);

            try
            {
                process.Start();
                process.WaitForExit();
            }
            catch (Exception e)
            {
                throw new Exception("OS error while executing " + filename + arguments + ": " + e.Message, e);
            }

            return stdOutput.ToString();
        }
    }
}
