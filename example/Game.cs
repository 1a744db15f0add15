using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part: loads the build's first scene, then runs console commands, stepping frames.
/// </summary>
public class Game {
    public Game() {
        Engine.Reset(typeof(Player).Assembly);
        Scenes.Controls = InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayerControls.inputactions")));
        Scenes.Register();
        SceneManager.LoadScene(0);
        // The first frame loads Boot, whose start loads Game at the end of the second; the third starts it.
        Frames(3);
    }

    public bool Running => !Application.isQuitting;

    public void Frames(int count) {
        for (int i = 0; i < count && Running; i++) Engine.Step();
    }

    public void Wait(float seconds) => Frames((int)Math.Round(seconds / Engine.FrameTime));

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>Runs one console line.</summary>
    public void Run(string line) {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        switch (words[0]) {
            case "wait": Wait(F(words[1])); break;
            case "state": State(); break;
            case "move": Scenes.Controls["move"].SetValue(new Vector2(F(words[1]), F(words[2]))); break;
            case "look": Scenes.Controls["look"].SetValue(new Vector2(F(words[1]), F(words[2]))); break;
            case "hold": Scenes.Controls[words[1]].Press(); Frames(1); break;
            case "release": Scenes.Controls[words[1]].Release(); Frames(1); break;
            case "type":
                var field = Engine.Find<TMP_InputField>().FirstOrDefault(f => f.name == words[1]);
                if (field) field.text = words.Length > 2 ? words[2] : "";
                else Engine.Print("No field " + words[1]);
                break;
            case "button":
                var button = Engine.Find<Button>().FirstOrDefault(b => b.name == words[1]);
                if (!button) Engine.Print("No button " + words[1]);
                else if (button.IsInteractable()) {
                    try { button.onClick.Invoke(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                Frames(1);
                break;
            default:
                try {
                    var action = Scenes.Controls[words[0]];
                    action.Press();
                    Frames(1);
                    action.Release();
                }
                catch (System.Collections.Generic.KeyNotFoundException) { Engine.Print("Unknown command: " + line); }
                break;
        }
    }

    public void State() {
        Engine.Print($"scene {SceneManager.GetActiveScene().buildIndex}");
        foreach (var f in Engine.Find<TMP_InputField>()) Engine.Print($"field {f.name} \"{f.text}\"");
        foreach (var b in Engine.Find<Button>()) Engine.Print($"button {b.name}{(b.IsInteractable() ? "" : " (disabled)")}");
        foreach (var c in Engine.Find<ChatTextMessage>()) Engine.Print($"chat line height {c.GetComponent<RectTransform>().sizeDelta.y}");
        foreach (var c in Engine.Find<CanvasScaleFix>()) Engine.Print($"canvas {c.name} scale {c.transform.localScale.x:0.#####}");
        var camera = Camera.main;
        Engine.Print("camera " + (camera ? camera.transform.position.ToString() : "none"));
        var player = Player.Instance;
        if (player) {
            var held = player.Hand.transform.childCount > 0 ? player.Hand.transform.GetChild(0).name : "nothing";
            var bar = Engine.Find<Slider>().First(s => s.name == "HealthBar").value;
            var damage = Engine.Find<Image>().First(i => i.name == "DamageIndicator").color.a;
            Engine.Print($"player {player.transform.position} health {player.Health:0.#} xp {player.XP} held {held} paused {PauseHandler.Paused} timescale {Time.timeScale:0.##} bar {bar:0.00} damage {damage:0.00}");
        }
        foreach (var e in Engine.Find<Entity>().Where(e => e != player)) Engine.Print($"entity {e.name} {e.transform.position} health {e.Health:0.#}");
    }

    public static void Main() {
        var game = new Game();
        string line;
        while (game.Running && (line = Console.ReadLine()) != null) game.Run(line);
    }
}
