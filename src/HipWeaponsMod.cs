/*
 * A BepInEx plugin that moves one-handed swords, axes and clubs, and some axe pairs, off the back
 * onto joints built under the player's back-tool transform. Awake binds each joint's config and
 * applies the Harmony patches. The AttachItem prefix swaps the target joint, and the postfix,
 * seeing that swapped joint, splits dual axes onto their second joint and edits their particle
 * effects. The joints live in static OffsetTransform instances that both patches share.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace ValheimHipSword
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class HipWeaponsMod : BaseUnityPlugin
    {
		public const string PluginGUID = "CydaTor.HipWeapons";
		public const string PluginName = "HipWeapons";
		public const string PluginVersion = "1.2.0";

		private readonly Harmony harmony = new Harmony(PluginGUID);
		public static ManualLogSource logger;

		/// <summary>
		/// Each joint's name is its config section and the prefix of its keys.
		/// </summary>
		private static OffsetTransform swordJoint = new OffsetTransform("Sword");
		private static OffsetTransform axeJoint = new OffsetTransform("Axe");
		private static DualOffsetTransform dualAxeJoint = new DualOffsetTransform("DualAxe");
		private static DualOffsetTransform earlyAxesJoint = new DualOffsetTransform("EarlyAxes");
		private static OffsetTransform clubsJoint = new OffsetTransform("Clubs");

		private static ConfigEntry<bool> berserkirEditSFX;

		void Awake()
		{
			logger = Logger;
			harmony.PatchAll(typeof(HipWeaponsMod));

			//Main
			swordJoint.Bind(Config, true, new Vector3(0, 0f, 3.0f - 5.0f), new Vector3(0, 0 + 35, 0));
			axeJoint.Bind(Config, true, new Vector3(0, 0, 3.5f - 8.5f), new Vector3(0, 180 + 30, 0));
			clubsJoint.Bind(Config, true, new Vector3(1, 0, 3.5f - 7.5f), new Vector3(0, 180 + 30, 0));

			dualAxeJoint.BindDual(Config, true, new Vector3(0, 0.9f, 2.5f), new Vector3(0f, 10, 20), new Vector3(0f, 5.2f, 2.3f), new Vector3(10, 10, 180 + 10));
			// Stored in the dual axe section, so this entry sits with that joint's other settings.
			berserkirEditSFX = Config.Bind(dualAxeJoint.name, "_Edit SFX on Berserkir", true, "Removes cloud particles and duplicates the special effect");

			earlyAxesJoint.BindDual(Config, true, new Vector3(2, 0.4f, -0.3f), new Vector3(-30f, 85, 180+0), new Vector3(1, -4.9f, 0), new Vector3(-10, 80, 0+4));
		}

		void OnDestroy()
		{
			harmony.UnpatchSelf();
		}

		/// <summary>
		/// Runs before the game attaches an item and may replace the joint by reference. It always
		/// returns true, so the game's own attach still runs, now onto the chosen joint.
		/// </summary>
		[HarmonyPrefix, HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.AttachItem))]
		public static bool AttachItem( VisEquipment __instance, Transform ___m_backMelee, Transform ___m_backShield, Transform ___m_backTool, int itemHash, ref Transform joint, bool backAttach = false)
		{
			try
			{
				// Acts only on back attachments for players, and only when a back-tool transform
				// exists to parent the new joints to.
				if (__instance.m_isPlayer && backAttach && ___m_backTool)
				{
					var player = __instance.GetComponent<Player>();
					if (!player)
						return true;

					var itemPrefab = ObjectDB.instance.GetItemPrefab(itemHash);
					if (!itemPrefab)
						return true;

					var itemDrop = itemPrefab.GetComponent<ItemDrop>();
					if (!itemDrop || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null)
						return true;

					var skillType = itemDrop.m_itemData.m_shared.m_skillType;
					// The attach override, when it is not None, decides where the item attaches
					// instead of the item type.
					var itemType = itemDrop.m_itemData.m_shared.m_attachOverride != ItemDrop.ItemData.ItemType.None ? itemDrop.m_itemData.m_shared.m_attachOverride : itemDrop.m_itemData.m_shared.m_itemType;

					if (joint == ___m_backMelee)
					{
						if (itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon)
						{
							if (skillType == Skills.SkillType.Swords && swordJoint.enabled)
							{
								joint = swordJoint.Set(__instance, ___m_backTool);
								logger.LogInfo($"Attaching OneHandedWeapon {skillType} to sword joint for {player.GetPlayerName()}");
							}
							else if (skillType == Skills.SkillType.Axes && axeJoint.enabled)
							{
								joint = axeJoint.Set(__instance, ___m_backTool);
								logger.LogInfo($"Attaching OneHandedWeapon {skillType} to axe joint for {player.GetPlayerName()}");
							}
							else if (skillType == Skills.SkillType.Clubs && clubsJoint.enabled)
							{
								joint = clubsJoint.Set(__instance, ___m_backTool);
								logger.LogInfo($"Attaching OneHandedWeapon {skillType} to clubs joint for {player.GetPlayerName()}");
							}
						}
					}
					else if (joint == ___m_backShield)
					{
						if (itemType == ItemDrop.ItemData.ItemType.Shield)
						{
							// AxeEarly is tested before the general axe case, so it gets its own
							// joint even though it also meets the dual axe condition.
							if (skillType == Skills.SkillType.Axes && earlyAxesJoint.enabled && itemPrefab.name == "AxeEarly")
							{
								joint = earlyAxesJoint.Set(__instance, ___m_backTool);
								logger.LogInfo($"Attaching OneHandedWeapon {skillType} to earlyAxes joint for {player.GetPlayerName()}");
							}
							else if (skillType == Skills.SkillType.Axes && dualAxeJoint.enabled)
							{
								joint = dualAxeJoint.Set(__instance, ___m_backTool);
								logger.LogInfo($"Attaching OneHandedWeapon {skillType} to dualAxe joint for {player.GetPlayerName()}");
							}
						}
					}
				}
			}
			catch (System.Exception e)
			{
				// On any error the game's attach still goes ahead, using whatever joint had been
				// set so far.
				logger.LogError("Caught error: " + e.ToString());
			}
			return true;
		}

		/// <summary>
		/// Harmony passes the postfix the same by-reference joint. Comparing it with GetJoint shows
		/// whether the prefix redirected this item.
		/// </summary>
		[HarmonyPostfix, HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.AttachItem))]
		public static void AttachItem_Postfix(VisEquipment __instance, ref GameObject __result, ref Transform joint)
		{
			try
			{
				if (dualAxeJoint.enabled && joint == dualAxeJoint.GetJoint(__instance) )
				{
					var meshRenderers = __result.GetComponentsInChildren<MeshRenderer>(false);

					// Single-mesh items are skipped, since they have no second piece to split off.
					if (meshRenderers.Length > 1)
					{
						if (berserkirEditSFX.Value)
						{
							// A child named Clouds is removed. Every other child with a
							// ParticleSystem is cloned, and the clone is reparented to the second
							// mesh so the effect shows on both axes.
							foreach (Transform child in __result.transform)
							{
								if (child.name == "Clouds")
								{
									Destroy(child.gameObject);
									continue;
								}
								var partical = child.GetComponent<ParticleSystem>();
								if (partical != null)
								{
									GameObject.Instantiate(child.gameObject, child.parent, true).transform.SetParent(meshRenderers[1].transform, true);
								}
							}
						}
						dualAxeJoint.ApplySecond(__instance, __result);
					}
				}
				else if(earlyAxesJoint.enabled && joint == earlyAxesJoint.GetJoint(__instance))
				{
					earlyAxesJoint.ApplySecond(__instance, __result);
				}
			}
			catch (System.Exception e)
			{
				logger.LogError("Caught error: " + e.ToString());
			}
		}
    }

	/// <summary>
	/// Ties another object's lifetime to this one: when this component is destroyed, it destroys
	/// the referenced object if it still exists.
	/// </summary>
	public class DestroyOther: MonoBehaviour
	{
		public GameObject other; 
		void OnDestroy()
		{
			if (other)
			{
				Destroy(other);
			}
		}
	}
}
