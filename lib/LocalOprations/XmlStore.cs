using System.Xml.Serialization;

namespace LocalOprations;

/// <summary>
/// Reads and writes the library's XML files, which sit beside the executable: one file per kind,
/// and per job where the kind belongs to a job.
/// </summary>
internal static class XmlStore
{
    public static string PathOf(string fileName) => Path.Combine(AppContext.BaseDirectory, fileName);

    /// <summary>
    /// Null when the file does not exist.
    /// </summary>
    public static T Load<T>(string fileName) where T : class
    {
        var path = PathOf(fileName);
        if (!File.Exists(path))
            return null;
        using var stream = File.OpenRead(path);
        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
    }

    public static void Save<T>(string fileName, T value)
    {
        using var stream = File.Create(PathOf(fileName));
        new XmlSerializer(typeof(T)).Serialize(stream, value);
    }
}
