namespace Zennetia.GeoBase.Navigation.Announcements
{
    /// <summary>Announces through a text-to-speech engine (a device; none is attached here).</summary>
    public class TTSAnnouncer : Announcer
    {
        protected override void Speak(string phrase)
        {
        }
    }
}
