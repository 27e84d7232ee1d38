using NLog;
using NLog.Config;
using NLog.Targets;

namespace PrivacyCore.Helper
{
    /// <summary>
    /// NLog logger writing one file a day into the product's error-log folder.
    /// </summary>
    public class LogHelper
    {
        public Logger Logger { get; } = LogManager.GetLogger("PrivacyCore");

        public void Configure(string folder)
        {
            var config = new LoggingConfiguration();
            var file = new FileTarget("file")
            {
                FileName = folder + "\\${shortdate}.log",
                Layout = "${longdate} ${level:uppercase=true} ${message} ${exception:format=tostring}"
            };
            config.AddRuleForAllLevels(file);
            LogManager.Configuration = config;
        }
    }
}
