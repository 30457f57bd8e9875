// The part of Plugin that the BepInEx.AutoPlugin source generator emits for [BepInAutoPlugin] (the generator is not served).
using BepInEx;

namespace PeakThingsCameraMaterialPatch;

[BepInPlugin(Id, Name, Version)]
public partial class Plugin
{
    public const string Id = "PeakThingsCameraMaterialPatch";
    public const string Name = "PeakThingsCameraMaterialPatch";
    public const string Version = "1.0.0";
}
