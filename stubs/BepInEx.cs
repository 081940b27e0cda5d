// Stand-in for the BepInEx mod loader: the plug-in attribute and base class, the configuration file
// and the log that the plug-in uses. It loads nothing by itself; the start adds the plug-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	/// <summary>
	/// Stub Value setter: it saves the file and raises SettingChanged on every set, even when the
	/// new value equals the old one, while BepInEx returns early on an equal value and neither
	/// saves nor raises the event.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public string GUID, Name, Version;
		public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
	}

	public class BaseUnityPlugin : MonoBehaviour
	{
		protected ManualLogSource Logger { get; }
		/// <summary>BepInEx/config/&lt;GUID&gt;.cfg under the working folder.</summary>
		public ConfigFile Config { get; }

		protected BaseUnityPlugin()
		{
			var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
			Logger = new ManualLogSource(info.Name);
			Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
		}
	}
}

namespace BepInEx.Configuration
{
	/// <summary>Lines "key = value" under "[section]"; "#" starts a comment.</summary>
	public class ConfigFile
	{
		readonly string path;
		readonly Dictionary<string, string> read = new Dictionary<string, string>();
		readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

		public ConfigFile(string path)
		{
			this.path = path;
			var section = "";
			foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
			{
				var text = line.Trim();
				var equals = text.IndexOf('=');
				if (text.StartsWith("["))
					section = text.Trim('[', ']');
				else if (equals > 0 && !text.StartsWith("#"))
					read[section + "\n" + text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
			}
		}

		/// <summary>The entry holds the file's value, else the default; the same key gives the same entry.</summary>
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
		{
			var bound = entries.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Section == section && e.Key == key);
			if (bound != null)
				return bound;
			var entry = new ConfigEntry<T>(this, section, key, description,
				read.TryGetValue(section + "\n" + key, out var text) ? (T)Parse(text, typeof(T)) : defaultValue);
			entries.Add(entry);
			Save();
			return entry;
		}

		static object Parse(string text, Type type)
		{
			if (type != typeof(Vector3))
				return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			var f = text.Split(',').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
			return new Vector3(f[0], f[1], f[2]);
		}

		internal static string Format(object value) => value is Vector3 v
			? string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", v.x, v.y, v.z)
			: Convert.ToString(value, CultureInfo.InvariantCulture);

		internal void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// Only "# description" is written above each entry in this stub, while BepInEx writes
			// "## description" followed by "# Setting type:" and "# Default value:" lines.
			File.WriteAllLines(path, entries.GroupBy(e => e.Section).SelectMany(group => new[] { "[" + group.Key + "]" }
				.Concat(group.SelectMany(e => e.Description == null ? new[] { e.Text } : new[] { "# " + e.Description, e.Text }))
				.Append("")));
		}
	}

	public abstract class ConfigEntryBase
	{
		public string Section { get; protected set; }
		public string Key { get; protected set; }
		public string Description { get; protected set; }
		internal abstract string Text { get; }
	}

	public class ConfigEntry<T> : ConfigEntryBase
	{
		readonly ConfigFile file;
		T value;

		internal ConfigEntry(ConfigFile file, string section, string key, string description, T value)
		{
			this.file = file;
			Section = section;
			Key = key;
			Description = description;
			this.value = value;
		}

		/// <summary>Setting it saves the file and raises SettingChanged.</summary>
		public T Value
		{
			get => value;
			set
			{
				this.value = value;
				file.Save();
				SettingChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler SettingChanged;

		internal override string Text => Key + " = " + ConfigFile.Format(value);
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		readonly string name;
		public ManualLogSource(string name) { this.name = name; }
		public void LogInfo(object data) => Console.WriteLine($"[Info   :{name}] {data}");
		public void LogError(object data) => Console.WriteLine($"[Error  :{name}] {data}");
	}
}
