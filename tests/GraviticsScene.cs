using System;
using System.IO;
using KSP.Localization;
using UnityEngine;
using Xunit;


[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Blueshift.Tests
{
	/// <summary>
	/// Does the game's part for each test: GameData, its localisation and the add-ons are loaded
	/// once, as at game start; each test then gets a new flight scene with an EVA kerbal whose
	/// WBIEVAGravitics comes from the shipped config.
	/// </summary>
	public abstract class GraviticsScene
	{
		protected Part kerbal;
		protected WBIEVAGravitics gravitics;

		static GraviticsScene()
		{
			GameDatabase.Load(Path.Combine(AppContext.BaseDirectory, "GameData"));
			Localizer.SwitchToLanguage("en-us");
			AddonLoader.StartAddons(KSPAddon.Startup.Instantly);
		}

		protected static ConfigNode shippedModuleNode
		{
			get { return GameDatabase.Instance.GetConfigNodes("@PART[kerbalEVA*]")[0].GetNode("MODULE"); }
		}

		/// <summary>
		/// A new scene with the active EVA kerbal at the origin, started in flight, activated, and
		/// with gravitics switched on.
		/// </summary>
		protected WBIEVAGravitics startGravitics(int experienceLevel, ConfigNode moduleNode = null)
		{
			StandInHost.Reset();
			kerbal = StandInHost.CreateKerbal("Jebediah Kerman", experienceLevel, Vector3.zero);
			gravitics = (WBIEVAGravitics)kerbal.AddModule(moduleNode ?? shippedModuleNode);
			gravitics.OnStart(StartState.Landed);
			kerbal.force_activate();
			gravitics.ToggleResonator();
			return gravitics;
		}

		protected static Part addTarget(string name, float mass, Vector3 position)
		{
			return StandInHost.AddPart(StandInHost.CreateVessel(name, Vessel.Situations.LANDED), name, mass, position);
		}

		/// <summary>
		/// Points the camera down at the part from above the kerbal, hovers the cursor over it and
		/// holds the left button for that many frames.
		/// </summary>
		protected static void holdOn(Part target, int frames)
		{
			var camera = FlightCamera.fetch.mainCamera;
			camera.transform.position = new Vector3(0f, 4f, -1f);
			camera.transform.rotation = Quaternion.LookRotation(target.transform.position - camera.transform.position);
			Input.mousePosition = new Vector3(camera.pixelWidth / 2f, camera.pixelHeight / 2f, 0f);
			Mouse.HoveredPart = target;
			Input.SetMouseButton(0, true);
			StandInHost.RunFrames(frames);
		}

		protected static void release()
		{
			Input.SetMouseButton(0, false);
			StandInHost.RunFrame();
		}

		protected static double remaining(double cooldownEndUT)
		{
			return cooldownEndUT - Planetarium.GetUniversalTime();
		}

		/// <summary>
		/// Runs frames until the condition holds and returns how many ran.
		/// </summary>
		protected static int runUntil(Func<bool> condition)
		{
			var frames = 0;
			while (!condition() && frames < 5000)
			{
				StandInHost.RunFrame();
				frames++;
			}
			Assert.True(condition());
			return frames;
		}

		protected T effect<T>(string objectName) where T : Component
		{
			foreach (var candidate in kerbal.GetComponentsInChildren<T>(true))
			{
				if (candidate.name == objectName)
				{
					return candidate;
				}
			}
			return null;
		}
	}
}
