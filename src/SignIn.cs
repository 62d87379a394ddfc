/*
 * Email sign-in form. PerformSignin locks the form, attaches the login handlers and sends the
 * typed credentials. When loginComplete fires, both handlers are detached and the form unlocks.
 */
using UnityEngine;
using TMPro;


public class SignIn : MonoBehaviour
{
    public TMP_InputField emailInput;
    public TMP_InputField passwordInput;
    public CanvasGroup canvasGroup;
    private SigninRequest request;

    public void TestSignin()
    {
        SigninRequest testRequest = new SigninRequest();
        testRequest.email = "tester1@mail.example";
        testRequest.password = "TEST_PASSWORD";
        RequestManager.Instance.Signin(testRequest);
    }

    public void OnEnable()
    {
        request = new SigninRequest();
    }

    public void PerformSignin()
    {
        canvasGroup.interactable = false;
        request.email = emailInput.text;
        request.password = passwordInput.text;
        // These handlers are attached for each attempt and removed in LoginComplete, which fires
        // after both success and failure, so repeated attempts don't stack handlers.
        RequestManager.Instance.loginError += LoginError;
        RequestManager.Instance.loginComplete += LoginComplete;
        RequestManager.Instance.Signin(request);
    }

    private void LoginError()
    {
        ModalWindow.Instance.ShowMessage("Проблем при најава, погрешно корисничко име или лозинка");
    }

    private void LoginComplete()
    {
        RequestManager.Instance.loginError -= LoginError;
        RequestManager.Instance.loginComplete -= LoginComplete;
        canvasGroup.interactable = true;
    }
}
