/*
 * Declares the four corners in the mset namespace, numbered 0 through 3.
 */
namespace mset
{
public enum Corner {
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}
};
