/*
 * Checks where and when the helicopter's guns fire. Each test boards a helicopter, picks shot
 * types with set commands, and holds or releases fire1 or fire2 while counting frames. Shots are
 * found by their clone names in the order they were made. Their start points, speeds and aim are
 * then compared with points beside the helicopter and with where the camera's aiming beam hit.
 */
using System.Linq;
using UnityEngine;
using WelleLor;
using Xunit;

public class GunTests
{
    static Transform Heli => Thundercopter.heli.transform;
    /// <summary>
    /// A point 3 units along the helicopter's own right axis, raised along its own up axis by the
    /// given amount; Left mirrors it to the other side.
    /// </summary>
    static Vector3 Right(float up = 0) => Heli.position + Heli.right * 3 + Heli.up * up;
    static Vector3 Left(float up = 0) => Heli.position - Heli.right * 3 + Heli.up * up;

    /// <summary>
    /// Passes when the shot's forward lies within 0.15 of the unit direction from the shot to the
    /// aiming beam's hit.
    /// </summary>
    static void FacesAim(GameObject shot) =>
        Assert.True(Vector3.Distance(shot.transform.forward, (Game.AimBeam.hitPosition - shot.transform.position).normalized) < 0.15f);

    [Fact]
    public void BottomGunsFireRightThenLeft()
    {
        Game.Board();
        Game.Run("set Thundercopter railcannon shot type Electric", "set Thundercopter machinegun shot type Hitscan", "hold fire1", "frames 1");
        GameObject first = Game.Find("Revolver Beam(Clone)");
        // The hitscan beam is drawn from the right gun, but its transform sits at the camera.
        Game.Near(Right(), first.GetComponent<RevolverBeam>().alternateStartPoint);
        Game.Near(CameraController.instance.transform.position, first.transform.position);
        AudioSource sound = first.GetComponent<AudioSource>();
        Assert.True(sound.isPlaying);
        Assert.Equal((0.5f, 0.5f), (sound.volume, sound.pitch));
        Assert.Equal(0.1f, CameraController.instance.shake);
        // The left gun waits its half of the reload.
        Game.Run("frames 2");
        // Two frames after the first shot the left gun has still not fired; the third frame brings
        // its shot.
        Assert.Equal(1, Game.Count("Revolver Beam(Clone)"));
        Game.Run("frames 1");
        Game.Near(Left(), Game.Find("Revolver Beam(Clone)").GetComponent<RevolverBeam>().alternateStartPoint);

        Game.Run("release fire1", "frames 30", "set Thundercopter machinegun shot type Shotgun", "hold fire1", "frames 1");
        GameObject[] pellets = Game.All("Shotgun Projectile(Clone)");
        Assert.Equal(24, pellets.Length);
        Assert.All(pellets, p => Game.Near(Right(), p.transform.position));
        Projectile stock = Game.Prefab<Projectile>("Shotgun Projectile.prefab");
        // Each pellet gets twice the prefab's speed and twice its max speed.
        Assert.All(pellets, p => Assert.Equal((2 * stock.speed, 2 * stock.maxSpeed), (p.GetComponent<Projectile>().speed, p.GetComponent<Projectile>().maxSpeed)));
        Assert.True(Game.Find("ShotgunMuzzleFlash(Clone)").GetComponent<AudioSource>().isPlaying);
        Game.Run("frames 13");
        // Skip(24) keeps only the pellets made after the first volley, and these come from the
        // left gun 13 frames later.
        Assert.All(Game.All("Shotgun Projectile(Clone)").Skip(24), p => Game.Near(Left(), p.transform.position));
        Assert.Equal(48, Game.Count("Shotgun Projectile(Clone)"));

        Game.Run("release fire1", "frames 30", "set Thundercopter machinegun shot type Rocket", "hold fire1", "frames 1");
        GameObject rocket = Game.Find("Rocket(Clone)");
        Game.Near(Right(), rocket.transform.position);
        FacesAim(rocket);
        Assert.Equal(2 * Game.Prefab<Grenade>("Rocket.prefab").rocketSpeed, rocket.GetComponent<Grenade>().rocketSpeed);
        // Assert.Same needs the very asset object that Fetch returns, not an equal copy.
        Assert.Same(Thundercopter.Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Explosions/Explosion.prefab"), rocket.GetComponent<Grenade>().harmlessExplosion);
        Game.Run("release fire1");
    }

    [Fact]
    public void TopGunsFireTwoBeamsASideThenReload()
    {
        Game.Board();
        Game.Run("set Thundercopter railcannon shot type Electric", "set Thundercopter machinegun shot type Hitscan", "hold fire2", "frames 1");
        GameObject[] beams = Game.All("Railcannon Beam(Clone)");
        // One press of fire2 makes a pair of beams on the right side, starting 4 up.
        Assert.Equal(2, beams.Length);
        Assert.All(beams, b => Game.Near(Right(4), b.GetComponent<RevolverBeam>().alternateStartPoint));
        Game.Run("frames 49");
        // The sides alternate every 50 frames: nothing new by frame 49, the left pair on frame 50,
        // and still four beams after 49 more.
        Assert.Equal(2, Game.Count("Railcannon Beam(Clone)"));
        Game.Run("frames 1");
        Assert.All(Game.All("Railcannon Beam(Clone)").Skip(2), b => Game.Near(Left(4), b.GetComponent<RevolverBeam>().alternateStartPoint));
        Game.Run("frames 49");
        Assert.Equal(4, Game.Count("Railcannon Beam(Clone)"));

        Game.Run("set Thundercopter railcannon shot type Malicious", "frames 2");
        Assert.Equal(2, Game.Count("Railcannon Beam Malicious(Clone)"));

        Game.Run("release fire2", "set Thundercopter machinegun shot type Rocket", "set Thundercopter railcannon shot type Rocket", "frames 100", "hold fire1", "frames 1");
        GameObject[] rockets = Game.All("Rocket(Clone)");
        // With both types set to Rocket, one press of fire1 gives a rocket from the bottom right
        // gun and then one from the top right gun.
        Assert.Equal(2, rockets.Length);
        Game.Near(Right(), rockets[0].transform.position);
        Game.Near(Right(4), rockets[1].transform.position);
        Game.Run("release fire1", "set Thundercopter machinegun shot type Hitscan", "set Thundercopter railcannon shot type Electric");
    }

    [Fact]
    public void AimPointIsTheCameraBeamsHit()
    {
        Game.Board();
        Transform camera = CameraController.instance.transform;
        Game.Run("look 60 0", "frames 1");
        // Pitched 60 degrees down, the beam hits at height 0, ahead of the camera along z.
        Assert.Equal(0f, Game.AimBeam.hitPosition.y, 3);
        Assert.True(Game.AimBeam.hitPosition.z > camera.position.z);

        // No hit: 1000 along the camera's forward.
        Game.Run("look -30 0", "frames 1");
        Game.Near(camera.position + camera.forward * 1000f, Game.AimBeam.hitPosition, 0.1f);
    }

    [Fact]
    public void PatchTouchesOnlyTheCameraBeam()
    {
        Game.Board();
        Transform camera = CameraController.instance.transform;
        GameObject prefab = Thundercopter.Fetch<GameObject>("Assets/Prefabs/Unused/BeamgunBeam.prefab");
        BeamgunBeam elsewhere = Object.Instantiate(prefab, new Vector3(0, 5, 0), Quaternion.identity).GetComponent<BeamgunBeam>();
        BeamgunBeam untagged = Object.Instantiate(prefab, camera.position, camera.rotation, camera).GetComponent<BeamgunBeam>();
        foreach (BeamgunBeam beam in new[] { elsewhere, untagged, Game.AimBeam }) beam.playerDamageCooldown = 1f;

        Game.Run("frames 1");

        // The free beam starts at (0, 5, 0), reaches 100 along its own forward and loses one 0.02
        // s frame of cooldown: 1 − 0.02 = 0.98.
        Game.Near(new Vector3(0, 5, 100), elsewhere.hitPosition);
        Assert.Equal(0.98f, elsewhere.playerDamageCooldown, 3);
        Game.Near(camera.position + camera.forward * 100f, untagged.hitPosition);
        // Of the three beams, only the aiming beam gets the 1000 range; the extra beam under the
        // camera keeps 100, and neither of these two loses cooldown.
        Assert.Equal(1f, untagged.playerDamageCooldown);
        Assert.Equal(1f, Game.AimBeam.playerDamageCooldown);
        Game.Near(camera.position + camera.forward * 1000f, Game.AimBeam.hitPosition, 0.1f);
    }
}
