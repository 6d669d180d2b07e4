/*
 * Enumerates four directions, numbered 0 to 3 in declaration order.
 */
namespace soldaRo.Models
{
    public enum DirectionType
    {
        Left,
        Right,
        Up,
        Dowm
    }
}
