using System;
using Zennetia.GeoBase.Nii.JSON;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
    /// <summary>
    /// The JSON form of a routing strategy in routing-server requests and replies: its U-turn and
    /// crossing rules and penalties (in hundredths of a second).
    /// </summary>
    static class RoutingStrategyJsonWriter
    {
        internal static JSONObject WriteRoutingStrategy(RoutingStrategy strategy)
        {
            CostModelDataUTurn uTurns = strategy.UTurnCosts;
            CostModelDataGeneral general = strategy.GeneralCosts;
            var node = new JSONObject();
            node.put("UTurns", uTurns.allowUTurns != 0);
            node.put("DeadendUTurns", strategy.DeadendUTurns == DeadendUTurnBehavior.Allowed);
            node.put("UTurnPenalty", uTurns.uTurnPenaltyCentiseconds);
            node.put("CrossingPenalty", general.crossingTurnPenaltyCentiseconds);
            node.put("RoadCrossing", general.roadCrossingBehavior);
            return node;
        }

        internal static RoutingStrategy ReadRoutingStrategy(JSONObject node)
        {
            var strategy = new RoutingStrategy();
            strategy.UTurnCosts = new CostModelDataUTurn
            {
                allowUTurns = Convert.ToBoolean(node["UTurns"]) ? 1 : 0,
                uTurnPenaltyCentiseconds = Convert.ToInt32(node["UTurnPenalty"])
            };
            strategy.DeadendUTurns = Convert.ToBoolean(node["DeadendUTurns"]) ? DeadendUTurnBehavior.Allowed : DeadendUTurnBehavior.Forbidden;
            strategy.GeneralCosts = new CostModelDataGeneral
            {
                crossingTurnPenaltyCentiseconds = Convert.ToInt32(node["CrossingPenalty"]),
                roadCrossingBehavior = Convert.ToInt32(node["RoadCrossing"])
            };
            return strategy;
        }
    }
}
