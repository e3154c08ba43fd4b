using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Facebook;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using UnityEngine;
using Xunit;

// The engine and SDK stand-ins keep their state in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the example's scene as a player does, against the SMS service stand-in over HTTP.</summary>
static class Game
{
    static readonly WebApplication service = StartService();

    static WebApplication StartService()
    {
        WebApplication app = SmsService.Build(new[] { "--urls", "http://127.0.0.1:0" });
        app.Start();
        HttpClient.DefaultProxy = new WebProxy(app.Urls.First());
        return app;
    }

    /// <summary>A first run: nothing saved, logged out of Facebook, only the users of users.json.</summary>
    public static Scene Fresh()
    {
        _ = service;
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        FB.Logout();
        FB.users.RemoveAll(u => u.Id.StartsWith("9"));
        FB.users[0].Score = null;
        FB.requests.Clear();
        return new Scene();
    }

    public static void SendCode(Scene scene, string number, string network = "Network1")
    {
        scene.Do("click " + network);
        scene.Do("type Number " + number);
        scene.Do("click SubmitNumber");
    }

    public static void EnterCode(Scene scene)
    {
        scene.Do("type Code " + PlayerPrefs.GetString("ksmscode"));
        scene.Do("click SubmitCode");
    }

    /// <summary>A new number, not yet known to the service.</summary>
    public static string NewNumber() => "23324" + Random.Shared.Next(1000000, 9999999);

    /// <summary>A player whose own number the test marked as paying, past the popup.</summary>
    public static Scene Subscribed()
    {
        Scene scene = Fresh();
        string number = NewNumber();
        SmsService.MarkPaying(number);
        SendCode(scene, number);
        EnterCode(scene);
        Assert.False(scene.subscription.popup.activeSelf);
        return scene;
    }

    public static Scene LoggedIn()
    {
        Scene scene = Subscribed();
        scene.Do("score 1000");
        scene.Do("click Login");
        return scene;
    }

    /// <summary>What the game and the service stand-in log while the action runs.</summary>
    public static string Log(Action action)
    {
        var log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    /// <summary>A picture of its own: the header of a PNG that is width pixels wide.</summary>
    public static string Picture(int width)
    {
        string path = Path.Combine(Path.GetTempPath(), "picture" + width + ".png");
        File.WriteAllBytes(path, new byte[] { 0x89, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, (byte)width, 0, 0, 0, 1 });
        return new Uri(path).AbsoluteUri;
    }
}
