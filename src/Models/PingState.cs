/*
 * Signal strength levels; Tools.StateConvert maps a free server's ServerSignal text onto them.
 */
namespace _VelbeVia.Models
{
    public enum PingState
    {
        Low,
        Medium,
        High
    }
}
