/*
 * Client for the game's HTTP backend, shared through a lazily created singleton. Each public call
 * builds a request with a JSON or form body and a timeout, and the matching Finished/Done method
 * handles the reply by raising the error or success delegate, then the complete delegate. The
 * session sits in signinData and is persisted to PlayerPrefs. Authenticated calls read its token,
 * so sign-in or RecoverSigninData must succeed first. Recorded clips are turned into 16-bit PCM
 * WAV bytes by the header and body helpers before they are uploaded or saved.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Events;
using BestHTTP;
using System.Text;

public class RequestManager
{
    static RequestManager _instance;
    public string baseUrl = "https://cheer-server.example/";
    /// <summary>
    /// These are multicast delegates: screens attach handlers with += and detach them with -=. For
    /// login, signup, upload, team update and cheer, the error or success delegate fires before the
    /// complete one.
    /// </summary>
    public UnityAction<List<TeamRemote>> teamsRetrieved;
    public UnityAction loginSuccess;
    public UnityAction loginError;
    public UnityAction loginComplete;
    public UnityAction signupSuccess;
    public UnityAction signupError;
    public UnityAction signupComplete;
    public UnityAction<UploadResponse> uploadSuccess;
    public UnityAction uploadError;
    public UnityAction uploadComplete;
    public UnityAction updateTeamSuccess;
    public UnityAction updateTeamError;
    public UnityAction updateTeamComplete;
    public UnityAction sendCheerSuccess;
    public UnityAction sendCheerError;
    public UnityAction sendCheerComplete;
    /// <summary>
    /// Filled by a successful sign-in or by RecoverSigninData. Its token is sent as x-access-token,
    /// and UpdateUserTeamFinished changes its teamId.
    /// </summary>
    public SigninResponse signinData;
    public static RequestManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new RequestManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Restores the session stored by SaveSigninData. PlayerPrefs.GetString returns an empty string
    /// when the key is missing, so the length check skips that case. Only loginSuccess is raised
    /// here, not loginComplete, so only handlers attached before this call see the restored login.
    /// </summary>
    public void RecoverSigninData()
    {
        var data = PlayerPrefs.GetString("userData");
        if(data != null && data.Length > 0)
        {
            signinData = JsonConvert.DeserializeObject<SigninResponse>(data);
            loginSuccess();
        }
    }

    /// <summary>
    /// Overwrites the stored JSON with the whole current session. It runs after sign-in and after a
    /// team change, so a later restore gets both the token and the teamId.
    /// </summary>
    public void SaveSigninData()
    {
        PlayerPrefs.SetString("userData", JsonConvert.SerializeObject(signinData));
    }

    /// <summary>
    /// Posts the credentials to auth/signup as a UTF-8 JSON body with a 7 second timeout, and
    /// SignupFinished handles the reply.
    /// </summary>
    public void Signup(SigninRequest requestData)
    {
        string json = JsonConvert.SerializeObject(requestData);
        HTTPRequest req = new HTTPRequest(new Uri(baseUrl + "auth/signup"), HTTPMethods.Post, SignupFinished);
        req.Timeout = TimeSpan.FromSeconds(7);
        req.RawData = Encoding.UTF8.GetBytes(json);
        req.AddHeader("Content-Type", "application/json");
        req.Send();
    }

    public void SignupFinished(HTTPRequest originalRequest, HTTPResponse response)
    {
        // A null response means no HTTP reply arrived, for example after a timeout or connection
        // failure. That case and any status of 400 or above both take the error branch.
        if (response == null || response.StatusCode >= 400)
        {
            if (response != null)
            {
                Debug.Log(response.DataAsText);
            }
            if (signupError != null)
            {
                signupError();
            }
        }
        else
        {
            JsonSerializerSettings jsonsettings = new JsonSerializerSettings();
            jsonsettings.Error += Error;
            SignupResponse signupResponse = JsonConvert.DeserializeObject<SignupResponse>(response.DataAsText, jsonsettings);
            if (signupSuccess != null)
            {
                signupSuccess();
            }
        }
        if (signupComplete != null)
        {
            signupComplete();
        }
    }

    public void Signin(SigninRequest requestData)
    {
        string json = JsonConvert.SerializeObject(requestData);
        HTTPRequest req = new HTTPRequest(new Uri(baseUrl + "auth/signin"), HTTPMethods.Post, SigninFinished);
        req.Timeout = TimeSpan.FromSeconds(7);
        req.RawData = Encoding.UTF8.GetBytes(json);
        req.AddHeader("Content-Type", "application/json");
        req.Send();
    }

    /// <summary>
    /// Sends the external access token in the query string of a GET request. The reply goes through
    /// the same SigninFinished path as email sign-in.
    /// </summary>
    public void FbSignin(string accessToken)
    {
        HTTPRequest req = new HTTPRequest(new Uri(baseUrl + "auth/facebook/token?access_token=" + accessToken), HTTPMethods.Get, SigninFinished);
        req.Timeout = TimeSpan.FromSeconds(7);
        req.Send();
    }

    public void SigninFinished(HTTPRequest originalRequest, HTTPResponse response)
    {
        Debug.Log(response);
        if (response == null || response.StatusCode >= 400)
        {
            if(response != null)
            {
                Debug.Log(response.DataAsText);
            }
            
            if (loginError != null)
            {
                loginError();
            }
        }
        else
        {
            JsonSerializerSettings jsonsettings = new JsonSerializerSettings();
            jsonsettings.Error += Error;
            // Replaces the whole session with the server's reply and persists it before any
            // listener runs, so loginSuccess handlers can already use the token.
            signinData = JsonConvert.DeserializeObject<SigninResponse>(response.DataAsText, jsonsettings);
            SaveSigninData();
            if(loginSuccess != null)
            {
                loginSuccess();
            }
        }
        if(loginComplete != null)
        {
            loginComplete();
        }
    }

    /// <summary>
    /// Fetches the team list using the session token, so signinData must be set. No HTTP method is
    /// passed, so the library's default is used.
    /// </summary>
    public void Teams()
    {
        HTTPRequest req = new HTTPRequest(new Uri(baseUrl + "team"), TeamsFinished);
        req.Timeout = TimeSpan.FromSeconds(7);
        req.AddHeader("Content-Type", "application/json");
        req.AddHeader("x-access-token", signinData.token);
        req.Send();
    }

    /// <summary>
    /// A null response or an error status is ignored here. teamsRetrieved is raised only with the
    /// list parsed from a reply whose status is below 400.
    /// </summary>
    public void TeamsFinished(HTTPRequest originalRequest, HTTPResponse response)
    {
        if (response == null)
        {
            return;
        }

        if(response.StatusCode < 400)
        {
            Debug.Log(response.DataAsText);
            JsonSerializerSettings jsonsettings = new JsonSerializerSettings();
            jsonsettings.Error += Error;
            var result = JsonConvert.DeserializeObject<List<TeamRemote>>(response.DataAsText, jsonsettings);
            teamsRetrieved(result);
        }
    }

    /// <summary>
    /// Sends a PUT to users/me with the chosen team in the JSON body. The outcome reaches callers
    /// only through the updateTeam delegates.
    /// </summary>
    public void UpdateUserTeam(UpdateTeamRequest updateTeamRequest)
    {
        string json = JsonConvert.SerializeObject(updateTeamRequest);
        HTTPRequest req = new HTTPRequest(new Uri(baseUrl + "users/me"), HTTPMethods.Put, UpdateUserTeamFinished);
        req.Timeout = TimeSpan.FromSeconds(7);
        req.RawData = Encoding.UTF8.GetBytes(json);
        req.AddHeader("Content-Type", "application/json");
        req.AddHeader("x-access-token", signinData.token);
        req.Send();
    }

    public void UpdateUserTeamFinished(HTTPRequest originalRequest, HTTPResponse response)
    {
        if (response == null || response.StatusCode >= 400)
        {
            if (updateTeamError != null)
            {
                updateTeamError();
            }
        }
        else
        {
            JsonSerializerSettings jsonsettings = new JsonSerializerSettings();
            jsonsettings.Error += Error;
            // Only teamId is copied from the reply into the existing session, so the token and the
            // other stored fields stay as they were.
            SigninResponse data = JsonConvert.DeserializeObject<SigninResponse>(response.DataAsText);
            signinData.teamId = data.teamId;
            SaveSigninData();
            if (updateTeamSuccess != null)
            {
                updateTeamSuccess();
            }
        }
        if(updateTeamComplete != null)
        {
            updateTeamComplete();
        }
    }

    /// <summary>
    /// Writes the clip as test.wav relative to the process working directory, replacing any earlier
    /// file of that name.
    /// </summary>
    public void SaveAudio(AudioClip audioClip)
    {
        List<byte> wavHeader = new List<byte>(GetAudioHeader(audioClip));
        List<byte> wavBody = GetAudioBody(audioClip);
        wavHeader.AddRange(wavBody);
        System.IO.File.WriteAllBytes("test.wav", wavHeader.ToArray());
    }

    /// <summary>
    /// Builds the same header-plus-samples WAV bytes as SaveAudio and sends them as a binary form
    /// field named file, with a timestamped .wav file name. It allows 20 seconds, compared with 7
    /// for the JSON calls.
    /// </summary>
    public void UploadAudio(AudioClip audioClip)
    {
        HTTPRequest req = new HTTPRequest(new Uri(baseUrl + "upload"), HTTPMethods.Post, UploadAudioDone);
        req.Timeout = TimeSpan.FromSeconds(20);
        List<byte> wavHeader = new List<byte>(GetAudioHeader(audioClip));
        wavHeader.AddRange(GetAudioBody(audioClip));
        req.AddBinaryData("file", wavHeader.ToArray(), DateTime.Now.ToString("yyyy-dd-M--HH-mm-ss") + ".wav");
        req.AddHeader("Content-Type", "application/json");
        req.AddHeader("x-access-token", signinData.token);
        req.Send();
    }

    public void UploadAudioDone(HTTPRequest originalRequest, HTTPResponse response)
    {
        if (response == null || response.StatusCode >= 400)
        {
            if (uploadError != null)
            {
                uploadError();
            }
        }
        else
        {
            UploadResponse upload = JsonConvert.DeserializeObject<UploadResponse>(response.DataAsText);
            if (uploadSuccess != null)
            {
                uploadSuccess(upload);
            }
        }
        if(uploadComplete != null)
        {
            uploadComplete();
        }
    }

    /// <summary>
    /// Posts the cheer as JSON with the session token. SendCheerDone reports only success or
    /// failure and does not parse the reply body.
    /// </summary>
    public void SendCheer(SendCheerRequest sendCheerRequest)
    {
        string json = JsonConvert.SerializeObject(sendCheerRequest);
        HTTPRequest req = new HTTPRequest(new Uri(baseUrl + "cheer"), HTTPMethods.Post, SendCheerDone);
        req.Timeout = TimeSpan.FromSeconds(7);
        req.RawData = Encoding.UTF8.GetBytes(json);
        req.AddHeader("Content-Type", "application/json");
        req.AddHeader("x-access-token", signinData.token);
        req.Send();
    }

    public void SendCheerDone(HTTPRequest originalRequest, HTTPResponse response)
    {
        if (response == null || response.StatusCode >= 400)
        {
            if(sendCheerError != null)
            {
                sendCheerError();
            }
        }
        else
        {
            if (sendCheerSuccess != null)
            {
                sendCheerSuccess();
            }
        }
        if(sendCheerComplete != null)
        {
            sendCheerComplete();
        }
    }

    /// <summary>
    /// Builds the 44-byte header of a 16-bit PCM WAV file from the clip's rate, channel count and
    /// per-channel sample count. Example: one second of 44100 Hz stereo gives a data size of
    /// 44100*2*2 = 176400, a RIFF size of 36 + 176400 = 176436, a byte rate of 176400 and a block
    /// align of 4.
    /// </summary>
    private static List<byte> GetAudioHeader(AudioClip clip)
    {
        List<byte> byteArrayList = new List<byte>();
        int hz = clip.frequency;
        int channels = clip.channels;
        int samples = clip.samples;

        // RIFF header

        // Chunk ID
        byte[] RIFFId = Encoding.UTF8.GetBytes("RIFF");
        byteArrayList.AddRange(RIFFId);

        // Chunk Size
        byte[] ChunkSize = BitConverter.GetBytes(36 + samples * channels * 2);
        byteArrayList.AddRange(ChunkSize);

        // Format
        byte[] WaveId = Encoding.UTF8.GetBytes("WAVE");
        byteArrayList.AddRange(WaveId);


        // fmt chunk

        // Chunk ID
        byte[] ChunkId = Encoding.UTF8.GetBytes("fmt ");
        byteArrayList.AddRange(ChunkId);

        // Chunk Size
        byte[] FmtChunkSize = BitConverter.GetBytes(16);
        byteArrayList.AddRange(FmtChunkSize);

        // Audio Format
        ushort audioFormat = 1;
        byte[] AudioFormatBytes = BitConverter.GetBytes(audioFormat);
        byteArrayList.AddRange(AudioFormatBytes);

        // Num Channels
        byte[] NumChannelsBytes = BitConverter.GetBytes((short)channels);
        byteArrayList.AddRange(NumChannelsBytes);

        // Sample Rate
        byte[] SampleRateBytes = BitConverter.GetBytes(hz);
        byteArrayList.AddRange(SampleRateBytes);

        // Byte Rate
        byte[] ByteRateBytes = BitConverter.GetBytes(hz * channels * 2);
        byteArrayList.AddRange(ByteRateBytes);

        // Block Align
        ushort BlockAlign = (ushort)(channels * 2);
        byteArrayList.AddRange(BitConverter.GetBytes(BlockAlign));

        // bits per sample
        ushort BitsPerSample = 16;
        byte[] BitsPerSampleBytes = BitConverter.GetBytes(BitsPerSample);
        byteArrayList.AddRange(BitsPerSampleBytes);


        // data chunk

        // Chunk ID
        byte[] DataChunkId = Encoding.UTF8.GetBytes("data");
        byteArrayList.AddRange(DataChunkId);

        // Chunk Size
        byte[] DataChunkSize = BitConverter.GetBytes(samples * channels * 2);
        byteArrayList.AddRange(DataChunkSize);
        return byteArrayList;
    }

    /// <summary>
    /// Reads all interleaved float samples and turns each into a 16-bit integer by scaling with
    /// short.MaxValue and truncating, then appends its two bytes in order. Example: 0.5 gives 16383
    /// and -1.0 gives -32767.
    /// </summary>
    private List<byte> GetAudioBody(AudioClip audioClip)
    {
        // AudioClip.samples counts frames per channel, so the buffer needs samples times channels
        // floats to hold every channel.
        float[] floatArray = new float[audioClip.samples * audioClip.channels];
        audioClip.GetData(floatArray, 0);

        short[] intData = new short[floatArray.Length];

        List<byte> byteArrayList = new List<byte>();

        int rescaleFactor = short.MaxValue;
        for (int i = 0; i < floatArray.Length; i++)
        {
            intData[i] = (short)(floatArray[i] * rescaleFactor);
            byteArrayList.AddRange(BitConverter.GetBytes(intData[i]));
        }

        return byteArrayList;
    }

    /// <summary>
    /// Shared deserialization error handler attached by the response methods. It logs the event
    /// arguments and the underlying exception.
    /// </summary>
    private void Error(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs e)
    {
        Debug.Log(e.ToString());
        Debug.Log(e.ErrorContext.Error.ToString());
    }
}
