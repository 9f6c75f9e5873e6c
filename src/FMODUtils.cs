/*
 * Lists the FMOD core system's playback and recording drivers as FMODDriver entries, and maps a
 * recording driver GUID back to its current index. Both lists start with a "Default" entry that
 * has an empty GUID and id -1. Both lists also leave out any driver whose name ends in
 * "[loopback]".
 */
using FMODUnity;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FMODUtils
{
    public static List<FMODDriver> GetOutputDrivers()
    {
        List<FMODDriver> drivers = new List<FMODDriver>
        {
            new FMODDriver("Default", Guid.Empty, -1)
        };

        RuntimeManager.CoreSystem.getNumDrivers(out int driversCount);

        for (int i = 0; i < driversCount; ++i)
        {
            RuntimeManager.CoreSystem.getDriverInfo(i,
                out string name,
                256,
                out Guid guid,
                out _,
                out _,
                out _);
            // Skipped loopback drivers leave gaps in the ids, because each kept entry stores its
            // FMOD index i rather than its position in the list.
            if (!name.EndsWith("[loopback]"))
            {
                drivers.Add(new FMODDriver(name, guid, i));
            }
        }

        return drivers;
    }

    public static List<FMODDriver> GetInputDrivers()
    {
        List<FMODDriver> drivers = new List<FMODDriver>
        {
            new FMODDriver("Default", Guid.Empty, -1)
        };

        RuntimeManager.CoreSystem.getRecordNumDrivers(out int driversCount, out _);

        for (int i = 0; i < driversCount; ++i)
        {
            RuntimeManager.CoreSystem.getRecordDriverInfo(i,
                out string name,
                256,
                out Guid guid,
                out _,
                out _,
                out _,
                out _);

            if (!name.EndsWith("[loopback]"))
            {
                drivers.Add(new FMODDriver(name, guid, i));
            }
        }

        return drivers;
    }

    /// <summary>
    /// The drivers are enumerated again on every call. An unknown GUID returns -1, the Default id.
    /// Guid.Empty also returns -1, because it matches the Default entry first.
    /// </summary>
    public static int GetInputDriverIdFromGuid(Guid guid)
    {
        foreach (FMODDriver driver in GetInputDrivers())
        {
            if (driver.guid == guid)
            {
                return driver.id;
            }
        }

        return -1;
    }
}

/// <summary>
/// Plain holder of a driver's display name, GUID and FMOD index, where -1 marks the Default entry.
/// </summary>
public class FMODDriver
{
    public string name;
    public Guid guid;
    public int id;

    public FMODDriver(string name, Guid guid, int id)
    {
        this.name = name;
        this.guid = guid;
        this.id = id;
    }
}
