/*
 * Size and creation and last-write times of a stored file, as returned by GetFileProperties.
 */
using System;

namespace JalveLor.Robotics.Cloud.Lona
{
    public class CloudFileItem 
    {
        public long Size { get; set; }

        public DateTimeOffset LastModified { get; set; }

        public DateTimeOffset Created { get; set; }
    }
    
}
