// Stand-in for the Unity engine's renderers, materials, camera, particles, sound and physics.
// Nothing is drawn or heard: each keeps the state the plug-in sets, and physics really moves bodies.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static readonly string[] additiveParticleShaders = { "Legacy Shaders/Particles/Additive", "Particles/Additive" };

		/// <summary>
		/// Any other name gives null; Unity finds any shader in the build.
		/// </summary>
		public static Shader Find(string name)
		{
			return Array.IndexOf(additiveParticleShaders, name) >= 0 ? new Shader { name = name } : null;
		}
	}

	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
		public static Texture2D whiteTexture { get; } = new Texture2D { name = "UnityWhite" };
	}

	public class Material : Object
	{
		private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Material(Shader shader)
		{
			this.shader = shader;
			colors["_TintColor"] = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		}

		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }

		/// <summary>
		/// True only for _TintColor and names already passed to SetColor; Unity asks the shader.
		/// </summary>
		public bool HasProperty(string propertyName)
		{
			return colors.ContainsKey(propertyName);
		}

		public void SetColor(string propertyName, Color color)
		{
			colors[propertyName] = color;
		}
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public Material sharedMaterial { get; set; }

		/// <summary>
		/// Returns the shared material; Unity's material getter gives this renderer its own copy.
		/// </summary>
		public Material material
		{
			get { return sharedMaterial; }
			set { sharedMaterial = value; }
		}

		/// <summary>
		/// The box the renderer draws, in its own transform's space.
		/// </summary>
		public Bounds localBounds { get; set; }

		/// <summary>
		/// The world-space box around the eight corners of localBounds.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				var world = new Bounds(transform.TransformPoint(localBounds.center), Vector3.zero);
				for (var corner = 0; corner < 8; corner++)
				{
					var sign = new Vector3((corner & 1) == 0 ? -1f : 1f, (corner & 2) == 0 ? -1f : 1f, (corner & 4) == 0 ? -1f : 1f);
					var e = localBounds.extents;
					world.Encapsulate(transform.TransformPoint(localBounds.center + new Vector3(e.x * sign.x, e.y * sign.y, e.z * sign.z)));
				}
				return world;
			}
		}
	}

	public enum LineAlignment
	{
		View,
		TransformZ
	}

	public enum LineTextureMode
	{
		Stretch,
		Tile
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] positions = new Vector3[0];

		public bool useWorldSpace { get; set; }
		public LineAlignment alignment { get; set; }
		public LineTextureMode textureMode { get; set; }
		public int numCapVertices { get; set; }
		public int numCornerVertices { get; set; }
		public Color startColor { get; set; }
		public Color endColor { get; set; }
		public float startWidth { get; set; }
		public float endWidth { get; set; }

		public int positionCount
		{
			get { return positions.Length; }
			set { Array.Resize(ref positions, value); }
		}

		public void SetPosition(int index, Vector3 position)
		{
			positions[index] = position;
		}

		public void SetPositions(Vector3[] newPositions)
		{
			Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));
		}

		public Vector3 GetPosition(int index)
		{
			return positions[index];
		}
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public int pixelWidth = 1920;
		public int pixelHeight = 1080;

		/// <summary>
		/// Casts from the camera through a screen point, with a vertical field of view.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 screenPoint)
		{
			var halfHeight = (float)Math.Tan(fieldOfView * Mathf.PI / 360f);
			var halfWidth = halfHeight * pixelWidth / pixelHeight;
			var local = new Vector3(
				(screenPoint.x / pixelWidth * 2f - 1f) * halfWidth,
				(screenPoint.y / pixelHeight * 2f - 1f) * halfHeight,
				1f);
			// The ray starts at the camera; Unity starts it on the near clip plane.
			return new Ray(transform.position, transform.rotation * local);
		}
	}

	public enum ParticleSystemRenderMode
	{
		Billboard,
		Stretch
	}

	public enum ParticleSystemSortMode
	{
		None,
		YoungestInFront
	}

	public enum ParticleSystemSimulationSpace
	{
		Local,
		World
	}

	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear,
		StopEmitting
	}

	public class ParticleSystemRenderer : Renderer
	{
		public ParticleSystemRenderMode renderMode { get; set; }
		public ParticleSystemSortMode sortMode { get; set; }
	}

	public class ParticleSystem : Component
	{
		private bool playOnAwake = true;
		private bool loop = true;
		private ParticleSystemSimulationSpace simulationSpace;
		private float startSpeed = 5f;
		private int maxParticles = 1000;
		private bool emissionEnabled = true;
		private bool shapeEnabled = true;

		/// <summary>
		/// The particles that Emit added and that the system still holds.
		/// </summary>
		public readonly List<EmitParams> particles = new List<EmitParams>();

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }

		/// <summary>
		/// The plug-in emits every particle itself, so playing adds none here.
		/// </summary>
		public void Play(bool withChildren)
		{
		}

		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
			{
				particles.Clear();
			}
		}

		/// <summary>
		/// Particles never move or expire: each stays listed until a clearing Stop; Unity removes
		/// them when their lifetime ends.
		/// </summary>
		public void Emit(EmitParams emitParams, int count)
		{
			for (var index = 0; index < count && particles.Count < maxParticles; index++)
			{
				particles.Add(emitParams);
			}
		}

		public struct EmitParams
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float startLifetime { get; set; }
			public float startSize { get; set; }
			public Color startColor { get; set; }
		}

		public struct MainModule
		{
			private readonly ParticleSystem system;

			internal MainModule(ParticleSystem system)
			{
				this.system = system;
			}

			public bool playOnAwake { get { return system.playOnAwake; } set { system.playOnAwake = value; } }
			public bool loop { get { return system.loop; } set { system.loop = value; } }
			public ParticleSystemSimulationSpace simulationSpace { get { return system.simulationSpace; } set { system.simulationSpace = value; } }
			public float startSpeed { get { return system.startSpeed; } set { system.startSpeed = value; } }
			public int maxParticles { get { return system.maxParticles; } set { system.maxParticles = value; } }
		}

		public struct EmissionModule
		{
			private readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system)
			{
				this.system = system;
			}

			public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
		}

		public struct ShapeModule
		{
			private readonly ParticleSystem system;

			internal ShapeModule(ParticleSystem system)
			{
				this.system = system;
			}

			public bool enabled { get { return system.shapeEnabled; } set { system.shapeEnabled = value; } }
		}
	}

	public class AudioClip : Object
	{
	}

	public enum AudioRolloffMode
	{
		Logarithmic,
		Linear
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float dopplerLevel { get; set; } = 1f;
		public float spatialBlend { get; set; }
		public AudioRolloffMode rolloffMode { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float pitch { get; set; } = 1f;
		public float volume { get; set; } = 1f;
		public bool isPlaying { get; private set; }

		/// <summary>
		/// isPlaying stays true until Stop, even for a non-looping clip; Unity clears it when the
		/// clip ends.
		/// </summary>
		public void Play()
		{
			isPlaying = clip != null;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	public enum ForceMode
	{
		Force,
		Acceleration,
		Impulse,
		VelocityChange
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8
	}

	public class Rigidbody : Component
	{
		private Vector3 pendingAcceleration;
		private bool sleeping;
		internal float groundHeight = float.NaN;

		public Vector3 velocity { get; set; }
		public float mass { get; set; } = 1f;
		public bool isKinematic { get; set; }
		/// <summary>
		/// Stored but never applied by Step; Unity holds the frozen axes still.
		/// </summary>
		public RigidbodyConstraints constraints { get; set; }
		/// <summary>
		/// Always the transform's position; Unity computes it from the colliders.
		/// </summary>
		public Vector3 worldCenterOfMass { get { return transform.position; } }

		/// <summary>
		/// Collects the force until the next physics step: a Force is divided by the mass, an
		/// Acceleration is taken as it is.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode)
		{
			// Impulse and VelocityChange are taken as accelerations over the step; Unity changes
			// the velocity by them at once (Impulse divided by mass).
			pendingAcceleration += mode == ForceMode.Force ? force / mass : force;
		}

		public void WakeUp()
		{
			sleeping = false;
		}

		public bool IsSleeping()
		{
			return sleeping;
		}

		/// <summary>
		/// Applies the collected acceleration over the step, then moves the body by its velocity.
		/// </summary>
		internal void Step(float deltaTime)
		{
			if (!isKinematic)
			{
				velocity += pendingAcceleration * deltaTime;
				transform.position += velocity * deltaTime;
			}
			sleeping = pendingAcceleration == Vector3.zero && velocity.sqrMagnitude < 1e-6f;
			pendingAcceleration = Vector3.zero;
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		/// <summary>
		/// Never hits here; Unity casts against each collider's own shape.
		/// </summary>
		public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

		/// <summary>
		/// Slab test of the ray against the box in the collider's own space.
		/// </summary>
		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			var origin = transform.InverseTransformPoint(ray.origin) - center;
			var direction = Quaternion.Inverse(transform.rotation) * ray.direction;
			float[] o = { origin.x, origin.y, origin.z };
			float[] d = { direction.x, direction.y, direction.z };
			float[] half = { size.x * 0.5f, size.y * 0.5f, size.z * 0.5f };
			var near = 0f;
			var far = maxDistance;
			for (var axis = 0; axis < 3; axis++)
			{
				if (Math.Abs(d[axis]) < 1e-8f)
				{
					if (Math.Abs(o[axis]) > half[axis])
					{
						return false;
					}
					continue;
				}
				var t1 = (-half[axis] - o[axis]) / d[axis];
				var t2 = (half[axis] - o[axis]) / d[axis];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
				if (near > far)
				{
					return false;
				}
			}
			// A ray starting inside the box hits at distance 0 here; Unity does not report a
			// collider the ray starts inside.
			hitInfo.distance = near;
			hitInfo.point = ray.origin + ray.direction * near;
			return true;
		}
	}
}
