/*
 * Bit flags for optional feature areas: each member is a distinct power of two, from 1 up to
 * 2097152, so any set of features combines into one integer with bitwise OR.
 */
using System;

[Flags]
internal enum ExtendedFeatures
{
    Overlay = 1,

    Ticker = 2,

    Scoreboard = 4,

    TimeNet = 8,

    Printer = 16,

    Clock = 32,

    BahnradVideowall = 64,

    Sensor = 128,

    Recorder = 256,

    Gate = 512,

    Wind = 1024,

    Camera = 2048,

    Display = 4096,

    Network = 8192,

    Backup = 16384,

    Archive = 32768,

    Lighting = 65536,

    IDCam = 131072,

    Sound = 262144,

    Lane = 524288,

    Photofinish = 1048576,

    Scale = 2097152
}
