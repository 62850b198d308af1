/*
 * Owns one TCP client and, when a UDP port is given, one UDP client, pumps both from Update, and
 * delivers decoded messages to listeners of type T. Awake builds a table from message type to
 * listener method, and Connect creates the clients and hands them OnDecodePacket to decode and
 * queue packets and OnReceiveMessage to dispatch them. Dispatch invokes the one method mapped to
 * the message's exact runtime type on every listener, after null entries are pruned from the list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System;
using System.Linq;
using LightNet;

namespace LightNet
{
	//this class is the tranceiver when sending or receiving message,
	//every listener behaviour receives messages by attaching itself to this manager,
	//via AddListener.
	public class LightNetManager<T> : MonoBehaviour where T :LightNetBehaviour 
	{
		private LightTcpClient m_TcpClient;
		private LightUdpClient m_UdpClient;
		string m_Host;
		int m_Port;
		int m_PortUdp;
		private bool m_EnableStatFlow;

		public int NetBufferSize = 8192;
		public int MaxTcpPacketSize = 131072;
		public int MaxUdpPacketSize = 4096;

		List<T> m_Listeners = new List<T>();
		Dictionary<Type,MethodInfo> m_MessageType2Callback = new Dictionary<Type, MethodInfo>();
		/// <summary>
		/// One argument array reused for every reflective invoke in OnReceiveMessage.
		/// </summary>
		object[] m_CachedParams = new object[1];

		protected void Awake()
		{
			//scan all methods declared by the listener class
			//to find unique parameter based message-callback
			var type = typeof(T);
			var methods = type.GetMethods(BindingFlags.Public|BindingFlags.Instance|BindingFlags.DeclaredOnly);
			// Each public one-parameter method declared on T is keyed by its parameter type,
			// overrides such as OnSystemError(int) included; two methods with the same parameter
			// type make Add throw.
			foreach (var method in methods) {
				var paramInfos =  method.GetParameters();
				if (paramInfos.Length == 1) {
					m_MessageType2Callback.Add (paramInfos [0].ParameterType,method);
				}
			}
		}
		void OnDestroy()
		{
			Disconnect ();
		}
		void Update()
		{
			// Run is called once per frame on whichever clients currently exist.
			if (m_TcpClient != null) {
				m_TcpClient.Run ();
			}
			if (m_UdpClient != null) {
				m_UdpClient.Run ();
			}
		}
		private int GetSendRate(LightClient client)
		{
			// A client that does not exist counts as 0 in the totals below.
			return client != null ? client.SendFlow : 0;
		}
		private int GetRecvRate(LightClient client)
		{
			return client != null ? client.RecvFlow : 0;
		}
		private string GetStateFlow(LightClient client)
		{
			return client != null ? client.StatFlowResult : string.Empty;
		}
		private void SetStateFlow(LightClient client,bool value)
		{
			if (client != null)
				client.NeedStatFlow = value;
		}
		public int TotalSendKBytesPerSec{get{return GetSendRate(m_TcpClient)+GetSendRate(m_UdpClient);}}
		public int TotalRecvKBytesPerSec{get{return GetRecvRate(m_TcpClient)+GetRecvRate(m_UdpClient);}}
		public string TotalTrafficFlowStat{
			get{
				return string.Format("=====TCP=====\n{0}=====UDP=====\n{1}",GetStateFlow(m_TcpClient),GetStateFlow(m_UdpClient));
			}
		}
		public bool EnableStatFlow{
			get{return m_EnableStatFlow;}
			set{
				// Only clients that exist now receive the flag; clients created later by Connect
				// or CreateUdpClient are not set here.
				SetStateFlow(m_TcpClient,value);
				SetStateFlow(m_UdpClient,value);
				m_EnableStatFlow =value;
			}
		}
		/// <summary>
		/// Reports the TCP client only.
		/// </summary>
		public bool ConnectState{get{return m_TcpClient != null ? m_TcpClient.isConnected : false;}}
		public string ServerIP{get{ return m_Host; }}
		public int ServerPort{get{ return m_Port; }}

		public void AddListener(T listener)
		{
			m_Listeners.Add (listener);
		}
		public void RemoveListener(T listener)
		{
			m_Listeners.Remove (listener);
		}

		public void Connect(string host,int port,int portUdp = 0)
		{
			m_Host = host;
			m_Port = port;
			m_PortUdp = portUdp;

			// Callbacks are assigned before Initialize and Connect; the UDP client is created only
			// when portUdp is not 0 and gets no connect or close hooks.
			m_TcpClient = new LightTcpClient ();
			m_TcpClient.OnConnected = OnConnected;
			m_TcpClient.OnClosed = OnDisconnected;
			m_TcpClient.OnReConnected = OnReConnected;
			// The last argument tells OnDecodePacket which transport the packet came from.
			m_TcpClient.OnDecodePacket = (BinaryPacket packet,List<object> packetPool) => {
				return OnDecodePacket(packet,packetPool,false);
			};
			m_TcpClient.OnReceiveMessage = OnReceiveMessage;
			m_TcpClient.Initialize (NetBufferSize,MaxTcpPacketSize);
			m_TcpClient.Connect (host, port);
			CreateUdpClient ();
			UnityEngine.Debug.Log ("Connecting to " + m_Host + ":" + m_Port.ToString ());
		}
		private void CreateUdpClient()
		{
			if (m_PortUdp != 0) {
				m_UdpClient = new LightUdpClient ();
				m_UdpClient.Initialize (NetBufferSize,MaxUdpPacketSize);
				m_UdpClient.OnDecodePacket = (BinaryPacket packet,List<object> packetPool) => {
					return OnDecodePacket(packet,packetPool,true);
				};
				m_UdpClient.OnReceiveMessage = OnReceiveMessage;
				m_UdpClient.Connect(m_Host,m_PortUdp);
			}
		}
		public void Disconnect()
		{
			if (m_TcpClient != null) {
				m_TcpClient.Close (false);
				m_TcpClient = null;
			}
			if (m_UdpClient != null) {
				m_UdpClient.Close ();
				m_UdpClient = null;
			}
		}
		public void Send<M>(M msg) where M : CmdOrRpc
		{
			// Messages deriving from UdpCmdOrRpc go only over UDP and are dropped without a UDP
			// client; everything else goes over TCP, and nothing is packed when the chosen client
			// is missing.
			var udpMsg = msg as UdpCmdOrRpc;
			if (udpMsg != null) {
				if (m_UdpClient != null) {
					var packet = LightMessageEncoder.PackMessage (msg);
					m_UdpClient.Send (packet);
				}
			}else{
				if (m_TcpClient != null) {
					var packet = LightMessageEncoder.PackMessage (msg);
					m_TcpClient.Send (packet);
				}
			}
		}
		public void SendRawUdp(byte[] data)
		{
			if (m_UdpClient != null) {
				// Raw sends bypass LightMessageEncoder and go out as given.
				m_UdpClient.SendRaw (data);
			}
		}
		public void SendRawTcp(byte[] data)
		{
			if (m_TcpClient != null) {
				m_TcpClient.SendRaw (data);
			}
		}
		private void ValidateListeners()
		{
			// Removes entries equal to null in place; i advances only when nothing was removed at
			// that index.
			int i = 0;
			while (i < m_Listeners.Count) {
				var item = m_Listeners [i];
				if (item == null) {
					m_Listeners.RemoveAt (i);
				} else {
					i++;
				}
			}
		}

		//TCP Overrides
		void OnConnected()
		{
			ValidateListeners ();
			for (int i = 0; i < m_Listeners.Count; i++) {
				m_Listeners [i].OnConnected ();
			}
		}
		void OnDisconnected()
		{
			ValidateListeners ();
			for (int i = 0; i < m_Listeners.Count; i++) {
				m_Listeners [i].OnDisconnected ();
			}
		}
		void OnSystemError(int errorCode)
		{
			ValidateListeners ();
			for (int i = 0; i < m_Listeners.Count; i++) {
				m_Listeners [i].OnSystemError (errorCode);
			}
		}
		void OnReConnected()
		{
			UnityEngine.Debug.Log ("ReConnected");
			// The UDP client is created again on each TCP reconnect, after the previous one is
			// closed.
			if (m_UdpClient != null) {
				m_UdpClient.Close ();
			}
			CreateUdpClient ();
			ValidateListeners ();
			for (int i = 0; i < m_Listeners.Count; i++) {
				m_Listeners [i].OnReConnected ();
			}
		}
		private bool OnDecodePacket(BinaryPacket packet,List<object> packetPool,bool udp)
		{
			//need deserialize
			var msg = LightMessageDecoder.UnPackMessage (packet);
			// The pool stays locked across the scan and the add, so the check-and-replace is one
			// step for other code locking the same list.
			lock (packetPool) {
				if (msg != null) {
					var msgType = msg.GetType ();
					// Decoded messages always have a registered type, so this lookup finds an
					// entry. If two updates of a discardable type arrive before the pool is
					// drained, the second overwrites the first at its index and false is returned.
					if (LightMessageRegister.MessageDiscardable [msgType]) {
						//keep last message arrived, discard missed frames
						for (int i = 0; i < packetPool.Count; i++) {
							var pooledMsg = packetPool [i];
							if (pooledMsg != null && pooledMsg.GetType () == msgType) {
								packetPool [i] = msg;
								return false;
							}
						}
					}
					var udpMsg = msg as UdpCmdOrRpc;
					var isUdp = (udpMsg != null);
					// A message arriving on the transport it does not belong to, such as a
					// UdpCmdOrRpc over TCP, is dropped.
					if (isUdp != udp)
						return false;
					packetPool.Add (msg);
					return true;
				} else {
					packetPool.Add (null);//indicate error flag
					return false;
				}
			}
		}
		/// <summary>
		/// A null message raises OnSystemError(1001) and a type with no mapped method raises 1000;
		/// lookup is by exact runtime type, so a method taking a base type never matches.
		/// </summary>
		protected void OnReceiveMessage(object msg)
		{
			ValidateListeners ();
			if (msg == null) {
				UnityEngine.Debug.LogWarning ("Unkown Message from Server");
				OnSystemError (1001);
				return;
			}
			var msgType = msg.GetType ();
			if (!m_MessageType2Callback.ContainsKey (msgType)) {
				UnityEngine.Debug.LogWarning ("Unkown Message:" + msgType.Name);
				OnSystemError (1000);
				return;
			}
			var method = m_MessageType2Callback [msgType];
			m_CachedParams[0] = msg;
			for (int i = 0; i < m_Listeners.Count; i++) {
				var listener = m_Listeners [i];
				method.Invoke (listener, m_CachedParams);
			}
		}

	}
}
