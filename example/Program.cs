// The start of the app, doing Unity's part: builds the scene, runs its frames, and takes one action
// a line from standard input, as a person does on the screen, printing what the screen then shows.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        RequestManager.Instance.baseUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
        Scene scene = new Scene();
        Scene.Frames();
        Console.WriteLine(Shown(scene));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Concat(new[] { "", "", "", "" }).ToArray();
            string rest = line.Contains(' ') ? line.Substring(line.IndexOf(' ') + 1) : "";
            switch (words[0])
            {
                case "signup":
                    scene.signUp.emailField.text = words[1];
                    scene.signUp.passField.text = words[2];
                    scene.signUp.passConfirmField.text = words[3];
                    scene.signUp.DoSignup();
                    break;
                case "signin":
                    scene.signIn.emailInput.text = words[1];
                    scene.signIn.passwordInput.text = words[2];
                    scene.signIn.PerformSignin();
                    break;
                case "testsignup": scene.signUp.TestSignup(); break;
                case "testsignin": scene.signIn.TestSignin(); break;
                case "search":
                    scene.search.text = rest;
                    scene.teams.UpdateFilter(rest);
                    break;
                case "pick":
                    TeamPrefab entry = scene.Entry(rest);
                    if (entry == null) Console.WriteLine("no team " + rest);
                    else entry.TeamClicked();
                    break;
                case "back": Input.PressKey(KeyCode.Escape); break;
                case "ok": scene.modal.window.SetActive(false); break;
                default:
                    Console.WriteLine("no action " + words[0]);
                    break;
            }
            Scene.Frames();
            Console.WriteLine(Shown(scene));
        }
    }

    /// <summary>
    /// The active screen's name, the sign-up errors shown, the modal's message while it shows, and
    /// on the team list the labels of the visible entries.
    /// </summary>
    private static string Shown(Scene scene)
    {
        GameObject screen = new[] { scene.screens.menu, scene.screens.teams, scene.screens.cheer }.First(s => s.activeSelf);
        List<string> parts = new List<string> { screen.name };
        parts.AddRange(new[] { scene.signUp.emailError, scene.signUp.passTooshort, scene.signUp.passMismatch }
            .Where(label => label.gameObject.activeInHierarchy).Select(label => label.text));
        if (scene.modal.window.activeSelf) parts.Add("message: " + scene.modal.message.text);
        if (screen == scene.screens.teams) parts.AddRange(scene.VisibleEntries().Select(entry => entry.nameText.text));
        return "== " + string.Join(" | ", parts);
    }
}
