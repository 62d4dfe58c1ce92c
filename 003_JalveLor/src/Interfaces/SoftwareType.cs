/*
 * Declares two enums without explicit values, so members number from zero: SoftwareType.None is 0,
 * while TestResult.Pass is 0 and None is 3.
 */
using JalveLor.Linking;
using Newtonsoft.Json.Linq;
using JalveLor.Bundle;

namespace JalveLor.Interfaces
{
    public enum SoftwareType{
        None,
        Main,
        MainLoader,
        SubDevice,
        Mmi,
        MmiLoader,
        Ultrasonic,
        UltrasonicLoader,
        Tracker,
        TrackerLoader,
        Bluetooth,
        BluetoothLoader
    }

    public enum TestResult {
        Pass,
        Fail,
        Skipped,
        None
    }

}
