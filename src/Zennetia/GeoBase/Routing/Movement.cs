namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// A movement of a route: what the driver does (MovementType), where, and its description (Dir).
    /// </summary>
    public class Movement
    {
        public Movement(MovementEvent dir, MovementType movementType, LatLon location)
        {
            Dir = dir;
            MovementType = movementType;
            Location = location;
        }

        public MovementEvent Dir { get; private set; }

        public MovementType MovementType { get; private set; }

        public LatLon Location { get; private set; }

        /// <summary>
        /// The street to name for this movement: the primary exit name, else the exit name, else
        /// the target street.
        /// </summary>
        public string ChooseTargetStreet()
        {
            foreach (string name in new[] { Dir.inter.PrimaryExitStreetName, Dir.inter.ExitStreetName, Dir.TargetStreet })
            {
                if (!string.IsNullOrEmpty(name))
                    return name;
            }
            return string.Empty;
        }
    }
}
