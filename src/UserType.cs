/*
 * Lists five user types, valued 0 to 4, with Guest as 0 and the default.
 */
namespace VMS
{
    public enum UserType
    {
        Guest,
        Admin,
        SuperAdmin,
        NewCreated,
        Error
    }
}
