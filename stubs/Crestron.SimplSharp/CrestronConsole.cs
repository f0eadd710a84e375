// Stand-in for the control system's console: no control system runs here, so lines go to
// standard output and console commands are not answered.
namespace Crestron.SimplSharp
{
    public static class CrestronConsole
    {
        // Writes one line on the console.
        public static void PrintLine(string message)
        {
            System.Console.WriteLine(message);
        }

        // Without a control system no command is carried out: false, with an empty response.
        public static bool SendControlSystemCommand(string command, ref string response)
        {
            response = string.Empty;
            return false;
        }
    }
}
