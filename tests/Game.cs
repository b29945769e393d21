using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The one example host of the test run, driven by its own commands.</summary>
static class Game
{
    static readonly StringWriter output = new StringWriter();

    static Game()
    {
        // Each run starts from the default settings, the walker locked.
        string config = Path.Combine(AppContext.BaseDirectory, "config");
        if (Directory.Exists(config)) Directory.Delete(config, true);
        Console.SetOut(output);
        Host.Start();
    }

    /// <summary>Runs the commands and gives what the game printed meanwhile.</summary>
    public static string Run(params string[] commands)
    {
        output.GetStringBuilder().Clear();
        foreach (string command in commands) Host.Run(command);
        return output.ToString();
    }

    public static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + ", got " + actual);

    /// <summary>The scene's objects of that name, in the order they were made.</summary>
    public static GameObject[] All(string name) =>
        Engine.Roots.SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject).Where(g => g.name == name).ToArray();

    public static GameObject Find(string name) => All(name).LastOrDefault();

    public static int Count(string name) => All(name).Length;

    public static string Walk(Vector3 p) => Run(FormattableString.Invariant($"walk {p.x} {p.y} {p.z}"), "frames 1");

    /// <summary>The invisible aiming beam under the camera, the first beam made.</summary>
    public static BeamgunBeam AimBeam => All("BeamgunBeam(Clone)")[0].GetComponent<BeamgunBeam>();

    public static T Prefab<T>(string key) => WelleLor.Thundercopter.Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/" + key).GetComponent<T>();

    /// <summary>A new level, with the vehicle type chosen.</summary>
    public static void Level(string type = "Helicopter") => Run("scene Level 0-1", "set Vechicle type " + type);

    /// <summary>Spawns the vehicle in a new level and boards it.</summary>
    public static void Board(string type = "Helicopter")
    {
        Level(type);
        Run("key Y", "frames 100", "walk 0 " + (type == "Walker" ? 8 : 0) + " 2", "key T", "frames 30");
    }

    /// <summary>Unlocks the walker the only way there is: by walking into its pickup in Level 7-2.</summary>
    public static void Unlock()
    {
        if (WelleLor.Thundercopter.hasthundermech.Value) return;
        Run("scene Level 7-2", "frames 1");
        Walk(WelleLor.Thundercopter.tmpickup.transform.position);
    }

    /// <summary>Starts the host program in a folder of its own, as a user would, and gives its output.</summary>
    public static string Start(string folder, string input)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(folder, "example.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
        using Process process = Process.Start(start);
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        string text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return text;
    }

    /// <summary>A copy of the host program's files in a new folder, without its saved settings.</summary>
    public static string CopyProgram()
    {
        string folder = Directory.CreateTempSubdirectory("thundercopter").FullName;
        foreach (string file in Directory.GetFiles(AppContext.BaseDirectory)) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        return folder;
    }
}
