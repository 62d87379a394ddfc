using System;

[Serializable]
public class SigninRequest
{
    public string email;
    public string password;
}

/// <summary>
/// What a sign-in answers and SaveSigninData stores; token goes as x-access-token.
/// </summary>
[Serializable]
public class SigninResponse
{
    public string token;
    public string teamId;
}

[Serializable]
public class SignupResponse
{
}

[Serializable]
public class UpdateTeamRequest
{
    public string teamId;
}

[Serializable]
public class UploadResponse
{
}

[Serializable]
public class SendCheerRequest
{
}
