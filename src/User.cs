/*
 * Stores an email and a password privately, each set through its own setter.
 */
using UnityEngine;

public class User : MonoBehaviour
{
    private string password;
    private string email;

    public void setPassword(string password)
    {
        this.password = password;
    }

    public void setEmail(string email)
    {
        this.email = email;
    }
}
