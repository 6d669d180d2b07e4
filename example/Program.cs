// The phone's part for a run of soldaRo: example <data folder> [settings file to open | soldaro://telegram?id=...]
using System;
using System.Threading.Tasks;

namespace soldaRo.Example
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: example <data folder> [settings file | soldaro://telegram?id=<telegram id>]");
                return 2;
            }

            using (var phone = new Phone(args[0]))
            {
                phone.Start(args.Length > 1 ? args[1] : null);
                Console.WriteLine(await phone.SettleAsync());
            }
            return 0;
        }
    }
}
