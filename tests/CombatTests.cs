/*
 * Drives a hosted game through text commands and checks combat by reading what it printed: sound
 * lines that start with ♪ and text lines of the form [name] text, alongside the state of the
 * objects involved. Each test builds its own Play, mostly through Holding, which walks to an item
 * and picks it up. Because Player.Instance and Engine.Find are static, P and every Find reflect
 * the latest Play. Several tests first move a target next to the player, so that a shot, swing or
 * blast lands where its numbers can be checked.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class CombatTests {
    /// <summary>
    /// Read afresh on each use, so it names the player of whichever Play was built last.
    /// </summary>
    static Player P => Player.Instance;

    // Walks right along the row of items at z 332 and picks up the one in reach.
    static Play Holding(string item, float walk) => Play.Hosted("move 1 0", $"wait {walk}", "move 0 0", "pickup", "wait 0.1");

    /// <summary>
    /// Escapes the text so characters such as [, ( and + match literally, then counts
    /// non-overlapping matches; an output holding "♪ explosion" twice gives 2.
    /// </summary>
    static int Count(string output, string text) => Regex.Matches(output, Regex.Escape(text)).Count;

    [Fact]
    public void GunFiresInEachModeAndBulletsHurt() {
        var play = Holding("Gun", 1.2f);
        var gun = Play.Find<Gun>("Gun");
        var rock = Play.Find<Rock>("Rock");
        // Looks down for 0.27 seconds to aim at the rock, stops turning and fires once in the
        // starting semi mode, so ammo drops from 30 to 29.
        play.Do("look 0 -6", "wait 0.27", "look 0 0", "click", "wait 0.5");
        Assert.Equal(29, gun.ammo);
        Assert.Contains("[AmmoText] 29/30", play.Output);
        // One bullet takes 5 to 15 from the rock's 100, so health lands between 85 and 95, and the
        // hit text shows that damage as a whole number; the trailing \n keeps a longer number such
        // as 150 from matching.
        Assert.InRange(rock.Health, 85, 95);
        Assert.Matches(@"\[HitText\(Clone\)\] (5|6|7|8|9|10|11|12|13|14|15)\n", play.Output);
        Assert.Contains("♪ hit", play.Output);
        Assert.Contains("♪ cartridge", play.Output);
        // Spent cartridges lie in the scene right after the shot and none are left five seconds
        // later.
        Assert.NotEmpty(Engine.Find<Cartridge>());
        play.Do("wait 5");
        Assert.Empty(Engine.Find<Cartridge>());

        // Two mode changes go from semi to auto to burst, so one held click fires a three-round
        // burst and 29 becomes 26.
        play.Do("changemode", "changemode", "hold click", "wait 0.5", "release click", "wait 0.2");
        Assert.Equal(26, gun.ammo);
        // Two more go from burst to semi to auto; holding for four seconds empties the 26 rounds
        // and destroys the rock, which then tests false.
        play.Do("changemode", "changemode", "wait 0.2", "hold click", "wait 4", "release click", "wait 0.5");
        Assert.Equal(0, gun.ammo);
        Assert.False(rock);
        Assert.Contains("♪ kill", play.Output);
        // Clearing first makes the next checks see only the click on an empty magazine, which
        // sounds the trigger but fires nothing.
        play.Clear();
        play.Do("click", "wait 0.1");
        Assert.Contains("♪ trigger", play.Output);
        Assert.DoesNotContain("♪ fire", play.Output);
    }

    [Fact]
    public void AHitOnAColliderNamedHeadAddsTenAndSoundsCritical() {
        var play = Holding("Gun", 1.2f);
        var rock = Play.Find<Rock>("Rock");
        // The name makes the hit critical: 10 on top of the 5 to 15, so health ends between 75 and
        // 85.
        rock.name = "Head";
        // A close shot, some 20 degrees down: nothing of the player's own HUD stands in its way.
        rock.transform.position = P.transform.position + new Vector3(0, -0.5f, 2.5f);
        // Looks down longer than the first test, 0.67 against 0.27 seconds, since the rock now
        // sits below the player and close in front.
        play.Do("look 0 -6", "wait 0.67", "look 0 0", "click", "wait 0.5");
        Assert.InRange(rock.Health, 75, 85);
        Assert.Contains("♪ critical", play.Output);
    }

    [Fact]
    public void ReloadRefillsUnlessFiringCancelsItAndModesCycle() {
        var play = Holding("Gun", 1.2f);
        var gun = Play.Find<Gun>("Gun");
        // Two semi shots leave 28. At 0.4 seconds into the reload the magazine is hidden and
        // exactly one Magazine(Clone) exists; at 1.2 seconds in, the magazine is back with 30
        // rounds.
        play.Do("click", "wait 0.2", "click", "wait 0.2", "reload", "wait 0.4");
        Assert.False(gun.magazine.gameObject.activeSelf);
        Assert.Single(Engine.Find<Transform>(), t => t.name == "Magazine(Clone)");
        play.Do("wait 0.8");
        Assert.True(gun.magazine.gameObject.activeSelf);
        Assert.Equal(30, gun.ammo);
        Assert.False(gun.reloading);

        // One shot leaves 29; a click 0.3 seconds into the reload cancels it and fires, so a
        // second later ammo is 28 and no reload is running.
        play.Do("click", "wait 0.2", "reload", "wait 0.3", "click", "wait 1");
        Assert.Equal(28, gun.ammo);
        Assert.False(gun.reloading);

        // Three changes print auto, then burst, and come back to Semi, so the modes form a cycle
        // of three.
        play.Do("changemode", "changemode", "changemode", "wait 0.1");
        Assert.Contains("[mode] auto\n", play.Output);
        Assert.Contains("[mode] burst\n", play.Output);
        Assert.Equal(FireMode.Semi, gun.fireMode);
    }

    [Fact]
    public void StickSwingsHitEntitiesAndClashesWithBullets() {
        // A walk of 2.4 seconds reaches the stick, twice as far as the 1.2 used for the gun.
        var play = Holding("Stick", 2.4f);
        play.Do("click", "wait 0.5");
        Assert.Contains("♪ stick swing", play.Output);

        var rock = Play.Find<Rock>("Rock");
        rock.transform.position = P.transform.position + new Vector3(0, -0.5f, 1.5f);
        // Two clicks 0.1 seconds apart land one hit, so a click during a swing adds none; the rock
        // loses between 15 and 70 of its 100.
        play.Do("click", "wait 0.1", "click", "wait 0.5");
        Assert.Equal(1, Count(play.Output, "♪ stick hit"));
        Assert.InRange(rock.Health, 100 - 65 - 5, 100 - 15);
        Assert.Contains("♪ rock hit", play.Output);

        // A tall target that reaches into the swing while its centre lies past the radius takes nothing.
        var tree = Play.Find<Tree>("Tree");
        tree.transform.position = Play.Find<Stick>("Stick").transform.Find("tip").position + new Vector3(0, 2.5f, 0);
        play.Do("click", "wait 0.5");
        Assert.Equal(100, tree.Health);

        // Dropped, then frozen in the air 2 units ahead of the hand, the stick becomes a still
        // target for the gun.
        play.Do("drop", "wait 2");
        var stick = Play.Find<Stick>("Stick");
        stick.GetComponent<Rigidbody>().isKinematic = true;
        stick.transform.position = P.Hand.transform.position + new Vector3(0, 0, 2);
        // The left operand is read before Shoot clears the output, so the concatenation keeps
        // lines from both sides.
        Assert.Contains("♪ stick clash", play.Output + Shoot(play, stick));
    }

    /// <summary>
    /// Puts the gun straight into the hand, clears the output, aims the main camera at the target
    /// and calls handleFire without any click command; only lines printed in the next half second
    /// come back.
    /// </summary>
    static string Shoot(Play play, Component target) {
        var gun = Play.Find<Gun>("Gun");
        gun.PickUp(P);
        play.Clear();
        Camera.main.transform.LookAt(target.transform.position);
        gun.handleFire();
        play.Do("wait 0.5");
        return play.Output;
    }

    [Fact]
    public void GrenadePinThrowAndExplosion() {
        var play = Holding("Grenade", 3.6f);
        var grenade = Play.Find<Grenade>("Grenade");
        var pin = grenade.transform.Find("Pin");
        var rock = Play.Find<Rock>("Rock");
        // Holding the click pulls the pin: within 0.2 seconds it has no parent and falls under
        // physics.
        play.Do("hold click", "wait 0.2");
        Assert.Null(pin.parent);
        Assert.False(pin.GetComponent<Rigidbody>().isKinematic);
        // Releasing throws the grenade free of the hand, and it comes down past z 333, beyond the
        // row of items at z 332.
        play.Do("release click", "wait 1");
        Assert.Null(grenade.transform.parent);
        var landed = grenade.transform.position;
        Assert.True(landed.z > 333);
        rock.transform.position = landed + new Vector3(1, 0.3f, 0);
        // The grenade is still there 1.7 seconds after the landing check and gone 0.2 seconds
        // later, so it goes off between 2.7 and 2.9 seconds after release.
        play.Do("wait 1.7");
        Assert.True(grenade);
        play.Do("wait 0.2");
        Assert.False(grenade);
        // The blast slows time to between 0.1 and 0.5. The rock 1 unit away loses between 89 and
        // 121, about three to four hits of 30, and time is back to 1 three seconds later.
        Assert.InRange(Time.timeScale, 0.1f, 0.5f);
        Assert.InRange(rock.Health, 100 - 4 * 30 - 1, 100 - 3 * 30 + 1);
        Assert.Contains("♪ explosion", play.Output);
        play.Do("wait 3");
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void BarrelTakesImpactDamageAndExplodesIntoTheNext() {
        var play = Play.Hosted();
        var barrel = Play.Find<ExplosiveEntity>("Barrel");
        var barrel2 = Play.Find<ExplosiveEntity>("Barrel2");
        var apple = Play.Find<Apple>("Apple");
        // An apple dropped from 3 units above strikes the barrel, which should take 5 to 9 from
        // the impact.
        apple.transform.position = barrel.transform.position + new Vector3(0, 3, 0);
        play.Do("wait 1.5");
        Assert.InRange(barrel.Health, 91, 95);
        // A collider that reaches into the radius while its centre lies past it takes nothing; the rest still go off.
        var rock = Play.Find<Rock>("Rock");
        rock.transform.position = barrel.transform.position + new Vector3(5.3f, 0, 0);
        // Damage equal to its health takes the barrel to zero; its blast sets off Barrel2 within
        // 0.1 seconds, so there are two explosion sounds.
        barrel.TakeDamage(barrel.Health);
        play.Do("wait 0.1");
        Assert.Equal(100, rock.Health);
        Assert.False(barrel);
        Assert.False(barrel2);
        Assert.Equal(2, Count(play.Output, "♪ explosion"));
    }

    [Fact]
    public void HealthRules() {
        var play = Play.Hosted();
        var tree = Play.Find<Tree>("Tree");
        // TakeDamage returns false while the target lives: 30 leaves the tree at 70, and the hit
        // plays its sound.
        Assert.False(tree.TakeDamage(30, P));
        Assert.Contains("♪ tree hit", play.Output);
        play.Do("wait 0.5");
        var bar = tree.GetComponentInChildren<Healthbar>();
        // One unit above the middle of the tree's collider, which stands 2 units up.
        Assert.Equal(3, bar.transform.position.y, 0.01);
        // The first Image under the bar is its fill, whose x scale is health over maximum (70 of
        // 100 gives 0.7), shown at full alpha.
        var fill = bar.GetComponentsInChildren<UnityEngine.UI.Image>()[0];
        Assert.Equal(1, fill.color.a, 0.01);
        Assert.Equal(0.7, fill.rectTransform.localScale.x, 0.01);

        // Heal(10) takes 70 to 80 and returns true; Heal(50) from 80 returns false, yet health
        // stands at 100, and the bar then fades out.
        Assert.True(tree.Heal(10));
        Assert.False(tree.Heal(50));
        Assert.Equal(100, tree.Health);
        play.Do("wait 0.5");
        Assert.Equal(0, fill.color.a, 0.01);

        play.Clear();
        // With gainHealthOverTime on, a hit of 20 with no second argument makes no hit sound but
        // shows the bar; within six and a half seconds health climbs back to at least 100.
        tree.gainHealthOverTime = true;
        tree.TakeDamage(20);
        Assert.DoesNotContain("♪ tree hit", play.Output);
        play.Do("wait 0.5");
        Assert.Equal(1, fill.color.a, 0.01);
        play.Do("wait 6");
        Assert.True(tree.Health >= 100);

        // A hit of 200 kills and returns true; a later hit on the dead tree returns false.
        Assert.True(tree.TakeDamage(200));
        Assert.False(tree.TakeDamage(10));
        // Setting Health below zero directly still ends in exactly one branch drop, either above
        // 0.5 or still moving, and a single +100 XP line.
        tree.Health = -5;
        play.Do("wait 0.5");
        var drop = Assert.Single(Engine.Find<Branch>(), b => b.name == "Branch(Clone)");
        Assert.True(drop.transform.position.y > 0.5f || drop.GetComponent<Rigidbody>().velocity != Vector3.zero);
        Assert.Equal(1, Count(play.Output, "+100 XP"));
    }

    [Fact]
    public void BloodDrainsALivingEntityForOneCycleAndStaysOnDeath() {
        var play = Play.Hosted();
        var rock = Play.Find<Rock>("Rock");
        // Blood attached as a child drains the rock for one cycle: 8 to 10 over three seconds,
        // four or five steps of 2, after which no Blood component remains.
        Object.Instantiate(PrefabHolder.Instance.bloodParticles, rock.transform.position, Quaternion.identity).transform.SetParent(rock.transform);
        play.Do("wait 3");
        Assert.InRange(rock.Health, 100 - 5 * 2, 100 - 4 * 2);
        Assert.Empty(Engine.Find<Blood>());

        var blood = Object.Instantiate(PrefabHolder.Instance.bloodParticles, rock.transform.position, Quaternion.identity);
        blood.transform.SetParent(rock.transform);
        play.Do("wait 0.1");
        // Killing the rock with blood attached leaves the blood alive and unparented, so it is not
        // destroyed with the body.
        rock.TakeDamage(500);
        play.Do("wait 0.1");
        Assert.False(rock);
        Assert.True(blood);
        Assert.Null(blood.transform.parent);
    }

    [Fact]
    public void RagdollFallsWithOneImpactSound() {
        var play = Play.Hosted();
        var ragdoll = Play.Find<Ragdoll>("Ragdoll");
        var torso = ragdoll.transform.Find("Torso");
        Assert.True(torso.GetComponent<Rigidbody>().isKinematic);
        // The Ragdoll button toggles. First it turns the animator off and lets the torso fall to
        // rest 0.5 up, with one impact sound at a volume of 0.25 to 0.75; pressed again, it makes
        // the torso kinematic again.
        play.Do("button Ragdoll");
        Assert.False(ragdoll.GetComponent<Animator>().enabled);
        play.Do("wait 2");
        Assert.Equal(0.5, torso.position.y, 0.05);
        Assert.Equal(1, Count(play.Output, "♪ impact"));
        Assert.InRange(ragdoll.GetComponent<AudioSource>().volume, 0.25f, 0.75f);
        play.Do("button Ragdoll");
        Assert.True(torso.GetComponent<Rigidbody>().isKinematic);
    }
}
