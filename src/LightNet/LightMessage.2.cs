/*
 * Builds, in the static constructor, the tables that map message IDs to types and back, plus each
 * type's wire protocol and discard flag, from types carrying a MessageID attribute. The encoder
 * and decoder read these tables and use GetCustomAttributes and GetAttribute to find per-field
 * packing attributes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace LightNet
{
	public abstract class CmdOrRpc{}
	public abstract class UdpCmdOrRpc : CmdOrRpc{}
	public static class LightMessageRegister
	{
		public static Dictionary<UInt16,Type> MessageID2Type = new Dictionary<ushort, Type>();
		public static Dictionary<Type,UInt16> MessageType2ID = new Dictionary<Type, ushort>();
		public static Dictionary<Type,UInt16> MessageProtocal = new Dictionary<Type, ushort>();
		public static Dictionary<Type,bool> MessageDiscardable = new Dictionary<Type, bool>();
		static Dictionary<int,object[]> customAttributes = new Dictionary<int, object[]>();
		static LightMessageRegister()
		{
			var types = System.Reflection.Assembly.GetCallingAssembly().GetTypes ();
			foreach (var type in types) {
				// An id of 0 also means "no attribute", so a type whose MessageID attribute
				// carries id 0 is never registered.
				if (GetMessageID (type) != 0) {
					RegisterMessage (type);
				}
			}
		}
		private static void RegisterMessage(Type type)
		{
			var id = GetMessageID (type);
			// On a clash the first registered type keeps the ID and the later one is only logged.
			if (MessageID2Type.ContainsKey (id) || MessageType2ID.ContainsKey (type)) {
				LogUtility.Log ("Duplicate Message Registed:" + type.Name+" with ID="+id);
			}else {
				MessageID2Type.Add (id, type);
				MessageType2ID.Add (type, id);
				// MessageType2ID must be filled first, because GetProtocal reads a binary
				// message's protocol back from it.
				MessageProtocal.Add(type, GetProtocal(type));
				MessageDiscardable.Add(type,ContainsAttribute<Discardable>(type));

			}
		}
		private static UInt16 GetProtocal(Type type)
		{
			// Without a Binary Protocal attribute a type gets 10352, which the encoder and decoder
			// treat as JSON; a Binary type with ID 7 gets protocol 7, so the packet's protocol
			// doubles as its message ID.
			UInt16 protocal = 10352;
			var attribs = type.GetCustomAttributes (typeof(Protocal),false);
			if (attribs.Length > 0) {
				var protocalAttrib = attribs [0] as Protocal;
				if (protocalAttrib.type == ProtocalKind.Binary) {
					protocal = MessageType2ID[type];
				}
			}
			return protocal;
		}
		private static bool ContainsAttribute<T>(Type type)
		{
			var discardables = type.GetCustomAttributes (typeof(T),false);
			return discardables.Length > 0;
		}
		private static UInt16 GetMessageID(Type type)
		{
			var ids = type.GetCustomAttributes (typeof(MessageID), false);
			if (ids.Length > 0) {
				var id = ids [0] as MessageID;
				return id.id;
			}
			return 0;
		}
		public static T GetAttribute<T>(object[] attributes) where T:class
		{
			if (attributes != null) {
				for (int i = 0; i < attributes.Length; i++) {
					var result = (attributes [i] as T);
					if (result != null)
						return result;
				}
			}
			return null;
		}
		public static object[] GetCustomAttributes(FieldInfo fieldInfo)
		{
			lock (customAttributes)
			{
				// Keyed by the field's metadata token so each field's attributes are fetched by
				// reflection only once.
				var id = fieldInfo.MetadataToken;
				if (!customAttributes.ContainsKey(id))
				{
					customAttributes.Add(id, fieldInfo.GetCustomAttributes(false));
				}
				return customAttributes[id];
			}
		}
	}
}
