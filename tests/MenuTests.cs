/*
 * Checks the start-up menu without hosting. The state dumps taken after two and three seconds must
 * show the menu's fields, buttons, texts and canvas scales, a free cursor and two camera entries
 * that differ. The Quit button must end the run before another frame goes by.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class MenuTests {
    [Fact]
    public void LaunchLoadsTheGameSceneWithItsMenu() {
        var play = new Play("wait 2", "state", "wait 1", "state");
        var o = play.Output;
        Assert.Contains("scene 1", o);
        Assert.Contains("field IP \"\"", o);
        Assert.Contains("button Host", o);
        Assert.Contains("[Version] Version 1.0", o);
        Assert.Contains("[FPS] 60", o);
        Assert.Contains("chat line height 50", o);
        Assert.Contains("canvas HUD scale 0.00185", o);
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        var cameras = Regex.Matches(o, @"camera (\(.*\))").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(2, cameras.Count);
        Assert.NotEqual(cameras[0], cameras[1]);
    }

    [Fact]
    public void QuitButtonEndsTheProgram() {
        var play = new Play("button Quit");
        var frame = Time.frameCount;
        play.Do("wait 1");
        Assert.False(play.Game.Running);
        Assert.Equal(frame, Time.frameCount);
    }
}
