/*
 * Exercises RequestManager and the scene through sign-in, the team pick, the standings, a clip
 * upload and its loudness, the WAV writer and cheer counting. Every request is followed by
 * Scene.Frames, since replies and the events they raise come only from HTTPManager.OnUpdate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CheerTests : SceneTest
{
    /// <summary>
    /// Subscribes before asking, since the list arrives only with the reply handled in Frames;
    /// gives null if teamsRetrieved never fires.
    /// </summary>
    private List<TeamRemote> Standings()
    {
        List<TeamRemote> standings = null;
        RequestManager.Instance.teamsRetrieved += teams => standings = teams;
        RequestManager.Instance.Teams();
        Scene.Frames();
        return standings;
    }

    private void PickedTeam(string teamId)
    {
        RequestManager.Instance.UpdateUserTeam(new UpdateTeamRequest { teamId = teamId });
        Scene.Frames();
    }

    [Fact]
    public void PickingATeamShowsTheCheerScreenAndStoresTheTeam()
    {
        SignedIn("fan@mail.mk");
        Assert.True(scene.screens.teams.activeSelf);
        scene.Entry("Eagles").TeamClicked();
        Assert.True(scene.screens.cheer.activeSelf);
        Scene.Frames();
        Assert.Equal("2", RequestManager.Instance.signinData.teamId);
        Assert.Contains("\"teamId\":\"2\"", PlayerPrefs.GetString("userData"));

        // signinData is cleared after the sign-in is sent, so the teamId read after Frames can
        // only come from the reply, which the server builds from the account's stored team.
        RequestManager.Instance.Signin(new SigninRequest { email = "fan@mail.mk", password = "secret1" });
        RequestManager.Instance.signinData = null;
        Scene.Frames();
        Assert.Equal("2", RequestManager.Instance.signinData.teamId);
    }

    [Fact]
    public void StandingsListEveryTeam()
    {
        SignedIn("fan@mail.mk");
        Assert.Equal(new[] { "Lions", "Eagles", "Wolves", "Bears", "Falcons" }, Standings().Select(t => t.name));
    }

    [Fact]
    public void UploadTestSendsTheClipAndAddsItsLoudness()
    {
        SignedIn("fan@mail.mk");
        // The server adds loudness only to the uploader's team, so a team is picked first.
        PickedTeam("3");
        int completed = 0;
        RequestManager.Instance.uploadComplete += () => completed++;
        // UploadTest sits under the cheer screen, which stays inactive until this call, so none of
        // it runs before.
        scene.screens.toCheer();
        Scene.Frames();
        Assert.Equal(1, completed);
        // The scene's tone is 0.5·sin, whose mean absolute value is 0.5·2/π ≈ 0.318; the server
        // takes the mean of |sample| / 32768 over the upload.
        Assert.Equal(0.5 * 2 / Math.PI, Standings().Single(t => t.id == "3").totalLoudness, 0.005);
    }

    [Theory]
    [InlineData(1, new[] { 1.0f, 0.5f, -1.0f }, new short[] { 32767, 16383, -32767 })]
    [InlineData(2, new[] { 1.0f, 0.5f, -1.0f, 0f }, new short[] { 32767, 16383, -32767, 0 })]
    public void SaveAudioWritesAWav(int channels, float[] samples, short[] expected)
    {
        AudioClip clip = AudioClip.Create("clip", samples.Length / channels, channels, 8000, false);
        clip.SetData(samples, 0);
        RequestManager.Instance.SaveAudio(clip);
        BinaryReader wav = new BinaryReader(File.OpenRead("test.wav"));
        // Two bytes per sample: for two channels and four samples the data is 8 bytes, the file 52
        // and the RIFF size 44. A sample of 0.5 becomes 16383, half of 32767 with the fraction
        // dropped.
        int size = samples.Length * 2;
        Assert.Equal(44 + size, wav.BaseStream.Length);
        Assert.Equal("RIFF", new string(wav.ReadChars(4)));
        Assert.Equal(36 + size, wav.ReadInt32());
        Assert.Equal("WAVEfmt ", new string(wav.ReadChars(8)));
        Assert.Equal(new[] { 16, 1, channels, 8000, 8000 * channels * 2, channels * 2, 16 },
            new[] { wav.ReadInt32(), wav.ReadInt16(), wav.ReadInt16(), wav.ReadInt32(), wav.ReadInt32(), wav.ReadInt16(), wav.ReadInt16() });
        Assert.Equal("data", new string(wav.ReadChars(4)));
        Assert.Equal(size, wav.ReadInt32());
        Assert.Equal(expected, expected.Select(_ => wav.ReadInt16()));
        wav.Dispose();
    }

    [Fact]
    public void SendCheerCountsForTheTeamOrFailsWithoutOne()
    {
        SignedIn("fan@mail.mk");
        List<string> events = new List<string>();
        RequestManager.Instance.sendCheerSuccess += () => events.Add("success");
        RequestManager.Instance.sendCheerError += () => events.Add("error");
        RequestManager.Instance.sendCheerComplete += () => events.Add("complete");
        RequestManager.Instance.SendCheer(new SendCheerRequest());
        Scene.Frames();
        // Without a team the server refuses the cheer, which raises error and then complete.
        Assert.Equal(new[] { "error", "complete" }, events);

        PickedTeam("4");
        events.Clear();
        RequestManager.Instance.SendCheer(new SendCheerRequest());
        Scene.Frames();
        Assert.Equal(new[] { "success", "complete" }, events);
        Assert.Equal(new[] { 0, 0, 0, 1, 0 }, Standings().Select(t => t.numCheers));
    }
}
