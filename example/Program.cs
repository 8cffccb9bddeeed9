/*
 * Checks the arguments and that the named boss's scene loads, then plays that fight with
 * Fight.Play; either failure returns 1.
 */
using System;

namespace Example
{
    /// <summary>
    /// dotnet run --project example -- &lt;Boss&gt; [turns] [--admin "&lt;button&gt;"]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- <Boss> [turns] [--admin \"<button>\"]");
                return 1;
            }
            if (UnityEngine.Resources.Load<BossScene>(args[0] + "Scene") == null)
            {
                Console.WriteLine($"no scene {args[0]}Scene in {UnityEngine.Resources.Root}");
                return 1;
            }
            // Turns default to 3 when absent or not a number.
            int turns = args.Length > 1 && int.TryParse(args[1], out var count) ? count : 3;
            int admin = Array.IndexOf(args, "--admin");
            // A trailing --admin with no word after it passes no button.
            new Fight(args[0]).Play(turns, admin >= 0 && admin + 1 < args.Length ? args[admin + 1] : null);
            return 0;
        }
    }
}
