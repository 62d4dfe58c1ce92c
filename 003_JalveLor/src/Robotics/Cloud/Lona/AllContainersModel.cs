/*
 * Holds the container array that LonaService deserializes from the active-listing response.
 */
namespace JalveLor.Robotics.Cloud.Lona
{
    public class AllContainersModel
    {
        public ContainerModel[] Containers { get; set; }
    }
}
