/*
 * Base listener type whose empty virtual hooks LightNetManager calls on connection events and
 * errors.
 */
using UnityEngine;
using LightNet;

namespace LightNet
{
	public class LightNetBehaviour : MonoBehaviour
	{
		public virtual void OnConnected(){}
		public virtual void OnDisconnected(){}
		public virtual void OnReConnected(){}
		public virtual void OnSystemError(int errorCode){}
	}
}
