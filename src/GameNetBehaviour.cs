/*
 * Base class for components that receive game RPCs: in Awake it registers with the GameNetManager
 * singleton, and it declares one empty virtual handler for each Rpc message class. Each handler
 * takes that class as its argument, so subclasses override only the ones they use.
 */
using LightNet;
using GameMessages;
using UnityEngine;

public class GameNetBehaviour : LightNetBehaviour
{
    /// <summary>
    /// Registration happens only if the manager already exists when this object wakes; a subclass
    /// that declares its own Awake must call base.Awake() or it is never added as a listener.
    /// </summary>
    protected void Awake()
    {
        if (GameNetManager.Inst != null)
            GameNetManager.Inst.AddListener(this);
    }

    /// <summary>
    /// Handlers do nothing by default, so a listener that does not override one ignores that
    /// message.
    /// </summary>
    public virtual void OnRemoteError(RpcError rpc) { }
    public virtual void OnSceneInitialize(RpcSceneInitialize rpc) { }
    public virtual void OnReSpawn(RpcReSpawn rpc) { }
    public virtual void OnBeanSpawned(RpcBeanSpawned rpc) { }
    public virtual void OnBeanDevoured(RpcBeanDevoured rpc) { }
    public virtual void OnBeanFromSlitherSpawned(RpcBeanFromSlitherSpawned rpc) { }
    public virtual void OnBeanRefresh(RpcBeanRefresh rpc) { }
    public virtual void OnBeanFromSlitherRefresh(RpcBeanFromSlitherRefresh rpc) { }
    public virtual void OnSlitherHeadSync(RpcSlitherHeadSync rpc) { }
    public virtual void OnSlitherBodySync(RpcSlitherBodySync rpc) { }
    public virtual void OnRankSync(RpcRankSync rpc) { }
    public virtual void OnGameOverRanks(RpcGameOverRanks rpc) { }
    public virtual void OnGameOver(RpcGameOver rpc) { }
    public virtual void OnMiniMapSync(RpcMiniMapSync rpc) { }
    public virtual void OnPong(RpcPong rpc) { }
    public virtual void OnNameSync(RpcNameSync rpc) { }
    public virtual void OnInfoSync(RpcInfoSync rpc) { }
    public virtual void OnWitnessTotal(RpcWitnessTotal rpc) { }
    public virtual void OnWitnessMy(RpcWitnessMy rpc) { }
    public virtual void OnGameOverSelfRank(RpcGameOverSelfRank rpc) { }
    public virtual void OnWitnessNewAdd(RpcWitnessNewAdd rpc) { }
    public virtual void OnRpcWitnessWords(RpcWitnessWords rpc) { }
    public virtual void OnRpcVoiceData(RpcVoiceData rpc) { }
    public virtual void OnRpcSysInfoWords(RpcSysInfoWords rpc) { }
    public virtual void OnRpcWantVoiceChat(RpcWantVoiceChat rpc) { }
    public virtual void OnRpcVoiceChatStatus(RpcVoiceChatStatus rpc) { }
    public virtual void OnLoginUdpConfirmed(RpcLoginUdpConfirmed rpc) { }
    public virtual void OnRpcKiller(RpcKiller rpc) { }
}
