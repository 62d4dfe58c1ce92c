/*
 * A LoopSensor that adds nothing of its own and passes every constructor argument unchanged to its
 * base.
 */
using static JalveLor.Robotics.MowerInterface.SendHelper;
using System;

namespace JalveLor.Robotics.MowerInterface.G4;

public class IndependentLoopSensor(SendHelper sendHelper,MowerNode mowerNode, int sensorIndex, bool cacheEnabled, TimeSpan expiresAfter) : LoopSensor(sendHelper,mowerNode,sensorIndex,cacheEnabled, expiresAfter);
