/*
 * Holds a mower-side relative path with forward slashes and no leading slash, where the empty
 * string is the root. It can be built from a raw string or from a computer file path relative to a
 * base directory, and it can list the file's ancestor directories.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace Robotics.DemoMower.RalretraManagers.FileSystem;

internal readonly record struct MowerPath
{
  private MowerPath(string path) {
    // Blank input or a lone "/" becomes the root.
    if (
      string.IsNullOrWhiteSpace(path)
      || (path is { Length: 1 } && path[0] == PathSeparator)
    ) {
      path = RootPath;
    }

    Path = path.Trim().Replace('\\', '/').TrimStart('/');
  }

  private const char PathSeparator = '/';
  private const string RootPath = "";
  public string Path { get; }

  public static MowerPath Root { get; } = new(RootPath);

  public static explicit operator MowerPath(string rawMowerFilePath) {
    return new MowerPath(rawMowerFilePath);
  }

  public static MowerPath MakeMowerFilePath(
    string computerBasePath,
    ComputerFilePath computerFilePath
  ) {
    var baseDirectoryInfo = new DirectoryInfo(computerBasePath);
    var fileInfo = new FileInfo(computerFilePath.Path);
    // The base directory's full path is cut out of the file's full path, leaving the relative
    // part.
    return new MowerPath(
      fileInfo.FullName.Replace(baseDirectoryInfo.FullName, "")
        .Replace('\\', '/')
        .TrimStart('/')
    );
  }

  /// <summary>
  /// Returns each ancestor prefix, shortest first; for example, "a/b/c.txt" yields "a" and "a/b",
  /// and the root yields an empty array.
  /// </summary>
  public MowerPath[] GetDirectoryPaths() {
    var pathParts = Path.Split('/');
    var topLevelDirectoryNames = pathParts.Take(pathParts.Length - 1).ToArray();
    var array = new MowerPath[topLevelDirectoryNames.Length];
    var directoryPath = new StringBuilder();
    for (var i = 0; i < topLevelDirectoryNames.Length; i++) {
      var topLevelDirectoryName = topLevelDirectoryNames[i];
      directoryPath.Append(topLevelDirectoryName);
      array[i] = new MowerPath(directoryPath.ToString());
      directoryPath.Append('/');
    }

    return array;
  }

  public bool StartsWith(MowerPath filter) {
    // The root filter matches every path.
    return filter == Root || Path.StartsWith(filter.Path);
  }

  public override string ToString() {
    return Path;
  }
}
