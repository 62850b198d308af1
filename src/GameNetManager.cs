/*
 * Keeps a single persistent GameNetManager and lets code inject messages locally.
 */
using UnityEngine;
using LightNet;
using GameMessages;

public class GameNetManager : LightNetManager<GameNetBehaviour>
{
    public static GameNetManager Inst;

    void Awake()
    {
        if (Inst != null)
        {
            Destroy(gameObject);
            return;
        }

        Inst = this;
        DontDestroyOnLoad(gameObject);

        base.Awake();
    }

    /// <summary>
    /// Passes msg to OnReceiveMessage as if it came from the network.
    /// </summary>
    public void LocalRpc<T>(T msg) where T : CmdOrRpc
    {
        OnReceiveMessage(msg);
    }
}
