using UnityEngine;

/// <summary>
/// Sits on the canvas that holds the screens and shows one of them at a time. A sign-in, or a
/// login saved by an earlier launch, opens the team list.
/// </summary>
public class LoginScreens : MonoBehaviour
{
    public static LoginScreens Instance;
    public GameObject menu;
    public GameObject teams;
    public GameObject cheer;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        RequestManager.Instance.loginSuccess += toTeams;
        RequestManager.Instance.RecoverSigninData();
    }

    public void toMenu()
    {
        Show(menu);
    }

    public void toTeams()
    {
        Show(teams);
    }

    public void toCheer()
    {
        Show(cheer);
    }

    private void Show(GameObject screen)
    {
        menu.SetActive(screen == menu);
        teams.SetActive(screen == teams);
        cheer.SetActive(screen == cheer);
    }
}
