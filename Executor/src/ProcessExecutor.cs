/*
 * Runs an external program with redirected standard input, output and error, blocking the calling
 * thread until the program exits, while other threads may send it input lines or kill it along
 * with all of its descendant processes. Output lines go to the handler given to CreateExecutor.
 * Error lines go to the debugger handler, which also receives the message of any exception thrown
 * while starting or waiting. The running Process sits in a shared field that RunInternal sets
 * before starting and clears after the process ends, so Stop and Input return false when no run is
 * in progress.
 */
using System;
using System.Diagnostics;
using System.Management;

namespace Executor
{
    public class ProcessExecutor
    {
        public delegate void OutputHandler(string info);
        public delegate void ExceptionHandler(Exception e);

        /// <summary>
        /// Stays null when CreateExecutor gets no output handler, and RunInternal then attaches
        /// nothing to the output event.
        /// </summary>
        public DataReceivedEventHandler OutputDataReceived { private get; set; }

        public DataReceivedEventHandler ErrorDataReceived { private get; set; }

        public OutputHandler Debugger { get; set; }

        /// <summary>
        /// Volatile so that Stop and Input, called on other threads, see the value RunInternal sets
        /// and clears.
        /// </summary>
        private volatile Process process;

        public static ProcessExecutor CreateExecutor(OutputHandler outputHandler, OutputHandler debugger)
        {
            ProcessExecutor executor = new ProcessExecutor();
            executor.InitializeOutputListeners(outputHandler, debugger);
            return executor;
        }

        protected ProcessExecutor()
        {
        }

        protected void InitializeOutputListeners(OutputHandler outputHandler, OutputHandler debugger)
        {
            if (outputHandler != null)
            {
                OutputDataReceived = (object sender, DataReceivedEventArgs e) =>
                {
                    outputHandler(e.Data);
                };
            }

            // Set even when debugger is null, in which case error lines are still read but
            // discarded.
            ErrorDataReceived = (object sender, DataReceivedEventArgs e) =>
            {
                debugger?.Invoke(e.Data);
            };

            Debugger = debugger;
        }

        // blocking
        public virtual void Run(String cmdPath, String args)
        {
            RunInternal(cmdPath, args);
        }

        // stop the process
        public bool Stop()
        {
            // Read once: the run thread clears the field when the process ends.
            var running = process;
            if (running != null)
            {
                try
                {
                    KillProcessAndChildren(running.Id);
                    return true;
                }
                catch (InvalidOperationException)
                {
                    // the run thread closed the process meanwhile
                }
            }
            return false;
        }

        // interact with the program
        public bool Input(String inputData)
        {
            // Read once: the run thread clears the field when the process ends.
            var running = process;
            if(running != null)
            {
                try
                {
                    running.StandardInput.WriteLine(inputData);
                    running.StandardInput.Flush();
                    return true;
                }
                catch (InvalidOperationException)
                {
                    // the input stream is not open before process.Start completes, nor once the run
                    // thread has closed the process
                }
            }
            return false;
        }

        private void RunInternal(String cmdPath, String args)
        {
            // Stored before the start info is filled in; a Stop in this window returns false
            // because reading Id of a process not yet started throws InvalidOperationException.
            process = new System.Diagnostics.Process();

            try
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.FileName = cmdPath;
                startInfo.Arguments = args;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.RedirectStandardInput = true;
                startInfo.CreateNoWindow = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Must be false for the standard streams to be redirected.
                startInfo.UseShellExecute = false;
                process.StartInfo = startInfo;
                if (OutputDataReceived != null)
                {
                    process.OutputDataReceived += OutputDataReceived;
                }
                
                if(ErrorDataReceived != null)
                {
                    process.ErrorDataReceived += ErrorDataReceived;
                }
                process.Start();
                // The asynchronous reads can only begin after Start; each line read then raises
                // the matching event.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Waits with no timeout, and because asynchronous readers are attached it also
                // waits for the redirected output to be drained.
                process.WaitForExit();
            }
            catch (System.Exception e)
            {
                // The exception is reported and not rethrown, so Run returns normally and its
                // caller carries on.
                Debugger?.Invoke(e.Message);
            }
            finally
            {
                process.Close();
                // Cleared after Close so that later Stop and Input calls return false without
                // touching the closed process.
                process = null;
            }
        }

        /// <summary>
        /// Depth first: asks WMI's Win32_Process for processes whose parent is pid and recurses
        /// into each before killing pid itself. For pid 100 with child 200, whose own child is 300,
        /// the kill order is 300, 200, 100.
        /// </summary>
        void KillProcessAndChildren(int pid)
        {
            using (ManagementObjectSearcher processSearcher = new ManagementObjectSearcher
              ("Select * From Win32_Process Where ParentProcessID=" + pid))
            using (ManagementObjectCollection processCollection = processSearcher.Get())
            {
                if (processCollection != null)
                {
                    foreach (ManagementObject mo in processCollection)
                    {
                        using (mo)
                        {
                            KillProcessAndChildren(Convert.ToInt32(mo["ProcessID"]));
                        }
                    }
                }
            }

            try
            {
                using (Process proc = Process.GetProcessById(pid))
                {
                    // A process that has already exited is skipped instead of killed.
                    if (!proc.HasExited)
                    {
                        proc.Kill();
                    }
                }
            }
            catch (ArgumentException)
            {
                // the process is no longer running
            }
        }
    }
}
