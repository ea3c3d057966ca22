/*
 * Holds a name/value pair for form fields and a flag set of user rights.
 */
namespace HSPI_ISYINSTEON
{
    public struct Pair
    {
        public string Name;
        public string Value;
    }

    public enum UserRight
    {
        User_Invalid = -1,
        User_Guest = (1 << 0),
        User_Admin = (1 << 1),
        User_Local = (1 << 2),
        User_Normal = (1 << 3),
        /// <summary>
        /// Local variants OR a role bit with User_Local, e.g. Guest_Local = 1 | 4 = 5.
        /// </summary>
        User_Guest_Local = (User_Guest | User_Local),
        User_Admin_Local = (User_Admin | User_Local),
        User_Normal_Local = (User_Normal | User_Local)
    }
}
