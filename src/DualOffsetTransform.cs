/*
 * Extends the offset joint with a second rotation and position pair, one per VisEquipment, for
 * weapons made of two meshes. Set places the primary pair through the base class and then the
 * second pair under the same parent. ApplySecond later moves the second mesh of the attached
 * weapon onto that second joint.
 */
using BepInEx.Configuration;
using System.Collections.Generic;
using UnityEngine;

namespace ValheimHipSword
{
    public class DualOffsetTransform : OffsetTransform
    {
		public ConfigEntry<Vector3> secondConfigAngle, secondConfigOffset;

		/// <summary>
		/// Second joint pairs, keyed by the equipment they belong to and kept apart from the base
		/// instances map.
		/// </summary>
		protected Dictionary<VisEquipment, Pair> secondInstances = new Dictionary<VisEquipment, Pair>();

		public DualOffsetTransform(string name):base(name)
		{
		}

		public void BindDual(ConfigFile Config, bool defualtEnabled, Vector3 defaultOffset, Vector3 defaultAngle, Vector3 secondDefaultOffset, Vector3 secondDefaultAngle)
		{
			// Bind runs first so the enabled flag and primary entries exist; the second entries
			// share the same config section.
			Bind(Config, defualtEnabled, defaultOffset, defaultAngle);
			secondConfigOffset = Config.Bind(this._name, _name + " Second Offset", secondDefaultOffset);
			secondConfigAngle = Config.Bind(this._name, _name + " Second Angle", secondDefaultAngle);

			secondConfigOffset.SettingChanged += Config_SettingChanged;
			secondConfigAngle.SettingChanged += Config_SettingChanged;
		}

		private Pair CreateDual()
		{
			var pair = Create();
			pair.pos.name += " (Second)";
			pair.rot.name += " (Second)";
			return pair;
		}

		protected override Transform Set(VisEquipment visEquip, Transform parent, Vector3 localPosition, Vector3 localEuler)
		{
			//Primary Item
			var ret = base.Set(visEquip, parent, localPosition, localEuler);
			//Secondary Item
			{
				//Transform Secondary
				if (!secondInstances.TryGetValue(visEquip, out var pair))
				{
					pair = secondInstances[visEquip] = CreateDual();
				}

				// A pair whose objects Unity has destroyed is rebuilt here, the same way the base
				// class rebuilds its own pairs.
				if (pair.rot == null || pair.pos == null)
				{
					pair = secondInstances[visEquip] = CreateDual();
				}
				pair.rot.parent = parent;
				pair.rot.localPosition = Vector3.zero;
				pair.rot.localEulerAngles = secondConfigAngle.Value;
				pair.rot.localScale = Vector3.one;

				// The offset is stored in thousandths, so the dual axe default (0, 5.2, 2.3)
				// becomes (0, 0.0052, 0.0023) in the rotated frame.
				pair.pos.localPosition = secondConfigOffset.Value / 1000.0f;
				pair.pos.localEulerAngles = Vector3.zero;
				pair.pos.localScale = Vector3.one;
			}
			return ret;
		}
		public Transform GetSecondJoint(VisEquipment visEquip)
		{
			return secondInstances.TryGetValue(visEquip, out var pair) ? pair.pos : null;
		}

		//Changes joint on SecondItem for attached item
		public void ApplySecond(VisEquipment visEquip, GameObject weaponInstance)
		{
			var meshRenderers = weaponInstance.GetComponentsInChildren<MeshRenderer>(false);
			// Only weapons with at least two active mesh renderers have a second piece, and the
			// renderer at index 1 is taken as that piece.
			if (meshRenderers.Length > 1)
			{
				var secondItem = meshRenderers[1].transform;
				var secondItemJoint = GetSecondJoint(visEquip);
				if (secondItemJoint != null)
				{
					var secondLocalPosition = secondItem.localPosition;
					var secondLocalRotation = secondItem.localRotation;

					secondItem.SetParent(secondItemJoint, true);
					// The saved local position is multiplied by the piece's own scale before it is
					// placed under the new joint.
					secondItem.localPosition = Vector3.Scale(secondLocalPosition, secondItem.localScale);
					secondItem.localRotation = secondLocalRotation;

					// Once reparented, the piece is no longer inside the weapon's hierarchy, so
					// this component destroys it when the weapon object goes away.
					weaponInstance.AddComponent<DestroyOther>().other = secondItem.gameObject;
				}
			}
		}
    }
}
