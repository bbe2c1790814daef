using System;
using System.Globalization;
using System.Xml;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
    /// <summary>
    /// The XML form of a routing strategy: a Strategy element with the attributes of its JSON form.
    /// </summary>
    static class RoutingStrategyXml
    {
        internal const string ElementName = "Strategy";

        internal static void WriteRoutingStrategy(RoutingStrategy strategy, XmlElement parent)
        {
            CostModelDataUTurn uTurns = strategy.UTurnCosts;
            CostModelDataGeneral general = strategy.GeneralCosts;
            XmlElement element = parent.OwnerDocument.CreateElement(ElementName);
            element.SetAttribute("UTurns", uTurns.allowUTurns != 0 ? "true" : "false");
            element.SetAttribute("DeadendUTurns", strategy.DeadendUTurns == DeadendUTurnBehavior.Allowed ? "true" : "false");
            element.SetAttribute("UTurnPenalty", uTurns.uTurnPenaltyCentiseconds.ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("CrossingPenalty", general.crossingTurnPenaltyCentiseconds.ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("RoadCrossing", general.roadCrossingBehavior.ToString(CultureInfo.InvariantCulture));
            parent.AppendChild(element);
        }

        internal static RoutingStrategy ReadRoutingStrategy(XmlNode node)
        {
            var element = (XmlElement)node;
            var strategy = new RoutingStrategy();
            strategy.UTurnCosts = new CostModelDataUTurn
            {
                allowUTurns = element.GetAttribute("UTurns") == "true" ? 1 : 0,
                uTurnPenaltyCentiseconds = int.Parse(element.GetAttribute("UTurnPenalty"), CultureInfo.InvariantCulture)
            };
            strategy.DeadendUTurns = element.GetAttribute("DeadendUTurns") == "true" ? DeadendUTurnBehavior.Allowed : DeadendUTurnBehavior.Forbidden;
            strategy.GeneralCosts = new CostModelDataGeneral
            {
                crossingTurnPenaltyCentiseconds = int.Parse(element.GetAttribute("CrossingPenalty"), CultureInfo.InvariantCulture),
                roadCrossingBehavior = int.Parse(element.GetAttribute("RoadCrossing"), CultureInfo.InvariantCulture)
            };
            return strategy;
        }
    }
}
