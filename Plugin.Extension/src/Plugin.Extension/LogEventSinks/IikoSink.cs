/*
 * A Serilog sink that renders each log event with the given format provider and writes the text to
 * the iiko Front API plugin log, picking the log call from the event's level.
 */
namespace Plugin.Extension.LogEventSinks
{
    using System;
    using Serilog.Core;
    using Serilog.Events;
    using PluginContext = Resto.Front.Api.PluginContext;

    public class IikoSink : ILogEventSink
    {
        private readonly IFormatProvider _formatProvider;

        public IikoSink(IFormatProvider formatProvider)
        {
            this._formatProvider = formatProvider;
        }

        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage(this._formatProvider);
            // Only Error and Information keep their level; Verbose, Debug, Warning and Fatal all
            // go to Warn. An exception is passed on only for Error events, so it is dropped at
            // every other level.
            if (logEvent.Level == LogEventLevel.Error && logEvent.Exception != null)
            {
                PluginContext.Log.Error(message, logEvent.Exception);
            }
            else if (logEvent.Level == LogEventLevel.Error)
            {
                PluginContext.Log.Error(message);
            }
            else if (logEvent.Level == LogEventLevel.Information)
            {
                PluginContext.Log.Info(message);
            }
            else
            {
                PluginContext.Log.Warn(message);
            }
        }
    }
}
