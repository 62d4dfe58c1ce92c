using Robotics.ConsumerProgramming.DemoMower.Models;
using Robotics.ConsumerProgramming.DemoMower.Models.Belbevex;
using NotSupportedP16 = Robotics.ConsumerProgramming.DemoMower.Models.NotSupported.P16;

namespace Robotics.ConsumerProgramming.DemoMower;

/// <summary>
/// Provides conversion method between model id and model type.
/// </summary>
public static class ModelMapper
{
    /// <summary>
    /// Tries to convert the model id to the corresponding model type.
    /// </summary>
    /// <param name="modelId">The model as a string.</param>
    /// <param name="mowerModel">OUT: The correspondeing model is set.</param>
    /// <returns>Returns true if the mapping succeed, otherwise false.</returns>
    public static bool TryMapModel(string modelId, out MowerModelBase mowerModel)
    {
        // Ids are case-sensitive, so "p005" does not map to a model.
        switch (modelId)
        {
            case "P005":
                mowerModel = new P005();
                break;

            case "P16":
                mowerModel = new NotSupportedP16();
                break;

            default:
                mowerModel = null;
                break;
        }

        return mowerModel != null;
    }
}
