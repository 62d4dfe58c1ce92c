/*
 * Plain data holder pairing an image source and grouped names with a Generation and a media index
 * that starts at 0.
 */
using JalveLor.Robotics.Enumerations;

namespace Robotics.ConsumerProgramming.Models;

public class MediaListItem
{
    public string? ImageSource { get; set; }
    public string? GroupedNames { get; set; }
    public Generation Generation { get; set; }
    public int MediaIndex { get; set; } = 0;
}
