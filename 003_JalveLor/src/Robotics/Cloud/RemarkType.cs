/*
 * Two remark kinds: Information is 0 and the default, and Action is 1.
 */
using System;

namespace JalveLor.Robotics.Cloud
{
    public enum RemarkType
    {
        Information,
        Action
    }
}
