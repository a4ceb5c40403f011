/*
 * Three states, Idle, Working and Finished; Idle is zero, the default.
 */
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;

namespace Routing {
internal enum StepState {
Idle = 0,
Working = 1,
Finished = 2,
}
}
