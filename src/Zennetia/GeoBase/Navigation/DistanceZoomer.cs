namespace Zennetia.GeoBase.Navigation
{
    /// <summary>Zooms in near the next event: the level with the smallest distance threshold not exceeded applies.</summary>
    public class DistanceZoomer : Zoomer
    {
        public void PushDistance(double meters)
        {
            int index = -1;
            for (int i = levels.Count - 1; i >= 0; i--)
                if (meters <= levels.Keys[i])
                    index = i;
            Select(index);
        }
    }
}
