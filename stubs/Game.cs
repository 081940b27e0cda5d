// Stand-in for the game: only the classes and members that the plug-in patches and reads, in the
// global namespace as in the game. It attaches copies of item prefabs and nothing more.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class VisEquipment : MonoBehaviour
{
	public bool m_isPlayer;
	public Transform m_backMelee, m_backShield, m_backTool;

	/// <summary>The game's attach: a copy of the item's prefab under joint at local zero, or null for an unknown item.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public GameObject AttachItem(int itemHash, Transform joint, bool backAttach = false)
	{
		var prefab = ObjectDB.instance.GetItemPrefab(itemHash);
		if (!prefab)
			return null;
		var item = Instantiate(prefab, joint, false);
		item.transform.localPosition = Vector3.zero;
		return item;
	}
}

public class Player : MonoBehaviour
{
	public string m_name;
	public string GetPlayerName() => m_name;
}

public class ObjectDB : MonoBehaviour
{
	public static ObjectDB instance;
	public List<GameObject> m_items = new List<GameObject>();

	void Awake() => instance = this;

	/// <summary>The prefab whose name has this hash, else null.</summary>
	public GameObject GetItemPrefab(int hash) => m_items.Find(item => item.name.GetHashCode() == hash);
}

public class ItemDrop : MonoBehaviour
{
	public ItemData m_itemData = new ItemData();

	public class ItemData
	{
		public enum ItemType { None, OneHandedWeapon, Shield, TwoHandedWeapon }

		public SharedData m_shared = new SharedData();

		public class SharedData
		{
			public ItemType m_itemType, m_attachOverride;
			public Skills.SkillType m_skillType;
		}
	}
}

public class Skills
{
	public enum SkillType { Swords, Axes, Clubs, Knives }
}
