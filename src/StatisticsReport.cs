/*
 * A singleton kept across scene loads that sets up DCAgent reporting, sends the network type once,
 * and forwards named events. LossStat sends each name only once per instance, while ActiveStat
 * sends on every call.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatisticsReport : MonoBehaviour {
    public static StatisticsReport Inst;
    public string DC_APPID = string.Empty;
    HashSet<string> m_LossStated = new HashSet<string>();

    void Awake() {
        // Later copies destroy their own GameObject, so only the first instance initialises and
        // reports.
        if (Inst != null) {
            // keep a single instance
            Destroy(gameObject);
            return;
        }

        Inst = this;
        DontDestroyOnLoad(gameObject);
        DCAgent.setReportMode(DCReportMode.DC_AUTO_REPORT);
        DCAgent.getInstance().initWithAppIdAndChannelId(DC_APPID, Application.bundleIdentifier);
        ReportNetworkType();
        LossStat("Begin");
    }

    void ReportNetworkType() {
        // If neither reachability value matches, no event is sent.
        if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork) {
            DCEvent.onEvent("NetworkType", "Wifi");
        }
        if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
            DCEvent.onEvent("NetworkType", "4G");
        }
    }

    public void LossStat(string name) {
        // The set ensures repeated names are sent only once.
        if (!m_LossStated.Contains(name)) {
            m_LossStated.Add(name);
            DCEvent.onEvent("LossStat_" + name);
        }
    }

    public void ActiveStat(string name) {
        DCEvent.onEvent("ActiveStat", name);
    }
}
