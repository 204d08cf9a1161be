/*
 * Tests of the lift, suspension field, levitate and heft powers of WBIEVAGravitics and of the
 * cooldowns each one leaves. Each test starts a new scene through the base class, sets a power's
 * flag, runs frames and hovers or holds the cursor on targets. It then checks velocities, heights,
 * highlights, status text, posted messages and cooldown end times against numbers built from mass,
 * duration and the frame count.
 */
using System;
using Expansions.Missions.Editor;
using UnityEngine;
using Xunit;

namespace Blueshift.Tests
{
	public class GravityPowerTests : GraviticsScene
	{
		/// <summary>
		/// The highlight colour that every vessel held by the suspension field must carry.
		/// </summary>
		private static readonly Color ElectricBlue = new Color(0f, 0.68f, 1f, 1f);

		/// <summary>
		/// Expected cooldown length: 5 s plus half of seconds × mass^1.5, times the ratio
		/// 9.81f/9.80665. For 4 s on 2 t, 2^1.5 ≈ 2.828, × 4 × 0.5 ≈ 5.657, × the ratio ≈ 5.659, so
		/// the cooldown is about 10.66 s.
		/// </summary>
		private static double liftCooldown(double seconds, double mass)
		{
			return 5d + 0.5d * seconds * Math.Pow(mass, 1.5d) * 9.81f / 9.80665f;
		}

		/// <summary>
		/// At level 2 the 6 t target is refused against a 5 t limit, while the 2 t crate rises at
		/// 50% force for 4 s, with the beam shown only while the lift runs.
		/// </summary>
		[Fact]
		public void LiftRaisesALightVesselAtTheScaledSpeedAndRefusesAHeavyOne()
		{
			startGravitics(2).powerLift = true;
			gravitics.forcePercent = 50f;
			gravitics.liftDuration = 4f;
			var heavy = addTarget("heavy", 6f, new Vector3(2f, 0f, 4f));
			var crate = addTarget("crate", 2f, new Vector3(0f, 0f, 4f));
			StandInHost.RunFrame();

			// The heavy target is tried first so that its refusal is the first posted message.
			holdOn(heavy, 1);
			release();
			Assert.Equal("Too heavy to lift: 6.00t is over the 5.00t limit", ScreenMessages.posted[0].message);

			holdOn(crate, 1);
			release();
			StandInHost.RunFrames(150);
			Assert.Equal(0.05f, crate.rb.velocity.y, 3);
			Assert.Equal(0f, heavy.rb.velocity.y, 3);
			Assert.True(effect<RALNELORGravioliumBeam>("Graviolium Lift Beam").IsPlaying);

			// The lift cooldown stays at zero until the lift ends. The upper bound of 4.02 s
			// allows one extra 0.02 s frame of lifting.
			runUntil(() => gravitics.liftCooldownEndUT > 0d);
			Assert.InRange(remaining(gravitics.liftCooldownEndUT), liftCooldown(4d, 2d), liftCooldown(4.02d, 2d));
			Assert.False(effect<RALNELORGravioliumBeam>("Graviolium Lift Beam").IsPlaying);
		}

		/// <summary>
		/// When push takes over from a running lift, push's cooldown is added after the lift's
		/// cooldown end, and the lift's end time is moved to match it.
		/// </summary>
		[Fact]
		public void ThePrimaryPowerThatCancelsLiftCarriesTheLiftCooldown()
		{
			startGravitics(2).powerLift = true;
			gravitics.liftDuration = 0.5f;
			var crate = addTarget("crate", 1f, new Vector3(0f, 0f, 4f));
			StandInHost.RunFrame();
			holdOn(crate, 1);
			release();
			runUntil(() => gravitics.liftCooldownEndUT > 0d);
			var liftCooldownEnd = gravitics.liftCooldownEndUT;

			gravitics.powerPush = true;
			StandInHost.RunFrame();
			holdOn(crate, 26);
			release();

			Assert.False(gravitics.powerLift);
			Assert.Equal(liftCooldownEnd + 15d + 2d * 0.5d, gravitics.pushCooldownEndUT, 3);
			Assert.Equal(gravitics.pushCooldownEndUT, gravitics.liftCooldownEndUT);
		}

		/// <summary>
		/// At level 5 the field has a 7 m radius. Light (3 m) and medium (about 4.24 m) are held.
		/// Heavy, also about 4.24 m away, is too heavy, and far, at 10 m, is out of range.
		/// </summary>
		[Fact]
		public void SuspensionFieldHoldsUpEveryLightVesselInItsRadiusAndChargesForTheWork()
		{
			startGravitics(5).suspensionFieldDuration = 1f;
			var light = addTarget("light", 1f, new Vector3(0f, 0f, 3f));
			var medium = addTarget("medium", 2f, new Vector3(3f, 0f, 3f));
			var heavy = addTarget("heavy", 6f, new Vector3(-3f, 0f, 3f));
			var far = addTarget("far", 1f, new Vector3(0f, 0f, 10f));

			gravitics.powerPush = true;
			gravitics.powerSuspensionField = true;
			StandInHost.RunFrame();
			// Medium stays hovered so that its highlight can be checked again once the cursor
			// leaves.
			Mouse.HoveredPart = medium;
			foreach (var held in new[] { light, medium })
			{
				Assert.Equal(Part.HighlightType.AlwaysOn, held.highlightType);
				Assert.Equal(ElectricBlue, held.highlightColor);
			}
			Assert.Equal(Part.HighlightType.OnMouseOver, heavy.highlightType);
			Assert.Equal("Suspending", gravitics.graviticsStatus);

			var frames = runUntil(() => gravitics.suspensionFieldCooldownEndUT > 0d);
			Assert.True(light.transform.position.y > 0.01f && medium.transform.position.y > 0.01f);
			Assert.Equal(0f, heavy.transform.position.y);
			Assert.Equal(0f, far.transform.position.y);
			Assert.Equal(Part.HighlightType.OnMouseOver, light.highlightType);
			// The work adds 1^1.5 + 2^1.5 for the two held vessels on each 0.02 s frame. With 50
			// frames this is 50 × 0.02 × 3.828 ≈ 3.83, so the cooldown is about 5 + 1.91.
			var work = frames * 0.02f * (1d + Math.Pow(2d, 1.5d)) * (9.81f / 9.80665f);
			Assert.Equal(5d + 0.5d * work, remaining(gravitics.suspensionFieldCooldownEndUT), 3);
			Mouse.HoveredPart = null;
			StandInHost.RunFrame();
			Assert.Equal(Part.HighlightType.OnMouseOver, medium.highlightType);

			// In a new scene with no targets in range, the field is switched back off and a
			// message naming the radius is posted.
			startGravitics(5).powerSuspensionField = true;
			StandInHost.RunFrame();
			Assert.False(gravitics.powerSuspensionField);
			Assert.Equal("No vessels light enough within 7.0m for the Suspension Field", ScreenMessages.posted[0].message);
		}

		[Fact]
		public void LevitateFloatsTheKerbalUpAtItsTargetSpeedAndSetsTheCooldownWhenItEnds()
		{
			startGravitics(2).powerLevitate = true;
			var eva = kerbal.FindModuleImplementing<KerbalEVA>();
			// After 50 frames at 0.2 m/s, the kerbal is about 0.2 m up and in the floating idle
			// state.
			StandInHost.RunFrames(51);

			Assert.Same(eva.st_idle_fl, eva.fsm.CurrentState);
			Assert.Equal(0.2f, kerbal.rb.velocity.y, 3);
			Assert.Equal(0.2f, kerbal.transform.position.y, 2);

			gravitics.powerLevitate = false;
			StandInHost.RunFrame();
			// Levitate is charged like a lift of the 0.094 t kerbal for 1 s: 0.094^1.5 ≈ 0.0288,
			// so the cooldown is about 5.014 s.
			Assert.Equal(liftCooldown(1d, 0.094d), remaining(gravitics.levitateCooldownEndUT), 4);
		}

		[Fact]
		public void HeftMultipliesTheConstructionWeightLimitUntilItsKerbalBoards()
		{
			// Heft needs no experience. It multiplies the construction weight limit by 15 from the
			// next frame.
			startGravitics(0).powerHeft = true;
			var baseLimit = EVAConstructionModeEditor.CombinedConstructionWeightLimit;
			StandInHost.RunFrame();
			Assert.Equal(baseLimit * 15d, EVAConstructionModeEditor.CombinedConstructionWeightLimit);
			Assert.Equal("Heft active", gravitics.graviticsStatus);

			var otherKerbal = addTarget("other", 0.094f, new Vector3(0f, 0f, 2f));
			// A boarding by some other kerbal must leave heft running.
			GameEvents.onCrewBoardVessel.Fire(new GameEvents.FromToAction<Part, Part>(otherKerbal, otherKerbal));
			Assert.Equal(baseLimit * 15d, EVAConstructionModeEditor.CombinedConstructionWeightLimit);

			// Only the boarding of heft's own kerbal restores the base limit and starts a flat 5 s
			// cooldown.
			GameEvents.onCrewBoardVessel.Fire(new GameEvents.FromToAction<Part, Part>(kerbal, otherKerbal));
			Assert.Equal(baseLimit, EVAConstructionModeEditor.CombinedConstructionWeightLimit);
			Assert.Equal(5d, remaining(gravitics.heftCooldownEndUT), 6);
		}

		[Fact]
		public void APowerAskedForDuringItsCooldownIsRefusedWithAMessage()
		{
			startGravitics(5);
			// These end times are absolute UT values, and the messages show them as 10.0, 20.0 and
			// 30.0 s remaining.
			gravitics.levitateCooldownEndUT = 10d;
			gravitics.suspensionFieldCooldownEndUT = 20d;
			gravitics.heftCooldownEndUT = 30d;
			gravitics.powerLevitate = true;
			gravitics.powerSuspensionField = true;
			gravitics.powerHeft = true;
			StandInHost.RunFrame();

			Assert.False(gravitics.powerLevitate || gravitics.powerSuspensionField || gravitics.powerHeft);
			var messages = string.Join("|", ScreenMessages.posted.ConvertAll(posted => posted.message));
			// The messages come in this fixed order, not in the order the flags were set.
			Assert.Equal("Suspension Field is cooling down: 20.0s|Levitate is cooling down: 10.0s|Heft is cooling down: 30.0s", messages);
		}
	}
}
