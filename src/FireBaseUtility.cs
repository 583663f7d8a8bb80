using UnityEngine;

/// <summary>
/// Push messages through Firebase Cloud Messaging. Firebase is not part of this build, so creating
/// the utility only records that this messenger was chosen.
/// </summary>
public class FireBaseUtility
{
    public FireBaseUtility()
    {
        Debug.Log("FireBase: messaging not available in this build");
    }
}
