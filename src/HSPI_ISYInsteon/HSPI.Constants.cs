/*
 * Holds the shared constants and static fields of the HSPI plug-in class: command codes, I/O type
 * and UI control codes, error codes and capability bit flags, plus static references shared by
 * every instance. The class derives from MarshalByRefObject, so callers in another application
 * domain reach an instance through a proxy rather than a copy.
 */
using System;
using System.Collections;
using System.Timers;
using System.Security.Cryptography;

namespace HSPI_ISYINSTEON
{
    [Serializable()]
    public partial class HSPI : MarshalByRefObject
    {
        #region "Constant and Member data ..."
        /// <summary>
        /// Values 0 through 0xF follow the standard four-bit X10 function code order, while the
        /// codes from 0x10 upward lie outside that four-bit range.
        /// </summary>
        internal const short ALL_UNITS_OFF = 0;
        internal const short ALL_LIGHTS_ON = 0x1;
        internal const short UON = 0x2;
        internal const short UOFF = 0x3;
        internal const short UDIM = 0x4;
        internal const short UBRIGHT = 0x5;
        internal const short ALL_LIGHTS_OFF = 0x6;
        internal const short EXTENDED_CODE = 0x7;
        internal const short HAIL_REQUEST = 0x8;
        internal const short HAIL_ACK = 0x9;
        internal const short PRESET_DIM_1 = 0xA;
        internal const short PRESET_DIM_2 = 0xB;
        internal const short X_DATA_XFER = 0xC;
        internal const short STATUS_ON = 0xD;
        internal const short STATUS_OFF = 0xE;
        internal const short STATUS_REQUEST = 0xF;
        internal const short DIM_TO_OFF = 0x10;
        internal const short NO_X10 = 0x11;
        internal const short X10_ANY = 0x12;
        internal const short VALUE_SET = 0x13;
        internal const short IOTYPE_INPUT = 0;
        internal const short IOTYPE_OUTPUT = 1;
        internal const short IOTYPE_ANALOG_INPUT = 2;
        internal const short IOTYPE_VARIABLE = 3;
        internal const short IOTYPE_CONTROL = 4;
        internal const short UI_DROP_LIST = 1;
        internal const short UI_TEXT_BOX = 2;
        internal const short UI_CHECK_BOX = 3;
        internal const short UI_BUTTON = 4;
        internal const short UI_LABEL = 5;
        private const short ERR_NONE = 0;
        private const short ERR_SEND = 1;
        private const short ERR_INIT = 2;
        /// <summary>
        /// Each capability value is a distinct single bit, so they combine with bitwise OR and are
        /// tested with AND; for example CA_X10 | CA_IO gives 0x5.
        /// </summary>
        private const int CA_X10 = 0x1;
        private const int CA_IR = 0x2;
        private const int CA_IO = 0x4;
        private const int CA_SEC = 0x8;
        private const int CA_THERM = 0x10;
        internal const string VERSION_EXTRA = "Gold";

        private static IDictionaryEnumerator DStatsEnum;
        private static ISYCommon.isy m_isy_info;
        /// <summary>
        /// Static, so one application reference and one callback reference are shared by all HSPI
        /// instances in the process.
        /// </summary>
        public static Scheduler.hsapplication hs;
        public static Scheduler.clsHSPI callback;

        public const string IFACE_NAME = "ISY Insteon";
        public object StatusPageLink;

        public static short InterfaceVersion;
        #endregion

        /// <summary>
        /// Always reports true; no state affects it.
        /// </summary>
        public bool SupportsActionUI => true;

        private bool bg;
        private bool bh;
    }
}
