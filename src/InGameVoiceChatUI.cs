/*
 * Runs a push-to-talk voice channel in which only one player, the spokesman named by the server,
 * may speak at a time. Pressing record asks the server for permission, and an allowed reply shows
 * the coin cost, fades the music and starts recording. When recording stops, the clip is
 * QuickLZ-compressed and sent in numbered chunks of up to SIZE bytes. Listeners reassemble the
 * chunks in order, decompress them and play the result unless they have banned that speaker. The
 * status RPC sets the current spokesman, and UpdateRecordStateItem rebuilds the record, countdown
 * and playback widgets from the flags after every change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class InGameVoiceChatUI : GameNetBehaviour
{
    public enum UIState
    {
        ACTIVE = 0,
        IN_ACTIVE,
    }

    /// <summary>
    /// Values for m_BanStateitem.State; UN_BAN is shown while the current speaker is banned, so the
    /// button offers to lift the ban.
    /// </summary>
    public enum UIStateBan
    {
        BAN = 0,
        UN_BAN,
    }

    public UIStateItem m_RecordStateItem;

    public Text m_CountDown;
    public GameObject m_CountDownGO;
    public GameObject m_PlayGO;

    public Text m_SpokesManName;
    public UIStateItem m_BanStateitem;
    public FollowStateItem m_FollowStatus;

    public InGameVolume m_Volume;

    private byte[] m_BS;
    /// <summary>
    /// Sequence number the next voice chunk must carry; it resets to 0 on a fresh clip or on an
    /// out-of-order chunk.
    /// </summary>
    private int m_RecvSeqNext = 0;

    private uint m_SpokesManID = 0;

    private bool m_IsRecord = false;
    private bool m_IsPlay = false;

    public GameObject m_StartRecordGO;

    public GameObject m_CoinCost;
    public Transform m_CoinAnchor;
    /// <summary>
    /// Maximum payload bytes per voice chunk; for example, a 100000-byte compressed clip goes out
    /// as chunks of 40960, 40960 and 18080 bytes.
    /// </summary>
    const int SIZE = 40960;

    List<byte> m_SoundBuffer = new List<byte>();
    /// <summary>
    /// Speakers muted locally; a banned speaker's clip is still received and shown as playing, but
    /// its sound is not played.
    /// </summary>
    private List<uint> m_BanIds = new List<uint>();
    private uint m_MyID;

    public GameObject m_Trumpet_1;
    public GameObject m_Trumpet_2;

    void Start()
    {
        m_MyID = GameRuntimeMP.SceneInitialize.playerNameInfo.id;
        if (GameRuntimeMP.WitnessMode)
        {
            // In witness mode a fixed ID replaces the scene's player ID in every speaker
            // comparison.
            m_MyID = 1;
        }

        UpdateRecordStateItem();

        // The trumpet animation ticks every half second, starting after one second, but it only
        // advances while a clip is playing.
        InvokeRepeating("TrumpetTimer", 1.0f, 0.5f);

    }

    void TrumpetTimer()
    {
        if (m_IsPlay)
        {
            m_PlayLoopCount++;
            // The counter mod 3 cycles through zero, one and two trumpets shown; for example,
            // counts 3, 4 and 5 show 0, 1 and 2 icons.
            if (m_PlayLoopCount % 3 == 0)
            {
                m_Trumpet_1.SetActive(false);
                m_Trumpet_2.SetActive(false);
            }

            if (m_PlayLoopCount % 3 == 1)
            {
                m_Trumpet_1.SetActive(true);
                m_Trumpet_2.SetActive(false);
            }

            if (m_PlayLoopCount % 3 == 2)
            {
                m_Trumpet_1.SetActive(true);
                m_Trumpet_2.SetActive(true);
            }
        } 
    }

    int m_PlayLoopCount = 0;
    void Update()
    {
        // The record button is shown only when voice chat is enabled and nothing is being
        // recorded, and never in witness mode.
        m_StartRecordGO.SetActive(GameSettings.Inst.VoiceChatStatus && !m_IsRecord);
        if (GameRuntimeMP.WitnessMode)
        {
            m_StartRecordGO.SetActive(false);
        }
    }

    void StartRecord()
    {
        m_IsRecord = true;
        UpdateRecordStateItem();

        GetComponent<SoundRecoder>().StartRecord();
        InvokeRepeating("UpdateVolume", 0.3f, 0.2f);
    }

    void UpdateVolume()
    {
        m_Volume.SetVolume(GetComponent<SoundRecoder>().inputLevel);
    }

    public void OnClickBan()
    {
        if (!m_BanIds.Contains(m_SpokesManID))
        {
            m_BanIds.Add(m_SpokesManID);
        }

        Debug.Log("OnClickBan " + m_SpokesManID);
        UpdateRecordStateItem();
        GetComponent<SoundRecoder>().SetMute(true);
    }

    bool IsBan(uint id)
    {
        return m_BanIds.Contains(id);
    }

    public void OnClickUnBan()
    {
        m_BanIds.Remove(m_SpokesManID);
        Debug.Log("OnClickUnBan " + m_SpokesManID);
        GetComponent<SoundRecoder>().SetMute(false);

        UpdateRecordStateItem();
    }


    public void OnClickStartRecord()
    {
        // These checks run before the server is contacted: a microphone must exist, the channel
        // must be free or already ours, voice chat must be on and the player must afford the coin
        // cost. The request carries the recording length, and recording starts only after
        // OnRpcWantVoiceChat grants it.
        if (Microphone.devices.Length == 0)
        {
            UILobby.Current.ShowTips(Localization.MicrophoneNotAvailble, 1f);
            return;
        }

        if (m_SpokesManID != 0 && m_SpokesManID != m_MyID)
        {
            Debug.Log("not allow  m_SpokesManID" + m_SpokesManID + ", my:" + m_MyID);
            return;
        }

        if (GameSettings.Inst.VoiceChatStatus == false)
        {
            Debug.LogError("语音已关闭，怎么还能点？");
            return;
        }
        if (LocalPlayerDatabase.PlayerInfo.gold < LocalPlayerDatabase.Settings.voiceChatCostCoin)
        {
            UILobby.Current.ShowTips(string.Format(Localization.TipsNoEnoughMoney, Localization.Coin) , 1f);
            return;
        }

        GameMessages.CmdWantVoiceChat msg = new GameMessages.CmdWantVoiceChat();
        msg.durationSec = GetComponent<SoundRecoder>().GetRecordTimeSec();
        GameNetManager.Inst.Send(msg);
    }

    void OnPlayStop()
    {
        m_IsPlay = false;
        UpdateRecordStateItem();
        SendEndVoiceChat();
    }

    /// <summary>
    /// Only the speaker tells the server the turn is over, but every caller restores the music
    /// volume.
    /// </summary>
    void SendEndVoiceChat()
    {
        if (m_SpokesManID == m_MyID)
        {
            GameMessages.CmdEndVoiceChat msg = new GameMessages.CmdEndVoiceChat();
            GameNetManager.Inst.Send(msg);
        }
        InGameUI.Inst.FadeBGM(false);
    }


    void UpdateRecordStateItem()
    {
        // The record state is 1 whenever anyone records, plays or holds the channel, and 0 only
        // when all of these are idle.
        m_RecordStateItem.State = 0;
        if (m_IsRecord || m_IsPlay || m_SpokesManID != 0)
        {
            m_RecordStateItem.State = 1;
        }

        m_CountDownGO.gameObject.SetActive(m_IsRecord);
        m_PlayGO.gameObject.SetActive(false);

        if (m_IsPlay && m_SpokesManID != m_MyID)
        {
            m_PlayGO.gameObject.SetActive(true);
            if (m_BanIds.Contains(m_SpokesManID))
            {
                m_BanStateitem.State = (int)UIStateBan.UN_BAN;
            }
            else
            {
                m_BanStateitem.State = (int)UIStateBan.BAN;
            }

            GameMessages.NameInfo info = InGameSceneMP.Inst.GetNameInfo(m_SpokesManID);
            m_SpokesManName.text = info != null ? info.name : string.Empty;

            m_FollowStatus.SetFollowInfo(m_SpokesManID, info!=null? info.name:string.Empty);
        }
    }

    public void OnRecordStop()
    {
        m_IsRecord = false;
        UpdateRecordStateItem();
        CancelInvoke("UpdateVolume");
        // An empty recording sends nothing and never schedules SendEndVoiceChat.
        byte[] bs = GetComponent<SoundRecoder>().GetClipData();

        Debug.Log("bs len:" + bs.Length);
        if (bs.Length == 0)
        {
            Debug.Log("voice record is empty!");
            return;
        }

        byte[] bs_compressed = QuickLZ.compress(bs, 3);
        Debug.Log("bs len:" + bs.Length + ",bs_compressed len:" + bs_compressed.Length);

        int chunk_begin = 0;
        int chunk_last = 0;

        int byte_count = 0;

        int seq = 0;
        // Each chunk covers bytes i through i + SIZE - 1, clipped to the array end. The chunk that
        // reaches the last byte carries end = true, and seq counts up from 0 so the receiver can
        // check the order.
        for (int i = 0; i < bs_compressed.Length; i += SIZE)
        {
            chunk_begin = i;
            chunk_last = i + SIZE - 1;
            if (chunk_last >= bs_compressed.Length)
            {
                chunk_last = bs_compressed.Length - 1;
            }

            GameMessages.CmdVoiceChat msg = new GameMessages.CmdVoiceChat();
            msg.id = InGameSceneMP.Inst.NativeLocalPlayerID;
            msg.data = new byte[chunk_last - chunk_begin + 1];
            msg.seq = seq;
            msg.end = false;
            seq++;
            if (chunk_last == bs_compressed.Length - 1)
            {
                msg.end = true;
            }
            for (int j = chunk_begin; j <= chunk_last; j++)
            {
                msg.data[j - chunk_begin] = bs_compressed[j];
            }

            if (msg.data.Length == 0)
            {
                Debug.LogError("SendRecord zeor lengh");
            }

            Debug.Log("SendRecord " + msg.data.Length);
            byte_count += msg.data.Length;

            GameNetManager.Inst.Send(msg);
        }

        if (byte_count != bs_compressed.Length)
        {
            Debug.LogError("SendCount != bs_compressed.Length");
        }

        Debug.Log("send totol len:" + bs_compressed.Length + ", duration:" + GetComponent<SoundRecoder>().GetRecordTimeSec() + ", sample rate:" + GetComponent<SoundRecoder>().samplingRate);
        UILobby.Current.ShowTips(Localization.VoiceSend, 1f);
        // The end-of-turn message is sent once the recording length has passed.
        Invoke("SendEndVoiceChat", GetComponent<SoundRecoder>().GetRecordTimeSec());
    }


    public override void OnRpcVoiceChatStatus(GameMessages.RpcVoiceChatStatus msg)
    {
        Debug.Log("OnRpcVoiceChatStatus role:" + msg.roldID);
        m_SpokesManID = msg.roldID;
        if (m_SpokesManID == 0)
        {
            m_IsPlay = false;
            m_IsRecord = false;
        }
        UpdateRecordStateItem();

    }


    public override void OnRpcVoiceData(GameMessages.RpcVoiceData msg)
    {

        Debug.Log("OnRpcVoiceChat " + msg.data.Length);
        Debug.Log(string.Format("id:{0} seq:{1} end:{2}, byte_len:{3}", msg.id, msg.seq, msg.end, msg.data.Length));

        // Data is accepted only from the current spokesman and never from this client itself, so a
        // speaker does not play back its own clip.
        if (msg.id != m_SpokesManID)
        {
            Debug.Log(string.Format("msg.id {0} != m_SpokesManID {1}, ignore", msg.id, m_SpokesManID));
            return;
        }

        if (m_SpokesManID == m_MyID)
        {
            Debug.Log(string.Format("m_SpokesManID is self, ignore Voice Data"));
            return;
        }

        // With voice chat off, data chunks are dropped. An empty end chunk still marks the speaker
        // as playing for GetRecordTimeSec seconds, so the UI behaves as if the clip had played.
        if (GameSettings.Inst.VoiceChatStatus == false)
        {
            if (msg.data.Length != 0)
            {
                Debug.LogError(string.Format("although have disable voice chat, but still reiv voice data. data len:{0}, seq:{1}", msg.data.Length, msg.seq));
                return;
            }

            if (msg.data.Length == 0 && msg.end)
            {
                Debug.Log("although have disable voice chat, simulate play record");
                m_IsPlay = true;

                UpdateRecordStateItem();
                Invoke("OnPlayStop", GetComponent<SoundRecoder>().GetRecordTimeSec());
            }

            return;
        }
        else
        {
            if (GameSettings.Inst.VoiceChatStatus && msg.data.Length == 0)
            {
                Debug.Log("use voice chat, bug receive zero msg data. end:" + msg.end);
                return;
            }
        }

        // Sequence 0 starts a new clip and discards any partial one. A chunk with any other
        // unexpected seq throws away the whole buffer, so that clip is lost until a new seq 0
        // arrives.
        if (msg.seq == 0)
        {
            m_RecvSeqNext = 0;
            m_SoundBuffer.Clear();
        }

        if (m_RecvSeqNext != msg.seq)
        {
            Debug.LogError(string.Format("m_RecvSeqNext {0} != msg.seq {1}", m_RecvSeqNext, msg.seq));
            m_RecvSeqNext = 0;
            m_SoundBuffer.Clear();
            return;
        }

        for (int i = 0; i < msg.data.Length; i++)
        {
            m_SoundBuffer.Add(msg.data[i]);
        }

        m_RecvSeqNext = msg.seq + 1;
        // Playback waits for the chunk flagged end; only then is the buffer decompressed as one
        // QuickLZ block.
        if (!msg.end)
        {
            return;
        }

        m_BS = m_SoundBuffer.ToArray();
        m_SoundBuffer.Clear();

        byte[] bs = QuickLZ.decompress(m_BS);
        Debug.Log(" OnRpcVoiceChat recv total len" + m_BS.Length); ;
        Debug.Log(" OnRpcVoiceChat total len(decompressed)" + bs.Length);

        // The playing flag is set even for a banned speaker so the UI shows who is talking; only
        // the sound and the music fade are skipped.
        m_IsPlay = true;
        UpdateRecordStateItem();

        if (!IsBan(m_SpokesManID))
        {
            InGameUI.Inst.FadeBGM(true);
            GetComponent<SoundRecoder>().PlayRecord(bs);
        }
    }

    public override void OnRpcWantVoiceChat(GameMessages.RpcWantVoiceChat msg)
    {
        Debug.Log("OnRpcWantVoiceChat");

        if (!msg.isAllow)
        {
            UILobby.Current.ShowTips("not allow", 1f);
            return;
        }

        if (m_IsPlay || m_IsRecord)
        {
            UILobby.Current.ShowTips("duplicated click record button", 1f);
            return;
        }

        GameObject go = Instantiate(m_CoinCost);
        go.transform.SetParent(m_CoinAnchor, false);
        go.GetComponentInChildren<Text>().text = "-" + LocalPlayerDatabase.Settings.voiceChatCostCoin.ToString();

        LocalPlayerDatabase.SendVoiceChat();
        InGameUI.Inst.FadeBGM(true);
        Invoke("StartRecord", 0.3f);
        // The flag is set at once, though recording begins 0.3 seconds later, so a second grant
        // arriving in between is refused.
        m_IsRecord = true;
    }

    public void OnCountDown()
    {
        int time = GetComponent<SoundRecoder>().GetRemainTime();
        m_CountDown.text = string.Format(Localization.YouAreSpeaking, time);
    }
}
