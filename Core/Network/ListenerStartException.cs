/*
 * The printer could not start listening, most often because another program holds the port.
 */
namespace ZebraEmulator.Core.Network;

public sealed class ListenerStartException(string message, Exception inner) : Exception(message, inner);
