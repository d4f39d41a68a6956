/*
 * Turns a value into the bytes the gateway sends. Encode tests the value's runtime type in a fixed
 * order, takes the first matching branch's one-byte code, lets that type's Encode method write the
 * payload, and joins the two; null and booleans return before that join.
 */
using UnityEngine;
using System.Collections;
using System;
using ULIB.Models;

namespace ULIB{
	public partial class Serializer
	{
		/// <summary>
		/// Writes the code that Decode reads, then the payload of the matching Encode method; a
		/// model before its base class, and any other class as an object with its members.
		/// </summary>
		public byte[] Encode(object inObject)
		{
			byte code;
			byte[] payload;
			// Null is a single zero byte with no payload.
			if (inObject == null) return new byte[] { 0 };
			// A bool returns EncodeBoolean's bytes unchanged, so no code byte is added here for
			// it.
			if (inObject is bool) return EncodeBoolean((bool)inObject);
			// The first matching test wins. Arrays take code 6 before the IList test is reached. A
			// non-generic IList or IDictionary other than ArrayList or Hashtable matches neither
			// generic branch, so it ends as an object with code 31.
			if (inObject is int) { code = 3; payload = EncodeInteger((int)inObject); }
			else if (inObject is float) { code = 4; payload = EncodeFloat((float)inObject); }
			else if (inObject is string) { code = 5; payload = EncodeString((string)inObject); }
			else if (inObject is Array) { code = 6; payload = EncodeArray((Array)inObject); }
			else if (inObject is ArrayList) { code = 7; payload = EncodeArrayList((ArrayList)inObject); }
			else if (inObject is Hashtable) { code = 8; payload = EncodeHashtable((Hashtable)inObject); }
			else if (inObject is IList && inObject.GetType().IsGenericType) { code = 9; payload = EncodeList((IList)inObject); }
			else if (inObject is IDictionary && inObject.GetType().IsGenericType) { code = 10; payload = EncodeDictionary((IDictionary)inObject); }
			else if (inObject is Vector2) { code = 11; payload = EncodeVector2((Vector2)inObject); }
			else if (inObject is Vector3) { code = 12; payload = EncodeVector3((Vector3)inObject); }
			else if (inObject is Vector4) { code = 13; payload = EncodeVector4((Vector4)inObject); }
			else if (inObject is Quaternion) { code = 14; payload = EncodeQuaternion((Quaternion)inObject); }
			else if (inObject is Color) { code = 15; payload = EncodeColor((Color)inObject); }
			else if (inObject is Mesh) { code = 16; payload = EncodeMesh((Mesh)inObject); }
			else if (inObject is Texture2D) { code = 17; payload = EncodeTexture2D((Texture2D)inObject); }
			else if (inObject is GameObject) { code = 20; payload = EncodeGameObject((GameObject)inObject); }
			else if (inObject is Rect) { code = 22; payload = EncodeRect((Rect)inObject); }
			else if (inObject is UCommand) { code = 33; payload = EncodeUCommand((UCommand)inObject); }
			else if (inObject is UCompare) { code = 34; payload = EncodeUCompare((UCompare)inObject); }
			else if (inObject is UValue) { code = 35; payload = EncodeUValue((UValue)inObject); }
			else if (inObject is UBaseModel) { code = 32; payload = EncodeUBaseModel((UBaseModel)inObject); }
			else if (inObject is UMenu) { code = 36; payload = EncodeUMenu((UMenu)inObject); }
			else { code = 31; payload = EncodeObject(inObject); }

			// The result is the code byte followed by the payload; for example, code 3 with a
			// 4-byte payload gives a 5-byte array, with 3 at index 0 and the payload at 1 to 4.
			byte[] buff = new byte[1 + payload.Length];
			buff[0] = code;
			Buffer.BlockCopy(payload, 0, buff, 1, payload.Length);
			return buff;
		}
	}
}
