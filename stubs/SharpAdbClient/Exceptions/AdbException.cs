// Stand-in for the adb host and the phone (SharpAdbClient is served by no registry): the errors
// the host reports for a missing, offline or unauthorized phone and for a failed command.
using System;

namespace SharpAdbClient.Exceptions
{
    public class AdbException : Exception
    {
        public AdbException(string message)
            : base(message)
        {
        }
    }

    public class ShellCommandUnresponsiveException : AdbException
    {
        public ShellCommandUnresponsiveException(string command)
            : base($"The shell command '{command}' did not answer in time.")
        {
        }
    }
}
