// Stand-in tool (card maker for the virtual chip): dotnet run --project stubs/CardMaker -- <description> <outFolder> <certFolder>
using System;

namespace CardMaker
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: CardMaker <description.txt> <outFolder> <certFolder>");
                return 2;
            }
            Maker.Make(args[0], args[1], args[2]);
            Console.WriteLine($"card image written to {args[1]}; set GS_SCARD_CARD={args[1]} to put it in the virtual reader");
            return 0;
        }
    }
}
