/*
 * Drives the launched scene through its screens: the team list's entries, filtering and Escape
 * back to the menu, the order of teams logged during the first frames, and the white part's place
 * on the cheer screen.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScreenTests : SceneTest
{
    private string[] VisibleEntries()
    {
        return scene.VisibleEntries().Select(entry => entry.nameText.text).ToArray();
    }

    [Fact]
    public void TeamListShowsEachTeamFiltersAndGoesBack()
    {
        Scene.Frames();
        scene.screens.toTeams();
        Scene.Frames();
        Assert.Equal(new[] { "Lions(1)", "Eagles(2)", "Wolves(3)", "Bears(4)", "Falcons(5)" }, VisibleEntries());

        // The filter is expected to match case-insensitively inside names, so "aGL" keeps only
        // Eagles, and an empty filter brings back all five.
        scene.teams.UpdateFilter("aGL");
        Assert.Equal(new[] { "Eagles(2)" }, VisibleEntries());
        scene.teams.UpdateFilter("");
        Assert.Equal(5, VisibleEntries().Length);

        Input.PressKey(KeyCode.Escape);
        Scene.Frames();
        Assert.True(scene.screens.menu.activeSelf);
        Assert.False(scene.screens.teams.activeSelf);
    }

    [Fact]
    public void GetTeamsTestLogsEachTeamInOrder()
    {
        StringWriter output = new StringWriter();
        TextWriter standard = Console.Out;
        // Console output is captured only while the first frames run and is restored in finally,
        // so a failing frame cannot leave it redirected.
        Console.SetOut(output);
        try
        {
            Scene.Frames();
        }
        finally
        {
            Console.SetOut(standard);
        }
        string log = output.ToString();
        int[] at = new[] { "Lions\",\"id\":\"1", "Eagles\",\"id\":\"2", "Wolves\",\"id\":\"3", "Bears\",\"id\":\"4", "Falcons\",\"id\":\"5" }
            .Select(team => log.IndexOf("{\"name\":\"" + team + "\"}")).ToArray();
        // IndexOf gives -1 for a missing team, and an array equal to its sorted self means the
        // teams were logged in the listed order.
        Assert.DoesNotContain(-1, at);
        Assert.Equal(at.OrderBy(i => i), at);
    }

    [Fact]
    public void WhitePartFollowsTheCurve()
    {
        scene.screens.toCheer();
        Scene.Frames();
        Vector2 position = ((RectTransform)scene.whitePart.transform).anchoredPosition;
        Assert.Equal(0f, position.x);
        Assert.Equal(-150f, position.y);
    }
}
