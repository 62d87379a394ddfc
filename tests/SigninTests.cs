/*
 * Exercises sign-up, sign-in, Facebook sign-in and saved-login restore by typing into the scene's
 * forms or calling RequestManager directly, then running frames so the server's replies are
 * handled before asserting.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class SigninTests : SceneTest
{
    /// <summary>
    /// Running frames after DoSignup lets the request finish and its callbacks update the form
    /// before the caller asserts.
    /// </summary>
    private void TypeSignup(string email, string password, string confirm)
    {
        scene.signUp.emailField.text = email;
        scene.signUp.passField.text = password;
        scene.signUp.passConfirmField.text = confirm;
        scene.signUp.DoSignup();
        Scene.Frames();
    }

    private void TypeSignin(string email, string password)
    {
        scene.signIn.emailInput.text = email;
        scene.signIn.passwordInput.text = password;
        scene.signIn.PerformSignin();
        Scene.Frames();
    }

    [Fact]
    public void SignUpMakesTheAccountAndSignsIn()
    {
        Scene.Frames();
        TypeSignup("fan@mail.mk", "secret1", "secret1");
        Assert.NotNull(RequestManager.Instance.signinData.token);
        Assert.True(scene.signUp.canvasGroup.interactable);
        Assert.True(scene.screens.teams.activeSelf);

        scene.screens.toMenu();
        // A second address, entered after returning to the menu, must also pass the email check
        // and reach the team list.
        TypeSignup("fan@mail.example", "secret1", "secret1");
        Assert.False(scene.signUp.emailError.gameObject.activeSelf);
        Assert.True(scene.screens.teams.activeSelf);
    }

    [Fact]
    public void SignUpShowsTheFirstFailingCheckAloneAndUnlocksOnServerError()
    {
        Scene.Frames();
        int replies = 0;
        // Counts signupComplete; it stays zero through the three bad forms because the client-side
        // checks stop them before any request is sent.
        RequestManager.Instance.signupComplete += () => replies++;
        foreach ((string email, string password, string confirm, TMPro.TextMeshProUGUI shown) in new[]
        {
            ("fan@mail", "secret1", "secret1", scene.signUp.emailError),
            ("fan@mail.mk", "short", "short", scene.signUp.passTooshort),
            ("fan@mail.mk", "secret1", "secret2", scene.signUp.passMismatch),
        })
        {
            TypeSignup(email, password, confirm);
            // Exactly one error label may be active, the one for the first failed check.
            Assert.Equal(new[] { shown }, new[] { scene.signUp.emailError, scene.signUp.passTooshort, scene.signUp.passMismatch }
                .Where(label => label.gameObject.activeSelf));
        }
        Assert.Equal(0, replies);

        // The address now exists, so the server rejects the next sign-up; the reply still fires
        // signupComplete once, unlocks the form and leaves the menu showing.
        SignedIn("taken@mail.mk");
        scene.screens.toMenu();
        TypeSignup("taken@mail.mk", "secret1", "secret1");
        Assert.Equal(1, replies);
        Assert.True(scene.signUp.canvasGroup.interactable);
        Assert.True(scene.screens.menu.activeSelf);
    }

    [Fact]
    public void SignInSavesTheLoginOrShowsTheMessage()
    {
        CreateAccount("fan@mail.mk");
        Scene.Frames();
        TypeSignin("fan@mail.mk", "wrong1");
        Assert.True(scene.modal.window.activeSelf);
        Assert.Equal("Проблем при најава, погрешно корисничко име или лозинка", scene.modal.message.text);
        Assert.True(scene.signIn.canvasGroup.interactable);
        // A failed sign-in shows the modal and leaves the saved login empty, as the base
        // constructor set it.
        Assert.Equal("", PlayerPrefs.GetString("userData"));

        TypeSignin("fan@mail.mk", "secret1");
        Assert.Contains(RequestManager.Instance.signinData.token, PlayerPrefs.GetString("userData"));
        Assert.True(scene.screens.teams.activeSelf);
    }

    [Fact]
    public void FacebookSignInGivesAToken()
    {
        RequestManager.Instance.FbSignin("facebook-token");
        Scene.Frames();
        Assert.NotNull(RequestManager.Instance.signinData.token);
    }

    [Fact]
    public void SavedLoginOpensTheTeamListAtLaunch()
    {
        Scene.Frames();
        Assert.True(scene.screens.menu.activeSelf);
        SignedIn("fan@mail.mk");
        string token = RequestManager.Instance.signinData.token;
        // Launch discards the RequestManager singleton but PlayerPrefs keeps userData, so the new
        // instance must restore the same token and open the team list.
        Launch();
        Scene.Frames();
        Assert.Equal(token, RequestManager.Instance.signinData.token);
        Assert.True(scene.screens.teams.activeSelf);
    }

    [Fact]
    public void NoServerGivesLoginErrorThenComplete()
    {
        // Binding port 0 and then stopping the listener yields a loopback port with no listener,
        // so the sign-in request cannot connect.
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        RequestManager.Instance.baseUrl = "http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port + "/";
        closed.Stop();
        List<string> events = new List<string>();
        RequestManager.Instance.loginError += () => events.Add("error");
        RequestManager.Instance.loginComplete += () => events.Add("complete");
        RequestManager.Instance.Signin(new SigninRequest { email = "fan@mail.mk", password = "secret1" });
        Scene.Frames();
        // loginError must fire before loginComplete.
        Assert.Equal(new[] { "error", "complete" }, events);
    }
}
