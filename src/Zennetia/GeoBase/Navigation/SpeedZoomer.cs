namespace Zennetia.GeoBase.Navigation
{
    /// <summary>Zooms out at speed: the level with the highest speed threshold reached applies.</summary>
    public class SpeedZoomer : Zoomer
    {
        private int current = -1;

        /// <summary>How far below a level's speed the vehicle must slow before the level is left.</summary>
        public double MaxHysteresisSpeedRecordedInKmPerHour { get; set; }

        public void SetCurrentSpeed(double speedKmH)
        {
            int index = -1;
            for (int i = 0; i < levels.Count; i++)
                if (speedKmH >= levels.Keys[i] || (i <= current && speedKmH >= levels.Keys[i] - MaxHysteresisSpeedRecordedInKmPerHour))
                    index = i;
            current = index;
            Select(index);
        }
    }
}
