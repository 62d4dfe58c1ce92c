/*
 * Carries what a test dialog shows: title, description, progress type, visibility, unique name and
 * a media resource.
 */
namespace JalveLor.TestSuite;

public class TestDialogArgs
{
    public string Title { get; set; }

    public string TestDescription { get; set; }

    public Interfaces.ProgressType ProgressType { get; set; }

    public bool Visible { get; set; }

    public string UniqueName { get; set; }
    public string MediaResource { get; set; }
}
