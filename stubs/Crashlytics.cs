// Stands in for the crash reporter's SDK (Fabric Crashlytics): Crash() crashes, as the reporter's test call does.
using System;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static void Crash()
        {
            Environment.FailFast("Crashlytics test crash");
        }
    }
}
