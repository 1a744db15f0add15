/*
 * Checks the player through a hosted game: turning, walking and jumping, the switch between first
 * and third person, picking up, dropping and eating items, the pause menu, and death and respawn.
 * Each test reads the printed lines and the state of Player.Instance, through P, and of other
 * objects after a set of timed commands. The expected numbers follow from the turn and move rates
 * that the assertions pin down.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

public class PlayerTests {
    static Player P => Player.Instance;

    [Fact]
    public void MoveLookJumpHeadBobAndBodyFollowingTheHead() {
        // Looking at 6 for 0.3 seconds turns the head 9 degrees, 30 a second, while the body stays
        // at 0; 0.7 seconds more reaches 30 degrees, and a second at rest brings the body to 20 or
        // 21.
        var play = Play.Hosted("look 6 0", "wait 0.3", "look 0 0", "wait 0.5");
        Assert.Equal(9, P.head.localEulerAngles.y, 0.5);
        Assert.Equal(0, P.body.localEulerAngles.y, 0.5);
        play.Do("look 6 0", "wait 0.7", "look 0 0", "wait 1");
        Assert.Equal(30, P.head.localEulerAngles.y, 0.5);
        Assert.InRange(P.body.localEulerAngles.y, 20, 21);

        var start = P.transform.position;
        // A second of walking forward at the 30 degree heading covers 5 units: 5 × sin 30 = 2.5
        // across and 5 × cos 30 ≈ 4.33 ahead. The PlayerDirection marker lies one unit along that
        // heading, and the camera height is sampled mid-walk to catch the head bob.
        play.Do("move 0 1", "wait 0.5");
        var bob = P.firstPersonCamera.transform.localPosition.y;
        play.Do("wait 0.5", "move 0 0");
        var moved = P.transform.position - start;
        Assert.NotEqual(0, bob);
        Assert.Equal(2.5, moved.x, 0.1);
        Assert.Equal(4.33, moved.z, 0.1);
        var marker = P.transform.Find("PlayerDirection").position - P.transform.position;
        Assert.True(Vector3.Distance(new Vector3(0.5f, 0, 0.866f), marker) < 0.01f);

        // A jump rises above 1.5 within 0.3 seconds and is back on the ground at 1 a second and a
        // half later.
        play.Do("jump", "wait 0.3");
        Assert.True(P.transform.position.y > 1.5);
        play.Do("wait 1.5");
        Assert.Equal(1, P.transform.position.y, 0.05);
        Assert.True(P.touchingGrass);
    }

    [Fact]
    public void CameraModeSwapsCamerasUiAndLabels() {
        // In third person, the third-person camera becomes Camera.main, the first-person one loses
        // its tag, the player UI leaves the body for a screen overlay and the label turns to the
        // new camera; switching again undoes each of these.
        var play = Play.Hosted("changecameramode", "wait 0.1");
        var label = Play.Find<LookAtConstraint>("LookAtLabel");
        var ui = PlayerUI.Instance;
        Assert.Equal(P.thirdPersonCamera, Camera.main);
        Assert.Equal("Untagged", P.firstPersonCamera.tag);
        Assert.Null(ui.transform.parent);
        Assert.Equal(RenderMode.ScreenSpaceOverlay, ui.GetComponent<Canvas>().renderMode);
        Assert.Equal(P.thirdPersonCamera.transform, label.GetSource(0).sourceTransform);

        play.Do("changecameramode", "wait 0.1");
        Assert.Equal(P.firstPersonCamera, Camera.main);
        Assert.Equal(P.body, ui.transform.parent);
        Assert.Equal(RenderMode.WorldSpace, ui.GetComponent<Canvas>().renderMode);
        Assert.Equal(P.firstPersonCamera.transform, label.GetSource(0).sourceTransform);

        // Pausing in third person looks at the menu in first person; resuming goes back.
        play.Do("changecameramode", "wait 1", "pause", "wait 0.1");
        Assert.Equal(P.firstPersonCamera, Camera.main);
        play.Do("wait 1", "pause", "wait 0.1");
        Assert.Equal(P.thirdPersonCamera, Camera.main);

        // Started in third person and turned to first, pausing stays in first person.
        play = new Play("type IP 127.0.0.1", $"type Port {Play.FreePort()}");
        // Set on the prefab before Host, so the spawned player starts in third person.
        Unity.Netcode.NetworkManager.Singleton.PlayerPrefab.GetComponent<Player>().thirdPersonTest = true;
        play.Do("button Host", "wait 1", "changecameramode", "wait 0.5", "pause", "wait 0.1");
        Assert.True(PauseHandler.Paused);
        Assert.Equal(P.firstPersonCamera, Camera.main);
    }

    /// <summary>
    /// Alpha of the pick-up prompt under the named item's hologram.
    /// </summary>
    static float PromptAlpha(string item) => Play.Find<Item>(item).GetComponentInChildren<TextHologram>().subtitle.alpha;

    [Fact]
    public void PickUpPromptShowsWithinReachOnly() {
        // At spawn only the apple is within reach, so only its prompt shows, and picking it up
        // hides it.
        var play = Play.Hosted("wait 1");
        Assert.Equal(1, PromptAlpha("Apple"), 0.01);
        Assert.Equal(0, PromptAlpha("Gun"), 0.01);
        play.Do("pickup", "wait 1");
        Assert.Equal(0, PromptAlpha("Apple"), 0.01);
    }

    [Fact]
    public void PickUpTakesTheNearestItemIntoHandOrStorage() {
        // The nearest item at spawn is the apple, which goes into the hand on layer 7 with physics
        // off.
        var play = Play.Hosted("pickup", "wait 0.1");
        var apple = Play.Find<Apple>("Apple");
        Assert.Equal(P.Hand.transform, apple.transform.parent);
        Assert.Equal(7, apple.gameObject.layer);
        Assert.True(apple.GetComponent<Rigidbody>().isKinematic);
        Assert.Contains("♪ grab", play.Output);

        // Walking left 0.4 seconds reaches the branch, which goes to storage; walking right 1.4
        // seconds to the gun then finds no room, so the gun stays unheld.
        play.Do("move -1 0", "wait 0.4", "move 0 0", "pickup");
        Assert.Contains("[HitText(Clone)] +1 Branch", play.Output);
        Assert.Equal(InventoryStorage.Instance.transform, Play.Find<Item>("Branch").transform.parent);

        play.Do("move 1 0", "wait 1.4", "move 0 0", "pickup");
        Assert.Contains("[HitText(Clone)] Your inventory is full!", play.Output);
        Assert.Null(Play.Find<Gun>("Gun").holder);
    }

    [Fact]
    public void DropThrowsTheHeldItemForward() {
        // A dropped apple leaves the hand with physics back on and layer 0, lands forward past z
        // 331.5 and rests 0.15 up.
        var play = Play.Hosted("pickup", "wait 0.1", "drop", "wait 2");
        var apple = Play.Find<Apple>("Apple");
        Assert.Null(apple.transform.parent);
        Assert.True(apple.isDropped);
        Assert.False(apple.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(0, apple.gameObject.layer);
        Assert.True(apple.transform.position.z > 331.5f);
        Assert.Equal(0.15, apple.transform.position.y, 0.05);
        Assert.Contains("♪ throw", play.Output);
    }

    [Fact]
    public void AppleHealsTwentyAndIsEatenOnTheSecondUse() {
        var play = Play.Hosted("pickup", "wait 0.1");
        var apple = Play.Find<Apple>("Apple");
        // Down to 50, each click eats for 20. The first leaves 70, shown in state as a bar of 0.70
        // and damage of 0.30; the second, reaching 90, uses the apple up.
        P.TakeDamage(50);
        play.Do("click", "wait 0.1", "state");
        Assert.Equal(70, P.Health);
        Assert.Contains("bar 0.70 damage 0.30\n", play.Output);
        Assert.True(apple);
        play.Do("click", "wait 0.1");
        Assert.Equal(90, P.Health);
        Assert.False(apple);
        Assert.Contains("♪ eat", play.Output);
    }

    [Fact]
    public void PauseAndResumeThroughTheHeadRayMenu() {
        // After 1.2 seconds of pause, time stops, colour drains to saturation -100, the menu grows
        // to 0.01 and Resume is selected; the next commands undo every one of these.
        var play = Play.Hosted("wait 1", "pause", "wait 1.2");
        var saturation = Engine.Find<PostProcessVolume>()[0].profile.GetSetting<ColorGrading>().saturation;
        var menu = P.InteractableMenu.transform;
        Assert.True(PauseHandler.Paused);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(-100, saturation.value, 0.01);
        Assert.Equal(0.01, menu.localScale.x, 0.0001);
        Assert.Equal("Resume", EventSystem.current.currentSelectedGameObject.name);

        play.Do("click", "pause", "wait 1.2");
        Assert.False(PauseHandler.Paused);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(0, saturation.value, 0.01);
        Assert.Equal(0, menu.localScale.x);
        Assert.Null(EventSystem.current.currentSelectedGameObject);

        // A pause given 0.2 seconds into a jump has no effect.
        play.Do("jump", "wait 0.2", "pause", "wait 0.2");
        Assert.False(PauseHandler.Paused);
    }

    [Fact]
    public void DeathScreenThenRespawnLoadsTheMenuAgain() {
        // Half a second after dying, time runs at 0.1; four seconds on, it stops, with the death
        // texts showing and Respawn ready.
        var play = Play.Hosted("wait 1", "debug.die", "wait 0.5");
        Assert.Equal(0.1, Time.timeScale, 0.01);
        play.Do("wait 4");
        var ui = PlayerUI.Instance.GetComponentsInChildren<TMPro.TextMeshProUGUI>();
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(1, ui.First(t => t.name == "DeathTitle").alpha, 0.01);
        Assert.Equal(1, ui.First(t => t.name == "DeathSubtitle").alpha, 0.01);
        Assert.Equal("You had 0 XP", ui.First(t => t.name == "DeathXP").text);
        Assert.True(Play.Find<UnityEngine.UI.Button>("Respawn").IsInteractable());

        // Looking down for 1.75 seconds aims at Respawn; the click brings back the menu, removes
        // the player and restores normal time.
        play.Do("look 0 -6", "wait 1.75", "look 0 0", "click", "wait 0.5");
        Assert.Contains("Respawning!", play.Output);
        Assert.Single(Engine.Find<MainMenuCanvas>());
        Assert.False(Player.Instance);
        Assert.Equal(1, Time.timeScale);

        play.Clear();
        // This time the scene has no post-process volume: death still frees the body.
        Object.Destroy(Engine.Find<PostProcessVolume>()[0].gameObject);
        play.Do("wait 0.1", "type IP 127.0.0.1", $"type Port {Play.FreePort()}", "button Host", "wait 0.5");
        Assert.True(Player.Instance);
        Assert.Empty(Engine.Find<MainMenuCanvas>());
        play.Do("debug.die", "wait 0.1");
        // Dying after rehosting still removes every constraint from the body, and nothing throws.
        Assert.Equal(RigidbodyConstraints.None, P.GetComponent<Rigidbody>().constraints);
        Assert.DoesNotContain("Exception", play.Output);
    }
}
