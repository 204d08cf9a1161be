/*
 * Tests of the primary powers push, pull, shove and launch, and of the targets and conditions
 * under which no power acts. Each test holds the cursor on a target for some frames. It then
 * checks the target's velocity against force × frames ÷ mass and checks the cooldown, which grows
 * with the speed the target reached.
 */
using UnityEngine;
using Xunit;

namespace Blueshift.Tests
{
	public class PrimaryPowerTests : GraviticsScene
	{
		[Fact]
		public void PushMovesTheHeldPartAlongTheCursorKeptHorizontalAndSetsTheCooldownOnRelease()
		{
			startGravitics(0).powerPush = true;
			var crate = addTarget("crate", 0.5f, new Vector3(0f, 0f, 4f));

			holdOn(crate, 50);
			Assert.True(effect<RALNELORGravioliumBeam>("Graviolium Field Beam").IsPlaying);
			Assert.True(effect<RALNELORGravioliumStarburst>("Graviolium Starburst").IsPlaying);
			Assert.Equal("Pushing", gravitics.graviticsStatus);
			release();

			// 49 physics frames of 0.5 kN on 0.5 t: the camera looks down at the crate, yet the
			// whole push stays horizontal.
			Assert.Equal(0.98f, crate.rb.velocity.z, 3);
			Assert.Equal(0f, crate.rb.velocity.x, 3);
			// The push cooldown is 15 s plus twice the 0.98 m/s reached.
			Assert.Equal(15d + 2d * 0.98d, remaining(gravitics.pushCooldownEndUT), 3);
			Assert.False(effect<RALNELORGravioliumBeam>("Graviolium Field Beam").IsPlaying);
			Assert.False(effect<RALNELORGravioliumStarburst>("Graviolium Starburst").IsPlaying);
		}

		[Fact]
		public void PullDrawsThePartTowardTheKerbal()
		{
			// The crate is 5 m away at (3, 0, 4). After 25 frames of 1 m/s² it moves at 0.5 m/s
			// along (-0.6, -0.8), straight back toward the kerbal.
			startGravitics(1).powerPull = true;
			var crate = addTarget("crate", 0.5f, new Vector3(3f, 0f, 4f));

			holdOn(crate, 26);

			Assert.Equal(0.5f, crate.rb.velocity.magnitude, 3);
			Assert.Equal(-0.6f, crate.rb.velocity.normalized.x, 3);
			Assert.Equal(-0.8f, crate.rb.velocity.normalized.z, 3);
		}

		[Fact]
		public void ShoveSpreadsItsImpulseAwayFromTheKerbalAndEndsAfterItsFXTime()
		{
			startGravitics(3).powerShove = true;
			var crate = addTarget("crate", 0.5f, new Vector3(3f, 0f, 4f));

			holdOn(crate, 1);
			release();
			StandInHost.RunFrames(2);
			// Three of the five frames of 0.1 s: 3/5 of 1 kN-s over 0.5 t.
			Assert.Equal(1.2f, crate.rb.velocity.magnitude, 3);
			// Once all five frames have run, 1 kN·s on 0.5 t gives 2 m/s along (0.6, 0.8),
			// directly away from the kerbal.
			StandInHost.RunFrames(5);
			Assert.Equal(2f, crate.rb.velocity.magnitude, 3);
			Assert.Equal(0.6f, crate.rb.velocity.normalized.x, 3);
			Assert.Equal(0.8f, crate.rb.velocity.normalized.z, 3);

			// The shove's cooldown starts 50 to 52 frames after the hold. The cooldown is 15 s
			// plus twice the 2 m/s reached, with some slack for the speed.
			var frames = runUntil(() => gravitics.shoveCooldownEndUT > 0d);
			Assert.InRange(frames + 8, 50, 52);
			Assert.InRange(remaining(gravitics.shoveCooldownEndUT), 15d + 2d * 1d, 15d + 2d * 1.04d);
		}

		[Fact]
		public void LaunchRagdollsAKerbalTargetAndPushesEachRagdollBodyUpOnce()
		{
			// Launch needs level 4. The gravitics kerbal is made the active vessel again after the
			// target kerbal is created.
			startGravitics(4).powerLaunch = true;
			var target = StandInHost.CreateKerbal("Bob Kerman", 0, new Vector3(0f, 0f, 3f));
			FlightGlobals.ActiveVessel = kerbal.vessel;
			var torso = new GameObject("torso").AddComponent<Rigidbody>();
			var leg = new GameObject("leg").AddComponent<Rigidbody>();
			torso.mass = 0.03f;
			leg.mass = 0.06f;
			var targetEVA = target.FindModuleImplementing<KerbalEVA>();
			// The torso is listed twice so that the test can check that each ragdoll body is
			// pushed only once.
			targetEVA.ragdollNodes = new[]
			{
				new RagdollNode { rb = torso, go = torso.gameObject },
				new RagdollNode { rb = torso, go = torso.gameObject },
				new RagdollNode { rb = leg, go = leg.gameObject }
			};

			holdOn(target, 1);
			release();
			StandInHost.RunFrames(6);

			Assert.Same(targetEVA.st_ragdoll, targetEVA.fsm.CurrentState);
			// Both bodies get the launch impulse divided by the 0.094 t kerbal mass, whatever
			// their own masses are. The target's own rigidbody is left at rest.
			var launchSpeed = gravitics.launchImpulse / 0.094f;
			Assert.Equal(launchSpeed, torso.velocity.y, 1);
			Assert.Equal(launchSpeed, leg.velocity.y, 1);
			Assert.Equal(0f, target.rb.velocity.y, 3);
		}

		[Fact]
		public void NoPowerTakesAPartOutOfRangeOfAnotherVesselBehindInputLocksOrDuringCooldown()
		{
			startGravitics(0).powerPush = true;
			var far = addTarget("far", 0.5f, new Vector3(0f, 0f, 8f));
			var own = StandInHost.AddPart(kerbal.vessel, "own", 0.5f, new Vector3(0f, 0f, 2f));
			var wreck = addTarget("wreck", 0.5f, new Vector3(2f, 0f, 2f));
			wreck.vessel.state = Vessel.State.DEAD;
			var crate = addTarget("crate", 0.5f, new Vector3(0f, 0f, 4f));
			// A part 8 m away, a part of the kerbal's own vessel and a part of a dead vessel are
			// all ignored.
			foreach (var part in new[] { far, own, wreck })
			{
				holdOn(part, 5);
				release();
				Assert.Equal(Vector3.zero, part.rb.velocity);
			}

			// While EVA input is locked the push does nothing and sets no cooldown.
			InputLockManager.lockMask = ControlTypes.EVA_INPUT;
			holdOn(crate, 5);
			release();
			Assert.Equal(Vector3.zero, crate.rb.velocity);
			Assert.Equal(0d, gravitics.pushCooldownEndUT);

			InputLockManager.lockMask = ControlTypes.None;
			holdOn(crate, 5);
			release();
			var speed = crate.rb.velocity.magnitude;
			var cooldownEnd = gravitics.pushCooldownEndUT;
			// A second push during the cooldown leaves both the speed and the cooldown end
			// unchanged.
			holdOn(crate, 5);
			release();
			Assert.Equal(speed, crate.rb.velocity.magnitude, 4);
			Assert.Equal(cooldownEnd, gravitics.pushCooldownEndUT);
		}
	}
}
