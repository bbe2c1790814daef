namespace Zennetia.GeoBase.GeoStream.Logging
{
    /// <summary>
    /// Attaches the handlers that write the GeoStream loggers' lines. A plugin named by the
    /// EventLoggerHandlersPlugin app setting derives from this and is built with a LoggingConfig.
    /// </summary>
    public abstract class AbstractEventLoggerHandlers
    {
        public abstract void Setup();
    }
}
