/*
 * An asset, creatable from the Create menu, holding values meant for the Xcode project's
 * info.plist.
 */
using UnityEngine;

[CreateAssetMenu]
public class XcodePlist : ScriptableObject
{
    [Header("Add data [info.plist] in Xcode")]
    public string PhotoLibraryUsageDescription = "Request permission access gallery to save image";
    public bool AppUsesNonExemptEncryption;

}
