using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Firebase.Database;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine's stand-in and the game keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game from the example, as a new launch on a new device, and acts as its player.
/// </summary>
static class Game
{
    public static StringWriter Log { get; private set; }

    /// <summary>seedJson: the database's export that other players and the server wrote; musicOn: the setting an earlier launch kept.</summary>
    public static void Launch(string seedJson = null, string facebookAccount = null, bool musicOn = true)
    {
        string seedFile = null;
        if (seedJson != null)
        {
            seedFile = Path.GetTempFileName();
            File.WriteAllText(seedFile, seedJson);
        }
        Environment.SetEnvironmentVariable(FirebaseDatabase.SeedSetting, seedFile);
        Environment.SetEnvironmentVariable(Facebook.Unity.FB.AccountSetting, facebookAccount);
        Log = new StringWriter();
        Console.SetError(Log);
        Engine.Reset();
        if (!musicOn)
        {
            PlayerPrefsManager.SetMusicSetting(false);
        }
        SetStatic(typeof(MusicManager), "spawned", false);
        SetStatic(typeof(FirebaseManager), "spawned", false);
        SetStatic(typeof(Purchaser), "m_StoreController", null);
        SetStatic(typeof(Purchaser), "m_StoreExtensionProvider", null);
        Player.Start();
    }

    static void SetStatic(Type type, string field, object value)
    {
        type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
    }

    public static void Click(string target, string argument = "")
    {
        Assert.Null(Player.Click(target, argument));
    }

    public static void Type(string text)
    {
        Assert.Null(Player.Type(text));
    }

    public static void Wait(float seconds)
    {
        Engine.Run(seconds, Player.FrameStep);
    }

    /// <summary>The shown object of that name, or null.</summary>
    public static GameObject Shown(string name)
    {
        return Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
    }

    /// <summary>The text of the shown object of that name, or null when it is not shown.</summary>
    public static string Text(string name)
    {
        GameObject shown = Shown(name);
        return shown == null ? null : shown.GetComponent<Text>().text;
    }

    public static T Get<T>(string name)
    {
        return Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>(true)).First(t => t.gameObject.name == name).GetComponent<T>();
    }

    public static object Db(string path)
    {
        return FirebaseDatabase.DefaultInstance.GetReference(path).GetValueAsync().Result.Value;
    }

    public static FirebaseManager Manager => UnityEngine.Object.FindObjectOfType<FirebaseManager>();

    public static string UserId => Manager.GetUserId();

    public static string[] Card()
    {
        return Enumerable.Range(1, 25).Select(i => Get<Text>("Square " + i).text).ToArray();
    }

    /// <summary>From the main menu into the public lobby of that code, its name read off the server.</summary>
    public static string JoinPublicGame(string code = "")
    {
        Click("MenuManager.OpenPublicGamesMenu");
        Wait(0.1f);
        Click("PartyPlayManager.OnJoinPublicGamePress", code);
        Wait(0.1f);
        return Db("multigames/currentLobbyGame") + code;
    }

    /// <summary>From the main menu: creates a private game with that code and joins it as its host.</summary>
    public static void HostPrivateGame(string code)
    {
        Click("MenuManager.OpenPrivateGamesMenu");
        Type(code);
        Click("PartyPlayManager.OnCreatePrivateButtonPress");
        Wait(0.1f);
        Click("PartyPlayManager.OnJoinPrivateButtonPress");
        Wait(0.1f);
    }

    /// <summary>Runs frames until the condition holds, for at most that many seconds.</summary>
    public static void WaitUntil(Func<bool> condition, float seconds)
    {
        for (float waited = 0f; !condition(); waited += Player.FrameStep)
        {
            Assert.True(waited < seconds, "waited " + seconds + " seconds in vain");
            Engine.Step(Player.FrameStep);
        }
    }

    /// <summary>Through the rest of the lobby's countdown and the round's five seconds, to GO.</summary>
    public static void WaitForRound()
    {
        WaitUntil(() => Shown("Lobby Canvas") == null, 65f);
        WaitUntil(() => Text("Countdown Number") == "GO", 5.1f);
    }

    /// <summary>Types the words of the card's first row, one at a time.</summary>
    public static void TypeFirstRow()
    {
        foreach (string word in Card().Take(5))
        {
            Type(word);
        }
    }
}
