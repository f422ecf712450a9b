// Stand-in for Serilog.Settings.AppSettings (not served): ReadFrom.AppSettings() applies the
// "serilog:minimum-level" appSetting of the application's configuration to the logger.
using System;
using System.Configuration;
using Serilog.Configuration;
using Serilog.Events;

namespace Serilog
{
    public static class AppSettingsLoggerSettingsExtensions
    {
        public static LoggerConfiguration AppSettings(this LoggerSettingsConfiguration settings)
        {
            return settings.Settings(new AppSettingsLoggerSettings());
        }

        private class AppSettingsLoggerSettings : ILoggerSettings
        {
            public void Configure(LoggerConfiguration loggerConfiguration)
            {
                LogEventLevel level;
                // Serilog also reads serilog:using, write-to and enrich keys; this stub reads only
                // this one.
                var value = ConfigurationManager.AppSettings["serilog:minimum-level"];
                if (value != null && Enum.TryParse(value, true, out level))
                {
                    loggerConfiguration.MinimumLevel.Is(level);
                }
            }
        }
    }
}
