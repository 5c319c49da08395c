using System;

namespace GameInfo.Example
{
    /// <summary>
    /// Usage: Example &lt;build folder&gt; [key value]... Sets each pair, saves when any was given,
    /// then prints the build's info.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Properties.BuildPath = args[0];

            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                if (Properties.Set(args[i], args[i + 1]) == false)
                {
                    Console.Error.WriteLine(Properties.LastError);
                    return 1;
                }
            }

            if (args.Length > 2 && Properties.Save() == false)
            {
                Console.Error.WriteLine(Properties.LastError);
                return 1;
            }

            Console.Write(Properties.GetAllAsString(true));
            return 0;
        }
    }
}
