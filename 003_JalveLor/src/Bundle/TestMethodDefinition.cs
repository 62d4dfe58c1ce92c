/*
 * Names a test method through the constructor; Description is marked obsolete.
 */
using System;

namespace JalveLor.Bundle;

public class TestMethodDefinition {
    public TestMethodDefinition(string name) {
        Name = name;
    }

    public string Name { get; set; }

    [Obsolete("Do not use")]
    public string Description { get; set; }
}
