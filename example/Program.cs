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
        // Background, so its blocking reads never stall the frames or keep the process alive.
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
            // Names as ConsoleKey spells them: '5' gives D5, 'q' gives Q; with no match, key stays
            // 0.
            Enum.TryParse(char.IsDigit((char)c) ? "D" + (char)c : char.ToUpperInvariant((char)c).ToString(), out ConsoleKey key);
            // ESC (27) has no letter name, so it is mapped by its code.
            typed.Enqueue(new ConsoleKeyInfo((char)c, c == 27 ? ConsoleKey.Escape : key, false, false, false));
        }
    }

    // A typed key is held down for one frame, with Ctrl when typed with it.
    static void PressTypedKey()
    {
        // Releasing first lets the same key typed twice go down again in the next frame.
        Input.SetKey(pressed, false);
        Input.SetKey(KeyCode.LeftControl, false);
        if (typed.TryDequeue(out var key) && Enum.TryParse(KeyName(key.Key), out pressed))
        {
            Input.SetKey(KeyCode.LeftControl, key.Modifiers.HasFlag(ConsoleModifiers.Control));
            Input.SetKey(pressed, true);
        }
    }

    // Unity's name for a console key where the two differ.
    static string KeyName(ConsoleKey key) => key switch
    {
        >= ConsoleKey.D0 and <= ConsoleKey.D9 => "Alpha" + (key - ConsoleKey.D0),
        >= ConsoleKey.NumPad0 and <= ConsoleKey.NumPad9 => "Keypad" + (key - ConsoleKey.NumPad0),
        ConsoleKey.Enter => "Return",
        ConsoleKey.OemMinus => "Minus",
        ConsoleKey.OemPlus => "Equals",
        ConsoleKey.Add => "KeypadPlus",
        ConsoleKey.Subtract => "KeypadMinus",
        _ => key.ToString(),
    };
}
