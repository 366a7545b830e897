// Stand-in for the gateway: a small HTTP server on 127.0.0.1 (port from its argument).
namespace Gateway
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
        }
    }
}
