/*
 * Twenty-two platforms numbered 0 to 21 in declaration order; names are unsorted, so appending
 * keeps existing numbers.
 */
namespace JalveLor.Robotics.Enumerations;

public enum Platform
{
    P0,
    P01F,
    P01M,
    P02,
    P03,
    P1,
    P12,
    P15,
    P2,
    P2C,
    P25,
    P2Z,
    P16,
    P3,
    P21,
    P005H,
    P005,
    P14,
    P17,
    P22,
    P21NA,
    P005GA
}
