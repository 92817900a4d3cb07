/*
 * Adds an optional data string to a command-line argument, plus a flag that says whether data is
 * present. The two stay in step: assigning Data raises the flag, and clearing the flag empties the
 * data.
 */
namespace Quavoria.Project.CmdLineArgs
{
    public class DataCommandLineArgument : CommandLineArgument
    {
        private bool _hasData;
        /// <summary>
        /// Starting empty means Data returns an empty string, not null, until a value is assigned.
        /// </summary>
        private string _data = "";

        public DataCommandLineArgument
            (string arg, string help)
            : base(arg, help)
        {
        }

        public DataCommandLineArgument
            (string data, string arg, string help)
            : base(arg, help)
        {
            _hasData = true;
            _data = data;


        }

        public string Data
        {
            get
            {
                return _data;
            }
            set 
            { 
                _data = value;
                _hasData = true;
            }
        }

        public bool HasData
        {
            get
            {
                return _hasData;
            }
            set
            {
                _hasData = value;
                // Setting the flag true keeps the current data, which may still be empty.
                if (!_hasData)
                {
                    _data = "";
                }
            }
        }


    }
}
