/*
 * Holds a file name and a method name as two plain strings.
 */
namespace JalveLor.Bundle;

public class ScriptInfo {
    public string File { get; set; }
    public string Method { get; set; }
}
