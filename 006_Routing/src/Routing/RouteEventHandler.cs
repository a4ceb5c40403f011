/*
 * Delegate for handlers that receive a sender and CalculationStatusEventArgs.
 */
namespace Routing
{
    delegate void RouteEventHandler(object sender, CalculationStatusEventArgs eventData);
}
