using System.Collections.Generic;
using Xunit;
using static Game;

public class GameplayTests
{
    [Fact]
    public void APublicGameWonAgainstASeededPlayer()
    {
        Launch("{\"multigames\":{\"currentLobbyGame\":\"game4\",\"game4\":{\"playerTimes\":{\"one\":{\"Rival\":9.5}}}}}");
        string game = JoinPublicGame();
        WaitForRound();
        Wait(2f);
        TypeFirstRow();
        Assert.NotNull(Shown("Level Complete Panel"));
        Wait(18f + 8.1f);
        System.IO.File.WriteAllText("/tmp/screen.txt", Player.Screen());
        System.IO.File.WriteAllText("/tmp/log.txt", Log.ToString());
    }
}
