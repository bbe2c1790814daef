using System;
using System.Drawing;
using Zennetia.GeoBase.Internationalization;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Shows the navigation status in WinForms boxes; a click on the instruction box requests directions.
    /// </summary>
    public class DefaultNavigationStatus : INavigationStatus
    {
        private readonly LabelBox instructions;
        private readonly LabelBox address;
        private readonly LabelBox speed;
        private readonly TurnBox turn;
        private readonly LabelBox eta;

        public DefaultNavigationStatus(LabelBox instructions, LabelBox address, LabelBox speed, TurnBox turn, LabelBox eta, MessagesBundle messagesBundle)
        {
            this.instructions = instructions;
            this.address = address;
            this.speed = speed;
            this.turn = turn;
            this.eta = eta;
            MessagesBundle = messagesBundle;
            if (instructions != null)
                instructions.Click += delegate(object sender, EventArgs e) { if (RequestDirections != null) RequestDirections(this, e); };
        }

        public event EventHandler RequestDirections;

        public MessagesBundle MessagesBundle { get; set; }

        public RenderMode RequiredRendermodes
        {
            get { return RenderMode.None; }
        }

        public MapMouseEventsHandler MapMouseEventsHandler
        {
            get { return null; }
        }

        public void Render(Graphics graphics, RenderContext rc)
        {
        }

        public IMapMouseHandler HitTest(int x, int y, IMap aMap)
        {
            return null;
        }

        public void SetAddress(string text, DisplayNameMode mode)
        {
            if (address != null)
                address.SetText(text ?? string.Empty, null);
        }

        public void SetGpsInfo(string info)
        {
            if (eta != null && !eta.Visible)
                eta.SetText(info, null);
        }

        public void SetSpeed(int speedLimit, bool limitIsPosted, int currentSpeed, SpeedUnit units)
        {
            if (speed == null)
                return;
            string unit = (units & SpeedUnit.KilometersPerHour) != 0 ? "km/h" : "mph";
            speed.SetText(currentSpeed + " " + unit, speedLimit > 0 ? (limitIsPosted ? "" : "~") + speedLimit : null);
        }

        public void SetStatusMessage(string message, string detail)
        {
            if (instructions != null)
                instructions.SetText(message, detail);
        }

        public void SetInstruction(string distance, string instruction)
        {
            if (instructions != null)
                instructions.SetText(distance, instruction);
        }

        public void SetEta(TimeSpan timeRemaining, string distanceRemaining)
        {
            if (eta != null)
                eta.SetText(DateTime.Now.Add(timeRemaining).ToShortTimeString(), distanceRemaining);
        }

        public void SetUpcomingTurn(NavigationEvent evt)
        {
            if (turn != null)
            {
                turn.Event = evt;
                turn.Visible = true;
            }
        }

        public void HideInstructions()
        {
            if (instructions != null)
                instructions.SetText(string.Empty, null);
        }

        public void HideEta()
        {
            if (eta != null)
                eta.Visible = false;
        }

        public void HideUpcomingTurn()
        {
            if (turn != null)
                turn.Visible = false;
        }

        public void SetNavigationOff()
        {
            HideInstructions();
            HideEta();
            HideUpcomingTurn();
        }
    }
}
