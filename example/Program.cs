// The start: does the mod loader's part (adds the plug-in) and the game's part (items, a player,
// attaching on the back) through the stand-ins in stubs/, and prints where each item hangs.
using System;
using System.Linq;
using UnityEngine;
using ValheimHipSword;
using ItemType = ItemDrop.ItemData.ItemType;
using SkillType = Skills.SkillType;

public static class Host
{
	/// <summary>The loader's part: the plug-in's Awake binds its config and patches.</summary>
	public static GameObject Load()
	{
		var manager = new GameObject("BepInEx_Manager");
		manager.AddComponent<HipWeaponsMod>();
		return manager;
	}

	public static ObjectDB Items()
	{
		var db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
		db.m_items.Add(Item("Sword", ItemType.OneHandedWeapon, SkillType.Swords, 1));
		db.m_items.Add(Item("Axe", ItemType.OneHandedWeapon, SkillType.Axes, 1));
		db.m_items.Add(Item("Club", ItemType.OneHandedWeapon, SkillType.Clubs, 1));
		db.m_items.Add(Item("Knife", ItemType.OneHandedWeapon, SkillType.Knives, 1));
		var paired = Item("DualAxes", ItemType.TwoHandedWeapon, SkillType.Axes, 2, ItemType.Shield);
		Child(paired, "Clouds", Vector3.zero);
		Child(paired, "Sparks", Vector3.zero).AddComponent<ParticleSystem>();
		db.m_items.Add(paired);
		db.m_items.Add(Item("AxeEarly", ItemType.Shield, SkillType.Axes, 2));
		return db;
	}

	/// <summary>A prefab with an ItemDrop and its meshes; a second mesh is turned and scaled in its item.</summary>
	static GameObject Item(string name, ItemType type, SkillType skill, int meshes, ItemType attachOverride = ItemType.None)
	{
		var item = new GameObject(name);
		var shared = item.AddComponent<ItemDrop>().m_itemData.m_shared;
		shared.m_itemType = type;
		shared.m_skillType = skill;
		shared.m_attachOverride = attachOverride;
		Child(item, "Mesh", new Vector3(0, 0.3f, 0)).AddComponent<MeshRenderer>();
		if (meshes > 1)
		{
			var second = Child(item, "Second Mesh", new Vector3(0.2f, 0.3f, 0));
			second.AddComponent<MeshRenderer>();
			second.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
			second.transform.localScale = new Vector3(2, 2, 2);
		}
		return item;
	}

	static GameObject Child(GameObject parent, string name, Vector3 localPosition)
	{
		var child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		child.transform.localPosition = localPosition;
		return child;
	}

	public static VisEquipment Player(bool isPlayer = true)
	{
		var player = new GameObject("Player");
		if (isPlayer)
			player.AddComponent<Player>().m_name = "Example";
		var vis = player.AddComponent<VisEquipment>();
		vis.m_isPlayer = isPlayer;
		vis.m_backMelee = Child(player, "BackMelee", new Vector3(0, 1.4f, -0.2f)).transform;
		vis.m_backShield = Child(player, "BackShield", new Vector3(0, 1.2f, -0.25f)).transform;
		vis.m_backTool = Child(player, "BackTool", new Vector3(0, 1f, -0.1f)).transform;
		return vis;
	}

	/// <summary>The game's part: on m_backShield for an item that attaches as a shield, else on m_backMelee.</summary>
	public static GameObject Attach(VisEquipment vis, string name)
	{
		var hash = name.GetHashCode();
		var shared = ObjectDB.instance.GetItemPrefab(hash)?.GetComponent<ItemDrop>().m_itemData.m_shared;
		var asShield = shared != null && (shared.m_attachOverride != ItemType.None ? shared.m_attachOverride : shared.m_itemType) == ItemType.Shield;
		return vis.AttachItem(hash, asShield ? vis.m_backShield : vis.m_backMelee, true);
	}

	public static void Main(string[] args)
	{
		Load();
		var db = Items();
		var vis = Player();
		foreach (var name in args.Length > 0 ? args : db.m_items.Select(item => item.name).ToArray())
		{
			var item = Attach(vis, name);
			if (!item)
			{
				Console.WriteLine($"{name}: no such item");
				continue;
			}
			Console.WriteLine($"{name}: hangs from {item.transform.parent.name} at {item.transform.position}");
			var second = item.GetComponent<DestroyOther>();
			if (second)
				Console.WriteLine($"{name} second mesh: hangs from {second.other.transform.parent.name} at {second.other.transform.position}");
		}
	}
}
