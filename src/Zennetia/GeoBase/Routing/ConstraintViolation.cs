using System;

namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// A constraint a calculated route passes through anyway: the speed it allows (0 = closed)
    /// and the time it adds.
    /// </summary>
    public class ConstraintViolation
    {
        internal ConstraintViolation(ConstraintLinks links, uint milesPerHour, TimeSpan timePenalty)
        {
            Links = links;
            this.milesPerHour = milesPerHour;
            TimePenalty = timePenalty;
        }

        public ConstraintLinks Links { get; private set; }

        public readonly uint milesPerHour;

        public TimeSpan TimePenalty { get; private set; }
    }
}
