/*
 * Each member's value equals the number in its name. The first group is 0 plus the squares from 1
 * to 144, and the later group adds 132, 8, 10 and 13, so a cast to int returns that number.
 */
namespace VMS.CustomizeUtility.DisplayGrid
{
    public enum eSpiltMode
    {
        split_0 = 0,
        split_1 = 1,
        split_4 = 4,
        split_9 = 9,
        split_16 = 16,
        split_25 = 25,
        split_36 = 36,
        split_49 = 49,
        split_64 = 64,
        split_81 = 81,
        split_100 = 100,
        split_121 = 121,
        split_144 = 144,

        // For Build-in Layout
        split_132 = 132,
        split_8 = 8,
        split_10 = 10,
        split_13 = 13,
    }
}
