// Does Unity's part for the app's scene: builds the objects that it holds, wires their fields as
// the scene does, and then wakes them, as loading the scene does.
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using TMPro;
using UnityEngine;

/// <summary>
/// Builds with the canvas inactive and wakes it in one pass at the end, so Awake on the screens and
/// forms runs only after their fields are set. The team template, the modal and GetTeamsTest lie
/// outside the canvas and wake as each component is added.
/// </summary>
public class Scene
{
    public readonly GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
    public readonly LoginScreens screens;
    public readonly SignIn signIn;
    public readonly SignUp signUp;
    public readonly TMP_InputField search;
    public readonly Teams teams;
    public readonly WhitePartFollowCurve whitePart;
    public readonly ModalWindow modal;

    public Scene()
    {
        // AddComponent on an object active in the hierarchy calls Awake at once, before the lines
        // below could set its fields.
        canvas.SetActive(false);
        screens = canvas.AddComponent<LoginScreens>();
        screens.menu = Child(canvas, "menu");
        screens.teams = Child(canvas, "teams");
        screens.cheer = Child(canvas, "cheer");
        // Left inactive, these screens are skipped when the canvas wakes, so the search field, the
        // list and the cheer-screen behaviours wake only when LoginScreens first shows their
        // screen.
        screens.teams.SetActive(false);
        screens.cheer.SetActive(false);

        signIn = Child(screens.menu, "SignIn").AddComponent<SignIn>();
        signIn.emailInput = Add<TMP_InputField>(signIn.gameObject, "Email");
        signIn.passwordInput = Add<TMP_InputField>(signIn.gameObject, "Password");
        signIn.canvasGroup = signIn.gameObject.AddComponent<CanvasGroup>();

        signUp = Child(screens.menu, "SignUp").AddComponent<SignUp>();
        signUp.emailField = Add<TMP_InputField>(signUp.gameObject, "Email");
        signUp.passField = Add<TMP_InputField>(signUp.gameObject, "Password");
        signUp.passConfirmField = Add<TMP_InputField>(signUp.gameObject, "Confirm");
        signUp.emailError = Label(signUp.gameObject, "emailError", "not a valid email");
        signUp.passTooshort = Label(signUp.gameObject, "passTooshort", "at least 6 characters");
        signUp.passMismatch = Label(signUp.gameObject, "passMismatch", "passwords differ");
        signUp.canvasGroup = signUp.gameObject.AddComponent<CanvasGroup>();

        search = Add<TMP_InputField>(screens.teams, "Search");
        teams = Child(screens.teams, "List").AddComponent<Teams>();
        // The template stays at the root, outside the list, so Entries never counts it;
        // Object.Instantiate gives each copy a nameText pointing at the copy's own label.
        teams.teamPrefab = new GameObject("Team", typeof(RectTransform));
        teams.teamPrefab.AddComponent<TeamPrefab>().nameText = Add<TextMeshProUGUI>(teams.teamPrefab, "Label");

        // One second of mono sound at 8000 Hz: sample i is 0.5·sin(2π·440·i/8000), a 440 Hz sine
        // at half scale whose mean absolute value is 0.5·2/π ≈ 0.318.
        AudioClip tone = AudioClip.Create("Tone", 8000, 1, 8000, false);
        tone.SetData(Enumerable.Range(0, 8000).Select(i => 0.5f * MathF.Sin(2 * MathF.PI * 440 * i / 8000)).ToArray(), 0);
        Child(screens.cheer, "Upload").AddComponent<UploadTest>().audioClip = tone;
        whitePart = Child(screens.cheer, "WhitePart").AddComponent<WhitePartFollowCurve>();
        whitePart.curveTransform = (RectTransform)Child(screens.cheer, "Curve").transform;
        whitePart.curveTransform.sizeDelta = new Vector2(0, 200);
        whitePart.curveTransform.localScale = new Vector3(1, 1.5f, 1);

        modal = new GameObject("Modal", typeof(RectTransform)).AddComponent<ModalWindow>();
        modal.window = Child(modal.gameObject, "Window");
        modal.message = Add<TextMeshProUGUI>(modal.window, "Message");
        modal.window.SetActive(false);
        new GameObject("GetTeams").AddComponent<GetTeamsTest>();
        canvas.SetActive(true);
    }

    /// <summary>
    /// Frames as the host runs them, replies first, until every reply and whatever a reply or a
    /// Start sends has been handled.
    /// </summary>
    public static void Frames()
    {
        // Each round runs the callbacks of requests already sent, then one frame. A request sent
        // in a frame is answered at the start of the next round, and one sent from a callback is
        // answered in the same OnUpdate. One sent in the fourth frame waits for the next call.
        for (int i = 0; i < 4; i++)
        {
            HTTPManager.OnUpdate();
            MonoBehaviour.RunFrame();
        }
    }

    private IEnumerable<TeamPrefab> Entries()
    {
        return Enumerable.Range(0, teams.transform.childCount).Select(i => teams.transform.GetChild(i).GetComponent<TeamPrefab>());
    }

    /// <summary>The entries of the team list that show.</summary>
    public TeamPrefab[] VisibleEntries()
    {
        // Uses each entry's own flag, so the result does not depend on whether the team screen is
        // showing.
        return Entries().Where(entry => entry.gameObject.activeSelf).ToArray();
    }

    /// <summary>The entry of the team list that holds the team of that name.</summary>
    public TeamPrefab Entry(string name)
    {
        // Matches the entry object's name, which Component.name reads from its GameObject, not the
        // label text; gives null when none matches.
        return Entries().FirstOrDefault(entry => entry.name == name);
    }

    public static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform);
        return child;
    }

    private static T Add<T>(GameObject parent, string name) where T : Component, new()
    {
        return Child(parent, name).AddComponent<T>();
    }

    /// <summary>A sign-up error label, hidden until its check fails.</summary>
    private static TextMeshProUGUI Label(GameObject parent, string name, string text)
    {
        TextMeshProUGUI label = Add<TextMeshProUGUI>(parent, name);
        label.text = text;
        label.gameObject.SetActive(false);
        return label;
    }
}
