namespace DradeRen.Core.Diagnostics;

public enum ActionLogLevel
{
    Trace,
    Information,
    Ready,
    Warning,
    Blocked,
    Error
}
