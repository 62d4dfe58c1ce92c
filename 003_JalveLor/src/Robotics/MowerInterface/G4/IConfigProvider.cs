/*
 * Internal contract that asynchronously fills base configuration for a node from its
 * BaseBoardInfo.
 */
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G4
{
    internal interface IConfigProvider
    {
        Task PopulateBaseConfigForBoard(IMowerNode node, BaseBoardInfo info);
    }
}
