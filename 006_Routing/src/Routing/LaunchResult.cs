/*
 * Carries a launched tool's exit code and captured standard output back to the caller.
 */
namespace Routing
{
    internal class LaunchResult
    {
        public int ExitCode { get => exitCode; set => exitCode = value; }
        public string Details { get => details; set => details = value; }

        private int exitCode;
        private string details;
    }
}
