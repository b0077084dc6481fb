/*
 * Runs several ProcessExecutors at once, each on its own thread, and lets the caller wait for all
 * of them, stop all of them, or send input to one by its id. A CountdownEvent starts at one for
 * the caller, gains one per executor in Start and loses one as each run thread finishes.
 * WaitFinished removes the caller's share and then blocks until the count reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Executor
{
    public class ProcessExecutorRunner
    {
        private volatile CountdownEvent countDown;

        // block the thread until all process completed
        public void WaitFinished()
        {
            if(countDown != null)
            {
                countDown.Signal();
                countDown.Wait();
                countDown.Dispose();
                countDown = null;
            }
        }

        public bool IsRunning()
        {
            // The caller's share keeps the count at one or more until WaitFinished. With two
            // executors the count goes 1, then 3, then back to 1 once both finish, so this stays
            // true until WaitFinished signals.
            return countDown != null && countDown.CurrentCount > 0;
        }

        public void Start()
        {
            countDown = new CountdownEvent(1);
            foreach(var exec in executors.Values)
            {
                // Counted before the thread starts, so a fast-finishing run cannot drive the count
                // to zero early.
                countDown.AddCount();
                exec.Run();
            }
        }

        public void Stop()
        {
            foreach(var e in executors.Values)
            {
                e.Stop();
            }
        }

        public void AddExecutor(string executorId, ProcessExecutor executor, string cmdPath, string args)
        {
            ProcessExecutorWrapper wrapper = new ProcessExecutorWrapper(this, executor, cmdPath, args);
            // Dictionary.Add throws ArgumentException on a duplicate id.
            executors.Add(executorId, wrapper);
        }

        public bool Input(string executorId, string inputData)
        {
            ProcessExecutorWrapper wrapper;
            // The null check comes first because TryGetValue throws on a null key.
            if(executorId != null && executors.TryGetValue(executorId, out wrapper) && wrapper != null)
            {
                return wrapper.Input(inputData);
            }
            return false;
        }

        private Dictionary<string, ProcessExecutorWrapper> executors = new Dictionary<string, ProcessExecutorWrapper>();

        private class ProcessExecutorWrapper
        {
            ProcessExecutorRunner owner;
            ProcessExecutor executor;

            String commandPath;
            String arguments;

            public ProcessExecutorWrapper(ProcessExecutorRunner runner, ProcessExecutor anExecutor, string cmdPath, string args)
            {
                owner = runner;
                executor = anExecutor;
                commandPath = cmdPath;
                arguments = args;
            }

            public void Run() 
            {
                Thread thread = new Thread(new ThreadStart(this.RunInternal));
                thread.Start();
            }

            public bool Stop()
            {
                return executor.Stop();
            }

            public bool Input(string inputData)
            {
                return executor.Input(inputData);
            }

            void RunInternal()
            {
                executor.Run(commandPath, arguments);
                // Signals only after the blocking Run returns, that is, after the process has
                // exited or failed to start.
                owner.countDown.Signal();
            }
        }
    }
}
