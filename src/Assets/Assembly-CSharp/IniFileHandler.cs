/*
 * Lazily loads one shared SharpConfig configuration from tmp.cfg under the persistent data path,
 * or starts an empty one, and writes it back in binary on request; GetIniFile must run first,
 * since it alone sets the path.
 */
using UnityEngine;

using System.IO;
using SharpConfig;

public class IniFileHandler : MonoBehaviour
{
    public static string CONFIG_PATH;
    public static Configuration iniFile;
    public static Configuration GetIniFile()
    {
        // Later calls return the cached instance without touching the disk.
        if(iniFile != null)
        {
            return iniFile;
        }
        CONFIG_PATH = Application.persistentDataPath + "/tmp.cfg";
        Debug.Log(CONFIG_PATH);

        if (new FileInfo(CONFIG_PATH).Exists)
        {
            Debug.Log("file exist");
            iniFile = Configuration.LoadFromBinaryFile(CONFIG_PATH);
        }
        else
        {
            Debug.Log("no file");
            iniFile = new Configuration();
        }

        return iniFile;

    }

    public static void SaveIniFile() {
        // Nothing is written if the configuration was never loaded.
        if(iniFile == null)
        {
            return;
        }
        iniFile.SaveToBinaryFile(CONFIG_PATH);
    }
}
