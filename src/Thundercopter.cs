/*
 * Adds a drivable vehicle to the game as a BepInEx plugin. Update polls keys, builds the vehicle
 * on demand and runs entering, weapons, abilities and the death sequence, while FixedUpdate
 * applies movement forces and the walker's gait, jets and landing stomp. Nearly all state is
 * static, so the Configgy buttons, the scene-load reset and both loops share one vehicle through
 * heli, legs, inheli and the timers. MakeHeli must run before MakeLegs, which reparents the
 * existing body. Every projectile aims at hitPosition of a camera-mounted BeamgunBeam whose Update
 * the nested Harmony patch replaces.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine.UI;
using Configgy;
using System.IO;
using System.Reflection;

namespace WelleLor
{
	/// <summary>
	/// The plugin instance only hosts Unity's callbacks; the vehicle lives in static fields, so the
	/// static Configgy button callbacks reach it without a reference to this object.
	/// </summary>
	[BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
	[BepInDependency("Hydraxous.ULTRAKILL.Configgy")]
	public class Thundercopter : BaseUnityPlugin
    {
		/// <summary>
		/// Prefab for the room placed in Level 7-2, read from the bundle in Awake or, failing that,
		/// retried by Update inside that level; tmroom2 is the placed instance and tmpickup the
		/// unlock object put inside it.
		/// </summary>
		public static UnityEngine.GameObject tmroom;
		public static UnityEngine.GameObject tmroom2;
		public static UnityEngine.GameObject tmpickup;
		/// <summary>
		/// Loaded once from the file named thundermechroomprefab beside the plugin DLL. While it is
		/// null, Update repeats an error message every frame and candoshit never turns on, so the
		/// vehicle code stays off.
		/// </summary>
		public static UnityEngine.AssetBundle tmbundle;
		/// <summary>
		/// Main and tail rotor sprites made by MakeHeli; Heli spins them and hides them in Walker
		/// mode.
		/// </summary>
		private static GameObject blades;
		private static GameObject blades2;
		/// <summary>
		/// True from KillHeli until the death sequence in Heli destroys the body; while set,
		/// SpawnHeli does nothing for the existing body and the Walker branch of Heli is skipped.
		/// </summary>
		private static bool helidead;
		/// <summary>
		/// Seconds left before SpawnHeli may build a new body; KillHeli sets it to 7 and Update
		/// counts it down at one per second.
		/// </summary>
		public static float helispawndelay;



		/// <summary>
		/// Becomes true the first time Update sees the main menu with the bundle loaded and never
		/// goes back; Heli and FixedUpdate run only while it is set and the scene is not the main
		/// menu.
		/// </summary>
		private bool candoshit = false;

		public Thundercopter()
        {
		}

		/// <summary>
		/// Lets the enter or exit hint show once; it is cleared after the message and set again on
		/// each enter or exit.
		/// </summary>
		private static bool cansendhudtip = true;
		/// <summary>
		/// Tuning shared by FixedUpdate: the helicopter caps speed at speed / 150 (about 66.7), the
		/// walker at speed / 500 (20), the walker jet at jumpfrc / 500 (7.5), and the dive is
		/// gravity × 5 (75).
		/// </summary>
		private static float speed = 10000f;
		private static float gravity = 15f;
		private static float jumpfrc = 3750f;

		[Configgy.Configgable("", "Enter/Exit key", 0, "Key to enter the Thundercopter.")]
		private static ConfigKeybind exitkey = new ConfigKeybind(KeyCode.T);

		[Configgy.Configgable("", "Spawn key", 0, "Key to spawn the Thundercopter.")]
		private static ConfigKeybind spawnkey = new ConfigKeybind(KeyCode.Y);

		[Configgy.Configgable("", "Inside of vehicle visible", 0, "Makes the inside of the vehicle visible whilst driving it.\n May greatly obstruct player vision.")]
		private static ConfigToggle insidevisible = new ConfigToggle(false);

		public static ConfigBuilder ConfigBuilder { get; private set; }
		/// <summary>
		/// Loads an Addressables asset by key and blocks until the load finishes; it is called on
		/// every shot and effect, so each spawn waits on this load.
		/// </summary>
		public static T Fetch<T>(string key)
		{
			return Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
		}
		/// <summary>
		/// Reads a named asset from the mod's own bundle, so it needs tmbundle, loaded in Awake.
		/// </summary>
		public static T FetchFromBundle<T>(string key) where T : UnityEngine.Object
        {
			return tmbundle.LoadAsset<T>(key);
		}
		public static SpawnMenuSectionReference helisection;

		public static bool canspawnheli;
		public static Button helibutton;
		public static TextMeshProUGUI helitext;

		/// <summary>
		/// Body built by MakeHeli; it is a root object in Helicopter mode and a child of legs in
		/// Walker mode, and becomes null after the death sequence destroys it or a scene load
		/// clears it.
		/// </summary>
		public static GameObject heli;
		/// <summary>
		/// True while the player drives; Heli then pins the player to the body and FixedUpdate
		/// turns movement input into vehicle forces.
		/// </summary>
		public static bool inheli;
		/// <summary>
		/// Set to 0.5 s on every enter or exit and counted down in Heli, so one key press cannot
		/// enter and leave on consecutive frames.
		/// </summary>
		public static float heliexitdelay;

		private static float heliupdown;

		/// <summary>
		/// Asks for the one-shot player restore at the end of Heli; set while driving, by KillHeli
		/// and on scene load, and cleared once the restore has run.
		/// </summary>
		private static bool canchangeplayer;
		private static List<GameObject> hiddenweapons = new List<GameObject>();

		/// <summary>
		/// Death sequence counters: KillHeli queues four beams and beamtimer spaces them 0.25 s
		/// apart before the final explosion.
		/// </summary>
		private static int beamsleft;
		private static float beamtimer;
		/// <summary>
		/// Leg swing in degrees, eased toward ±45 while walking and toward 0 when idle, jumping or
		/// after the stomp; Heli multiplies it by the movement input to pose each leg.
		/// </summary>
		private float legrot;

		/// <summary>
		/// Root of the walker built by MakeLegs, carrying the Rigidbody and capsule that
		/// FixedUpdate moves, with heli parented beneath it; destroyed on a switch to Helicopter
		/// mode or by KillHeli.
		/// </summary>
		public static GameObject legs;
		/// <summary>
		/// Velocity change, in units per second, given to the harpoon and the cannonball at launch.
		/// </summary>
		private static float harpoonforce = 200f;
		/// <summary>
		/// Cooldown after any ability, set to 1 s by each Fire method and counted down in Heli.
		/// </summary>
		private static float harpoonshotdelay;
		/// <summary>
		/// Holds the last harpoon; while that object still exists, no ability of any type can fire.
		/// </summary>
		private static GameObject harpoon;
		private static GameObject harpoon2;
		private static GameObject harpoon3;

		/// <summary>
		/// Cooldowns of the two gun pairs. The first timer of each pair counts down at one per
		/// second and the second at two, so the second gun of a pair fires halfway through the
		/// first's cooldown; canshoot2 and canshoot3 mark that this second shot is still owed.
		/// </summary>
		private static float shoottimer;
		private static float shoot2timer;
		private static bool canshoot2 = false;
		/// <summary>
		/// Rotor angle in degrees, growing every frame at 1500 °/s while driven and 150 °/s
		/// otherwise.
		/// </summary>
		private static float bladerot;
		private static float shoot3timer;
		private static float shoot4timer;
		private static bool canshoot3 = false;

		/// <summary>
		/// Leg and barrel objects of the current walker, set by MakeLegs and posed by Heli and by
		/// the stomp timers in FixedUpdate.
		/// </summary>
		private static GameObject lleg;
		private static GameObject rleg;
		private static GameObject barrel;

		public static HookArm hook;

		/// <summary>
		/// Aim helper: a BeamgunBeam made a child of the camera, whose hitPosition, filled by
		/// BGPatch.UpdatePatch, is the point every rocket, pellet and ability shot is turned
		/// toward.
		/// </summary>
		private static GameObject beamcutterbeam;
		private static BeamgunBeam bcbeam;
		/// <summary>
		/// Menu buttons calling the same static SpawnHeli and KillHeli that the spawn key and the
		/// death check use.
		/// </summary>
		[ConfiggableAttribute("", "Spawn Thundercopter", 0, "Spawns Thundercopter.")]
		private static ConfigButton spawnbutton = new ConfigButton(SpawnHeli, "SPAWN");
		[ConfiggableAttribute("", "Kill Thundercopter", 0, "Kills Thundercopter.")]
		private static ConfigButton killbutton = new ConfigButton(KillHeli, "DESTROY");


		/// <summary>
		/// Choices come from every value of the enum, so a new enum member becomes a new entry;
		/// Heli and the Shoot methods read the value each frame, so changes apply at once.
		/// </summary>
		[ConfiggableAttribute("", "Thundercopter railcannon shot type", 0, "Defines what beam the top guns shoot.")]
		private static ConfigDropdown<ThunderCopterShotType> topbeamtype = new ConfigDropdown<ThunderCopterShotType>((ThunderCopterShotType[])Enum.GetValues(typeof(ThunderCopterShotType)));

		[ConfiggableAttribute("", "Thundercopter machinegun shot type", 0, "Defines what the bottom guns shoot.")]
		private static ConfigDropdown<ThunderCopterBottomShotType> bottombeamtype = new ConfigDropdown<ThunderCopterBottomShotType>((ThunderCopterBottomShotType[])Enum.GetValues(typeof(ThunderCopterBottomShotType)));

		/// <summary>
		/// Helicopter or Walker; Heli reconciles the body with this choice every frame, building or
		/// destroying legs, so it may change while the vehicle exists. Awake and Update reset it
		/// while hasthundermech is false.
		/// </summary>
		[ConfiggableAttribute("", "Vechicle type", 0, "Choose what type of vehicle the Thundercopter is.")]
		private static ConfigDropdown<ThunderCopterType> tctype = new ConfigDropdown<ThunderCopterType>((ThunderCopterType[])Enum.GetValues(typeof(ThunderCopterType)));

		[ConfiggableAttribute("", "Ability type", 0, "Choose what type of ability the Thundermech uses.")]
		private static ConfigDropdown<AbilityType> ability = new ConfigDropdown<AbilityType>((AbilityType[])Enum.GetValues(typeof(AbilityType)));

		[ConfiggableAttribute("", "Ability key", 0, "Key to activate chosen Thundermech ability.")]
		private static ConfigKeybind abilitykey = new ConfigKeybind(KeyCode.E);

		private static bool grounded = true;

		/// <summary>
		/// Visual body from the bundle, a child of heli. Its children 0 and 1 hold the doors, and
		/// child 2 is arms, whose children 0, 2 and 4 are the harpoon, laser and cannonball mounts
		/// that Heli toggles and the Fire methods spawn from.
		/// </summary>
		private static GameObject tcmodel;
		private static Transform arms;

		/// <summary>
		/// Gait state: direction is true while the capsule shortens toward 6 and false while it
		/// lengthens to 7.5; direction2 flips at each step and picks the way legrot swings.
		/// </summary>
		private static bool direction;
		private static bool direction2;

		/// <summary>
		/// Unlock flag kept as a Configgy value with no label; while false, the Walker type is
		/// refused and the unlock pickup is placed in Level 7-2.
		/// </summary>
		[ConfiggableAttribute("", null, 0, null)]
		public static InternalConfigValue<bool> hasthundermech = new InternalConfigValue<bool>(false);

		/// <summary>
		/// Builds the config menu, hooks scene loads and loads the bundle before any later code
		/// needs it. Every asset name is logged, and the stairs prefab is only read when the bundle
		/// lists a second asset name.
		/// </summary>
		public void Awake()
        {
			ConfigBuilder = new ConfigBuilder(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME);

			ConfigBuilder.Build();
			ConfigBuilder.GetConfigElements();
			SceneManager.sceneLoaded += SceneManager_OnSceneLoaded;
			// The bundle reference is static, so the file is only loaded when no bundle is held
			// yet; a missing file leaves it null, which Update then reports.
			if (tmbundle == null)
			{
				string text = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				tmbundle = AssetBundle.LoadFromFile(Path.Combine(text, "thundermechroomprefab"));
				Log("Got bundle " + tmbundle, 1);
			}
			if (tmroom == null && tmbundle != null)
			{
				for (int i = 0; i < tmbundle.GetAllAssetNames().Length; i++)
				{
					Log(tmbundle.GetAllAssetNames()[i], 1);
				}
				if (tmbundle.GetAllAssetNames()[1] != null)
				{
					tmroom = FetchFromBundle<GameObject>("assets/formods/thundermechroomprefab/stairs.prefab");
				}
				Log(tmbundle.GetAllAssetNames()[1], 1);
			}
			// Without the unlock the vehicle type returns to its default, so a stored Walker
			// choice does not survive startup.
			if (!hasthundermech.Value)
            {
				tctype.ResetValue();
            }
		}

		/// <summary>
		/// Applies every Harmony patch in the assembly, BGPatch included, and clears the vehicle
		/// state the same way a scene load does.
		/// </summary>
		public void Start()
        {
			Harmony harmony = new Harmony(PluginInfo.PLUGIN_GUID);
			harmony.PatchAll();

			inheli = false;
			canchangeplayer = true;
			heli = null;
			legs = null;
			helispawndelay = 0f;
			helidead = false;
		}

		public void Update()
		{
			// candoshit only turns on at the main menu, so nothing vehicle-related runs until the
			// player has been to the menu once.
			if (!candoshit && SceneHelper.CurrentScene == "Main Menu" && tmbundle != null)
			{
				candoshit = true;
			}
			// Sent again on every frame for as long as the bundle is missing.
			if (tmbundle == null)
            {
				SendHudMessage("Thundercopter mod failed to load.\r\n<color=green>The asset bundle (thundermechroomprefab) is missing or in the wrong place. please place it where the mod's .dll is located.</color>", 0, true);
            }

			// Catches a Walker choice made in the menu without the unlock; the reset puts the type
			// back and the warning repeats on any further attempt.
			if (!hasthundermech.Value && tctype.Value == ThunderCopterType.Walker && candoshit)
			{
				tctype.ResetValue();
				SendHudMessage("<color=red> You must unlock the Thundermech first!</color>\nLook for V-Shaped lights in the direction of the Earthmovers.", 0, false);
			}

			if (candoshit && SceneHelper.CurrentScene != "Main Menu")
            {
				Heli();
			}

			// The room is placed once per visit: tmroom2 is static, but a destroyed Unity object
			// compares equal to null, so once the level unloads and destroys it, the room is
			// placed again on the next visit.
			if (SceneHelper.CurrentScene == "Level 7-2")
			{
				if (tmroom != null)
                {
                    if (tmroom2 == null)
                    {
                        tmroom2 = UnityEngine.Object.Instantiate(tmroom);
                        tmroom2.transform.position = new Vector3(-361.7052f, 39.1942f, 1401.286f);
						tmroom2.layer = LayerMask.NameToLayer("Environment");
						if (!hasthundermech.Value)
						{
							if (tmpickup == null)
							{
								// The pickup is parented to the room at the room's first child,
								// turned 180° about Y, and gets its behaviour from
								// tmech_triggerscr.
								tmpickup = UnityEngine.Object.Instantiate(FetchFromBundle<GameObject>("assets/formods/thundermechroomprefab/thundermech_unlockable.prefab"), tmroom2.transform.GetChild(0).transform.position, Quaternion.Euler(0, 180, 0), tmroom2.transform);
								tmpickup.AddComponent<tmech_triggerscr>();
							}
						}
					}
                }
                else
                {
					// Retries reading the room prefab in case Awake did not get it.
					tmroom = FetchFromBundle<GameObject>("assets/formods/thundermechroomprefab/stairs.prefab");
				}
				
			}
		}

		/// <summary>
		/// Acts only for the load that becomes the active scene, so an additively loaded scene does
		/// not reset the vehicle. References are dropped and canchangeplayer asks Heli to give
		/// physics and weapons back to the player.
		/// </summary>
		private void SceneManager_OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			if (SceneManager.GetActiveScene() == scene)
			{
				inheli = false;
				canchangeplayer = true;
				heli = null;
				legs = null;
				helispawndelay = 0f;
				helidead = false;
			}
		}

		private void OnDestroy()
		{
			SceneManager.sceneLoaded -= SceneManager_OnSceneLoaded;
		}

		/// <summary>
		/// Passes the text to the game's HUD receiver with empty second and third arguments; delay
		/// and silent go through unchanged.
		/// </summary>
		public static void SendHudMessage(string msg, int delay, bool silent)
		{
			MonoSingleton<HudMessageReceiver>.Instance.SendHudMessage(msg, "", "", delay, silent);
		}

		/// <summary>
		/// type 1 writes a normal log line, 2 a warning and 3 an error; any other value writes
		/// nothing.
		/// </summary>
		public static void Log(string msg, int type)
        {
			if (type == 1)
            {
				Debug.Log(msg);
            }
			if (type == 2)
			{
				Debug.LogWarning(msg);
			}
			if (type == 3)
			{
				Debug.LogError(msg);
			}
			if (type > 3)
			{
				type = 3;
			}
		}

		/// <summary>
		/// Puts the named layer on the object and, recursing through each child, on every
		/// descendant. Heli relies on the last call winning, so a subtree can be given another
		/// layer after its parent's.
		/// </summary>
		public static void SetLayerRecursive(GameObject gobject, string layername)
        {
			gobject.layer = LayerMask.NameToLayer(layername);
			foreach (Transform t in gobject.transform)
			{
				t.gameObject.layer = LayerMask.NameToLayer(layername);
				Transform child = t.GetComponentInChildren<Transform>();
				if (child != null) SetLayerRecursive(t.gameObject, layername);
			}
		}

		public enum ThunderCopterType
		{
			Helicopter = 1,
			Walker
		}
		public enum ThunderCopterShotType
		{
			Electric = 1,
			Malicious,
			Rocket
		}
		public enum ThunderCopterBottomShotType
		{
			Hitscan = 1,
			Shotgun,
			Rocket
		}

		/// <summary>
		/// Each ability matches one arm mount: Harpoon is child 0, Laser child 2 and Cannonball
		/// child 4 of arms.
		/// </summary>
		public enum AbilityType
		{
			Harpoon = 1,
			Laser,
			Cannonball
		}

		/// <summary>
		/// Per-frame vehicle logic, run from Update outside the main menu. In order it handles the
		/// spawn key, reshapes the body for the chosen type, handles entering, doors and driving,
		/// fires weapons, plays the death sequence, sets render layers and fires abilities, then
		/// restores the player after leaving and counts down every cooldown.
		/// </summary>
		private void Heli()
		{
			if (Input.GetKeyDown(spawnkey.Value))
			{
				SpawnHeli();
			}
			if (heli != null)
			{
				// Made once and reused; it is parented to the camera with the camera's rotation,
				// so its forward follows the view. The TMechBeamID marker tells BGPatch to replace
				// this beam's Update with the plain aiming raycast.
				if (beamcutterbeam == null)
				{
					beamcutterbeam = UnityEngine.Object.Instantiate(Fetch<GameObject>("Assets/Prefabs/Unused/BeamgunBeam.prefab"), MonoSingleton<CameraController>.instance.transform.position, MonoSingleton<CameraController>.instance.transform.rotation, MonoSingleton<CameraController>.instance.transform);
					bcbeam = beamcutterbeam.GetComponent<BeamgunBeam>();
					bcbeam.beamWidth = 0;
					bcbeam.beamCheckSpeed = 0;
					beamcutterbeam.AddComponent<TMechBeamID>();
				}
				harpoonshotdelay = Mathf.MoveTowards(harpoonshotdelay, 0f, Time.deltaTime);
				// Undoes Walker mode: the body is unparented before legs are destroyed, since
				// destroying a parent takes its children too, and the walker-only barrel and arms
				// go. The body stays kinematic while dying so the death effects play in place.
				if (tctype.Value == ThunderCopterType.Helicopter)
				{
					blades.SetActive(true);
					blades2.SetActive(true);
					if (heli.GetComponent<AlwaysLookAtCamera>().enabled)
					{
						heli.GetComponent<AlwaysLookAtCamera>().enabled = false;
					}
					if (legs != null)
					{
						UnityEngine.Object.Destroy(legs);
						heli.transform.parent = null;
					}
					if (!helidead)
					{
						heli.GetComponent<Rigidbody>().isKinematic = false;
					}
					heli.GetComponent<BoxCollider>().enabled = true;
					if (barrel != null)
					{
						UnityEngine.Object.Destroy(barrel);
					}
					if (arms != null)
					{
						arms.gameObject.SetActive(false);
					}
				}
				// Skipped while dying. The body sits 2.5 units above the legs root and is made
				// kinematic without collider, leaving movement and collision to the legs Rigidbody
				// and capsule.
				if (tctype.Value == ThunderCopterType.Walker && !helidead)
				{
					blades.SetActive(false);
					blades2.SetActive(false);
					heli.transform.localPosition = new Vector3(0f, 2.5f, 0f);
					// KillHeli or a scene load can remove the legs, so they are rebuilt here;
					// MakeLegs moves them in front of the player.
					if (legs == null)
					{
						legs = MakeLegs();
					}
					if (legs != null)
					{
						if (inheli)
						{
							legs.transform.rotation = MonoSingleton<NewMovement>.instance.transform.rotation;
						}
					}

					heli.GetComponent<Rigidbody>().isKinematic = true;
					heli.GetComponent<BoxCollider>().enabled = false;
					Vector2 movementVector = MonoSingleton<InputManager>.instance.InputSource.Move.ReadValue<Vector2>();
					// Each leg tilts by legrot scaled by input, with opposite signs so they swing
					// against each other: legrot 30 and full forward input give the left leg 30°
					// and the right −30° about X. No swing while the stomp freezes the legs.
					if (!legs.GetComponent<Rigidbody>().isKinematic && inheli)
					{
						lleg.transform.localRotation = Quaternion.Euler(legrot * movementVector.y, 0f, -legrot * movementVector.x);
						rleg.transform.localRotation = Quaternion.Euler(-legrot * movementVector.y, 0f, legrot * movementVector.x);
					}
					// Outside the vehicle the legs hold a fixed resting pose.
					if (!inheli)
					{
						lleg.transform.localRotation = Quaternion.Euler(17f, 0f, 342);
						rleg.transform.localRotation = Quaternion.Euler(342f, 0f, 17f);
						heli.GetComponent<AlwaysLookAtCamera>().enabled = false;
					}
					else
					{
						heli.GetComponent<AlwaysLookAtCamera>().enabled = false;
					}
					// Only the arm for the chosen ability is shown; these child indices must match
					// the mounts the Fire methods read their muzzles from.
					if (arms != null)
					{
						arms.gameObject.SetActive(true);
						if (ability.Value == AbilityType.Harpoon)
						{
							arms.GetChild(0).gameObject.SetActive(true);
						}
						else
						{
							arms.GetChild(0).gameObject.SetActive(false);
						}
						if (ability.Value == AbilityType.Laser)
						{
							arms.GetChild(2).gameObject.SetActive(true);
						}
						else
						{
							arms.GetChild(2).gameObject.SetActive(false);
						}
						if (ability.Value == AbilityType.Cannonball)
						{
							arms.GetChild(4).gameObject.SetActive(true);
						}
						else
						{
							arms.GetChild(4).gameObject.SetActive(false);
						}
					}
				}
				// Entering needs the player within 5 units and the delay over; it rearms the hint
				// so the exit hint shows once.
				if (Mathf.Abs((MonoSingleton<NewMovement>.instance.transform.position - heli.transform.position).magnitude) < 5f)
				{
					if (cansendhudtip && heliexitdelay <= 0f && !inheli)
					{
						SendHudMessage("Press " + exitkey.Value + " to enter", 0, false);
						cansendhudtip = false;
					}
					if (Input.GetKeyDown(exitkey.Value) && !inheli && heliexitdelay <= 0f)
					{
						Log("entered heli", 1);
						inheli = true;
						heliexitdelay = 0.5f;
						cansendhudtip = true;
					}
				}
				// Doors open within 5 units while outside and close when farther or while driving;
				// at exactly 5 units they open but entering is refused, because that check needs
				// less than 5.
				if (Mathf.Abs((MonoSingleton<NewMovement>.instance.transform.position - heli.transform.position).magnitude) <= 5f && !inheli)
				{
					tcmodel.transform.GetChild(0).GetComponentInChildren<Door>().Open(false, false);
					tcmodel.transform.GetChild(1).GetComponentInChildren<Door>().Open(false, false);
				}
				if (Mathf.Abs((MonoSingleton<NewMovement>.instance.transform.position - heli.transform.position).magnitude) > 5f || inheli)
				{
					tcmodel.transform.GetChild(0).GetComponentInChildren<Door>().Close(false);
					tcmodel.transform.GetChild(1).GetComponentInChildren<Door>().Close(false);
				}
				if (inheli)
                {
					// KillHeli clears inheli; the rest of this block still runs this frame, while
					// the later inheli checks and the restore block already see it false and
					// restore the player at once.
					if (MonoSingleton<NewMovement>.instance.dead)
                    {
						KillHeli();
                    }
					// The body copies the camera rotation, so the up and right axes FixedUpdate
					// pushes the helicopter along follow the view.
					heli.transform.rotation = MonoSingleton<CameraController>.instance.transform.rotation;
					if (tctype.Value == ThunderCopterType.Walker)
					{
						// With the inside hidden the player sits at the body's centre; otherwise,
						// as in the helicopter, 1.5 units up and 2 forward.
						if (!insidevisible.Value)
						{
							MonoSingleton<NewMovement>.instance.transform.position = heli.transform.position;
						}
						else
						{
							MonoSingleton<NewMovement>.instance.transform.position = heli.transform.position + heli.transform.up * 1.5f + heli.transform.forward * 2f;
						}
					}
					if (tctype.Value == ThunderCopterType.Helicopter)
					{
						MonoSingleton<NewMovement>.instance.transform.position = heli.transform.position + heli.transform.up * 1.5f + heli.transform.forward * 2f;
					}

					if (cansendhudtip && heliexitdelay <= 0f)
					{
						SendHudMessage("Press " + exitkey.Value + " to exit", 0, false);
						cansendhudtip = false;
					}

					if (Input.GetKeyDown(exitkey.Value) && heliexitdelay <= 0f)
					{
						inheli = false;
						heliexitdelay = 0.5f;
						cansendhudtip = true;
					}
					// The player body is kept kinematic and welded to the vehicle each frame, and
					// all weapon children are hidden, the shown ones kept in hiddenweapons.
					// canchangeplayer stays true so that the block after exit restores physics and
					// shows those weapons again exactly once.
					MonoSingleton<NewMovement>.instance.GetComponent<Rigidbody>().isKinematic = true;
					for (int i = 0; i < MonoSingleton<GunControl>.instance.transform.childCount; i++)
					{
						if (MonoSingleton<GunControl>.instance.transform.GetChild(i).gameObject.activeSelf)
						{
							hiddenweapons.Add(MonoSingleton<GunControl>.instance.transform.GetChild(i).gameObject);
						}
						MonoSingleton<GunControl>.instance.transform.GetChild(i).gameObject.SetActive(false);
					}
					canchangeplayer = true;
					// Fire1 drives the bottom guns and Fire2 the top guns, only while gun control
					// is active. When both choices are Rocket, either button fires both pairs, and
					// the per-button calls are skipped so each pair is driven once from the
					// combined checks.
					if (MonoSingleton<InputManager>.instance.InputSource.Fire1.IsPressed && MonoSingleton<GunControl>.instance.activated)
					{
						if (bottombeamtype.Value == ThunderCopterBottomShotType.Hitscan)
						{
							ShootHeli();
						}
						if (bottombeamtype.Value == ThunderCopterBottomShotType.Shotgun)
						{
							ShootHeliShotgun();
						}
						if (bottombeamtype.Value == ThunderCopterBottomShotType.Rocket && !(topbeamtype.Value == ThunderCopterShotType.Rocket))
						{
							ShootHeli();
						}
					}
					if ((MonoSingleton<InputManager>.instance.InputSource.Fire1.IsPressed || MonoSingleton<InputManager>.instance.InputSource.Fire2.IsPressed) && MonoSingleton<GunControl>.instance.activated && bottombeamtype.Value == ThunderCopterBottomShotType.Rocket && topbeamtype.Value == ThunderCopterShotType.Rocket)
					{
						ShootHeli();
					}



					if (MonoSingleton<InputManager>.instance.InputSource.Fire2.IsPressed && MonoSingleton<GunControl>.instance.activated)
					{
						if (!(bottombeamtype.Value == ThunderCopterBottomShotType.Rocket && topbeamtype.Value == ThunderCopterShotType.Rocket))
						{
							ShootHeli2();
						}
					}
					if ((MonoSingleton<InputManager>.instance.InputSource.Fire1.IsPressed || MonoSingleton<InputManager>.instance.InputSource.Fire2.IsPressed) && MonoSingleton<GunControl>.instance.activated && topbeamtype.Value == ThunderCopterShotType.Rocket && bottombeamtype.Value == ThunderCopterBottomShotType.Rocket)
					{
						ShootHeli2();
					}


					// While driven both rotors spin at 1500 °/s; outside, only the main rotor
					// turns, at 150 °/s, and both sprites are hidden.
					bladerot = Mathf.MoveTowards(bladerot, float.PositiveInfinity, Time.deltaTime * 1500f);
					blades.transform.localRotation = Quaternion.Euler(90f, bladerot, 0f);
					blades2.transform.localRotation = Quaternion.Euler(0f, 90f, bladerot);
					blades.GetComponent<SpriteRenderer>().enabled = true;
					blades2.GetComponent<SpriteRenderer>().enabled = true;

				}
				else
				{
					bladerot = Mathf.MoveTowards(bladerot, float.PositiveInfinity, Time.deltaTime * 150f);
					blades.transform.localRotation = Quaternion.Euler(90f, bladerot, 0f);
					blades.GetComponent<SpriteRenderer>().enabled = false;
					blades2.GetComponent<SpriteRenderer>().enabled = false;
				}
				heliexitdelay = Mathf.MoveTowards(heliexitdelay, 0f, Time.deltaTime);
				// With beamtimer normally 0 when KillHeli runs, beams fire at about 0, 0.25, 0.5
				// and 0.75 s, each with random rotation and metal debris within ±3 sideways and
				// 1.5 to 4.5 up. Near 1 s a harmless explosion at three times scale and six more
				// debris bursts play and the body is destroyed.
				if (helidead)
				{
					beamtimer = Mathf.MoveTowards(beamtimer, 0f, Time.deltaTime);
					if (beamtimer <= 0f && beamsleft > 0)
					{
						beamtimer = 0.25f;
						beamsleft--;
						UnityEngine.Object.Instantiate(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Hitscan Beams/Railcannon Beam Malicious.prefab"), heli.transform.position, Quaternion.Euler(UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360)));
						UnityEngine.Object.Instantiate(Fetch<GameObject>("Assets/Particles/Breaks/BreakParticleMetal.prefab"), heli.transform.position + new Vector3(UnityEngine.Random.Range(-3f, 3f), UnityEngine.Random.Range(1.5f, 4.5f), UnityEngine.Random.Range(-3f, 3f)), Quaternion.Euler(UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360)));
					}
					if (beamtimer <= 0f && beamsleft <= 0)
                    {
						GameObject explosion = UnityEngine.Object.Instantiate(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Explosions/Explosion Harmless.prefab"), heli.transform.position, heli.transform.rotation);
						explosion.transform.localScale *= 3;
						for (int l = 0; l < 6; l++)
						{

							UnityEngine.Object.Instantiate(Fetch<GameObject>("Assets/Particles/Breaks/BreakParticleMetal.prefab"), heli.transform.position + new Vector3(UnityEngine.Random.Range(-3f, 3f), UnityEngine.Random.Range(1.5f, 4.5f), UnityEngine.Random.Range(-3f, 3f)), Quaternion.Euler(UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360)));
						}
						// Cleared before Destroy so that, with heli null next frame, a new spawn
						// is allowed once helispawndelay ends, about 6 s of its 7 still left.
						helidead = false;
						UnityEngine.Object.Destroy(heli);
					}
				}
				// With the inside hidden the whole body goes to Invisible, then the arms subtree
				// is set back to Outdoors; this order matters because the first call covered the
				// arms too. legs child 3 is the armor block MakeLegs adds after the body and both
				// legs, hidden from the driver as well.
				if (inheli)
				{
					if (!insidevisible.Value)
					{
						SetLayerRecursive(heli, "Invisible");
					}
					else
					{
						SetLayerRecursive(heli, "Outdoors");
					}
					if (legs != null)
					{
						SetLayerRecursive(legs.transform.GetChild(3).gameObject, "Invisible");
					}
					SetLayerRecursive(tcmodel.transform.GetChild(2).gameObject, "Outdoors");
				}
				else
				{
					SetLayerRecursive(heli, "Outdoors");
					if (legs != null)
					{
						SetLayerRecursive(legs.transform.GetChild(3).gameObject, "Outdoors");
					}
					// Outside, the helicopter is stood upright again every frame.
					if (tctype.Value == ThunderCopterType.Helicopter)
					{
						heli.transform.rotation = Quaternion.identity;
					}
				}
				// Abilities need Walker mode, the driver seat, the 1 s cooldown over and no
				// harpoon object left. The boost charge must equal exactly 300 and is emptied on
				// use; otherwise a refusal sound spawns.
				if ((inheli) && tctype.Value == ThunderCopterType.Walker)
				{
					if (harpoonshotdelay <= 0f && harpoon == null)
					{
						if (Input.GetKeyDown(abilitykey.Value))
						{
							if (MonoSingleton<NewMovement>.instance.boostCharge == 300f)
							{
								if (ability.Value == AbilityType.Harpoon)
								{
									FireHarpoon();
								}
								if (ability.Value == AbilityType.Cannonball)
								{
									FireCannonball();
								}
								if (ability.Value == AbilityType.Laser)
								{
									FireLaser();
								}
								MonoSingleton<NewMovement>.instance.boostCharge = 0;
							}
							else
							{
								UnityEngine.Object.Instantiate(FetchFromBundle<GameObject>("assets/formods/thundermechroomprefab/sounds/TMechCantUseAbility.prefab"));
							}
						}
					}
				}
			}
			// This runs once after leaving, or after a scene reset: it returns physics to the
			// player, shows the weapons hidden while driving (those of an unloaded scene are gone)
			// and turns the vehicle to face the player's heading. Clearing the flag keeps it from
			// overriding the player every frame.
			if (canchangeplayer && !inheli)
			{
				MonoSingleton<NewMovement>.instance.GetComponent<Rigidbody>().isKinematic = false;
				foreach (GameObject weapon in hiddenweapons)
				{
					if (weapon != null)
					{
						weapon.SetActive(true);
					}
				}
				hiddenweapons.Clear();
				if (heli != null)
				{
					heli.transform.rotation = MonoSingleton<NewMovement>.instance.transform.rotation;
				}
				canchangeplayer = false;
			}
			// Cooldowns tick even with no vehicle. After a hitscan shot sets both to 0.1, the left
			// gun may fire at 0.05 s and the right again at 0.1 s.
			shoottimer = Mathf.MoveTowards(shoottimer, 0f, Time.deltaTime);
			shoot2timer = Mathf.MoveTowards(shoot2timer, 0f, Time.deltaTime * 2);
			shoot3timer = Mathf.MoveTowards(shoot3timer, 0f, Time.deltaTime);
			shoot4timer = Mathf.MoveTowards(shoot4timer, 0f, Time.deltaTime * 2);
			helispawndelay = Mathf.MoveTowards(helispawndelay, 0f, Time.deltaTime);
		}

		
		/// <summary>
		/// Without a body it builds one once the respawn delay is over, always as the helicopter
		/// body; Heli adds legs next frame if Walker is chosen. A waiting message rounds the delay,
		/// so 6.4 s shows as 6. With a body not dying, it brings the vehicle 6 units above the
		/// player (and 2 forward for the walker), refusing while inside; while dying it does
		/// nothing.
		/// </summary>
		public static void SpawnHeli()
        {
			if (heli == null)
			{
				if (helispawndelay <= 0f)
				{
					heli = MakeHeli("Helicopter");
					
				}
				else
                {
					SendHudMessage("Please wait " + Mathf.Round(helispawndelay) + " more seconds before spawning the Thundercopter.", 0, false);
				}
				
			}
			else if (!helidead)
			{
				if (!inheli)
				{
					if (tctype.Value == ThunderCopterType.Helicopter)
					{
						heli.transform.position = MonoSingleton<NewMovement>.instance.transform.position + new Vector3(0f, 6f, 0f);
					}
					if (tctype.Value == ThunderCopterType.Walker && legs == null)
					{
						legs = MakeLegs();
					}
					if (tctype.Value == ThunderCopterType.Walker && legs != null)
					{
						legs.transform.position = MonoSingleton<NewMovement>.instance.transform.position + new Vector3(0f, 6f, 0f) + MonoSingleton<NewMovement>.instance.transform.forward * 2f;
						legs.transform.rotation = MonoSingleton<NewMovement>.instance.transform.rotation;
						legs.GetComponent<Rigidbody>().velocity = Vector3.zero;
					}
				}
				else
				{
					SendHudMessage("<color=red>Can't spawn the </color>" + tctype.Value + "<color=red> while inside it, dumbass</color>", 0, false);
				}
			}
		}

		/// <summary>
		/// Starts the death sequence instead of destroying at once: the player is ejected and
		/// restored by Heli, four beams are queued, respawn waits 7 s and the body freezes
		/// kinematic. The body is unparented before legs are destroyed so it survives; does nothing
		/// without a body.
		/// </summary>
		public static void KillHeli()
        {
			if (heli != null)
            {
				if (legs != null)
                {
					heli.transform.parent = null;
					UnityEngine.Object.Destroy(legs);
				}
				helispawndelay = 7f;
				inheli = false;
				canchangeplayer = true;
				helidead = true;
				beamsleft = 4;
				heli.GetComponent<Rigidbody>().isKinematic = true;
			}
        }
		/// <summary>
		/// Uses the sandbox armor block as the physical body: its renderer is hidden, its first
		/// child removed, and the bundle model parented inside, turned 180° about Y. It sets the
		/// static tcmodel, blades, blades2 and arms, so those always refer to the latest body,
		/// which weighs 1000 and starts 6 units above the player.
		/// </summary>
		public static GameObject MakeHeli(string name)
		{
			GameObject heli = UnityEngine.Object.Instantiate(Fetch<GameObject>("Assets/Prefabs/Sandbox/Procedural Armor.prefab"), MonoSingleton<NewMovement>.instance.transform.position + new Vector3(0f, 6f, 0f), Quaternion.identity);
			heli.GetComponent<BrushBlock>().enabled = false;
			heli.transform.localScale = new Vector3(1f, 1f, 1f);
			heli.AddComponent<Rigidbody>();
			heli.name = name;
			heli.GetComponent<Rigidbody>().isKinematic = false;
			UnityEngine.Object.Destroy(heli.transform.GetChild(0).gameObject);

			GameObject scalefixer = new GameObject();
			scalefixer.transform.SetParent(heli.transform);
			scalefixer.transform.localScale = new Vector3(1f, 1f, 1f);
			scalefixer.transform.localPosition = Vector3.zero;
			scalefixer.transform.localRotation = Quaternion.Euler(Vector3.zero);

			tcmodel = UnityEngine.Object.Instantiate(FetchFromBundle<GameObject>("assets/formods/thundermechroomprefab/thundercopterbody.prefab"), heli.transform.position, heli.transform.rotation * Quaternion.Euler(0f, 180f, 0f), heli.transform);
			heli.GetComponent<MeshRenderer>().enabled = false;
			heli.layer = LayerMask.NameToLayer("Outdoors");


			// Main rotor: a splash sprite at scale 50, 4.4255 above the centre, with four black
			// blade sprites, the last two turned 90° to form a cross. The tail rotor below is
			// built the same way at scale 20, 9.4745 behind, turned to spin in a vertical plane.
			blades = UnityEngine.Object.Instantiate(new GameObject(), heli.transform.position, heli.transform.rotation, scalefixer.transform);
			blades.AddComponent<SpriteRenderer>();
			blades.GetComponent<SpriteRenderer>().sprite = Fetch<Sprite>("Assets/Textures/Sprites/splash 2.png");
			blades.transform.localScale = new Vector3(50f, 50f, 50f);
			blades.transform.localRotation = Quaternion.Euler(90f, bladerot, 0f);
			blades.transform.localPosition = new Vector3(0f, 4.4255f, 0f);
			for (int i = 0; i < 4; i++)
			{
				GameObject blade = UnityEngine.Object.Instantiate(new GameObject(), blades.transform.position, blades.transform.rotation, blades.transform);
				blade.AddComponent<SpriteRenderer>();
				blade.GetComponent<SpriteRenderer>().sprite = Fetch<Sprite>("Assets/Textures/Sprites/muzzleflashwhite.png");
				blade.GetComponent<SpriteRenderer>().color = new Color(0f, 0f, 0f, 1f);
				blade.transform.localScale = new Vector3(1f, 0.3f, 1f);
				if (i >= 2)
				{
					blade.transform.localRotation = Quaternion.Euler(0, 0, 90f);
				}

			}

			blades2 = UnityEngine.Object.Instantiate(new GameObject(), heli.transform.position, heli.transform.rotation, scalefixer.transform);
			blades2.AddComponent<SpriteRenderer>();
			blades2.GetComponent<SpriteRenderer>().sprite = Fetch<Sprite>("Assets/Textures/Sprites/splash 2.png");
			blades2.transform.localScale = new Vector3(20f, 20f, 20f);
			blades2.transform.localRotation = Quaternion.Euler(0f, 90f, bladerot);
			blades2.transform.localPosition = new Vector3(0f, 3.0218f, -9.4745f);
			for (int j = 0; j < 4; j++)
			{
				GameObject blade = UnityEngine.Object.Instantiate(new GameObject(), blades2.transform.position, blades2.transform.rotation, blades2.transform);
				blade.AddComponent<SpriteRenderer>();
				blade.GetComponent<SpriteRenderer>().sprite = Fetch<Sprite>("Assets/Textures/Sprites/muzzleflashwhite.png");
				blade.GetComponent<SpriteRenderer>().color = new Color(0f, 0f, 0f, 1f);
				blade.transform.localScale = new Vector3(1f, 0.3f, 1f);
				if (j >= 2)
				{
					blade.transform.localRotation = Quaternion.Euler(0, 0, 90f);
				}
			}
			// Two forward spotlights, 0.6 units left (i = 0) and right (i = 1) of centre and 1
			// unit ahead.
			for (int i = 0; i < 2; i++)
			{
				if (i == 1)
				{
					GameObject truelight = new GameObject();
					truelight.transform.rotation = heli.transform.rotation;
					truelight.transform.parent = heli.transform;
					truelight.transform.localPosition = new Vector3(0.6f, 0, 1);
					truelight.AddComponent<Light>();
					truelight.GetComponent<Light>().type = LightType.Spot;
					truelight.GetComponent<Light>().spotAngle = 75f;
					truelight.GetComponent<Light>().range = 1000f;
					truelight.GetComponent<Light>().intensity = 0.75f;
				}
				else
				{
					GameObject truelight = new GameObject();
					truelight.transform.rotation = heli.transform.rotation;
					truelight.transform.parent = heli.transform;
					truelight.transform.localPosition = new Vector3(-0.6f, 0, 1);
					truelight.AddComponent<Light>();
					truelight.GetComponent<Light>().type = LightType.Spot;
					truelight.GetComponent<Light>().spotAngle = 75f;
					truelight.GetComponent<Light>().range = 1000f;
					truelight.GetComponent<Light>().intensity = 0.75f;
				}
			}
			heli.transform.tag = "Untagged";
			heli.GetComponent<Rigidbody>().mass = 1000f;
			SetLayerRecursive(heli, "Outdoors");
			// Added but left disabled; Heli keeps it disabled in both modes.
			heli.AddComponent<AlwaysLookAtCamera>();
			AlwaysLookAtCamera helilook = heli.GetComponent<AlwaysLookAtCamera>();
			helilook.speed = 100;
			helilook.enabled = false;
			arms = tcmodel.transform.GetChild(2);
			return heli;
		}

		/// <summary>
		/// Needs heli: it makes a new root at the body's position and parents the body first, so
		/// the body is child 0 and keeps its world place. The legs, the armor block named part and
		/// the two jump jets follow as children 1 to 5, and Heli reads child 3. The root finally
		/// moves 6 up and 2 forward of the player with zero velocity, carrying the body.
		/// </summary>
		public static GameObject MakeLegs()
        {
			GameObject legsp = new GameObject();
			legsp.transform.position = heli.transform.position;
			heli.transform.parent = legsp.transform;
			lleg = UnityEngine.Object.Instantiate(FetchFromBundle<GameObject>("assets/formods/thundermechroomprefab/leg.prefab"));
			lleg.transform.name = "Leg_Left";
			lleg.transform.position = legsp.transform.position;
			lleg.transform.rotation = legsp.transform.rotation;
			lleg.transform.parent = legsp.transform;
			rleg = UnityEngine.Object.Instantiate(FetchFromBundle<GameObject>("assets/formods/thundermechroomprefab/leg.prefab"));
			rleg.transform.name = "Leg_Right";
			rleg.transform.position = legsp.transform.position;
			rleg.transform.rotation = legsp.transform.rotation;
			rleg.transform.parent = legsp.transform;
			GameObject legpart = UnityEngine.Object.Instantiate(Fetch<GameObject>("Assets/Prefabs/Sandbox/Procedural Armor.prefab"), legsp.transform.position, legsp.transform.rotation, legsp.transform);
			legpart.name = "part";
			legpart.GetComponent<BoxCollider>().enabled = false;
			legpart.GetComponent<BrushBlock>().enabled = false;
			legpart.transform.tag = "Untagged";
			UnityEngine.Object.Destroy(legpart.transform.GetChild(0).gameObject);
			legpart.transform.localScale = new Vector3(5f, 2f, 3f);
			lleg.transform.localPosition = new Vector3(-1.8f, 0f, 0f);
			rleg.transform.localPosition = new Vector3(1.8f, 0f, 0f);
			// The capsule has height 7.5 and centre −3.75, reaching from the root down to 7.5
			// below it; FixedUpdate shortens it to walk. Rotation is frozen so only Heli turns the
			// walker.
			legsp.AddComponent<Rigidbody>();
			legsp.GetComponent<Rigidbody>().isKinematic = false;
			legsp.AddComponent<CapsuleCollider>();
			legsp.GetComponent<CapsuleCollider>().radius = 1f;
			legsp.GetComponent<CapsuleCollider>().height = 7.5f;
			legsp.GetComponent<CapsuleCollider>().center = new Vector3(0f, -3.75f, 0f);
			legsp.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;

			// A kinematic barrel without collider, parented to the body 10.4195 behind its centre
			// and given the armor material; Heli destroys it in Helicopter mode.
			barrel = UnityEngine.Object.Instantiate(Fetch<GameObject>("Assets/Prefabs/Sandbox/Barrel Prop.prefab"), heli.transform.position, heli.transform.rotation, heli.transform);
			UnityEngine.Object.Destroy(barrel.transform.GetChild(0).gameObject);
			barrel.GetComponent<Rigidbody>().isKinematic = true;
			barrel.transform.localPosition = new Vector3(0f, 0.6f, -10.4195f);
			barrel.transform.localScale = new Vector3(2f, 2f, 2.3100002f);
			barrel.GetComponent<MeshCollider>().enabled = false;
			barrel.GetComponent<MeshRenderer>().material = Fetch<GameObject>("Assets/Prefabs/Sandbox/Procedural Armor.prefab").GetComponent<MeshRenderer>().material;

			// Every part goes on Outdoors, then the root alone returns to Default, so the capsule
			// on the root is on Default.
			SetLayerRecursive(legsp, "Outdoors");
			legsp.layer = LayerMask.NameToLayer("Default");
			lleg.transform.localScale = new Vector3(1, 1, 1);
			rleg.transform.localScale = new Vector3(1, 1, 1);

			GameObject LeftJJ = UnityEngine.Object.Instantiate(FetchFromBundle<GameObject>("assets/formods/thundermechroomprefab/jumpjet.prefab"), legsp.transform.position, legsp.transform.rotation, legsp.transform);
			LeftJJ.transform.localPosition = new Vector3(-1.2273f, 0, -2.9909f);
			LeftJJ.transform.localRotation = Quaternion.Euler(19.6421f, 0, 0);

			GameObject RightJJ = UnityEngine.Object.Instantiate(FetchFromBundle<GameObject>("assets/formods/thundermechroomprefab/jumpjet.prefab"), legsp.transform.position, legsp.transform.rotation, legsp.transform);
			RightJJ.transform.localPosition = new Vector3(1.2273f, 0, -2.9909f);
			RightJJ.transform.localRotation = Quaternion.Euler(19.6421f, 0, 0);

			legsp.GetComponent<Rigidbody>().mass = 1000f;
			legsp.name = "Thundermech";
			legsp.transform.position = MonoSingleton<NewMovement>.instance.transform.position + new Vector3(0f, 6f, 0f) + MonoSingleton<NewMovement>.instance.transform.forward * 2f;
			legsp.transform.rotation = MonoSingleton<NewMovement>.instance.transform.rotation;
			legsp.GetComponent<Rigidbody>().velocity = Vector3.zero;
			return legsp;
		}











		/// <summary>
		/// Fires the bottom pair one side at a time: the first branch fires the right gun and
		/// starts both timers, the second fires the left gun once the faster timer ends and
		/// canshoot2 is set. Hitscan cycles every 0.1 s and rockets every 0.67 s, so the left
		/// rocket follows about 0.335 s after the right.
		/// </summary>
		private void ShootHeli()
        {
			if (shoottimer <= 0f)
            {
				if (bottombeamtype.Value == ThunderCopterBottomShotType.Hitscan)
				{
					Log("shot", 1);
					// Random Euler offset up to ±2° about X and Z and ±4° about Y.
					Vector3 spread = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-4f, 4f), UnityEngine.Random.Range(-2f, 2f));
					// The beam starts at the camera with the spread applied and is given the gun
					// position as alternateStartPoint; its sound is a clip borrowed from another
					// beam prefab at half volume and pitch.
					GameObject beam = UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Hitscan Beams/Revolver Beam.prefab"), MonoSingleton<CameraController>.instance.transform.position, MonoSingleton<CameraController>.instance.transform.rotation * Quaternion.Euler(spread));
					beam.GetComponent<RevolverBeam>().alternateStartPoint = heli.transform.position + heli.transform.right * 3;
					shoottimer = 0.1f;
					shoot2timer = 0.1f;
					beam.AddComponent<AudioSource>();
					beam.GetComponent<AudioSource>().clip = Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Hitscan Beams/Gutterman Beam.prefab").GetComponent<AudioSource>().clip;
					beam.GetComponent<AudioSource>().volume /= 2;
					beam.GetComponent<AudioSource>().pitch /= 2;
					beam.GetComponent<AudioSource>().Play();
					MonoSingleton<CameraController>.instance.CameraShake(0.1f);
				}
				if (bottombeamtype.Value == ThunderCopterBottomShotType.Rocket)
				{
					Vector3 spread = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-4f, 4f), UnityEngine.Random.Range(-2f, 2f));
					// Rockets spawn at the gun, turn toward the aim point, then take the spread,
					// fly at double rocketSpeed and have harmlessExplosion set to the standard
					// Explosion prefab.
					GameObject rocket = UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Rocket.prefab"), heli.transform.position + heli.transform.right * 3, MonoSingleton<CameraController>.instance.transform.rotation);
					rocket.transform.LookAt(bcbeam.hitPosition);
					rocket.transform.localRotation = rocket.transform.localRotation * Quaternion.Euler(spread);
					rocket.GetComponent<Grenade>().rocketSpeed *= 2;
					shoottimer = 0.67f;
					shoot2timer = 0.67f;
					MonoSingleton<CameraController>.instance.CameraShake(0.5f);
					rocket.GetComponent<Grenade>().harmlessExplosion = Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Explosions/Explosion.prefab");
				}
				canshoot2 = true;
			}
			if (canshoot2 && shoot2timer <= 0f)
            {
				if (bottombeamtype.Value == ThunderCopterBottomShotType.Hitscan)
				{
					Log("shot", 1);
					Vector3 spread = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-4f, 4f), UnityEngine.Random.Range(-2f, 2f));
					GameObject beam = UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Hitscan Beams/Revolver Beam.prefab"), MonoSingleton<CameraController>.instance.transform.position, MonoSingleton<CameraController>.instance.transform.rotation * Quaternion.Euler(spread));
					beam.GetComponent<RevolverBeam>().alternateStartPoint = heli.transform.position + heli.transform.right * -3;
					beam.AddComponent<AudioSource>();
					beam.GetComponent<AudioSource>().clip = Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Hitscan Beams/Gutterman Beam.prefab").GetComponent<AudioSource>().clip;
					beam.GetComponent<AudioSource>().volume /= 2;
					beam.GetComponent<AudioSource>().pitch /= 2;
					beam.GetComponent<AudioSource>().Play();
					MonoSingleton<CameraController>.instance.CameraShake(0.1f);
				}
				if (bottombeamtype.Value == ThunderCopterBottomShotType.Rocket)
				{
					Vector3 spread = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-4f, 4f), UnityEngine.Random.Range(-2f, 2f));
					GameObject rocket = UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Rocket.prefab"), heli.transform.position + heli.transform.right * -3, MonoSingleton<CameraController>.instance.transform.rotation);
					rocket.transform.LookAt(bcbeam.hitPosition);
					rocket.transform.localRotation = rocket.transform.localRotation * Quaternion.Euler(spread);
					rocket.GetComponent<Grenade>().rocketSpeed *= 2;
					MonoSingleton<CameraController>.instance.CameraShake(0.5f);
					rocket.GetComponent<Grenade>().harmlessExplosion = Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Explosions/Explosion.prefab");
				}
				canshoot2 = false;
			}
		}

		/// <summary>
		/// Same right-then-left rhythm on a 0.5 s cycle, so the left burst follows 0.25 s after the
		/// right. Each burst is 24 pellets at double speed and maxSpeed, with a muzzle flash moved
		/// to Outdoors and a shotgun sound at random pitch between 1.33 and 1.75.
		/// </summary>
		private void ShootHeliShotgun()
		{
			if (shoottimer <= 0f)
			{
				Log("shot", 1);
				for (int i = 0; i < 24; i++)
				{
					// Random.Range with int arguments excludes the maximum, so each axis gets a
					// whole-degree offset from −5 to 4. LookAt replaces the spawn rotation, so
					// only the second use of spread remains.
					Vector3 spread = new Vector3(UnityEngine.Random.Range(-5, 5), UnityEngine.Random.Range(-5, 5), UnityEngine.Random.Range(-5, 5));
					GameObject pellet = UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Shotgun Projectile.prefab"), heli.transform.position + heli.transform.right * 3, MonoSingleton<CameraController>.instance.transform.rotation * Quaternion.Euler(spread));
					pellet.transform.LookAt(bcbeam.hitPosition);
					pellet.transform.localRotation = pellet.transform.localRotation * Quaternion.Euler(spread);
					pellet.GetComponent<Projectile>().maxSpeed *= 2;
					pellet.GetComponent<Projectile>().speed *= 2;
				}
				GameObject flash = UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Particles/Flashes/ShotgunMuzzleFlash.prefab"), heli.transform.position + heli.transform.right * 3, MonoSingleton<CameraController>.instance.transform.rotation);
				SetLayerRecursive(flash, "Outdoors");
				flash.AddComponent<AudioSource>();
				flash.GetComponent<AudioSource>().clip = Fetch<GameObject>("Assets/Prefabs/Weapons/Shotgun Grenade.prefab").GetComponent<Shotgun>().shootSound;
				flash.GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(1.33f, 1.75f);
				flash.GetComponent<AudioSource>().volume /= 2;
				flash.GetComponent<AudioSource>().Play();
				shoottimer = 0.5f;
				shoot2timer = 0.5f;
				canshoot2 = true;
				MonoSingleton<CameraController>.instance.CameraShake(0.25f);
			}
			if (canshoot2 && shoot2timer <= 0f)
			{
				Log("shot", 1);
				for (int i = 0; i < 24; i++)
				{
					Vector3 spread = new Vector3(UnityEngine.Random.Range(-5, 5), UnityEngine.Random.Range(-5, 5), UnityEngine.Random.Range(-5, 5));
					GameObject pellet = UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Shotgun Projectile.prefab"), heli.transform.position + heli.transform.right * -3, MonoSingleton<CameraController>.instance.transform.rotation * Quaternion.Euler(spread));
					pellet.transform.LookAt(bcbeam.hitPosition);
					pellet.transform.localRotation = pellet.transform.localRotation * Quaternion.Euler(spread);
					pellet.GetComponent<Projectile>().maxSpeed *= 2;
					pellet.GetComponent<Projectile>().speed *= 2;
				}
				GameObject flash = UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Particles/Flashes/ShotgunMuzzleFlash.prefab"), heli.transform.position + heli.transform.right * -3, MonoSingleton<CameraController>.instance.transform.rotation);
				SetLayerRecursive(flash, "Outdoors");
				flash.AddComponent<AudioSource>();
				flash.GetComponent<AudioSource>().clip = Fetch<GameObject>("Assets/Prefabs/Weapons/Shotgun Grenade.prefab").GetComponent<Shotgun>().shootSound;
				flash.GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(1.33f, 1.75f);
				flash.GetComponent<AudioSource>().volume /= 2;
				flash.GetComponent<AudioSource>().Play();
				canshoot2 = false;
				MonoSingleton<CameraController>.instance.CameraShake(0.25f);
			}
		}

		/// <summary>
		/// Top pair, 4 units above the bottom guns, same right-then-left rhythm. Beam types cycle
		/// every 2 s with the left side 1 s after the right, two beams stacked per side and a
		/// strong camera shake; Electric plays at a sixth of the volume instead of half. Rocket
		/// uses the 0.67 s cycle.
		/// </summary>
		private void ShootHeli2()
        {
			if (shoot3timer <= 0f)
            {
			Log("shot", 1);
				// Rocket sets its own cycle below, so the 2 s cycle is only for beam types.
				if (topbeamtype.Value != ThunderCopterShotType.Rocket)
				{
					shoot3timer = 2f;
					shoot4timer = 2f;
				}
				if (topbeamtype.Value == ThunderCopterShotType.Malicious)
				{
					for (int i = 0; i < 2; i++)
					{
						GameObject beam = UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Hitscan Beams/Railcannon Beam Malicious.prefab"), MonoSingleton<CameraController>.instance.transform.position, MonoSingleton<CameraController>.instance.transform.rotation);
						if (beam != null)
						{
							beam.GetComponent<RevolverBeam>().alternateStartPoint = heli.transform.position + heli.transform.right * 3 + heli.transform.up * 4;
							beam.AddComponent<AudioSource>();
							beam.GetComponent<AudioSource>().clip = Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Hitscan Beams/Turret Beam.prefab").GetComponent<AudioSource>().clip;
							beam.GetComponent<AudioSource>().volume /= 2;
							beam.GetComponent<AudioSource>().pitch /= 2;
							beam.GetComponent<AudioSource>().Play();
						}
					}
				}
				if (topbeamtype.Value == ThunderCopterShotType.Electric)
				{
					for (int i = 0; i < 2; i++)
					{
						GameObject beam = UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Hitscan Beams/Railcannon Beam.prefab"), MonoSingleton<CameraController>.instance.transform.position, MonoSingleton<CameraController>.instance.transform.rotation);
						if (beam != null)
						{
							beam.GetComponent<RevolverBeam>().alternateStartPoint = heli.transform.position + heli.transform.right * 3 + heli.transform.up * 4;
							beam.AddComponent<AudioSource>();
							beam.GetComponent<AudioSource>().clip = Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Hitscan Beams/Turret Beam.prefab").GetComponent<AudioSource>().clip;
							beam.GetComponent<AudioSource>().volume /= 6;
							beam.GetComponent<AudioSource>().pitch /= 2;
							beam.GetComponent<AudioSource>().Play();
						}
					}
				}
				if (topbeamtype.Value == ThunderCopterShotType.Rocket)
				{
					Vector3 spread = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-4f, 4f), UnityEngine.Random.Range(-2f, 2f));
					GameObject rocket = UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Rocket.prefab"), heli.transform.position + heli.transform.right * 3 + heli.transform.up * 4, MonoSingleton<CameraController>.instance.transform.rotation);
					rocket.transform.LookAt(bcbeam.hitPosition);
					rocket.transform.localRotation = rocket.transform.localRotation * Quaternion.Euler(spread);
					rocket.GetComponent<Grenade>().rocketSpeed *= 2;
					shoot3timer = 0.67f;
					shoot4timer = 0.67f;
					MonoSingleton<CameraController>.instance.CameraShake(0.5f);
					rocket.GetComponent<Grenade>().harmlessExplosion = Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Explosions/Explosion.prefab");
				}
				else
				{
					MonoSingleton<CameraController>.instance.CameraShake(1f);
				}
				canshoot3 = true;
			}
			if (canshoot3 && shoot4timer <= 0f)
            {
				Log("shot", 1);
				if (topbeamtype.Value == ThunderCopterShotType.Malicious)
				{
					for (int i = 0; i < 2; i++)
					{
						GameObject beam = UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Hitscan Beams/Railcannon Beam Malicious.prefab"), MonoSingleton<CameraController>.instance.transform.position, MonoSingleton<CameraController>.instance.transform.rotation);
						if (beam != null)
						{
							beam.GetComponent<RevolverBeam>().alternateStartPoint = heli.transform.position + heli.transform.right * -3 + heli.transform.up * 4;
							beam.AddComponent<AudioSource>();
							beam.GetComponent<AudioSource>().clip = Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Hitscan Beams/Turret Beam.prefab").GetComponent<AudioSource>().clip;
							beam.GetComponent<AudioSource>().volume /= 2;
							beam.GetComponent<AudioSource>().pitch /= 2;
							beam.GetComponent<AudioSource>().Play();
						}
					}
				}
				if (topbeamtype.Value == ThunderCopterShotType.Electric)
				{
					for (int i = 0; i < 2; i++)
					{
						GameObject beam = UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Hitscan Beams/Railcannon Beam.prefab"), MonoSingleton<CameraController>.instance.transform.position, MonoSingleton<CameraController>.instance.transform.rotation);
						if (beam != null)
						{
							beam.GetComponent<RevolverBeam>().alternateStartPoint = heli.transform.position + heli.transform.right * -3 + heli.transform.up * 4;
							beam.AddComponent<AudioSource>();
							beam.GetComponent<AudioSource>().clip = Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Hitscan Beams/Turret Beam.prefab").GetComponent<AudioSource>().clip;
							beam.GetComponent<AudioSource>().volume /= 6;
							beam.GetComponent<AudioSource>().pitch /= 2;
							beam.GetComponent<AudioSource>().Play();
						}
					}
				}
				if (topbeamtype.Value == ThunderCopterShotType.Rocket)
				{
					Vector3 spread = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-4f, 4f), UnityEngine.Random.Range(-2f, 2f));
					GameObject rocket = UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Rocket.prefab"), heli.transform.position + heli.transform.right * -3 + heli.transform.up * 4, MonoSingleton<CameraController>.instance.transform.rotation);
					rocket.transform.LookAt(bcbeam.hitPosition);
					rocket.transform.localRotation = rocket.transform.localRotation * Quaternion.Euler(spread);
					rocket.GetComponent<Grenade>().rocketSpeed *= 2;
					MonoSingleton<CameraController>.instance.CameraShake(0.5f);
					rocket.GetComponent<Grenade>().harmlessExplosion = Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Explosions/Explosion.prefab");
				}
				else
				{
					MonoSingleton<CameraController>.instance.CameraShake(1f);
				}
				canshoot3 = false;
			}
		}

		/// <summary>
		/// Spawns the harpoon at the mount under arms child 0, aims it at the crosshair point and
		/// launches it with a 200 units/s velocity change, with breakEffect set to the super
		/// explosion. The stored reference blocks all abilities until the harpoon is gone.
		/// </summary>
		private void FireHarpoon()
        {
			UnityEngine.Object.Instantiate(FetchFromBundle<GameObject>("assets/formods/thundermechroomprefab/sounds/TMechHarpoonFire.prefab"));
			harpoon = UnityEngine.Object.Instantiate(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Harpoon Malicious.prefab"), arms.GetChild(0).GetChild(0).position, MonoSingleton<CameraController>.instance.transform.rotation);
			harpoon.transform.LookAt(bcbeam.hitPosition);
			harpoon.GetComponent<Rigidbody>().AddForce(harpoon.transform.forward * harpoonforce, ForceMode.VelocityChange);
			harpoon.GetComponent<Harpoon>().breakEffect = Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Explosions/Explosion Super.prefab");
			MonoSingleton<CameraController>.instance.CameraShake(0.5f);
			harpoonshotdelay = 1f;
		}

		/// <summary>
		/// Launched like the harpoon from the mount under arms child 4, marked as already bounced,
		/// with no bounces left and three times the prefab damage.
		/// </summary>
		private void FireCannonball()
		{
			UnityEngine.Object.Instantiate(FetchFromBundle<GameObject>("assets/formods/thundermechroomprefab/sounds/TMechCannonballFire.prefab"));
			GameObject cannonball = UnityEngine.Object.Instantiate(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Cannonball.prefab"), arms.GetChild(4).GetChild(0).position, MonoSingleton<CameraController>.instance.transform.rotation);
			cannonball.transform.LookAt(bcbeam.hitPosition);
			cannonball.GetComponent<Rigidbody>().AddForce(cannonball.transform.forward * harpoonforce, ForceMode.VelocityChange);
			cannonball.GetComponent<Cannonball>().hasBounced = true;
			cannonball.GetComponent<Cannonball>().damage *= 3;
			cannonball.GetComponent<Cannonball>().maxBounces = 0;
			MonoSingleton<CameraController>.instance.CameraShake(1f);
			harpoonshotdelay = 1f;
		}

		/// <summary>
		/// Spawns the bundle's laser projectile at the mount under arms child 2, turned toward the
		/// aim point; no force is added here.
		/// </summary>
		private void FireLaser()
		{
			UnityEngine.Object.Instantiate(FetchFromBundle<GameObject>("assets/formods/thundermechroomprefab/sounds/lasershoot.prefab"));
			GameObject laser = UnityEngine.Object.Instantiate(FetchFromBundle<GameObject>("assets/formods/thundermechroomprefab/laserproj.prefab"), arms.GetChild(2).GetChild(0).position, MonoSingleton<CameraController>.instance.transform.rotation);
			laser.transform.LookAt(bcbeam.hitPosition);
			MonoSingleton<CameraController>.instance.CameraShake(1f);
			harpoonshotdelay = 1f;
		}

		/// <summary>
		/// Physics-rate movement, gated like Heli. While driving, the helicopter is pushed within a
		/// speed cap and sinks when idle, and the walker is pushed horizontally, bobs its capsule
		/// to walk, jets on Jump and dives on Slide. A walker landing after a fast fall may then
		/// fire the stomp, and two timers end its freeze.
		/// </summary>
		private void FixedUpdate()
		{
			if (SceneHelper.CurrentScene != "Main Menu" && candoshit)
			{
				if (inheli)
				{
					if (tctype.Value == ThunderCopterType.Helicopter)
					{
						Vector2 movementVector = MonoSingleton<InputManager>.instance.InputSource.Move.ReadValue<Vector2>();
						if (heli.GetComponent<Rigidbody>() == null)
						{
							heli.AddComponent<Rigidbody>();
						}
						else
						{
							// Forward input pushes along the body's up axis, sideways input along
							// its right. The force is speed / 20 × mass per unit input, 500
							// units/s², applied only under 10000 / 150 ≈ 66.7; above that each
							// step removes a fortieth of the velocity, so 80 becomes 78.
							if ((movementVector.x != 0 || movementVector.y != 0) && heli.GetComponent<Rigidbody>().velocity.magnitude < speed / 150f)
							{
								heli.GetComponent<Rigidbody>().AddForce(heli.transform.up * Mathf.Clamp(movementVector.y, -1, 1) * speed / 20f * heli.GetComponent<Rigidbody>().mass + heli.transform.right * Mathf.Clamp(movementVector.x, -1, 1) * speed / 20f * heli.GetComponent<Rigidbody>().mass);
							}
							if (heli.GetComponent<Rigidbody>().velocity.magnitude > speed / 150f)
							{
								heli.GetComponent<Rigidbody>().velocity -= heli.GetComponent<Rigidbody>().velocity / 40f;
							}
							// With no input a force of gravity × mass pulls down, a 15 units/s²
							// sink.
							if (movementVector.x == 0 && movementVector.y == 0)
							{
								heli.GetComponent<Rigidbody>().AddForce(Vector3.down * gravity * heli.GetComponent<Rigidbody>().mass);
							}
							heli.GetComponent<Rigidbody>().isKinematic = false;
						}
					}
					if (tctype.Value == ThunderCopterType.Walker)
					{
						Vector2 movementVector = MonoSingleton<InputManager>.instance.InputSource.Move.ReadValue<Vector2>();
						if (legs.GetComponent<Rigidbody>() == null)
						{
							legs.AddComponent<Rigidbody>();
						}
						else
						{
							// Horizontal speed is the mean of |vx| and |vz|, so 30 along x alone
							// counts as 15, still under the cap of 20. Thrust is speed / 10 × mass
							// per unit input, 1000 units/s² at full input, along the legs' forward
							// and right, which Heli turns to the player's heading.
							if ((Mathf.Abs(legs.GetComponent<Rigidbody>().velocity.x) + Mathf.Abs(legs.GetComponent<Rigidbody>().velocity.z)) / 2 < speed / 500f)
							{
								legs.GetComponent<Rigidbody>().AddForce(legs.transform.forward * Mathf.Clamp(movementVector.y, -1, 1) * speed / 10f * legs.GetComponent<Rigidbody>().mass + legs.transform.right * Mathf.Clamp(movementVector.x, -1, 1) * speed / 10f * legs.GetComponent<Rigidbody>().mass);
							}
							// Over the cap or with no input, a tenth of the horizontal velocity is
							// removed each step; vertical speed is left to jets and gravity.
							if ((Mathf.Abs(legs.GetComponent<Rigidbody>().velocity.x) + Mathf.Abs(legs.GetComponent<Rigidbody>().velocity.z)) / 2 > speed / 500f || movementVector.x == 0 && movementVector.y == 0)
							{
								legs.GetComponent<Rigidbody>().velocity -= new Vector3(legs.GetComponent<Rigidbody>().velocity.x, 0, legs.GetComponent<Rigidbody>().velocity.z) / 10f;
							}
							// Walking is the capsule bobbing between heights 7.5 and 6 at 8
							// units/s, about 0.375 s per dip and rise. With the centre fixed at
							// −3.75 the bottom rises from −7.5 to −6.75, so the body sinks 0.75.
							// Idle or jumping, height and legrot go back to rest.
							if (movementVector.x == 0 && movementVector.y == 0)
							{
								legs.GetComponent<CapsuleCollider>().height = Mathf.MoveTowards(legs.GetComponent<CapsuleCollider>().height, 7.5f, Time.deltaTime * 8);
								legrot = Mathf.MoveTowards(legrot, 0f, Time.deltaTime * 160);
							}
							else if (!MonoSingleton<InputManager>.instance.InputSource.Jump.IsPressed)
							{
								// At the bottom of each dip the stride reverses, direction2 flips
								// the leg swing and a step sound bubble spawns unless the legs are
								// frozen.
								if (legs.GetComponent<CapsuleCollider>().height <= 6f && direction)
								{
									direction = false;
									direction2 = !direction2;
									if (!legs.GetComponent<Rigidbody>().isKinematic)
									{
										UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Particles/SoundBubbles/GuttertankStep.prefab"), legs.transform.position, Quaternion.identity);
									}
								}
								if (legs.GetComponent<CapsuleCollider>().height >= 7.5f && !direction)
								{
									direction = true;
								}
								if (direction)
								{
									legs.GetComponent<CapsuleCollider>().height = Mathf.MoveTowards(legs.GetComponent<CapsuleCollider>().height, 6f, Time.deltaTime * 8);
								}
								else
								{
									legs.GetComponent<CapsuleCollider>().height = Mathf.MoveTowards(legs.GetComponent<CapsuleCollider>().height, 7.5f, Time.deltaTime * 8);
								}
								if (direction2)
								{
									legrot = Mathf.MoveTowards(legrot, 45, Time.deltaTime * 160);
								}
								else
								{
									legrot = Mathf.MoveTowards(legrot, -45, Time.deltaTime * 160);
								}
							}
							else
							{
								if (legs.GetComponent<CapsuleCollider>().height < 7.5f)
								{
									legs.GetComponent<CapsuleCollider>().height = Mathf.MoveTowards(legs.GetComponent<CapsuleCollider>().height, 7.5f, Time.deltaTime * 8);
								}
								if (legrot != 0f)
								{
									legrot = Mathf.MoveTowards(legrot, 0f, Time.deltaTime * 160);
								}
							}

							// Jump adds jumpfrc × mass upward while rising slower than 7.5; with a
							// 0.02 s physics step that is 75 units/s per step, and above 7.5 a
							// tenth of vertical speed is removed each step, so the climb settles
							// near the cap. The AudioSource is made on first use at pitch 0.25
							// with a borrowed beam clip.
							if (legs.GetComponent<Rigidbody>().velocity.y < jumpfrc / 500f && MonoSingleton<InputManager>.instance.InputSource.Jump.IsPressed)
							{
								Log("jet", 1);
								legs.GetComponent<Rigidbody>().AddForce(Vector3.up * jumpfrc * legs.GetComponent<Rigidbody>().mass);
								if (legs.GetComponent<AudioSource>() == null)
								{
									legs.AddComponent<AudioSource>();
									legs.GetComponent<AudioSource>().pitch = 0.25f;
								}
								if (!legs.GetComponent<AudioSource>().isPlaying)
                                {
									legs.GetComponent<AudioSource>().Play();
								}
								if (legs.GetComponent<AudioSource>() != null)
                                {
									legs.GetComponent<AudioSource>().clip = Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Hitscan Beams/Mindflayer Beam.prefab").GetComponent<AudioSource>().clip;
                                }
							}
							// Releasing Jump zeroes vertical speed at once and keeps horizontal
							// speed.
							if (MonoSingleton<InputManager>.instance.InputSource.Jump.WasCanceledThisFrame)
							{
								legs.GetComponent<Rigidbody>().velocity = new Vector3(legs.GetComponent <Rigidbody>().velocity.x, 0, legs.GetComponent <Rigidbody>().velocity.z);
							}
							if (legs.GetComponent<AudioSource>() != null)
                            {
								// Stops the jet sound only when the playing clip is the jet clip
								// and Jump is released.
								if (!MonoSingleton<InputManager>.instance.InputSource.Jump.IsPressed && legs.GetComponent<AudioSource>().isPlaying && legs.GetComponent<AudioSource>().clip == Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Hitscan Beams/Mindflayer Beam.prefab").GetComponent<AudioSource>().clip)
                                {
									legs.GetComponent<AudioSource>().Stop();
                                }
                            }
							if (legs.GetComponent<Rigidbody>().velocity.y > jumpfrc / 500f && MonoSingleton<InputManager>.instance.InputSource.Jump.IsPressed)
							{
								legs.GetComponent<Rigidbody>().velocity -= new Vector3(0, legs.GetComponent<Rigidbody>().velocity.y / 10f, 0);
							}
							// Slide replaces the whole velocity, horizontal included, with 75
							// units/s straight down whenever falling slower than that.
							if (MonoSingleton<InputManager>.instance.InputSource.Slide.IsPressed && legs.GetComponent<Rigidbody>().velocity.y > -gravity * 5)
							{
								legs.GetComponent<Rigidbody>().velocity = Vector3.up * -gravity * 5;
							}

							// Jumping disarms a pending stomp.
							if (MonoSingleton<InputManager>.instance.InputSource.Jump.IsPressed && canboom)
							{
								canboom = false;
							}
						}
					}

				}
				// Falling faster than 60 units/s (gravity × 4) with Jump released arms the stomp,
				// and a Slide dive sets exactly 75. It fires when vertical speed rises above −1.5
				// with Slide and Jump released; landing without a full boost or outside the
				// vehicle spends the armed state without effect.
				if (tctype.Value == ThunderCopterType.Walker && legs != null)
				{
					if (legs.GetComponent<Rigidbody>().velocity.y < -gravity * 4 && !MonoSingleton<InputManager>.instance.InputSource.Jump.IsPressed)
					{
						canboom = true;
					}

					if (!MonoSingleton<InputManager>.instance.InputSource.Slide.IsPressed && legs.GetComponent<Rigidbody>().velocity.y > -gravity / 10f && canboom && !MonoSingleton<InputManager>.instance.InputSource.Jump.IsPressed)
					{
						// Freezes the legs kinematic for 1 s, empties the boost and spawns an
						// explosion, a harmless shockwave grown to size 50 at double speed and
						// break particles at the capsule's bottom point, reached by going down the
						// capsule height from the root.
						if (MonoSingleton<NewMovement>.instance.boostCharge >= 300 && inheli)
						{
							Log("boom", 1);
							unkinematictimer = 1f;
							unkinematictimer2 = 1f;
							cancrack2 = true;
							legs.GetComponent<Rigidbody>().isKinematic = true;
							if (inheli)
							{
								MonoSingleton<NewMovement>.instance.boostCharge = 0;
							}
							UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Explosions/Explosion Gutterman.prefab"), legs.transform.position + legs.transform.up * -legs.GetComponent<CapsuleCollider>().height, Quaternion.identity);
							GameObject shockwave = UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/PhysicalShockwaveHarmless.prefab"), legs.transform.position + legs.transform.up * -legs.GetComponent<CapsuleCollider>().height, Quaternion.identity);
							shockwave.GetComponent<PhysicalShockwave>().maxSize = 50;
							shockwave.GetComponent<PhysicalShockwave>().speed *= 2;
							canboom = false;
							UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Particles/Breaks/BreakParticleBig.prefab"), legs.transform.position + legs.transform.up * -legs.GetComponent<CapsuleCollider>().height, Quaternion.identity);
							if (!inheli)
							{
								KillHeli();
							}
						}
						if (MonoSingleton<NewMovement>.instance.boostCharge < 300 || !inheli)
						{
							canboom = false;
						}
					}
				}
				// The second timer runs twice as fast, so 0.5 s after the stomp one crack plays
				// and the right leg straightens; at 1 s a second crack plays, legrot resets and
				// the legs move again. The last line runs every step once the timer is 0, keeping
				// the legs dynamic outside the stomp.
				unkinematictimer = Mathf.MoveTowards(unkinematictimer, 0, Time.deltaTime);
				unkinematictimer2 = Mathf.MoveTowards(unkinematictimer2, 0, Time.deltaTime * 2);
				if (unkinematictimer2 <= 0f && legs != null && cancrack2 == true)
				{

					Log("crack1", 1);
					UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Particles/Breaks/BreakParticle.prefab"), legs.transform.position + legs.transform.up * -legs.GetComponent<CapsuleCollider>().height, Quaternion.identity);
					rleg.transform.localRotation = Quaternion.Euler(Vector3.zero);
					cancrack2 = false;
				}
				if (unkinematictimer <= 0f && legs != null)
				{
					if (legs.GetComponent<Rigidbody>().isKinematic)
					{
						Log("crack2", 1);
						UnityEngine.Object.Instantiate<GameObject>(Fetch<GameObject>("Assets/Particles/Breaks/BreakParticle.prefab"), legs.transform.position + legs.transform.up * -legs.GetComponent<CapsuleCollider>().height, Quaternion.identity);
						legrot = 0f;
					}
					legs.GetComponent<Rigidbody>().isKinematic = false;
				}
			}
		}
		/// <summary>
		/// Stomp state used only by FixedUpdate: canboom is the armed flag, the timers measure the
		/// freeze, and cancrack2 makes the halfway crack play once.
		/// </summary>
		private bool canboom;
		private float unkinematictimer;
		private float unkinematictimer2;
		private bool cancrack2;

		/// <summary>
		/// Harmony prefixes on the game's BeamgunBeam; returning false skips the original method,
		/// true lets it run.
		/// </summary>
		[HarmonyPatch]
		public static class BGPatch
		{
			/// <summary>
			/// Skips the original FixedUpdate for any beam parented directly to the camera, the aim
			/// helper included.
			/// </summary>
			[HarmonyPrefix]
			[HarmonyPatch(typeof(BeamgunBeam), "FixedUpdate")]
			public static bool FixedUpdatePatch(BeamgunBeam __instance)
			{
				if (__instance.transform.parent != MonoSingleton<CameraController>.instance.transform)
				{
					return true;
				}
				return false;
			}
			/// <summary>
			/// Leaves beams without TMechBeamID untouched. For the aim helper it replaces Update
			/// with one raycast along the beam's forward, against environment only or, when the
			/// beam can hit the player and its cooldown is over, environment and big enemies.
			/// hitPosition becomes the hit point, or 1000 units ahead of the camera on a miss, and
			/// the line's ends follow.
			/// </summary>
			[HarmonyPrefix]
			[HarmonyPatch(typeof(BeamgunBeam), "Update")]
			public static bool UpdatePatch(BeamgunBeam __instance)
			{
				if (!__instance.GetComponent<TMechBeamID>())
				{
					return true;
				}
				if (__instance.fakeStartPoint != Vector3.zero)
				{
					__instance.line.SetPosition(0, __instance.fakeStartPoint);
				}
				else
				{
					__instance.line.SetPosition(0, __instance.line.transform.position);
				}
				Vector3 normal = __instance.transform.forward * -1f;
				RaycastHit raycastHit;
				LayerMask mask = LayerMaskDefaults.Get(LMD.Environment);
				if (__instance.canHitPlayer && __instance.playerDamageCooldown <= 0f)
				{
					mask = LayerMaskDefaults.Get(LMD.EnvironmentAndBigEnemies);
				}
				if (Physics.Raycast(__instance.transform.position, __instance.transform.forward, out raycastHit, float.PositiveInfinity, mask, QueryTriggerInteraction.Ignore))
				{
					__instance.hitPosition = raycastHit.point;
					normal = raycastHit.normal;
				}
				else
				{
					__instance.hitPosition = MonoSingleton<CameraController>.instance.transform.position + MonoSingleton<CameraController>.instance.transform.forward * 1000f;
				}
				__instance.line.SetPosition(1, __instance.hitPosition);
				return false;
			}
		}
	}
}
