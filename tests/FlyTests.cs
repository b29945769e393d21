/*
 * Drives the helicopter through the shared Game host to check boarding, leaving, flight, the
 * inside rules and the doors. Each test starts from a new level or an already boarded vehicle,
 * then feeds key, move, look and frame commands and reads object state or the printed HUD text.
 */
using System.Linq;
using UnityEngine;
using WelleLor;
using Xunit;

public class FlyTests
{
    /// <summary>
    /// True when every Door under the helicopter, inactive ones included, is open, and also when
    /// there are none at all.
    /// </summary>
    static bool DoorsOpen() => Thundercopter.heli.GetComponentsInChildren<Door>(true).All(d => d.open);
    static Rigidbody Body() => Thundercopter.heli.GetComponent<Rigidbody>();

    [Fact]
    public void BoardAndLeave()
    {
        Game.Level();
        Game.Find("Shotgun").SetActive(false);
        Game.Run("key Y", "frames 100");
        Assert.True(DoorsOpen());

        Assert.Contains("HUD: Press T to exit", Game.Run("key T", "frames 30"));
        Assert.True(Game.Find("Player").GetComponent<Rigidbody>().isKinematic);
        Game.Near(Thundercopter.heli.transform.position + new Vector3(0, 1.5f, 2), Game.Find("Player").transform.position);
        // Skip(1) leaves out GunControl's own transform, which the search lists first, so only the
        // objects under it must be off.
        Assert.All(GunControl.instance.GetComponentsInChildren<Transform>(true).Skip(1), t => Assert.False(t.gameObject.activeSelf));
        Assert.Equal("Invisible", LayerMask.LayerToName(Thundercopter.heli.layer));
        Assert.False(DoorsOpen());

        Game.Run("look 0 90", "frames 1", "key T", "frames 2");
        Assert.False(Thundercopter.inheli);
        Assert.False(Game.Find("Player").GetComponent<Rigidbody>().isKinematic);
        Assert.True(Game.Find("Revolver").activeSelf);
        // The shotgun, switched off before boarding, stays off while the revolver comes back on.
        Assert.False(Game.Find("Shotgun").activeSelf);
        Assert.Equal("Outdoors", LayerMask.LayerToName(Thundercopter.heli.layer));
        Game.Near(Vector3.up, Thundercopter.heli.transform.up);
        // Split gives one piece more than there are prompts, so one piece left after dropping the
        // first means exactly one prompt: "a P b" splits into "a " and " b".
        Assert.Single(Game.Run("frames 50").Split("HUD: Press T to enter")[1..]);
    }

    [Fact]
    public void FlyClimbsAtTheSpeedCapThenSinks()
    {
        Game.Board();
        Game.Run("move 0 1", "frames 50");
        Assert.True(Thundercopter.heli.transform.position.y > 50f);
        Assert.InRange(Body().velocity.magnitude, 60f, 80f);

        Game.Run("move 0 0", "frames 500");
        Assert.Equal(0.5f, Thundercopter.heli.transform.position.y);
        Game.Run("look 0 90", "frames 1");
        // A 90 degree turn about y maps forward (0, 0, 1) to (1, 0, 0), which is world right.
        Game.Near(Vector3.right, Thundercopter.heli.transform.forward);
    }

    [Fact]
    public void InsideRules()
    {
        Game.Board();
        Assert.Contains("HUD: <color=red>Can't spawn the </color>Helicopter<color=red> while inside it, dumbass</color>", Game.Run("key Y", "frames 1"));
        Game.Run("set Inside of vehicle visible true", "frames 1");
        Assert.Equal("Outdoors", LayerMask.LayerToName(Thundercopter.heli.layer));
        Game.Run("set Inside of vehicle visible false");

        // One press can't both enter and leave: the second waits out the half second.
        Game.Run("key T", "frames 1", "key T", "frames 1");
        Assert.False(Thundercopter.inheli);
        // This press lands 26 frames after the leave, 0.52 s at 0.02 s a frame, which is past the
        // half second.
        Game.Run("frames 24", "key T", "frames 1");
        Assert.True(Thundercopter.inheli);

        GameObject heli = Thundercopter.heli;
        Game.Run("die", "frames 60");
        // The destroyed helicopter converts to false through the engine's null for destroyed
        // objects.
        Assert.False(heli);
        Assert.False(Thundercopter.inheli);
        Assert.False(Game.Find("Player").GetComponent<Rigidbody>().isKinematic);
    }

    [Fact]
    public void DoorsOpenUpToFiveUnits()
    {
        Game.Level();
        Game.Run("key Y", "frames 100", "walk 20 0 0", "frames 1");
        Assert.False(DoorsOpen());

        Game.Find("Player").GetComponent<Rigidbody>().isKinematic = true;
        Game.Run("walk 3 4.5 0", "frames 1");
        Assert.True(DoorsOpen());
    }

    [Fact]
    public void ThrustStopsAtTheCapAndIdleSinks()
    {
        Game.Board();
        Body().velocity = new Vector3(0, 70, 0);
        Game.Run("move 0 1", "frames 1");
        // 70 − 70/40 − 0.1962 = 68.0538, checked to three decimals.
        Assert.Equal(70f - 70f / 40f - 0.1962f, Body().velocity.y, 3);

        Body().velocity = Vector3.zero;
        Game.Run("move 0 0", "frames 1");
        // From rest, one idle frame gives −0.3 − 0.1962 = −0.4962.
        Assert.Equal(-0.3f - 0.1962f, Body().velocity.y, 3);
    }
}
