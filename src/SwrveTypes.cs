/// <summary>
/// Holds four unsigned int fields, A to D, next to enums for notification action behavior, context
/// and activation mode, each of which has its default member first.
/// </summary>
internal struct SwrveABCDStruct
{
    public uint A;
    public uint B;
    public uint C;
    public uint D;
}

public enum UIUserNotificationActionBehavior
{
    UIUserNotificationActionBehaviorDefault,
    UIUserNotificationActionBehaviorTextInput
}

public enum UIUserNotificationActionContext
{
    UIUserNotificationActionContextDefault,
    UIUserNotificationActionContextMinimal
}

public enum UIUserNotificationActivationMode
{
    UIUserNotificationActivationModeForeground,
    UIUserNotificationActivationModeBackground
}
