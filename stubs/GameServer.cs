// Stand-in for the game's server, which is not rebuilt: in this process, it opens the public games
// (the example and the tests ask it to, as the server's schedule would) and answers the cloud
// function that creates or resets a private game, whose addresses in src/ end in
// /createPrivateGameCode. It writes to the Firebase stand-in, as the server writes to Firebase.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Firebase.Database;
using UnityEngine.Networking;

public static class GameServer
{
    private static readonly string[] words = ReadWordList();
    private static readonly Random random = new Random();

    private static string[] ReadWordList()
    {
        using (StreamReader reader = new StreamReader(typeof(GameServer).Assembly.GetManifestResourceStream("words.txt")))
        {
            return reader.ReadToEnd().Split(new[] { '\n', '\r', ' ' }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();
        }
    }

    private static long Now()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>round1Words to round25Words: 25 different words each, in lowercase.</summary>
    private static Dictionary<string, object> RoundWords()
    {
        Dictionary<string, object> rounds = new Dictionary<string, object>();
        for (int round = 1; round <= 25; round++)
        {
            rounds["round" + round + "Words"] = words.OrderBy(w => random.Next()).Take(25).ToList();
        }
        return rounds;
    }

    /// <summary>
    /// multigames/currentLobbyGame names G (kept when the database has one, else game0); G and G
    /// with the suffixes a to e start a minute apart from a minute from now, with no players and
    /// new words. game0 to game20 each get a playerCount when they have none. All else stays.
    /// </summary>
    public static void OpenPublicGames()
    {
        DatabaseReference multigames = FirebaseDatabase.DefaultInstance.GetReference("multigames");
        string game = multigames.Child("currentLobbyGame").GetValueAsync().Result.Value?.ToString() ?? "game0";
        multigames.Child("currentLobbyGame").SetValueAsync(game);
        for (int i = 0; i <= 20; i++)
        {
            if (multigames.Child("game" + i + "/playerCount").GetValueAsync().Result.Value == null)
            {
                multigames.Child("game" + i + "/playerCount").SetValueAsync(0);
            }
        }
        string[] suffixes = { "", "a", "b", "c", "d", "e" };
        for (int i = 0; i < suffixes.Length; i++)
        {
            DatabaseReference lobby = multigames.Child(game + suffixes[i]);
            lobby.Child("gameStartTime").SetValueAsync(Now() + 60 * (i + 1));
            lobby.Child("playerCount").SetValueAsync(0);
            foreach (KeyValuePair<string, object> round in RoundWords())
            {
                lobby.Child(round.Key).SetValueAsync(round.Value);
            }
        }
    }

    /// <summary>Answers a request whose address this server serves; false for any other address.</summary>
    internal static bool TryHandle(UnityWebRequest request, string body, out long status, out string answer)
    {
        status = 0;
        answer = null;
        if (!request.url.EndsWith("/createPrivateGameCode"))
        {
            return false;
        }
        if (request.method != "POST" || request.GetRequestHeader("Content-Type") != "application/json")
        {
            status = 400;
            answer = "Expected a POST with a JSON body";
            return true;
        }
        string privateCode = null;
        string hostId = null;
        try
        {
            using (JsonDocument document = JsonDocument.Parse(body))
            {
                privateCode = document.RootElement.TryGetProperty("privateCode", out JsonElement code) ? code.GetString() : null;
                hostId = document.RootElement.TryGetProperty("hostId", out JsonElement host) ? host.GetString() : null;
            }
        }
        catch (Exception e) when (e is JsonException || e is InvalidOperationException)
        {
        }
        if (string.IsNullOrEmpty(privateCode) || string.IsNullOrEmpty(hostId))
        {
            status = 421;
            answer = "privateCode and hostId are required";
            return true;
        }
        CreatePrivateGame(privateCode, hostId);
        status = 200;
        answer = "Created private game " + privateCode;
        return true;
    }

    /// <summary>Makes partyPlay/privateCode afresh: a game not in progress, with no players and new words.</summary>
    private static void CreatePrivateGame(string privateCode, string hostId)
    {
        Dictionary<string, object> game = RoundWords();
        game["hostId"] = hostId;
        game["gameInProgress"] = 0;
        game["playerCount"] = 0;
        game["gameStartIn30"] = false;
        game["gameStartTime"] = Now();
        FirebaseDatabase.DefaultInstance.GetReference("partyPlay/" + privateCode).SetValueAsync(game);
    }
}
