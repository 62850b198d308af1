/*
 * Turns a registered message into a BinaryPacket or a Unity WWWForm, either as JSON or as a
 * field-by-field binary image. The binary path writes public instance fields in metadata-token
 * order through one static MemoryStream and BinaryWriter shared by all calls, and its layout is
 * the exact mirror of LightMessageDecoder's reads.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;

namespace LightNet
{
	public static class LightMessageEncoder
	{
		/// <summary>
		/// One buffer reused by every PackBinary call; it grows past the initial 1000 bytes as
		/// needed.
		/// </summary>
		private static MemoryStream stream = new MemoryStream(1000);
		private static BinaryWriter writer = new BinaryWriter (stream);
		public static BinaryPacket PackMessage(object msg)
		{
			var msgType = msg.GetType ();
			var result =new BinaryPacket();
			// An unregistered type is only logged, and the returned packet keeps whatever
			// protocalID and data a new BinaryPacket starts with.
			if (LightMessageRegister.MessageType2ID.ContainsKey (msgType)) {
				var protocal = LightMessageRegister.MessageProtocal [msgType];
				result.protocalID = protocal;
				if (protocal == 10352) {
					var msgID = LightMessageRegister.MessageType2ID [msgType];
					var jsonMsg = PackJsonMessageID (msgID, msg);
					result.data = Encoding.UTF8.GetBytes (jsonMsg);
				}else{
					result.data = PackBinary(msg);
				}
			} else {
				LogUtility.Log ("Message is not registed:"+msgType.Name);
			}
			return result;
		}
		public static UnityEngine.WWWForm PackMessageWWWForm(object msg)
		{
			var msgType = msg.GetType ();
			var form = new UnityEngine.WWWForm();
			if (LightMessageRegister.MessageType2ID.ContainsKey (msgType)) {
				var msgID = LightMessageRegister.MessageType2ID [msgType];
				form.AddField ("msg_id", (int)msgID);
				var protocal = LightMessageRegister.MessageProtocal [msgType];
				// Unlike PackMessage, the form sends msg_id as its own field and msg as the bare
				// serialized message, not the envelope.
				if (protocal == 10352) {
					var jsonMsg = SimpleJson.SimpleJson.SerializeObject (msg);
					form.AddField ("msg", jsonMsg);
				}else{
					form.AddBinaryData ("msg",PackBinary(msg));
				}
			} else {
				LogUtility.Log ("Message is not registed:"+msgType.Name);
			}
			return form;
		}
		public static string PackJsonMessageID<T>(UInt16 msg_id,T msg)
		{
			var jsonObj = new SimpleJson.JsonObject ();
			jsonObj ["msg_id"] = msg_id;
			jsonObj ["msg"] = msg;
			return jsonObj.ToString();
		}
		private static byte[] PackBinary(object msg)
		{
			// Seeking to 0 overwrites the previous message in place.
			writer.Seek (0, SeekOrigin.Begin);
			WriteObject (writer, msg);
			// Truncating to the written length stops a shorter message from carrying trailing
			// bytes of a longer earlier one into ToArray, which returns a new array.
			stream.SetLength (stream.Position);
			return stream.ToArray ();
		}

		private static void WriteObject(BinaryWriter writer,object obj)
		{
			var msgType = obj.GetType ();
			var sortedFieldInfos = msgType.GetFields (BindingFlags.Public | BindingFlags.Instance).OrderBy (item => item.MetadataToken); 
			foreach (var fieldInfo in sortedFieldInfos) {
				WriteTypeValue(writer,fieldInfo.GetValue (obj), fieldInfo.FieldType,LightMessageRegister.GetCustomAttributes(fieldInfo));
			}
		}
		private static void WriteTypeValue(BinaryWriter writer,object value,Type valueType,object[] attributes)
		{
			// Branch order and types match ReadTypeValue; int, uint and unpacked float take 4
			// bytes, short and ushort 2, long, ulong and double 8, bool and byte 1.
			if (valueType == typeof(int)) {
				writer.Write ((int)value);
			} else if (valueType == typeof(short)) {
				writer.Write ((short)value);
			} else if (valueType == typeof(long)) {
				writer.Write ((long)value);
			} else if (valueType == typeof(uint)) {
				writer.Write ((uint)value);
			} else if (valueType == typeof(ushort)) {
				writer.Write ((ushort)value);
			} else if (valueType == typeof(ulong)) {
				writer.Write ((ulong)value);
			} else if (valueType == typeof(string)) {
				WriteString(writer,(string)value,attributes);
			} else if (valueType == typeof(float)) {
				WriteFloat(writer,(float)value,attributes);
			} else if (valueType == typeof(double)) {
				writer.Write ((double)value);
			} else if (valueType == typeof(bool)) {
				writer.Write ((bool)value);
			} else if (valueType == typeof(byte)) {
				writer.Write ((byte)value);
			} else if (valueType == typeof(UnityEngine.Vector2)) {
				var v2 = (UnityEngine.Vector2)value;
				WriteFloat (writer,v2.x, attributes);
				WriteFloat (writer,v2.y, attributes);
			}else if(valueType.IsArray){
				WriteArray (writer, valueType.GetElementType(), (System.Collections.IList)value, attributes);
			}else if(valueType.IsSerializable){
				WriteObject(writer,value);
			}else {
				// Nothing is written for an unsupported type, just as the decoder reads nothing
				// back for it.
				LogUtility.Log ("Unsupported Type:" + valueType.Name);
			}
		}
		private static void WriteString(BinaryWriter writer,string value,object[] attributes)
		{
			// A string left unset is written as an empty one.
			var bytes = Encoding.UTF8.GetBytes (value ?? string.Empty);
			if (attributes != null && attributes.Length > 0) {
				var fixedString = LightMessageRegister.GetAttribute<FixedSizeString>(attributes);
				if (fixedString != null) {
					// Array.Resize pads with zeros or cuts to size, and no terminator follows:
					// with size 8, "abc" becomes 3 bytes plus 5 zero bytes.
					Array.Resize (ref bytes, fixedString.size);
					writer.Write (bytes);
					return;
				}
			}
			// Variable-length strings end with a single zero byte, which ReadString searches for.
			writer.Write (bytes);
			writer.Write((byte)(0));
		}
		private static void WriteFloat(BinaryWriter writer,float value,object[] attributes)
		{
			if (attributes != null && attributes.Length > 0) {
				// When both packing attributes are present PackFloatAsUInt16 is the one used, as
				// in ReadFloat.
				var quantizeFloat = LightMessageRegister.GetAttribute<PackFloatAsUInt16>(attributes);
				if (quantizeFloat != null)
				{
					writer.Write(quantizeFloat.Pack(value));
					return;
				}
				var quantizeFloat2 = LightMessageRegister.GetAttribute<PackFloatAsInt16>(attributes);
				if (quantizeFloat2 != null)
				{
					writer.Write(quantizeFloat2.Pack(value));
					return;
				}
			}
			writer.Write (value);
		}
		private static void WriteArray(BinaryWriter writer,Type elementType,System.Collections.IList value,object[] attributes)
		{
			// The element count goes first as a 4-byte Int32, then each element with the array
			// field's attributes.
			writer.Write (value.Count);
			for (int i = 0; i < value.Count; i++) {
				WriteTypeValue (writer, value [i], elementType, attributes);
			}
		}
	}
}
