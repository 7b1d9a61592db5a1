// The start: builds Elrilor's scene and runs the player loop until the program ends (Escape quits).
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
    static readonly ConcurrentQueue<ConsoleKeyInfo> typed = new ConcurrentQueue<ConsoleKeyInfo>();
    static KeyCode pressed = KeyCode.None;

    public static void Main()
    {
        ElrilorScene.Build();
        new Thread(ReadKeys) { IsBackground = true }.Start();
        PlayerLoop.Run(PressTypedKey);
    }

    // Keys typed in a terminal, or characters piped in (ESC is Escape).
    static void ReadKeys()
    {
        while (true)
        {
            if (!Console.IsInputRedirected)
            {
                typed.Enqueue(Console.ReadKey(true));
                continue;
            }
            int c = Console.In.Read();
            if (c < 0)
                return;
            Enum.TryParse(char.ToUpperInvariant((char)c).ToString(), out ConsoleKey key);
            typed.Enqueue(new ConsoleKeyInfo((char)c, c == 27 ? ConsoleKey.Escape : key, false, false, false));
        }
    }

    // A typed key is held down for one frame, with Ctrl when typed with it.
    static void PressTypedKey()
    {
        Input.SetKey(pressed, false);
        Input.SetKey(KeyCode.LeftControl, false);
        if (typed.TryDequeue(out var key) && Enum.TryParse(key.Key.ToString(), out pressed))
        {
            Input.SetKey(KeyCode.LeftControl, key.Modifiers.HasFlag(ConsoleModifiers.Control));
            Input.SetKey(pressed, true);
        }
    }
}
