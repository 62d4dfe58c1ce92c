/*
 * Holds LogUri, which LogStorageManager appends to the viewer URL after uploads.
 */
namespace JalveLor.Robotics.Cloud.LogWeb
{
    public class UploadResult
    {
        public string LogUri { get; set; }
    }
}
