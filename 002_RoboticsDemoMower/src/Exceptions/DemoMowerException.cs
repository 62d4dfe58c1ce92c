/*
 * Exception type for demo mower failures, carrying only a message.
 */
namespace Robotics.DemoMower.Exceptions;

public class DemoMowerException(string message) : Exception(message);
