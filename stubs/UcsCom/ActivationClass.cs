// Stand-in for the activation object of the chart system's COM type library (namespace UcsCom),
// another program that can't be had here. It holds only the member this code calls. It always
// refuses: the program counts as not installed, so creating the class fails as COM does for a
// class that is not registered, and no activation request is ever made.
using System;

namespace UcsCom
{
    public interface IActivation
    {
        string GetActivationRequest(DateTime requestDate);
    }

    public class ActivationClass : IActivation
    {
        public ActivationClass()
        {
            throw InstallTransmittalClass.NotInstalled();
        }

        public string GetActivationRequest(DateTime requestDate)
        {
            throw InstallTransmittalClass.NotInstalled();
        }
    }
}
