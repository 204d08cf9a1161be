// Stand-in for the game (KSP): its events, scene state, messages, settings and the EVA construction
// screens, plus the stand-in's own host that starts add-ons, builds a scene and runs frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

public class EventVoid
{
	private readonly List<Action> handlers = new List<Action>();

	public void Add(Action handler) { handlers.Add(handler); }
	public void Remove(Action handler) { handlers.Remove(handler); }

	public void Fire()
	{
		foreach (var handler in handlers.ToArray())
		{
			handler();
		}
	}
}

public class EventData<T>
{
	private readonly List<Action<T>> handlers = new List<Action<T>>();

	public void Add(Action<T> handler) { handlers.Add(handler); }
	public void Remove(Action<T> handler) { handlers.Remove(handler); }

	public void Fire(T data)
	{
		foreach (var handler in handlers.ToArray())
		{
			handler(data);
		}
	}
}

public enum GameScenes
{
	LOADING,
	MAINMENU,
	SPACECENTER,
	EDITOR,
	FLIGHT,
	TRACKSTATION
}

public static class GameEvents
{
	public static readonly EventVoid onGamePause = new EventVoid();
	public static readonly EventVoid onGameUnpause = new EventVoid();
	public static readonly EventData<FromToAction<Part, Part>> onCrewBoardVessel = new EventData<FromToAction<Part, Part>>();
	public static readonly EventData<GameScenes> onGameSceneLoadRequested = new EventData<GameScenes>();
	public static readonly EventVoid OnGameSettingsApplied = new EventVoid();
	public static readonly EventData<bool> OnEVAConstructionMode = new EventData<bool>();
	public static readonly EventVoid OnCombinedConstructionWeightLimitChanged = new EventVoid();

	public struct FromToAction<A, B>
	{
		public A from;
		public B to;

		public FromToAction(A from, B to)
		{
			this.from = from;
			this.to = to;
		}
	}
}

public enum ScreenMessageStyle
{
	UPPER_LEFT,
	UPPER_CENTER,
	UPPER_RIGHT,
	LOWER_CENTER
}

public static class ScreenMessages
{
	public static readonly List<KSP.UI.Screens.ScreenMessage> posted = new List<KSP.UI.Screens.ScreenMessage>();

	public static KSP.UI.Screens.ScreenMessage PostScreenMessage(string message, float duration, ScreenMessageStyle style)
	{
		var screenMessage = new KSP.UI.Screens.ScreenMessage { message = message, duration = duration, style = style };
		posted.Add(screenMessage);
		return screenMessage;
	}
}

public static class MonoUtilities
{
	/// <summary>
	/// The stand-in draws no part action window, so there is nothing to refresh.
	/// </summary>
	public static void RefreshContextWindows(Part part)
	{
	}
}

public static class HighLogic
{
	public static GameScenes LoadedScene = GameScenes.FLIGHT;

	public static bool LoadedSceneIsFlight { get { return LoadedScene == GameScenes.FLIGHT; } }
}

public static class FlightGlobals
{
	public static Vessel ActiveVessel;
	public static readonly List<Vessel> VesselsLoaded = new List<Vessel>();
}

public class FlightCamera : MonoBehaviour
{
	public static FlightCamera fetch;
	public Camera mainCamera;
}

public static class Planetarium
{
	internal static double universalTime;

	public static double GetUniversalTime()
	{
		return universalTime;
	}
}

public static class TimeWarp
{
	public static float fixedDeltaTime { get; internal set; } = 0.02f;
}

public static class MapView
{
	public static bool MapIsEnabled;
}

public static class Mouse
{
	public static Part HoveredPart;
}

[Flags]
public enum ControlTypes : ulong
{
	None = 0,
	UI_MAIN = 1,
	UI_DIALOGS = 2,
	EVA_INPUT = 4
}

public static class InputLockManager
{
	public static ControlTypes lockMask;

	public static bool IsUnlocked(ControlTypes controlTypes)
	{
		return (lockMask & controlTypes) == 0;
	}
}

public static class GameSettings
{
	public static bool HIGHLIGHT_FX = true;
	public static bool INFLIGHT_HIGHLIGHT = true;
	public static int ANTI_ALIASING;
	public static float SHIP_VOLUME = 1f;
}

public static class AudioFX
{
	public enum AudioChannel
	{
		Ship
	}

	public static void SetSourceVolume(AudioSource source, float volume, AudioChannel channel)
	{
		source.volume = volume * GameSettings.SHIP_VOLUME;
	}
}

public class EVAConstructionModeController
{
	public static EVAConstructionModeController Instance;
	public bool IsOpen;
	public PanelMode panelMode;

	public enum PanelMode
	{
		Construction,
		Cargo
	}
}

[AttributeUsage(AttributeTargets.Class)]
public class KSPAddon : Attribute
{
	public KSPAddon(Startup startup, bool once)
	{
		this.startup = startup;
		this.once = once;
	}

	public Startup startup;
	public bool once;

	public enum Startup
	{
		Instantly = -2,
		EveryScene = -1,
		MainMenu = 2,
		SpaceCentre = 5,
		Flight = 7
	}
}

/// <summary>
/// Starts the KSPAddon classes of the plug-ins, each on a new GameObject, as the game does at each
/// startup point; one marked once starts only the first time.
/// </summary>
public static class AddonLoader
{
	private static readonly HashSet<Type> startedOnce = new HashSet<Type>();

	public static void StartAddons(KSPAddon.Startup startup)
	{
		loadPlugins();
		foreach (var type in gameTypes())
		{
			var addon = type.GetCustomAttribute<KSPAddon>();
			if (addon == null || (addon.startup != startup && addon.startup != KSPAddon.Startup.EveryScene) ||
				(addon.once && !startedOnce.Add(type)))
			{
				continue;
			}
			new GameObject(type.Name).AddComponent(type);
		}
	}

	/// <summary>
	/// The game loads every plug-in before it starts add-ons; here the plug-ins are the assemblies
	/// beside the program.
	/// </summary>
	private static void loadPlugins()
	{
		foreach (var path in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
		{
			try
			{
				Assembly.Load(AssemblyName.GetAssemblyName(path));
			}
			catch (BadImageFormatException)
			{
			}
			catch (FileLoadException)
			{
			}
		}
	}

	/// <summary>
	/// The types of the game (this stand-in) and of the loaded assemblies built against it.
	/// </summary>
	internal static IEnumerable<Type> gameTypes()
	{
		var gameAssembly = typeof(Part).Assembly;
		foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			if (assembly != gameAssembly && !Array.Exists(assembly.GetReferencedAssemblies(), reference => reference.Name == gameAssembly.GetName().Name))
			{
				continue;
			}
			foreach (var type in assembly.GetTypes())
			{
				yield return type;
			}
		}
	}
}

/// <summary>
/// The stand-in's host: it builds the flight scene that the game would (vessels, parts, the EVA
/// kerbal, the camera) and runs frames. Not part of the game's API.
/// </summary>
public static class StandInHost
{
	public static readonly CelestialBody homeBody = new CelestialBody { position = new Vector3d(0d, -600000d, 0d) };

	/// <summary>
	/// Unloads the scene and starts a new flight scene at time zero with a camera at the origin.
	/// </summary>
	public static void Reset()
	{
		foreach (var component in Component.live.ToArray())
		{
			UnityEngine.Object.Destroy(component.gameObject);
		}
		Time.time = 0f;
		Time.frameCount = 0;
		Planetarium.universalTime = 0d;
		Input.Reset();
		Mouse.HoveredPart = null;
		FlightGlobals.ActiveVessel = null;
		FlightGlobals.VesselsLoaded.Clear();
		ScreenMessages.posted.Clear();
		HighLogic.LoadedScene = GameScenes.FLIGHT;
		MapView.MapIsEnabled = false;
		InputLockManager.lockMask = ControlTypes.None;
		EVAConstructionModeController.Instance = null;
		UnityEngine.EventSystems.EventSystem.current = null;
		var cameraObject = new GameObject("FlightCamera");
		FlightCamera.fetch = cameraObject.AddComponent<FlightCamera>();
		FlightCamera.fetch.mainCamera = cameraObject.AddComponent<Camera>();
	}

	public static Vessel CreateVessel(string name, Vessel.Situations situation)
	{
		var vessel = new GameObject(name).AddComponent<Vessel>();
		vessel.vesselName = name;
		vessel.situation = situation;
		vessel.mainBody = homeBody;
		vessel.graviticAcceleration = situation == Vessel.Situations.ORBITING ? new Vector3d(0d, 0d, 0d) : new Vector3d(0d, -9.81d, 0d);
		FlightGlobals.VesselsLoaded.Add(vessel);
		return vessel;
	}

	/// <summary>
	/// Adds a part with a rigidbody of its mass, and a 1 m box collider and renderer, at a world
	/// position.
	/// </summary>
	public static Part AddPart(Vessel vessel, string name, float mass, Vector3 position)
	{
		var part = new GameObject(name).AddComponent<Part>();
		part.transform.position = position;
		part.partInfo = new AvailablePart { name = name };
		part.mass = mass;
		part.rb = part.gameObject.AddComponent<Rigidbody>();
		part.gameObject.AddComponent<BoxCollider>();
		part.gameObject.AddComponent<Renderer>().localBounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 1f));
		part.vessel = vessel;
		vessel.parts.Add(part);
		return part;
	}

	/// <summary>
	/// An EVA kerbal of that experience level, as its own active vessel, with the KerbalEVA module,
	/// its rig's hand bones and a backpack.
	/// </summary>
	public static Part CreateKerbal(string name, int experienceLevel, Vector3 position)
	{
		var kerbal = AddPart(CreateVessel(name, Vessel.Situations.LANDED), "kerbalEVA", 0.094f, position);
		kerbal.protoModuleCrew.Add(new ProtoCrewMember { experienceLevel = experienceLevel });
		var eva = (KerbalEVA)kerbal.AddModule("KerbalEVA");
		eva.BackpackTransform = addBone(kerbal.transform, "backpack", new Vector3(0f, 0.4f, -0.2f));
		addBone(addBone(kerbal.transform, "bn_l_wrist01", new Vector3(-0.3f, 0.3f, 0.1f)), "bn_l_mid_a01", new Vector3(0f, 0f, 0.05f));
		addBone(addBone(kerbal.transform, "bn_r_wrist01", new Vector3(0.3f, 0.3f, 0.1f)), "bn_r_mid_a01", new Vector3(0f, 0f, 0.05f));
		FlightGlobals.ActiveVessel = kerbal.vessel;
		return kerbal;
	}

	private static Transform addBone(Transform parent, string name, Vector3 localPosition)
	{
		var bone = new GameObject(name).transform;
		bone.SetParent(parent, false);
		bone.localPosition = localPosition;
		return bone;
	}

	/// <summary>
	/// One frame of one fixed step: time advances, FixedUpdate runs on every enabled behaviour,
	/// physics steps, then Update and LateUpdate run.
	/// </summary>
	public static void RunFrame()
	{
		Time.frameCount++;
		Time.time += Time.fixedDeltaTime;
		Time.deltaTime = Time.fixedDeltaTime;
		TimeWarp.fixedDeltaTime = Time.fixedDeltaTime;
		Planetarium.universalTime += Time.fixedDeltaTime;
		send("FixedUpdate");
		stepPhysics(Time.fixedDeltaTime);
		send("Update");
		send("LateUpdate");
	}

	public static void RunFrames(int count)
	{
		for (var frame = 0; frame < count; frame++)
		{
			RunFrame();
		}
	}

	private static void send(string message)
	{
		foreach (var component in Component.live.ToArray())
		{
			var behaviour = component as Behaviour;
			if (behaviour != null && behaviour.isActiveAndEnabled)
			{
				EngineMessages.Send(behaviour, message);
			}
		}
	}

	/// <summary>
	/// Each vessel's gravity pulls on its parts' bodies, every body moves by its velocity, and a
	/// landed vessel's parts never sink below the height at which they stood.
	/// </summary>
	private static void stepPhysics(float deltaTime)
	{
		foreach (var vessel in FlightGlobals.VesselsLoaded)
		{
			var up = -((Vector3)vessel.graviticAcceleration).normalized;
			foreach (var vesselPart in vessel.parts)
			{
				if (vesselPart.rb == null)
				{
					continue;
				}
				vesselPart.rb.mass = vesselPart.mass;
				vesselPart.rb.AddForce((Vector3)vessel.graviticAcceleration, ForceMode.Acceleration);
				if (vessel.LandedOrSplashed && float.IsNaN(vesselPart.rb.groundHeight))
				{
					vesselPart.rb.groundHeight = Vector3.Dot(vesselPart.rb.transform.position, up);
				}
			}
		}
		foreach (var component in Component.live.ToArray())
		{
			var body = component as Rigidbody;
			if (body != null)
			{
				body.Step(deltaTime);
			}
		}
		foreach (var vessel in FlightGlobals.VesselsLoaded)
		{
			var up = -((Vector3)vessel.graviticAcceleration).normalized;
			if (!vessel.LandedOrSplashed || up == Vector3.zero)
			{
				continue;
			}
			foreach (var vesselPart in vessel.parts)
			{
				var body = vesselPart.rb;
				if (body == null)
				{
					continue;
				}
				var sink = body.groundHeight - Vector3.Dot(body.transform.position, up);
				if (sink > 0f)
				{
					body.transform.position += up * sink;
					body.velocity -= up * Mathf.Min(0f, Vector3.Dot(body.velocity, up));
				}
			}
		}
	}
}

namespace KSP.UI.Screens
{
	public class ScreenMessage
	{
		public string message;
		public float duration;
		public ScreenMessageStyle style;
	}
}

namespace Expansions.Missions.Editor
{
	public class EVAConstructionModeEditor
	{
		/// <summary>
		/// The mass that the kerbals at hand can move in construction mode, in kilograms.
		/// </summary>
		public static double BaseWeightLimit = 600d;

		public static double CombinedConstructionWeightLimit
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return BaseWeightLimit; }
		}
	}
}

namespace Highlighting
{
	public class HighlightingSystem : MonoBehaviour
	{
		public static bool FxEnabled;

		public bool IsSupported { get { return true; } }
	}

	public class Highlighter : MonoBehaviour
	{
		public bool highlighted;
	}
}
