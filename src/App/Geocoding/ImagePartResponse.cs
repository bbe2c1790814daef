using System;
using System.Globalization;
using System.Text;

namespace App.Geocoding
{
    /// <summary>
    /// A Baron-signed request: the inner request's URL with the product's time step in place of
    /// {time} and the valid time in place of {valid_time}, signed with sig and ts.
    /// </summary>
    internal class ImagePartResponse : DelegatingImagePartRequest
    {
        private readonly string _time;
        private readonly int _timestamp;
        private readonly string _signature;
        private readonly DateTime _validTime;

        public ImagePartResponse(ImagePartRequest inner, string time, int timestamp, string signature, DateTime validTime)
            : base(inner)
        {
            _time = time;
            _timestamp = timestamp;
            _signature = signature;
            _validTime = validTime;
        }

        public override string RequestUrl
        {
            get
            {
                // MinValue means the layer shows the time step itself.
                var validTime = _validTime == DateTime.MinValue
                                    ? _time
                                    : _validTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                return new StringBuilder(inner.RequestUrl).Replace("{time}", _time).Replace("{valid_time}", validTime).ToString();
            }
        }

        protected override void InjectUrlAuthenticationValues(StringBuilder url)
        {
            url.Append(url.ToString().Contains("?") ? "&" : "?");
            url.AppendFormat(CultureInfo.InvariantCulture, "sig={0}&ts={1}", _signature, _timestamp);
        }
    }
}
