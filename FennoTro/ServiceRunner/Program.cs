using FennoTro;

namespace ServiceRunner
{
    /// <summary>
    /// Starts a Runner on the pipe file named by the first argument, or on the console without one.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            Runner runner = args.Length > 0 ? new Runner(args[0]) : new Runner();
            runner.run();
        }
    }
}
