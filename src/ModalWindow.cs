using UnityEngine;
using TMPro;

/// <summary>
/// Sits on an object that stays active; its window shows a message.
/// </summary>
public class ModalWindow : MonoBehaviour
{
    public static ModalWindow Instance;
    public GameObject window;
    public TextMeshProUGUI message;

    void Awake()
    {
        Instance = this;
    }

    public void ShowMessage(string text)
    {
        message.text = text;
        window.SetActive(true);
    }
}
