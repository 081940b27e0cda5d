/*
 * Builds a two-level joint per VisEquipment from config: a rotation object under the given parent,
 * and a position child offset inside the rotated frame. The position object is returned as the
 * attach point. Bind must run before enabled or Set are used, and config changes re-apply every
 * joint already created.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValheimHipSword
{
	public class OffsetTransform
	{
		public ConfigEntry<bool> configEnabled;
		public ConfigEntry<Vector3> configAngle, configOffset;

		protected string _name;
		public string name { get => _name; }

		public bool enabled { get => configEnabled.Value; }

		protected Dictionary<VisEquipment, Pair> instances = new Dictionary<VisEquipment, Pair>();
		protected class Pair
		{
			public Transform rot, pos;
		}
		public OffsetTransform(string name)
		{
			_name = name;
		}

		public void Bind(ConfigFile Config, bool defualtEnabled, Vector3 defaultOffset, Vector3 defaultAngle)
		{
			configEnabled = Config.Bind(this._name, "_" + this._name + " Enabled", defualtEnabled);
			configOffset = Config.Bind(this._name, _name + " Offset", defaultOffset);
			configAngle = Config.Bind(this._name, _name + " Angle", defaultAngle);
			configOffset.SettingChanged += Config_SettingChanged;
			configAngle.SettingChanged += Config_SettingChanged;
		}


		/// <summary>
		/// Re-applies the current config to each recorded joint whose equipment still exists and
		/// whose rotation object is still parented. The two-argument Set calls the virtual
		/// overload, so subclasses refresh their extra joints as well.
		/// </summary>
		protected void Config_SettingChanged(object sender, EventArgs e)
		{
			foreach (var pair in instances)
			{
				if (pair.Key && pair.Value.rot.parent)
				{
					Set(pair.Key, pair.Value.rot.parent);
				}
			}
		}

		protected virtual Pair Create()
		{
			var pair = new Pair();

			var rot = new GameObject(_name + " Rotation");
			var pos = new GameObject(_name + " Position");
			pair.rot = rot.transform;
			pair.pos = pos.transform;
			// The position object is a child of the rotation object, so the offset is applied
			// along the rotated axes.
			pair.pos.parent = pair.rot;
			return pair;
		}

		public Transform Set(VisEquipment visEquip, Transform parent)
		{
			// The offset is divided by 1000, so a config value of (0, 0, -5) places the joint
			// 0.005 units along the rotated z axis.
			return Set(visEquip, parent, configOffset.Value/1000.0f, configAngle.Value);
        }

		protected virtual Transform Set(VisEquipment visEquip, Transform parent, Vector3 localPosition, Vector3 localEuler)
		{
			if (!instances.TryGetValue(visEquip, out var pair))
			{
				pair = instances[visEquip] = Create();
			}

			// Unity objects destroyed elsewhere compare equal to null, so a dead pair is replaced
			// with a fresh one and the map entry is overwritten.
			if (pair.rot == null || pair.pos == null)
			{
				pair = instances[visEquip] = Create();
			}
			pair.rot.parent = parent;
			pair.rot.localPosition = Vector3.zero;
			pair.rot.localEulerAngles = localEuler;
			pair.rot.localScale = Vector3.one;

			pair.pos.localPosition = localPosition;
			pair.pos.localEulerAngles = Vector3.zero;
			pair.pos.localScale = Vector3.one;

			return pair.pos;
		}

		
		public Transform GetJoint(VisEquipment visEquip)
		{
			// Returns null for equipment that has never been passed to Set.
			return instances.TryGetValue(visEquip, out var pair) ? pair.pos : null;
		}
	}
}
