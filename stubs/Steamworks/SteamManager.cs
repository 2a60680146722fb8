// Stand-in for the Steamworks.NET SteamManager helper (not Steam): Steam is never initialized and no DLC is owned here.
using System.Collections.Generic;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    /// <summary>DLCs the store reports as owned: empty, unless a test adds one.</summary>
    public static readonly HashSet<string> OwnedDlcs = new HashSet<string>();

    public static bool Initialized => false;

    public static bool IsDlcOwned(string dlc) => OwnedDlcs.Contains(dlc);
}
