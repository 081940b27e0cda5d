// Stand-in for the Unity engine: the object and transform model that the plug-in, the start and
// the tests use (vectors, rotations, game objects, components, the transform hierarchy). It has no
// scene, frame loop or rendering; Destroy acts at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		internal static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F3}, {1:F3}, {2:F3})", x, y, z);
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		/// <summary>Degrees, applied Z first, then X, then Y.</summary>
		public static Quaternion Euler(Vector3 euler) => Axis(0, 1, 0, euler.y) * Axis(1, 0, 0, euler.x) * Axis(0, 0, 1, euler.z);

		static Quaternion Axis(float x, float y, float z, float degrees)
		{
			float half = degrees * MathF.PI / 360f, s = MathF.Sin(half);
			return new Quaternion(x * s, y * s, z * s, MathF.Cos(half));
		}

		public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
			a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			var r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
			return new Vector3(r.x, r.y, r.z);
		}
	}

#pragma warning disable CS0660, CS0661
	public class Object
	{
		internal bool destroyed;
		public virtual string name { get; set; }

		/// <summary>A destroyed object is false, and equal to null.</summary>
		public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
		public static bool operator ==(Object a, Object b) => a ? (object)a == b : !b;
		public static bool operator !=(Object a, Object b) => !(a == b);

		internal void Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

		/// <summary>A game object goes at once with its children, leaving its parent; each component's OnDestroy is called.</summary>
		public static void Destroy(Object obj)
		{
			// A Component passed in here throws InvalidCastException in this stub, while Unity
			// destroys just that component.
			var gameObject = (GameObject)obj;
			gameObject.transform.SetParent(null, false);
			gameObject.Kill();
		}

		/// <summary>A deep copy of the hierarchy and its components, put under parent.</summary>
		public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
		{
			var copy = Copy(original);
			copy.name += "(Clone)";
			if (instantiateInWorldSpace)
			{
				var from = original.transform;
				copy.transform.localPosition = from.position;
				copy.transform.localRotation = from.rotation;
				copy.transform.localScale = from.lossyScale;
			}
			copy.transform.SetParent(parent, instantiateInWorldSpace);
			return copy;
		}

		static GameObject Copy(GameObject original)
		{
			var copy = new GameObject(original.name);
			var from = original.transform;
			copy.transform.localPosition = from.localPosition;
			copy.transform.localRotation = from.localRotation;
			copy.transform.localScale = from.localScale;
			foreach (var component in original.components.Where(c => !(c is Transform)))
			{
				// MemberwiseClone shares every reference field, such as nested item data, between
				// the original and the copy, and no Awake runs. Unity's Instantiate copies
				// serialized fields and calls Awake on the new object.
				var clone = (Component)component.MemberwiseClone();
				clone.gameObject = copy;
				copy.components.Add(clone);
			}
			foreach (Transform child in from)
				Copy(child.gameObject).transform.SetParent(copy.transform, false);
			return copy;
		}
	}
#pragma warning restore CS0660, CS0661

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
		}

		/// <summary>Adds the component and calls its Awake, as the engine does.</summary>
		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			components.Add(component);
			component.Call("Awake");
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		/// <summary>This object's components first, then its children's, depth first.</summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive) =>
			components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

		internal void Kill()
		{
			foreach (Transform child in transform)
				child.gameObject.Kill();
			destroyed = true;
			foreach (var component in components)
			{
				component.destroyed = true;
				component.Call("OnDestroy");
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class MonoBehaviour : Component { }
	public class MeshRenderer : Component { }
	public class ParticleSystem : Component { }

	public class Transform : Component, IEnumerable
	{
		Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero, localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;

		/// <summary>
		/// The property can only be set in this stub; Unity also lets it be read back as Euler
		/// angles.
		/// </summary>
		public Vector3 localEulerAngles { set => localRotation = Quaternion.Euler(value); }
		public Transform parent { get => _parent; set => SetParent(value, true); }
		public Quaternion rotation => _parent ? _parent.rotation * localRotation : localRotation;
		public Vector3 lossyScale => _parent ? Vector3.Scale(_parent.lossyScale, localScale) : localScale;
		public Vector3 position => _parent ? _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition) : localPosition;

		/// <summary>With worldPositionStays, the local values change so that the world pose is kept.</summary>
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			Vector3 worldPosition = position, worldScale = lossyScale;
			var worldRotation = rotation;
			_parent?.children.Remove(this);
			_parent = parent;
			parent?.children.Add(this);
			if (worldPositionStays && parent)
			{
				var inverse = Quaternion.Inverse(parent.rotation);
				localRotation = inverse * worldRotation;
				localPosition = Vector3.Divide(inverse * (worldPosition - parent.position), parent.lossyScale);
				localScale = Vector3.Divide(worldScale, parent.lossyScale);
			}
			else if (worldPositionStays)
			{
				localPosition = worldPosition;
				localRotation = worldRotation;
				localScale = worldScale;
			}
		}

		/// <summary>Runs over a copy, so children may be destroyed or moved meanwhile.</summary>
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
	}
}
