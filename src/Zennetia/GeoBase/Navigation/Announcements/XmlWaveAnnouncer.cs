using System.Diagnostics;

namespace Zennetia.GeoBase.Navigation.Announcements
{
    /// <summary>Announces with the recorded phrases of a language directory (the player is a device: phrases are traced in debug mode).</summary>
    public class XmlWaveAnnouncer : Announcer
    {
        private readonly bool debug;

        public XmlWaveAnnouncer(string langPath, string cultureName, bool debug)
        {
            LanguagePath = langPath;
            CultureName = cultureName;
            this.debug = debug;
        }

        public string LanguagePath { get; private set; }

        public string CultureName { get; private set; }

        protected override void Speak(string phrase)
        {
            if (debug)
                Trace.WriteLine(phrase, "XmlWaveAnnouncer");
        }
    }
}
