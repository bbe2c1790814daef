using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Indicates that a method's address is exposed to json requests and can be called from the client. 
    /// If this attribute is not present a request for the given method responds with an error.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    [Zennetia.GeoBase.Internal.Unobfuscated]
    public sealed class JsonRpcMethodAttribute : Attribute
    {
        /// <summary>
        /// Every method a client can call needs this attribute. Name is the client-facing method
        /// name, so several overloads can share one.
        /// </summary>
        public JsonRpcMethodAttribute(string name, bool synchronous = false)
        {
            Name = name;
            IsSynchronous = synchronous;
            // Cancellation and the timeout keys are reset to false and null here. Callers set them
            // through the named properties.
            Cancellable = default(bool);
            AutoCancelTimeKey = default(string);
            SoftTimeoutFractionKey = default(string);
        }
        /// <summary>
        /// The name that should be given to the client 
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The reverse endpoints mark themselves synchronous. The forward, cancellable ones do not.
        /// </summary>
        public bool IsSynchronous { get; private set; }
        public bool Cancellable { get; set; }
        /// <summary>
        /// The key names a setting for the auto-cancel time, not the time itself.
        /// </summary>
        public string AutoCancelTimeKey { get; set; }
        public string SoftTimeoutFractionKey { get; set; }
        public Internal.GeoStreamMode GeoStreamMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class MaximumExpectedProcessingTimeAttribute : Attribute
    {
        public MaximumExpectedProcessingTimeAttribute(int milliseconds)
        {
            // The value is given in whole milliseconds. int.MaxValue comes to about 24.8 days.
            Value = TimeSpan.FromMilliseconds(milliseconds);
        }

        /// <summary>
        /// Use this to declare no expected limit. The reverse geocoding endpoints pass
        /// int.MaxValue, which is the same value.
        /// </summary>
        public const int NoTimeLimit = int.MaxValue;

        public TimeSpan Value { get; private set; }
    }
}
