using System;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
    /// <summary>
    /// Turns a link's packed traffic-penalty code into the factor its travel time is multiplied
    /// by at a given moment.
    /// </summary>
    public interface IPenaltyTranscoder
    {
        float GetPenaltyFactor(DateTime moment, uint code);

        PenaltyTranscoderType GetTranscoderType();
    }
}
