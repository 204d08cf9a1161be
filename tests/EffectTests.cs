using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Blueshift.Tests
{
	public class EffectTests : GraviticsScene
	{
		/// <summary>
		/// Finds the renderer by exact name, inactive ones included; Single throws on none or
		/// several, so a wave built twice or not at all fails the test.
		/// </summary>
		private static LineRenderer line(Component effect, string name)
		{
			return effect.GetComponentsInChildren<LineRenderer>(true).Single(candidate => candidate.name == name);
		}

		private static int enabledMotes(Component effect)
		{
			// Counts only enabled renderers with the mote prefix, so motes that still exist but
			// are switched off are not counted.
			return effect.GetComponentsInChildren<LineRenderer>(true).Count(candidate => candidate.name.StartsWith("Graviolium Mote") && candidate.enabled);
		}

		[Fact]
		public void TheBeamDrawsBothWavesBetweenItsEndsWithMotesAndFollowsThem()
		{
			StandInHost.Reset();
			var source = new GameObject("hand").transform;
			var target = new GameObject("crate").transform;
			target.position = new Vector3(0f, 0f, 5f);
			var beam = new GameObject("beam").AddComponent<RALNELORGravioliumBeam>();

			beam.Play(source, Vector3.zero, target, Vector3.zero, new GravioliumBeamSettings());
			foreach (var name in new[] { "Graviolium Plasma", "Graviolium Current" })
			{
				var wave = line(beam, name);
				Assert.True(wave.enabled);
				Assert.Equal(25, wave.positionCount);
				Assert.Equal(Vector3.zero, wave.GetPosition(0));
				Assert.Equal(target.position, wave.GetPosition(24));
				// Index 12 is the middle of 25 points, 2.5 m along a 5 m beam, and it may stray at
				// most 0.073 m from the straight line.
				Assert.InRange((wave.GetPosition(12) - new Vector3(0f, 0f, 2.5f)).magnitude, 0f, 0.055f + 0.018f);
			}
			// A 5 m beam at 1.1 motes per metre shows six.
			Assert.Equal(6, enabledMotes(beam));

			target.position = new Vector3(0f, 0f, 10f);
			// One frame is enough for the beam to follow its moved target to 10 m, and the mote
			// count rises from six to eight.
			StandInHost.RunFrame();
			Assert.Equal(target.position, line(beam, "Graviolium Current").GetPosition(24));
			Assert.Equal(8, enabledMotes(beam));

			beam.StopEffect();
			Assert.False(beam.IsPlaying);
			Assert.DoesNotContain(beam.GetComponentsInChildren<LineRenderer>(true), renderer => renderer.enabled);
		}

		[Fact]
		public void TheStarburstSpraysParticlesAroundTheImpactNormalAtItsRate()
		{
			StandInHost.Reset();
			var burst = new GameObject("burst").AddComponent<RALNELORGravioliumStarburst>();
			var settings = new GravioliumStarburstSettings();
			var normal = new Vector3(0f, 0f, -2f);

			burst.Play(new Vector3(1f, 2f, 3f), normal, settings);
			// 24 a second over 0.6 s gives 14.4, and only the 14 whole particles are expected.
			StandInHost.RunFrames(30);
			var particles = burst.GetComponent<ParticleSystem>().particles;
			// 24 a second over 0.6 s.
			Assert.Equal(14, particles.Count);
			foreach (var particle in particles)
			{
				Assert.Equal(new Vector3(1f, 2f, 3f), particle.position);
				// The normal is 2 long, so it is normalised before its component is taken; 1e-4
				// absorbs float error in the radial bounds.
				var along = Vector3.Dot(particle.velocity, normal.normalized);
				Assert.InRange(along, -settings.backscatterSpeed, 0f);
				Assert.InRange((particle.velocity - normal.normalized * along).magnitude, settings.minRadialSpeed - 1e-4f, settings.maxRadialSpeed + 1e-4f);
			}

			burst.SetPose(new Vector3(5f, 5f, 5f), Vector3.zero);
			StandInHost.RunFrames(5);
			Assert.Equal(new Vector3(5f, 5f, 5f), burst.transform.position);
			// After SetPose, the newest particle is expected at the new point.
			Assert.Equal(new Vector3(5f, 5f, 5f), particles.Last().position);

			burst.StopEffect();
			// particles is the collection read earlier, so this expects StopEffect to empty that
			// same collection.
			Assert.Empty(particles);
			Assert.False(burst.IsPlaying);
		}

		[Fact]
		public void TheModulesFXNodesReachTheEffectsClampedWhenCopied()
		{
			var moduleNode = ConfigNode.Parse(string.Join("\n",
				"MODULE",
				"{",
				"	name = WBIEVAGravitics",
				"	GRAVIOLIUM_BEAM_FX",
				"	{",
				"		pointCount = 1",
				"		currentColor = 1, 0, 0, 1",
				"		plasmaWidth = -0.5",
				"		motesEnabled = false",
				"	}",
				"	GRAVIOLIUM_STARBURST_FX",
				"	{",
				"		maxParticles = 0",
				"		emissionRate = 100",
				"	}",
				"}")).GetNode("MODULE");
			startGravitics(0, moduleNode).powerPush = true;

			holdOn(addTarget("crate", 0.5f, new Vector3(0f, 0f, 4f)), 10);

			var beam = effect<RALNELORGravioliumBeam>("Graviolium Field Beam");
			// pointCount 1 is expected to become 2, plasmaWidth -0.5 to become 0, and maxParticles
			// 0 to still allow one particle.
			Assert.Equal(2, line(beam, "Graviolium Current").positionCount);
			Assert.Equal(new Color(1f, 0f, 0f, 1f), line(beam, "Graviolium Current").startColor);
			Assert.Equal(0f, line(beam, "Graviolium Plasma").startWidth);
			Assert.Equal(0, enabledMotes(beam));
			Assert.Single(effect<RALNELORGravioliumStarburst>("Graviolium Starburst").GetComponent<ParticleSystem>().particles);
		}
	}
}
