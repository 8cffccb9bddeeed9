using System;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// dotnet run --project example -- &lt;Boss&gt; [turns]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- <Boss> [turns]");
                return 1;
            }
            int turns = args.Length > 1 && int.TryParse(args[1], out var count) ? count : 3;
            new Fight(args[0]).Play(turns);
            return 0;
        }
    }
}
