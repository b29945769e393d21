// The example host: it does the game's and the loader's part. It loads the plug-in from its own
// folder, runs the game's frames and reads commands from standard input, one a line.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using Configgy;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    static GameObject player, cameraObject;

    /// <summary>Loads the main menu, then the plug-in, and runs one frame there.</summary>
    public static void Start()
    {
        SceneManager.LoadScene("Main Menu");
        var manager = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(manager);
        Assembly plugin = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Thundercopter.dll"));
        foreach (Type type in plugin.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null))
            manager.AddComponent(type);
        Engine.Frame();
    }

    public static void Main()
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null && Run(line)) { }
    }

    /// <summary>Runs one command; false once it is quit.</summary>
    public static bool Run(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        string rest = string.Join(" ", words.Skip(1));
        float F(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        try
        {
            switch (words[0])
            {
                case "quit": return false;
                case "scene": LoadLevel(rest); break;
                case "frames": for (int i = int.Parse(rest); i > 0; i--) Engine.Frame(); break;
                case "key": Input.Press(Enum.Parse<KeyCode>(rest, true)); break;
                case "move": InputSource().Move.value = new Vector2(F(1), F(2)); break;
                case "hold": Action(rest).Hold(); break;
                case "release": Action(rest).Release(); break;
                case "walk": player.transform.position = new Vector3(F(1), F(2), F(3)); break;
                case "look":
                    player.transform.rotation = Quaternion.Euler(0f, F(2), 0f);
                    cameraObject.transform.localRotation = Quaternion.Euler(F(1), 0f, 0f);
                    break;
                case "die": player.GetComponent<NewMovement>().dead = true; break;
                case "objects": foreach (GameObject root in Engine.Roots) Show(root.transform, ""); break;
                case "menu":
                    foreach (ConfigControl control in Controls()) Console.WriteLine(control.name + ": " + control.text);
                    break;
                case "set": Change(string.Join(" ", words.Skip(1).SkipLast(1)), words.Length > 2 ? words[^1] : null); break;
                case "press": Change(rest, null); break;
                default: Console.WriteLine("Unknown command: " + words[0]); break;
            }
        }
        catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException)
        {
            Console.WriteLine("Can't read the command: " + line);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
        return true;
    }

    static PlayerInput InputSource() => InputManager.instance.InputSource;

    static InputActionState Action(string name) => name.ToLowerInvariant() switch
    {
        "fire1" => InputSource().Fire1,
        "fire2" => InputSource().Fire2,
        "jump" => InputSource().Jump,
        "slide" => InputSource().Slide,
        _ => throw new ArgumentException(name),
    };

    static ConfigControl[] Controls() =>
        ConfigBuilder.Menus.SelectMany(page => page.GetComponentsInChildren<ConfigControl>(true)).ToArray();

    // A button takes no value; a setting takes one of its own.
    static void Change(string name, string value)
    {
        ConfigControl control = Controls().FirstOrDefault(c => c.name == name);
        if (control == null) Console.WriteLine("No setting named \"" + name + "\".");
        else if (!control.change(value)) Console.WriteLine("\"" + name + "\" " + (value == null ? "needs a value." : "has no value \"" + value + "\"."));
    }

    static void Show(Transform t, string indent)
    {
        GameObject g = t.gameObject;
        Rigidbody body = g.GetComponent<Rigidbody>();
        Light light = g.GetComponent<Light>();
        Console.WriteLine(indent + g.name + " at " + t.position + " on " + LayerMask.LayerToName(g.layer)
            + (g.activeSelf ? "" : " inactive") + (body ? " velocity " + body.velocity : "")
            + (light ? " " + light.type + " light, spot angle " + light.spotAngle + ", range " + light.range + ", intensity " + light.intensity : ""));
        foreach (Transform child in t) Show(child, indent + "  ");
    }

    // Outside the main menu a level is built: the player, its camera and guns, the HUD and input.
    static void LoadLevel(string name)
    {
        SceneManager.LoadScene(name);
        if (name == "Main Menu") return;
        player = new GameObject("Player");
        player.AddComponent<NewMovement>();
        player.AddComponent<Rigidbody>();
        CapsuleCollider body = player.AddComponent<CapsuleCollider>();
        body.center = new Vector3(0f, 1f, 0f);
        cameraObject = new GameObject("Main Camera");
        cameraObject.transform.SetParent(player.transform);
        cameraObject.transform.localPosition = new Vector3(0f, 1.5f, 0f);
        cameraObject.AddComponent<CameraController>();
        var guns = new GameObject("Guns");
        guns.transform.SetParent(cameraObject.transform);
        guns.AddComponent<GunControl>();
        new GameObject("Revolver").transform.SetParent(guns.transform);
        new GameObject("Shotgun").transform.SetParent(guns.transform);
        new GameObject("Canvas").AddComponent<HudMessageReceiver>();
        new GameObject("InputManager").AddComponent<InputManager>();
    }
}
