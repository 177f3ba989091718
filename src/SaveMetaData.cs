using System.Collections.Generic;
using pellaNo.Objects;

/// <summary>
/// Saved Meta Data.  Used to read and store data in memory about the game world and the save file.
/// This class is loaded in the first save-file read and must be immediately available.
/// There's a serious chance of breaking the entire persistence layer of the game here.
/// </summary>
public class SaveMetaData : gtSaveMetaData
{
    /// <summary>
    /// Restores metadata from a dictionary read from disk.
    /// </summary>
    public SaveMetaData(Dictionary<string, object> newDic) : base(newDic)
    {
    }

    /// <summary>
    /// Only warns on a version other than 1; the save is still built.
    /// </summary>
    public SaveMetaData(string uniqueId, int version) : base(uniqueId, version)
    {
        if (version != 1)
        {
            gtLogger.LogWarning("Save", "A Save Data Meta File's version is different then the golbal save version ({0} is version {1})", uniqueId, version);
        }
    }
}
