/*
 * Sign-up form that checks the email, password length and confirmation, registers the user, then
 * signs in at once with the same credentials. The form stays locked from the request until that
 * sign-in completes, or until sign-up fails.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using TMPro;

public class SignUp : MonoBehaviour
{
    public TMP_InputField emailField;
    public TMP_InputField passField;
    public TMP_InputField passConfirmField;
    public TextMeshProUGUI emailError;
    public TextMeshProUGUI passTooshort;
    public TextMeshProUGUI passMismatch;
    public CanvasGroup canvasGroup;

    private SigninRequest signupRequest;

    public static bool isValidEmail(string inputEmail)
    {
        string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
              @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
              @".)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$";
        Regex re = new Regex(strRegex);
        if (re.IsMatch(inputEmail))
            return (true);
        else
            return (false);
    }

    private void OnEnable()
    {
        signupRequest = new SigninRequest();
    }

    public void TestSignup()
    {
        SigninRequest testRequest = new SigninRequest();
        testRequest.email = "tester1@mail.example";
        testRequest.password = "TEST_PASSWORD";
        RequestManager.Instance.Signup(testRequest);
    }

    public void Start()
    {
        RequestManager.Instance.signupSuccess += SignupSuccess;
        RequestManager.Instance.signupError += SignupError;
    }

    public bool ValidateInputs()
    {
        return true;
    }
    /// <summary>
    /// Hides all three error labels, then shows only the first check that fails, in this order:
    /// valid email, password of at least 6 characters (a 5-character one fails), then a matching
    /// confirmation.
    /// </summary>
    public void DoSignup()
    {
        emailError.gameObject.SetActive(false);
        passMismatch.gameObject.SetActive(false);
        passTooshort.gameObject.SetActive(false);
        if (!isValidEmail(emailField.text))
        {
            emailError.gameObject.SetActive(true);
            return;
        }
        else if (passField.text.Length < 6)
        {
            passTooshort.gameObject.SetActive(true);
            return;
        }
        else if (!passField.text.Equals(passConfirmField.text))
        {
            passMismatch.gameObject.SetActive(true);
            return;
        }
        else
        {
            // Kept in a field because SignupSuccess reuses these credentials for the sign-in that
            // follows.
            signupRequest = new SigninRequest();
            signupRequest.email = emailField.text;
            signupRequest.password = passField.text;
            canvasGroup.interactable = false;
            RequestManager.Instance.Signup(signupRequest);
        }
    }

    private void SignupSuccess()
    {
        RequestManager.Instance.Signin(signupRequest);
        RequestManager.Instance.loginComplete += LoginComplete;
    }

    private void LoginComplete()
    {
        // Removes itself, so the next sign-up attempt attaches this handler only once.
        RequestManager.Instance.loginComplete -= LoginComplete;
        canvasGroup.interactable = true;
    }

    private void SignupError()
    {
        canvasGroup.interactable = true;
    }
}
