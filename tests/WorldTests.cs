/*
 * Starts a hosted play session, drives it with scripted "wait" and "move" commands, and checks
 * object state and lines in play.Output. The tests cover XP and notifications from breaking a rock
 * and a tree, and an NPC that wanders, fights and puts its gun back. They also cover a spawner
 * whose enemies come faster and chase, shoot and die, and a health point that heals once. P is the
 * player singleton. Assert.False on a Unity object passes once that object is destroyed, through
 * Unity's bool conversion.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests {
    static Player P => Player.Instance;

    [Fact]
    public void RockAndTreeGiveXpWithANotification() {
        var play = Play.Hosted();
        var rock = Play.Find<Rock>("Rock");
        rock.TakeDamage(100, P);
        play.Do("wait 0.6");
        Assert.False(rock);
        Assert.Equal(50, P.XP);
        Assert.Contains("[XP] 50 XP", play.Output);
        Assert.Contains("[NotificationTitle] +50 XP", play.Output);
        Assert.Contains("[NotificationSubtitle] picaste una piedra", play.Output);
        var notification = Engine.Find<Notification>().Single();
        // The title is fully shown at first, and the notification is gone within 3 more seconds.
        Assert.Equal(1, notification.title.alpha, 0.01);
        play.Do("wait 3");
        Assert.False(notification);

        var tree = Play.Find<Tree>("Tree");
        tree.TakeDamage(100, P);
        play.Do("wait 0.5");
        Assert.Equal(150, P.XP);
        Assert.Contains("[NotificationTitle] +100 XP", play.Output);
        // After 0.5 s the tree is partway through falling, tilted between 45 and 89 degrees, and
        // it is destroyed 0.6 s later.
        Assert.InRange(tree.transform.localEulerAngles.z, 45, 89);
        play.Do("wait 0.6");
        Assert.False(tree);
    }

    [Fact]
    public void NpcWandersFightsBackAndReturnsItsWeapon() {
        var play = Play.Hosted();
        var npc = Play.Find<NPC>("NPC");
        var gun = Play.Find<Gun>("NPCGun");
        var holder = gun.transform.parent;
        var start = npc.transform.position;
        play.Do("wait 1");
        Assert.NotEqual(start, npc.transform.position);
        Assert.True(Vector3.Distance(start, npc.transform.position) < 5 * 1.5f);
        // It keeps its wander target until it gets there: the distance left falls at its speed.
        var agent = npc.GetComponent<UnityEngine.AI.NavMeshAgent>();
        var left = agent.remainingDistance;
        play.Do("wait 0.1");
        // A drop of 0.35 over 0.1 s means the agent moves at about 3.5 units per second.
        Assert.Equal(left - 0.35f, agent.remainingDistance, 0.02);

        // Hurt within a gun's range, it fires at once: the first shot leaves from the gun in its hand, at the player.
        npc.transform.position = P.transform.position + new Vector3(-6, 0, 8);
        npc.TakeDamage(10, P);
        var shot = Engine.Find<Bullet>().Single();
        Assert.Equal(npc.Hand.transform, gun.transform.parent);
        Assert.True(Vector3.Distance(gun.transform.Find("tip").position, shot.transform.position) < 0.01f);
        // A dot product above 0.9 means the bullet's up axis points toward the player, within
        // about 25 degrees.
        Assert.True(Vector3.Dot(shot.transform.up, (P.transform.position - shot.transform.position).normalized) > 0.9f);

        // The player steps out of range: the NPC chases to a gun's range and keeps shooting, never at itself.
        P.transform.position += new Vector3(10, 0, 0);
        play.Do("wait 2");
        Assert.True(Vector3.Distance(npc.transform.position, P.transform.position) <= 15);
        Assert.True(gun.bot);
        Assert.True(P.Health < 100);
        Assert.Contains("♪ fire", play.Output);
        // Its health stays at 100 - 10, so none of its own shots hit it.
        Assert.Equal(90, npc.Health);

        npc.transform.position = P.transform.position + new Vector3(-5, 0, 0);
        // Killing the player ends the fight, and the gun goes back to its holder within 0.5 s.
        P.TakeDamage(1000);
        play.Do("wait 0.5");
        Assert.Equal(holder, gun.transform.parent);
        var rest = gun.transform.localPosition;
        play.Do("wait 1");
        Assert.Equal(holder, gun.transform.parent);
        Assert.Null(gun.holder);
        // The gun is set to keep still: it stays where it was put back.
        Assert.Equal(rest, gun.transform.localPosition);

        // A target that is gone, as a grenade is once it goes off, ends the fight too.
        var barrel = Play.Find<ExplosiveEntity>("Barrel");
        barrel.transform.position = npc.transform.position + new Vector3(0, 0, 5);
        npc.TakeDamage(1, barrel);
        Assert.Equal(npc.Hand.transform, gun.transform.parent);
        // Destroying the barrel makes the target vanish in the middle of the fight.
        Object.Destroy(barrel.gameObject);
        play.Do("wait 0.2");
        Assert.Equal(holder, gun.transform.parent);

        npc.TakeDamage(1000);
        Assert.True(npc.died);
        // On death the navigation agent is turned off and the body is no longer kinematic, so
        // physics moves it.
        Assert.False(npc.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled);
        Assert.False(npc.GetComponent<Rigidbody>().isKinematic);
    }

    [Fact]
    public void SpawnerSendsEnemiesFasterAndTheyChaseShootAndDie() {
        var play = Play.Hosted();
        var spawns = new List<float>();
        // 540 steps of about 1/60 s cover roughly 9 seconds of play.
        for (int frame = 0; frame < 60 * 9; frame++) {
            int before = Engine.Find<Enemy>().Count;
            play.Do("wait 0.0167");
            if (Engine.Find<Enemy>().Count > before) spawns.Add(Time.time);
        }
        Assert.Equal(3, spawns.Count);
        // The gap between spawns shrinks: the third spawn follows the second sooner than the
        // second followed the first.
        Assert.True(spawns[2] - spawns[1] < spawns[1] - spawns[0]);

        var enemy = Engine.Find<Enemy>().Last();
        var far = Vector3.Distance(enemy.transform.position, P.transform.position);
        play.Do("wait 0.5");
        Assert.True(Vector3.Distance(enemy.transform.position, P.transform.position) < far - 1);

        enemy.transform.position = P.transform.position + new Vector3(2.5f, 0, 0);
        var health = P.Health;
        play.Do("wait 1.05");
        // The enemy holds at 2.5 units instead of closing in, yet it costs the player at least 20
        // health in 1.05 s.
        Assert.Equal(2.5f, Vector3.Distance(enemy.transform.position, P.transform.position), 0.1);
        Assert.True(P.Health <= health - 20);

        enemy.TakeDamage(500, P);
        play.Do("wait 0.2");
        // A fresh player has no XP, so the 100 comes from this one kill.
        Assert.Equal(100, P.XP);
        Assert.Contains("[NotificationTitle] +100 XP", play.Output);
        Assert.Contains("♪ enemy death", play.Output);
        play.Do("wait 5");
        Assert.False(enemy);
    }

    [Fact]
    public void HealthPointHealsThePlayerOnce() {
        var play = Play.Hosted();
        var point = Play.Find<HealthPoint>("HealthPoint");
        P.TakeDamage(60);
        // The player walks diagonally for 2.9 s to reach the point, then stops.
        play.Do("move 1 -1", "wait 2.9", "move 0 0", "wait 0.1");
        // 60 damage leaves 40 health, so the heal must add between 25 and 50.
        Assert.InRange(P.Health, 40 + 25, 40 + 50);
        Assert.Matches(@"\[HitText\(Clone\)\] \+\d+ health", play.Output);
        Assert.Contains("♪ heal", play.Output);
        play.Do("wait 1");
        Assert.False(point);
    }
}
