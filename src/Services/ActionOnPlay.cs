/*
 * Declares the window actions after Play (stay open, minimize, close) and a named-option record.
 */
namespace SylaRel.Services
{
    public record ActionOnPlay(string Name);

    public enum EActionOnPlay
    {
        StayOpen,
        Minimize,
        Close
    }
}
