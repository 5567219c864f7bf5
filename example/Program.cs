using System;
using Library;

namespace Example
{
    public class Program
    {
        //method : Main
        static public int Main(string[] args)
        {
            //see if there are enough arguments
            if (args.Length < 4)
            {
                Console.WriteLine("Usage: Example <gate> <build> <name> <value>");
                return 1;
            }

            // WriteCreate lets KeyBuild create missing gate and build keys.
            WorkRegKey local_key = new WorkRegKey(WorkRegType.User, WorkRegMode.WriteCreate);

            //open (or create) the key of the build
            if (!WorkReg.KeyBuild(local_key, args[0], args[1]))
            {
                Console.WriteLine("Cannot open \"" + WorkReg.PathToBuild(args[0], args[1]) + "\" key");
                // a failed KeyBuild has already closed the key.
                return 1;
            }

            //set the value and read it back
            local_key.Key.SetValue(args[2], args[3]);
            Console.WriteLine(local_key.Path);
            Console.WriteLine(args[2] + " = " + local_key.Key.GetValue(args[2]));

            // plain Close keeps the key; Close(true) would remove it once empty.
            local_key.Close();
            return 0;
        }
    }
}
