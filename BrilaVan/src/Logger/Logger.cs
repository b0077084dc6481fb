/*
 * Wraps a log4net ILog behind the ILogger interface, with each method passing its message
 * unchanged to the log4net call of the same level; LoggerFactory builds the wrapper from a type or
 * a name.
 */
using System;
using log4net;

namespace BrilaVan.Logger
{
    class Logger : ILogger
    {
        private ILog log;

        public Logger(Type type)
        {
            log = LogManager.GetLogger(type);
        }

        public Logger(string name)
        {
            log = LogManager.GetLogger(name);
        }

        public void Info(string data)
        {
            log.Info(data);
        }

        public void Warn(string data)
        {
            log.Warn(data);
        }

        public void Error(string data)
        {
            log.Error(data);
        }

        public void Debug(string data)
        {
            log.Debug(data);
        }

        public void Fatal(string data)
        {
            log.Fatal(data);
        }
    }

    public class LoggerFactory
    {
        /// <summary>
        /// Each call makes a new wrapper around the logger that log4net's LogManager supplies for
        /// the type or name.
        /// </summary>
        public static ILogger Create(Type type)
        {
            return new Logger(type);
        }

        public static ILogger Create(string name)
        {
            return new Logger(name);
        }
    }
}
