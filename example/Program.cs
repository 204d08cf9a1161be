using System;
using System.IO;
using KSP.Localization;
using UnityEngine;

namespace Blueshift.Example
{
	/// <summary>
	/// Does the game's part in the stand-in: loads GameData, starts the add-ons, builds a flight
	/// scene with an EVA kerbal and a crate, and has the kerbal push the crate for a second.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			GameDatabase.Load(Path.Combine(AppContext.BaseDirectory, "GameData"));
			Localizer.SwitchToLanguage("en-us");
			AddonLoader.StartAddons(KSPAddon.Startup.Instantly);
			StandInHost.Reset();

			var kerbal = StandInHost.CreateKerbal("Valentina Kerman", 1, Vector3.zero);
			var gravitics = (WBIEVAGravitics)kerbal.AddModule(GameDatabase.Instance.GetConfigNodes("@PART[kerbalEVA*]")[0].GetNode("MODULE"));
			var crate = StandInHost.AddPart(StandInHost.CreateVessel("Crate", Vessel.Situations.LANDED), "crate", 0.5f, new Vector3(0f, 0f, 4f));
			var camera = FlightCamera.fetch.mainCamera;
			camera.transform.position = new Vector3(0f, 1.5f, -3f);
			camera.transform.rotation = Quaternion.LookRotation(crate.transform.position - camera.transform.position);

			gravitics.OnStart(StartState.Landed);
			kerbal.force_activate();
			gravitics.ToggleResonator();
			gravitics.powerPush = true;
			Mouse.HoveredPart = crate;
			Input.mousePosition = new Vector3(camera.pixelWidth / 2f, camera.pixelHeight / 2f, 0f);
			Input.SetMouseButton(0, true);
			StandInHost.RunFrames(50);
			Input.SetMouseButton(0, false);
			StandInHost.RunFrame();

			Console.WriteLine("Crate velocity: " + crate.rb.velocity.ToString("F3") + " m/s");
			Console.WriteLine(gravitics.Fields["graviticsStatus"].guiName + ": " + gravitics.graviticsStatus);
			Console.WriteLine("Push cooldown: " + (gravitics.pushCooldownEndUT - Planetarium.GetUniversalTime()).ToString("F2") + " s");
		}
	}
}
