// Stand-in for the company's back-office server: starts it from the command line,
// e.g. `dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080`.
namespace Server
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var i = Array.IndexOf(args, "--urls");
            var url = i >= 0 && i + 1 < args.Length ? args[i + 1] : "http://127.0.0.1:5080";
            BackOfficeServer.Create(url).Run();
        }
    }
}
