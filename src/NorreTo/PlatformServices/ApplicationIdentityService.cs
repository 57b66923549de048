/*
 * Device and build details: a description, operating system name, build version, and a device
 * class whose default is Unknown.
 */
using System;

namespace NorreTo.PlatformServices
{
    public enum DeviceType
    {
        Unknown,
        Mobile,
        Tablet,
        Desktop
    }

    public interface IApplicationIdentityService
    {
        string DeviceDescription { get; }

        string OperatingSystem { get; }

        Version BuildVersion { get; }

        DeviceType DeviceType { get; }
    }
}
