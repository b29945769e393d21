/*
 * Tests the Thundermech walker: unlocking it through the pickup in Level 7-2, the fallback when it
 * is chosen while locked, walking, jump jets, the ground pound and the three arm abilities. Locked
 * resets the saved unlock flag before running commands, while the other tests call Game.Unlock
 * before boarding. Several assertions count clones by name, so they also count anything spawned
 * earlier in the same test.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using WelleLor;
using Xunit;

public class WalkerTests
{
    static Rigidbody Legs => Thundercopter.legs.GetComponent<Rigidbody>();
    /// <summary>
    /// Inactive children are searched too, because only the selected ability's arm is active. First
    /// throws if no child has that name.
    /// </summary>
    static GameObject Arm(string name) => Thundercopter.heli.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
    /// <summary>
    /// The arm's first child is used as its muzzle. Tests move it to check that projectiles start
    /// from it.
    /// </summary>
    static Vector3 Muzzle(string arm) => Arm(arm).transform.GetChild(0).position;

    static string Locked(params string[] commands)
    {
        // ResetValue returns the unlock entry to its default, so the test begins with the walker
        // locked.
        Thundercopter.hasthundermech.ResetValue();
        return Game.Run(commands);
    }

    [Fact]
    public void PickupInLevel72UnlocksTheWalkerForGood()
    {
        Locked("scene Level 7-2", "frames 1");
        GameObject room = Game.Find("stairs(Clone)");
        // The room is placed at a fixed spot on the Environment layer, with the pickup as its
        // child.
        Assert.Equal(new Vector3(-361.7052f, 39.1942f, 1401.286f), room.transform.position);
        Assert.Equal("Environment", LayerMask.LayerToName(room.layer));
        GameObject pickup = Game.Find("thundermech_unlockable(Clone)");
        Assert.Same(room.transform, pickup.transform.parent);

        Assert.Contains("HUD: <color=green>You have now unlocked Thundermech.</color>", Game.Walk(pickup.transform.position));
        Assert.False(pickup);
        // The unlock is written to the config file named after the plugin GUID as soon as the
        // pickup is collected.
        Assert.Contains("WelleLor.Thundercopter.hasthundermech=True", File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "config", PluginInfo.PLUGIN_GUID + ".txt")));

        // Once the walker is unlocked, reloading the level places no pickup, and choosing Walker
        // is kept.
        Game.Run("scene Level 7-2", "frames 1", "set Vechicle type Walker", "frames 1");
        Assert.Equal(0, Game.Count("thundermech_unlockable(Clone)"));
        Assert.Contains("Vechicle type: Walker", Game.Run("menu"));
    }

    [Fact]
    public void LockedWalkerChoiceFallsBack()
    {
        // Choosing Walker while locked shows a hint on the HUD, and the setting reverts to
        // Helicopter.
        string output = Locked("scene Level 0-1", "set Vechicle type Walker", "frames 1");

        Assert.Contains("HUD: <color=red> You must unlock the Thundermech first!</color>\nLook for V-Shaped lights", output);
        Assert.Contains("Vechicle type: Helicopter", Game.Run("menu"));
    }

    [Fact]
    public void PickupRemovesItselfOnceUnlockedElsewhere()
    {
        Locked("scene Level 7-2", "frames 1");
        GameObject pickup = Thundercopter.tmpickup;
        // A copy placed 20 units away is the one collected. The original must then remove itself
        // because the flag is now set.
        GameObject other = UnityEngine.Object.Instantiate(pickup, pickup.transform.position + new Vector3(0, 0, -20), Quaternion.identity);

        Game.Walk(other.transform.position);

        Assert.True(Thundercopter.hasthundermech.Value);
        Assert.False(other);
        Assert.False(pickup);
    }

    [Fact]
    public void WalkerStandsWalksAndJets()
    {
        Game.Unlock();
        Game.Level("Walker");
        Game.Run("key Y", "frames 100");
        Transform legs = Thundercopter.legs.transform;
        Assert.Equal("Thundermech", legs.name);
        // After 100 frames the walker stands with its origin at y 7.5. The helicopter sits as its
        // child, 2.5 above it, with its sprites hidden.
        Assert.Equal(7.5f, legs.position.y, 3);
        Assert.Equal(new[] { "Helicopter", "Leg_Left", "Leg_Right", "part", "jumpjet(Clone)", "jumpjet(Clone)" }, legs.Cast<Transform>().Select(t => t.name));
        Assert.Equal(new Vector3(0, 2.5f, 0), Thundercopter.heli.transform.localPosition);
        Assert.Same(Thundercopter.heli.transform, Game.Find("Barrel Prop(Clone)").transform.parent);
        Assert.Empty(Thundercopter.heli.GetComponentsInChildren<SpriteRenderer>(false));

        Game.Run("walk 0 8 2", "key T", "frames 1", "move 0 1");
        float lowest = 7.5f;
        bool swung = false;
        for (int i = 0; i < 100; i++)
        {
            Game.Run("frames 1");
            // While walking, the collider height dips from 7.5 to a low of 6, and the left leg
            // must rotate at least once.
            lowest = Math.Min(lowest, Thundercopter.legs.GetComponent<CapsuleCollider>().height);
            swung |= Game.Find("Leg_Left").transform.localRotation.x != 0;
        }
        // After 100 frames, forward speed must be between 30 and 45, and at least three footstep
        // effects must have spawned.
        Assert.InRange(Legs.velocity.z, 30f, 45f);
        Assert.Equal(6f, lowest, 3);
        Assert.True(swung);
        Assert.True(Game.Count("GuttertankStep(Clone)") >= 3);

        // Holding jump for 50 frames lifts the walker above y 20, with the jet sound playing at
        // pitch 0.25. Releasing jump ends the upward speed and the sound within one frame.
        Assert.Contains("jet", Game.Run("move 0 0", "hold jump", "frames 50"));
        Assert.True(legs.position.y > 20f);
        AudioSource jet = Thundercopter.legs.GetComponent<AudioSource>();
        Assert.True(jet.isPlaying);
        Assert.Equal(0.25f, jet.pitch);
        Game.Run("release jump", "frames 1");
        Assert.True(Legs.velocity.y <= 0f);
        Assert.False(jet.isPlaying);

        // Leaving the walker and switching to Helicopter destroys the walker but keeps the
        // helicopter, whose sprites show again.
        Game.Run("key T", "frames 30", "set Vechicle type Helicopter", "frames 1");
        Assert.False(legs);
        Assert.True(Thundercopter.heli);
        Assert.NotEmpty(Thundercopter.heli.GetComponentsInChildren<SpriteRenderer>(false));
    }

    [Fact]
    public void GroundPoundOnLandingWithAFullCharge()
    {
        Game.Unlock();
        Game.Board("Walker");
        // Jumping for 30 frames and then sliding for 5 frames drives the walker down at about -76.
        Game.Run("hold jump", "frames 30", "release jump", "hold slide", "frames 5");
        Assert.InRange(Legs.velocity.y, -77f, -75f);

        string output = Game.Run("release slide");
        // Polls one frame at a time, for up to 100 frames, until the landing reports boom.
        for (int i = 0; i < 100 && !output.Contains("boom"); i++) output = Game.Run("frames 1");
        Assert.Contains("boom", output);
        Assert.Equal(1, Game.Count("Explosion Gutterman(Clone)"));
        Assert.Equal(1, Game.Count("BreakParticleBig(Clone)"));
        PhysicalShockwave wave = Game.Find("PhysicalShockwaveHarmless(Clone)").GetComponent<PhysicalShockwave>();
        // The shockwave grows to size 50 at twice the prefab's speed.
        Assert.Equal((50f, 2 * Game.Prefab<PhysicalShockwave>("PhysicalShockwaveHarmless.prefab").speed), (wave.maxSize, wave.speed));
        // On impact the walker is frozen as kinematic, and the boost charge drops below 6.
        Assert.True(Legs.isKinematic);
        Assert.True(NewMovement.instance.boostCharge < 300f / 50f);

        // The walker stays frozen through two stages: crack1 within 26 frames and crack2 within
        // the next 26, after which it can move again.
        output = Game.Run("frames 26");
        Assert.Contains("crack1", output);
        Assert.DoesNotContain("crack2", output);
        Assert.True(Legs.isKinematic);
        Assert.Contains("crack2", Game.Run("frames 26"));
        Assert.False(Legs.isKinematic);
    }

    [Fact]
    public void LandingWithoutAFullChargeOnlyDisarms()
    {
        Game.Unlock();
        Game.Board("Walker");
        Game.Run("hold jump", "frames 30", "release jump", "hold slide", "frames 5", "release slide");
        // Emptying the charge before landing means the charge is not full on impact. Refilling it
        // 100 frames later must still not set off a pound.
        NewMovement.instance.boostCharge = 0f;

        string output = Game.Run("frames 100");
        NewMovement.instance.boostCharge = 300f;
        output += Game.Run("frames 5");

        Assert.DoesNotContain("boom", output);
        Assert.Equal(0, Game.Count("Explosion Gutterman(Clone)"));
        Assert.False(Legs.isKinematic);
    }

    [Fact]
    public void AbilitiesFireFromTheirArmsWithAFullCharge()
    {
        Game.Unlock();
        Game.Board("Walker");
        Game.Run("set Ability type Harpoon", "frames 100", "key E", "frames 1");
        Assert.Equal((true, false, false), (Arm("HarpoonArm").activeSelf, Arm("LaserArm").activeSelf, Arm("CannonballArm").activeSelf));
        Assert.Equal(1, Game.Count("TMechHarpoonFire(Clone)"));
        GameObject harpoon = Game.Find("Harpoon Malicious(Clone)");
        // The harpoon leaves at speed 200 and breaks using the Explosion Super prefab.
        Assert.Equal(200f, harpoon.GetComponent<Rigidbody>().velocity.magnitude, 0);
        Assert.Same(Thundercopter.Fetch<GameObject>("Assets/Prefabs/Attacks and Projectiles/Explosions/Explosion Super.prefab"), harpoon.GetComponent<Harpoon>().breakEffect);
        // The harpoon blocks the next ability until it breaks.
        Game.Run("frames 120", "key E", "frames 1");
        // While blocked, the key plays no cannot-use sound either.
        Assert.Equal((1, 0), (Game.Count("Harpoon Malicious(Clone)"), Game.Count("TMechCantUseAbility(Clone)")));
        Game.Run("frames 40");
        Assert.False(harpoon);
        Assert.Equal(1, Game.Count("Explosion Super(Clone)"));

        // The muzzle is pushed out to z 3, so the ball must start near the muzzle rather than at
        // the arm.
        Arm("CannonballArm").transform.GetChild(0).localPosition = new Vector3(0, 0, 3);
        Game.Run("set Ability type Cannonball", "frames 100", "key E", "frames 1");
        Cannonball ball = Game.Find("Cannonball(Clone)").GetComponent<Cannonball>();
        // The ball deals three times the prefab's damage, has no bounces left and already counts
        // as bounced.
        Assert.Equal((3 * Game.Prefab<Cannonball>("Cannonball.prefab").damage, 0, true), (ball.damage, ball.maxBounces, ball.hasBounced));
        Game.Near(Muzzle("CannonballArm"), ball.transform.position, 5f);
        // A second later the charge is not yet full: it needs exactly 300.
        Game.Run("frames 50", "key E", "frames 1");
        // The early press spawns no second ball, only one cannot-use sound.
        Assert.Equal((1, 1), (Game.Count("Cannonball(Clone)"), Game.Count("TMechCantUseAbility(Clone)")));

        // With an offset muzzle, the laser must start at the muzzle and face the point that
        // AimBeam hits.
        Arm("LaserArm").transform.GetChild(0).localPosition = new Vector3(1, 2, 3);
        Game.Run("set Ability type Laser", "frames 100", "key E", "frames 1");
        GameObject laser = Game.Find("laserproj(Clone)");
        Assert.Equal(1, Game.Count("lasershoot(Clone)"));
        Assert.True(Arm("LaserArm").activeSelf);
        Game.Near(Muzzle("LaserArm"), laser.transform.position);
        Game.Near((Game.AimBeam.hitPosition - laser.transform.position).normalized, laser.transform.forward);
    }
}
