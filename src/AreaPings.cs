/// <summary>
/// Picks the game node to join from the ping times kept in GameRuntimeMP.AreaPings (areaID to
/// milliseconds).
/// </summary>
public static class AreaPings
{
    // The area with the lowest known ping; with no ping known for any of them, the first one.
    public static GameMessages.AreaIP FindBestAreaIP(GameMessages.AreaIP[] areaIPs)
    {
        if (areaIPs == null || areaIPs.Length == 0)
            return null;

        GameMessages.AreaIP best = areaIPs[0];
        int bestPing = int.MaxValue;
        for (int i = 0; i < areaIPs.Length; i++)
        {
            int ping;
            if (areaIPs[i] != null && GameRuntimeMP.AreaPings.TryGetValue(areaIPs[i].areaID, out ping) && ping < bestPing)
            {
                best = areaIPs[i];
                bestPing = ping;
            }
        }
        return best;
    }
}
