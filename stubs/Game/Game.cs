// Stand-in for the game's own classes that the plug-in uses: plain components with the fields it
// sets, and the player, camera, HUD and input singletons with just the behaviour it relies on.
using UnityEngine;
using UnityEngine.SceneManagement;

public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    public static T Instance { get; private set; }
    public static T instance => Instance;

    protected virtual void Awake() => Instance = (T)this;
}

public class NewMovement : MonoSingleton<NewMovement>
{
    public bool dead;
    public float boostCharge = 300f;

    void Update() => boostCharge = Mathf.MoveTowards(boostCharge, 300f, 150f * Time.deltaTime);
}

public class CameraController : MonoSingleton<CameraController>
{
    public float shake;

    public void CameraShake(float amount) => shake = amount;
}

public class HudMessageReceiver : MonoSingleton<HudMessageReceiver>
{
    public string message;

    public void SendHudMessage(string newmessage, string newinput = "", string newmessage2 = "", int delay = 0, bool silent = false)
    {
        message = newmessage;
        Debug.Log("HUD: " + newmessage);
    }
}

public class GunControl : MonoSingleton<GunControl>
{
    public bool activated = true;
}

public static class SceneHelper
{
    public static string CurrentScene => SceneManager.GetActiveScene().name;
}

public enum LMD { Environment, EnvironmentAndBigEnemies }

public static class LayerMaskDefaults
{
    public static LayerMask Get(LMD mask) => mask == LMD.Environment ? 1 << 8 : (1 << 8) | (1 << 10);
}

public class AlwaysLookAtCamera : MonoBehaviour
{
    public float speed;
}

public class Door : MonoBehaviour
{
    public bool open;

    public void Open(bool enemy = false, bool skull = false) => open = true;
    public void Close(bool force = false) => open = false;
}

public class BrushBlock : MonoBehaviour { }
public class HookArm : MonoBehaviour { }
public class SpawnMenuSectionReference : MonoBehaviour { }

public class RevolverBeam : MonoBehaviour
{
    public Vector3 alternateStartPoint;
}

public class Grenade : MonoBehaviour
{
    public float rocketSpeed;
    public GameObject harmlessExplosion;
}

public class Projectile : MonoBehaviour
{
    public float speed;
    public float maxSpeed;
}

public class Shotgun : MonoBehaviour
{
    public AudioClip shootSound;
}

public class Cannonball : MonoBehaviour
{
    public bool hasBounced;
    public float damage;
    public int maxBounces = 2;
}

public class PhysicalShockwave : MonoBehaviour
{
    public float maxSize;
    public float speed;
}

public class InputManager : MonoSingleton<InputManager>
{
    public PlayerInput InputSource = new PlayerInput();
}

public class PlayerInput
{
    public InputActionState Move = new InputActionState();
    public InputActionState Fire1 = new InputActionState();
    public InputActionState Fire2 = new InputActionState();
    public InputActionState Jump = new InputActionState();
    public InputActionState Slide = new InputActionState();
}

/// <summary>One input action: a held button, or the move stick's value.</summary>
public class InputActionState
{
    int releasedInFrame = -1;
    public Vector2 value;
    public bool IsPressed { get; private set; }
    public bool WasCanceledThisFrame => releasedInFrame == Time.frameCount;

    public T ReadValue<T>() => (T)(object)value;

    public void Hold() => IsPressed = true;

    public void Release()
    {
        if (IsPressed) releasedInFrame = Time.frameCount;
        IsPressed = false;
    }
}

public class BeamgunBeam : MonoBehaviour
{
    public float beamWidth = 0.5f;
    public float beamCheckSpeed = 1f;
    public float playerDamageCooldown;
    public bool canHitPlayer = true;
    public Vector3 hitPosition;
    public Vector3 fakeStartPoint;
    public LineRenderer line;

    void Awake() => line = GetComponent<LineRenderer>();

    // The stock beam, plainly: it reaches 100 along its forward or to the ground.
    void Update()
    {
        line.SetPosition(0, transform.position);
        hitPosition = Physics.Raycast(transform.position, transform.forward, out RaycastHit hit, 100f, LayerMaskDefaults.Get(LMD.Environment), QueryTriggerInteraction.Ignore)
            ? hit.point : transform.position + transform.forward * 100f;
        line.SetPosition(1, hitPosition);
    }

    void FixedUpdate() => playerDamageCooldown = Mathf.MoveTowards(playerDamageCooldown, 0f, Time.fixedDeltaTime);
}

/// <summary>A fired harpoon breaks after three seconds, leaving its break effect.</summary>
public class Harpoon : MonoBehaviour
{
    public GameObject breakEffect;
    float age;

    void Update()
    {
        age += Time.deltaTime;
        if (age < 3f) return;
        if (breakEffect) Instantiate(breakEffect, transform.position, transform.rotation);
        Destroy(gameObject);
    }
}
