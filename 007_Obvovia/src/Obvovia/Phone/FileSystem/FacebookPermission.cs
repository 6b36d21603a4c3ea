/*
 * Three audience choices, numbered 0 for Public through 2 for OnlyMe.
 */
namespace Obvovia.Phone.FileSystem
{
    public enum FacebookPermission
    {
        Public = 0,
        Friends = 1,
        OnlyMe = 2
    }
}
