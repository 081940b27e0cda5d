using System;
using System.IO;
using System.Linq;
using UnityEngine;
using ValheimHipSword;
using Xunit;
using Object = UnityEngine.Object;

// The patch and the joints are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test loads the plug-in as the start does, on a fresh config file, with the start's items and player.</summary>
public class JobTests : IDisposable
{
	const string ConfigPath = "BepInEx/config/CydaTor.HipWeapons.cfg";
	GameObject plugin;
	readonly VisEquipment vis;

	public JobTests()
	{
		Directory.CreateDirectory("BepInEx/config");
		File.Delete(ConfigPath);
		Host.Items();
		plugin = Host.Load();
		vis = Host.Player();
	}

	public void Dispose() => Object.Destroy(plugin);

	void Reload(string config)
	{
		Object.Destroy(plugin);
		File.WriteAllText(ConfigPath, config);
		plugin = Host.Load();
	}

	static void Near(Vector3 expected, Vector3 actual) =>
		Assert.True((expected - actual).magnitude < 1e-5f, $"expected {expected}, got {actual}");

	static void Same(Vector3 expectedEuler, Quaternion actual)
	{
		Near(Quaternion.Euler(expectedEuler) * new Vector3(1, 0, 0), actual * new Vector3(1, 0, 0));
		Near(Quaternion.Euler(expectedEuler) * new Vector3(0, 1, 0), actual * new Vector3(0, 1, 0));
	}

	[Theory]
	[InlineData("SwordIron", "Sword", 0f, -2f, 35f)]
	[InlineData("AxeBronze", "Axe", 0f, -5f, 210f)]
	[InlineData("MaceIron", "Clubs", 1f, -4f, 210f)]
	public void OneHandedWeaponsHangAtTheHip(string item, string joint, float offsetX, float offsetZ, float angleY)
	{
		var position = Host.Attach(vis, item).transform.parent;
		Assert.Equal(joint + " Position", position.name);
		Assert.Same(vis.m_backTool, position.parent.parent);
		Near(new Vector3(offsetX, 0, offsetZ) / 1000f, position.localPosition);
		Same(new Vector3(0, angleY, 0), position.parent.localRotation);
	}
}
