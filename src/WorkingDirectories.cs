/*
 * Keeps the containers folder path and the extracted-files folder path. Construction creates
 * either folder when it is missing, so both exist once the object is built.
 */
using System.IO;

class WorkingDirectories
{
    public string PrimaryPath { get; private set; }
    public string SecondaryPath { get; private set; }

    public WorkingDirectories(string pathToContainers, string pathToExtracted)
    {
        // Paths are stored exactly as passed in.
        PrimaryPath = pathToContainers;
        SecondaryPath = pathToExtracted;

        if (!Directory.Exists(pathToContainers))
            Directory.CreateDirectory(pathToContainers);
        if (!Directory.Exists(pathToExtracted))
            Directory.CreateDirectory(pathToExtracted);
    }

    public BeatmapTorrent ResolveBeatmap(string songname)
    {
        string containerPath = songname + @".osz2";
        return null;
    }
}
