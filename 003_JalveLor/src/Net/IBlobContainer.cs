using System;
using System.IO;
using System.Threading.Tasks;

namespace JalveLor.Net
{
    /// <summary>
    /// The upload is refused if the blob name is already in use in this container.
    /// </summary>
    public interface IBlobContainer
    {
        /// <summary>
        /// Upload a blob to a container with the given name provided the name is not already in use on the given container
        /// </summary>
        /// <param name="name">name of the blob within the container in the form: [virtual dir/]fileName</param>
        /// <param name="content">The stream containing the content of the file</param>
        /// <returns>the url of the newly uploaded file</returns>
        Task<Uri> UploadAsync(string name, Stream content);
    }
}
