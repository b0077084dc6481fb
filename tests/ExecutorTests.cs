/*
 * Exercises the process-running classes with real shell and python3 programs, gathering each
 * program's output and error lines into two lists through handlers built by Collect. Where a test
 * must act while a program is still running, it calls Run on a background thread and polls with
 * ServerFixture.WaitFor until the program is ready for input or has printed what the test needs.
 * The process checks read /proc and the programs run under /bin/sh, so these tests need a
 * Linux-like system.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Executor;
using Xunit;

namespace Backend.Tests
{
    public class ExecutorTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these lists start empty every time; they
        /// are filled by the executor's handlers, which is why reads elsewhere lock them.
        /// </summary>
        private readonly List<string> output = new List<string>();
        private readonly List<string> errors = new List<string>();

        private ProcessExecutor.OutputHandler Collect(List<string> into)
        {
            // The target list is locked because output and error handlers may be called on other
            // threads; null lines are dropped, so the lists hold only text lines.
            return line => { lock (into) { if (line != null) into.Add(line); } };
        }

        private bool Printed(string line)
        {
            lock (output)
            {
                return output.Contains(line);
            }
        }

        /// <summary>
        /// Alive and not a zombie that nobody reaped.
        /// </summary>
        private static bool IsRunning(int processId)
        {
            try
            {
                // The state letter is the third field of /proc/<pid>/stat, after a command name in
                // parentheses that may itself hold spaces or ')', so the search starts after the
                // last ')'. For "1234 (sh) S 1 ..." the index after ')' plus 2 skips the space and
                // lands on 'S'.
                string stat = File.ReadAllText("/proc/" + processId + "/stat");
                return stat.Substring(stat.LastIndexOf(')') + 2)[0] != 'Z';
            }
            catch (IOException)
            {
                // A process that is gone has no /proc entry, and the failed read throws an
                // IOException (such as DirectoryNotFoundException), which counts as not running.
                return false;
            }
        }

        [Fact]
        public void RunsAProgramAndHandsOnItsOutputAndErrors()
        {
            var executor = ProcessExecutor.CreateExecutor(Collect(output), Collect(errors));

            executor.Run("/bin/sh", "-c \"echo out; echo err >&2\"");

            Assert.Contains("out", output);
            Assert.Contains("err", errors);
            // Run has returned here, so the program has ended, and the test expects both Stop and
            // Input to report false for it.
            Assert.False(executor.Stop());
            Assert.False(executor.Input("late"));
        }

        [Fact]
        public void InputReachesTheProgramsStandardInput()
        {
            var executor = ProcessExecutor.CreateExecutor(Collect(output), null);
            var run = new Thread(() => executor.Run("/bin/sh", "-c \"read line; echo got $line\""));
            run.Start();

            // Input is retried every 100 ms until it returns true; before the program's standard
            // input is ready it may throw InvalidOperationException or return false.
            ServerFixture.WaitFor(() =>
            {
                try
                {
                    return executor.Input("hello");
                }
                catch (InvalidOperationException)
                {
                    // started, but its input is not open yet
                    return false;
                }
            }, "the program to start");

            // The shell reads one line and then exits, so Run should return well inside ten
            // seconds with "got hello" in the output.
            Assert.True(run.Join(10000));
            Assert.Contains("got hello", output);
        }

        [Fact]
        public void StopEndsTheProgramAndItsChildren()
        {
            var executor = ProcessExecutor.CreateExecutor(Collect(output), null);
            // The shell backgrounds one sleep, prints that sleep's process id through $!, and then
            // waits in a second sleep, so the test learns the id of the shell's child, which Stop
            // must also end.
            var run = new Thread(() => executor.Run("/bin/sh", "-c \"sleep 300 & echo $!; sleep 300\""));
            run.Start();
            ServerFixture.WaitFor(() => { lock (output) { return output.Count > 0; } }, "the child");
            // The first output line is the process id that $! printed.
            int child = int.Parse(output[0]);
            Assert.True(IsRunning(child));

            Assert.True(executor.Stop());

            Assert.True(run.Join(10000));
            // A killed child can linger briefly as a zombie, which IsRunning counts as ended; the
            // check gets up to five seconds.
            ServerFixture.WaitFor(() => !IsRunning(child), "the child to end", 5);
        }

        [Fact]
        public void RunnerRunsSeveralAndWaitsForThemToEnd()
        {
            var runner = new ProcessExecutorRunner();
            // The first program ends after a second with no input, but the second waits for a
            // line, so WaitFinished can only return after the test feeds it.
            runner.AddExecutor("first", ProcessExecutor.CreateExecutor(Collect(output), null), "/bin/sh", "-c \"sleep 1; echo first\"");
            runner.AddExecutor("second", ProcessExecutor.CreateExecutor(Collect(output), null), "/bin/sh", "-c \"read line; echo second $line\"");

            runner.Start();
            Assert.True(runner.IsRunning());
            ServerFixture.WaitFor(() =>
            {
                try
                {
                    return runner.Input("second", "input");
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }, "the second program to start");
            // The test expects a name that was never added to give false rather than an exception.
            Assert.False(runner.Input("third", "input"));
            runner.WaitFinished();

            Assert.False(runner.IsRunning());
            // The two programs write at the same time, so the lines are sorted before they are
            // compared.
            Assert.Equal(new[] { "first", "second input" }, output.OrderBy(line => line));
        }

        [Fact]
        public void PythonExecutorRunsAScriptWithPython3()
        {
            // A GUID in the name keeps test runs from sharing a script file.
            string script = Path.Combine(Path.GetTempPath(), "executor-" + Guid.NewGuid().ToString("N") + ".py");
            File.WriteAllText(script, "import sys\nprint('-'.join(sys.argv[1:]))\n");
            var executor = PythonExecutor.CreatePythonExecutor("python3", Collect(output), Collect(errors));

            // The second argument holds the script's arguments; sys.argv[1:] becomes ['a', 'b'],
            // which the script joins into "a-b".
            executor.Run(script, "a b");

            Assert.Equal(new[] { "a-b" }, output);
        }

        [Fact]
        public void StopListenerRaisesOnStopAfterItsSeconds()
        {
            var stopped = new ManualResetEventSlim();
            var started = DateTime.Now;
            var listener = new StopListener(1);
            listener.OnStop += () => stopped.Set();

            Assert.True(stopped.Wait(5000));
            // 900 ms rather than a full second leaves room for timer and clock granularity around
            // the one-second delay given to StopListener.
            Assert.True(DateTime.Now - started >= TimeSpan.FromMilliseconds(900));
        }
    }
}
