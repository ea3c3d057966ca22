/*
 * Pairs a user's name with that user's UserRight value.
 */
using ISYCommon;

namespace HSPI_ISYINSTEON
{
    public class HSUser
    {
        public string UserName;
        public UserRight Rights;
    }
}
