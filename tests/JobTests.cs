/*
 * Each test runs the hip-weapons plug-in against the stubbed game and checks the transform chain
 * that an attached item lands in. An item's parent is a named position joint. That joint's parent
 * carries the angle and sits under m_backTool. For paired items, a DestroyOther component on the
 * item points at the moved second mesh. Reload writes config text before the plug-in is loaded
 * again, so values read from the file can be tested. Dispose destroys the plug-in, and the unload
 * test shows that this leaves later attaches on the game's own joints.
 */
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
	/// <summary>
	/// This must match the path that BaseUnityPlugin builds from the plug-in's GUID. Deleting the
	/// file first makes every test begin on default values.
	/// </summary>
	const string ConfigPath = "BepInEx/config/CydaTor.HipWeapons.cfg";
	GameObject plugin;
	readonly VisEquipment vis;

	public JobTests()
	{
		if (File.Exists(ConfigPath))
			File.Delete(ConfigPath);
		Host.Items();
		plugin = Host.Load();
		vis = Host.Player();
	}

	public void Dispose() => Object.Destroy(plugin);

	/// <summary>
	/// The old plug-in goes before the file is written. The new plug-in's ConfigFile reads the file
	/// in its constructor, so the written text is what its Bind calls find.
	/// </summary>
	void Reload(string config)
	{
		Object.Destroy(plugin);
		File.WriteAllText(ConfigPath, config);
		plugin = Host.Load();
	}

	/// <summary>
	/// The tolerance absorbs the float error of quaternion products.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) =>
		Assert.True((expected - actual).magnitude < 1e-5f, $"expected {expected}, got {actual}");

	/// <summary>
	/// Two rotated axes are compared instead of quaternion components, so q and -q count as equal.
	/// Two axes are enough to fix a rotation.
	/// </summary>
	static void Same(Vector3 expectedEuler, Quaternion actual)
	{
		Near(Quaternion.Euler(expectedEuler) * new Vector3(1, 0, 0), actual * new Vector3(1, 0, 0));
		Near(Quaternion.Euler(expectedEuler) * new Vector3(0, 1, 0), actual * new Vector3(0, 1, 0));
	}

	[Theory]
	[InlineData("Sword", "Sword", 0f, -2f, 35f)]
	[InlineData("Axe", "Axe", 0f, -5f, 210f)]
	[InlineData("Club", "Clubs", 1f, -4f, 210f)]
	public void OneHandedWeaponsHangAtTheHip(string item, string joint, float offsetX, float offsetZ, float angleY)
	{
		// Offsets are in thousandths. For example, Axe's (0, 0, -5) is expected as localPosition
		// (0, 0, -0.005). The Club item uses the "Clubs" joint.
		var position = Host.Attach(vis, item).transform.parent;
		Assert.Equal(joint + " Position", position.name);
		Assert.Same(vis.m_backTool, position.parent.parent);
		Near(new Vector3(offsetX, 0, offsetZ) / 1000f, position.localPosition);
		Same(new Vector3(0, angleY, 0), position.parent.localRotation);
	}

	[Fact]
	public void LoadBindsEveryEntryAndUnloadLeavesTheGameAlone()
	{
		var config = File.ReadAllText(ConfigPath);
		foreach (var section in new[] { "Sword", "Axe", "Clubs", "DualAxe", "EarlyAxes" })
		{
			// A section's text runs from its header to the next '[' or to the end of the file.
			// Only the paired sections also carry the Second Offset and Second Angle keys.
			var start = config.IndexOf("[" + section + "]");
			var end = config.IndexOf('[', start + 1);
			var lines = config.Substring(start, (end < 0 ? config.Length : end) - start);
			foreach (var key in new[] { "_" + section + " Enabled = True", section + " Offset = ", section + " Angle = " })
				Assert.Contains(key, lines);
			var paired = section == "DualAxe" || section == "EarlyAxes";
			Assert.Equal(paired, lines.Contains(section + " Second Offset = ") && lines.Contains(section + " Second Angle = "));
		}
		Assert.Contains("_Edit SFX on Berserkir = True", config.Substring(config.IndexOf("[DualAxe]")));
		// Once the plug-in is destroyed, a Sword stays on m_backMelee, which is the joint
		// Host.Attach passes.
		Object.Destroy(plugin);
		Assert.Same(vis.m_backMelee, Host.Attach(vis, "Sword").transform.parent);
	}

	[Fact]
	public void PairedAxesMoveTheirSecondMeshWhichGoesWithTheItem()
	{
		var item = Host.Attach(vis, "DualAxes");
		Assert.Equal("DualAxe Position", item.transform.parent.name);
		var second = item.GetComponent<DestroyOther>().other.transform;
		Assert.Equal("Second Mesh", second.name);
		Assert.Equal("DualAxe Position (Second)", second.parent.name);
		Assert.Same(vis.m_backTool, second.parent.parent.parent);
		// The second mesh gets its own joint chain under m_backTool. Its local rotation stays at
		// the prefab's (0, 0, 90).
		Near(new Vector3(0, 5.2f, 2.3f) / 1000f, second.parent.localPosition);
		Same(new Vector3(10, 10, 190), second.parent.parent.localRotation);
		Near(new Vector3(0.4f, 0.6f, 0), second.localPosition);
		Same(new Vector3(0, 0, 90), second.localRotation);
		// The second mesh no longer sits under the item. Destroying the item must still take it
		// along, and the destroyed flag makes == null true.
		Object.Destroy(item);
		Assert.True(second == null);
	}

	[Theory, InlineData(true), InlineData(false)]
	public void EffectEditOnPairedAxes(bool edit)
	{
		// The edit is on by default, so only the false case writes a file.
		if (!edit)
			Reload("[DualAxe]\n_Edit SFX on Berserkir = False\n");
		var item = Host.Attach(vis, "DualAxes");
		var second = item.GetComponent<DestroyOther>().other;
		// Either way the item keeps its one ParticleSystem. With the edit on, Clouds is gone and
		// the second mesh has a ParticleSystem of its own.
		Assert.Equal(!edit, item.GetComponentsInChildren<Transform>(false).Any(child => child.name == "Clouds"));
		Assert.Equal(edit ? 1 : 0, second.GetComponentsInChildren<ParticleSystem>(false).Length);
		Assert.Single(item.GetComponentsInChildren<ParticleSystem>(false));
	}

	[Fact]
	public void EarlyAxesTakeTheirOwnJoints()
	{
		// AxeEarly is a Shield-type axes item with two meshes, and it gets the EarlyAxes pair of
		// joints.
		var item = Host.Attach(vis, "AxeEarly");
		Assert.Equal("EarlyAxes Position", item.transform.parent.name);
		Assert.Equal("EarlyAxes Position (Second)", item.GetComponent<DestroyOther>().other.transform.parent.name);
	}

	[Fact]
	public void ConfigFileValuesAreUsedAndAJointSwitchedOffLeavesItsItems()
	{
		// The Sword offset of 10 gives 0.01. With Axe and DualAxe off, their items stay on the
		// joints the game picks: DualAxes goes to m_backShield through its Shield attach override
		// and keeps both of its meshes.
		Reload("[Sword]\nSword Offset = 0, 0, 10\n[Axe]\n_Axe Enabled = False\n[DualAxe]\n_DualAxe Enabled = False\n");
		Near(new Vector3(0, 0, 0.01f), Host.Attach(vis, "Sword").transform.parent.localPosition);
		Assert.Same(vis.m_backMelee, Host.Attach(vis, "Axe").transform.parent);
		var paired = Host.Attach(vis, "DualAxes");
		Assert.Same(vis.m_backShield, paired.transform.parent);
		Assert.Equal(2, paired.GetComponentsInChildren<MeshRenderer>(false).Length);
	}

	[Fact]
	public void ChangedSettingsMoveTheJointsAlreadyMade()
	{
		var sword = Host.Attach(vis, "Sword").transform.parent;
		var second = Host.Attach(vis, "DualAxes").GetComponent<DestroyOther>().other.transform.parent;
		var config = plugin.GetComponent<HipWeaponsMod>().Config;
		// Bind with an existing section and key returns the plug-in's own entry. Setting Value
		// raises its SettingChanged, and the joints made earlier must move.
		config.Bind("Sword", "Sword Angle", Vector3.zero).Value = new Vector3(0, 90, 0);
		config.Bind("Sword", "Sword Offset", Vector3.zero).Value = new Vector3(0, 0, 7);
		config.Bind("DualAxe", "DualAxe Second Angle", Vector3.zero).Value = new Vector3(0, 0, 45);
		Same(new Vector3(0, 90, 0), sword.parent.localRotation);
		Near(new Vector3(0, 0, 0.007f), sword.localPosition);
		Same(new Vector3(0, 0, 45), second.parent.localRotation);
	}

	[Fact]
	public void JointsAreReusedAndRebuiltOnceDestroyed()
	{
		var joint = Host.Attach(vis, "Sword").transform.parent;
		Assert.Same(joint, Host.Attach(vis, "Sword").transform.parent);
		// Destroying the angle joint also destroys the position joint under it, so the next attach
		// has to build both again.
		Object.Destroy(joint.parent.gameObject);
		var rebuilt = Host.Attach(vis, "Sword").transform.parent;
		Assert.True(rebuilt && rebuilt.parent.parent == vis.m_backTool);
	}

	[Fact]
	public void OtherAttachesKeepTheGamesJoint()
	{
		// The NPC has m_isPlayer false. The other checks cover a non-back attach, an unconfigured
		// Knife, an unknown hash that gives null, and a missing m_backTool. Each of these must
		// leave the item on the joint that was passed.
		var npc = Host.Player(false);
		var sword = "Sword".GetHashCode();
		Assert.Same(npc.m_backMelee, npc.AttachItem(sword, npc.m_backMelee, true).transform.parent);
		Assert.Same(vis.m_backMelee, vis.AttachItem(sword, vis.m_backMelee, false).transform.parent);
		Assert.Same(vis.m_backMelee, Host.Attach(vis, "Knife").transform.parent);
		Assert.Null(vis.AttachItem("Unknown".GetHashCode(), vis.m_backMelee, true));
		vis.m_backTool = null;
		Assert.Same(vis.m_backMelee, Host.Attach(vis, "Sword").transform.parent);
	}
}
