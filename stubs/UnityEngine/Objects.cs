// Stand-in for the Unity engine (not Unity itself): scene objects and assets that hold what the
// project's code and its serializer set and read. No rendering and no physics engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		public string name = "";

		/// <summary>
		/// Unlike Unity, which clones the whole hierarchy, this stub copies only the root's
		/// non-Transform components, each by a shallow memberwise copy, leaves out the children,
		/// and sets position and rotation as local values.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = original is Component ? ((Component)original).gameObject : (GameObject)original;
			GameObject copy = new GameObject(source.name + "(Clone)");
			foreach (Component c in source.Components.Where(c => !(c is Transform)))
				copy.Attach(c.Copy());
			copy.transform.localPosition = position;
			copy.transform.localRotation = rotation;
			copy.transform.localScale = source.transform.localScale;
			return original is Component ? (Object)copy.transform : copy;
		}

		public static void Destroy(Object obj)
		{
			// Unity destroys only a passed component and waits until the frame ends, while this
			// stub removes the whole game object and its children at once.
			GameObject go = obj is Component ? ((Component)obj).gameObject : obj as GameObject;
			if (go == null) return;
			foreach (Transform child in go.transform.Cast<Transform>().ToList()) Destroy(child.gameObject);
			Engine.Scene.Remove(go);
			Engine.Persistent.Remove(go);
		}

		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject;
			if (Engine.Scene.Remove(go)) Engine.Persistent.Add(go);
		}

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class ExecuteInEditMode : Attribute { }

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public enum TextureWrapMode { Repeat, Clamp }

	public class GameObject : Object
	{
		internal readonly List<Component> Components = new List<Component>();
		public int layer;
		public Transform transform { get; private set; }

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.Scene.Add(this);
		}

		public GameObject() : this("New Game Object") { }

		internal Component Attach(Component c)
		{
			c.gameObject = this;
			Components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type) { return Attach((Component)Activator.CreateInstance(type)); }

		public Component AddComponent(string className)
		{
			return AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).First(t => t != null));
		}

		public T GetComponent<T>() where T : class { return Components.OfType<T>().FirstOrDefault(); }

		public Collider collider { get { return GetComponent<Collider>(); } }
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		internal Component Copy() { return (Component)MemberwiseClone(); }
	}

	public class Transform : Component, IEnumerable
	{
		private readonly List<Transform> _children = new List<Transform>();
		private Transform _parent;
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1f, 1f, 1f);

		public Transform parent
		{
			get { return _parent; }
			set
			{
				// Unity's parent setter keeps the world position, while this one leaves the local
				// values as they are.
				if (_parent != null) _parent._children.Remove(this);
				_parent = value;
				if (value != null) value._children.Add(this);
			}
		}

		public Vector3 position
		{
			// Unlike Unity, parent rotation and scale are ignored here, and the setter writes the
			// local position even under a parent.
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = value; }
		}

		public Quaternion rotation
		{
			get { return localRotation; }
			set { localRotation = value; }
		}

		/// <summary>Turns by Euler angles in degrees, around the object's own axes.</summary>
		public void Rotate(Vector3 eulerAngles) { localRotation = localRotation * Quaternion.Euler(eulerAngles); }

		public IEnumerator GetEnumerator() { return _children.ToList().GetEnumerator(); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		public object StartCoroutine(IEnumerator routine)
		{
			Engine.StartCoroutine(routine);
			return routine;
		}
	}

	public class Camera : Behaviour
	{
		/// <summary>The first camera of the scene.</summary>
		public static Camera main { get { return Engine.Scene.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null); } }

		/// <summary>A top-down view: ten pixels a world unit around the camera, looking down.</summary>
		public Ray ScreenPointToRay(Vector3 point)
		{
			Vector3 p = transform.position;
			return new Ray(new Vector3(p.x + (point.x - Screen.width * 0.5f) / 10f, p.y, p.z + (point.y - Screen.height * 0.5f) / 10f), Vector3.down);
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public void RecalculateBounds() { }
		public void RecalculateNormals() { }
		public void Optimize() { }
	}

	public class Texture : Object
	{
		public int width, height;
		public TextureWrapMode wrapMode;
	}

	/// <summary>Keeps the image file bytes it is given; it decodes and draws nothing.</summary>
	public class Texture2D : Texture
	{
		private byte[] _image = new byte[0];
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public bool LoadImage(byte[] data) { _image = data; return true; }
		public byte[] EncodeToPNG() { return _image; }
	}

	public class Material : Object
	{
		public Texture mainTexture;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		/// <summary>
		/// Unity's mesh getter hands out an instance copy, while this stub returns the shared mesh
		/// itself.
		/// </summary>
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Renderer : Component
	{
		public bool enabled = true, castShadows = true, receiveShadows = true;
		public Material[] sharedMaterials = new Material[0];

		public Material material
		{
			get
			{
				if (sharedMaterials.Length == 0) sharedMaterials = new[] { new Material { name = "Default-Material" } };
				return sharedMaterials[0];
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class Collider : Component
	{
		public bool isTrigger;
	}

	public class BoxCollider : Collider { public Vector3 center, size = new Vector3(1f, 1f, 1f); }

	public class SphereCollider : Collider { public Vector3 center; public float radius = 0.5f; }

	public class CapsuleCollider : Collider { public Vector3 center; public float radius = 0.5f, height = 2f; public int direction = 1; }

	public class MeshCollider : Collider { public bool smoothSphereCollisions, convex; public Mesh sharedMesh; }

	/// <summary>The ground plane at the object's height, from its position along x and z by its scale.</summary>
	public class TerrainCollider : Collider { }

	public class Projector : Behaviour
	{
		public float nearClipPlane = 0.1f, farClipPlane = 100f, fieldOfView = 60f, aspectRatio = 1f, orthographicSize = 10f;
		public bool orthographic;
		public int ignoreLayers;
		public Material material;
	}

	public class GUISkin : Object { }
}
