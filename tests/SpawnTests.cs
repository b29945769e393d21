/*
 * Covers spawning the Thundercopter with the spawn key, moving it by respawning, the timed kill
 * sequence and its cooldown, and clearing it when a new scene becomes active. The tests read and
 * set Thundercopter's static fields between runs of frames.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using WelleLor;
using Xunit;

public class SpawnTests
{
    [Fact]
    public void SpawnFallsToTheGroundAndRespawnMovesIt()
    {
        Game.Level();
        Game.Run("key Y", "frames 1");
        Assert.Equal("Helicopter", Thundercopter.heli.name);
        // One frame after spawning, the vehicle is still at y 6. After 100 more frames it has
        // settled at y 0.5.
        Assert.Equal(new Vector3(0, 6, 0), Thundercopter.heli.transform.position);
        // Inactive lights are counted too, and the two must sit at x -0.6 and x 0.6.
        Assert.Equal(new[] { -0.6f, 0.6f }, Thundercopter.heli.GetComponentsInChildren<Light>(true).Select(l => l.transform.localPosition.x));

        string output = Game.Run("frames 100", "walk 10 0 10", "press Spawn Thundercopter", "frames 1");

        Assert.DoesNotContain("Exception", output);
        Game.Near(new Vector3(10, 6, 10), Thundercopter.heli.transform.position);
        // Respawning moves the existing vehicle rather than adding a second one.
        Assert.Equal(1, Game.Count("Helicopter"));
        Game.Run("frames 100");
        Assert.Equal(0.5f, Thundercopter.heli.transform.position.y);
    }

    [Fact]
    public void KillPlaysTheDeathSequenceThenCoolsDown()
    {
        Game.Level();
        Game.Run("key Y", "frames 1");
        GameObject heli = Thundercopter.heli;

        // After 49 frames, four beams have fired but nothing has exploded and the vehicle still
        // exists. By frame 60 the explosion has happened and the vehicle is gone.
        Game.Run("press Kill Thundercopter", "frames 49");
        Assert.Equal(4, Game.Count("Railcannon Beam Malicious(Clone)"));
        Assert.Equal(0, Game.Count("Explosion Harmless(Clone)"));
        Assert.True(heli);
        Game.Run("frames 11");
        Assert.Equal(new Vector3(3, 3, 3), Game.Find("Explosion Harmless(Clone)").transform.localScale);
        Assert.Equal(10, Game.Count("BreakParticleMetal(Clone)"));
        Assert.False(heli);

        // During the cooldown the spawn key only shows a wait message and creates nothing. After
        // 300 more frames, spawning works again.
        Assert.Contains("HUD: Please wait 6 more seconds before spawning the Thundercopter.", Game.Run("key Y", "frames 1"));
        Assert.False(Thundercopter.heli);
        Game.Run("frames 300", "key Y", "frames 1");
        Assert.True(Thundercopter.heli);
    }

    [Fact]
    public void CooldownMessageRoundsTheTimeLeft()
    {
        Game.Level();
        // With 6.6 seconds left, the message shows 7, not 6.
        Thundercopter.helispawndelay = 6.6f;

        Assert.Contains("Please wait 7 more seconds", Game.Run("key Y", "frames 1"));
    }

    [Fact]
    public void OnlyANewActiveSceneClearsTheVehicle()
    {
        Game.Level();
        Game.Run("key Y", "frames 1");
        // An additive load keeps the active scene, so the vehicle survives it. Switching to
        // another level clears the vehicle, and spawning works again afterwards.
        SceneManager.LoadScene("Overlay", LoadSceneMode.Additive);
        Assert.True(Thundercopter.heli);

        Game.Run("scene Level 0-2");
        Assert.False(Thundercopter.heli);
        Assert.Equal(0, Game.Count("Helicopter"));
        Game.Run("key Y", "frames 1");
        Assert.True(Thundercopter.heli);
    }
}
