// Stands in for the device registration SDK (LibWelmeto): prints what it registers instead of sending it.
using System;
using System.Collections;
using System.Linq;

public static class LibWelmeto
{
    static Hashtable deviceData = new Hashtable();

    public static void setDeviceData(Hashtable data)
    {
        deviceData = data;
    }

    public static void registerDevice()
    {
        Console.WriteLine("device registered: " + string.Join(", ", deviceData.Keys.Cast<object>().Select(k => k + "=" + deviceData[k])));
    }
}
