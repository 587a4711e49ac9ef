// Replacement for the EvbeNor cloud: EvbeNorServer.exe [port] [token]; typed lines send commands to the plug-in.
using System;

namespace EvbeNorServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : EvbeNorServer.DefaultPort;
            var token = args.Length > 1 ? args[1] : EvbeNorServer.DefaultToken;
            var server = new EvbeNorServer(port, token);
            server.Start();
            Console.WriteLine($"EvbeNor server replacement on http://localhost:{port}/ (token {token}); type: check_in <order number> <phone> | bonuses_spend <order number>");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 3 && words[0] == "check_in" && int.TryParse(words[1], out var number))
                    server.SendCommand(words[0], number, words[2]);
                else if (words.Length == 2 && words[0] == "bonuses_spend" && int.TryParse(words[1], out number))
                    server.SendCommand(words[0], number);
                else if (words.Length > 0)
                    Console.WriteLine("usage: check_in <order number> <phone> | bonuses_spend <order number>");
            }

            server.Stop();
        }
    }
}
