/*
 * These xUnit tests pass values through Serializer.Encode and then Serializer.Decode and assert on
 * what comes back. Inputs run from primitives and Unity math structs to collections, meshes,
 * textures, GameObject trees, the game's model classes and scene data classes. Further tests read
 * compressed and string forms, and check that bad or unknown input decodes to null rather than
 * throwing. Each test uses its own Serializer, because xUnit builds a fresh SerializerTests
 * instance for every test.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ULIB;
using ULIB.Models;
using UnityEngine;
using Xunit;

public class SerializerTests
{
	private readonly Serializer _serializer = new Serializer();

	private T RoundTrip<T>(T value)
	{
		// The cast unboxes for value types, so Decode must return exactly the boxed type of T. For
		// example, -123456 must come back as an Int32; a long or short would throw
		// InvalidCastException here.
		return (T)_serializer.Decode(_serializer.Encode(value));
	}

	[Fact]
	public void ValuesAndMathTypesRoundTrip()
	{
		// The explicit object type argument is needed because a bare null literal gives the
		// compiler nothing to infer T from.
		Assert.Null(RoundTrip<object>(null));
		Assert.False(RoundTrip(false));
		Assert.True(RoundTrip(true));
		Assert.Equal(-123456, RoundTrip(-123456));
		// 2.75 is 2 + 1/2 + 1/4, which a float stores exactly, so exact equality is a fair check.
		Assert.Equal(2.75f, RoundTrip(2.75f));
		// The string mixes plain ASCII with ñ and € to test characters beyond ASCII.
		Assert.Equal("añb €", RoundTrip("añb €"));
		Assert.Equal(new Vector2(1f, -2f), RoundTrip(new Vector2(1f, -2f)));
		Assert.Equal(new Vector3(1f, 2f, 3f), RoundTrip(new Vector3(1f, 2f, 3f)));
		Assert.Equal(new Vector4(1f, 2f, 3f, 4f), RoundTrip(new Vector4(1f, 2f, 3f, 4f)));
		Assert.Equal(new Quaternion(0.1f, 0.2f, 0.3f, 0.9f), RoundTrip(new Quaternion(0.1f, 0.2f, 0.3f, 0.9f)));
		Assert.Equal(new Color(1f, 0.5f, 0.25f, 1f), RoundTrip(new Color(1f, 0.5f, 0.25f, 1f)));
		Assert.Equal(new Rect(1f, 2f, 30f, 40f), RoundTrip(new Rect(1f, 2f, 30f, 40f)));
	}

	[Fact]
	public void CollectionsKeepTheirTypesAndItems()
	{
		Assert.Equal(new[] { "a", "b" }, RoundTrip(new[] { "a", "b" }));
		// Equal compares the lists item by item with Equals. So order, the null slot and each
		// boxed type (int 1, float 3f) must all survive the round trip.
		Assert.Equal(new ArrayList { 1, "two", 3f, null }, RoundTrip(new ArrayList { 1, "two", 3f, null }));
		// Hashtable lookups use Equals on the keys. table[2] only finds its entry if the key comes
		// back as a boxed int rather than another numeric type or a string.
		Hashtable table = RoundTrip(new Hashtable { { "k", 1 }, { 2, new Vector3(1f, 1f, 1f) } });
		Assert.Equal(1, table["k"]);
		Assert.Equal(new Vector3(1f, 1f, 1f), table[2]);
		// The unsorted order 3, 1, 2 shows that the list order is kept, not rebuilt.
		Assert.Equal(new List<int> { 3, 1, 2 }, RoundTrip(new List<int> { 3, 1, 2 }));
		Dictionary<string, List<float>> nested = RoundTrip(new Dictionary<string, List<float>> { { "x", new List<float> { 1.5f } } });
		Assert.Equal(1.5f, nested["x"][0]);
	}

	[Fact]
	public void MeshTextureAndGameObjectRoundTrip()
	{
		// The index 70000 is above 65535, so the triangles assertion needs index values beyond the
		// 16-bit range to survive. The uv array has one entry against three vertices.
		Mesh mesh = new Mesh { name = "m", vertices = new[] { new Vector3(0f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(0f, 1f, 0f) }, uv = new[] { new Vector2(0f, 1f) }, triangles = new[] { 0, 1, 2, 70000 } };
		Mesh meshBack = RoundTrip(mesh);
		Assert.Equal("m", meshBack.name);
		Assert.Equal(mesh.vertices, meshBack.vertices);
		Assert.Equal(mesh.uv, meshBack.uv);
		Assert.Equal(mesh.triangles, meshBack.triangles);

		Texture2D texture = new Texture2D(4, 2) { name = "t", wrapMode = TextureWrapMode.Clamp };
		texture.LoadImage(new byte[] { 1, 2, 3 });
		Texture2D textureBack = RoundTrip(texture);
		Assert.Equal(new object[] { 4, 2, "t", TextureWrapMode.Clamp }, new object[] { textureBack.width, textureBack.height, textureBack.name, textureBack.wrapMode });
		Assert.Equal(new byte[] { 1, 2, 3 }, textureBack.EncodeToPNG());

		GameObject parent = new GameObject("parent");
		parent.AddComponent<MeshFilter>().sharedMesh = mesh;
		parent.AddComponent<MeshRenderer>().castShadows = false;
		parent.AddComponent<BoxCollider>().size = new Vector3(2f, 3f, 4f);
		parent.layer = 5;
		parent.transform.localPosition = new Vector3(1f, 2f, 3f);
		parent.transform.localRotation = Quaternion.Euler(new Vector3(0f, 90f, 0f));
		// The child is attached after creation, so the single expected child comes only from this
		// parenting.
		new GameObject("child").transform.parent = parent.transform;
		GameObject back = RoundTrip(parent);
		Assert.Equal("parent", back.name);
		Assert.Equal(3, back.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
		Assert.False(back.GetComponent<MeshRenderer>().castShadows);
		Assert.Equal(new Vector3(2f, 3f, 4f), back.GetComponent<BoxCollider>().size);
		Assert.Equal(5, back.layer);
		Assert.Equal(parent.transform.localPosition, back.transform.localPosition);
		Assert.Equal(parent.transform.localRotation, back.transform.localRotation);
		// Assert.Single enumerates the restored transform's direct children and fails unless there
		// is exactly one.
		Assert.Equal("child", Assert.Single(back.transform.Cast<Transform>()).gameObject.name);

		GameObject ground = new GameObject("ground");
		ground.AddComponent<TerrainCollider>();
		// A TerrainCollider on the source is expected to give no Collider of any kind on the
		// restored object.
		Assert.Null(RoundTrip(ground).GetComponent<Collider>());
	}

	[Fact]
	public void ModelsRoundTripBeforeTheirBaseClass()
	{
		UCommand command = RoundTrip(new UCommand { id = 4, label = "l", target = "t", member = "m", parameters = new object[] { 1, "p" }, IsPrevios = true });
		Assert.Equal(new object[] { 4, "l", "t", "m", true }, new object[] { command.id, command.label, command.target, command.member, command.IsPrevios });
		Assert.Equal(new object[] { 1, "p" }, command.parameters);
		Assert.Equal(">=", RoundTrip(new UCompare { condition = ">=", value = 3 }).condition);
		UValue value = RoundTrip(new UValue { changed = true, value = 5, min = 0, max = 10 });
		Assert.Equal(new object[] { true, 5, 0, 10 }, new[] { value.changed, value.value, value.min, value.max });
		Assert.Equal("base", RoundTrip(new UBaseModel { label = "base", value = 1f }).label);
		UMenu menu = RoundTrip(new UMenu { id = 2, parent = 1, label = "m", commandIds = new List<int> { 7 }, commands = new List<UCommand> { command } });
		Assert.Equal(new object[] { 2, 1, "m", 7, "m" }, new object[] { menu.id, menu.parent, menu.label, menu.commandIds[0], menu.commands[0].member });
	}

	[Fact]
	public void DataClassesOfTheScenesRoundTrip()
	{
		// The Transform is set only to assert that it comes back null while the other fields keep
		// their values.
		MyPlayer player = new MyPlayer { Num = 2, Pos = new Vector3(1f, 2f, 3f), healt = 40, Transform = new GameObject("not saved").transform };
		player.items.Add(1, new InventoryItems { num = 9, count = 3, icon = new Texture2D(1, 1) { name = "icon" } });
		MyPlayer playerBack = RoundTrip(player);
		Assert.Equal(new object[] { 2, new Vector3(1f, 2f, 3f), 40, null }, new object[] { playerBack.Num, playerBack.Pos, playerBack.healt, playerBack.Transform });
		Assert.Equal(new object[] { 9, 3, "icon" }, new object[] { playerBack.items[1].num, playerBack.items[1].count, playerBack.items[1].icon.name });

		Dictionary<int, MySpawn> spawns = RoundTrip(new Dictionary<int, MySpawn> { { 0, new MySpawn(1, new Vector3(4f, 5f, 6f)) } });
		Assert.Equal(new Vector3(4f, 5f, 6f), spawns[0].Pos);
		Assert.Equal("Zoe", RoundTrip(new ScoreLine { Name = "Zoe", Value = 5 }).Name);
		TerrainCell cell = RoundTrip(new TerrainCell { heightAtCell = 2f, position = new Vector2(1f, 1f), isAdded = true });
		Assert.True(cell.isAdded && cell.heightAtCell == 2f);
		Assert.Equal(1.5f, RoundTrip(new RiverNodeObject { width = 1.5f }).width);
		// A freshly constructed MyObject must come back with str equal to "Local String".
		Assert.Equal("Local String", RoundTrip(new MyObject()).str);
	}

	[Fact]
	public void CompressedAndStringFormsDecode()
	{
		List<UCommand> commands = new List<UCommand> { new UCommand { member = "ShowMessage", parameters = new object[] { "x" } } };
		// Decode is fed the compressed bytes directly, with no separate decompress call. The test
		// expects that first byte to be 30.
		byte[] compressed = _serializer.Compress(_serializer.Encode(commands));
		Assert.Equal(30, compressed[0]);
		Assert.Equal("ShowMessage", ((List<UCommand>)_serializer.Decode(compressed))[0].member);

		string text = _serializer.EncodeToString(new Vector3(1f, 2f, 3f));
		Assert.Equal(new Vector3(1f, 2f, 3f), _serializer.DecodeFromString(text));
		// Stripping every '-' from the encoded text must still decode through the two-argument
		// overload.
		Assert.Equal("hi", _serializer.DecodeFromString(_serializer.EncodeToString("hi").Replace("-", ""), ""));
	}

	[Fact]
	public void UnknownCodeNoBytesOrAClassOutsideTheGameDecodeToNull()
	{
		// This test uses its own Serializer with debug enabled, separate from the shared field.
		Serializer serializer = new Serializer { debug = true };
		// The leading byte 99 is expected to be unrecognised and to yield null.
		Assert.Null(serializer.Decode(new byte[] { 99, 1, 2 }));
		Assert.Null(serializer.Decode(new byte[0]));
		byte[] name = System.Text.Encoding.UTF8.GetBytes("System.Text.StringBuilder");
		// The record is the byte 31, then the UTF-8 name's length as four BitConverter bytes, then
		// the name, then four zero bytes. Naming a type outside the game's classes must decode to
		// null.
		byte[] record = new byte[] { 31 }.Concat(System.BitConverter.GetBytes(name.Length)).Concat(name).Concat(System.BitConverter.GetBytes(0)).ToArray();
		Assert.Null(serializer.Decode(record));
	}
}
