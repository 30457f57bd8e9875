#nullable disable
using System;
using System.Diagnostics;
using BepInEx.Preloader.Core.Patching;

namespace BepInEx
{
	/// <summary>
	/// Marks this assembly as a BepInEx plugin.
	/// Automatically generates entrypoint code to the plugin class.
	/// </summary>

	[Conditional("CodeGeneration")]
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	internal sealed class BepInAutoPluginAttribute : Attribute
	{
		public BepInAutoPluginAttribute(string id = null, string name = null, string version = null) { }
	}
}

namespace BepInEx.Preloader.Core.Patching
{
	/// <summary>
	/// Marks this assembly as a BepInEx preloader patcher.
	/// Automatically generates entrypoint code to the preloader patcher class.
	/// </summary>
	[Conditional("CodeGeneration")]
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	internal sealed class PatcherAutoPluginAttribute : Attribute
	{
		public PatcherAutoPluginAttribute(string id = null, string name = null, string version = null) { }
	}
}
