/*
 * Holds the identifier, display name and version that the plugin attribute and the config builder
 * register under.
 */
using System.Runtime.CompilerServices;
using BepInEx;
using Configgy;
using HarmonyLib;
using UnityEngine;

namespace WelleLor
{
	public static class PluginInfo
	{
		public const string PLUGIN_GUID = "telvora.thundercopter";
		public const string PLUGIN_NAME = "Thundercopter";
		public const string PLUGIN_VERSION = "1.1.2";
	}
}
