// Stand-in for the game (KSP): part modules, parts, vessels and the EVA kerbal, with the members the
// plug-in calls and what the start and the tests need to build them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public class KSPModule : Attribute
{
	public KSPModule(string moduleName)
	{
		this.moduleName = moduleName;
	}

	public string moduleName;
}

[AttributeUsage(AttributeTargets.Field)]
public class KSPField : Attribute
{
	public bool isPersistant;
	public bool guiActive;
	public bool guiActiveEditor;
	public string guiName;
	public string guiUnits;
	public string guiFormat;
	public string groupName;
	public string groupDisplayName;
}

[AttributeUsage(AttributeTargets.Method)]
public class KSPEvent : Attribute
{
	public bool guiActive;
	public bool guiActiveEditor;
	public string guiName;
	public string groupName;
	public string groupDisplayName;
}

[AttributeUsage(AttributeTargets.Field)]
public class UI_FloatRange : Attribute
{
	public float stepIncrement;
	public float minValue;
	public float maxValue;
}

[AttributeUsage(AttributeTargets.Field)]
public class UI_Toggle : Attribute
{
	public string enabledText;
	public string disabledText;
}

[Flags]
public enum StartState
{
	None = 0,
	Editor = 1,
	PreLaunch = 2,
	Landed = 4,
	Docked = 8,
	Flying = 16,
	Splashed = 32,
	SubOrbital = 64,
	Orbital = 128
}

public class BaseField
{
	internal FieldInfo field;

	public string name;
	public bool guiActive;
	public string guiName;
}

public class BaseFieldList
{
	internal readonly List<BaseField> fields = new List<BaseField>();

	public BaseField this[string name]
	{
		get { return fields.Find(field => field.name == name); }
	}
}

public class BaseEvent
{
	public string name;
	public bool active = true;
	public bool guiActive;
	public string guiName;
}

public class BaseEventList
{
	internal readonly List<BaseEvent> events = new List<BaseEvent>();

	public bool Contains(string name)
	{
		return this[name] != null;
	}

	public BaseEvent this[string name]
	{
		get { return events.Find(partEvent => partEvent.name == name); }
	}
}

public class PartModule : MonoBehaviour
{
	public Part part;
	public bool moduleIsEnabled = true;
	public BaseFieldList Fields = new BaseFieldList();
	public BaseEventList Events = new BaseEventList();

	/// <summary>
	/// The fields and events come from the KSPField and KSPEvent attributes, as in the game.
	/// </summary>
	public PartModule()
	{
		foreach (var field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			var attribute = field.GetCustomAttribute<KSPField>();
			if (attribute != null)
			{
				Fields.fields.Add(new BaseField { field = field, name = field.Name, guiActive = attribute.guiActive, guiName = attribute.guiName });
			}
		}
		foreach (var method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
		{
			var attribute = method.GetCustomAttribute<KSPEvent>();
			if (attribute != null)
			{
				Events.events.Add(new BaseEvent { name = method.Name, guiActive = attribute.guiActive, guiName = attribute.guiName });
			}
		}
	}

	public Vessel vessel { get { return part != null ? part.vessel : null; } }

	/// <summary>
	/// Loads a MODULE node: the KSPFields named in it take its values, then OnLoad runs.
	/// </summary>
	public void Load(ConfigNode node)
	{
		foreach (var baseField in Fields.fields)
		{
			var text = node.GetValue(baseField.name);
			if (text == null)
			{
				continue;
			}
			var fieldType = baseField.field.FieldType;
			baseField.field.SetValue(this, fieldType == typeof(string) ? text : Convert.ChangeType(text, fieldType, CultureInfo.InvariantCulture));
		}
		OnLoad(node);
	}

	public virtual void OnLoad(ConfigNode node)
	{
	}

	public virtual void OnStart(StartState state)
	{
	}

	public virtual void OnActive()
	{
	}

	public virtual void OnInactive()
	{
	}

	public virtual string GetModuleDisplayName()
	{
		return GetType().Name;
	}

	public virtual string GetInfo()
	{
		return string.Empty;
	}
}

public class AvailablePart
{
	public string name;
}

public class ProtoCrewMember
{
	public int experienceLevel;
}

public class Part : MonoBehaviour
{
	public Vessel vessel;
	public Rigidbody rb;
	public AvailablePart partInfo;
	public float mass;
	public List<ProtoCrewMember> protoModuleCrew = new List<ProtoCrewMember>();
	public readonly List<PartModule> Modules = new List<PartModule>();
	public HighlightType highlightType = HighlightType.OnMouseOver;
	public Color highlightColor = new Color(0.35f, 1f, 0.35f, 1f);
	public Highlighting.Highlighter highlighter;
	public List<Renderer> HighlightRenderer;

	public enum HighlightType
	{
		Disabled,
		OnMouseOver,
		AlwaysOn
	}

	public bool HighlightActive { get; private set; }

	public void SetHighlightColor(Color color)
	{
		highlightColor = color;
	}

	public void SetHighlightType(HighlightType type)
	{
		highlightType = type;
	}

	/// <summary>
	/// The recursive argument is ignored here, so only this part's flag and highlighter change; in
	/// the game a recursive call also highlights the part's children.
	/// </summary>
	public void SetHighlight(bool active, bool recursive)
	{
		HighlightActive = active;
		if (highlighter != null)
		{
			highlighter.highlighted = active;
		}
	}

	public void RefreshHighlighter()
	{
		if (highlighter == null)
		{
			highlighter = gameObject.AddComponent<Highlighting.Highlighter>();
		}
		HighlightRenderer = new List<Renderer>(GetComponentsInChildren<Renderer>(false));
		highlighter.highlighted = HighlightActive;
	}

	public T FindModuleImplementing<T>() where T : class
	{
		foreach (var module in Modules)
		{
			var match = module as T;
			if (match != null)
			{
				return match;
			}
		}
		return null;
	}

	/// <summary>
	/// Adds the part module of that class name from any loaded assembly, as the game does for a
	/// part config's MODULE.
	/// </summary>
	public PartModule AddModule(string className)
	{
		foreach (var type in AddonLoader.gameTypes())
		{
			if (type.Name == className && typeof(PartModule).IsAssignableFrom(type))
			{
				var module = (PartModule)gameObject.AddComponent(type);
				module.part = this;
				Modules.Add(module);
				return module;
			}
		}
		return null;
	}

	public PartModule AddModule(ConfigNode node)
	{
		var module = AddModule(node.GetValue("name"));
		module.Load(node);
		return module;
	}

	/// <summary>
	/// Activating a part (staging, or KerbalGear on an EVA kerbal) calls OnActive on its modules.
	/// </summary>
	public void force_activate()
	{
		foreach (var module in Modules.ToArray())
		{
			module.OnActive();
		}
	}

	public void deactivate()
	{
		foreach (var module in Modules.ToArray())
		{
			module.OnInactive();
		}
	}
}

public struct Vector3d
{
	public double x;
	public double y;
	public double z;

	public Vector3d(double x, double y, double z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public double magnitude { get { return Math.Sqrt(x * x + y * y + z * z); } }

	public static double Distance(Vector3d a, Vector3d b)
	{
		return new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z).magnitude;
	}

	public static explicit operator Vector3(Vector3d v)
	{
		return new Vector3((float)v.x, (float)v.y, (float)v.z);
	}

	public static implicit operator Vector3d(Vector3 v)
	{
		return new Vector3d(v.x, v.y, v.z);
	}
}

public class CelestialBody
{
	public Vector3d position;
}

public class Vessel : MonoBehaviour
{
	public string vesselName;
	public List<Part> parts = new List<Part>();
	public bool loaded = true;
	public bool packed;
	public State state = State.ACTIVE;
	public Situations situation = Situations.LANDED;
	public Vector3d graviticAcceleration;
	public CelestialBody mainBody;

	public enum State
	{
		INACTIVE,
		ACTIVE,
		DEAD
	}

	[Flags]
	public enum Situations
	{
		LANDED = 1,
		SPLASHED = 2,
		PRELAUNCH = 4,
		FLYING = 8,
		SUB_ORBITAL = 16,
		ORBITING = 32,
		ESCAPING = 64,
		DOCKED = 128
	}

	public bool LandedOrSplashed
	{
		get { return (situation & (Situations.LANDED | Situations.SPLASHED | Situations.PRELAUNCH)) != 0; }
	}

	public float GetTotalMass()
	{
		var total = 0f;
		foreach (var vesselPart in parts)
		{
			total += vesselPart.mass;
		}
		return total;
	}

	public Vector3d GetWorldPos3D()
	{
		return parts.Count > 0 ? parts[0].transform.position : transform.position;
	}
}

public class RagdollNode
{
	public Rigidbody rb;
	public GameObject go;
}

public class KFSMState
{
	public KFSMState(string name)
	{
		this.name = name;
	}

	public string name;
	public List<KFSMEvent> StateEvents = new List<KFSMEvent>();
}

public enum KFSMUpdateMode
{
	UPDATE,
	FIXEDUPDATE,
	LATEUPDATE,
	MANUAL_TRIGGER
}

public class KFSMEvent
{
	public KFSMEvent(string name)
	{
		this.name = name;
	}

	public string name;
	public KFSMUpdateMode updateMode;
	public KFSMState GoToStateOnEvent;
}

public class KerbalFSM
{
	public bool Started { get; private set; }
	public KFSMState CurrentState { get; private set; }

	public void StartFSM(KFSMState startState)
	{
		CurrentState = startState;
		Started = true;
	}

	public void AddEvent(KFSMEvent fsmEvent, params KFSMState[] states)
	{
		foreach (var state in states)
		{
			state.StateEvents.Add(fsmEvent);
		}
	}

	/// <summary>
	/// Moves to the event's state when the event is one of the current state's events.
	/// </summary>
	public void RunEvent(KFSMEvent fsmEvent)
	{
		if (CurrentState != null && CurrentState.StateEvents.Contains(fsmEvent))
		{
			CurrentState = fsmEvent.GoToStateOnEvent;
		}
	}
}

public class KerbalEVA : PartModule
{
	public KerbalFSM fsm = new KerbalFSM();
	public RagdollNode[] ragdollNodes = new RagdollNode[0];
	public Transform BackpackTransform;
	public KFSMState st_idle_gr;
	public KFSMState st_idle_b_gr;
	public KFSMState st_walk_acd;
	public KFSMState st_walk_fps;
	public KFSMState st_run_acd;
	public KFSMState st_run_fps;
	public KFSMState st_bound_gr_acd;
	public KFSMState st_bound_gr_fps;
	public KFSMState st_heading_acquire;
	public KFSMState st_jump;
	public KFSMState st_land;
	public KFSMState st_idle_fl;
	public KFSMState st_bound_fl;
	public KFSMState st_ragdoll;

	/// <summary>
	/// Builds the named states and starts the FSM standing on the ground.
	/// </summary>
	public KerbalEVA()
	{
		foreach (var field in typeof(KerbalEVA).GetFields())
		{
			if (field.FieldType == typeof(KFSMState))
			{
				field.SetValue(this, new KFSMState(field.Name));
			}
		}
		fsm.StartFSM(st_idle_gr);
	}

	public bool isRagdoll { get { return fsm.CurrentState == st_ragdoll; } }
}
