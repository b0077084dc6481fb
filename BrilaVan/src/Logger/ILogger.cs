/*
 * Logging contract with one method per severity level, each taking a message string.
 */
namespace BrilaVan.Logger
{
    public interface ILogger
    {
        void Info(string data);
        
        void Warn(string data);
      
        void Error(string data);
       
        void Debug(string data);
       
        void Fatal(string data);
    }
}
