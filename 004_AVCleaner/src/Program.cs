/*
 * Loads the "AVCleaner" default context, then runs one cleaning pass with the command-line
 * arguments.
 */
using MelveZo;

namespace AVCleaner
{
    class Program
    {
        static void Main(string[] args)
        {
            AppContext.LoadDefaultContext("AVCleaner", false);
            Cleaner.GetInstance().Clean(args);
        }
    }
}
