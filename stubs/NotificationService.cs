// Stands in for the push notification service: a message typed at the player (`notify`) is delivered to its listeners.
using System;

public static class NotificationService
{
    public static event Action<string> MessageReceived;

    public static void Deliver(string message)
    {
        MessageReceived?.Invoke(message);
    }
}
