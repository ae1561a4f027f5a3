using System;

namespace Z100MemModuleDownload
{
    public partial class LogData
    {
        /// <summary>
        /// A record counts as written only when its second byte equals this key; erased or partly
        /// written memory fails this test.
        /// </summary>
        private const byte GOOD_KEY = 18;
        public const int CORRUPTED_VALUE = 254;
        public const int EVENT_LOG_SIZE = 16;
        /// <summary>
        /// Event records occupy 7936 slots of 16 bytes from address 4096, so the log ends at 4096 +
        /// 7936 * 16 = 131072, which is exactly PARAM_LOG_START.
        /// </summary>
        public const int EVENT_LOG_START = 4096;
        public const int EVENT_LOG_COUNT = 7936;

        public const int PARAM_LOG_SIZE = 64;
        /// <summary>
        /// Parameter records occupy 3072 slots of 64 bytes, so the log ends at 131072 + 3072 * 64 =
        /// 327680, which is exactly DOU_LOG_START.
        /// </summary>
        public const int PARAM_LOG_START = 131072;
        public const int PARAM_LOG_COUNT = 3072;

        public const int DOU_LOG_SIZE = 32;
        /// <summary>
        /// Daily records occupy 2048 slots of 32 bytes, so the log ends at 327680 + 2048 * 32 =
        /// 393216.
        /// </summary>
        public const int DOU_LOG_START = 327680;
        public const int DOU_LOG_COUNT = 2048;

        // A log index can calculate which record it is using the address start, the total amount(count) of
        //   records it can hold, and the fixed size of the log.
        // Easy to calculate using the index instead of the address
        // Check and increment index functions will take care of being smart about incrementing the index and resettig to
        //   back start of the log if the index goes over its total count.

        public static void check_event_index(ref uint index)
        {
            // Any index at or past the count wraps to slot 0, not to count minus one, so an index
            // far out of range also restarts at the first record.
            if (index >= EVENT_LOG_COUNT)
            {
                index = 0;
            }
        }
        public static void check_param_index(ref uint index)
        {
            if (index >= PARAM_LOG_COUNT)
            {
                index = 0;
            }
        }
        public static void check_dou_index(ref uint index)
        {
            if (index >= DOU_LOG_COUNT)
            {
                index = 0;
            }
        }
        public static uint get_event_address(uint index)
        {
            // Index 2 maps to 2 * 16 + 4096 = 4128. The index is not range checked here, so run it
            // through check_event_index first.
            return ((index) * EVENT_LOG_SIZE + EVENT_LOG_START);
        }
        public static uint get_param_address(uint index)
        {
            return ((index) * PARAM_LOG_SIZE + PARAM_LOG_START);
        }
        public static uint get_dou_address(uint index)
        {
            return ((index) * DOU_LOG_SIZE + DOU_LOG_START);
        }
        public static uint inc_event_index(uint index)
        {
            index += 1;
            check_event_index(ref index);
            return index;
        }
        public static uint inc_param_index(uint index)
        {
            index += 1;
            check_param_index(ref index);
            return index;
        }
        public static uint inc_dou_index(uint index)
        {
            index += 1;
            check_dou_index(ref index);
            return index;
        }

        // since data is a pointer, increment reference, use the data and increment, then return the byte
        private static byte get_config_byte(byte[] data, ref uint index)
        {
            // Each reader advances the caller's offset by the number of bytes it consumed, so the
            // order of calls in addData defines the record layout.
            byte val = data[index];
            index += 1;
            return val;
        }

        private static ushort get_config_uint16(byte[] data, ref uint index)
        {
            // BitConverter follows the host byte order, which is little endian on the platforms
            // .NET Framework runs on. The device records are read as little endian.
            ushort val = BitConverter.ToUInt16(data, (int)index);
            index += 2;
            return val;
        }

        private static uint get_config_uint32(byte[] data, ref uint index)
        {
            uint val = BitConverter.ToUInt32(data, (int)index);
            index += 4;
            return val;
        }
    }
}
