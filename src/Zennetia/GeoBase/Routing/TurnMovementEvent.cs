namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// A turn; turnNumber counts the possible turns to this one (0 when not counted).
    /// </summary>
    public class TurnMovementEvent : MovementEvent
    {
        public int turnNumber;

        public int GetTurnNum()
        {
            return turnNumber;
        }
    }
}
