/*
 * Defines a single-method contract that takes a chat string and returns a bool.
 */
namespace Chat
{
    public interface IChatCommand
    {
        bool TryIfCommand(string chatItem);
    }
}
