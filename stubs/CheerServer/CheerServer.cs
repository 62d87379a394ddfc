// Replacement for the cheer server at RequestManager.baseUrl, which can't be had here: a small
// working server that keeps its accounts, tokens and team counts in memory. Its Facebook sign-in
// is a plain stand-in for Facebook's own check of the token.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

public static class CheerServer
{
    public record Credentials(string Email, string Password);

    public record TeamChoice(string TeamId);

    public record Account(string Email, string Password)
    {
        public string Id { get; } = Guid.NewGuid().ToString("N");
        public string TeamId { get; set; }
    }

    public class Team
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int NumCheers { get; set; }
        public double TotalLoudness { get; set; }
    }

    public static void Main(string[] args) =>
        Start(new ConfigurationBuilder().AddCommandLine(args).Build()["urls"] ?? "http://127.0.0.1:5080").WaitForShutdown();

    /// <summary>Starts a server with no accounts on url; its Urls tell where it listens.</summary>
    public static WebApplication Start(string url)
    {
        WebApplication app = WebApplication.Create(new[] { "--urls", url, "--Logging:LogLevel:Default", "Warning" });
        List<Team> teams = JsonSerializer.Deserialize<Dictionary<string, List<Team>>>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "teams.json")), JsonSerializerOptions.Web)["teams"];
        ConcurrentDictionary<string, Account> accounts = new(), facebook = new(), tokens = new();
        Func<HttpRequest, Account> me = r => tokens.GetValueOrDefault(r.Headers["x-access-token"].ToString());
        Func<Account, IResult> signedIn = a =>
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            tokens[token] = a;
            return Results.Ok(new { a.Id, a.Email, a.TeamId, token });
        };
        Func<string, IResult> refused = message => Results.BadRequest(new { message });

        app.MapPost("auth/signup", (Credentials c) =>
            string.IsNullOrEmpty(c.Email) || string.IsNullOrEmpty(c.Password) ? refused("email and password are required")
            : accounts.TryAdd(c.Email, new Account(c.Email, c.Password)) ? Results.Ok(new { accounts[c.Email].Id, c.Email })
            : refused("that email has an account already"));
        app.MapPost("auth/signin", (Credentials c) =>
            accounts.TryGetValue(c.Email ?? "", out Account a) && a.Password == c.Password ? signedIn(a) : Results.Unauthorized());
        app.MapGet("auth/facebook/token", (HttpRequest r) =>
        {
            string token = r.Query["access_token"].ToString();
            return token.Length == 0 ? Results.Unauthorized() : signedIn(facebook.GetOrAdd(token, _ => new Account(null, null)));
        });
        app.MapGet("team", (HttpRequest r) => me(r) == null ? Results.Unauthorized() : Results.Ok(teams));
        app.MapPut("users/me", (HttpRequest r, TeamChoice c) =>
        {
            Account a = me(r);
            if (a == null) return Results.Unauthorized();
            if (!teams.Any(t => t.Id == c.TeamId)) return refused("no such team");
            a.TeamId = c.TeamId;
            return Results.Ok(new { a.Id, a.Email, a.TeamId });
        });
        app.MapPost("upload", async (HttpRequest r) =>
        {
            Account a = me(r);
            if (a == null) return Results.Unauthorized();
            IFormFile file = r.HasFormContentType ? (await r.ReadFormAsync()).Files["file"] : null;
            if (file == null) return refused("no file");
            MemoryStream wav = new MemoryStream();
            await file.CopyToAsync(wav);
            byte[] data = wav.ToArray();
            string name = Path.GetRandomFileName() + ".wav";
            await File.WriteAllBytesAsync(Path.Combine(Path.GetTempPath(), name), data);
            Team team = teams.FirstOrDefault(t => t.Id == a.TeamId);
            if (team != null)
            {
                // Loudness: the mean of |sample| / 32768 over the 16-bit data after the 44-byte header.
                double sum = 0;
                int count = 0;
                for (int i = 44; i + 1 < data.Length; i += 2, count++) sum += Math.Abs(BitConverter.ToInt16(data, i)) / 32768.0;
                lock (team) team.TotalLoudness += sum / Math.Max(count, 1);
            }
            return Results.Ok(new { file = name });
        });
        app.MapPost("cheer", (HttpRequest r) =>
        {
            Account a = me(r);
            Team team = teams.FirstOrDefault(t => t.Id == a?.TeamId);
            if (a == null) return Results.Unauthorized();
            if (team == null) return refused("pick a team first");
            lock (team) team.NumCheers++;
            return Results.Ok();
        });
        app.Start();
        return app;
    }
}
