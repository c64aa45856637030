namespace DradeRen.Core.Windows;

public sealed class WindowTargetResult
{
    public WindowTargetResult(bool isSuccess, string message)
    {
        IsSuccess = isSuccess;
        Message = message ?? string.Empty;
    }

    public bool IsSuccess { get; }

    public string Message { get; }
}
