// The start, in the place of the Unity player: builds the scene for the server that SCANNER_API
// names and runs it, with the console on standard input and output.
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        string api = Environment.GetEnvironmentVariable("SCANNER_API") ?? "http://127.0.0.1:5080";
        Scene.Build(api);
        Engine.Start();
        Console.WriteLine("scanner app on " + api + "; " + Engine.Execute("help"));
        Engine.Console(Console.In, Console.Out);
    }
}
