using UnityEngine;
using UnityEngine.UI;

public class InGameInfoUI : GameNetBehaviour
{
    void Cancel()
    {
        GetComponent<Text>().text = string.Empty;
    }

    public override void OnInfoSync(GameMessages.RpcInfoSync msg)
    {
        GetComponent<Text>().text = msg.info;
        // msg.durationSec is in seconds. An earlier Cancel that is still pending is cancelled, so
        // it cannot clear newer text early.
        CancelInvoke("Cancel");
        Invoke("Cancel", msg.durationSec);
        Debug.Log("OnInfoSync");
    }
}
