/*
 * Exception type that carries only a message and adds no members.
 */
using System;
namespace Routing {
 internal class ZoneDataException : System.Exception {
  internal ZoneDataException(string message) : base(message) {}
 }
}
