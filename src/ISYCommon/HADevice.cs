/*
 * Declares an empty public device class with only a parameterless constructor.
 */
namespace ISYCommon
{
    public class HADevice
    {
        public HADevice()
        {
        }
    }
}
