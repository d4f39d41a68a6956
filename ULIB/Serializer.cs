/*
 * Converts values to a compact binary layout and back. Every value read by Decode starts with a
 * one-byte type code that picks a reader. Readers consume their payload from one shared position
 * passed by ref, so nested values are read one after another. Numbers use BitConverter byte order,
 * strings are a 4-byte byte count followed by UTF-8, and collections are a count (plus element
 * type names for typed arrays, lists and dictionaries) followed by each element. GameObjects,
 * model records and arbitrary objects are rebuilt by reflection, and every reader must consume
 * exactly the bytes its encoder wrote.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Text;
using System.IO;
using ICSharpCode.SharpZipLib.BZip2;
using ULIB;
using ULIB.Models;

namespace ULIB{
	public partial class Serializer
	{

		public const string Version = "3.3.0";
		/// <summary>
		/// When true, Decode logs the failing position, the buffer and the remaining bytes before
		/// returning null, instead of failing silently.
		/// </summary>
		public bool debug=false;

		/// <summary>
		/// Filled by DecodeGameObject when a stream carries a texture pack. EncodeGameObject
		/// creates it only when _texturePacked is set and the field is still null. Only that call
		/// writes the pack; nested children find it non-null and write a false flag.
		/// </summary>
		private Dictionary<string, Texture2D> _texturePack;
		/// <summary>
		/// Material pack, shared across calls. DecodeGameObject uses it to turn the material names
		/// stored for a MeshRenderer back into Material instances, and it keeps whatever an earlier
		/// decode left in it.
		/// </summary>
		private Dictionary<string, Material> _materialPack;
		private Dictionary<string, Mesh> _meshPack;
		private bool _texturePacked;
		/// <summary>
		/// Besides starting a material pack, this flag decides whether EncodeMeshRenderer writes
		/// real material names or an empty name array.
		/// </summary>
		private bool _materialPacked;

		public string[] supported = new string[]
		{
			"null", "System.Boolean", "System.Int32", "System.Single", "System.String",
			"System.Array", "System.Collections.ArrayList", "System.Collections.Hashtable", "System.Collections.List", "System.Collections.Generic.Dictionary",
			"UnityEngine.Vector2", "UnityEngine.Vector3", "UnityEngine.Vector4", "UnityEngine.Quaternion", "UnityEngine.Color",
			"UnityEngine.Mesh", "UnityEngine.Texture2D", "UnityEngine.GameObject","UnityEngine.Rect", "System.Object"
		};


		/// <summary>
		/// className and methodName only label the warning that Decode logs for an unknown code;
		/// methodName also appears in DecodeObject's error text.
		/// </summary>
		public string className="";
		public string methodName="";

		/// <summary>
		/// Maps the single condition byte of a UCompare record to its operator text. A byte outside
		/// 1..6 makes the lookup throw KeyNotFoundException before any position moves.
		/// </summary>
		private static readonly Dictionary<byte,string> ByteToCompare = new Dictionary<byte, string>
		{
			{1, "<"},
			{2, "<="},
			{3, "=="},
			{4, ">="},
			{5, ">"},
			{6, "!="}
		};
		
		/// <summary>
		/// Inverse of ByteToCompare, used by EncodeUCompare. Both tables must change together, or
		/// an encoded condition decodes as a different operator.
		/// </summary>
		private static readonly Dictionary<string,byte> CompareToByte = new Dictionary<string, byte>
		{
			{"<",1},
			{"<=",2},
			{"==",3},
			{">=",4},
			{">",5},
			{"!=",6}
		};


		/// <summary>
		/// Reads the record body in the order EncodeUBaseModel writes it: a raw 4-byte id, three
		/// length-prefixed strings, then parameters and value as tagged values. parameters must
		/// decode to null or to an object[], which is an Array whose stored element type is
		/// System.Object. An int[], for example, makes the cast throw InvalidCastException.
		/// </summary>
		private UBaseModel DecodeUBaseModel (byte [] inBytes, ref int startPos)
		{
			return new UBaseModel
			{
					id=DecodeInteger(inBytes,ref startPos),
					label =DecodeString(inBytes,ref startPos),
					target =DecodeString(inBytes,ref startPos),
					member =DecodeString(inBytes,ref startPos),
					parameters =(object[])Decode(inBytes,ref startPos),
					value =Decode(inBytes,ref startPos),
			};
		}
		private UCommand DecodeUCommand (byte [] inBytes, ref int startPos)
		{
			// A flag byte comes before the base body: 2 sets IsPrevios and any other value leaves
			// it false.
			UCommand obj = new UCommand();
			if (inBytes[startPos] == 2)
				obj.IsPrevios=true;
			// The flag is skipped whatever its value, so the id that follows starts at the right
			// offset.
			startPos++;
			// Same field order as DecodeUBaseModel, written into this UCommand instance.
			obj.id =DecodeInteger(inBytes,ref startPos);
			obj.label =DecodeString(inBytes,ref startPos);
			obj.target =DecodeString(inBytes,ref startPos);
			obj.member =DecodeString(inBytes,ref startPos);
			obj.parameters =(object[])Decode(inBytes,ref startPos);
			obj.value =Decode(inBytes,ref startPos);
			
			return obj;
		}
		private UCompare DecodeUCompare (byte [] inBytes, ref int startPos)
		{
			// The condition byte is the first byte after the type code; EncodeUCompare puts it at
			// index 0 of its record.
			UCompare obj = new UCompare
			{
				condition = ByteToCompare[inBytes[startPos]]
			};
			startPos+=1;
			
			obj.id =DecodeInteger(inBytes,ref startPos);
			obj.label =DecodeString(inBytes,ref startPos);
			obj.target =DecodeString(inBytes,ref startPos);
			obj.member =DecodeString(inBytes,ref startPos);
			obj.parameters =(object[])Decode(inBytes,ref startPos);
			obj.value =Decode(inBytes,ref startPos);
			
			return obj;
		}
		/// <summary>
		/// Layout is a flag byte (2 means changed), the shared base body, then min and max as two
		/// more tagged values. This mirrors EncodeUValue's 1 + base + min + max buffer.
		/// </summary>
		private UValue DecodeUValue (byte [] inBytes, ref int startPos)
		{
			UValue obj = new UValue();
			if (inBytes[startPos] == 2)
				obj.changed =true;
			startPos++;
			obj.id =DecodeInteger(inBytes,ref startPos);
			obj.label =DecodeString(inBytes,ref startPos);
			obj.target =DecodeString(inBytes,ref startPos);
			obj.member =DecodeString(inBytes,ref startPos);
			obj.parameters =(object[])Decode(inBytes,ref startPos);
			obj.value =Decode(inBytes,ref startPos);
			// min and max may be any tagged type, including null (code 0).
			obj.min =Decode(inBytes,ref startPos);
			obj.max =Decode(inBytes,ref startPos);
			return obj;
		}
		/// <summary>
		/// id and parent are raw 4-byte integers, followed by the label string. The two lists are
		/// read by calling DecodeList directly, so they carry no leading type code. The casts need
		/// their stored element type names to be System.Int32 and the UCommand type, so
		/// GeneratorList builds a List&lt;int&gt; and a List&lt;UCommand&gt;.
		/// </summary>
		private UMenu DecodeUMenu (byte [] inBytes, ref int startPos)
		{
			return new UMenu
			{
				id=DecodeInteger(inBytes,ref startPos),
				parent =DecodeInteger(inBytes,ref startPos),
				label =DecodeString(inBytes,ref startPos),
				commandIds = (List<int>)DecodeList(inBytes,ref startPos),
				commands =(List<UCommand>)DecodeList(inBytes,ref startPos)
			};
		}
		
		/// <summary>
		/// Writes id and parent at offsets 0 and 4, then the label, then two untagged list bodies
		/// (count, element type name, tagged items). DecodeUMenu reads exactly this layout.
		/// </summary>
		private byte[] EncodeUMenu (UMenu inObject)
		{
			// The write cursor starts after the two 4-byte integers.
			int cont =8;
			
			byte[] lbBytes= EncodeString(inObject.label);
			
			int lbBytes_Length = lbBytes.Length;
			
			byte [] idsBytes = EncodeList(inObject.commandIds);
			int idsBytes_Length = idsBytes.Length;
			
			byte [] comsBytes = EncodeList(inObject.commands);
			int comsBytes_Length = comsBytes.Length;
			
			byte[] buff= new byte[8+lbBytes_Length+idsBytes_Length+comsBytes_Length];
			
			
			Buffer.BlockCopy(EncodeInteger(inObject.id),0,buff,0,4);
			Buffer.BlockCopy(EncodeInteger(inObject.parent),0,buff,4,4);
			Buffer.BlockCopy(lbBytes,0,buff,cont,lbBytes_Length);
			cont+=lbBytes_Length;
			
			Buffer.BlockCopy(idsBytes,0,buff,cont,idsBytes_Length);
			cont+=idsBytes_Length;
			
			Buffer.BlockCopy(comsBytes,0,buff,cont,comsBytes_Length);
			
			return buff;
		}
		/// <summary>
		/// The flag byte goes first, followed by the base body and then the tagged min and max
		/// values.
		/// </summary>
		private byte[] EncodeUValue (UValue inObject)
		{
			byte[] minBytes= Encode(inObject.min);
			int minBytes_Length = minBytes.Length;
			
			byte[] maxBytes= Encode(inObject.max);
			int maxBytes_Length = maxBytes.Length;
			
			
			byte[] ubmBytes= EncodeUBaseModel(inObject);
			int ubmBytes_Length = ubmBytes.Length;
			
			byte[] buff= new byte[1+ubmBytes_Length+minBytes_Length+maxBytes_Length];
			
			buff[0]=(byte)((inObject.changed)? 2 : 1);
			Buffer.BlockCopy(ubmBytes,0,buff,1,ubmBytes_Length);
			
			// Shifts the offset by one for the flag byte at index 0. A 30-byte base body, for
			// example, puts min at offset 31 and max at 31 plus min's length.
			ubmBytes_Length++;
			Buffer.BlockCopy(minBytes,0,buff,ubmBytes_Length,minBytes_Length);
			ubmBytes_Length+=minBytes_Length;
			Buffer.BlockCopy(maxBytes,0,buff,ubmBytes_Length,maxBytes_Length);
			
			return buff;
		}
		/// <summary>
		/// condition must be one of the six operator strings in CompareToByte; any other text
		/// throws KeyNotFoundException.
		/// </summary>
		private byte[] EncodeUCompare (UCompare inObject)
		{
			byte[] ubmBytes= EncodeUBaseModel(inObject);
			int ubmBytes_Length = ubmBytes.Length;
			
			byte[] buff= new byte[1+ubmBytes_Length];
			
			buff[0]= CompareToByte[inObject.condition];
			Buffer.BlockCopy(ubmBytes,0,buff,1,ubmBytes_Length);
			
			return buff;
		}
		/// <summary>
		/// The flag byte is 2 when IsPrevios is set and 1 otherwise, matching the test in
		/// DecodeUCommand.
		/// </summary>
		private byte[] EncodeUCommand (UCommand inObject)
		{
			byte[] ubmBytes= EncodeUBaseModel(inObject);
			
			int ubmBytes_Length = ubmBytes.Length;
			
			byte[] buff= new byte[1+ubmBytes_Length];
			
			buff[0]=(byte)((inObject.IsPrevios)? 2 : 1);
			Buffer.BlockCopy(ubmBytes,0,buff,1,ubmBytes_Length);
			
			return buff;
		}
		/// <summary>
		/// Encodes every piece first so the total size is known, then copies them in the order id,
		/// label, target, member, parameters, value. The 4 in the size is the id.
		/// </summary>
		private byte[] EncodeUBaseModel (UBaseModel inObject)
		{
			int cont=0;
			
			byte[] lbBytes= EncodeString(inObject.label);
			int lbBytes_Length = lbBytes.Length;
			
			byte[] tarBytes= EncodeString(inObject.target);
			int tarBytes_Length = tarBytes.Length;
			
			byte[] memBytes= EncodeString(inObject.member);
			int memBytes_Length = memBytes.Length;
			
			// parameters and value go through Encode, so the bytes carry their own type codes for
			// Decode to read back.
			byte[] parBytes= Encode(inObject.parameters);
			int parBytes_Length = parBytes.Length;
			
			byte[] valBytes=Encode(inObject.value);
			int valBytes_Length = valBytes.Length;
			
			byte[] idBytes= EncodeInteger(inObject.id);
			int idBytes_Length = idBytes.Length;
			
			byte[] buff= new byte[4+lbBytes_Length+tarBytes_Length+memBytes_Length+parBytes_Length+valBytes_Length];
			
			Buffer.BlockCopy(idBytes,0,buff,0,idBytes_Length);
			cont+=idBytes_Length;
			
			Buffer.BlockCopy(lbBytes,0,buff,cont,lbBytes_Length);
			cont+=lbBytes_Length;
			
			Buffer.BlockCopy(tarBytes,0,buff,cont,tarBytes_Length);
			cont+=tarBytes_Length;
			
			Buffer.BlockCopy(memBytes,0,buff,cont,memBytes_Length);
			cont+=memBytes_Length;
			
			Buffer.BlockCopy(parBytes,0,buff,cont,parBytes_Length);
			cont+=parBytes_Length;
			
			Buffer.BlockCopy(valBytes,0,buff,cont,valBytes_Length);
			
			return buff;
		}
		
		/// <summary>
		/// Starts at offset 0 and discards the final position, so any bytes after the first
		/// complete value are ignored.
		/// </summary>
		public object Decode(byte[] inBytes)
		{
			int startPos = 0;
			return Decode(inBytes, ref startPos);
		}

		/// <summary>
		/// The byte at startPos is the type code and the matching reader consumes the payload after
		/// it. An unknown code returns null after consuming only the code byte; its payload is not
		/// skipped.
		/// </summary>
		public object Decode(byte[] inBytes, ref int startPos)
		{
			// Moves past the code before reading it, so the code sits at startPos-1 and every
			// reader starts on its payload.
			startPos++;
			object obj;
			byte code;
			// An index at or past the end of the buffer lands in the catch and returns null
			// instead of throwing. The position has still moved by one.
			try{
			code= inBytes[startPos-1];
			}catch(Exception err){
				if(debug){
					ULIB.Tools.ULog.Log(String.Format("Decode:WrongCode on position {0}\n in bytes length {1}",startPos-1,inBytes.Length),ULIB.Tools.ULogType.Error);
					ULIB.Tools.ULog.Log(String.Format(inBytes+"\n"+BitConverter.ToString(inBytes)),ULIB.Tools.ULogType.Error);
					
				}
				return null;
			}
			switch (code)
			{
			// Codes 0, 1 and 2 have no payload. They are the same bytes EncodeBoolean writes, so
			// an encoded bool is already a complete tagged value.
			case 0:
				obj = null;
				break;

			case 1:
				obj = false;
				break;

			case 2:
				obj = true;
				break;

			case 3:	// Integer (32 bits)
				obj = DecodeInteger(inBytes, ref startPos);
				break;

			case 4:	// float (32 bits)
				obj = DecodeSingle(inBytes, ref startPos);
				break;

			case 5:	// string
				obj = DecodeString(inBytes, ref startPos);
				break;

			// Typed arrays, lists and dictionaries carry element type names that are resolved at
			// decode time; ArrayList and Hashtable carry none.
			case 6:	// Array
				obj = DecodeArray(inBytes, ref startPos);
				break;

			case 7:	// ArrayList
				obj = DecodeArrayList(inBytes, ref startPos);
				break;

			case 8:	// Hashtable
				obj = DecodeHashtable(inBytes, ref startPos);
				break;

			case 9:	// List
				obj = DecodeList(inBytes, ref startPos);
				break;

			case 10: // Dictionary
				obj = DecodeDictionary(inBytes, ref startPos);
				break;

			case 11:
				obj = DecodeVector2(inBytes, ref startPos);
				break;

			case 12:
				obj = DecodeVector3(inBytes, ref startPos);
				break;

			case 13:
				obj = DecodeVector4(inBytes, ref startPos);
				break;

			case 14:
				obj = DecodeQuaternion(inBytes, ref startPos);
				break;

			case 15:
				obj = DecodeColor(inBytes, ref startPos);
				break;

			case 16:
				obj = DecodeMesh(inBytes, ref startPos);
				break;

			case 17:
				obj = DecodeTexture2D(inBytes, ref startPos);
				break;

			case 20:
				obj = DecodeGameObject(inBytes, ref startPos);
				break;
			
			case 22:
				obj = DecodeRect(inBytes, ref startPos);
				break;
				
			// A compressed envelope produced by Compress: the inner value is decompressed and
			// decoded in place.
			case 30:
				obj = UnzipBytes(inBytes, ref startPos);
				break;
				
			// An object record of class name plus named member values, rebuilt by reflection.
			case 31:
				obj = DecodeObject(inBytes, ref startPos);
				break;
				
			// Codes 32 to 36 are the model records whose readers sit at the top of this class.
			case 32:
				obj = DecodeUBaseModel(inBytes,ref startPos);
				break;
			case 33:
				obj = DecodeUCommand(inBytes,ref startPos);
				break;
			case 34:
				obj = DecodeUCompare(inBytes,ref startPos);
				break;
			case 35:
				obj = DecodeUValue(inBytes,ref startPos);
				break;
			case 36:
				obj = DecodeUMenu(inBytes,ref startPos);
				break;
				
			// Codes 18, 19, 21 and 23 to 29 have no reader and end up here, like any other
			// unlisted code.
			default:
				obj=null;
				if(debug)
					ULIB.Tools.ULog.Log(String.Format("Recived unknow code {0} IN {1}:{2}\n{3}",code,className,methodName,Encoding.UTF8.GetString(inBytes, startPos, inBytes.Length - startPos)),ULIB.Tools.ULogType.Warning);
				break;
			}

			return obj;
		}

		/// <summary>
		/// Reads one byte: 2 is true and every other byte is false. It is used for presence flags
		/// that EncodeBoolean writes as 1 or 2.
		/// </summary>
		private static bool DecodeBoolean(byte[] inBytes, ref int startPos)
		{
			bool obj=false;

			if (inBytes[startPos] == 2)
				obj=true;

			startPos++;

			return obj;
		}

		/// <summary>
		/// Moves the position first and then reads the 4 bytes behind it. BitConverter throws when
		/// fewer than 4 bytes remain, and the position has already moved by then.
		/// </summary>
		private static int DecodeInteger(byte[] inBytes, ref int startPos)
		{
			startPos += 4;
			return BitConverter.ToInt32(inBytes, startPos - 4);
		}

		private static float DecodeSingle(byte[] inBytes, ref int startPos)
		{
			startPos += 4;
			return BitConverter.ToSingle(inBytes, startPos - 4);
		}

		/// <summary>
		/// The prefix is a UTF-8 byte count, not a character count. On a little-endian machine, the
		/// bytes 03 00 00 00 61 62 63 decode to "abc" and move startPos by 7.
		/// </summary>
		private static string DecodeString(byte[] inBytes, ref int startPos)
		{
			int length = DecodeInteger(inBytes, ref startPos);
			startPos += length;
			return Encoding.UTF8.GetString(inBytes, startPos - length, length);
		}

		

		/// <summary>
		/// Reads the count, then the element type name, then each item as a tagged value. If
		/// FindType cannot resolve the name, Array.CreateInstance receives null and throws. Each
		/// decoded item must fit the element type, or SetValue throws.
		/// </summary>
		private Array DecodeArray(byte[] inBytes, ref int startPos)
		{
			int nItems = DecodeInteger(inBytes, ref startPos);

			string ctype = DecodeString(inBytes, ref startPos);
			Type ttype=FindType(ctype);
			Array ss= Array.CreateInstance(ttype,nItems);
			for (int i = 0; i<nItems; i++)
				ss.SetValue (Decode(inBytes, ref startPos),i);

			return ss;
		}

		/// <summary>
		/// No element type is stored, so items come back as whatever their own type codes say.
		/// </summary>
		private ArrayList DecodeArrayList(byte[] inBytes, ref int startPos)
		{
			ArrayList al = new ArrayList();
			int nItems = DecodeInteger(inBytes, ref startPos);
			for (int i = 0; i<nItems; i++)
				al.Add(Decode(inBytes, ref startPos));

			return al;
		}

		/// <summary>
		/// Keys and values alternate, with the key first. A duplicate key throws ArgumentException
		/// from Hashtable.Add, and a null key throws ArgumentNullException.
		/// </summary>
		private Hashtable DecodeHashtable(byte[] inBytes, ref int startPos)
		{
			Hashtable ht = new Hashtable();
			int nItems = DecodeInteger(inBytes, ref startPos);
			for (int i = 0; i<nItems; i++)
			{
				object key = Decode(inBytes, ref startPos);
				ht.Add(key, Decode(inBytes, ref startPos));
			}

			return ht;
		}

		/// <summary>
		/// Same header as DecodeArray. The result is a List&lt;T&gt; built by reflection, and
		/// adding an item whose type does not fit T through IList throws ArgumentException.
		/// </summary>
		private IList DecodeList(byte[] inBytes, ref int startPos)
		{
			int nItems = DecodeInteger(inBytes, ref startPos);
			string ctype = DecodeString(inBytes, ref startPos);

			Type type = FindType(ctype);
			IList l = (IList)GeneratorList(type);
			for (int i = 0; i<nItems; i++)
			{
				l.Add(Decode(inBytes, ref startPos));
			}

			return l;
		}

		/// <summary>
		/// Both type names are tried with Type.GetType first, then with FindType's assembly search.
		/// GeneratorDict throws if either type is still null, and a duplicate key throws from
		/// IDictionary.Add.
		/// </summary>
		private IDictionary DecodeDictionary(byte[] inBytes, ref int startPos)
		{
			int nItems = DecodeInteger(inBytes, ref startPos);
			string ctypeKey = DecodeString(inBytes, ref startPos);
			string ctypeValue = DecodeString(inBytes, ref startPos);
			Type Key = Type.GetType (ctypeKey);
			Type Value = Type.GetType (ctypeValue);
			if(Key==null)
				Key=FindType(ctypeKey);
			if(Value==null)
				Value=FindType(ctypeValue);

			
			IDictionary l = (IDictionary)GeneratorDict(Key,Value);

			for (int i = 0; i<nItems; i++)
			{
				object kk = Decode(inBytes, ref startPos);
				l.Add(kk ,Decode(inBytes, ref startPos));
			}

			return l;
		}
		
		/// <summary>
		/// Record layout is class name, member count, then name and tagged value pairs. The type is
		/// resolved and kept only when IsKnownType accepts it. Otherwise ClassType is null,
		/// instance creation fails and is logged, and myinstance stays null. The members are still
		/// read, so the position ends past the whole record.
		/// </summary>
		private object DecodeObject(byte[] inBytes, ref int startPos)
		{
			object myinstance=null;
			string ClassName=null;
			try{
				// If the name cannot be read, ClassName stays null, no members are read and null
				// is returned.
				ClassName= DecodeString(inBytes,ref startPos);
			}catch{
				Debug.LogError("DecodeObject can't decode class name. Target "+ClassName+" Function "+ methodName+ " classname =  "+ClassName);
			}
			
			// A one-character name counts the same as no name: no instance is made and no member
			// data is read.
			if(ClassName!=null && ClassName.Length>1){
				
				Type ClassType = Type.GetType (ClassName)??FindType(ClassName);
				if(ClassType!=null && !IsKnownType(ClassType))
					ClassType=null;
				int memberCount = 0;
				
				try{
					// Activator needs a public parameterless constructor for classes; a failure is
					// logged and leaves the result null.
					myinstance = Activator.CreateInstance(ClassType);
				}catch{
					Debug.LogError("DecodeObject can't create Instance of "+ClassName);
				}
				// The member count is read even without an instance, so the loop below still
				// consumes every member.
				memberCount = DecodeInteger(inBytes,ref startPos);
				for(int i=0;i<memberCount;i++)
				{
					
					// Each value must be decoded even when it cannot be assigned, or every later
					// member would be read from the wrong offset.
					UField dd=DecodeField(inBytes,ref startPos);
					// Only public members are found by name. A field is tried before a property,
					// and with a null ClassType both lookups give null, so each member is logged
					// as missing.
					FieldInfo fi = ClassType?.GetField(dd.name);
					PropertyInfo pr = ClassType?.GetProperty(dd.name);
					
					if (fi != null) 
					{
						try 
						{
							// For a struct type, myinstance is a boxed copy; SetValue updates the
							// box, and that box is what gets returned.
							fi.SetValue(myinstance, dd.value);
						}
						catch
						{Debug.LogError("ERROR on set FieldInfo: CLASS: "+ClassName +" FIELD: "+dd.name);}
						
					}
					else if (pr != null) 
					{
						// A property without a setter is skipped without any message.
						if (pr.CanWrite) 
						{
							try{
							pr.SetValue(myinstance, dd.value, null);
							}
							catch{
								if(dd.value!=null)
									Debug.LogError("ERROR on set PropertyInfo->"+pr.Name+": CLASS: "+ClassName +" FIELD: "+dd.name+" VALUE: ("+dd.value.GetType()+")"+dd.value);
								else
									Debug.LogError("ERROR on set PropertyInfo->"+pr.Name+": CLASS: "+ClassName +" FIELD: "+dd.name+" VALUE: NULL ");
							}
						}
						
					}
					else
					{
						Debug.LogError("Member "+dd.name+" not find in "+ClassName);
					}
				}
			}
			
			return myinstance;
		}
		/// <summary>
		/// A member entry is a length-prefixed name followed by a tagged value. A failure while
		/// decoding the value is written to the console and rethrown to DecodeObject's caller.
		/// </summary>
		private UField DecodeField(byte[] inBytes, ref int startPos)
		{
			UField retVal = new UField
			{
				name = DecodeString(inBytes, ref startPos)
			};
			try{
				retVal.value = Decode(inBytes, ref startPos);
			}
			catch{
				Console.WriteLine("DecodeField Error");
				throw;
			}
			return retVal;
		}

		/// <summary>
		/// Reads floats at fixed offsets from the current position, then advances by the total
		/// size: 8 bytes here, 12 for Vector3, and 16 for Vector4, Quaternion, Color and Rect.
		/// </summary>
		private static Vector2 DecodeVector2(byte[] inBytes, ref int startPos)
		{
			Vector2 retVal = new Vector2
			{
				x = BitConverter.ToSingle(inBytes, startPos),
				y = BitConverter.ToSingle(inBytes, startPos + 4)
			};
			startPos += 8;
			return retVal;
		}

		private static Vector3 DecodeVector3(byte[] inBytes, ref int startPos)
		{
			Vector3 retVal = new Vector3
			{
				x = BitConverter.ToSingle(inBytes, startPos),
				y = BitConverter.ToSingle(inBytes, startPos + 4),
				z = BitConverter.ToSingle(inBytes, startPos + 8)
			};
			startPos += 12;
			return retVal;
		}

		private static Vector4 DecodeVector4(byte[] inBytes, ref int startPos)
		{
			Vector4 retVal = new Vector4
			{
				x = BitConverter.ToSingle(inBytes, startPos),
				y = BitConverter.ToSingle(inBytes, startPos + 4),
				z = BitConverter.ToSingle(inBytes, startPos + 8),
				w = BitConverter.ToSingle(inBytes, startPos + 12)
			};
			startPos += 16;
			return retVal;
		}

		private static Quaternion DecodeQuaternion(byte[] inBytes, ref int startPos)
		{
			// Component order is x, y, z, w, the same order EncodeQuaternion writes.
			Quaternion retVal = new Quaternion
			{
				x = BitConverter.ToSingle(inBytes, startPos),
				y = BitConverter.ToSingle(inBytes, startPos + 4),
				z = BitConverter.ToSingle(inBytes, startPos + 8),
				w = BitConverter.ToSingle(inBytes, startPos + 12)
			};
			startPos += 16;
			return retVal;
		}

		private static Color DecodeColor(byte[] inBytes, ref int startPos)
		{
			Color retVal = new Color
			{
				r = BitConverter.ToSingle(inBytes, startPos),
				g = BitConverter.ToSingle(inBytes, startPos + 4),
				b = BitConverter.ToSingle(inBytes, startPos + 8),
				a = BitConverter.ToSingle(inBytes, startPos + 12)
			};
			
			startPos += 16;
			return retVal;
		}

		/// <summary>
		/// Layout is name, vertex count with 12 bytes per vertex, uv count with 8 bytes per uv,
		/// then index count with 4 bytes per index. Bounds and normals are not stored, so they are
		/// recalculated after loading.
		/// </summary>
		private static Mesh DecodeMesh(byte[] inBytes, ref int startPos)
		{
			Mesh mesh = new Mesh();
			mesh.name = DecodeString(inBytes, ref startPos);
			
			int vertices_Length=DecodeInteger(inBytes,ref startPos);
			Vector3[] myvertices = new Vector3[vertices_Length];
			for (int i=0; i<vertices_Length; i++) 
				myvertices[i] = DecodeVector3(inBytes, ref startPos);
			// Vertices are assigned before triangles because Unity checks triangle indices against
			// the current vertex count.
			mesh.vertices=myvertices;
			
			
			int uv_Length=DecodeInteger(inBytes,ref startPos);
			Vector2[] myuv =new Vector2[uv_Length];
			for (int i=0; i<uv_Length; i++)
				myuv[i] = DecodeVector2(inBytes, ref startPos);
			mesh.uv=myuv;
			int triangles_Length =DecodeInteger(inBytes,ref startPos);
			int[] triangles = new int[triangles_Length];
			for (int i=0; i<triangles_Length; i++)
			{
				triangles[i]= DecodeInteger(inBytes, ref startPos);
			}
			mesh.triangles=triangles;

			mesh.RecalculateBounds();
			mesh.RecalculateNormals();
			mesh.Optimize();
			
			return mesh;
		}

		/// <summary>
		/// Layout is width, height, one wrap byte (0 gives Repeat, anything else Clamp), PNG
		/// length, name, then the PNG bytes. LoadImage resizes the texture to the image's own
		/// dimensions.
		/// </summary>
		private static Texture2D DecodeTexture2D(byte[] inBytes, ref int startPos)
		{
			
			int width = DecodeInteger(inBytes,ref startPos);
			int height = DecodeInteger(inBytes,ref startPos);
			Texture2D retVal = new Texture2D(width,height);
			
			TextureWrapMode texwrapmode = TextureWrapMode.Clamp;
			if(inBytes[startPos]==0)
				texwrapmode = TextureWrapMode.Repeat;
			startPos ++;
			
			int pngFileLenght = DecodeInteger(inBytes, ref startPos);
			string name = DecodeString(inBytes, ref startPos);
			
			byte[] buff = new byte[pngFileLenght];
			// The PNG bytes are copied out and the position moves by their stored length, so the
			// next value starts right after the image.
			Buffer.BlockCopy(inBytes, startPos, buff, 0, pngFileLenght);
			startPos += pngFileLenght;

			retVal.wrapMode = texwrapmode;

			retVal.LoadImage(buff);
			retVal.name=name;
			
			return retVal;
		}
		
		private static Rect DecodeRect(byte[] inBytes, ref int startPos)
		{
			Rect r = new Rect{
				x = BitConverter.ToSingle(inBytes, startPos),
				y = BitConverter.ToSingle(inBytes, startPos+4),
				width = BitConverter.ToSingle(inBytes, startPos+8),
				height = BitConverter.ToSingle(inBytes, startPos+12)
			};
			startPos+=16;
			return r;
		}
		/// <summary>
		/// Reads sections in the order EncodeGameObject writes them: name, renderer, filter,
		/// collider, texture pack, material pack, projector, children, layer, then position,
		/// rotation and scale. Every section except the name, layer and transform sits behind a
		/// DecodeBoolean presence flag.
		/// </summary>
		private GameObject DecodeGameObject(byte[] inBytes, ref int startPos)
		{
			
			GameObject gameObject = new GameObject(DecodeString(inBytes,ref startPos));
			//MeshRenderer part
			bool hasMeshRender = DecodeBoolean(inBytes,ref startPos);
			string[] sharedMaterials =new string[0];
			if(hasMeshRender)
			{
				MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
				// The renderer is added disabled, and nothing in this method enables it. The
				// projector below is handled the same way.
				meshRenderer.enabled=false;
				meshRenderer.castShadows= DecodeBoolean(inBytes,ref startPos);
				meshRenderer.receiveShadows =DecodeBoolean(inBytes,ref startPos);
				// The name array is read without a type code, matching EncodeMeshRenderer's direct
				// EncodeArray call. The cast needs the stored element type to be System.String.
				sharedMaterials=(string[])DecodeArray(inBytes,ref startPos);

			}
			
			bool hasMeshfilter = DecodeBoolean(inBytes,ref startPos);
			if(hasMeshfilter){
				MeshFilter meshfilter = gameObject.AddComponent<MeshFilter>();
				meshfilter.name=gameObject.name;
				// A second flag, written by EncodeMeshFilter, says whether a mesh body follows the
				// filter flag.
				if(DecodeBoolean(inBytes,ref startPos)){
					meshfilter.sharedMesh = DecodeMesh(inBytes,ref startPos);
				}}
			
			bool hasCollider =DecodeBoolean(inBytes,ref startPos);
			if(hasCollider)
			{
				// The table's "class" entry names the collider component to add. Every other key
				// that matches a public field or property name is assigned its value, while
				// "class" itself matches no member.
				Hashtable hh =DecodeHashtable(inBytes,ref startPos);
				Collider theCollider = (Collider)gameObject.AddComponent((String)hh["class"]);
				
				Type tipo = theCollider.GetType();
				FieldInfo[] info = tipo.GetFields();
				PropertyInfo[] props =tipo.GetProperties();
				
				foreach(FieldInfo fi in info)
				{
					if(hh.ContainsKey(fi.Name))
						fi.SetValue (theCollider,hh[fi.Name]);
				}
				foreach(PropertyInfo pr in props)
				{
					if(hh.ContainsKey(pr.Name))
						pr.SetValue (theCollider, hh[pr.Name], null);
				}
			}
			bool hasTextures = DecodeBoolean(inBytes,ref startPos);
			if(hasTextures)
			{
				// Replaces any pack left by an earlier call. The cast needs the stored key and
				// value types to be exactly string and Texture2D.
				_texturePack=(Dictionary<string, Texture2D>)DecodeDictionary(inBytes,ref startPos);
			}
			bool hasMaterials = DecodeBoolean(inBytes,ref startPos);
			if(hasMaterials)
			{
				_materialPack=(Dictionary<string, Material>)DecodeDictionary(inBytes,ref startPos);
			}
			bool hasProjector = DecodeBoolean(inBytes,ref startPos);
			if(hasProjector)
			{
				// Keys are matched to a field first, then a property. "material" is skipped
				// because EncodeProjector stores only the material's name, not a Material.
				Hashtable hh =DecodeHashtable(inBytes,ref startPos);
				Projector projector = gameObject.AddComponent<Projector>();
				projector.enabled=false;
				
				foreach(DictionaryEntry entr in hh)
				{
					Type thetype = projector.GetType();
					FieldInfo fi = thetype.GetField((string)entr.Key);
					PropertyInfo pr = thetype.GetProperty((string)entr.Key);
					if(fi!=null)
					{
						if(fi.Name.ToLower()=="material")
							continue;
						
						try{
							fi.SetValue (projector,entr.Value);}
						catch{Debug.LogWarning("Field "+ entr.Key + " not exists");}
					}
					else if(pr!=null)
					{
						if(pr.Name.ToLower()=="material")
							continue;
						try{
							pr.SetValue (projector, entr.Value, null);}
						catch{Debug.LogWarning("Property "+ entr.Key + " not exists");}
					}
					else
					{
						Debug.LogWarning("Property and Field "+ entr.Key + " not exists");
					}
				}
			}
			// Renderer material names are looked up in _materialPack, which may come from this
			// stream or from an earlier decode. A name missing from the pack throws
			// KeyNotFoundException.
			if(hasMeshRender && _materialPack!=null && _materialPack.Count>0)
				{
					Material[] mats= new Material[sharedMaterials.Length];
					int ixmats=0;
					foreach(string str in sharedMaterials)
					{
						mats[ixmats]=_materialPack[str];
						ixmats++;
					}
					gameObject.GetComponent<MeshRenderer>().sharedMaterials = mats;
				}
			
			
			// Children arrive as a name to GameObject table, each decoded through code 20. They
			// are attached while this object's transform is still at its defaults, so their
			// decoded local values survive reparenting and then follow the parent once its
			// transform is set below.
			bool hasChildren = DecodeBoolean(inBytes,ref startPos);
			if(hasChildren)
			{
				Hashtable hh = DecodeHashtable(inBytes,ref startPos);
				foreach(DictionaryEntry entr in hh)
				{
					((GameObject)entr.Value).transform.parent =gameObject.transform;
				}
			}
			
			// The layer comes first, then 12 bytes of position, 16 of rotation and 12 of scale.
			gameObject.layer = DecodeInteger(inBytes,ref startPos);
			
			gameObject.transform.localPosition = DecodeVector3(inBytes,ref startPos);
			gameObject.transform.localRotation = DecodeQuaternion(inBytes,ref startPos);
			gameObject.transform.localScale = DecodeVector3(inBytes,ref startPos);
			
			return gameObject;
		}

		/// <summary>
		/// Reads the two lengths through a separate cursor, then moves startPos by exactly 8 plus
		/// the compressed length. A 100-byte compressed block, for example, moves it by 108. The
		/// inner value is decoded from offset 0 of the decompressed buffer.
		/// </summary>
		private object UnzipBytes(byte[] compbytes, ref int startPos)
		{
			byte[] unzipedData = new byte[0];
			int bcontador = startPos;
			
			int comprimedLen = DecodeInteger(compbytes,ref bcontador);
			int uncomprimedLen = DecodeInteger(compbytes,ref bcontador);
			
			byte[] bb = new byte[comprimedLen];
			Buffer.BlockCopy(compbytes, bcontador, bb, 0, comprimedLen);
			
			MemoryStream memStream = new MemoryStream(bb);
			BZip2InputStream bz2Stream= new BZip2InputStream(memStream);
			unzipedData = new byte[uncomprimedLen];
			bz2Stream.Read(unzipedData, 0, uncomprimedLen);
			bz2Stream.Close();
			memStream.Close();
			bcontador=0;
			
			startPos+=8+comprimedLen;
			return Decode(unzipedData, ref bcontador);
		}

		/// <summary>
		/// false is written as 1 and true as 2, the same bytes Decode treats as the bool type
		/// codes.
		/// </summary>
		private static byte[] EncodeBoolean(bool inObject)
		{
			return new[] { (byte)(!inObject ? 1 : 2) };
		}

		private static byte[] EncodeInteger(int inObject)
		{
			return BitConverter.GetBytes(inObject);
		}

		private static byte[] EncodeFloat(float inObject)
		{
			return BitConverter.GetBytes(inObject);
		}

		/// <summary>
		/// The prefix holds the UTF-8 byte count. "héllo" has 5 characters but 6 bytes, giving a
		/// 10-byte buffer. A null string throws ArgumentNullException from UTF8Encoding.
		/// </summary>
		private static byte[] EncodeString(string inObject)
		{
			UTF8Encoding utf8Encoding = new UTF8Encoding();

			int nBytes = utf8Encoding.GetByteCount(inObject);
			
			byte[] buff = new byte[4+nBytes];

			Buffer.BlockCopy(BitConverter.GetBytes(nBytes), 0, buff, 0, 4);
			Buffer.BlockCopy(utf8Encoding.GetBytes(inObject), 0, buff, 4, nBytes);

			return buff;
		}

		/// <summary>
		/// Writes the count, the element type's FullName (for example "System.String"), then each
		/// item through Encode. Each item is appended by allocating a larger buffer and copying
		/// everything written so far.
		/// </summary>
		private byte[] EncodeArray(Array inObject)
		{
			byte[] strBits;

				strBits 	= EncodeString(inObject.GetType().GetElementType().FullName);
			
			byte[] objBits 	= EncodeInteger(inObject.Length);
			
			byte[] buff = new byte[4+strBits.Length];
			Buffer.BlockCopy(objBits,		0, buff, 0, 		4			   	);
			Buffer.BlockCopy(strBits, 	0, buff, 4, 	strBits.Length 		);
			
			foreach(object item in inObject )
			{
				byte[] objBuff = Encode(item);
				byte[] buff2 = new byte[buff.Length+objBuff.Length];
				Buffer.BlockCopy(buff,0,buff2,0,buff.Length);
				Buffer.BlockCopy(objBuff,0,buff2,buff.Length,objBuff.Length);
				buff=buff2;
			}
			
			return buff;
		}

		/// <summary>
		/// Any IList is accepted. Only the count and the tagged items are written, with no element
		/// type name, so DecodeArrayList can read it.
		/// </summary>
		private byte[] EncodeArrayList(IList inObject)
		{
			byte[] objBits = EncodeInteger(inObject.Count);
			int cont =inObject.Count;
			for(int ix=0;ix<cont;ix++)
			{
				byte[] objBuff = Encode(inObject[ix]);
				byte[] buff2 = new byte[objBits.Length+objBuff.Length];
				Buffer.BlockCopy(objBits,0,buff2,0,objBits.Length);
				Buffer.BlockCopy(objBuff,0,buff2,objBits.Length,objBuff.Length);
				objBits=buff2;
			}
			
			return objBits;
		}

		/// <summary>
		/// The count is followed by key and value pairs in the table's enumeration order, each pair
		/// as two tagged values.
		/// </summary>
		private byte[] EncodeHashtable(Hashtable inObject)
		{
			byte[] objBits = EncodeInteger(inObject.Count);
			foreach(System.Collections.DictionaryEntry obj in inObject)
			{
				byte[] keyBuff = Encode(obj.Key);
				byte[] valBuff = Encode(obj.Value);
				byte[] buff2 = new byte[objBits.Length+keyBuff.Length+valBuff.Length];
				Buffer.BlockCopy(objBits,0,buff2,0,objBits.Length);
				Buffer.BlockCopy(keyBuff,0,buff2,objBits.Length,keyBuff.Length);
				Buffer.BlockCopy(valBuff,0,buff2,objBits.Length+keyBuff.Length,valBuff.Length);
				objBits=buff2;
			}
			
			return objBits;
		}

		/// <summary>
		/// The element type comes from the first generic argument; a List&lt;int&gt;, for example,
		/// writes "System.Int32". A non-generic IList has no generic arguments, so indexing [0]
		/// throws.
		/// </summary>
		private byte[] EncodeList(IList inObject)
		{
			byte[] strBits 	= EncodeString(inObject.GetType().GetGenericArguments()[0].FullName);
			byte[] buff =new byte[4+strBits.Length];
			Buffer.BlockCopy(EncodeInteger(inObject.Count),0,buff,0,4);
			Buffer.BlockCopy(strBits, 	0, buff, 4, 	strBits.Length 		);
			foreach(object obj in inObject)
			{
				byte[] objBuff = Encode(obj);
				byte[] buff2 =new byte[buff.Length+objBuff.Length];
				Buffer.BlockCopy(buff,0,buff2,0,buff.Length);
				Buffer.BlockCopy(objBuff,0,buff2,buff.Length,objBuff.Length);
				buff=buff2;
			}
			return buff;
		}

		/// <summary>
		/// Writes the count, the key type name, the value type name, then each key and its value as
		/// tagged values. This is the header that DecodeDictionary reads.
		/// </summary>
		private byte[] EncodeDictionary(IDictionary inObject)
		{
			var inType = inObject.GetType();
			byte[] ky 	= EncodeString(inType.GetGenericArguments()[0].FullName);
			byte[] val 	= EncodeString(inType.GetGenericArguments()[1].FullName);
		
			byte[] buff =new byte[4+ky.Length+val.Length];

			Buffer.BlockCopy(EncodeInteger(inObject.Count),0,buff,0,4);
			Buffer.BlockCopy(ky, 0, buff, 4, ky.Length 		);
			Buffer.BlockCopy(val, 0, buff, 4+ky.Length, val.Length 		);
			
			foreach(var obj in inObject.Keys)
			{
				byte[] objKy= Encode (obj);
				byte[] objVal= Encode (inObject[obj]);
				var buffLength=buff.Length;var objKyLength=objKy.Length;var objValLength=objVal.Length;
				var buff2= new byte[buffLength + objKyLength + objValLength];
				Buffer.BlockCopy(buff,0,buff2,0,buffLength);
				Buffer.BlockCopy(objKy,0,buff2,buffLength,objKyLength);
				Buffer.BlockCopy(objVal,0,buff2,buffLength+objKyLength,objValLength);
				buff = buff2;
			}
			return buff;
		}

		private static byte[] EncodeVector2(Vector2 inObject)
		{
			byte[] buff = new byte[8];
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.x), 0, buff, 0, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.y), 0, buff, 4, 4);
			return buff;
		}

		private static byte[] EncodeVector3(Vector3 inObject)
		{
			byte[] buff = new byte[12];
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.x), 0, buff, 0, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.y), 0, buff, 4, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.z), 0, buff, 8, 4);
			return buff;
		}

		private static byte[] EncodeVector4(Vector4 inObject)
		{
			byte[] buff = new byte[16];
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.x), 0, buff, 0, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.y), 0, buff, 4, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.z), 0, buff, 8, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.w), 0, buff, 12, 4);
			return buff;
		}

		private static byte[] EncodeQuaternion(Quaternion inObject)
		{
			byte[] buff = new byte[16];
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.x), 0, buff, 0, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.y), 0, buff, 4, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.z), 0, buff, 8, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.w), 0, buff, 12, 4);
			return buff;
		}

		private static byte[] EncodeColor(Color inObject)
		{
			byte[] buff = new byte[16];
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.r), 0, buff, 0, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.g), 0, buff, 4, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.b), 0, buff, 8, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.a), 0, buff, 12, 4);
			return buff;
		}

		/// <summary>
		/// The size is the name, plus 12 bytes for the three counts, plus 12 per vertex, 8 per uv
		/// and 4 per index. A name "q" (5 bytes) with 4 vertices, 4 uvs and 6 indices gives
		/// 5+12+48+32+24 = 121 bytes.
		/// </summary>
		private static byte[] EncodeMesh(Mesh inObject)
		{
			int pos=0;
			int vertices_lenght = inObject.vertices.Length;
			int uv_lenght = inObject.uv.Length;
			int triangles_lenght =inObject.triangles.Length;
			byte[] namestr=EncodeString(inObject.name);
			byte[] buff = new byte[namestr.Length+12+
				                       	(vertices_lenght*3*4)+
				                       	(uv_lenght*2*4)+
				                       	(triangles_lenght*4)
			];
			
			Buffer.BlockCopy(namestr,0,buff,pos,namestr.Length);
			pos+=namestr.Length;
			//vertices
			Buffer.BlockCopy(BitConverter.GetBytes(vertices_lenght), 0, buff, pos, 4);
			pos+=4;
			
			Vector3 inVector = new Vector3 ();
			byte[] vertexBytes;
			// Mesh.vertices returns a copy on each access, so the array is fetched once before the
			// loop.
			Vector3[] myvertices = inObject.vertices;
			for (int i=0; i<vertices_lenght; i++) 
			{
				inVector=myvertices[i];
				vertexBytes=EncodeVector3(inVector);
				Buffer.BlockCopy(vertexBytes, 0, buff, pos+(i*12), 12);
			}
			// The loop wrote at pos + i*12, so pos moves past all the vertices only afterwards.
			pos +=(vertices_lenght)*12;
			
			//uv
			Buffer.BlockCopy(BitConverter.GetBytes(uv_lenght), 0, buff, pos, 4);
			pos+=4;
			Vector2 inVector2;
			byte[] uvBytes;
			Vector2[] mysuvs = inObject.uv;
			for (int i=0; i<uv_lenght; i++)
			{
				inVector2=mysuvs[i];
				uvBytes=EncodeVector2(inVector2);
				Buffer.BlockCopy(uvBytes, 0, buff, pos+(i*8), 8);
			}
			pos +=(uv_lenght)*8;
			
			
			//triangles
			Buffer.BlockCopy(BitConverter.GetBytes(triangles_lenght), 0, buff, pos, 4);
			pos+=4;
			byte[] tri = ConvertArray(inObject.triangles);
			Buffer.BlockCopy(tri, 0, buff, pos, triangles_lenght*4);
			
			return buff;
		}
		
		/// <summary>
		/// Writes each int low byte first, whatever the machine's byte order. 258, for example,
		/// becomes 02 01 00 00.
		/// </summary>
		private static byte[] ConvertArray(int[] array)
		{
			byte[] dest = new byte[array.Length * 4];
			
			for (int i = 0; i < array.Length; i++)
			{
				dest [i * 4] = (byte)array [i];
				dest [i * 4 + 1] = (byte)(array [i] >> 8);
				dest [i * 4 + 2] = (byte)(array [i] >> 16);
				dest [i * 4 + 3] = (byte)(array [i] >> 24);
			}
			
			return dest;
		}

		/// <summary>
		/// Byte offsets are width at 0, height at 4, wrap byte at 8, PNG length at 9, name at 13,
		/// then the PNG bytes. The wrap byte is 1 only for Clamp, so every other mode decodes as
		/// Repeat.
		/// </summary>
		private static byte[] EncodeTexture2D(Texture2D inObject)
		{
			byte[] name=EncodeString(inObject.name);
			byte[] pngBytes =inObject.EncodeToPNG();
			
			byte[] buff = new byte[EncodeInteger(inObject.width).Length		+
				                       EncodeInteger(inObject.height).Length 	+
				                       1                 						+
				                       EncodeInteger(pngBytes.Length).Length 	+
				                       name.Length								+
				                       pngBytes.Length 							];
			
			Buffer.BlockCopy(EncodeInteger(inObject.width) , 0, buff, 0, EncodeInteger(inObject.width).Length );
			Buffer.BlockCopy(EncodeInteger(inObject.height), 0, buff, 4, EncodeInteger(inObject.height).Length);
			if(inObject.wrapMode==TextureWrapMode.Clamp)
				buff[8]= 1;
			else
				buff[8]=0;
			Buffer.BlockCopy(EncodeInteger(pngBytes.Length), 0, buff, 9, EncodeInteger(pngBytes.Length).Length);
			Buffer.BlockCopy(name, 0, buff, 13, name.Length);
			Buffer.BlockCopy(pngBytes, 0, buff, 13+name.Length, pngBytes.Length);
			
			return buff;
		}
		#region COLLIDERS
		/// <summary>
		/// Each key must match a public field or property name on the collider type, because
		/// DecodeGameObject assigns values by name. The "class" entry tells it which component to
		/// add.
		/// </summary>
		private byte[] EncodeMeshCollider(MeshCollider inObject)
		{
			Hashtable h =new Hashtable
			{
				{"class","UnityEngine.MeshCollider"},
				{"isTrigger", inObject.isTrigger},
				{"smoothSphereCollisions", inObject.smoothSphereCollisions},
				{"convex", inObject.convex},
				{"sharedMesh", inObject.sharedMesh}
			};
			return EncodeHashtable(h);
		}
		
		private byte[] EncodeCapsuleCollider(CapsuleCollider inObject)
		{
			Hashtable h =new Hashtable
			{
				{"class","UnityEngine.CapsuleCollider"},
				{"isTrigger", inObject.isTrigger},
				{"radius", inObject.radius},
				{"height", inObject.height},
				{"direction", inObject.direction},
				{"center", inObject.center}
			};
			return EncodeHashtable(h);
		}
		
		private byte[] EncodeSphereCollider(SphereCollider inObject)
		{
			Hashtable h =new Hashtable
			{
				{"class","UnityEngine.SphereCollider"},
				{"isTrigger", inObject.isTrigger},
				{"radius", inObject.radius},
				{"center", inObject.center}
			};
			return EncodeHashtable(h);
		}
		
		private byte[] EncodeBoxCollider(BoxCollider inObject)
		{
			Hashtable h =new Hashtable
			{
				{"class","UnityEngine.BoxCollider"},
				{"isTrigger", inObject.isTrigger},
				{"center", inObject.center},
				{"size", inObject.size}
			};
			return EncodeHashtable(h);
		}
		
		/// <summary>
		/// Matches the exact runtime type name. Any other collider type leaves buff null, which
		/// EncodeGameObject turns into an empty buffer and a false collider flag.
		/// </summary>
		private byte[] EncodeCollider(Collider inObject)
		{
			byte[] buff = null;
			switch(inObject.GetType().ToString()){
				case "UnityEngine.MeshCollider":
					buff = EncodeMeshCollider(inObject as MeshCollider);
					break;
				case "UnityEngine.CapsuleCollider":
					buff = EncodeCapsuleCollider(inObject as CapsuleCollider);
					break;
				case "UnityEngine.SphereCollider":
					buff = EncodeSphereCollider(inObject as SphereCollider);
					break;
				case "UnityEngine.BoxCollider":
					buff=EncodeBoxCollider(inObject as BoxCollider);
					break;
			}
			return buff;
		}
		#endregion
		
		/// <summary>
		/// Only the projector material's name is stored, and only when a material is set;
		/// DecodeGameObject skips that key.
		/// </summary>
		private byte[] EncodeProjector(Projector inObject)
		{
			Hashtable h =new Hashtable
			{
				{"nearClipPlane", inObject.nearClipPlane},
				{"farClipPlane", inObject.farClipPlane},
				{"fieldOfView", inObject.fieldOfView},
				{"aspectRatio", inObject.aspectRatio},
				{"orthographic", inObject.orthographic},
				{"orthographicSize", inObject.orthographicSize},
				{"ignoreLayers", inObject.ignoreLayers}
			};
			if(inObject.material!=null)h.Add("material",inObject.material.name);

			return EncodeHashtable(h);
		}
		#region GAMEOBJECT_PACKER

		/// <summary>
		/// Encode gameOBJECT
		/// pack =
		/// bool has MeshRenderer
		/// {
		///		encoded MeshRenderer
		/// }
		/// bool has Mesh Filter
		/// {
		///		encoded Mesh filter
		/// }
		/// bool has Collider
		/// {
		///		encoded Collider
		/// }
		/// bool has Texture pack
		/// 
		/// bool has Materials pack
		/// 
		/// bool has Projector
		/// {
		/// 	encoded Projector
		/// }
		/// 
		/// bool has childrens
		/// {
		///		Hashtable with childrens
		/// }
		/// 
		/// int layermask
		/// 
		/// vector3 space position
		/// 
		/// quaternion space rotation
		/// 
		/// vector3 localscale
		/// 
		/// </summary>
		private byte[] EncodeGameObject(GameObject inObject)
		{
			// texturePackedNow is true only for the call that creates the pack. Nested children
			// encoded below find the field non-null and write a false texture flag.
			bool texturePackedNow=false;
			if(_texturePacked && _texturePack ==null){
				texturePackedNow=true;
				_texturePack = new Dictionary<string, Texture2D>();
			}
			
			bool matpackedNow = false;
			if(_materialPacked && _materialPack==null)
			{
				_materialPack = new Dictionary<string, Material>();
				matpackedNow=true;
			}
			
			bool hasMeshRender=false;
			MeshRenderer mr = inObject.GetComponent<MeshRenderer>();
			byte[] meshrendererbuff = new byte[0];
			if(mr!=null){
				meshrendererbuff = EncodeMeshRenderer(mr);
				hasMeshRender =true;
			}
			
			bool hasMeshfilter =false;
			MeshFilter mf = inObject.GetComponent<MeshFilter>();
			byte[] meshfilterbuff = new byte[0];
			if(mf!=null){
				meshfilterbuff =EncodeMeshFilter(mf);
				hasMeshfilter=true;
			}
			bool hasProjector =false;
			byte[] projectorBuff= new byte[0];
			Projector projectorComp = inObject.GetComponent<Projector>();
			if(projectorComp!=null){
				hasProjector=true;
				projectorBuff = EncodeProjector(projectorComp);
			}
			
			
			bool hasCollider = false;
			byte[] colliderbuff = new byte[0];
			
			// Only the first Collider component returned by GetComponent is encoded.
			if(inObject.collider!=null){
				Collider cc=inObject.GetComponent<Collider>();
				if(cc!=null)
				{
					// A null result from EncodeCollider falls back to the empty buffer, so the
					// collider flag ends up false.
					colliderbuff =EncodeCollider(cc)??colliderbuff;
					hasCollider=colliderbuff.Length>0;
				}
			}
			
			Hashtable h = new Hashtable();
			// Children are keyed by name. On a duplicate key the child's scene name is changed by
			// appending _nameKey. Two children named "Wheel", for example, leave the second one as
			// "Wheel2" and the counter at 3. The rename stays on the live object.
			foreach(Transform tr in inObject.transform)
			{
				try{
					h.Add(tr.gameObject.name,tr.gameObject);
				}catch{
					Debug.LogWarning("Posible key duplication when adding "+tr.gameObject.name+" : Rename");
					tr.gameObject.name+=_nameKey;
					_nameKey++;
					h.Add(tr.gameObject.name,tr.gameObject);
				}
			}
			
			byte[] childrenBuff =new byte[0];
			// With no children, no table is written, only a false flag below.
			if(h.Count>0)
			{
				childrenBuff = EncodeHashtable(h);
			}
			int layer = inObject.layer;
			byte[] materialBits = new byte[0];
			if(matpackedNow)
			{
				materialBits =EncodeDictionary(_materialPack);
			}
			
			byte[] textureBits = new byte[0];
			if(texturePackedNow)
			{
				textureBits =EncodeDictionary(_texturePack);
			}
			
			byte[] namebytes = EncodeString(inObject.name);
			// Each presence flag takes 1 byte, the layer takes 4, and 4*10 covers the 12-byte
			// position, 16-byte rotation and 12-byte scale.
			int bufferlenght = namebytes.Length					+
				                   1							+
				                   meshrendererbuff.Length		+
				                   1							+
				                   meshfilterbuff.Length		+
				                   1							+
				                   projectorBuff.Length			+
				                   1							+
				                   colliderbuff.Length			+
				                   1							+
				                   textureBits.Length		+
				                   1							+
				                   materialBits.Length		+
				                   1							+
				                   childrenBuff.Length			+
				                   4							+
				                   4*10	;
			
			byte[] buff = new byte[bufferlenght];
			int cont = 0;
			Buffer.BlockCopy(namebytes,0,buff,cont,namebytes.Length);
			cont +=namebytes.Length;
			
			// Write order must match DecodeGameObject: renderer, filter, collider, texture pack,
			// material pack, projector, then children.
			Buffer.BlockCopy(EncodeBoolean(hasMeshRender),0,buff,cont,1);
			cont +=1;
			if(hasMeshRender){
				Buffer.BlockCopy(meshrendererbuff,0,buff,cont,meshrendererbuff.Length);
				cont +=meshrendererbuff.Length;}
			
			Buffer.BlockCopy(EncodeBoolean(hasMeshfilter),0,buff,cont,1);
			cont +=1;
			if(hasMeshfilter){
				Buffer.BlockCopy(meshfilterbuff,0,buff,cont,meshfilterbuff.Length);
				cont +=meshfilterbuff.Length;}
			
			Buffer.BlockCopy(EncodeBoolean(hasCollider),0,buff,cont,1);
			cont +=1;
			if(hasCollider){
				Buffer.BlockCopy(colliderbuff,0,buff,cont,colliderbuff.Length);
				cont +=colliderbuff.Length;}
			Buffer.BlockCopy(EncodeBoolean(texturePackedNow),0,buff,cont,1);
			cont +=1;
			if(texturePackedNow){
				Buffer.BlockCopy(textureBits,0,buff,cont,textureBits.Length);
				cont +=textureBits.Length;}
			
			Buffer.BlockCopy(EncodeBoolean(matpackedNow),0,buff,cont,1);
			cont +=1;
			if(matpackedNow){
				Buffer.BlockCopy(materialBits,0,buff,cont,materialBits.Length);
				cont +=materialBits.Length;}
			
			Buffer.BlockCopy(EncodeBoolean(hasProjector),0,buff,cont,1);
			cont +=1;
			if(hasProjector){
				Buffer.BlockCopy(projectorBuff,0,buff,cont,projectorBuff.Length);
				cont +=projectorBuff.Length;}
			
			// The children flag is written here rather than from a variable, and it is true only
			// when childrenBuff is non-empty.
			if(childrenBuff.Length>0)
			{
				Buffer.BlockCopy(EncodeBoolean(true),0,buff,cont,1);
				cont +=1;
				Buffer.BlockCopy(childrenBuff,0,buff,cont,childrenBuff.Length);
				cont +=childrenBuff.Length;
			}
			else{
				Buffer.BlockCopy(EncodeBoolean(false),0,buff,cont,1);
				cont +=1;
			}
			
			Buffer.BlockCopy(EncodeInteger(layer),0,buff,cont,4);
			cont +=4;
			
			Buffer.BlockCopy(EncodeVector3(inObject.transform.localPosition),0,buff,cont,4*3);
			cont +=4*3;
			
			Buffer.BlockCopy(EncodeQuaternion(inObject.transform.localRotation),0,buff,cont,4*4);
			cont +=4*4;
			
			Buffer.BlockCopy(EncodeVector3(inObject.transform.localScale),0,buff,cont,4*3);
			return buff;
		}
		#endregion
		
		private static byte[] EncodeRect(Rect inObject)
		{
			byte[] buff = new byte[16];
			
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.x), 		0, buff, 0, 	4);
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.y), 		0, buff, 4, 	4);
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.width), 	0, buff, 8, 	4);
			Buffer.BlockCopy(BitConverter.GetBytes(inObject.height), 	0, buff, 12,	4);
			return buff;
		}
		
		

		/// <summary>
		/// Writes the class FullName, the member count, then a name and value pair for every public
		/// field not marked [NonSerialized] and every public property. The member bytes are built
		/// first because the count that precedes them is known only at the end.
		/// </summary>
		private byte[] EncodeObject(object inObject)
		{
			byte[] arrayClassName=EncodeString(inObject.GetType().FullName);
			Type objType = inObject.GetType();
			FieldInfo[] fields = objType.GetFields();
			PropertyInfo[] props = objType.GetProperties();
			
			int membersCount = 0;
			byte[] bytsDeMembers=new byte[0];
			
			foreach(var o in fields)
			{
				if(o.IsNotSerialized)continue;

				var memName = EncodeString(o.Name);
				
				byte[] buff2 = new byte[bytsDeMembers.Length + memName.Length];
				
				Buffer.BlockCopy(bytsDeMembers, 0, buff2, 0, bytsDeMembers.Length);
				Buffer.BlockCopy(memName, 0, buff2, bytsDeMembers.Length, memName.Length);
				bytsDeMembers = buff2;
				
				// GetValue is called twice, once for the null test and once for encoding.
				if(o.GetValue(inObject)!=null)
				{
					var memVal = Encode(o.GetValue(inObject));
					buff2 = new byte[bytsDeMembers.Length + memVal.Length];
					Buffer.BlockCopy(bytsDeMembers, 0, buff2, 0, bytsDeMembers.Length);
					Buffer.BlockCopy(memVal, 0, buff2, bytsDeMembers.Length, memVal.Length);
					bytsDeMembers = buff2;
				}
				else
				{
                    // A single 0 byte is Decode's null code, so a null member still leaves a
                    // complete tagged value.
                    var memNull = new byte[1] { 0 };
                    buff2 = new byte[bytsDeMembers.Length + memNull.Length];
                    Buffer.BlockCopy(bytsDeMembers, 0, buff2, 0, bytsDeMembers.Length);
                    Buffer.BlockCopy(memNull, 0, buff2, bytsDeMembers.Length, memNull.Length);
                    bytsDeMembers = buff2;
				}
                membersCount++;
			}
			
			// Properties are written even without a setter; DecodeObject reads their values and
			// then skips assigning them.
			foreach(var o in props)
			{
				var memName = EncodeString(o.Name);
					
                byte[] buff2 = new byte[bytsDeMembers.Length + memName.Length];
				
				Buffer.BlockCopy(bytsDeMembers, 0, buff2, 0, bytsDeMembers.Length);
				Buffer.BlockCopy(memName, 0, buff2, bytsDeMembers.Length, memName.Length);
				bytsDeMembers = buff2;
				
				if(o.GetValue(inObject,null)!=null)
				{
					var memVal = Encode(o.GetValue(inObject,null));
					
					buff2 = new byte[bytsDeMembers.Length + memVal.Length];
					Buffer.BlockCopy(bytsDeMembers, 0, buff2, 0, bytsDeMembers.Length);
					Buffer.BlockCopy(memVal, 0, buff2, bytsDeMembers.Length, memVal.Length);
					bytsDeMembers = buff2;
				}
				else
				{
                    var memNull = new byte[1] { 0 };
                    buff2 = new byte[bytsDeMembers.Length + memNull.Length];
                    Buffer.BlockCopy(bytsDeMembers, 0, buff2, 0, bytsDeMembers.Length);
                    Buffer.BlockCopy(memNull, 0, buff2, bytsDeMembers.Length, memNull.Length);
                    bytsDeMembers = buff2;
				}
				membersCount++;
			}
			
			byte[] memberscountbits=BitConverter.GetBytes(membersCount);
			
            int lenClass = arrayClassName.Length;
			int lenCount = memberscountbits.Length;
			int lenMembers = bytsDeMembers.Length;
			byte[] buff = new byte[lenClass + lenCount + lenMembers];	
			
			Buffer.BlockCopy(arrayClassName,    0, buff, 0,					                lenClass);
			Buffer.BlockCopy(memberscountbits,  0, buff, lenClass, 		                    lenCount);
			Buffer.BlockCopy(bytsDeMembers,     0, buff, lenClass + lenCount,               lenMembers);			
			
			return buff;
		}

		/// <summary>
		/// Layout is a cast-shadows byte, a receive-shadows byte, then an untagged string array of
		/// material names. The array is empty unless _materialPacked is set, and a null material
		/// leaves a null entry at its index.
		/// </summary>
		private byte[] EncodeMeshRenderer(MeshRenderer inObject)
		{
			string[] matarrays =new string[0];
			
			int ixmats =0;
			
			if(_materialPacked)
			{
				matarrays = new string[inObject.sharedMaterials.Length];
				foreach(Material item in inObject.sharedMaterials)
				{
					if(item!=null)
					matarrays[ixmats]=item.name;
					ixmats++;
				}
			}
			byte[] materialss= this.EncodeArray(matarrays);
			byte[] buff = new byte[2 + materialss.Length];
			
			Buffer.BlockCopy(EncodeBoolean(inObject.castShadows), 0, buff, 0, 1);
			Buffer.BlockCopy(EncodeBoolean(inObject.receiveShadows), 0, buff, 1, 1);
			Buffer.BlockCopy(materialss, 0, buff, 2, materialss.Length);
			
			return buff;
		}

		/// <summary>
		/// A flag byte says whether a mesh body follows; DecodeGameObject reads this as its second
		/// filter flag.
		/// </summary>
		private static byte[] EncodeMeshFilter(MeshFilter inObject)
		{
			bool hasMesh =false;
			byte[] meshbuff = new byte[0];
			if(inObject.sharedMesh!=null){
				hasMesh=true;
				meshbuff = EncodeMesh(inObject.sharedMesh);}
			
			byte[] buff = new byte[1+meshbuff.Length];
			
			Buffer.BlockCopy(EncodeBoolean(hasMesh), 0, buff, 0, 1);
			
			if(hasMesh)
				Buffer.BlockCopy(meshbuff, 0, buff, 1, meshbuff.Length);
			
			return buff;
		}
		
		/// <summary>
		/// Output is a tagged envelope: code 30, compressed length, uncompressed length, then the
		/// BZip2 bytes. 9 is the code plus the two 4-byte lengths. Decode hands the envelope to
		/// UnzipBytes.
		/// </summary>
		public byte[] Compress(byte[] data)
		{
			MemoryStream m = null;
			BZip2OutputStream bz2Stream = null;
			byte[] buff;
			
			try
			{
				m = new MemoryStream();
				bz2Stream = new BZip2OutputStream(m);
				bz2Stream.Write(data, 0, data.Length);
				// The BZip2 stream is closed before reading m so the final block is flushed into
				// it. MemoryStream.ToArray still works after the stream is closed.
				bz2Stream.Close();
				int comprimedLen =  m.ToArray().Length;
				int uncomprimedLen = data.Length;
				
				buff= new byte[9 +comprimedLen];
				//Asigno el tipo de paquete
				buff[0]=30;
				//Asigno el tamaño comprimido
				Buffer.BlockCopy(EncodeInteger(comprimedLen),0,buff,1,4);
				//Asigno el tamaño sin comprimir
				Buffer.BlockCopy(EncodeInteger(uncomprimedLen),0,buff,5,4);
				//Asigno el paquete comprimido
				Buffer.BlockCopy(m.ToArray(), 0, buff, (4 * 2) + 1, comprimedLen);

				m.Close();
				m.Dispose();
			}
			finally
			{
				if (bz2Stream != null)
				{
					bz2Stream.Dispose();
				}
				if (m != null)
				{
					m.Dispose();
				}
			}
			
			return buff;
		}

		/// <summary>
		/// Produces BitConverter hex pairs joined by "-", such as "0A-FF", the form
		/// DecodeFromString reads with its default splitter.
		/// </summary>
		public string EncodeToString(object inObj)
		{
			return BitConverter.ToString(Encode(inObj));
		}

		/// <summary>
		/// Builds a List&lt;T&gt; for the given element type by reflection. If the type is null or
		/// the list cannot be built, it logs an error and returns a List&lt;object&gt;, which makes
		/// DecodeUMenu's typed casts fail.
		/// </summary>
		private static object GeneratorList(Type vtype)
		{
			Type generic = Type.GetType("System.Collections.Generic.List`1");
			Type spec = null;
			try
			{
				spec = generic.MakeGenericType(vtype);
			}
			catch
			{
				Debug.LogError("Serializer:GeneratorList - can't create the generic type");
			}
			object instance =new List<object>();
			try
			{
				instance = spec!=null? Activator.CreateInstance(spec):instance;
			}
			catch
			{
				Debug.LogError("Serializer:GeneratorList - can't instantiate generic list");
			}
			return instance;
		}
		
		/// <summary>
		/// Unlike GeneratorList there is no fallback, so a null or unusable type throws to the
		/// caller.
		/// </summary>
		private static object GeneratorDict(Type kType, Type vType)
		{
			Type generic = typeof(Dictionary<,>);
			Type spec = generic.MakeGenericType(kType,  vType );
			return Activator.CreateInstance(spec);
		}
		/// <summary>
		/// Only the first character of spliter separates the pairs, and each piece is parsed as
		/// hexadecimal. "03-2A", for example, gives the bytes 0x03 and 0x2A. With an empty spliter,
		/// the text is read two hex digits at a time.
		/// </summary>
		public object DecodeFromString(string val,string spliter="-")
		{
			byte[] chr =new byte[]{};
			if(spliter.Length>0)
			{
				string[] split = val.Split(spliter[0]);
				chr = new byte[split.Length];
				for(int i=0;i<split.Length;i++)
					chr[i]= Convert.ToByte(split[i],16);

			}else
			{
				chr = new byte[val.Length];
				int cont2=0;
				for(int i=0;i<chr.Length;i+=2)
				{
					chr[cont2] = Convert.ToByte(val.Substring(i,2),16);
					cont2++;
				}
			}
			int cont=0;
			return Decode(chr,ref cont);
		}

		/// <summary>
		/// Type.GetType is tried first, then each loaded assembly in AppDomain order, where the
		/// first match wins. The last resort is a case-insensitive lookup in this class's own
		/// assembly.
		/// </summary>
		private System.Type FindType(string typeclassName)
		{
			Type tipo = System.Type.GetType (typeclassName);
			if(tipo==null){
			var appAssem = System.AppDomain.CurrentDomain.GetAssemblies();
			foreach(Assembly assem in appAssem)
			{
				if(tipo==null)
					tipo=assem.GetType(typeclassName);
			}
			}

			return tipo??GetType().Assembly.GetType(typeclassName,false,true);
		}
		/// <summary>
		/// Suffix for renamed duplicate children. It starts at 2, increases with each rename, and
		/// keeps counting across calls on the same Serializer.
		/// </summary>
		int _nameKey=2;

		/// <summary>
		/// Object records are made only for classes of this library, of the engine, and of the
		/// assemblies built on this library (a game's own data classes).
		/// </summary>
		private static bool IsKnownType(Type type)
		{
			// Accepts this library's assembly, the assembly that defines GameObject, and any
			// assembly whose references list this library by full name. Core framework types such
			// as System.String pass none of these checks.
			Assembly library = typeof(Serializer).Assembly;
			if(type.Assembly==library || type.Assembly==typeof(GameObject).Assembly)
				return true;
			foreach(AssemblyName reference in type.Assembly.GetReferencedAssemblies())
				if(reference.FullName==library.FullName)
					return true;
			return false;
		}
	}
}
