/*
 * Checks two library factories without the server: DataFactory's copy of a stored customer for
 * login, and LoggerFactory's loggers writing through log4net. The logging test attaches a
 * MemoryAppender to the log4net repository of LoggerFactory's assembly, so the logged events can
 * be read back.
 */
using System.Linq;
using BrilaVan.Data;
using BrilaVan.Logger;
using Xunit;

namespace Backend.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void DataFactoryMakesALoginCustomerFromTheStoredOneWithoutItsPassword()
        {
            ICustomer stored = DataFactory.CreateCustomer();
            stored.email = "ann@example.com";
            stored.password = "stored cipher";

            // The test requires the copy made from a stored customer to keep the email but leave
            // the password null.
            ICustomer login = DataFactory.CreateCustomer(stored);

            Assert.Equal("ann@example.com", login.email);
            Assert.Null(login.password);
        }

        [Fact]
        public void LoggerFactorysLoggersWriteEachLevelThroughLog4net()
        {
            var memory = new log4net.Appender.MemoryAppender();
            // The appender is configured on the repository that LoggerFactory's assembly uses, so
            // its loggers write into memory.
            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(LoggerFactory).Assembly), memory);
            ILogger logger = LoggerFactory.Create("LibraryTests");

            logger.Debug("d");
            logger.Info("i");
            logger.Warn("w");
            logger.Error("e");
            logger.Fatal("f");

            // Events are filtered by logger name because other loggers share the repository, and
            // each one is rendered as level name plus message.
            Assert.Equal(new[] { "DEBUG d", "INFO i", "WARN w", "ERROR e", "FATAL f" },
                memory.GetEvents().Where(e => e.LoggerName == "LibraryTests").Select(e => e.Level.Name + " " + e.RenderedMessage));
        }
    }
}
