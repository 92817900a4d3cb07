namespace Quavoria.Project.CmdLineArgs
{
    public class CommandLineArgument
    {
        /// <summary>
        /// This is the constructor for the command-line argument object.
        /// </summary>
        /// <param name="cmdargument">The command-line argument</param>
        /// <param name="help">The help associated with it</param>
        public CommandLineArgument(string cmdargument, string help)
        {
            // Both values are kept as given and can't be changed afterwards, since the properties
            // only have getters.
            _cmdargument = cmdargument;
            _Help = help;
        }



        //private variables storing the name and its help
        private string _cmdargument;
        private string _Help;


        /// <summary>
        /// The command-line argument string is returned as a read-only property
        /// </summary>
        public string CmdArgument
        {
            get { return _cmdargument; }
        }

        public string Help
        {
            get { return _Help; }
        }

        public string FullHelp
        {
            // The argument and its help are joined by one space, for example "/v Verbose" from
            // "/v" and "Verbose".
            get { return _cmdargument + " " + _Help; }
        }

    }
}
