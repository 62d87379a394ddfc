// Stand-in for the BestHTTP asset: only what the scripts call, its HTTP work handed on to
// System.Net.Http. As in the asset, callbacks run on the host's update (HTTPManager.OnUpdate).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP;

public enum HTTPMethods { Get, Post, Put }

public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

public class HTTPResponse
{
    public int StatusCode { get; internal set; }
    public string DataAsText { get; internal set; }
}

public class HTTPRequest
{
    private static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
    private readonly HttpRequestMessage message;
    private readonly OnRequestFinishedDelegate callback;
    private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private MultipartFormDataContent form;
    private Task<HTTPResponse> answer;

    public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }

    public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
    {
        message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri);
        this.callback = callback;
    }

    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
    public byte[] RawData { get; set; }

    public void AddHeader(string name, string value) => headers[name] = value;

    /// <summary>Makes the body multipart/form-data; its content type wins over a Content-Type header.</summary>
    public void AddBinaryData(string fieldName, byte[] content, string fileName)
    {
        form ??= new MultipartFormDataContent();
        form.Add(new ByteArrayContent(content), fieldName, fileName);
    }

    /// <summary>Makes the request at once; the callback runs at the next HTTPManager.OnUpdate().</summary>
    public void Send()
    {
        foreach (KeyValuePair<string, string> header in headers)
            if (header.Key.ToLowerInvariant() != "content-type") message.Headers.TryAddWithoutValidation(header.Key, header.Value);
        if (message.Method != HttpMethod.Get && (form != null || RawData != null))
        {
            message.Content = form ?? (HttpContent)new ByteArrayContent(RawData);
            if (form == null && headers.TryGetValue("Content-Type", out string type)) message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(type);
        }
        answer = Fetch();
        HTTPManager.waiting.Enqueue(this);
    }

    /// <summary>No answer (refused, timed out) gives a null response.</summary>
    private async Task<HTTPResponse> Fetch()
    {
        try
        {
            using CancellationTokenSource cancel = new CancellationTokenSource(Timeout);
            using HttpResponseMessage response = await client.SendAsync(message, cancel.Token);
            return new HTTPResponse { StatusCode = (int)response.StatusCode, DataAsText = await response.Content.ReadAsStringAsync(cancel.Token) };
        }
        catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
        {
            return null;
        }
    }

    internal void Finish() => callback(this, answer.Result);
}

public static class HTTPManager
{
    internal static readonly Queue<HTTPRequest> waiting = new Queue<HTTPRequest>();

    /// <summary>
    /// The host's call on each update: runs the callback of each request sent, once its answer is
    /// in, until none waits, those of requests sent from a callback included.
    /// </summary>
    public static void OnUpdate()
    {
        while (waiting.Count > 0) waiting.Dequeue().Finish();
    }
}
