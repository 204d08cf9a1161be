/*
 * Gives an EVA kerbal a set of gravity powers that the player picks through part action window
 * toggles and that act through rigidbody forces. Push, Pull, Shove and Launch act on one part
 * chosen with the left mouse button. Lift carries one light vessel upward, Suspension Field holds
 * every light vessel in a radius, Levitate raises the kerbal itself, and Heft raises a flag that
 * the static tryGetActiveHeftMultiplier reports. Update reads toggle edits, experience level and
 * vessel situation, then handles hover highlighting and clicks, while FixedUpdate applies the
 * forces of whatever is running. Each power has a begin method and a finish method: begin captures
 * its target and starting values, and finish writes a persisted universal-time cooldown end and
 * resets that state. Beams, a starburst, blue highlights and one shared looping sound follow the
 * running powers and are released when those powers end.
 */
using System;
using Highlighting;
using KSP.Localization;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Blueshift
{
	[KSPModule("#LOC_BLUESHIFT_evaGraviticsTitle")]
	public class WBIEVAGravitics : RALNELORPartModule
	{
		/// <summary>
		/// Must equal the name of the ToggleResonator method, because updatePAW looks the event up
		/// in Events by this string to show, hide and rename it.
		/// </summary>
		private const string ToggleEventName = "ToggleResonator";
		/// <summary>
		/// updatePAW swaps the toggle event's label between this key and the Disable key, according
		/// to graviticsEnabled.
		/// </summary>
		private const string EnableEventName = "#LOC_BLUESHIFT_evaGraviticsEnable";
		private const string DisableEventName = "#LOC_BLUESHIFT_evaGraviticsDisable";
		/// <summary>
		/// Every power toggle, the force slider and the status line share this group, so they
		/// appear together in the part action window.
		/// </summary>
		private const string GraviticsGroupName = "Gravitics";
		/// <summary>
		/// OnLoad reads this child config node and the starburst node below into the two settings
		/// objects. The beam settings serve both the push beam and the lift beam.
		/// </summary>
		private const string GravioliumBeamFXNodeName = "GRAVIOLIUM_BEAM_FX";
		private const string GravioliumStarburstFXNodeName = "GRAVIOLIUM_STARBURST_FX";
		/// <summary>
		/// Applied by applyHighlight to the kerbal, the hovered target and every Suspension Field
		/// part. The original colour and type of each part are saved first, so they can be
		/// restored.
		/// </summary>
		private static readonly Color ElectricBlue = new Color(0f, 0.68f, 1f, 1f);

		/// <summary>
		/// Master switch that ToggleResonator flips. getOperatingBlocker refuses every power while
		/// it is false, and OnInactive forces it off even though it is persisted.
		/// </summary>
		[KSPField(isPersistant = true)]
		public bool graviticsEnabled;
		/// <summary>
		/// Maximum distance in metres between the kerbal part's transform and the target part's
		/// transform, checked in getTargetInvalidReason both at click time and on every frame a
		/// power runs.
		/// </summary>
		[KSPField]
		public float targetingRange = 7f;
		/// <summary>
		/// Gates debugLog, logDiagnosticState and logHighlighterState, so with it off none of the
		/// diagnostic strings are built or written.
		/// </summary>
		[KSPField]
		public bool debugMode;
		/// <summary>
		/// Rewritten by updateGraviticsStatus on each Update and on each updatePAW, showing the
		/// active power, a ready state or the longest cooldown.
		/// </summary>
		[KSPField(guiActive = false, guiActiveEditor = false, guiName = "#LOC_BLUESHIFT_evaGraviticsStatus", groupName = GraviticsGroupName, groupDisplayName = "#LOC_BLUESHIFT_evaGraviticsGroup")]
		public string graviticsStatus = string.Empty;
		/// <summary>
		/// Scales the target upward speed of Lift, Suspension Field and Levitate (50 gives half the
		/// speed). At 0, getForceControlledUpwardSpeed strips vertical velocity so targets hover in
		/// place. updatePAW shows it only while one of those three is selected.
		/// </summary>
		[KSPField(guiActive = false, guiActiveEditor = false, isPersistant = true, guiName = "#LOC_BLUESHIFT_evaGraviticsForce", guiUnits = "%", guiFormat = "F0", groupName = GraviticsGroupName, groupDisplayName = "#LOC_BLUESHIFT_evaGraviticsGroup")]
		[UI_FloatRange(stepIncrement = 1f, minValue = 0f, maxValue = 100f)]
		public float forcePercent = 100f;
		/// <summary>
		/// Persisted, so OnActive can re-apply Heft after a load when its cooldown has run out. The
		/// live effect is heftIsApplied, not this toggle.
		/// </summary>
		[KSPField(guiActive = false, guiActiveEditor = false, isPersistant = true, guiName = "#LOC_BLUESHIFT_evaGraviticsPowerHeft", groupName = GraviticsGroupName, groupDisplayName = "#LOC_BLUESHIFT_evaGraviticsGroup")]
		[UI_Toggle(enabledText = "#LOC_BLUESHIFT_enabled", disabledText = "#LOC_BLUESHIFT_disabled")]
		public bool powerHeft;
		/// <summary>
		/// Absolute universal time at which Heft may be used again. getHeftCooldownRemaining turns
		/// it into seconds, clamped to 0 once passed.
		/// </summary>
		[KSPField(isPersistant = true)]
		public double heftCooldownEndUT;
		/// <summary>
		/// Not persisted. beginHeft and finishHeft set and clear it, and tryGetActiveHeftMultiplier
		/// reads it on other instances.
		/// </summary>
		private bool heftIsApplied;
		/// <summary>
		/// One of the four mutually exclusive primary toggles. updatePowerSelection and OnStart
		/// keep at most one of Push, Pull, Shove and Launch on.
		/// </summary>
		[KSPField(guiActive = false, guiActiveEditor = false, isPersistant = true, guiName = "#LOC_BLUESHIFT_evaGraviticsPowerPush", groupName = GraviticsGroupName, groupDisplayName = "#LOC_BLUESHIFT_evaGraviticsGroup")]
		[UI_Toggle(enabledText = "#LOC_BLUESHIFT_enabled", disabledText = "#LOC_BLUESHIFT_disabled")]
		public bool powerPush;
		[KSPField(isPersistant = true)]
		public double pushCooldownEndUT;
		/// <summary>
		/// State of the running primary power. beginPush fills it, handleActivePowerPhysics
		/// advances it, and finishPush uses the duration, mass and gravity to compute the cooldown
		/// before clearing it.
		/// </summary>
		private Part pushTarget;
		private bool pushIsActive;
		private double pushDuration;
		private float pushTargetMass;
		private double pushLocalGravity;
		/// <summary>
		/// Beam state for the primary power. beamTarget and beamSourceTransform let showPushBeam
		/// skip restarting the effect when neither the target nor the chosen palm has changed.
		/// </summary>
		private RALNELORGravioliumBeam gravioliumBeam;
		private Part beamTarget;
		private Transform beamSourceTransform;
		/// <summary>
		/// Palm transforms, with wrist fallbacks, found by findKerbalBeamSources. The fallback
		/// transform is used only when neither palm exists.
		/// </summary>
		private Transform leftPalmTransform;
		private Transform rightPalmTransform;
		private Transform beamSourceFallbackTransform;
		/// <summary>
		/// Local-space offsets on the push target. The beam aims at the visible bounds centre, and
		/// the starburst sits where the ray from the palm first strikes a collider.
		/// </summary>
		private Vector3 pushBeamTargetOffset;
		private Vector3 pushStarburstTargetOffset;
		private RALNELORGravioliumStarburst gravioliumStarburst;
		/// <summary>
		/// Power captured at click time. When it differs from getSelectedPower after a toggle edit,
		/// updatePowerSelection ends the push.
		/// </summary>
		private GraviticsPower activePower;
		[KSPField]
		public float pushForce = 0.5f;
		[KSPField]
		public float pushBaseCooldown = 15f;
		[KSPField]
		public float pushCooldownPerSecond = 2f;
		/// <summary>
		/// Filled by OnLoad from config nodes and passed to Play each time a beam or starburst
		/// starts.
		/// </summary>
		private readonly GravioliumBeamSettings gravioliumBeamSettings = new GravioliumBeamSettings();
		private readonly GravioliumStarburstSettings pushStarburstSettings = new GravioliumStarburstSettings();
		[KSPField(guiActive = false, guiActiveEditor = false, isPersistant = true, guiName = "#LOC_BLUESHIFT_evaGraviticsPowerPull", groupName = GraviticsGroupName, groupDisplayName = "#LOC_BLUESHIFT_evaGraviticsGroup")]
		[UI_Toggle(enabledText = "#LOC_BLUESHIFT_enabled", disabledText = "#LOC_BLUESHIFT_disabled")]
		public bool powerPull;
		/// <summary>
		/// End time of the Pull cooldown, written only when the running primary power is Pull.
		/// </summary>
		[KSPField(isPersistant = true)]
		public double pullCooldownEndUT;
		[KSPField]
		public float pullForce = 0.5f;
		[KSPField]
		public float pullBaseCooldown = 15f;
		[KSPField]
		public float pullCooldownPerSecond = 2f;
		/// <summary>
		/// Not persisted, unlike most toggles. Turning it on starts Levitate at once through
		/// updatePowerSelection, and finishLevitate turns it back off.
		/// </summary>
		[KSPField(guiActive = false, guiActiveEditor = false, guiName = "#LOC_BLUESHIFT_evaGraviticsPowerLevitate", groupName = GraviticsGroupName, groupDisplayName = "#LOC_BLUESHIFT_evaGraviticsGroup")]
		[UI_Toggle(enabledText = "#LOC_BLUESHIFT_enabled", disabledText = "#LOC_BLUESHIFT_disabled")]
		public bool powerLevitate;
		[KSPField(isPersistant = true)]
		public double levitateCooldownEndUT;
		/// <summary>
		/// Upward speed in m/s that Levitate holds, before scaling by forcePercent. The controller
		/// and the velocity floor in ensureKerbalIsFloatingForLevitation both use it.
		/// </summary>
		[KSPField]
		public float levitateTargetSpeed = 0.2f;
		/// <summary>
		/// Levitate state. The duration, kerbal mass and gravity feed calculateLiftCooldown when
		/// Levitate ends.
		/// </summary>
		private bool levitateIsActive;
		private double levitateActiveDuration;
		private float levitateKerbalMass;
		private double levitateLocalGravity;
		private KerbalEVA levitateKerbalEVA;
		/// <summary>
		/// One manual-trigger FSM event per KerbalEVA, created on first use and then reused. Each
		/// transition therefore runs the same event object instead of building a new one.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<KerbalEVA, KFSMEvent> kerbalFloatEvents = new System.Collections.Generic.Dictionary<KerbalEVA, KFSMEvent>();
		private readonly System.Collections.Generic.Dictionary<KerbalEVA, KFSMEvent> kerbalLaunchEvents = new System.Collections.Generic.Dictionary<KerbalEVA, KFSMEvent>();
		/// <summary>
		/// Lift stays armed after it is selected. A click on a valid target then starts it, if its
		/// cooldown has ended.
		/// </summary>
		[KSPField(guiActive = false, guiActiveEditor = false, isPersistant = true, guiName = "#LOC_BLUESHIFT_evaGraviticsPowerLift", groupName = GraviticsGroupName, groupDisplayName = "#LOC_BLUESHIFT_evaGraviticsGroup")]
		[UI_Toggle(enabledText = "#LOC_BLUESHIFT_enabled", disabledText = "#LOC_BLUESHIFT_disabled")]
		public bool powerLift;
		[KSPField(isPersistant = true)]
		public double liftCooldownEndUT;
		/// <summary>
		/// Heaviest total vessel mass, in tonnes from GetTotalMass, that Lift accepts at click time
		/// and on every frame it runs.
		/// </summary>
		[KSPField]
		public float liftMaxMass = 5f;
		/// <summary>
		/// Lift ends on its own once liftActiveDuration, summed from fixed time steps, reaches this
		/// many seconds.
		/// </summary>
		[KSPField]
		public float liftDuration = 10f;
		[KSPField]
		public float liftTargetSpeed = 0.1f;
		/// <summary>
		/// Time constant of the speed controller. Correction is (target speed − current speed) /
		/// this value, clamped to ±liftMaxCorrectionAcceleration.
		/// </summary>
		[KSPField]
		public float liftVelocityResponseTime = 0.5f;
		[KSPField]
		public float liftMaxCorrectionAcceleration = 2f;
		[KSPField]
		public float liftBaseCooldown = 5f;
		[KSPField]
		public float liftCooldownPerSecond = 0.5f;
		/// <summary>
		/// Lift cooldown is base + perSecond × duration × mass^exponent × (local gravity /
		/// reference gravity). OnStart keeps the exponent at 1 or above.
		/// </summary>
		[KSPField]
		public float liftCooldownMassExponent = 1.5f;
		[KSPField]
		public float liftCooldownReferenceGravity = 9.80665f;
		/// <summary>
		/// Lift state. The target part only picks the vessel, and the force goes to every part of
		/// that vessel.
		/// </summary>
		private Part liftTarget;
		private bool liftIsActive;
		private double liftActiveDuration;
		private float liftTargetMass;
		private double liftLocalGravity;
		private RALNELORGravioliumBeam liftBeam;
		private Transform liftBeamSourceTransform;
		private Part liftBeamTarget;
		private Vector3 liftBeamTargetOffset;
		/// <summary>
		/// Set when a primary click turns off a Lift that still has cooldown left. finishPush then
		/// adds that remainder to the primary cooldown.
		/// </summary>
		private bool primaryCooldownIncludesLift;
		/// <summary>
		/// Not persisted. Selecting it starts the field at once over every eligible vessel in
		/// range, and finishing it clears the toggle.
		/// </summary>
		[KSPField(guiActive = false, guiActiveEditor = false, guiName = "#LOC_BLUESHIFT_evaGraviticsPowerSuspensionField", groupName = GraviticsGroupName, groupDisplayName = "#LOC_BLUESHIFT_evaGraviticsGroup")]
		[UI_Toggle(enabledText = "#LOC_BLUESHIFT_enabled", disabledText = "#LOC_BLUESHIFT_disabled")]
		public bool powerSuspensionField;
		[KSPField(isPersistant = true)]
		public double suspensionFieldCooldownEndUT;
		/// <summary>
		/// Radius in metres, measured between vessel world positions, and checked only when the
		/// field starts.
		/// </summary>
		[KSPField]
		public float suspensionFieldRadius = 7f;
		[KSPField]
		public float suspensionFieldMaxMass = 5f;
		[KSPField]
		public float suspensionFieldDuration = 10f;
		[KSPField]
		public float suspensionFieldTargetSpeed = 0.1f;
		[KSPField]
		public float suspensionFieldVelocityResponseTime = 0.5f;
		[KSPField]
		public float suspensionFieldMaxCorrectionAcceleration = 2f;
		[KSPField]
		public float suspensionFieldBaseCooldown = 5f;
		[KSPField]
		public float suspensionFieldCooldownPerSecond = 0.5f;
		[KSPField]
		public float suspensionFieldCooldownMassExponent = 1.5f;
		[KSPField]
		public float suspensionFieldCooldownReferenceGravity = 9.80665f;
		/// <summary>
		/// Vessels captured when the field started, each with the highlight state it had before
		/// turning blue. Entries are dropped as they become invalid.
		/// </summary>
		private readonly System.Collections.Generic.List<SuspensionFieldTarget> suspensionFieldTargets =
			new System.Collections.Generic.List<SuspensionFieldTarget>();
		private bool suspensionFieldIsActive;
		private double suspensionFieldActiveDuration;
		/// <summary>
		/// Cost summed over every target and every physics frame as dt × mass^exponent × gravity
		/// ratio. finishSuspensionField turns it into a cooldown.
		/// </summary>
		private double suspensionFieldCooldownWork;
		[KSPField(guiActive = false, guiActiveEditor = false, isPersistant = true, guiName = "#LOC_BLUESHIFT_evaGraviticsPowerShove", groupName = GraviticsGroupName, groupDisplayName = "#LOC_BLUESHIFT_evaGraviticsGroup")]
		[UI_Toggle(enabledText = "#LOC_BLUESHIFT_enabled", disabledText = "#LOC_BLUESHIFT_disabled")]
		public bool powerShove;
		[KSPField(isPersistant = true)]
		public double shoveCooldownEndUT;
		[KSPField(guiActive = false, guiActiveEditor = false, isPersistant = true, guiName = "#LOC_BLUESHIFT_evaGraviticsPowerLaunch", groupName = GraviticsGroupName, groupDisplayName = "#LOC_BLUESHIFT_evaGraviticsGroup")]
		[UI_Toggle(enabledText = "#LOC_BLUESHIFT_enabled", disabledText = "#LOC_BLUESHIFT_disabled")]
		public bool powerLaunch;
		[KSPField(isPersistant = true)]
		public double launchCooldownEndUT;
		/// <summary>
		/// Total impulse of Shove, spread over shoveForceDuration. The frame count is ceil(duration
		/// / fixed step), and the force per frame is impulse / (frames × step).
		/// </summary>
		[KSPField]
		public float shoveImpulse = 1f;
		[KSPField]
		public float shoveForceDuration = 0.1f;
		/// <summary>
		/// Shove stays active, with beam and starburst, until the longer of this value and the
		/// force duration has passed.
		/// </summary>
		[KSPField]
		public float shoveFXDuration = 1f;
		[KSPField]
		public float shoveBaseCooldown = 15f;
		[KSPField]
		public float shoveCooldownPerSecond = 2f;
		/// <summary>
		/// Launch impulse, spread over frames the same way as Shove but directed up, away from
		/// gravity.
		/// </summary>
		[KSPField]
		public float launchImpulse = 5f;
		[KSPField]
		public float launchForceDuration = 0.1f;
		[KSPField]
		public float launchFXDuration = 1f;
		[KSPField]
		public float launchBaseCooldown = 5f;
		[KSPField]
		public float launchCooldownPerSecond = 1.5f;
		/// <summary>
		/// Burst state. burstDirection is fixed at click time, and burstForceFramesRemaining is −1
		/// until the first physics frame computes it.
		/// </summary>
		private Vector3 burstDirection;
		private Vector3 burstForcePerFrame;
		private int burstForceFramesRemaining;
		/// <summary>
		/// Set once the target kerbal has been moved to floating or ragdoll, so that change is made
		/// only once per burst.
		/// </summary>
		private bool burstTargetPrepared;
		/// <summary>
		/// Follows OnActive and OnInactive. getOperatingBlocker and the toggle event's visibility
		/// both require it.
		/// </summary>
		private bool kerbalGearIsActive;
		private bool gamePaused;
		private bool eventsSubscribed;
		/// <summary>
		/// The single part currently shown in blue as the hover or active target, together with its
		/// saved original highlight.
		/// </summary>
		private Part hoveredPart;
		private GraviticsPartHighlight hoveredPartHighlight;
		private GraviticsPartHighlight kerbalHighlight;
		private bool kerbalIsHighlighted;
		private Part lastDiagnosticHoveredPart;
		private string lastDiagnosticState = string.Empty;
		private string lastHighlighterDiagnosticState = string.Empty;
		/// <summary>
		/// Toggle values as of the last check. updatePowerSelection compares them with the current
		/// fields to find edits made in the part action window.
		/// </summary>
		private bool previousPowerPush;
		private bool previousPowerPull;
		private bool previousPowerShove;
		private bool previousPowerLaunch;
		private bool previousPowerLift;
		private bool previousPowerSuspensionField;
		private bool previousPowerLevitate;
		private bool previousPowerHeft;
		/// <summary>
		/// Used to catch changes in vessel situation, so the window is refreshed only when
		/// gravity-relative powers become available or unavailable.
		/// </summary>
		private bool gravityPowerAvailabilityInitialized;
		private bool gravityPowersWereAvailable;
		/// <summary>
		/// Starts at −1 so that the first enforcePowerProgression call always counts as an
		/// experience change.
		/// </summary>
		private int lastKerbalExperienceLevel = -1;
		[KSPField]
		public string powerSoundPath = "PrivaLin/Blueshift/FX/gravioliumBeam";
		[KSPField]
		public float powerSoundVolume = 1f;
		[KSPField]
		public float powerSoundPitch = 1f;
		private AudioSource powerAudioSource;
		/// <summary>
		/// Bit set of the powers currently holding the shared sound loop. The loop stops only once
		/// every bit is cleared.
		/// </summary>
		private PowerSoundOwner powerSoundOwners;
		[KSPField]
		public float pupilGlowIntensity = 1.5f;
		[KSPField]
		public float pupilGlowFalloff = 0.1f;
		/// <summary>
		/// Reported by tryGetActiveHeftMultiplier while Heft is applied. OnStart clamps it to at
		/// least 1.
		/// </summary>
		[KSPField]
		public float heftMultiplier = 15f;
		/// <summary>
		/// Seconds added to the current universal time when Heft ends.
		/// </summary>
		[KSPField]
		public float heftCooldown = 5f;

		/// <summary>
		/// Loads the beam and starburst settings from child nodes after the base class reads the
		/// KSPFields.
		/// </summary>
		public override void OnLoad(ConfigNode node)
		{
			base.OnLoad(node);

			if (node == null)
			{
				return;
			}

			gravioliumBeamSettings.Load(node.GetNode(GravioliumBeamFXNodeName));
			pushStarburstSettings.Load(node.GetNode(GravioliumStarburstFXNodeName));
		}

		/// <summary>
		/// Clamps the configuration, resolves conflicts between persisted toggles, seeds the
		/// previous-toggle snapshot and subscribes to game events.
		/// </summary>
		public override void OnStart(StartState state)
		{
			base.OnStart(state);

			// Lower bounds of 0.01 keep divisors positive. Response times divide the speed error,
			// force durations are divided by the physics step to count frames, and reference
			// gravities divide local gravity.
			targetingRange = Mathf.Max(0f, targetingRange);
			forcePercent = Mathf.Clamp(forcePercent, 0f, 100f);
			powerSoundVolume = Mathf.Clamp01(powerSoundVolume);
			powerSoundPitch = Mathf.Max(0.01f, powerSoundPitch);
			pushForce = Mathf.Max(0f, pushForce);
			pushBaseCooldown = Mathf.Max(0f, pushBaseCooldown);
			pushCooldownPerSecond = Mathf.Max(0f, pushCooldownPerSecond);
			pullForce = Mathf.Max(0f, pullForce);
			pullBaseCooldown = Mathf.Max(0f, pullBaseCooldown);
			pullCooldownPerSecond = Mathf.Max(0f, pullCooldownPerSecond);
			shoveImpulse = Mathf.Max(0f, shoveImpulse);
			shoveForceDuration = Mathf.Max(0.01f, shoveForceDuration);
			shoveFXDuration = Mathf.Max(0.01f, shoveFXDuration);
			shoveBaseCooldown = Mathf.Max(0f, shoveBaseCooldown);
			shoveCooldownPerSecond = Mathf.Max(0f, shoveCooldownPerSecond);
			launchImpulse = Mathf.Max(0f, launchImpulse);
			launchForceDuration = Mathf.Max(0.01f, launchForceDuration);
			launchFXDuration = Mathf.Max(0.01f, launchFXDuration);
			launchBaseCooldown = Mathf.Max(0f, launchBaseCooldown);
			launchCooldownPerSecond = Mathf.Max(0f, launchCooldownPerSecond);
			liftMaxMass = Mathf.Max(0f, liftMaxMass);
			liftDuration = Mathf.Max(0.01f, liftDuration);
			liftTargetSpeed = Mathf.Max(0f, liftTargetSpeed);
			liftVelocityResponseTime = Mathf.Max(0.01f, liftVelocityResponseTime);
			liftMaxCorrectionAcceleration = Mathf.Max(0f, liftMaxCorrectionAcceleration);
			liftBaseCooldown = Mathf.Max(0f, liftBaseCooldown);
			liftCooldownPerSecond = Mathf.Max(0f, liftCooldownPerSecond);
			liftCooldownMassExponent = Mathf.Max(1f, liftCooldownMassExponent);
			liftCooldownReferenceGravity = Mathf.Max(0.01f, liftCooldownReferenceGravity);
			suspensionFieldRadius = Mathf.Max(0f, suspensionFieldRadius);
			suspensionFieldMaxMass = Mathf.Max(0f, suspensionFieldMaxMass);
			suspensionFieldDuration = Mathf.Max(0.01f, suspensionFieldDuration);
			suspensionFieldTargetSpeed = Mathf.Max(0f, suspensionFieldTargetSpeed);
			suspensionFieldVelocityResponseTime = Mathf.Max(
				0.01f,
				suspensionFieldVelocityResponseTime);
			suspensionFieldMaxCorrectionAcceleration = Mathf.Max(
				0f,
				suspensionFieldMaxCorrectionAcceleration);
			suspensionFieldBaseCooldown = Mathf.Max(0f, suspensionFieldBaseCooldown);
			suspensionFieldCooldownPerSecond = Mathf.Max(0f, suspensionFieldCooldownPerSecond);
			suspensionFieldCooldownMassExponent = Mathf.Max(
				1f,
				suspensionFieldCooldownMassExponent);
			suspensionFieldCooldownReferenceGravity = Mathf.Max(
				0.01f,
				suspensionFieldCooldownReferenceGravity);
			levitateTargetSpeed = Mathf.Max(0f, levitateTargetSpeed);
			// A minimum of 1 means Heft never reduces the multiplier that is reported.
			heftMultiplier = Mathf.Max(1f, heftMultiplier);
			heftCooldown = Mathf.Max(0f, heftCooldown);
			pupilGlowIntensity = Mathf.Max(0f, pupilGlowIntensity);
			pupilGlowFalloff = Mathf.Clamp(
				pupilGlowFalloff,
				0.01f,
				5f);

			// Clears toggles the kerbal's experience level does not allow. UI refresh is skipped
			// here because updatePAW runs at the end of OnStart.
			enforcePowerProgression(false);

			// Persisted primary toggles are resolved with Push first, then Pull, then Shove.
			// getSelectedPower resolves a conflict the other way, so this step leaves only one
			// set.
			if (powerPush)
			{
				powerPull = false;
				powerShove = false;
				powerLaunch = false;
			}
			else if (powerPull)
			{
				powerShove = false;
				powerLaunch = false;
			}
			else if (powerShove)
			{
				powerLaunch = false;
			}

			// Lift and Suspension Field exclude each other, and a conflict after loading keeps
			// Lift.
			if (powerLift && powerSuspensionField)
			{
				powerSuspensionField = false;
			}

			// The snapshot matches the loaded state, so the first Update does not mistake it for
			// edits and start Suspension Field, Levitate or Heft.
			previousPowerPush = powerPush;
			previousPowerPull = powerPull;
			previousPowerShove = powerShove;
			previousPowerLaunch = powerLaunch;
			previousPowerLift = powerLift;
			previousPowerSuspensionField = powerSuspensionField;
			previousPowerLevitate = powerLevitate;
			previousPowerHeft = powerHeft;

			// Every subscription is removed in OnDestroy, guarded by eventsSubscribed.
			GameEvents.onGamePause.Add(onPaused);
			GameEvents.onGameUnpause.Add(onUnpaused);
			GameEvents.onCrewBoardVessel.Add(onCrewBoardVessel);
			GameEvents.onGameSceneLoadRequested.Add(onGameSceneLoadRequested);
			GameEvents.OnGameSettingsApplied.Add(onGameSettingsApplied);
			GameEvents.OnEVAConstructionMode.Add(onEVAConstructionMode);
			eventsSubscribed = true;

			debugLog("Started. range=" + targetingRange.ToString("F1") + "m, force=" + pushForce.ToString("F2") + "kN");
			updatePAW();
		}

		/// <summary>
		/// Called when the kerbal gear activates the module. A persisted Heft selection is
		/// re-applied right away if its cooldown has ended.
		/// </summary>
		public override void OnActive()
		{
			base.OnActive();
			kerbalGearIsActive = true;
			enforcePowerProgression(false);
			if (powerHeft && graviticsEnabled && getHeftCooldownRemaining() <= 0.0)
			{
				beginHeft();
			}
			debugLog("Activated by KerbalGear.");
			updatePAW();
			refreshContextWindows();
		}
		/// <summary>
		/// Turns the gravitics off and ends every power, Heft included, before the base class
		/// deactivates the module.
		/// </summary>
		public override void OnInactive()
		{
			graviticsEnabled = false;
			kerbalGearIsActive = false;
			clearInteractionState();
			updatePAW();
			refreshContextWindows();
			base.OnInactive();
		}

		/// <summary>
		/// Runs once per frame. Toggle rules come first, then blockers, then hover highlighting,
		/// then clicks that start Push-family powers or Lift.
		/// </summary>
		public void Update()
		{
			// Experience and situation checks run before updatePowerSelection. The toggles they
			// clear then appear as edits and are handled in the same frame.
			enforcePowerProgression(true);
			enforceGravityRelativePowerAvailability();
			updatePowerSelection();

			var rawHoveredPart = Mouse.HoveredPart;
			logDiagnosticState(rawHoveredPart);

			// Diagnostic only; debugLog returns early unless debugMode is set.
			if (Input.GetMouseButtonDown(0))
			{
				debugLog("Left mouse down. pointer=" + (getPointerBlocker() ?? "ready") +
					", hovered=" + getPartName(rawHoveredPart) +
					", target=" + (getPushTargetInvalidReason(rawHoveredPart) ?? "valid") +
					", cooldown=" + getSelectedCooldownRemaining().ToString("F2") +
					"s, liftCooldown=" + getLiftCooldownRemaining().ToString("F2") + "s");
			}

			// When blocked, every physics power stops. Heft is left alone, so pause or map view
			// does not drop it.
			if (!canOperate())
			{
				finishPush("module blocked: " + getOperatingBlocker());
				finishLift("module blocked: " + getOperatingBlocker());
				finishSuspensionField("module blocked: " + getOperatingBlocker());
				finishLevitate("module blocked: " + getOperatingBlocker());
				clearHoveredPart();
				updateGraviticsStatus();
				return;
			}

			// Does nothing once the kerbal is highlighted, so calling it each frame only
			// re-highlights after clearInteractionState.
			ensureKerbalHighlight();

			var selectedPower = getSelectedPower();
			if (selectedPower == GraviticsPower.None)
			{
				finishPush("no power selected");
			}
			if (!powerLift)
			{
				finishLift("Lift power disabled");
			}
			if (!powerSuspensionField)
			{
				finishSuspensionField("Suspension Field disabled");
			}
			if (!powerLevitate)
			{
				finishLevitate("Levitate disabled");
			}

			// A continuous power keeps its target highlighted while the mouse is held. Otherwise
			// it ends, with a reason from getPushStopReason.
			if (pushIsActive)
			{
				if (!canContinueActivePower())
				{
					finishPush(getPushStopReason());
				}
				else
				{
					setHoveredPart(pushTarget);
				}
			}

			// A new primary power can start only with a power selected, none running and that
			// power's own cooldown at zero.
			var canApplySelectedPush = selectedPower != GraviticsPower.None &&
				!pushIsActive &&
				getSelectedCooldownRemaining() <= 0.0;
			var canApplyLift = powerLift && !liftIsActive && getLiftCooldownRemaining() <= 0.0;
			// With the pointer over UI or input locked, nothing counts as hovered, so no highlight
			// appears and no click starts a power.
			var hoveredPart = isPointerAvailable() ? rawHoveredPart : null;
			var hoveredPushTarget = canApplySelectedPush && isValidPushTarget(hoveredPart);
			var hoveredLiftTarget = canApplyLift && isValidLiftTarget(hoveredPart);
			// A hover that can be acted on wins. Otherwise the running push or lift target stays
			// highlighted, and if neither runs the highlight clears.
			if (hoveredPushTarget || hoveredLiftTarget)
			{
				setHoveredPart(hoveredPart);
			}
			else if (pushIsActive)
			{
				setHoveredPart(pushTarget);
			}
			else if (liftIsActive)
			{
				setHoveredPart(liftTarget);
			}
			else
			{
				clearHoveredPart();
			}

			// A click on a valid primary target first turns Lift off, through
			// disableAuxiliaryPowersForPrimaryActivation, so the checks below find powerLift false
			// and Lift cannot start from the same click.
			if (Input.GetMouseButtonDown(0) && hoveredPart != null)
			{
				if (hoveredPushTarget)
				{
					disableAuxiliaryPowersForPrimaryActivation();
					beginPush(hoveredPart);
				}
				if (hoveredLiftTarget && powerLift)
				{
					beginLift(hoveredPart);
				}
				else if (canApplyLift && powerLift)
				{
					// Reached only when Lift is ready but the hovered part failed
					// isValidLiftTarget, so the player gets a message saying why.
					showLiftRejection(hoveredPart);
				}
			}

			updateGraviticsStatus();
		}

		/// <summary>
		/// Runs every physics step. Each handler returns early or finishes when its power is not
		/// active.
		/// </summary>
		public void FixedUpdate()
		{
			handleActivePowerPhysics();
			handleLiftPhysics();
			handleSuspensionFieldPhysics();
			handleLevitatePhysics();
		}

		/// <summary>
		/// Ends every effect, Heft included, when Unity disables the behaviour, so no force or
		/// sound continues.
		/// </summary>
		public void OnDisable()
		{
			finishPush("Unity behaviour disabled");
			finishLift("Unity behaviour disabled");
			finishSuspensionField("Unity behaviour disabled");
			finishLevitate("Unity behaviour disabled");
			finishHeft("Unity behaviour disabled");
			stopPowerSound();
		}

		/// <summary>
		/// Applies the Push-family force for one physics frame. Continuous powers add force every
		/// frame, and bursts deliver a fixed impulse over a computed number of frames.
		/// </summary>
		private void handleActivePowerPhysics()
		{
			// Runs every physics frame while idle. finishPush then only stops the beam, clears the
			// sound bit and resets primaryCooldownIncludesLift.
			if (activePower == GraviticsPower.None || !pushIsActive)
			{
				finishPush(activePower == GraviticsPower.None ? "active power missing" : "power inactive");
				return;
			}
			// Launch pushes away from gravity, so it ends as soon as the vessel situation counts
			// as free fall.
			if (activePower == GraviticsPower.Launch &&
				!gravityRelativePowersAreAvailable())
			{
				finishPush("Launch unavailable in zero gravity");
				return;
			}

			if (!canContinueActivePower())
			{
				finishPush(getPushStopReason());
				return;
			}

			Vector3 activeForceDirection;
			string directionFailureReason;
			if (!tryGetActiveForceDirection(
				pushTarget,
				out activeForceDirection,
				out directionFailureReason))
			{
				finishPush(directionFailureReason);
				return;
			}

			// The target kerbal is prepared once per burst. Shove makes it float and Launch
			// ragdolls it, and a failure aborts the burst with no force applied.
			if (isBurstPower(activePower) && !burstTargetPrepared &&
				!prepareTargetKerbalForBurst(pushTarget.vessel, activePower))
			{
				finishPush("target Kerbal cannot enter burst physics state");
				return;
			}
			if (isBurstPower(activePower))
			{
				burstTargetPrepared = true;
			}

			// pushDuration is still zero only on the first physics frame of a power, so the
			// detailed log is written once.
			if (pushDuration <= 0d)
			{
				debugLog("Applying " + getPowerName(activePower) +
					". target=" + getPartName(pushTarget) +
					", force=" + getActiveForce().ToString("F3") +
					(isBurstPower(activePower) ? "kN-s" : "kN") + ", mass=" +
					pushTarget.vessel.GetTotalMass().ToString("F3") + "t, distance=" +
					Vector3.Distance(part.transform.position, pushTarget.transform.position)
						.ToString("F2") + "m, direction=" +
					activeForceDirection.ToString("F3") + ", landed=" +
					pushTarget.vessel.LandedOrSplashed.ToString() + ", kinematic=" +
					pushTarget.rb.isKinematic.ToString() + ", sleeping=" +
					pushTarget.rb.IsSleeping().ToString() + ", constraints=" +
					pushTarget.rb.constraints.ToString());
			}

			pushTarget.rb.WakeUp();
			if (isBurstPower(activePower))
			{
				// The first burst frame fixes the frame count and per-frame force. Shove 1 kN·s
				// over 0.1 s at a 0.02 s step gives ceil(5) = 5 frames of 1 / (5 × 0.02) = 10 kN,
				// which delivers the full impulse.
				if (burstForceFramesRemaining < 0)
				{
					var fixedDeltaTime = Mathf.Max(
						TimeWarp.fixedDeltaTime,
						0.0001f);
					var burstForceDuration = getActiveBurstForceDuration();
					burstForceFramesRemaining = Mathf.Max(
						1,
						Mathf.CeilToInt(burstForceDuration / fixedDeltaTime));
					burstForcePerFrame = activeForceDirection.normalized *
						(getActiveForce() /
							(burstForceFramesRemaining * fixedDeltaTime));
					debugLog("Delivering " + getPowerName(activePower) +
						" impulse as " + burstForcePerFrame.magnitude.ToString("F3") +
						"kN over " + burstForceFramesRemaining.ToString() + " physics frames (" +
						(burstForceFramesRemaining * fixedDeltaTime).ToString("F3") + "s).");
				}
				if (burstForceFramesRemaining > 0)
				{
					// A ragdolled Launch target moves through its ragdoll rigidbodies, and the
					// part's own rigidbody receives the force only when no ragdoll node took it.
					if (!applyLaunchForceToRagdoll(burstForcePerFrame))
					{
						pushTarget.rb.AddForce(burstForcePerFrame, ForceMode.Force);
					}
					burstForceFramesRemaining--;
				}
			}
			else
			{
				pushTarget.rb.AddForce(
					activeForceDirection.normalized * getActiveForce(),
					ForceMode.Force);
			}
			showPushBeam();
			showPushStarburst();

			// Duration, mass and local gravity are refreshed each frame, so the cooldown uses
			// their values at the end.
			pushDuration += Time.fixedDeltaTime;
			pushTargetMass = pushTarget.vessel.GetTotalMass();
			pushLocalGravity = part.vessel.graviticAcceleration.magnitude;
			// Bursts end on their own. With Shove's defaults the power lasts about 1 s, and its
			// cooldown is 15 + 2 × 1 = 17 s.
			if (isBurstPower(activePower) && pushDuration >=
				Mathf.Max(getActiveBurstFXDuration(), getActiveBurstForceDuration()))
			{
				finishPush("configured " + getPowerName(activePower) +
					" FX duration complete");
			}
		}

		/// <summary>
		/// Holds the Lift target's vessel at a controlled upward speed against gravity. Validity
		/// and range are checked every frame, and Lift ends when its duration runs out.
		/// </summary>
		private void handleLiftPhysics()
		{
			if (!liftIsActive)
			{
				stopLiftBeam();
				return;
			}
			if (!gravityRelativePowersAreAvailable())
			{
				finishLift("Lift unavailable in zero gravity");
				return;
			}

			// The same checks as at click time, range included, so Lift ends when the target
			// drifts out of targetingRange or gains mass past the limit.
			string liftTargetInvalidReason = getLiftTargetInvalidReason(liftTarget);
			if (!canOperate() || liftTargetInvalidReason != null)
			{
				finishLift(!canOperate()
					? "module blocked: " + getOperatingBlocker()
					: "target invalid: " + liftTargetInvalidReason);
				return;
			}

			// "Up" comes from tryGetLaunchDirection, which is opposite to gravity, or away from
			// the main body as a fallback.
			Vector3 liftDirection;
			if (!tryGetLaunchDirection(liftTarget, out liftDirection))
			{
				finishLift("unable to determine local up");
				return;
			}

			Rigidbody liftReferenceRigidbody = getLiftReferenceRigidbody(liftTarget.vessel);
			if (liftReferenceRigidbody == null)
			{
				finishLift("target vessel has no rigidbody");
				return;
			}
			if (!ensureTargetKerbalIsFloating(liftTarget.vessel, "Lift"))
			{
				finishLift("target Kerbal cannot enter floating mode");
				return;
			}

			// With g = 9.81, target 0.1 m/s at 100 % and rising speed 0, correction = 0.1 / 0.5 =
			// 0.2 and the applied acceleration is 10.01 m/s². At 1 m/s up, correction = −1.8 and
			// the acceleration is 8.01 m/s².
			var currentVelocity = getForceControlledUpwardSpeed(
				liftTarget.vessel,
				liftReferenceRigidbody,
				liftDirection);
			var correctionAcceleration = calculateForceCorrectionAcceleration(
				liftTargetSpeed,
				currentVelocity,
				liftVelocityResponseTime,
				liftMaxCorrectionAcceleration);
			var localGravity = (float)liftTarget.vessel.graviticAcceleration.magnitude;
			var acceleration = calculateGravityCompensatedAcceleration(
				localGravity,
				correctionAcceleration);
			applyVesselAcceleration(liftTarget.vessel, liftDirection, acceleration);
			showLiftBeam();

			// Mass and gravity are sampled on the last frame and feed calculateLiftCooldown in
			// finishLift.
			liftActiveDuration += Time.fixedDeltaTime;
			liftTargetMass = liftTarget.vessel.GetTotalMass();
			liftLocalGravity = localGravity;
			if (liftActiveDuration >= liftDuration)
			{
				finishLift("configured Lift duration complete");
			}
		}

		/// <summary>
		/// Holds every captured vessel like Lift does, and adds each one's weighted cost to
		/// suspensionFieldCooldownWork on every frame.
		/// </summary>
		private void handleSuspensionFieldPhysics()
		{
			if (!suspensionFieldIsActive)
			{
				return;
			}
			if (!(canOperate() && powerSuspensionField) ||
				!gravityRelativePowersAreAvailable())
			{
				finishSuspensionField(!canOperate()
					? "module blocked: " + getOperatingBlocker()
					: !gravityRelativePowersAreAvailable()
						? "Suspension Field unavailable in zero gravity"
						: "Suspension Field disabled");
				return;
			}

			var fixedDeltaTime = Time.fixedDeltaTime;
			var appliedThisFrame = 0;
			// The loop runs backwards so RemoveAt does not skip the next target. Each released
			// target gets its original highlight back before removal.
			for (var index = suspensionFieldTargets.Count - 1; index >= 0; index--)
			{
				var fieldTarget = suspensionFieldTargets[index];
				var targetVessel = fieldTarget.vessel;
				// Range is not rechecked here, so a target stays in the field however far it
				// drifts. Mass, rigidbody and load state are rechecked.
				var invalidReason = getSuspensionFieldTargetInvalidReason(targetVessel, false);
				if (invalidReason != null)
				{
					debugLog("Suspension Field released " +
						getVesselName(targetVessel) + ": " + invalidReason);
					restoreSuspensionFieldTarget(fieldTarget);
					suspensionFieldTargets.RemoveAt(index);
					continue;
				}

				var referenceRigidbody = getLiftReferenceRigidbody(targetVessel);
				Vector3 liftDirection;
				if (referenceRigidbody == null ||
					!tryGetVesselUpDirection(
						targetVessel,
						referenceRigidbody,
						out liftDirection))
				{
					restoreSuspensionFieldTarget(fieldTarget);
					suspensionFieldTargets.RemoveAt(index);
					continue;
				}
				if (!ensureTargetKerbalIsFloating(targetVessel, "Suspension Field"))
				{
					debugLog("Suspension Field released " +
						getVesselName(targetVessel) +
						": target Kerbal cannot enter floating mode");
					restoreSuspensionFieldTarget(fieldTarget);
					suspensionFieldTargets.RemoveAt(index);
					continue;
				}

				var currentVelocity = getForceControlledUpwardSpeed(
					targetVessel,
					referenceRigidbody,
					liftDirection);
				var correctionAcceleration = calculateForceCorrectionAcceleration(
					suspensionFieldTargetSpeed,
					currentVelocity,
					suspensionFieldVelocityResponseTime,
					suspensionFieldMaxCorrectionAcceleration);
				var localGravity = (float)targetVessel.graviticAcceleration.magnitude;
				var acceleration = calculateGravityCompensatedAcceleration(
					localGravity,
					correctionAcceleration);
				applyVesselAcceleration(targetVessel, liftDirection, acceleration);

				var sustainedMass = targetVessel.GetTotalMass();
				// A 2 t target at 1.5 costs 2^1.5 ≈ 2.83 per second at reference gravity. Ten
				// seconds add about 28.3 work, giving a 5 + 0.5 × 28.3 ≈ 19.1 s cooldown.
				var massCostFactor = Math.Pow(
					sustainedMass,
					suspensionFieldCooldownMassExponent);
				var gravityCostFactor =
					localGravity / suspensionFieldCooldownReferenceGravity;
				suspensionFieldCooldownWork +=
					(fixedDeltaTime * massCostFactor * Math.Max(0d, gravityCostFactor));
				appliedThisFrame++;
			}

			suspensionFieldActiveDuration += fixedDeltaTime;
			// The field ends early once every target has been released, or when its duration runs
			// out.
			if (appliedThisFrame == 0)
			{
				finishSuspensionField("no eligible targets remain");
			}
			else if (suspensionFieldActiveDuration >= suspensionFieldDuration)
			{
				finishSuspensionField("configured Suspension Field duration complete");
			}
		}

		/// <summary>
		/// Starts the field when its toggle is switched on. It needs experience level 5 and no
		/// cooldown, and captures every eligible loaded vessel within the radius at that moment.
		/// </summary>
		private void beginSuspensionField()
		{
			var cooldownRemaining = getSuspensionFieldCooldownRemaining();
			// Any failure clears both the toggle and its previous value, so the window shows it
			// off and updatePowerSelection sees no pending edit.
			if (!(powerSuspensionField && !suspensionFieldIsActive &&
				getKerbalExperienceLevel() >= 5 && cooldownRemaining <= 0d) || !canOperate())
			{
				powerSuspensionField = false;
				previousPowerSuspensionField = false;
				if (cooldownRemaining > 0d)
				{
					ScreenMessages.PostScreenMessage(
						Localizer.Format(
							"#LOC_BLUESHIFT_evaGraviticsSuspensionCooldown",
							cooldownRemaining.ToString("F1")),
						3f,
						ScreenMessageStyle.UPPER_LEFT);
				}
				return;
			}

			clearHoveredPart();
			// Targets from an earlier activation were already restored and cleared by
			// finishSuspensionField, so clearing here drops nothing that is still highlighted.
			suspensionFieldTargets.Clear();
			var vessels = FlightGlobals.VesselsLoaded;
			for (var index = 0; index < vessels.Count; index++)
			{
				var candidateVessel = vessels[index];
				if (getSuspensionFieldTargetInvalidReason(candidateVessel, true) != null)
				{
					continue;
				}

				var fieldTarget = new SuspensionFieldTarget
				{
					vessel = candidateVessel
				};
				// Highlights are saved before the parts turn blue, so restoreSuspensionFieldTarget
				// can put the originals back.
				captureSuspensionFieldHighlights(fieldTarget);
				suspensionFieldTargets.Add(fieldTarget);
			}

			if (suspensionFieldTargets.Count == 0)
			{
				powerSuspensionField = false;
				previousPowerSuspensionField = false;
				ScreenMessages.PostScreenMessage(
					Localizer.Format(
						"#LOC_BLUESHIFT_evaGraviticsSuspensionNoTargets",
						suspensionFieldRadius.ToString("F1")),
					3f,
					ScreenMessageStyle.UPPER_LEFT);
				debugLog("Suspension Field rejected: no eligible vessels in range.");
				return;
			}

			suspensionFieldIsActive = true;
			suspensionFieldActiveDuration = 0d;
			suspensionFieldCooldownWork = 0d;
			playPowerSound(PowerSoundOwner.SuspensionField);
			debugLog("Suspension Field started with " +
				suspensionFieldTargets.Count.ToString() + " vessel(s).");
		}

		/// <summary>
		/// Writes the field's cooldown, restores every target's highlight and clears the toggle, so
		/// the field must be switched on again for each use.
		/// </summary>
		private void finishSuspensionField(string reason = "interaction cleared")
		{
			stopPowerSound(PowerSoundOwner.SuspensionField);

			if (!suspensionFieldIsActive && suspensionFieldTargets.Count == 0)
			{
				return;
			}

			var cooldown = 0d;
			// With no physics frame applied, the work is zero and no cooldown is set, so an
			// activation cut off at once costs nothing.
			if (suspensionFieldCooldownWork > 0d)
			{
				cooldown = suspensionFieldBaseCooldown +
					suspensionFieldCooldownPerSecond * suspensionFieldCooldownWork;
				suspensionFieldCooldownEndUT =
					Planetarium.GetUniversalTime() + Math.Max(0d, cooldown);
			}

			// A hovered target captured the field's highlight, so it is released first and the
			// field's restore has the last word.
			clearHoveredPart();
			for (var index = 0; index < suspensionFieldTargets.Count; index++)
			{
				restoreSuspensionFieldTarget(suspensionFieldTargets[index]);
			}
			suspensionFieldTargets.Clear();

			debugLog("Suspension Field stopped. reason=" + reason + ", duration=" +
				suspensionFieldActiveDuration.ToString("F3") + "s, cooldown=" +
				cooldown.ToString("F2") + "s");
			suspensionFieldIsActive = false;
			suspensionFieldActiveDuration = 0d;
			suspensionFieldCooldownWork = 0d;
			powerSuspensionField = false;
			previousPowerSuspensionField = false;
		}

		/// <summary>
		/// Returns the first reason a vessel cannot be held, or null. checkRange is true only when
		/// the field starts, and per-frame checks skip the distance.
		/// </summary>
		private string getSuspensionFieldTargetInvalidReason(
			Vessel targetVessel,
			bool checkRange)
		{
			if (targetVessel == null)
			{
				return "vessel missing";
			}
			if (part == null || part.vessel == null)
			{
				return "EVA vessel missing";
			}
			if (targetVessel == part.vessel)
			{
				return "vessel is the EVA kerbal";
			}
			if (!targetVessel.loaded)
			{
				return "vessel unloaded";
			}
			if (targetVessel.packed)
			{
				return "vessel packed";
			}
			if (targetVessel.state == Vessel.State.DEAD)
			{
				return "vessel dead";
			}
			if (targetVessel.parts == null || targetVessel.parts.Count == 0)
			{
				return "vessel has no parts";
			}
			if (getLiftReferenceRigidbody(targetVessel) == null)
			{
				return "vessel has no rigidbody";
			}

			var vesselMass = targetVessel.GetTotalMass();
			if (vesselMass > suspensionFieldMaxMass)
			{
				return "vessel exceeds mass limit";
			}

			if (checkRange)
			{
				var vesselDistance = Vector3d.Distance(
					part.vessel.GetWorldPos3D(),
					targetVessel.GetWorldPos3D());
				if (vesselDistance > suspensionFieldRadius)
				{
					return "vessel outside field radius";
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the direction opposite to gravity. In zero gravity it falls back to the
		/// direction from the main body's centre to the rigidbody's centre of mass, which is left
		/// unnormalized for the callers to normalize.
		/// </summary>
		private static bool tryGetVesselUpDirection(
			Vessel targetVessel,
			Rigidbody referenceBody,
			out Vector3 liftDirection)
		{
			liftDirection = Vector3.zero;
			if (targetVessel == null || referenceBody == null)
			{
				return false;
			}

			var gravity = (Vector3)targetVessel.graviticAcceleration;
			if (gravity.sqrMagnitude > Mathf.Epsilon)
			{
				liftDirection = -gravity.normalized;
				return true;
			}

			if (targetVessel.mainBody != null)
			{
				liftDirection = referenceBody.worldCenterOfMass -
					(Vector3)targetVessel.mainBody.position;
			}
			return liftDirection.sqrMagnitude > Mathf.Epsilon;
		}

		private static string getVesselName(Vessel targetVessel)
		{
			return targetVessel != null ? targetVessel.vesselName : "missing vessel";
		}

		/// <summary>
		/// Saves each part's current highlight into the target and then turns the part blue. Null
		/// parts are skipped.
		/// </summary>
		private static void captureSuspensionFieldHighlights(SuspensionFieldTarget fieldTarget)
		{
			if (fieldTarget == null || fieldTarget.vessel == null ||
				fieldTarget.vessel.parts == null)
			{
				return;
			}

			var parts = fieldTarget.vessel.parts;
			for (var index = 0; index < parts.Count; index++)
			{
				var targetPart = parts[index];
				if (targetPart == null)
				{
					continue;
				}

				fieldTarget.highlights.Add(captureHighlight(targetPart));
				applyHighlight(targetPart);
			}
		}

		/// <summary>
		/// Restores parts in saved order and empties the list, so calling it again does nothing.
		/// </summary>
		private static void restoreSuspensionFieldTarget(SuspensionFieldTarget fieldTarget)
		{
			if (fieldTarget == null)
			{
				return;
			}

			for (var index = 0; index < fieldTarget.highlights.Count; index++)
			{
				restoreHighlight(fieldTarget.highlights[index]);
			}
			fieldTarget.highlights.Clear();
		}

		/// <summary>
		/// Turns all held parts blue again each LateUpdate, like the kerbal and hovered highlights,
		/// so the colour holds for as long as the field runs.
		/// </summary>
		private void applySuspensionFieldHighlights()
		{
			if (!suspensionFieldIsActive)
			{
				return;
			}

			for (var targetIndex = 0; targetIndex < suspensionFieldTargets.Count; targetIndex++)
			{
				var fieldTarget = suspensionFieldTargets[targetIndex];
				for (var highlightIndex = 0; highlightIndex < fieldTarget.highlights.Count; highlightIndex++)
				{
					var targetPart = fieldTarget.highlights[highlightIndex].highlightedPart;
					if (targetPart != null)
					{
						applyHighlight(targetPart);
					}
				}
			}
		}

		/// <summary>
		/// Keeps the kerbal rising at levitateTargetSpeed. Levitate has no duration limit and ends
		/// only through its toggle, a blocker or the loss of gravity-relative powers.
		/// </summary>
		private void handleLevitatePhysics()
		{
			if (!levitateIsActive)
			{
				return;
			}
			if (!(canOperate() && powerLevitate && part != null && part.vessel != null) ||
				!gravityRelativePowersAreAvailable())
			{
				finishLevitate(!canOperate()
					? "module blocked: " + getOperatingBlocker()
					: !gravityRelativePowersAreAvailable()
						? "Levitate unavailable in zero gravity"
						: "Levitate disabled");
				return;
			}

			var kerbalVessel = part.vessel;
			var referenceRigidbody = getLiftReferenceRigidbody(kerbalVessel);
			Vector3 liftDirection;
			if (referenceRigidbody == null ||
				!tryGetVesselUpDirection(kerbalVessel, referenceRigidbody, out liftDirection))
			{
				finishLevitate("unable to determine local up");
				return;
			}
			// Called every frame. It re-floats the kerbal if its state changed, and it raises
			// upward velocity to the target speed before the force controller runs.
			if (!ensureKerbalIsFloatingForLevitation(
				levitateKerbalEVA,
				referenceRigidbody,
				liftDirection))
			{
				finishLevitate("EVA state cannot enter floating mode");
				return;
			}

			var currentVelocity = getForceControlledUpwardSpeed(
				kerbalVessel,
				referenceRigidbody,
				liftDirection);
			// Levitate reuses Lift's response time and correction limit, so changing those values
			// also changes Levitate.
			var correctionAcceleration = calculateForceCorrectionAcceleration(
				levitateTargetSpeed,
				currentVelocity,
				liftVelocityResponseTime,
				liftMaxCorrectionAcceleration);
			var localGravity = (float)kerbalVessel.graviticAcceleration.magnitude;
			var acceleration = calculateGravityCompensatedAcceleration(
				localGravity,
				correctionAcceleration);
			applyVesselAcceleration(kerbalVessel, liftDirection, acceleration);

			levitateActiveDuration += Time.fixedDeltaTime;
			levitateKerbalMass = kerbalVessel.GetTotalMass();
			levitateLocalGravity = localGravity;
		}

		/// <summary>
		/// Starts Levitate when its toggle is switched on. It needs experience level 2, no cooldown
		/// and a KerbalEVA that can be moved into floating state.
		/// </summary>
		private void beginLevitate()
		{
			double cooldownRemaining = getLevitateCooldownRemaining();
			if (!(powerLevitate && !levitateIsActive && cooldownRemaining <= 0d &&
				getKerbalExperienceLevel() >= 2 && canOperate() && part != null &&
				part.vessel != null))
			{
				powerLevitate = false;
				previousPowerLevitate = false;
				if (cooldownRemaining > 0d)
				{
					ScreenMessages.PostScreenMessage(
						Localizer.Format("#LOC_BLUESHIFT_evaGraviticsLevitateCooldown",
							cooldownRemaining.ToString("F1")),
						3f,
						ScreenMessageStyle.UPPER_LEFT);
				}
				return;
			}

			levitateKerbalEVA = part.FindModuleImplementing<KerbalEVA>();
			Rigidbody referenceRigidbody = getLiftReferenceRigidbody(part.vessel);
			Vector3 liftDirection;
			if (levitateKerbalEVA == null || referenceRigidbody == null ||
				!tryGetVesselUpDirection(
					part.vessel,
					referenceRigidbody,
					out liftDirection) ||
				!ensureKerbalIsFloatingForLevitation(
					levitateKerbalEVA,
					referenceRigidbody,
					liftDirection))
			{
				powerLevitate = false;
				previousPowerLevitate = false;
				debugLog("Levitate rejected: EVA cannot enter floating mode.");
				return;
			}

			levitateIsActive = true;
			levitateActiveDuration = 0d;
			levitateKerbalMass = part.vessel.GetTotalMass();
			levitateLocalGravity = part.vessel.graviticAcceleration.magnitude;
			playPowerSound(PowerSoundOwner.Levitate);
			debugLog("Levitate started. mass=" + levitateKerbalMass.ToString("F3") + "t");
		}
		/// <summary>
		/// Cooldown uses calculateLiftCooldown with the kerbal's own mass. For example 0.1 t held
		/// 20 s gives 5 + 0.5 × 20 × 0.1^1.5 ≈ 5.32 s at reference gravity.
		/// </summary>
		private void finishLevitate(string reason = "interaction cleared")
		{
			stopPowerSound(PowerSoundOwner.Levitate);

			if (!levitateIsActive)
			{
				return;
			}

			var cooldown = 0d;
			if (levitateActiveDuration > 0d)
			{
				cooldown = calculateLiftCooldown(
					levitateActiveDuration,
					levitateKerbalMass,
					levitateLocalGravity);
				levitateCooldownEndUT = Planetarium.GetUniversalTime() + Math.Max(0d, cooldown);
			}

			debugLog("Levitate stopped. reason=" + reason + ", duration=" +
				levitateActiveDuration.ToString("F3") + "s, cooldown=" +
				cooldown.ToString("F2") + "s");
			levitateIsActive = false;
			levitateActiveDuration = 0d;
			levitateKerbalMass = 0f;
			levitateLocalGravity = 0d;
			levitateKerbalEVA = null;
			powerLevitate = false;
			previousPowerLevitate = false;
		}

		/// <summary>
		/// Sets the applied flag and fires the weight-limit event so listeners query
		/// tryGetActiveHeftMultiplier again. The flag check makes repeat calls harmless.
		/// </summary>
		private void beginHeft()
		{
			if (heftIsApplied)
			{
				return;
			}

			var cooldownRemaining = getHeftCooldownRemaining();
			// A failed start clears the toggle and its previous value. A cooldown failure also
			// posts the remaining seconds.
			if (!(powerHeft && cooldownRemaining <= 0d) || !canOperate())
			{
				if (cooldownRemaining > 0d)
				{
					ScreenMessages.PostScreenMessage(
						Localizer.Format("#LOC_BLUESHIFT_evaGraviticsHeftCooldown",
							cooldownRemaining.ToString("F1")),
						3f,
						ScreenMessageStyle.UPPER_LEFT);
				}
				powerHeft = false;
				previousPowerHeft = false;
				return;
			}

			heftIsApplied = true;
			GameEvents.OnCombinedConstructionWeightLimitChanged.Fire();
			debugLog("Heft started. multiplier=" + heftMultiplier.ToString("F2"));
		}

		/// <summary>
		/// Clears the toggle whether or not Heft was applied. The cooldown and the weight-limit
		/// event follow only if it was applied.
		/// </summary>
		private void finishHeft(string reason = "interaction cleared",
			bool startCooldown = true)
		{
			var wasApplied = heftIsApplied;
			heftIsApplied = false;
			powerHeft = false;
			previousPowerHeft = false;
			if (!wasApplied)
			{
				return;
			}

			if (startCooldown)
			{
				// Math.Max makes sure a later finish never shortens a cooldown already running.
				heftCooldownEndUT = Math.Max(
					heftCooldownEndUT,
					Planetarium.GetUniversalTime() + heftCooldown);
			}
			GameEvents.OnCombinedConstructionWeightLimitChanged.Fire();
			debugLog("Heft stopped. reason=" + reason + ", cooldown=" +
				(startCooldown ? heftCooldown.ToString("F2") : "0.00") + "s");
		}

		/// <summary>
		/// Looks through the active vessel for an EVA part whose module is fully enabled with Heft
		/// applied, and reports the first one's multiplier. It returns false when the multiplier is
		/// exactly 1.
		/// </summary>
		internal static bool tryGetActiveHeftMultiplier(out float multiplier)
		{
			multiplier = 1f;
			if (!HighLogic.LoadedSceneIsFlight ||
				FlightGlobals.ActiveVessel == null ||
				FlightGlobals.ActiveVessel.parts == null)
			{
				return false;
			}

			var parts = FlightGlobals.ActiveVessel.parts;
			for (var partIndex = 0; partIndex < parts.Count; partIndex++)
			{
				var candidatePart = parts[partIndex];
				if (candidatePart == null ||
					candidatePart.FindModuleImplementing<KerbalEVA>() == null)
				{
					continue;
				}

				var gravitics = candidatePart.FindModuleImplementing<WBIEVAGravitics>();
				if (gravitics == null || !gravitics.heftIsApplied ||
					!gravitics.kerbalGearIsActive || !gravitics.graviticsEnabled ||
					!gravitics.enabled || !gravitics.moduleIsEnabled)
				{
					continue;
				}

				multiplier = Mathf.Max(1f,
					gravitics.heftMultiplier);
				return multiplier > 1f;
			}

			return false;
		}

		/// <summary>
		/// Moves the kerbal into floating idle if it is in a listed ground state. It then raises
		/// velocity along up to the force-scaled target speed and never lowers it; at 0.2 m/s and
		/// 0.05 m/s current, it adds 0.15 m/s.
		/// </summary>
		private bool ensureKerbalIsFloatingForLevitation(
			KerbalEVA kerbalEVA,
			Rigidbody referenceBody,
			Vector3 liftDirection)
		{
			if (kerbalEVA == null || kerbalEVA.fsm == null || !kerbalEVA.fsm.Started ||
				referenceBody == null)
			{
				return false;
			}

			var currentState = kerbalEVA.fsm.CurrentState;
			var alreadyFloating = currentState == kerbalEVA.st_idle_fl ||
				currentState == kerbalEVA.st_bound_fl;
			if (!alreadyFloating)
			{
				if (!canTransitionKerbalToFloatingState(kerbalEVA, currentState))
				{
					return false;
				}
				if (!transitionKerbalToFloatingState(
					kerbalEVA,
					currentState,
					"Levitate"))
				{
					return false;
				}
			}

			var normalizedLiftDirection = liftDirection.normalized;
			var currentVelocity = Vector3.Dot(referenceBody.velocity, normalizedLiftDirection);
			var targetSpeed = getForceAdjustedTargetSpeed(levitateTargetSpeed);
			// Only the rigidbody passed in gets this direct velocity change. The force from
			// applyVesselAcceleration still reaches every part.
			if (targetSpeed > 0f && currentVelocity < targetSpeed)
			{
				referenceBody.velocity += normalizedLiftDirection *
					(targetSpeed - currentVelocity);
			}
			return true;
		}
		/// <summary>
		/// Vessels with no KerbalEVA need no state change and always pass. A kerbal passes if
		/// already floating or if it can be switched from a listed ground state.
		/// </summary>
		private bool ensureTargetKerbalIsFloating(Vessel targetVessel, string powerName)
		{
			var kerbalEVA = findKerbalEVA(targetVessel);
			if (kerbalEVA == null)
			{
				return true;
			}
			if (kerbalEVA.fsm == null || !kerbalEVA.fsm.Started)
			{
				return false;
			}

			var currentState = kerbalEVA.fsm.CurrentState;
			if (currentState == kerbalEVA.st_idle_fl || currentState == kerbalEVA.st_bound_fl)
			{
				return true;
			}
			if (!canTransitionKerbalToFloatingState(kerbalEVA, currentState))
			{
				return false;
			}

			return transitionKerbalToFloatingState(kerbalEVA, currentState, powerName);
		}

		/// <summary>
		/// Shove only needs the target kerbal floating. Launch ragdolls it from floating idle or
		/// any listed ground state, so the impulse throws the body.
		/// </summary>
		private bool prepareTargetKerbalForBurst(Vessel targetVessel, GraviticsPower power)
		{
			if (power != GraviticsPower.Launch)
			{
				return ensureTargetKerbalIsFloating(targetVessel, getPowerName(power));
			}

			var kerbalEVA = findKerbalEVA(targetVessel);
			if (kerbalEVA == null)
			{
				return true;
			}
			if (kerbalEVA.fsm == null || !kerbalEVA.fsm.Started)
			{
				return false;
			}

			var currentState = kerbalEVA.fsm.CurrentState;
			if (currentState == kerbalEVA.st_ragdoll)
			{
				return true;
			}

			var canEnterRagdoll = currentState == kerbalEVA.st_idle_fl ||
				currentState == kerbalEVA.st_bound_fl ||
				canTransitionKerbalToFloatingState(kerbalEVA, currentState);
			if (!canEnterRagdoll)
			{
				return false;
			}

			return transitionKerbalToRagdollState(kerbalEVA, currentState, "Launch");
		}

		/// <summary>
		/// Divides the force by vessel mass so each distinct, non-kinematic, active ragdoll
		/// rigidbody gets the same acceleration. Returning false tells the caller to push the part
		/// rigidbody instead.
		/// </summary>
		private bool applyLaunchForceToRagdoll(Vector3 launchForce)
		{
			if (activePower != GraviticsPower.Launch || pushTarget == null ||
				pushTarget.vessel == null)
			{
				return false;
			}

			var kerbalEVA = findKerbalEVA(pushTarget.vessel);
			if (kerbalEVA == null || !kerbalEVA.isRagdoll ||
				kerbalEVA.ragdollNodes == null)
			{
				return false;
			}

			var vesselMass = Mathf.Max(pushTarget.vessel.GetTotalMass(), 0.0001f);
			var ragdollAcceleration = launchForce / vesselMass;
			var appliedRagdollNodes = 0;
			// Several ragdoll nodes may share a rigidbody, so apply each
			// rigidbody exactly once.
			var ragdollNodes = kerbalEVA.ragdollNodes;
			for (var nodeIndex = 0; nodeIndex < ragdollNodes.Length; nodeIndex++)
			{
				var ragdollNode = ragdollNodes[nodeIndex];
				if (ragdollNode == null || ragdollNode.rb == null ||
					ragdollNode.go == null || !ragdollNode.go.activeInHierarchy ||
					ragdollNode.rb.isKinematic)
				{
					continue;
				}

				var alreadyAppliedToSameRigidbody = false;
				for (var previousIndex = 0;
					previousIndex < nodeIndex;
					previousIndex++)
				{
					var previousNode = ragdollNodes[previousIndex];
					if (previousNode != null && previousNode.rb == ragdollNode.rb)
					{
						alreadyAppliedToSameRigidbody = true;
						break;
					}
				}
				if (alreadyAppliedToSameRigidbody)
				{
					continue;
				}

				ragdollNode.rb.WakeUp();
				ragdollNode.rb.AddForce(ragdollAcceleration, ForceMode.Acceleration);
				appliedRagdollNodes++;
			}

			return appliedRagdollNodes > 0;
		}

		/// <summary>
		/// Adds the cached manual event to the current state the first time it is needed, then runs
		/// it to go straight to floating idle. The same event object may end up attached to several
		/// states.
		/// </summary>
		private bool transitionKerbalToFloatingState(
			KerbalEVA kerbalEVA,
			KFSMState currentState,
			string powerName)
		{
			if (kerbalEVA == null || kerbalEVA.fsm == null || currentState == null ||
				kerbalEVA.st_idle_fl == null)
			{
				return false;
			}

			KFSMEvent floatEvent;
			if (!kerbalFloatEvents.TryGetValue(kerbalEVA, out floatEvent))
			{
				floatEvent = new KFSMEvent("Graviolium Floating State");
				floatEvent.updateMode = KFSMUpdateMode.MANUAL_TRIGGER;
				floatEvent.GoToStateOnEvent = kerbalEVA.st_idle_fl;
				kerbalFloatEvents.Add(kerbalEVA, floatEvent);
			}

			if (!currentState.StateEvents.Contains(floatEvent))
			{
				kerbalEVA.fsm.AddEvent(floatEvent, currentState);
			}
			kerbalEVA.fsm.RunEvent(floatEvent);
			debugLog(powerName + " changed " + getVesselName(kerbalEVA.vessel) +
				" EVA state from " + currentState.name + " to " +
				kerbalEVA.st_idle_fl.name + ".");
			return true;
		}

		/// <summary>
		/// Same approach as the floating transition, but it targets the ragdoll state with a
		/// separate cached event.
		/// </summary>
		private bool transitionKerbalToRagdollState(
			KerbalEVA kerbalEVA,
			KFSMState currentState,
			string powerName)
		{
			if (kerbalEVA == null || kerbalEVA.fsm == null || currentState == null ||
				kerbalEVA.st_ragdoll == null)
			{
				return false;
			}

			KFSMEvent launchEvent;
			if (!kerbalLaunchEvents.TryGetValue(kerbalEVA, out launchEvent))
			{
				launchEvent = new KFSMEvent("Graviolium Launch Ragdoll State");
				launchEvent.updateMode = KFSMUpdateMode.MANUAL_TRIGGER;
				launchEvent.GoToStateOnEvent = kerbalEVA.st_ragdoll;
				kerbalLaunchEvents.Add(kerbalEVA, launchEvent);
			}

			if (!currentState.StateEvents.Contains(launchEvent))
			{
				kerbalEVA.fsm.AddEvent(launchEvent, currentState);
			}
			kerbalEVA.fsm.RunEvent(launchEvent);
			debugLog(powerName + " changed " + getVesselName(kerbalEVA.vessel) +
				" EVA state from " + currentState.name + " to " +
				kerbalEVA.st_ragdoll.name + ".");
			return true;
		}

		/// <summary>
		/// The ground and jump states from which a kerbal may be forced into floating. Any other
		/// state, and null, returns false.
		/// </summary>
		private static bool canTransitionKerbalToFloatingState(
			KerbalEVA kerbalEVA,
			KFSMState currentState)
		{
			return currentState != null && (currentState == kerbalEVA.st_idle_gr ||
				currentState == kerbalEVA.st_idle_b_gr ||
				currentState == kerbalEVA.st_walk_acd ||
				currentState == kerbalEVA.st_walk_fps ||
				currentState == kerbalEVA.st_run_acd ||
				currentState == kerbalEVA.st_run_fps ||
				currentState == kerbalEVA.st_bound_gr_acd ||
				currentState == kerbalEVA.st_bound_gr_fps ||
				currentState == kerbalEVA.st_heading_acquire ||
				currentState == kerbalEVA.st_jump ||
				currentState == kerbalEVA.st_land);
		}

		/// <summary>
		/// Returns the first KerbalEVA found in part order, or null for a vessel with no kerbal.
		/// </summary>
		private static KerbalEVA findKerbalEVA(Vessel targetVessel)
		{
			if (targetVessel == null || targetVessel.parts == null)
			{
				return null;
			}

			for (var index = 0; index < targetVessel.parts.Count; index++)
			{
				var targetPart = targetVessel.parts[index];
				if (targetPart == null)
				{
					continue;
				}

				var kerbalEVA = targetPart.FindModuleImplementing<KerbalEVA>();
				if (kerbalEVA != null)
				{
					return kerbalEVA;
				}
			}

			return null;
		}

		/// <summary>
		/// Creates one looping 3D AudioSource on the kerbal's part the first time it is needed,
		/// then adds the owner bit. If the clip is missing it returns without setting any bit.
		/// </summary>
		private void playPowerSound(PowerSoundOwner owner)
		{
			if (owner == PowerSoundOwner.None || string.IsNullOrEmpty(powerSoundPath) ||
				part == null)
			{
				return;
			}

			if (powerAudioSource == null)
			{
				var audioClip = GameDatabase.Instance.GetAudioClip(powerSoundPath);
				if (audioClip == null)
				{
					debugLog("Unable to load power sound: " + powerSoundPath);
					return;
				}

				powerAudioSource = part.gameObject.AddComponent<AudioSource>();
				powerAudioSource.clip = audioClip;
				powerAudioSource.loop = true;
				powerAudioSource.playOnAwake = false;
				powerAudioSource.dopplerLevel = 0f;
				powerAudioSource.spatialBlend = 1f;
				powerAudioSource.rolloffMode = AudioRolloffMode.Logarithmic;
				powerAudioSource.minDistance = 1f;
				powerAudioSource.maxDistance = 20f;
			}

			// Ownership is ORed together so overlapping effects share one loop.
			powerSoundOwners |= owner;
			powerAudioSource.pitch = powerSoundPitch;
			AudioFX.SetSourceVolume(
				powerAudioSource,
				powerSoundVolume,
				AudioFX.AudioChannel.Ship);
			if (!powerAudioSource.isPlaying)
			{
				powerAudioSource.Play();
			}
		}

		/// <summary>
		/// Clears one owner's bit. With Lift and Levitate both running, finishing Lift keeps the
		/// loop playing until Levitate also ends.
		/// </summary>
		private void stopPowerSound(PowerSoundOwner owner)
		{
			powerSoundOwners &= ~owner;
			if (powerSoundOwners != PowerSoundOwner.None)
			{
				return;
			}

			if (powerAudioSource != null && powerAudioSource.isPlaying)
			{
				powerAudioSource.Stop();
			}
		}

		/// <summary>
		/// Stops the loop and drops every owner at once, for teardown paths that end all powers.
		/// </summary>
		private void stopPowerSound()
		{
			if (powerAudioSource != null && powerAudioSource.isPlaying)
			{
				powerAudioSource.Stop();
			}
			powerSoundOwners = PowerSoundOwner.None;
		}

		/// <summary>
		/// Runs the full stop before removing the component, so no owner bits point to a destroyed
		/// source.
		/// </summary>
		private void destroyPowerAudioSource()
		{
			stopPowerSound();
			if (powerAudioSource != null)
			{
				Destroy(powerAudioSource);
			}
			powerAudioSource = null;
		}

		/// <summary>
		/// Availability follows the vessel situation, not gravity's strength. Orbiting, sub-orbital
		/// and escaping vessels lose Launch, Lift, Suspension Field and Levitate.
		/// </summary>
		private bool gravityRelativePowersAreAvailable()
		{
			if (part == null || part.vessel == null)
			{
				return false;
			}

			switch (part.vessel.situation)
			{
				case Vessel.Situations.ORBITING:
				case Vessel.Situations.SUB_ORBITAL:
				case Vessel.Situations.ESCAPING:
					return false;
				default:
					return true;
			}
		}

		/// <summary>
		/// Experience of the first crew member in the part, clamped to 0–5. With no crew it reports
		/// 0, which leaves only Push and Heft.
		/// </summary>
		private int getKerbalExperienceLevel()
		{
			if (part == null || part.protoModuleCrew == null ||
				part.protoModuleCrew.Count == 0 || part.protoModuleCrew[0] == null)
			{
				return 0;
			}

			return Math.Max(
				0,
				Math.Min(
					5,
					part.protoModuleCrew[0].experienceLevel));
		}

		/// <summary>
		/// Unlock levels for the primary powers: Push 0, Pull 1, Shove 3, Launch 4.
		/// </summary>
		private bool isPrimaryPowerUnlocked(GraviticsPower power)
		{
			var experienceLevel = getKerbalExperienceLevel();
			switch (power)
			{
				case GraviticsPower.Pull:
					return experienceLevel >= 1;
				case GraviticsPower.Shove:
					return experienceLevel >= 3;
				case GraviticsPower.Launch:
					return experienceLevel >= 4;
				case GraviticsPower.Push:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Clears toggles and ends running powers the current level does not allow. Thresholds are
		/// Pull 1, Lift and Levitate 2, Shove 3, Launch 4 and Suspension Field 5.
		/// </summary>
		private void enforcePowerProgression(bool refreshUI)
		{
			var experienceLevel = getKerbalExperienceLevel();
			var experienceChanged = experienceLevel != lastKerbalExperienceLevel;
			var selectionChanged = false;
			lastKerbalExperienceLevel = experienceLevel;

			// Previous values are left as they were, so updatePowerSelection in the same Update
			// sees the cleared toggle as an edit and refreshes the window.
			if (experienceLevel < 1 &&
				(powerPull || activePower == GraviticsPower.Pull))
			{
				powerPull = false;
				if (activePower == GraviticsPower.Pull)
				{
					finishPush("Pull locked by experience level");
				}
				selectionChanged = true;
			}
			if (experienceLevel < 2)
			{
				if (powerLift || liftIsActive)
				{
					finishLift("Lift locked by experience level");
					powerLift = false;
					selectionChanged = true;
				}
				if (powerLevitate || levitateIsActive)
				{
					finishLevitate("Levitate locked by experience level");
					powerLevitate = false;
					selectionChanged = true;
				}
			}
			if (experienceLevel < 3 &&
				(powerShove || activePower == GraviticsPower.Shove))
			{
				powerShove = false;
				if (activePower == GraviticsPower.Shove)
				{
					finishPush("Shove locked by experience level");
				}
				selectionChanged = true;
			}
			if (experienceLevel < 4 &&
				(powerLaunch || activePower == GraviticsPower.Launch))
			{
				powerLaunch = false;
				if (activePower == GraviticsPower.Launch)
				{
					finishPush("Launch locked by experience level");
				}
				selectionChanged = true;
			}
			if (experienceLevel < 5 && (powerSuspensionField || suspensionFieldIsActive))
			{
				finishSuspensionField("Suspension Field locked by experience level");
				powerSuspensionField = false;
				selectionChanged = true;
			}

			if (debugMode && experienceChanged)
			{
				debugLog("Kerbal experience level is " +
					experienceLevel.ToString() +
					"; power availability refreshed.");
			}
			if (refreshUI && (experienceChanged || selectionChanged))
			{
				updatePAW();
				refreshContextWindows();
			}
		}

		/// <summary>
		/// Clears and ends the gravity-relative powers once the situation rules them out, and
		/// refreshes the window only when availability or selection changed.
		/// </summary>
		private void enforceGravityRelativePowerAvailability()
		{
			var powersAreAvailable = gravityRelativePowersAreAvailable();
			var availabilityChanged = !gravityPowerAvailabilityInitialized ||
				powersAreAvailable != gravityPowersWereAvailable;
			gravityPowerAvailabilityInitialized = true;
			gravityPowersWereAvailable = powersAreAvailable;

			if (powersAreAvailable)
			{
				if (availabilityChanged)
				{
					updatePAW();
					refreshContextWindows();
				}
				return;
			}

			var selectionChanged = powerLaunch || powerLift || powerSuspensionField ||
				powerLevitate || activePower == GraviticsPower.Launch || liftIsActive ||
				suspensionFieldIsActive || levitateIsActive;
			if (!selectionChanged && !availabilityChanged)
			{
				return;
			}

			// Previous values are cleared together with the toggles, so updatePowerSelection does
			// not also treat these as player edits.
			if (selectionChanged)
			{
				powerLaunch = false;
				powerLift = false;
				powerSuspensionField = false;
				powerLevitate = false;
				previousPowerLaunch = false;
				previousPowerLift = false;
				previousPowerSuspensionField = false;
				previousPowerLevitate = false;
				if (activePower == GraviticsPower.Launch)
				{
					finishPush("Launch unavailable in zero gravity");
				}
				finishLift("Lift unavailable in zero gravity");
				finishSuspensionField("Suspension Field unavailable in zero gravity");
				finishLevitate("Levitate unavailable in zero gravity");
				debugLog("Gravity-relative powers disabled for vessel situation " +
					part.vessel.situation.ToString() + ".");
			}
			updatePAW();
			refreshContextWindows();
		}

		/// <summary>
		/// Proportional speed controller. At forcePercent 50 and target 0.1 m/s the goal is 0.05
		/// m/s, and a rising speed of 0.3 m/s with 0.5 s response gives −0.5 m/s², inside the ±2
		/// limit.
		/// </summary>
		private float calculateForceCorrectionAcceleration(
			float configuredTargetSpeed,
			float currentUpwardSpeed,
			float responseTime,
			float maximumCorrectionAcceleration)
		{
			var normalizedForce = Mathf.Clamp01(forcePercent / 100f);
			var forceAdjustedTargetSpeed = configuredTargetSpeed * normalizedForce;
			var correctionAcceleration =
				(forceAdjustedTargetSpeed - currentUpwardSpeed) / responseTime;
			return Mathf.Clamp(
				correctionAcceleration,
				-maximumCorrectionAcceleration,
				maximumCorrectionAcceleration);
		}

		/// <summary>
		/// Returns the reference rigidbody's speed along up. At forcePercent 0 it instead removes
		/// the vertical velocity component, either sign, from every part and returns 0. The
		/// controller then adds nothing and only gravity is cancelled, so the target holds its
		/// height.
		/// </summary>
		private float getForceControlledUpwardSpeed(
			Vessel targetVessel,
			Rigidbody referenceBody,
			Vector3 liftDirection)
		{
			var normalizedLiftDirection = liftDirection.normalized;
			var currentUpwardSpeed = Vector3.Dot(referenceBody.velocity, normalizedLiftDirection);
			if (forcePercent > 0f || targetVessel == null || targetVessel.parts == null)
			{
				return currentUpwardSpeed;
			}

			// At zero force, cancel each part's upward drift so the target
			// holds its height.
			for (var index = 0; index < targetVessel.parts.Count; index++)
			{
				var targetRigidbody = targetVessel.parts[index].rb;
				if (targetRigidbody == null)
				{
					continue;
				}

				var partUpwardSpeed = Vector3.Dot(
					targetRigidbody.velocity,
					normalizedLiftDirection);
				targetRigidbody.velocity -= normalizedLiftDirection * partUpwardSpeed;
			}

			return 0f;
		}

		/// <summary>
		/// forcePercent is clamped to 0–1 here as well, so a value set outside the slider still
		/// cannot raise the target speed.
		/// </summary>
		private float getForceAdjustedTargetSpeed(float configuredTargetSpeed)
		{
			return configuredTargetSpeed * Mathf.Clamp01(forcePercent / 100f);
		}

		/// <summary>
		/// Gravity plus correction, floored at 0. A large downward correction can only cancel
		/// support, never push down, and at g = 0 a negative correction applies nothing.
		/// </summary>
		protected virtual float calculateGravityCompensatedAcceleration(
			float gravityAcceleration,
			float velocityCorrectionAcceleration)
		{
			return Mathf.Max(0f, gravityAcceleration + velocityCorrectionAcceleration);
		}

		/// <summary>
		/// Adds force to every part with a rigidbody. Zero or negative acceleration and a zero
		/// direction apply nothing.
		/// </summary>
		protected virtual void applyVesselAcceleration(
			Vessel targetVessel,
			Vector3 direction,
			float acceleration)
		{
			if (targetVessel == null || targetVessel.parts == null ||
				direction.sqrMagnitude <= Mathf.Epsilon || acceleration <= 0f)
			{
				return;
			}

			var normalizedDirection = direction.normalized;
			var parts = targetVessel.parts;
			for (var index = 0; index < parts.Count; index++)
			{
				var targetPart = parts[index];
				if (targetPart == null || targetPart.rb == null)
				{
					continue;
				}

				// AddForce is mass-dependent. Multiplying by rigidbody mass makes each
				// part contribute the same acceleration, including disconnected parts.
				targetPart.rb.WakeUp();
				targetPart.rb.AddForce(
					normalizedDirection * (targetPart.rb.mass * acceleration),
					ForceMode.Force);
			}
		}

		/// <summary>
		/// Runs after animation and game logic each frame to turn the kerbal, the hovered part and
		/// the field targets blue again, and to move the starburst with its target.
		/// </summary>
		public void LateUpdate()
		{
			if (!canOperate())
			{
				return;
			}

			updatePushStarburstPose();

			if (kerbalIsHighlighted && part != null)
			{
				applyHighlight(part);
			}

			if (hoveredPart != null)
			{
				applyHighlight(hoveredPart);
			}
			applySuspensionFieldHighlights();
		}

		/// <summary>
		/// Ends all powers and highlights first, then destroys the beam, starburst and audio
		/// objects this module created, then unsubscribes from events.
		/// </summary>
		public void OnDestroy()
		{
			clearInteractionState();
			destroyGravioliumBeam();
			destroyLiftBeam();
			destroyGravioliumStarburst();
			destroyPowerAudioSource();

			if (!eventsSubscribed)
			{
				return;
			}

			GameEvents.onGamePause.Remove(onPaused);
			GameEvents.onGameUnpause.Remove(onUnpaused);
			GameEvents.onCrewBoardVessel.Remove(onCrewBoardVessel);
			GameEvents.onGameSceneLoadRequested.Remove(onGameSceneLoadRequested);
			GameEvents.OnGameSettingsApplied.Remove(onGameSettingsApplied);
			GameEvents.OnEVAConstructionMode.Remove(onEVAConstructionMode);
			eventsSubscribed = false;
		}

		public override string GetModuleDisplayName()
		{
			return Localizer.Format("#LOC_BLUESHIFT_evaGraviticsTitle");
		}

		public override string GetInfo()
		{
			return Localizer.Format("#LOC_BLUESHIFT_evaGraviticsDesc");
		}

		/// <summary>
		/// Visible only in flight with the kerbal gear active. Turning it off ends every power,
		/// Heft included, and restores all highlights.
		/// </summary>
		[KSPEvent(guiActive = true, guiActiveEditor = false, groupName = GraviticsGroupName, groupDisplayName = "#LOC_BLUESHIFT_evaGraviticsGroup", guiName = EnableEventName)]
		public void ToggleResonator()
		{
			if (!HighLogic.LoadedSceneIsFlight || !kerbalGearIsActive)
			{
				return;
			}

			graviticsEnabled = !graviticsEnabled;
			if (!graviticsEnabled)
			{
				clearInteractionState();
			}
			else
			{
				ensureKerbalHighlight();
			}

			updatePAW();
			refreshContextWindows();
		}

		private bool isValidPushTarget(Part targetPart)
		{
			return getPushTargetInvalidReason(targetPart) == null;
		}

		/// <summary>
		/// Push cooldown depends only on held time; mass and gravity are accepted so overrides can
		/// use them.
		/// </summary>
		protected virtual double calculatePushCooldown(
			double pushDuration,
			float targetMass,
			double localGravity)
		{
			return pushBaseCooldown + pushCooldownPerSecond * pushDuration;
		}

		protected virtual double calculatePullCooldown(
			double pullDuration,
			float targetMass,
			double localGravity)
		{
			return pullBaseCooldown + pullCooldownPerSecond * pullDuration;
		}

		/// <summary>
		/// Shove cooldown grows with how long the burst stayed active, which is its FX or force
		/// duration.
		/// </summary>
		protected virtual double calculateShoveCooldown(
			double activeDuration,
			float targetMass,
			double localGravity)
		{
			return shoveBaseCooldown + shoveCooldownPerSecond * activeDuration;
		}

		protected virtual double calculateLaunchCooldown(
			double activeDuration,
			float targetMass,
			double localGravity)
		{
			return launchBaseCooldown + launchCooldownPerSecond * activeDuration;
		}

		/// <summary>
		/// Lift cost grows with duration, mass to a power and local gravity. A 2 t target held 10 s
		/// at reference gravity gives 5 + 0.5 × 10 × 2^1.5 ≈ 19.1 s.
		/// </summary>
		protected virtual double calculateLiftCooldown(
			double activeDuration,
			float targetMass,
			double localGravity)
		{
			var normalizedGravity = Math.Max(0d, localGravity) / liftCooldownReferenceGravity;
			var massCostFactor = Math.Pow(
				Math.Max(0d, targetMass),
				liftCooldownMassExponent);
			return liftBaseCooldown + liftCooldownPerSecond * activeDuration *
				massCostFactor * normalizedGravity;
		}

		/// <summary>
		/// Picks the formula for activePower. Push and any unexpected value both use the Push
		/// formula.
		/// </summary>
		private double calculateActivePowerCooldown()
		{
			switch (activePower)
			{
				case GraviticsPower.Pull:
					return calculatePullCooldown(pushDuration, pushTargetMass, pushLocalGravity);
				case GraviticsPower.Shove:
					return calculateShoveCooldown(pushDuration, pushTargetMass, pushLocalGravity);
				case GraviticsPower.Launch:
					return calculateLaunchCooldown(pushDuration, pushTargetMass, pushLocalGravity);
				default:
					return calculatePushCooldown(pushDuration, pushTargetMass, pushLocalGravity);
			}
		}

		/// <summary>
		/// Starts the selected primary power on a part. It rechecks unlock level, cooldown and
		/// target, and for bursts it fixes the force direction now so later kerbal movement does
		/// not change it.
		/// </summary>
		private void beginPush(Part targetPart)
		{
			var selectedPower = getSelectedPower();
			var cooldown = getCooldownRemaining(selectedPower);
			var invalidReason = getPushTargetInvalidReason(targetPart);
			if (selectedPower == GraviticsPower.None || !isPrimaryPowerUnlocked(selectedPower) ||
				cooldown > 0d ||
				invalidReason != null)
			{
				debugLog(getPowerName(selectedPower) + " rejected. cooldown=" +
					cooldown.ToString("F2") + "s, target=" + invalidReason);
				return;
			}
			if (isBurstPower(selectedPower) &&
				!tryGetBurstDirection(selectedPower, targetPart, out burstDirection))
			{
				debugLog(getPowerName(selectedPower) +
					" rejected. Unable to determine the force direction.");
				return;
			}

			activePower = selectedPower;
			// −1 tells handleActivePowerPhysics to compute the burst frames on the first physics
			// step. 0 marks a continuous power.
			burstForceFramesRemaining = isBurstPower(selectedPower) ? -1 : 0;
			burstForcePerFrame = Vector3.zero;
			burstTargetPrepared = false;
			pushTarget = targetPart;
			pushIsActive = true;
			pushDuration = 0d;
			pushTargetMass = targetPart.vessel.GetTotalMass();
			pushLocalGravity = part.vessel.graviticAcceleration.magnitude;
			setHoveredPart(targetPart);
			playPowerSound(PowerSoundOwner.Primary);
			debugLog(getPowerName(activePower) + " started. target=" + getPartName(targetPart));
		}

		/// <summary>
		/// Writes the cooldown to the end time of whichever power was running, adding any Lift
		/// cooldown that the primary click cut short.
		/// </summary>
		private void finishPush(string reason = "interaction cleared")
		{
			stopPushBeam();
			stopPowerSound(PowerSoundOwner.Primary);

			// Also clears the Lift flag when idle. A flag left by a rejected beginPush is dropped
			// at the next physics step.
			if (!pushIsActive)
			{
				primaryCooldownIncludesLift = false;
				return;
			}

			var cooldown = 0d;
			var liftCooldownRemaining = 0d;
			if (pushDuration > 0d)
			{
				if (primaryCooldownIncludesLift)
				{
					// Preserve the remaining Lift cooldown when the primary
					// Push, Pull, Shove, or Launch effect ends.
					liftCooldownRemaining = getLiftCooldownRemaining();
				}
				// Push held 2 s gives 15 + 2 × 2 = 19 s. With 6 s of Lift cooldown left the total
				// is 25 s, and Lift's end time is moved to the same point.
				cooldown = calculateActivePowerCooldown() + liftCooldownRemaining;
				var cooldownEndUT = Planetarium.GetUniversalTime() + Math.Max(0d, cooldown);
				if (activePower == GraviticsPower.Pull)
				{
					pullCooldownEndUT = cooldownEndUT;
				}
				else if (activePower == GraviticsPower.Shove)
				{
					shoveCooldownEndUT = cooldownEndUT;
				}
				else if (activePower == GraviticsPower.Launch)
				{
					launchCooldownEndUT = cooldownEndUT;
				}
				else
				{
					pushCooldownEndUT = cooldownEndUT;
				}
				if (primaryCooldownIncludesLift)
				{
					liftCooldownEndUT = cooldownEndUT;
				}
			}

			debugLog(getPowerName(activePower) + " stopped. reason=" + reason + ", duration=" +
				pushDuration.ToString("F3") + "s, cooldown=" + cooldown.ToString("F2") +
				"s, Lift contribution=" + liftCooldownRemaining.ToString("F2") + "s");
			pushTarget = null;
			pushIsActive = false;
			activePower = GraviticsPower.None;
			burstDirection = Vector3.zero;
			burstForcePerFrame = Vector3.zero;
			burstForceFramesRemaining = 0;
			burstTargetPrepared = false;
			pushDuration = 0d;
			pushTargetMass = 0f;
			pushLocalGravity = 0d;
			primaryCooldownIncludesLift = false;
			clearHoveredPart();
		}

		/// <summary>
		/// Starts Lift on the clicked part's vessel. It needs experience level 2, no Lift cooldown
		/// and a target that passes the Lift checks.
		/// </summary>
		private void beginLift(Part targetPart)
		{
			var cooldownRemaining = getLiftCooldownRemaining();
			var invalidReason = getLiftTargetInvalidReason(targetPart);
			if (!(powerLift && getKerbalExperienceLevel() >= 2 &&
				cooldownRemaining <= 0d) || invalidReason != null)
			{
				debugLog("Lift rejected. cooldown=" + cooldownRemaining.ToString("F2") +
					"s, target=" + invalidReason);
				return;
			}

			liftTarget = targetPart;
			liftIsActive = true;
			liftActiveDuration = 0d;
			liftTargetMass = targetPart.vessel.GetTotalMass();
			liftLocalGravity = targetPart.vessel.graviticAcceleration.magnitude;
			setHoveredPart(targetPart);
			playPowerSound(PowerSoundOwner.Lift);
			debugLog("Lift started. target=" + getPartName(targetPart) +
				", vesselParts=" + targetPart.vessel.parts.Count.ToString() +
				", mass=" + liftTargetMass.ToString("F3") + "t");
		}

		/// <summary>
		/// Stops the lift beam and the Lift sound bit. If Lift ran at least one physics frame, it
		/// writes the cooldown from calculateLiftCooldown.
		/// </summary>
		private void finishLift(string reason = "interaction cleared")
		{
			stopLiftBeam();
			stopPowerSound(PowerSoundOwner.Lift);

			if (!liftIsActive)
			{
				return;
			}

			var cooldown = 0d;
			if (liftActiveDuration > 0d)
			{
				cooldown = calculateLiftCooldown(
					liftActiveDuration,
					liftTargetMass,
					liftLocalGravity);
				liftCooldownEndUT = Planetarium.GetUniversalTime() + Math.Max(0d, cooldown);
			}

			debugLog("Lift stopped. reason=" + reason + ", duration=" +
				liftActiveDuration.ToString("F3") + "s, cooldown=" +
				cooldown.ToString("F2") + "s");
			liftTarget = null;
			liftIsActive = false;
			liftActiveDuration = 0d;
			liftTargetMass = 0f;
			liftLocalGravity = 0d;
			clearHoveredPart();
		}

		/// <summary>
		/// Each remaining time is end time minus now, floored at 0, so past end times read as
		/// ready.
		/// </summary>
		private double getPushCooldownRemaining()
		{
			return Math.Max(0d, pushCooldownEndUT - Planetarium.GetUniversalTime());
		}

		private double getPullCooldownRemaining()
		{
			return Math.Max(0d, pullCooldownEndUT - Planetarium.GetUniversalTime());
		}

		private double getShoveCooldownRemaining()
		{
			return Math.Max(0d, shoveCooldownEndUT - Planetarium.GetUniversalTime());
		}

		private double getLaunchCooldownRemaining()
		{
			return Math.Max(0d, launchCooldownEndUT - Planetarium.GetUniversalTime());
		}

		private double getCooldownRemaining(GraviticsPower power)
		{
			switch (power)
			{
				case GraviticsPower.Push:
					return getPushCooldownRemaining();
				case GraviticsPower.Pull:
					return getPullCooldownRemaining();
				case GraviticsPower.Shove:
					return getShoveCooldownRemaining();
				case GraviticsPower.Launch:
					return getLaunchCooldownRemaining();
				default:
					return 0d;
			}
		}

		private double getSelectedCooldownRemaining()
		{
			return getCooldownRemaining(getSelectedPower());
		}

		private double getLiftCooldownRemaining()
		{
			return Math.Max(0d, liftCooldownEndUT - Planetarium.GetUniversalTime());
		}

		private double getSuspensionFieldCooldownRemaining()
		{
			return Math.Max(
				0d,
				suspensionFieldCooldownEndUT - Planetarium.GetUniversalTime());
		}

		private double getLevitateCooldownRemaining()
		{
			return Math.Max(0d, levitateCooldownEndUT - Planetarium.GetUniversalTime());
		}

		private double getHeftCooldownRemaining()
		{
			return Math.Max(0d, heftCooldownEndUT - Planetarium.GetUniversalTime());
		}

		/// <summary>
		/// The status line shows the largest of the eight cooldowns while idle or disabled.
		/// </summary>
		private double getLongestCooldownRemaining()
		{
			return Math.Max(
				getHeftCooldownRemaining(),
				Math.Max(
				getLevitateCooldownRemaining(),
				Math.Max(
				getSuspensionFieldCooldownRemaining(),
				Math.Max(
					getLiftCooldownRemaining(),
					Math.Max(
						getLaunchCooldownRemaining(),
						Math.Max(getShoveCooldownRemaining(), Math.Max(getPullCooldownRemaining(),
							getPushCooldownRemaining())))))));
		}

		/// <summary>
		/// Called every physics frame. It recomputes the aim point and palm, and restarts or
		/// retargets the beam only when it is not playing for this target or the nearer palm
		/// changed.
		/// </summary>
		private void showPushBeam()
		{
			if (pushTarget == null)
			{
				return;
			}

			ensureGravioliumBeam();
			if (gravioliumBeam == null)
			{
				return;
			}

			pushBeamTargetOffset = getVisibleCenterOffset(pushTarget);
			var targetPosition = pushTarget.transform.TransformPoint(pushBeamTargetOffset);
			var selectedSource = selectKerbalBeamSource(targetPosition);
			if (selectedSource == null)
			{
				return;
			}

			var effectIsActive = gravioliumBeam.IsPlaying && beamTarget == pushTarget;
			var sourceChanged = beamSourceTransform != selectedSource;
			beamSourceTransform = selectedSource;
			if (effectIsActive && !sourceChanged)
			{
				return;
			}

			beamTarget = pushTarget;
			// The starburst impact point is recomputed only when the beam starts or switches palm,
			// and between those moments it stays fixed in the target's local space.
			var initialSourcePosition = beamSourceTransform.position;
			// The starburst uses the physical surface nearest the emitter, while
			// its pose remains informed by the retained visible beam center.
			pushStarburstTargetOffset = getBeamImpactOffset(
				pushTarget,
				initialSourcePosition,
				pushBeamTargetOffset);
			// A playing beam only has its endpoints moved, so the effect is not restarted when the
			// kerbal switches hands.
			if (effectIsActive)
			{
				gravioliumBeam.SetEndpoints(
					beamSourceTransform,
					Vector3.zero,
					pushTarget.transform,
					pushBeamTargetOffset);
			}
			else
			{
				gravioliumBeam.Play(
					beamSourceTransform,
					Vector3.zero,
					pushTarget.transform,
					pushBeamTargetOffset,
					gravioliumBeamSettings);
			}
		}

		/// <summary>
		/// Places the starburst at the stored impact offset, facing along the palm-to-impact
		/// direction. It does nothing when disabled in settings or before the beam has chosen a
		/// source.
		/// </summary>
		private void showPushStarburst()
		{
			if (!pushStarburstSettings.enabled || pushTarget == null ||
				beamSourceTransform == null)
			{
				return;
			}

			ensureGravioliumStarburst();
			if (gravioliumStarburst == null)
			{
				return;
			}

			var targetPosition = pushTarget.transform.TransformPoint(pushStarburstTargetOffset);
			var emissionDirection = targetPosition - beamSourceTransform.position;
			if (emissionDirection.sqrMagnitude <= Mathf.Epsilon)
			{
				return;
			}

			// Pull the starburst slightly toward the emitter, off the target's surface.
			targetPosition -= emissionDirection.normalized *
				0.01f;

			if (gravioliumStarburst.IsPlaying)
			{
				gravioliumStarburst.SetPose(targetPosition, emissionDirection);
			}
			else
			{
				gravioliumStarburst.Play(
					targetPosition,
					emissionDirection,
					pushStarburstSettings);
			}
		}

		/// <summary>
		/// Clearing beamTarget makes the next showPushBeam call Play again instead of SetEndpoints.
		/// </summary>
		private void stopPushBeam()
		{
			beamTarget = null;
			if (gravioliumBeam != null)
			{
				gravioliumBeam.StopEffect();
			}
			if (gravioliumStarburst != null)
			{
				gravioliumStarburst.StopEffect();
			}
		}

		/// <summary>
		/// Same logic as showPushBeam, using a separate beam object so a Lift and a primary power
		/// can show beams at once. Lift has no starburst.
		/// </summary>
		private void showLiftBeam()
		{
			if (liftTarget == null)
			{
				return;
			}

			ensureLiftBeam();
			if (liftBeam == null)
			{
				return;
			}

			liftBeamTargetOffset = getVisibleCenterOffset(liftTarget);
			var targetPosition = liftTarget.transform.TransformPoint(liftBeamTargetOffset);
			var selectedSource = selectKerbalBeamSource(targetPosition);
			if (selectedSource == null)
			{
				return;
			}

			var effectIsActive = liftBeam.IsPlaying && liftBeamTarget == liftTarget;
			var sourceChanged = liftBeamSourceTransform != selectedSource;
			liftBeamSourceTransform = selectedSource;
			if (effectIsActive && !sourceChanged)
			{
				return;
			}

			liftBeamTarget = liftTarget;
			if (effectIsActive)
			{
				liftBeam.SetEndpoints(
					liftBeamSourceTransform,
					Vector3.zero,
					liftTarget.transform,
					liftBeamTargetOffset);
			}
			else
			{
				liftBeam.Play(
					liftBeamSourceTransform,
					Vector3.zero,
					liftTarget.transform,
					liftBeamTargetOffset,
					gravioliumBeamSettings);
			}
		}

		private void stopLiftBeam()
		{
			liftBeamTarget = null;
			liftBeamSourceTransform = null;
			if (liftBeam != null)
			{
				liftBeam.StopEffect();
			}
		}

		/// <summary>
		/// Saves the kerbal's original highlight, enables stock highlighting, then applies the blue
		/// highlight. clearInteractionState later restores the saved values.
		/// </summary>
		private void ensureKerbalHighlight()
		{
			if (kerbalIsHighlighted || part == null)
			{
				return;
			}

			kerbalHighlight = captureHighlight(part);
			logHighlighterState("before stock compositor enable", true);
			enableStockHighlightingSystem();
			part.SetHighlight(false, false);
			part.RefreshHighlighter();
			applyHighlight(part);
			kerbalIsHighlighted = true;
			debugLog("Kerbal stock highlight enabled. highlightFX=" + GameSettings.HIGHLIGHT_FX +
				", inFlightHighlight=" + GameSettings.INFLIGHT_HIGHLIGHT);
			logHighlighterState("after stock compositor enable", true);
		}

		/// <summary>
		/// Only one hovered highlight exists. Changing target first restores the previous part's
		/// saved look, and passing null just clears it.
		/// </summary>
		private void setHoveredPart(Part targetPart)
		{
			if (hoveredPart == targetPart)
			{
				return;
			}

			clearHoveredPart();
			if (targetPart == null)
			{
				return;
			}

			hoveredPart = targetPart;
			hoveredPartHighlight = captureHighlight(targetPart);
			applyHighlight(targetPart);
		}

		/// <summary>
		/// The saved highlight is only used while hoveredPart is set, so it is not cleared here.
		/// </summary>
		private void clearHoveredPart()
		{
			if (hoveredPart != null)
			{
				restoreHighlight(hoveredPartHighlight);
			}

			hoveredPart = null;
		}

		/// <summary>
		/// Ends every power, Heft included, then restores the hovered and kerbal highlights in that
		/// order.
		/// </summary>
		private void clearInteractionState()
		{
			finishPush("interaction cleared");
			finishLift("interaction cleared");
			finishSuspensionField("interaction cleared");
			finishLevitate("interaction cleared");
			finishHeft("interaction cleared");

			clearHoveredPart();

			if (kerbalIsHighlighted)
			{
				restoreHighlight(kerbalHighlight);
				kerbalIsHighlighted = false;
			}
		}

		/// <summary>
		/// Records the part together with its highlight type and colour, so restoreHighlight can
		/// return to them later.
		/// </summary>
		private static GraviticsPartHighlight captureHighlight(Part highlightedPart)
		{
			return new GraviticsPartHighlight
			{
				highlightedPart = highlightedPart,
				highlightType = highlightedPart.highlightType,
				highlightColor = highlightedPart.highlightColor
			};
		}

		private static void applyHighlight(Part highlightedPart)
		{
			highlightedPart.SetHighlightColor(ElectricBlue);
			highlightedPart.SetHighlightType(Part.HighlightType.AlwaysOn);
			highlightedPart.SetHighlight(true, false);
		}

		/// <summary>
		/// Switches the highlight off before restoring colour and type, so the part keeps the
		/// highlight mode it had before.
		/// </summary>
		private static void restoreHighlight(GraviticsPartHighlight savedHighlight)
		{
			if (savedHighlight.highlightedPart == null)
			{
				return;
			}

			savedHighlight.highlightedPart.SetHighlight(false, false);
			savedHighlight.highlightedPart.SetHighlightColor(savedHighlight.highlightColor);
			savedHighlight.highlightedPart.SetHighlightType(savedHighlight.highlightType);
		}

		private bool canOperate()
		{
			return getOperatingBlocker() == null;
		}

		private static bool isPointerAvailable()
		{
			return getPointerBlocker() == null;
		}

		/// <summary>
		/// Push goes along the camera ray through the cursor, not from the kerbal. The direction
		/// changes as the mouse moves while the button is held.
		/// </summary>
		private bool tryGetCursorPushDirection(Part targetPart, out Vector3 pushDirection)
		{
			pushDirection = Vector3.zero;
			if (FlightCamera.fetch == null || FlightCamera.fetch.mainCamera == null)
			{
				return false;
			}

			var pointerRay = FlightCamera.fetch.mainCamera.ScreenPointToRay(Input.mousePosition);
			pushDirection = pointerRay.direction.normalized;

			// On a landed target, keep the cursor direction on the local
			// horizontal plane so the ray cannot point partly into the
			// surface and fling the target upward.
			if (targetPart != null && targetPart.vessel != null &&
				targetPart.vessel.LandedOrSplashed)
			{
				var gravity = ((Vector3)targetPart.vessel.graviticAcceleration).normalized;
				if (gravity.sqrMagnitude > Mathf.Epsilon)
				{
					var horizontalDirection = Vector3.ProjectOnPlane(pushDirection, gravity);
					// Example: a camera looking straight down at a landed target gives a ray with
					// almost no horizontal part, so the kerbal-to-target direction is flattened
					// and used.
					if (horizontalDirection.sqrMagnitude <= 0.0001f && part != null)
					{
						// A nearly vertical ray has no horizontal component.
						// Fall back to the direction from the Kerbal to the target.
						var operatorPosition = part.rb != null
							? part.rb.worldCenterOfMass
							: part.transform.position;
						var targetPosition = targetPart.rb != null
							? targetPart.rb.worldCenterOfMass
							: targetPart.transform.position;
						horizontalDirection = Vector3.ProjectOnPlane(
							targetPosition - operatorPosition,
							gravity);
					}
					if (horizontalDirection.sqrMagnitude > Mathf.Epsilon)
					{
						pushDirection = horizontalDirection.normalized;
					}
				}
			}

			return pushDirection.sqrMagnitude > Mathf.Epsilon;
		}

		/// <summary>
		/// Points from the target's centre of mass toward the kerbal and is recomputed each frame.
		/// It fails when the two centres coincide.
		/// </summary>
		private bool tryGetPullDirection(Part targetPart, out Vector3 pullDirection)
		{
			pullDirection = Vector3.zero;
			if (part == null || targetPart == null || targetPart.rb == null)
			{
				return false;
			}

			var operatorPosition = part.rb != null ? part.rb.worldCenterOfMass : part.transform.position;
			pullDirection = operatorPosition - targetPart.rb.worldCenterOfMass;
			return pullDirection.sqrMagnitude > Mathf.Epsilon;
		}

		/// <summary>
		/// Points from the kerbal to the target. beginPush reads it once for Shove and stores it.
		/// </summary>
		private bool tryGetShoveDirection(Part targetPart, out Vector3 shoveVector)
		{
			shoveVector = Vector3.zero;
			if (part == null || targetPart == null || targetPart.rb == null)
			{
				return false;
			}

			var operatorPosition = part.rb != null ? part.rb.worldCenterOfMass : part.transform.position;
			shoveVector = targetPart.rb.worldCenterOfMass - operatorPosition;
			return shoveVector.sqrMagnitude > Mathf.Epsilon;
		}

		/// <summary>
		/// Opposite to gravity. In zero gravity it uses the direction from the main body, then the
		/// part's own up axis. Launch and Lift both use it.
		/// </summary>
		private bool tryGetLaunchDirection(Part targetPart, out Vector3 launchVector)
		{
			launchVector = Vector3.zero;
			if (targetPart == null || targetPart.vessel == null)
			{
				return false;
			}

			var targetRigidbody = targetPart.rb != null
				? targetPart.rb
				: getLiftReferenceRigidbody(targetPart.vessel);
			if (targetRigidbody == null)
			{
				return false;
			}

			var gravity = (Vector3)targetPart.vessel.graviticAcceleration;
			if (gravity.sqrMagnitude > Mathf.Epsilon)
			{
				launchVector = -gravity.normalized;
				return true;
			}

			var body = targetPart.vessel.mainBody;
			if (body != null)
			{
				launchVector = targetRigidbody.worldCenterOfMass -
					(Vector3)body.position;
			}
			if (launchVector.sqrMagnitude <= Mathf.Epsilon)
			{
				launchVector = targetPart.transform.up;
			}
			return launchVector.sqrMagnitude > Mathf.Epsilon;
		}

		private bool tryGetBurstDirection(
			GraviticsPower power,
			Part targetPart,
			out Vector3 direction)
		{
			return power == GraviticsPower.Launch
				? tryGetLaunchDirection(targetPart, out direction)
				: tryGetShoveDirection(targetPart, out direction);
		}

		/// <summary>
		/// Pull and Push recompute their direction every frame, while bursts reuse the vector
		/// captured by beginPush. Any failure returns a reason for finishPush.
		/// </summary>
		private bool tryGetActiveForceDirection(
			Part targetPart,
			out Vector3 direction,
			out string failureReason)
		{
			direction = Vector3.zero;
			failureReason = null;
			if (activePower == GraviticsPower.Pull)
			{
				if (tryGetPullDirection(targetPart, out direction))
				{
					return true;
				}
				failureReason = "kerbal and target centers overlap";
				return false;
			}
			if (isBurstPower(activePower))
			{
				direction = burstDirection;
				if (direction.sqrMagnitude > Mathf.Epsilon)
				{
					return true;
				}
				failureReason = "captured " + getPowerName(activePower) +
					" direction is invalid";
				return false;
			}
			if (activePower == GraviticsPower.Push &&
				tryGetCursorPushDirection(targetPart, out direction))
			{
				return true;
			}
			failureReason = "flight camera unavailable";
			return false;
		}

		/// <summary>
		/// Resolves a conflict toward Launch, then Shove, then Pull, then Push.
		/// updatePowerSelection normally keeps only one set.
		/// </summary>
		private GraviticsPower getSelectedPower()
		{
			if (powerLaunch)
			{
				return GraviticsPower.Launch;
			}
			if (powerShove)
			{
				return GraviticsPower.Shove;
			}
			if (powerPull)
			{
				return GraviticsPower.Pull;
			}
			return powerPush ? GraviticsPower.Push : GraviticsPower.None;
		}

		/// <summary>
		/// For bursts this is total impulse in kN·s, which handleActivePowerPhysics spreads over
		/// frames. For Push and Pull it is force per frame in kN.
		/// </summary>
		private float getActiveForce()
		{
			if (activePower == GraviticsPower.Pull)
			{
				return pullForce;
			}
			if (activePower == GraviticsPower.Shove)
			{
				return shoveImpulse;
			}
			if (activePower == GraviticsPower.Launch)
			{
				return launchImpulse;
			}
			return pushForce;
		}

		private float getActiveBurstForceDuration()
		{
			return activePower == GraviticsPower.Launch
				? launchForceDuration
				: shoveForceDuration;
		}

		private float getActiveBurstFXDuration()
		{
			return activePower == GraviticsPower.Launch
				? launchFXDuration
				: shoveFXDuration;
		}

		private static bool isBurstPower(GraviticsPower power)
		{
			return power == GraviticsPower.Shove || power == GraviticsPower.Launch;
		}

		private static string getPowerName(GraviticsPower power)
		{
			switch (power)
			{
				case GraviticsPower.Push:
					return GraviticsPower.Push.ToString();
				case GraviticsPower.Pull:
					return GraviticsPower.Pull.ToString();
				case GraviticsPower.Shove:
					return GraviticsPower.Shove.ToString();
				case GraviticsPower.Launch:
					return GraviticsPower.Launch.ToString();
				default:
					return "Power";
			}
		}

		/// <summary>
		/// Finds toggle edits by comparing with the snapshot. A newly enabled primary toggle clears
		/// the others; for example, ticking Shove while Push is on turns Push off.
		/// </summary>
		private void updatePowerSelection()
		{
			var primarySelectionChanged = powerPush != previousPowerPush ||
				powerPull != previousPowerPull || powerShove != previousPowerShove ||
				powerLaunch != previousPowerLaunch;
			var liftSelectionChanged = powerLift != previousPowerLift;
			var suspensionSelectionChanged = powerSuspensionField != previousPowerSuspensionField;
			var levitateSelectionChanged = powerLevitate != previousPowerLevitate;
			var heftSelectionChanged = powerHeft != previousPowerHeft;

			if (!primarySelectionChanged && !liftSelectionChanged &&
				!suspensionSelectionChanged && !levitateSelectionChanged &&
				!heftSelectionChanged)
			{
				return;
			}

			if (primarySelectionChanged && powerLaunch && !previousPowerLaunch)
			{
				powerPush = false;
				powerPull = false;
				powerShove = false;
			}
			else if (primarySelectionChanged && powerShove && !previousPowerShove)
			{
				powerPush = false;
				powerPull = false;
				powerLaunch = false;
			}
			else if (primarySelectionChanged && powerPull && !previousPowerPull)
			{
				powerPush = false;
				powerShove = false;
				powerLaunch = false;
			}
			else if (primarySelectionChanged && powerPush && !previousPowerPush)
			{
				powerPull = false;
				powerShove = false;
				powerLaunch = false;
			}
			else if (powerPush)
			{
				powerPull = false;
				powerShove = false;
				powerLaunch = false;
			}
			else if (powerPull)
			{
				powerShove = false;
				powerLaunch = false;
			}
			else if (powerShove)
			{
				powerLaunch = false;
			}

			// Switching on Suspension Field drops Lift and starts the field at once. Switching on
			// Lift ends any running field.
			if (suspensionSelectionChanged && powerSuspensionField && !previousPowerSuspensionField)
			{
				powerLift = false;
				finishLift("Suspension Field selected");
				beginSuspensionField();
			}
			else if (liftSelectionChanged && powerLift && !previousPowerLift)
			{
				powerSuspensionField = false;
				finishSuspensionField("Lift selected");
			}
			else if (suspensionSelectionChanged && !powerSuspensionField)
			{
				finishSuspensionField("Suspension Field disabled from PAW");
			}
			if (levitateSelectionChanged && powerLevitate && !previousPowerLevitate)
			{
				beginLevitate();
			}
			else if (levitateSelectionChanged && !powerLevitate)
			{
				finishLevitate("Levitate disabled from PAW");
			}
			if (heftSelectionChanged && powerHeft && !previousPowerHeft)
			{
				beginHeft();
			}
			else if (heftSelectionChanged && !powerHeft)
			{
				finishHeft("Heft disabled from PAW");
			}
			// A running primary power whose toggle was just cleared or replaced ends, and its
			// cooldown is charged.
			if (pushIsActive && getSelectedPower() != activePower)
			{
				finishPush("power selection changed");
			}
			if (liftIsActive && !powerLift)
			{
				finishLift("Lift power disabled");
			}

			// The snapshot is taken after begin and finish calls, which may have cleared toggles,
			// so it matches what the window will show.
			previousPowerPush = powerPush;
			previousPowerPull = powerPull;
			previousPowerShove = powerShove;
			previousPowerLaunch = powerLaunch;
			previousPowerLift = powerLift;
			previousPowerSuspensionField = powerSuspensionField;
			previousPowerLevitate = powerLevitate;
			previousPowerHeft = powerHeft;
			debugLog("Selected primary power: " + getPowerName(getSelectedPower()) +
				", Lift=" + powerLift +
				", Suspension Field=" + powerSuspensionField +
				", Levitate=" + powerLevitate +
				", Heft=" + powerHeft);
			updatePAW();
			refreshContextWindows();
		}

		/// <summary>
		/// A primary click turns Lift off. finishLift has just written Lift's cooldown, so any
		/// positive remainder is flagged for finishPush to include.
		/// </summary>
		private void disableAuxiliaryPowersForPrimaryActivation()
		{
			primaryCooldownIncludesLift = false;
			var changed = false;
			if (powerLift)
			{
				powerLift = false;
				finishLift("primary power activated");
				primaryCooldownIncludesLift = getLiftCooldownRemaining() > 0d;
				changed = true;
			}
			if (!changed)
			{
				return;
			}

			previousPowerLift = powerLift;
			debugLog("Auxiliary powers disabled for " + getPowerName(getSelectedPower()) +
				" activation.");
			updatePAW();
			refreshContextWindows();
		}

		/// <summary>
		/// Creates the primary beam object under the kerbal's part on the same layer, and looks up
		/// the palm transforms at that moment.
		/// </summary>
		private void ensureGravioliumBeam()
		{
			if (gravioliumBeam != null || part == null)
			{
				return;
			}

			var beamObject = new GameObject("Graviolium Field Beam");
			beamObject.transform.SetParent(part.transform, false);
			beamObject.layer = part.gameObject.layer;
			gravioliumBeam = beamObject.AddComponent<RALNELORGravioliumBeam>();
			findKerbalBeamSources();
		}

		/// <summary>
		/// Separate beam object for Lift so it can play alongside the primary beam. It also looks
		/// up the palm transforms again.
		/// </summary>
		private void ensureLiftBeam()
		{
			if (liftBeam != null || part == null)
			{
				return;
			}

			var beamObject = new GameObject("Graviolium Lift Beam");
			beamObject.transform.SetParent(part.transform, false);
			beamObject.layer = part.gameObject.layer;
			liftBeam = beamObject.AddComponent<RALNELORGravioliumBeam>();
			findKerbalBeamSources();
		}

		/// <summary>
		/// The starburst object is created once and reused, and destroyGravioliumStarburst removes
		/// it.
		/// </summary>
		private void ensureGravioliumStarburst()
		{
			if (gravioliumStarburst != null || part == null)
			{
				return;
			}

			var burstObject = new GameObject("Graviolium Starburst");
			burstObject.transform.SetParent(part.transform, false);
			burstObject.layer = part.gameObject.layer;
			gravioliumStarburst = burstObject.AddComponent<RALNELORGravioliumStarburst>();
		}

		// Reapply the impact pose each LateUpdate so the starburst follows
		// the moving target.
		private void updatePushStarburstPose()
		{
			if (!pushIsActive || pushTarget == null || beamSourceTransform == null ||
				gravioliumStarburst == null || !gravioliumStarburst.IsPlaying)
			{
				return;
			}

			var targetPosition = pushTarget.transform.TransformPoint(pushStarburstTargetOffset);
			var emissionDirection = targetPosition - beamSourceTransform.position;
			if (emissionDirection.sqrMagnitude <= Mathf.Epsilon)
			{
				return;
			}

			targetPosition -= emissionDirection.normalized *
				0.01f;
			gravioliumStarburst.SetPose(targetPosition, emissionDirection);
		}

		/// <summary>
		/// Searches all child transforms, inactive ones included, for the named palm and wrist
		/// bones. It falls back to the wrists, and to the backpack or the part transform when no
		/// hand exists.
		/// </summary>
		private void findKerbalBeamSources()
		{
			Transform leftWrist = null;
			Transform rightWrist = null;
			var transforms = part.GetComponentsInChildren<Transform>(true);
			for (var index = 0; index < transforms.Length; index++)
			{
				switch (transforms[index].name)
				{
					case "bn_l_mid_a01":
						leftPalmTransform = transforms[index];
						break;
					case "bn_r_mid_a01":
						rightPalmTransform = transforms[index];
						break;
					case "bn_l_wrist01":
						leftWrist = transforms[index];
						break;
					case "bn_r_wrist01":
						rightWrist = transforms[index];
						break;
				}
			}
			if (leftPalmTransform == null)
			{
				leftPalmTransform = leftWrist;
			}
			if (rightPalmTransform == null)
			{
				rightPalmTransform = rightWrist;
			}

			var kerbalEVA = part.FindModuleImplementing<KerbalEVA>();
			beamSourceFallbackTransform = kerbalEVA != null && kerbalEVA.BackpackTransform != null
				? kerbalEVA.BackpackTransform
				: part.transform;
		}

		/// <summary>
		/// Uses one hand if only one was found, and the fallback transform if neither was.
		/// </summary>
		private Transform selectKerbalBeamSource(Vector3 targetPosition)
		{
			if (leftPalmTransform == null && rightPalmTransform == null)
			{
				return beamSourceFallbackTransform;
			}
			if (leftPalmTransform == null)
			{
				return rightPalmTransform;
			}
			if (rightPalmTransform == null)
			{
				return leftPalmTransform;
			}

			// Use whichever palm is nearer the target.
			var leftDistanceSquared = (leftPalmTransform.position - targetPosition)
				.sqrMagnitude;
			var rightDistanceSquared = (rightPalmTransform.position - targetPosition)
				.sqrMagnitude;
			return leftDistanceSquared <= rightDistanceSquared
				? leftPalmTransform
				: rightPalmTransform;
		}

		/// <summary>
		/// Returns the centre of the combined bounds of the part's enabled renderers, in the part's
		/// local space, skipping particle and line renderers. With no renderer it uses the
		/// rigidbody's centre of mass.
		/// </summary>
		private static Vector3 getVisibleCenterOffset(Part targetPart)
		{
			var renderers = targetPart.GetComponentsInChildren<Renderer>(false);
			var hasBounds = false;
			var targetBounds = new Bounds();
			for (var index = 0; index < renderers.Length; index++)
			{
				var targetRenderer = renderers[index];
				if (targetRenderer == null || !targetRenderer.enabled ||
					targetRenderer.GetType().Name == "ParticleSystemRenderer" ||
					targetRenderer is LineRenderer)
				{
					continue;
				}
				if (hasBounds)
				{
					targetBounds.Encapsulate(targetRenderer.bounds);
				}
				else
				{
					targetBounds = targetRenderer.bounds;
					hasBounds = true;
				}
			}

			var targetWorldPosition = hasBounds
				? targetBounds.center
				: targetPart.rb.worldCenterOfMass;
			return targetPart.transform.InverseTransformPoint(targetWorldPosition);
		}

		/// <summary>
		/// Casts from the palm toward the visible centre, reaching 0.5 m past it, against each
		/// enabled non-trigger collider on the target. The nearest hit becomes the impact point, or
		/// the centre if nothing is hit.
		/// </summary>
		private static Vector3 getBeamImpactOffset(
			Part targetPart,
			Vector3 sourcePosition,
			Vector3 targetCenterOffset)
		{
			var fallbackPosition = targetPart.transform.TransformPoint(targetCenterOffset);
			var sourceToTarget = fallbackPosition - sourcePosition;
			var distance = sourceToTarget.magnitude;
			if (distance <= Mathf.Epsilon)
			{
				return targetCenterOffset;
			}

			var beamRay = new Ray(sourcePosition, sourceToTarget / distance);
			var colliders = targetPart.GetComponentsInChildren<Collider>(false);
			var hasHit = false;
			var nearestHitDistance = float.MaxValue;
			var nearestImpactPosition = fallbackPosition;
			for (var index = 0; index < colliders.Length; index++)
			{
				var targetCollider = colliders[index];
				if (targetCollider == null || !targetCollider.enabled ||
					targetCollider.isTrigger)
				{
					continue;
				}

				RaycastHit hitInfo;
				if (targetCollider.Raycast(
					beamRay,
					out hitInfo,
					distance + 0.5f) &&
					hitInfo.distance < nearestHitDistance)
				{
					nearestHitDistance = hitInfo.distance;
					nearestImpactPosition = hitInfo.point;
					hasHit = true;
				}
			}

			return targetPart.transform.InverseTransformPoint(
				hasHit ? nearestImpactPosition : fallbackPosition);
		}

		/// <summary>
		/// Clears the beam and palm references together. The next ensureGravioliumBeam then looks
		/// up the hand transforms again.
		/// </summary>
		private void destroyGravioliumBeam()
		{
			if (gravioliumBeam == null)
			{
				return;
			}

			var beamObject = gravioliumBeam.gameObject;
			gravioliumBeam.StopEffect();
			gravioliumBeam = null;
			beamTarget = null;
			beamSourceTransform = null;
			leftPalmTransform = null;
			rightPalmTransform = null;
			beamSourceFallbackTransform = null;
			Destroy(beamObject);
		}

		private void destroyLiftBeam()
		{
			if (liftBeam == null)
			{
				return;
			}

			var beamObject = liftBeam.gameObject;
			liftBeam.StopEffect();
			liftBeam = null;
			liftBeamTarget = null;
			liftBeamSourceTransform = null;
			Destroy(beamObject);
		}

		private void destroyGravioliumStarburst()
		{
			if (gravioliumStarburst == null)
			{
				return;
			}

			var burstObject = gravioliumStarburst.gameObject;
			gravioliumStarburst.StopEffect();
			gravioliumStarburst = null;
			Destroy(burstObject);
		}

		/// <summary>
		/// Returns the first reason the module cannot act, or null. Checks run from scene and
		/// toggles down to the part, so logs name the earliest failing condition.
		/// </summary>
		private string getOperatingBlocker()
		{
			if (!HighLogic.LoadedSceneIsFlight)
			{
				return "not in flight";
			}
			if (!kerbalGearIsActive)
			{
				return "KerbalGear module inactive";
			}
			if (!graviticsEnabled)
			{
				return "gravitics disabled";
			}
			if (!enabled)
			{
				return "Unity behaviour disabled";
			}
			if (!moduleIsEnabled)
			{
				return "part module disabled";
			}
			if (gamePaused)
			{
				return "game paused";
			}
			if (MapView.MapIsEnabled)
			{
				return "map view enabled";
			}
			if (part == null)
			{
				return "EVA part missing";
			}
			if (part.vessel == null)
			{
				return "EVA vessel missing";
			}
			if (part.vessel != FlightGlobals.ActiveVessel)
			{
				return "EVA vessel is not active";
			}
			if (part.FindModuleImplementing<KerbalEVA>() == null)
			{
				return "KerbalEVA module missing";
			}

			return null;
		}

		/// <summary>
		/// Push and Pull need the left button held with the pointer free. Bursts continue
		/// regardless of the mouse until their duration ends.
		/// </summary>
		private bool canContinueActivePower()
		{
			if (!canOperate() || !isValidPushTarget(pushTarget))
			{
				return false;
			}

			return isBurstPower(activePower) || (Input.GetMouseButton(0) && isPointerAvailable());
		}

		/// <summary>
		/// Input locks from dialogs or the UI, or the pointer resting over a UI element, block
		/// clicks and hover targeting.
		/// </summary>
		private static string getPointerBlocker()
		{
			if (!InputLockManager.IsUnlocked(ControlTypes.UI_MAIN))
			{
				return "UI_MAIN locked";
			}
			if (!InputLockManager.IsUnlocked(ControlTypes.UI_DIALOGS))
			{
				return "UI_DIALOGS locked";
			}
			if (!InputLockManager.IsUnlocked(ControlTypes.EVA_INPUT))
			{
				return "EVA_INPUT locked";
			}
			if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
			{
				return "pointer over UI";
			}

			return null;
		}

		private string getPushTargetInvalidReason(Part targetPart)
		{
			return getTargetInvalidReason(targetPart, true);
		}

		/// <summary>
		/// Shared target checks for the primary powers and Lift. Lift passes false because it only
		/// needs some rigidbody in the vessel, not on the clicked part.
		/// </summary>
		private string getTargetInvalidReason(Part targetPart, bool requireTargetRigidbody)
		{
			if (targetPart == null)
			{
				return "no hovered part";
			}
			if (targetPart == part)
			{
				return "hovered part is the EVA kerbal";
			}
			if (targetPart.vessel == null)
			{
				return "target vessel missing";
			}
			if (part == null || targetPart.vessel == part.vessel)
			{
				return "target belongs to the EVA vessel";
			}
			if (!targetPart.vessel.loaded)
			{
				return "target vessel unloaded";
			}
			if (targetPart.vessel.packed)
			{
				return "target vessel packed";
			}
			if (targetPart.vessel.state == Vessel.State.DEAD)
			{
				return "target vessel dead";
			}
			if (targetPart.vessel.parts == null)
			{
				return "target part list missing";
			}
			if (targetPart.vessel.parts.Count == 0)
			{
				return "target vessel has no parts";
			}
			if (requireTargetRigidbody && targetPart.rb == null)
			{
				return "target rigidbody missing";
			}

			// Range is measured between part transforms. On a large vessel the clicked part's
			// position decides, not the vessel centre.
			var targetDistance = Vector3.Distance(
				part.transform.position,
				targetPart.transform.position);
			if (targetDistance > targetingRange)
			{
				return "target is " + targetDistance.ToString("F2") +
					"m away (range " + targetingRange.ToString("F2") + "m)";
			}

			return null;
		}

		private bool isValidLiftTarget(Part targetPart)
		{
			return getLiftTargetInvalidReason(targetPart) == null;
		}

		/// <summary>
		/// Adds Lift's own conditions to the shared checks: a rigidbody somewhere in the vessel and
		/// a total mass within liftMaxMass.
		/// </summary>
		private string getLiftTargetInvalidReason(Part targetPart)
		{
			var baseReason = getTargetInvalidReason(targetPart, false);
			if (baseReason != null)
			{
				return baseReason;
			}

			if (getLiftReferenceRigidbody(targetPart.vessel) == null)
			{
				return "target vessel has no rigidbody";
			}

			var targetMass = targetPart.vessel.GetTotalMass();
			if (targetMass > liftMaxMass)
			{
				return "target mass " + targetMass.ToString("F2") +
					"t exceeds Lift limit " + liftMaxMass.ToString("F2") + "t";
			}

			return null;
		}

		/// <summary>
		/// The first part with a rigidbody serves as the vessel's velocity reference for Lift,
		/// Suspension Field and Levitate.
		/// </summary>
		private static Rigidbody getLiftReferenceRigidbody(Vessel targetVessel)
		{
			if (targetVessel == null || targetVessel.parts == null)
			{
				return null;
			}

			var parts = targetVessel.parts;
			for (var index = 0; index < parts.Count; index++)
			{
				if (parts[index] != null && parts[index].rb != null)
				{
					return parts[index].rb;
				}
			}

			return null;
		}

		/// <summary>
		/// Posts a mass message when the vessel is too heavy, or the raw reason for any other
		/// failure.
		/// </summary>
		private void showLiftRejection(Part targetPart)
		{
			string liftTargetInvalidReason = getLiftTargetInvalidReason(targetPart);
			if (liftTargetInvalidReason == null)
			{
				return;
			}

			if (targetPart != null && targetPart.vessel != null &&
				targetPart.vessel.GetTotalMass() > liftMaxMass)
			{
				ScreenMessages.PostScreenMessage(
					Localizer.Format(
						"#LOC_BLUESHIFT_evaGraviticsLiftTooHeavy",
						targetPart.vessel.GetTotalMass().ToString("F2"),
						liftMaxMass.ToString("F2")),
					3f,
					ScreenMessageStyle.UPPER_LEFT);
			}
			else
			{
				ScreenMessages.PostScreenMessage(
					Localizer.Format(
						"#LOC_BLUESHIFT_evaGraviticsLiftInvalid",
						liftTargetInvalidReason),
					3f,
					ScreenMessageStyle.UPPER_LEFT);
			}
			debugLog("Lift rejected. " + liftTargetInvalidReason);
		}

		/// <summary>
		/// Follows the order of canContinueActivePower to name why a running power must stop.
		/// "unknown" is returned only when no check fails.
		/// </summary>
		private string getPushStopReason()
		{
			var operatingBlocker = getOperatingBlocker();
			if (operatingBlocker != null)
			{
				return "module blocked: " + operatingBlocker;
			}
			if (!isBurstPower(activePower))
			{
				if (!Input.GetMouseButton(0))
				{
					return "left mouse released";
				}
				var pointerBlocker = getPointerBlocker();
				if (pointerBlocker != null)
				{
					return "input blocked: " + pointerBlocker;
				}
			}
			var targetInvalidReason = getPushTargetInvalidReason(pushTarget);
			return targetInvalidReason != null ? "target invalid: " + targetInvalidReason : "unknown";
		}

		/// <summary>
		/// Builds a state string every frame in debug mode but logs it only when it changes, and
		/// logs hover changes separately.
		/// </summary>
		private void logDiagnosticState(Part rawHoveredPart)
		{
			if (!debugMode)
			{
				return;
			}

			string operatingBlocker = getOperatingBlocker();
			string pointerBlocker = getPointerBlocker();
			string state = "gravitics=" + graviticsEnabled +
				", powerPush=" + powerPush +
				", powerPull=" + powerPull +
				", powerShove=" + powerShove +
				", powerLaunch=" + powerLaunch +
				", powerLift=" + powerLift +
				", powerSuspensionField=" + powerSuspensionField +
				", powerLevitate=" + powerLevitate +
				", operating=" + (operatingBlocker ?? "ready") +
				", pointer=" + (pointerBlocker ?? "ready") +
				", cooldown=" + (getSelectedCooldownRemaining() > 0.0) +
				", activePower=" + getPowerName(activePower) +
				", applyingForce=" + pushIsActive +
				", lifting=" + liftIsActive +
				", liftCooldown=" + getLiftCooldownRemaining().ToString("F2") + "s" +
				", suspending=" + suspensionFieldIsActive +
				", suspensionTargets=" + suspensionFieldTargets.Count +
				", suspensionCooldown=" + getSuspensionFieldCooldownRemaining().ToString("F2") + "s" +
				", levitating=" + levitateIsActive +
				", levitateCooldown=" + getLevitateCooldownRemaining().ToString("F2") + "s";
			if (state != lastDiagnosticState)
			{
				lastDiagnosticState = state;
				debugLog("State: " + state);
			}

			logHighlighterState("runtime", false);

			if (rawHoveredPart == lastDiagnosticHoveredPart)
			{
				return;
			}

			lastDiagnosticHoveredPart = rawHoveredPart;
			debugLog("Hover changed. part=" + getPartName(rawHoveredPart) +
				", target=" + (getPushTargetInvalidReason(rawHoveredPart) ?? "valid"));
		}

		private static string getPartName(Part targetPart)
		{
			if (targetPart == null)
			{
				return "none";
			}

			return targetPart.partInfo != null ? targetPart.partInfo.name : targetPart.name;
		}

		private void debugLog(string message)
		{
			if (!debugMode)
			{
				return;
			}

			Debug.Log("[Blueshift:WBIEVAGravitics] " + message);
		}

		/// <summary>
		/// Finds every highlighting system each time it runs, which is every frame in debug mode.
		/// force writes the line even when it matches the last one.
		/// </summary>
		private void logHighlighterState(string reason, bool force)
		{
			if (!debugMode)
			{
				return;
			}

			var highlighter = part != null ? part.highlighter : null;
			var systems = UnityEngine.Object.FindObjectsOfType<HighlightingSystem>();
			var state = "partHighlighter=" + (highlighter != null) +
				", componentEnabled=" + (highlighter != null && highlighter.enabled) +
				", highlighted=" + (highlighter != null && highlighter.highlighted) +
				", highlightActive=" + (part != null && part.HighlightActive) +
				", rendererCount=" + (part != null && part.HighlightRenderer != null ? part.HighlightRenderer.Count : 0) +
				", configuredAA=" + GameSettings.ANTI_ALIASING +
				", runtimeAA=" + QualitySettings.antiAliasing +
				", systems=" + systems.Length;
			for (var index = 0; index < systems.Length; index++)
			{
				var system = systems[index];
				var camera = system.GetComponent<Camera>();
				state += ", [" + index + ":" + (camera != null ? camera.name : system.gameObject.name) +
					" enabled=" + system.enabled + " active=" + system.gameObject.activeInHierarchy +
					" supported=" + system.IsSupported + "]";
			}

			if (!force && state == lastHighlighterDiagnosticState)
			{
				return;
			}

			lastHighlighterDiagnosticState = state;
			debugLog("Highlight state (" + reason + "): " + state);
		}

		/// <summary>
		/// Does nothing when stock highlight effects are off in settings, so the blue highlight
		/// then depends on the game's own settings.
		/// </summary>
		private void enableStockHighlightingSystem()
		{
			if (!GameSettings.HIGHLIGHT_FX)
			{
				return;
			}

			// KSP stores a quality preset's nonzero antiAliasing value, but may
			// apply a zero before gameplay. Restore the configured runtime
			// value before creating or refreshing the optional FXAA input.
			if (QualitySettings.antiAliasing == 0 && GameSettings.ANTI_ALIASING > 0)
			{
				debugLog("Restoring runtime anti-aliasing from 0 to configured value " +
					GameSettings.ANTI_ALIASING + " for stock highlighting.");
				QualitySettings.antiAliasing = GameSettings.ANTI_ALIASING;
			}
			HighlightingSystem.FxEnabled = true;
		}

		/// <summary>
		/// Shows the toggle event only in flight with gear active. Power toggles appear under the
		/// same experience and gravity limits that enforcePowerProgression and
		/// enforceGravityRelativePowerAvailability apply.
		/// </summary>
		private void updatePAW()
		{
			if (Events != null && Events.Contains(ToggleEventName))
			{
				var toggleEvent = Events[ToggleEventName];
				var toggleVisible = HighLogic.LoadedSceneIsFlight && kerbalGearIsActive;
				toggleEvent.active = toggleVisible;
				toggleEvent.guiActive = toggleVisible;
				toggleEvent.guiName = Localizer.Format(graviticsEnabled ? DisableEventName : EnableEventName);
			}

			if (Fields != null)
			{
				var gravityRelativePowersAvailable =
					gravityRelativePowersAreAvailable();
				var experienceLevel = getKerbalExperienceLevel();
				Fields["graviticsStatus"].guiActive = kerbalGearIsActive;
				Fields["powerPush"].guiActive = kerbalGearIsActive && graviticsEnabled;
				Fields["powerPull"].guiActive = kerbalGearIsActive && graviticsEnabled &&
					experienceLevel >= 1;
				Fields["powerShove"].guiActive = kerbalGearIsActive && graviticsEnabled &&
					experienceLevel >= 3;
				Fields["powerLaunch"].guiActive = kerbalGearIsActive && graviticsEnabled &&
					experienceLevel >= 4 && gravityRelativePowersAvailable;
				Fields["powerLift"].guiActive = kerbalGearIsActive && graviticsEnabled &&
					experienceLevel >= 2 && gravityRelativePowersAvailable;
				Fields["powerSuspensionField"].guiActive = kerbalGearIsActive && graviticsEnabled &&
					experienceLevel >= 5 && gravityRelativePowersAvailable;
				Fields["powerLevitate"].guiActive = kerbalGearIsActive && graviticsEnabled &&
					experienceLevel >= 2 && gravityRelativePowersAvailable;
				Fields["powerHeft"].guiActive = kerbalGearIsActive && graviticsEnabled;
				Fields["forcePercent"].guiActive = kerbalGearIsActive && graviticsEnabled &&
					gravityRelativePowersAvailable &&
					(powerLift || powerSuspensionField || powerLevitate);
			}

			updateGraviticsStatus();
		}

		/// <summary>
		/// The status priority is the active primary power, then Lift, Suspension Field, Levitate
		/// and Heft. When idle it shows the longest cooldown, then which selected power is ready.
		/// </summary>
		private void updateGraviticsStatus()
		{
			if (Fields == null)
			{
				return;
			}

			var statusField = Fields["graviticsStatus"];
			if (!graviticsEnabled)
			{
				statusField.guiName = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsStatus");
				var longestCooldown = getLongestCooldownRemaining();
				graviticsStatus = longestCooldown > 0.0
					? Localizer.Format("#LOC_BLUESHIFT_evaGraviticsCooldown", longestCooldown.ToString("F1"))
					: Localizer.Format("#LOC_BLUESHIFT_disabled");
				return;
			}

			var selectedPower = getSelectedPower();
			if (pushIsActive)
			{
				var statusFieldName = "#LOC_BLUESHIFT_evaGraviticsPowerPush";
				var activeStatusName = "#LOC_BLUESHIFT_evaGraviticsPushing";
				if (activePower == GraviticsPower.Pull)
				{
					statusFieldName = "#LOC_BLUESHIFT_evaGraviticsPowerPull";
					activeStatusName = "#LOC_BLUESHIFT_evaGraviticsPulling";
				}
				else if (activePower == GraviticsPower.Shove)
				{
					statusFieldName = "#LOC_BLUESHIFT_evaGraviticsPowerShove";
					activeStatusName = "#LOC_BLUESHIFT_evaGraviticsShoving";
				}
				else if (activePower == GraviticsPower.Launch)
				{
					statusFieldName = "#LOC_BLUESHIFT_evaGraviticsPowerLaunch";
					activeStatusName = "#LOC_BLUESHIFT_evaGraviticsLaunching";
				}
				statusField.guiName = Localizer.Format(statusFieldName);
				graviticsStatus = Localizer.Format(activeStatusName);
			}
			else if (liftIsActive)
			{
				statusField.guiName = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsPowerLift");
				graviticsStatus = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsLifting");
			}
			else if (suspensionFieldIsActive)
			{
				statusField.guiName = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsPowerSuspensionField");
				graviticsStatus = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsSuspending");
			}
			else if (levitateIsActive)
			{
				statusField.guiName = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsPowerLevitate");
				graviticsStatus = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsLevitating");
			}
			else if (heftIsApplied)
			{
				statusField.guiName = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsPowerHeft");
				graviticsStatus = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsHeftActive");
			}
			else
			{
				var secondsRemaining = getLongestCooldownRemaining();
				if (secondsRemaining > 0.0)
				{
					statusField.guiName = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsStatus");
					graviticsStatus = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsCooldown", secondsRemaining.ToString("F1"));
				}
				else if (selectedPower == GraviticsPower.None && powerLift)
				{
					statusField.guiName = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsPowerLift");
					graviticsStatus = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsReady");
				}
				else if (selectedPower == GraviticsPower.None && powerSuspensionField)
				{
					statusField.guiName = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsPowerSuspensionField");
					graviticsStatus = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsReady");
				}
				else if (selectedPower == GraviticsPower.None && powerLevitate)
				{
					statusField.guiName = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsPowerLevitate");
					graviticsStatus = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsReady");
				}
				else if (selectedPower == GraviticsPower.None && powerHeft)
				{
					statusField.guiName = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsPowerHeft");
					graviticsStatus = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsReady");
				}
				else if (selectedPower == GraviticsPower.None)
				{
					statusField.guiName = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsStatus");
					graviticsStatus = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsReady");
				}
				else
				{
					var powerFieldName = "#LOC_BLUESHIFT_evaGraviticsPowerPush";
					if (selectedPower == GraviticsPower.Pull)
					{
						powerFieldName = "#LOC_BLUESHIFT_evaGraviticsPowerPull";
					}
					else if (selectedPower == GraviticsPower.Shove)
					{
						powerFieldName = "#LOC_BLUESHIFT_evaGraviticsPowerShove";
					}
					else if (selectedPower == GraviticsPower.Launch)
					{
						powerFieldName = "#LOC_BLUESHIFT_evaGraviticsPowerLaunch";
					}
					statusField.guiName = Localizer.Format(powerFieldName);
					graviticsStatus = Localizer.Format("#LOC_BLUESHIFT_evaGraviticsReady");
				}
			}
		}

		private void refreshContextWindows()
		{
			if (part != null)
			{
				MonoUtilities.RefreshContextWindows(part);
			}
		}

		/// <summary>
		/// Ends the physics powers on pause. Heft and its toggle stay, and gamePaused blocks new
		/// activations until unpause.
		/// </summary>
		private void onPaused()
		{
			gamePaused = true;
			finishPush("interaction cleared");
			finishLift("interaction cleared");
			finishSuspensionField("interaction cleared");
			finishLevitate("interaction cleared");
			clearHoveredPart();
		}

		private void onUnpaused()
		{
			gamePaused = false;
		}

		/// <summary>
		/// Only this part boarding a vessel ends Heft, with its cooldown. Boardings by other
		/// kerbals are ignored.
		/// </summary>
		private void onCrewBoardVessel(GameEvents.FromToAction<Part, Part> boardingAction)
		{
			if (boardingAction.from != part)
			{
				return;
			}

			finishHeft("kerbal boarded vessel");
		}

		/// <summary>
		/// Heft is ended with cooldown on any scene change except a reload into flight.
		/// </summary>
		private void onGameSceneLoadRequested(GameScenes requestedScene)
		{
			if (requestedScene != GameScenes.FLIGHT)
			{
				finishHeft("leaving flight scene");
			}
		}

		private void onGameSettingsApplied()
		{
			// Keep the currently playing loop synchronized with volume
			// changes from the settings menu.
			if (powerAudioSource != null)
			{
				AudioFX.SetSourceVolume(
					powerAudioSource,
					powerSoundVolume,
					AudioFX.AudioChannel.Ship);
			}
			debugLog("Game settings applied. highlightFX=" + GameSettings.HIGHLIGHT_FX +
				", inFlightHighlight=" + GameSettings.INFLIGHT_HIGHLIGHT +
				", qualityLevel=" + QualitySettings.GetQualityLevel() +
				", antiAliasing=" + QualitySettings.antiAliasing);
			logHighlighterState("game settings applied", true);
		}

		/// <summary>
		/// Re-fires the weight-limit event whenever construction mode changes while Heft is
		/// applied. For the active gravitics kerbal it also re-enables stock highlighting and the
		/// blue kerbal highlight.
		/// </summary>
		private void onEVAConstructionMode(bool constructionModeEnabled)
		{
			if (heftIsApplied)
			{
				GameEvents.OnCombinedConstructionWeightLimitChanged.Fire();
			}
			if (!graviticsEnabled || !kerbalGearIsActive || part == null ||
				part.vessel == null || part.vessel != FlightGlobals.ActiveVessel)
			{
				return;
			}

			var constructionController = EVAConstructionModeController.Instance;
			var previousPanelMode = EVAConstructionModeController.PanelMode.Construction;
			// Only an open panel in Cargo mode is switched. The finally block puts the earlier
			// mode back even if enabling highlighting throws.
			var temporarilyForceConstruction = constructionModeEnabled &&
				constructionController != null &&
				constructionController.IsOpen &&
				constructionController.panelMode ==
					EVAConstructionModeController.PanelMode.Cargo;
			try
			{
				if (temporarilyForceConstruction)
				{
					previousPanelMode = constructionController.panelMode;
					// Temporarily leave Cargo mode while the stock
					// highlighting system is enabled.
					constructionController.panelMode =
						EVAConstructionModeController
							.PanelMode.Construction;
				}

				enableStockHighlightingSystem();
			}
			finally
			{
				if (temporarilyForceConstruction)
				{
					constructionController.panelMode = previousPanelMode;
				}
			}
			part.SetHighlight(false, false);
			part.RefreshHighlighter();
			applyHighlight(part);
			kerbalIsHighlighted = true;
			debugLog("Kerbal highlight restored after EVA Construction mode " +
				(constructionModeEnabled ? "entered." : "exited."));
			logHighlighterState(
				"EVA Construction mode transition",
				true);
		}

		/// <summary>
		/// Primary powers that one click can start. None marks idle. Selection priority comes from
		/// getSelectedPower, not from these values.
		/// </summary>
		private enum GraviticsPower
		{
			None = 0,
			Push = 1,
			Pull = 2,
			Shove = 3,
			Launch = 4
		}

		/// <summary>
		/// Powers of two so several running powers can hold the shared sound at once, through
		/// bitwise OR and AND NOT.
		/// </summary>
		[Flags]
		private enum PowerSoundOwner
		{
			None = 0,
			Primary = 1,
			Lift = 2,
			SuspensionField = 4,
			Levitate = 8
		}
	}
}
