/*
 * Turns a received BinaryPacket back into a message object: protocol 10352 is parsed as a UTF-8
 * JSON envelope, and any other value is taken as a registered message ID whose bytes are read
 * field by field. The binary path walks public instance fields in metadata-token order with one
 * shared cursor, recursing into arrays and serializable nested types, and must mirror
 * LightMessageEncoder byte for byte. Failures end as a null result with a logged warning.
 */
using System;
using System.Text;
using System.Reflection;
using System.Linq;

namespace LightNet
{
	public static class LightMessageDecoder
	{
		public static object UnPackMessage(BinaryPacket packet)
		{
			object retMsg = null;
			if (packet.protocalID == 10352) {
				var data = packet.data;
				var msg = Encoding.UTF8.GetString (data, 0, data.Length);
				retMsg = UnPackJson (msg);
			} else {
				retMsg = UnPackBinary(packet.protocalID, packet.data);
			}
			return retMsg;
		}
		private static object UnPackJson(string msg)
		{
			try{
				// The envelope carries msg_id and msg; the inner msg is turned back into text with
				// ToString and handed to JsonUtility with the registered type.
				var jsonObject = SimpleJson.SimpleJson.DeserializeObject(msg) as SimpleJson.JsonObject;
				var msgID = System.UInt16.Parse(jsonObject["msg_id"].ToString());

				if (LightMessageRegister.MessageID2Type.ContainsKey(msgID))
				{
					var protoMsgString = jsonObject["msg"].ToString();
					var msgType = LightMessageRegister.MessageID2Type[msgID];
					var protoMsg = UnityEngine.JsonUtility.FromJson(protoMsgString, msgType);
					if (protoMsg == null)
						LogUtility.Log(string.Concat("Message deserialize failed:", msgID));
					return protoMsg;
				}
				LogUtility.Log("Message is not registed:"+msgID);
				return null;
			}catch (Exception e) {
				LogUtility.Log ("Invalid message from server:"+msg+"\n"+e.ToString());
				return null;
			}
		}
		private static object UnPackBinary(ushort protocal,byte[] data)
		{
			try{
				if (LightMessageRegister.MessageID2Type.ContainsKey(protocal))
				{
					var msgType = LightMessageRegister.MessageID2Type[protocal];
					int index = 0;
					var protoMsg = ReadObject(msgType,data,ref index);
					if (protoMsg == null)
						UnityEngine.Debug.LogWarning("Message deserialize failed:"+msgType.Name);
					return protoMsg;
				}
				UnityEngine.Debug.LogWarning("Message is not registed:"+ protocal);
				return null;
			}catch (Exception e) {
				UnityEngine.Debug.LogWarning ("Invalid message from server:"+protocal+"\n"+e.ToString());
				return null;
			}
		}
		private static object ReadObject(Type type,byte[] data,ref int cursor)
		{
			// Activator needs a parameterless constructor on the message type.
			object obj = Activator.CreateInstance (type);
			FieldInfo[] fieldInfos = type.GetFields (BindingFlags.Public | BindingFlags.Instance);
			// Fields are read in the same metadata-token order WriteObject uses, so both sides
			// must see the same set of fields.
			var sortedFieldInfos = fieldInfos.OrderBy(item => item.MetadataToken);
			foreach (var fieldInfo in sortedFieldInfos) {
				var fieldValue = ReadTypeValue(data, ref cursor, fieldInfo.FieldType,LightMessageRegister.GetCustomAttributes(fieldInfo));
				fieldInfo.SetValue (obj, fieldValue);
			}
			return obj;
		}
		private static object ReadTypeValue(byte[] data,ref int cursor,Type fieldType,object[] attributes)
		{
			// Each branch advances cursor by the bytes it consumed; an int field followed by the
			// string "ab" consumes 4 + 3 bytes, moving cursor from 0 to 7.
			object fieldValue = null;
			if (fieldType == typeof(int)) {
				fieldValue = BitConverter.ToInt32 (data, cursor);
				cursor += 4;
			} else if (fieldType == typeof(short)) {
				fieldValue = BitConverter.ToInt16 (data, cursor);
				cursor += 2;
			} else if (fieldType == typeof(long)) {
				fieldValue = BitConverter.ToInt64 (data, cursor);
				cursor += 8;
			} else if (fieldType == typeof(uint)) {
				fieldValue = BitConverter.ToUInt32 (data, cursor);
				cursor += 4;
			} else if (fieldType == typeof(ushort)) {
				fieldValue = BitConverter.ToUInt16 (data, cursor);
				cursor += 2;
			} else if (fieldType == typeof(ulong)) {
				fieldValue = BitConverter.ToUInt64 (data, cursor);
				cursor += 8;
			} else if (fieldType == typeof(string)) {
				fieldValue = ReadString (data, ref cursor,attributes);
			} else if (fieldType == typeof(float)) {
				fieldValue = ReadFloat (data,ref cursor,attributes);
			} else if (fieldType == typeof(double)) {
				fieldValue = BitConverter.ToDouble (data, cursor);
				cursor += 8;
			} else if (fieldType == typeof(bool)) {
				fieldValue = BitConverter.ToBoolean (data, cursor);
				cursor += 1;
			} else if (fieldType == typeof(byte)) {
				fieldValue = data [cursor];
				cursor += 1;
			} else if (fieldType == typeof(UnityEngine.Vector2)) {
				var v2 = new UnityEngine.Vector2 ();
				v2.x = ReadFloat (data, ref cursor,attributes);
				v2.y = ReadFloat (data, ref cursor,attributes);
				fieldValue = v2;
			}else if(fieldType.IsArray){
				fieldValue = ReadArray(fieldType.GetElementType(),data,ref cursor,attributes);
			}else if(fieldType.IsSerializable){
				fieldValue = ReadObject (fieldType, data, ref cursor);
			}else {
				// An unsupported type yields null and leaves cursor where it was.
				UnityEngine.Debug.LogWarning ("Unsupported Type:" + fieldType.Name);
			}
			return fieldValue;
		}
		private static float ReadFloat(byte[] data,ref int cursor,object[] attributes)
		{	
			// PackFloatAsUInt16 is checked before PackFloatAsInt16, as in WriteFloat; each packed
			// form takes 2 bytes instead of 4.
			if (attributes != null && attributes.Length > 0) {
				var quantizeFloat = LightMessageRegister.GetAttribute<PackFloatAsUInt16> (attributes);
				if (quantizeFloat != null) {
					var fieldValue = quantizeFloat.UnPack (BitConverter.ToUInt16 (data, cursor));
					cursor += 2;
					return fieldValue;
				}
				var quantizeFloat2 = LightMessageRegister.GetAttribute<PackFloatAsInt16>(attributes);
				if (quantizeFloat2 != null)
				{
					var fieldValue = quantizeFloat2.UnPack(BitConverter.ToInt16(data, cursor));
					cursor += 2;
					return fieldValue;
				}
			}
			var value = BitConverter.ToSingle (data, cursor);
			cursor += 4;
			return value;
		}
		private static string ReadString(byte[] data,ref int cursor,object[] attributes)
		{
			if (attributes != null && attributes.Length > 0) {
				var fixedString = LightMessageRegister.GetAttribute<FixedSizeString>(attributes);
				if (fixedString != null)
				{
					// A fixed-size string reads exactly size bytes; the zero padding written by
					// Array.Resize is dropped.
					var value = Encoding.UTF8.GetString(data, cursor, fixedString.size).TrimEnd('\0');
					cursor += fixedString.size;
					return value;
				}
			}
			// n ends as the string length plus its terminator: bytes 'h','i',0 give n = 3, two
			// bytes decoded and cursor moved by 3.
			int n = 0;
			for (int i = 0; i < data.Length-cursor; i++) {
				if (data [cursor + i] == 0) {
					n = i+1;
					break;
				}
			}
			// With no terminator n stays 0, so the GetString call below gets a count of -1 and
			// throws.
			if (n == 0) {
				UnityEngine.Debug.LogWarning ("String parse error");
			}
			string value1 = Encoding.UTF8.GetString (data, cursor, n - 1);
			cursor += n;
			return value1;
		}
		private static object ReadArray(Type elementType,byte[] data,ref int cursor,object[] attributes)
		{
			// The count is an Int32 prefix; 3 ushort elements take 4 + 3 * 2 = 10 bytes.
			int count = (int)ReadTypeValue(data,ref cursor,typeof(int),attributes);
			// A count above 65535 returns an empty array with only the prefix consumed, so later
			// fields are read from where the elements began.
			if (count > System.UInt16.MaxValue) {
				UnityEngine.Debug.LogWarning ("Array count exceed max count, discard.");
				return Array.CreateInstance (elementType, 0);
			}
			var fieldValue = Array.CreateInstance (elementType, count);
			for (int i = 0; i < count; i++) {
				fieldValue.SetValue (ReadTypeValue (data, ref cursor, elementType, attributes), i);
			}
			return fieldValue;
		}
	}
}
