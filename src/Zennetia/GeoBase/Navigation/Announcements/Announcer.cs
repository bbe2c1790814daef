using System;
using System.Media;

namespace Zennetia.GeoBase.Navigation.Announcements
{
    /// <summary>
    /// The announcers' common part: builds the phrase for a movement (once per event unless
    /// forced) and hands it to Speak.
    /// </summary>
    public abstract class Announcer : IAnnouncer
    {
        protected Announcer()
        {
            Units = UnitSystem.Metric;
            BellEnabled = true;
        }

        public UnitSystem Units { get; set; }

        public bool BellEnabled { get; set; }

        public string LastPhrase { get; private set; }

        public void SayMovement(NavigationEvent evt, NavigationEvent next, bool force)
        {
            if (evt == null || (evt.IsAnnounced && !force && LastPhrase != null && evt.Dir.Location.IsValid && lastEvent == evt))
                return;
            lastEvent = evt;
            string phrase = DistanceFormatter.Format(evt.GetDistance(DistanceUnit.RADIANS), Units) + ", " + evt;
            if (next != null && next.GetDistance(DistanceUnit.METERS) < 100)
                phrase += ", " + next;
            Say(phrase);
        }

        public void SayArrival(NavigationEvent evt)
        {
            if (evt != null)
                Say(evt.ToString());
        }

        public virtual void Bell()
        {
            SystemSounds.Beep.Play();
        }

        public virtual void Dispose()
        {
        }

        protected abstract void Speak(string phrase);

        private void Say(string phrase)
        {
            LastPhrase = phrase;
            Speak(phrase);
        }

        private NavigationEvent lastEvent;
    }
}
