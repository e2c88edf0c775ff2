using System;

/// <summary>
/// Starts the game and reads a player's commands from standard input, one a line, until it ends.
/// Logs go to standard error; what the commands print goes to standard output.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Player.Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.Write(Player.Execute(line));
        }
    }
}
