// Runs one example host: "bepinex" (the default) or "melon".
using System;

static class Program
{
    static void Main(string[] args)
    {
        switch (args.Length > 0 ? args[0] : "bepinex")
        {
            case "bepinex": BepInExHost.Run(); break;
            case "melon": MelonHost.Run(); break;
            default: Console.Error.WriteLine("usage: dotnet run --project examples -- bepinex|melon"); Environment.Exit(2); break;
        }
    }
}
