using System;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>The status display of NavigationManager: address, speed, instructions, ETA and upcoming turn.</summary>
    public interface INavigationStatus : IMapRenderer, IMapMouseHandler
    {
        event EventHandler RequestDirections;

        void SetAddress(string address, DisplayNameMode mode);

        void SetGpsInfo(string info);

        void SetSpeed(int speedLimit, bool limitIsPosted, int speed, SpeedUnit units);

        void SetStatusMessage(string message, string detail);

        void SetInstruction(string distance, string instruction);

        void SetEta(TimeSpan timeRemaining, string distanceRemaining);

        void SetUpcomingTurn(NavigationEvent evt);

        void HideInstructions();

        void HideEta();

        void HideUpcomingTurn();

        void SetNavigationOff();
    }
}
