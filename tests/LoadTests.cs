/*
 * Checks that the plugin loads its asset bundle, its settings menu and its Harmony patch. It also
 * checks that menu changes survive a restart of a copied game folder, and that a missing bundle is
 * reported on the HUD on each frame.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using WelleLor;
using Xunit;

public class LoadTests
{
    /// <summary>
    /// Default menu lines in menu order. The first test compares only the names before each colon,
    /// and the second test requires the whole lines.
    /// </summary>
    static readonly string[] Defaults =
    {
        "Enter/Exit key: T", "Spawn key: Y", "Inside of vehicle visible: False", "Spawn Thundercopter: [SPAWN]",
        "Kill Thundercopter: [DESTROY]", "Thundercopter railcannon shot type: Electric",
        "Thundercopter machinegun shot type: Hitscan", "Vechicle type: Helicopter", "Ability type: Harpoon", "Ability key: E",
    };

    [Fact]
    public void PluginLoadsBundleSettingsAndPatch()
    {
        string menu = Game.Run("scene Main Menu", "frames 1", "menu");

        Assert.Equal(10, Thundercopter.tmbundle.GetAllAssetNames().Length);
        Assert.Contains("assets/formods/thundermechroomprefab/sounds/tmechcantuseability.prefab", Thundercopter.tmbundle.GetAllAssetNames());
        Assert.Equal("stairs", Thundercopter.tmroom.name);
        // The names before the first colon must match in count and order. RemoveEmptyEntries drops
        // the empty piece after the last newline.
        Assert.Equal(Defaults.Select(d => d.Split(':')[0]), menu.Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Select(d => d.Split(':')[0]));
        Patches patches = Harmony.GetPatchInfo(typeof(BeamgunBeam).GetMethod("Update", AccessTools.all));
        // Single requires exactly one prefix on BeamgunBeam.Update, and that prefix must be owned
        // by this plugin's GUID.
        Assert.Equal(PluginInfo.PLUGIN_GUID, patches.Prefixes.Single().owner);
    }

    [Fact]
    public void SettingIsKeptForTheNextStart()
    {
        string folder = Game.CopyProgram();

        // The value 7 and the name Spawn keys are both rejected without undoing the earlier change
        // to U.
        string first = Game.Start(folder, "menu\nset Spawn key U\nset Spawn key 7\nset Spawn keys U\nquit\n");
        string second = Game.Start(folder, "menu\n");

        Assert.All(Defaults, line => Assert.Contains(line + "\n", first));
        Assert.Contains("\"Spawn key\" has no value \"7\".", first);
        Assert.Contains("No setting named \"Spawn keys\".", first);
        Assert.Contains("Spawn key: U", second);
        Assert.Contains("Enter/Exit key: T", second);
    }

    [Fact]
    public void MissingBundleIsShownOnEveryFrame()
    {
        string folder = Game.CopyProgram();
        File.Delete(Path.Combine(folder, "thundermechroomprefab"));

        string output = Game.Start(folder, "scene Level 0-1\nframes 2\n");

        // Splitting gives one more piece than there are occurrences, so a count of 2 means the
        // message appeared once on each of the two frames.
        Assert.Equal(2, output.Split("HUD: Thundercopter mod failed to load.\r\n<color=green>The asset bundle (thundermechroomprefab) is missing").Length - 1);
    }
}
