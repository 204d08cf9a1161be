// Stand-in for the game (KSP): its config nodes, the game database of GameData files, and the
// localiser that reads the Localization nodes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

public class ConfigNode
{
	public string name;
	public readonly List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
	public readonly List<ConfigNode> nodes = new List<ConfigNode>();

	public ConfigNode(string name)
	{
		this.name = name;
	}

	public static ConfigNode Load(string path)
	{
		return Parse(File.ReadAllText(path));
	}

	/// <summary>
	/// Reads the game's cfg text: "name { ... }" nodes, "key = value" lines and // comments. The
	/// returned root holds the top-level nodes and values.
	/// </summary>
	public static ConfigNode Parse(string text)
	{
		var root = new ConfigNode("root");
		var stack = new Stack<ConfigNode>();
		stack.Push(root);
		var pendingName = string.Empty;
		foreach (var rawLine in text.Split('\n'))
		{
			var commentStart = rawLine.IndexOf("//", StringComparison.Ordinal);
			var line = commentStart >= 0 ? rawLine.Substring(0, commentStart) : rawLine;
			foreach (var token in Regex.Split(line, "([{}])"))
			{
				var trimmed = token.Trim();
				if (trimmed == "{")
				{
					var node = new ConfigNode(pendingName);
					stack.Peek().nodes.Add(node);
					stack.Push(node);
					pendingName = string.Empty;
				}
				else if (trimmed == "}")
				{
					stack.Pop();
				}
				else if (trimmed.Contains("="))
				{
					var separator = trimmed.IndexOf('=');
					stack.Peek().values.Add(new KeyValuePair<string, string>(trimmed.Substring(0, separator).Trim(), trimmed.Substring(separator + 1).Trim()));
				}
				else if (trimmed.Length > 0)
				{
					pendingName = trimmed;
				}
			}
		}
		return root;
	}

	public ConfigNode GetNode(string nodeName)
	{
		return nodes.Find(node => node.name == nodeName);
	}

	public string GetValue(string valueName)
	{
		foreach (var value in values)
		{
			if (value.Key == valueName)
			{
				return value.Value;
			}
		}
		return null;
	}

	public bool TryGetValue(string valueName, ref string value)
	{
		var text = GetValue(valueName);
		if (text == null)
		{
			return false;
		}
		value = text;
		return true;
	}

	public bool TryGetValue(string valueName, ref bool value)
	{
		bool parsed;
		if (!bool.TryParse(GetValue(valueName), out parsed))
		{
			return false;
		}
		value = parsed;
		return true;
	}

	public bool TryGetValue(string valueName, ref int value)
	{
		int parsed;
		if (!int.TryParse(GetValue(valueName), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
		{
			return false;
		}
		value = parsed;
		return true;
	}

	public bool TryGetValue(string valueName, ref float value)
	{
		float parsed;
		if (!float.TryParse(GetValue(valueName), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
		{
			return false;
		}
		value = parsed;
		return true;
	}

	/// <summary>
	/// Reads "r, g, b" or "r, g, b, a"; alpha is 1 when left out.
	/// </summary>
	public bool TryGetValue(string valueName, ref Color value)
	{
		var text = GetValue(valueName);
		if (text == null)
		{
			return false;
		}
		var parts = text.Split(',');
		var channels = new float[] { 0f, 0f, 0f, 1f };
		if (parts.Length < 3 || parts.Length > 4)
		{
			return false;
		}
		for (var index = 0; index < parts.Length; index++)
		{
			if (!float.TryParse(parts[index].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out channels[index]))
			{
				return false;
			}
		}
		value = new Color(channels[0], channels[1], channels[2], channels[3]);
		return true;
	}
}

public class GameDatabase
{
	private static readonly string[] textureExtensions = { ".png", ".dds", ".tga", ".jpg" };
	private static readonly string[] audioExtensions = { ".wav", ".ogg" };
	private readonly string root;
	private readonly List<ConfigNode> configs = new List<ConfigNode>();

	private GameDatabase(string gameDataPath)
	{
		root = gameDataPath;
		foreach (var path in Directory.GetFiles(gameDataPath, "*.cfg", SearchOption.AllDirectories))
		{
			configs.AddRange(ConfigNode.Load(path).nodes);
		}
	}

	public static GameDatabase Instance { get; private set; }

	/// <summary>
	/// Loads a GameData folder, as the game does at start: every cfg file's top-level nodes, and
	/// textures and sounds by their path without extension.
	/// </summary>
	public static void Load(string gameDataPath)
	{
		Instance = new GameDatabase(gameDataPath);
	}

	public ConfigNode[] GetConfigNodes(string typeName)
	{
		return configs.FindAll(node => node.name == typeName).ToArray();
	}

	public Texture2D GetTexture(string url, bool asNormalMap)
	{
		return findFile(url, textureExtensions) ? new Texture2D { name = url } : null;
	}

	public AudioClip GetAudioClip(string url)
	{
		return findFile(url, audioExtensions) ? new AudioClip { name = url } : null;
	}

	private bool findFile(string url, string[] extensions)
	{
		return Array.Exists(extensions, extension => File.Exists(Path.Combine(root, url + extension)));
	}
}

namespace KSP.Localization
{
	public static class Localizer
	{
		private static readonly Dictionary<string, string> tags = new Dictionary<string, string>();

		/// <summary>
		/// Takes the tags of that language from the Localization nodes that the game database
		/// loaded.
		/// </summary>
		public static void SwitchToLanguage(string language)
		{
			tags.Clear();
			foreach (var localization in GameDatabase.Instance.GetConfigNodes("Localization"))
			{
				var languageNode = localization.GetNode(language);
				if (languageNode == null)
				{
					continue;
				}
				foreach (var tag in languageNode.values)
				{
					tags[tag.Key] = tag.Value;
				}
			}
		}

		/// <summary>
		/// The tag's text with &lt;&lt;1&gt;&gt;, &lt;&lt;2&gt;&gt; … filled from the arguments;
		/// an unknown tag comes back as it is.
		/// </summary>
		public static string Format(string template, params object[] args)
		{
			string text;
			if (!tags.TryGetValue(template, out text))
			{
				return template;
			}
			for (var index = 0; index < args.Length; index++)
			{
				text = text.Replace("<<" + (index + 1) + ">>", Convert.ToString(args[index], CultureInfo.InvariantCulture));
			}
			return text;
		}
	}
}
