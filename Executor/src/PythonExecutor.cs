/*
 * Runs a Python script through the interpreter path given at creation, passing the script path and
 * its arguments to the interpreter as one argument string.
 */
using System;

namespace Executor
{
    public class PythonExecutor : ProcessExecutor
    {
        string PYTHON_EXEC_PATH = "C:/Python37/python.exe";
        private PythonExecutor(string pythonPath)
        {
            PYTHON_EXEC_PATH = pythonPath;
        }

        public static PythonExecutor CreatePythonExecutor(string pythonPath, OutputHandler outputHandler, OutputHandler debugger)
        {
            PythonExecutor executor = new PythonExecutor(pythonPath);
            executor.InitializeOutputListeners(outputHandler, debugger);
            return executor;
        }

        public override void Run(String py, String args)
        {
            // For script "a.py" and args "-v" the arguments become "a.py -v". Nothing is quoted,
            // so a script path containing spaces is split.
            base.Run(PYTHON_EXEC_PATH, string.Format("{0} {1}", py, args));
        }
    }
}
