// The start: builds Elrilor's scene and runs the player loop until the program ends (Escape quits).
using System;
using UnityEngine;

public static class Program
{
    static KeyCode pressed = KeyCode.None;

    public static void Main()
    {
        ElrilorScene.Build();
        PlayerLoop.Run(ReadConsoleKey);
    }

    // A key typed in the console is held down for one frame (with Ctrl when typed with it).
    static void ReadConsoleKey()
    {
        Input.SetKey(pressed, false);
        Input.SetKey(KeyCode.LeftControl, false);
        if (Console.IsInputRedirected || !Console.KeyAvailable)
            return;
        var key = Console.ReadKey(true);
        if (Enum.TryParse(key.Key.ToString(), out pressed))
        {
            Input.SetKey(KeyCode.LeftControl, key.Modifiers.HasFlag(ConsoleModifiers.Control));
            Input.SetKey(pressed, true);
        }
    }
}
