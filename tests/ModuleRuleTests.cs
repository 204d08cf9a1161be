/*
 * Tests of the module-wide rules of WBIEVAGravitics. They cover when gravitics can be switched on,
 * how powers exclude each other, experience locks, losing the gravity powers off the ground, the
 * part window's fields, the looping sound, pausing, and construction mode. Most tests use the base
 * class's scene; the first builds its scene step by step so that the activation and the loaded
 * scene can be varied.
 */
using Expansions.Missions.Editor;
using Highlighting;
using UnityEngine;
using Xunit;

namespace Blueshift.Tests
{
	public class ModuleRuleTests : GraviticsScene
	{
		[Fact]
		public void GraviticsTurnOnOnlyInFlightOnAnActivePartAndTurningThemOffEndsEveryPower()
		{
			// The module is set up without force_activate, so the first toggle hits an inactive
			// part.
			StandInHost.Reset();
			kerbal = StandInHost.CreateKerbal("Jebediah Kerman", 2, Vector3.zero);
			gravitics = (WBIEVAGravitics)kerbal.AddModule(shippedModuleNode);
			gravitics.OnStart(StartState.Landed);
			gravitics.ToggleResonator();
			Assert.False(gravitics.graviticsEnabled);
			kerbal.force_activate();
			// An active part outside the flight scene still cannot switch gravitics on.
			HighLogic.LoadedScene = GameScenes.SPACECENTER;
			gravitics.ToggleResonator();
			Assert.False(gravitics.graviticsEnabled);
			HighLogic.LoadedScene = GameScenes.FLIGHT;
			gravitics.ToggleResonator();
			Assert.True(gravitics.graviticsEnabled);

			// Push, levitate and heft run together. Switching gravitics off then ends all three,
			// each with a cooldown, restores the base weight limit and stops the field beam.
			gravitics.powerPush = true;
			gravitics.powerLevitate = true;
			gravitics.powerHeft = true;
			holdOn(addTarget("crate", 0.5f, new Vector3(0f, 0f, 4f)), 10);
			gravitics.ToggleResonator();

			Assert.False(gravitics.graviticsEnabled);
			Assert.True(gravitics.pushCooldownEndUT > 0d && gravitics.levitateCooldownEndUT > 0d && gravitics.heftCooldownEndUT > 0d);
			Assert.Equal(EVAConstructionModeEditor.BaseWeightLimit, EVAConstructionModeEditor.CombinedConstructionWeightLimit);
			Assert.False(effect<RALNELORGravioliumBeam>("Graviolium Field Beam").IsPlaying);

			// Deactivating the part switches gravitics off, and toggling again cannot bring them
			// back.
			gravitics.ToggleResonator();
			kerbal.deactivate();
			Assert.False(gravitics.graviticsEnabled);
			gravitics.ToggleResonator();
			Assert.False(gravitics.graviticsEnabled);
		}

		[Fact]
		public void OnePrimaryPowerAtATimeAndLiftAndSuspensionFieldExcludeEachOther()
		{
			// Push, pull and launch are primary powers: each newly set one clears the one before
			// it.
			startGravitics(5).powerPush = true;
			addTarget("crate", 1f, new Vector3(0f, 0f, 3f));
			StandInHost.RunFrame();
			gravitics.powerPull = true;
			StandInHost.RunFrame();
			Assert.False(gravitics.powerPush);
			gravitics.powerLaunch = true;
			StandInHost.RunFrame();
			Assert.False(gravitics.powerPull);
			Assert.True(gravitics.powerLaunch);

			// Lift and the suspension field clear each other in both directions. The cleared field
			// is charged a cooldown.
			gravitics.powerLift = true;
			StandInHost.RunFrame();
			gravitics.powerSuspensionField = true;
			StandInHost.RunFrame();
			Assert.False(gravitics.powerLift);
			Assert.Equal("Suspending", gravitics.graviticsStatus);
			gravitics.powerLift = true;
			StandInHost.RunFrame();
			Assert.False(gravitics.powerSuspensionField);
			Assert.True(gravitics.suspensionFieldCooldownEndUT > 0d);
		}

		[Fact]
		public void ExperienceLocksPowersAndALostLevelEndsTheRunningOne()
		{
			// At level 1 only pull of these five survives the first frame; the others are cleared.
			startGravitics(1).powerPull = true;
			gravitics.powerShove = true;
			gravitics.powerLift = true;
			gravitics.powerLevitate = true;
			gravitics.powerSuspensionField = true;
			StandInHost.RunFrame();
			Assert.False(gravitics.powerShove || gravitics.powerLift || gravitics.powerLevitate || gravitics.powerSuspensionField);
			Assert.True(gravitics.powerPull);

			holdOn(addTarget("crate", 0.5f, new Vector3(0f, 0f, 4f)), 10);
			// Dropping to level 0 ends the running pull. Its cooldown is 15 s plus twice the 0.2
			// m/s the crate reached, which is 1 m/s² over ten 0.02 s frames.
			kerbal.protoModuleCrew[0].experienceLevel = 0;
			StandInHost.RunFrame();
			Assert.False(gravitics.powerPull);
			Assert.Equal(15d + 2d * 0.2d, remaining(gravitics.pullCooldownEndUT), 3);
		}

		[Fact]
		public void AnOrbitingKerbalLosesTheGravityPowers()
		{
			startGravitics(5).powerLift = true;
			var crate = addTarget("crate", 1f, new Vector3(0f, 0f, 4f));
			StandInHost.RunFrame();
			holdOn(crate, 1);
			release();
			StandInHost.RunFrames(10);

			// Once the vessel is orbiting, the running lift ends with a cooldown, launch is
			// refused, the lift toggle is hidden and levitate is refused.
			kerbal.vessel.situation = Vessel.Situations.ORBITING;
			gravitics.powerLaunch = true;
			StandInHost.RunFrame();
			Assert.False(gravitics.powerLift || gravitics.powerLaunch);
			Assert.True(gravitics.liftCooldownEndUT > 0d);
			Assert.False(gravitics.Fields["powerLift"].guiActive);
			gravitics.powerLevitate = true;
			StandInHost.RunFrame();
			Assert.False(gravitics.powerLevitate);
		}

		[Fact]
		public void ThePartWindowShowsTheLocalisedStatusAndThePowersOfTheLevelAndGravity()
		{
			// At level 2 with gravitics on, the window shows five power toggles and hides the
			// higher-level ones and the force slider.
			startGravitics(2);
			Assert.Equal("Disable Gravitics", gravitics.Events["ToggleResonator"].guiName);
			Assert.Equal("Gravitics", gravitics.Fields["graviticsStatus"].guiName);
			Assert.Equal("Ready", gravitics.graviticsStatus);
			foreach (var shown in new[] { "powerPush", "powerPull", "powerLift", "powerLevitate", "powerHeft" })
			{
				Assert.True(gravitics.Fields[shown].guiActive, shown);
			}
			foreach (var hidden in new[] { "powerShove", "powerLaunch", "powerSuspensionField", "forcePercent" })
			{
				Assert.False(gravitics.Fields[hidden].guiActive, hidden);
			}

			// The force slider appears only with lift, and the status label then takes the power's
			// name.
			gravitics.powerLift = true;
			StandInHost.RunFrame();
			Assert.True(gravitics.Fields["forcePercent"].guiActive);
			Assert.Equal("Lift", gravitics.Fields["graviticsStatus"].guiName);

			// Sub-orbital flight is enough to hide levitate.
			kerbal.vessel.situation = Vessel.Situations.SUB_ORBITAL;
			StandInHost.RunFrame();
			Assert.False(gravitics.Fields["powerLevitate"].guiActive);

			// While disabled with a cooldown pending, the status shows the longest remaining time
			// to one decimal (12.34 s becomes 12.3s), and push is hidden.
			gravitics.pushCooldownEndUT = Planetarium.GetUniversalTime() + 12.34d;
			gravitics.ToggleResonator();
			Assert.Equal("Enable Gravitics", gravitics.Events["ToggleResonator"].guiName);
			Assert.Equal("Cooling down: 12.3s", gravitics.graviticsStatus);
			Assert.False(gravitics.Fields["powerPush"].guiActive);
		}

		[Fact]
		public void ThePowerSoundLoopsWhileAnyPowerRuns()
		{
			// The sound is a looping AudioSource on the kerbal.
			startGravitics(2).powerLevitate = true;
			StandInHost.RunFrame();
			var sound = kerbal.GetComponent<AudioSource>();
			Assert.True(sound.isPlaying && sound.loop);
			Assert.Equal("PrivaLin/Blueshift/FX/gravioliumBeam", sound.clip.name);

			// A push started and released while levitate runs leaves the sound playing. The sound
			// stops only when levitate, the last running power, ends.
			gravitics.powerPush = true;
			holdOn(addTarget("crate", 0.5f, new Vector3(0f, 0f, 4f)), 5);
			release();
			Assert.True(sound.isPlaying);

			gravitics.powerLevitate = false;
			StandInHost.RunFrame();
			Assert.False(sound.isPlaying);
		}

		[Fact]
		public void PauseEndsTheTimedPowersButNotHeftAndConstructionModeHighlightsTheKerbalAgain()
		{
			// Pausing ends the held push and charges its cooldown from the 0.2 m/s reached, but
			// heft keeps the ×15 limit.
			startGravitics(0).powerPush = true;
			gravitics.powerHeft = true;
			holdOn(addTarget("crate", 0.5f, new Vector3(0f, 0f, 4f)), 11);
			GameEvents.onGamePause.Fire();
			Assert.Equal(15d + 2d * 0.2d, remaining(gravitics.pushCooldownEndUT), 3);
			Assert.Equal(EVAConstructionModeEditor.BaseWeightLimit * 15d, EVAConstructionModeEditor.CombinedConstructionWeightLimit);
			GameEvents.onGameUnpause.Fire();

			// The kerbal's highlight and the highlight effects are turned off first, so the
			// assertions show that opening construction mode turns them back on without changing
			// the panel mode.
			kerbal.SetHighlight(false, false);
			kerbal.SetHighlightType(Part.HighlightType.OnMouseOver);
			HighlightingSystem.FxEnabled = false;
			EVAConstructionModeController.Instance = new EVAConstructionModeController { IsOpen = true, panelMode = EVAConstructionModeController.PanelMode.Cargo };
			GameEvents.OnEVAConstructionMode.Fire(true);

			Assert.True(kerbal.HighlightActive && HighlightingSystem.FxEnabled);
			Assert.Equal(Part.HighlightType.AlwaysOn, kerbal.highlightType);
			Assert.Equal(EVAConstructionModeController.PanelMode.Cargo, EVAConstructionModeController.Instance.panelMode);
		}
	}
}
