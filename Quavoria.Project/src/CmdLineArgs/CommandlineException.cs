/*
 * Gives an exception type of its own that only passes its message through to System.Exception.
 */
using System;

namespace Quavoria.Project.CmdLineArgs
{
    public class CommandlineException: System.Exception 
    {
        public CommandlineException(string msg) : base(msg)
        {
        }

    }
}
