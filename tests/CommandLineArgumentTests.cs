/*
 * Checks DataCommandLineArgument's help text, its data and how HasData and Data track each other.
 */
using Xunit;

using Quavoria.Project.CmdLineArgs;

namespace Quavoria.Tests
{
    public class CommandLineArgumentTests
    {
        [Fact]
        public void DataArgumentKeepsHelpAndData()
        {
            DataCommandLineArgument file = new DataCommandLineArgument("/f", "Activation file");
            // FullHelp is the switch and the help text joined by one space.
            Assert.Equal("/f Activation file", file.FullHelp);
            Assert.False(file.HasData);

            file.Data = "a.xml";
            Assert.True(file.HasData);

            // Clearing HasData also empties Data.
            file.HasData = false;
            Assert.Equal("", file.Data);

            // This constructor takes the data first and starts with HasData true.
            DataCommandLineArgument given = new DataCommandLineArgument("b.xml", "/f", "Activation file");
            Assert.True(given.HasData);
            Assert.Equal("b.xml", given.Data);
        }
    }
}
