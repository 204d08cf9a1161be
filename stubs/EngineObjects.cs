// Stand-in for the Unity engine's objects, components, transform hierarchy, time, input and log.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		private string objectName;
		internal bool destroyed;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		/// <summary>
		/// As in the engine, a destroyed object compares equal to null.
		/// </summary>
		public static bool operator ==(Object x, Object y)
		{
			var xIsNull = ReferenceEquals(x, null) || x.destroyed;
			var yIsNull = ReferenceEquals(y, null) || y.destroyed;
			return xIsNull || yIsNull ? xIsNull && yIsNull : ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		/// <summary>
		/// Compares references only, so a destroyed object does not Equal null here; Unity's Equals
		/// treats it as null, as == does.
		/// </summary>
		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Destroys at once, sending OnDisable and OnDestroy during the call; Unity defers Destroy
		/// to the end of the frame.
		/// </summary>
		public static void Destroy(Object target)
		{
			if (target == null)
			{
				return;
			}
			var gameObject = target as GameObject;
			var component = target as Component;
			if (gameObject != null)
			{
				foreach (var child in gameObject.transform.children.ToArray())
				{
					Destroy(child.gameObject);
				}
				foreach (var attached in gameObject.components.ToArray())
				{
					Destroy(attached);
				}
			}
			else if (component != null)
			{
				var behaviour = component as Behaviour;
				if (behaviour != null && behaviour.isActiveAndEnabled)
				{
					EngineMessages.Send(behaviour, "OnDisable");
				}
				EngineMessages.Send(component, "OnDestroy");
				component.gameObject.components.Remove(component);
				Component.live.Remove(component);
			}
			target.destroyed = true;
		}

		/// <summary>
		/// Searches only live components, so asking for GameObject finds nothing here, unlike
		/// Unity.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (var component in Component.live)
			{
				var candidate = component as T;
				if (candidate != null && component.gameObject.activeInHierarchy)
				{
					found.Add(candidate);
				}
			}
			return found.ToArray();
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
		}

		public Transform transform { get; private set; }
		public int layer { get; set; }

		/// <summary>
		/// Nothing in the stand-in's scenes is ever deactivated.
		/// </summary>
		public bool activeInHierarchy { get { return !destroyed; } }

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>
		/// Attaches a new component; a ParticleSystem brings its renderer, and Awake runs at once.
		/// </summary>
		public Component AddComponent(Type componentType)
		{
			var component = (Component)Activator.CreateInstance(componentType);
			component.gameObject = this;
			components.Add(component);
			Component.live.Add(component);
			if (component is ParticleSystem)
			{
				AddComponent<ParticleSystemRenderer>();
			}
			// No OnEnable follows Awake here; Unity sends it next to an enabled behaviour on an
			// active object.
			EngineMessages.Send(component, "Awake");
			return component;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (var component in components)
			{
				var match = component as T;
				if (match != null)
				{
					return match;
				}
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal static readonly List<Component> live = new List<Component>();

		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}

		/// <summary>
		/// includeInactive is ignored; Unity skips inactive objects when it is false.
		/// </summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
		{
			var found = new List<T>();
			collect(transform, found);
			return found.ToArray();
		}

		private static void collect<T>(Transform node, List<T> found) where T : class
		{
			foreach (var component in node.gameObject.components)
			{
				var match = component as T;
				if (match != null)
				{
					found.Add(match);
				}
			}
			foreach (var child in node.children)
			{
				collect(child, found);
			}
		}
	}

	public class Behaviour : Component
	{
		private bool isEnabled = true;

		/// <summary>
		/// Switching a behaviour off sends it OnDisable, as the engine does.
		/// </summary>
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				var wasActive = isActiveAndEnabled;
				isEnabled = value;
				// Re-enabling sends no OnEnable here, unlike Unity.
				if (wasActive && !value)
				{
					EngineMessages.Send(this, "OnDisable");
				}
			}
		}

		public bool isActiveAndEnabled { get { return isEnabled && !destroyed && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();

		public Transform parent { get; private set; }
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;

		public Vector3 position
		{
			get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
			set { localPosition = parent == null ? value : parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			var worldPosition = position;
			var worldRotation = rotation;
			if (parent != null)
			{
				parent.children.Remove(this);
			}
			parent = newParent;
			if (parent != null)
			{
				parent.children.Add(this);
			}
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
			}
		}

		/// <summary>
		/// No scale is kept, so this is position plus rotated point; Unity's also applies scale.
		/// </summary>
		public Vector3 TransformPoint(Vector3 point)
		{
			return position + rotation * point;
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			return Quaternion.Inverse(rotation) * (point - position);
		}
	}

	/// <summary>
	/// Sends the engine's messages (Awake, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy)
	/// by name, public or private, as the engine does.
	/// </summary>
	internal static class EngineMessages
	{
		private static readonly Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

		public static void Send(Component target, string message)
		{
			var method = find(target.GetType(), message);
			if (method != null)
			{
				method.Invoke(target, null);
			}
		}

		private static MethodInfo find(Type type, string message)
		{
			var key = type.AssemblyQualifiedName + ":" + message;
			MethodInfo method;
			if (cache.TryGetValue(key, out method))
			{
				return method;
			}
			for (var candidate = type; candidate != null && method == null; candidate = candidate.BaseType)
			{
				method = candidate.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			}
			cache[key] = method;
			return method;
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; } = 0.02f;
		public static float fixedDeltaTime { get; internal set; } = 0.02f;
		public static int frameCount { get; internal set; }
	}

	public static class Input
	{
		private static readonly bool[] held = new bool[3];
		private static readonly int[] pressedFrame = new int[3];

		/// <summary>
		/// Settable here; in Unity it is read-only and follows the mouse.
		/// </summary>
		public static Vector3 mousePosition { get; set; }

		/// <summary>
		/// Presses or releases a mouse button; a press counts as "down" in the next frame only.
		/// </summary>
		public static void SetMouseButton(int button, bool down)
		{
			if (down && !held[button])
			{
				pressedFrame[button] = Time.frameCount + 1;
			}
			held[button] = down;
		}

		public static bool GetMouseButton(int button)
		{
			return held[button];
		}

		public static bool GetMouseButtonDown(int button)
		{
			return held[button] && pressedFrame[button] == Time.frameCount;
		}

		internal static void Reset()
		{
			Array.Clear(held, 0, held.Length);
			Array.Clear(pressedFrame, 0, pressedFrame.Length);
			mousePosition = Vector3.zero;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	public static class QualitySettings
	{
		public static int antiAliasing { get; set; }

		public static int GetQualityLevel()
		{
			// Always 0 here; Unity returns the current quality level.
			return 0;
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }
		public bool pointerOverUI;

		/// <summary>
		/// Returns a flag set by hand; Unity checks the UI under the pointer.
		/// </summary>
		public bool IsPointerOverGameObject()
		{
			return pointerOverUI;
		}
	}
}
