using System;

namespace Library
{
    /// <summary>
    /// Paths here are relative to the SOFTWARE key of the hive the key was built for. A build lives
    /// at TelnoVio\gate\build, so gate "G" and build "B" give "TelnoVio\G\B".
    /// </summary>
    public class WorkReg
    {
        //static methods

        //method : KeyPath
        static public bool KeyPath(WorkRegKey key,string the_path)
        {
            // On success the key is left open at the end of the path, and the caller must close
            // it. On any failure it is closed and false is returned.
            bool result = false;

            //open a base and a software key
            if (key.Open())
            {
                try
                {
                    //see if there are any more keys to step in     
                    if (the_path.Length > 0)
                    {
                        // An empty path leaves the key at SOFTWARE. Otherwise each
                        // backslash-separated name is entered in order, so "A\B" steps into A,
                        // then B.
                        string[] names = the_path.Split('\\');
                        int c, i;

                        //do each item, stepping in
                        for (c=names.Length,i=0;i<c;i++)
                        {
                            if (!key.StepIn(names[i]))
                            {
                                // The throw lands in the catch below, which closes every level
                                // opened so far.
                                throw new Exception("Cannot step into \"" + names[i] + "\"");
                            }
                        }
                    }

                    //success
                    result = true;
                }
                catch
                {
                    //ensure the key is closed
                    key.Close();
                }
            }

            return result;
        }

        //method : KeyRoot
        static public bool KeyRoot(WorkRegKey key)
        {
            //determine the path to the root
            return KeyPath(key, PathToRoot());
        }

        //method : KeyBuild
        static public bool KeyBuild(WorkRegKey key, string the_gate, string the_build)
        {
            //determine the path to the given build
            return KeyPath(key, PathToBuild(the_gate, the_build));
        }

        //method : PathToRoot
        static public string PathToRoot()
        {
            //determine the root path
            return @"TelnoVio";
        }

        //method : PathToBuild
        static public string PathToBuild(string the_gate, string the_build)
        {
            //determine the path to the given build
            return PathToRoot() + @"\" + the_gate + @"\" + the_build;
        }
    }
}
