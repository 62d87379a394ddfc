using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test is a new launch: the server replacement on a free loopback port, a new RequestManager
/// pointed at it, no saved login, and the scene as the host builds it.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly WebApplication server = CheerServer.Start("http://127.0.0.1:0");
    protected Scene scene;

    protected SceneTest()
    {
        PlayerPrefs.SetString("userData", "");
        Launch();
    }

    protected void Launch()
    {
        typeof(RequestManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        RequestManager.Instance.baseUrl = server.Urls.First() + "/";
        scene = new Scene();
    }

    protected void CreateAccount(string email, string password = "secret1")
    {
        new HttpClient().PostAsync(RequestManager.Instance.baseUrl + "auth/signup", JsonContent.Create(new { email, password })).Result.EnsureSuccessStatusCode();
    }

    /// <summary>Makes the account on the server, then signs in through RequestManager.</summary>
    protected void SignedIn(string email, string password = "secret1")
    {
        CreateAccount(email, password);
        Scene.Frames();
        RequestManager.Instance.Signin(new SigninRequest { email = email, password = password });
        Scene.Frames();
    }

    public void Dispose()
    {
        scene.canvas.SetActive(false);
        server.DisposeAsync().AsTask().Wait();
    }
}
