/*
 * Runs the built Server.dll as a child dotnet process on a fixed local address. It first sets the
 * environment variable that points Firebase auth clients to that address, and it refuses to start
 * if something already answers there. The constructor then polls /health until the server is up.
 * Post and Push send admin and game-server messages over HTTP while a test runs, and Dispose kills
 * the process and waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using Xunit;

// Starts the built stand-in server (stubs/Server) on 127.0.0.1:5080, where env.json points, with
// the given accounts (EMAIL:PASSWORD:NAME[:student]); disposing it stops it
public sealed class StandInServer : IDisposable
{
    private const string Address = "127.0.0.1:5080";
    private readonly Process process;

    public StandInServer(params string[] users)
    {
        Environment.SetEnvironmentVariable("FIREBASE_AUTH_EMULATOR_HOST", Address);
        // Fails when something left over from another run still holds the port, so a test never
        // talks to a server with other accounts.
        Assert.False(Answers(), "something already answers on " + Address);
        // The server's build folder is found by swapping the tests path for the stubs path in this
        // assembly's own folder.
        string folder = AppContext.BaseDirectory.Replace(Path.Combine("tests", "Game.Tests"), Path.Combine("stubs", "Server"));
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(folder, "Server.dll"));
        foreach (string user in users)
        {
            start.ArgumentList.Add("--user");
            start.ArgumentList.Add(user);
        }
        process = Process.Start(start);
        // Both redirected streams are read in the background so the child never blocks on a full
        // pipe.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        // Polls every 50 ms, up to 200 tries (about 10 seconds), and fails early if the process
        // has exited.
        for (int i = 0; !Answers(); i++)
        {
            Assert.True(i < 200 && !process.HasExited, "the stand-in server did not start");
            Thread.Sleep(50);
        }
    }

    // One of the server's admin posts (expire-id-tokens, expire-all-tokens)
    public void Post(string path)
    {
        using (var http = new HttpClient())
        {
            // Blocks until the reply arrives; a status outside 2xx throws and fails the test.
            http.PostAsync("http://" + Address + path, null).Result.EnsureSuccessStatusCode();
        }
    }

    // Plays the game server's side: a server message to one client, or to all when to is null
    public void Push(string message, string to = null)
    {
        using (var http = new HttpClient())
        {
            var body = new StringContent(message, System.Text.Encoding.UTF8, "application/json");
            http.PostAsync("http://" + Address + "/push" + (to == null ? "" : "?to=" + to), body).Result.EnsureSuccessStatusCode();
        }
    }

    public void Dispose()
    {
        // Waiting for the exit frees the port before the next test's constructor checks it.
        process.Kill();
        process.WaitForExit();
    }

    private static bool Answers()
    {
        try
        {
            using (var http = new HttpClient())
            {
                return http.GetAsync("http://" + Address + "/health").Result.IsSuccessStatusCode;
            }
        }
        catch (AggregateException)
        {
            // A refused connection surfaces from .Result as an AggregateException and counts as
            // not answering.
            return false;
        }
    }
}
