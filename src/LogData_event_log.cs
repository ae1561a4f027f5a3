/*
 * Decodes one 16-byte event record from a memory image into an event_log and turns its type byte
 * into a readable message. addData reads the type, key, timestamp, four alarm mask bytes, a
 * battery voltage and the trailing type copy, in that order. It then runs isLogWritten to check
 * the key and the two type bytes before building a DateTime. getLogMsg, getDateTime and
 * getBatteryVoltage report meaningful values only after that sequence has run.
 */
using System;

namespace Z100MemModuleDownload
{
    public partial class LogData
    {
        /// <summary>
        /// Implements GenericLog for event records. A new instance has key 0, so it reads as
        /// unwritten until addData runs.
        /// </summary>
        public class event_log : GenericLog
        {

            /// <summary>
            /// Set from the addData argument; no method of this class reads it.
            /// </summary>
            private enum_model_t model;
            private LOG_EVENTS_ENUM type1;
            private byte key;
            private datetime_t date;
            private Alarm_Info_s alarm;
            private double battery_voltage;
            private LOG_EVENTS_ENUM type2;

            // to make my life easier convert all the time into a datetime object
            private DateTime datetime_parsed;

            /// <summary>
            /// Only the local copy of index advances. The record spans EVENT_LOG_SIZE (16) bytes,
            /// with type2 in its last byte at offset 15.
            /// </summary>
            public void addData(byte[] data, uint index, enum_model_t _model)
            {
                model = _model;
                // The type byte is cast without a range check; isLogWritten decides afterwards
                // whether the value is acceptable.
                type1 = (LOG_EVENTS_ENUM)get_config_byte(data, ref index);
                key = get_config_byte(data, ref index);
                date.sec = get_config_byte(data, ref index);
                date.min = get_config_byte(data, ref index);
                date.hrs = get_config_byte(data, ref index);
                date.day = get_config_byte(data, ref index);
                date.month = get_config_byte(data, ref index);
                // The two-byte year is read in the host's byte order through BitConverter.
                date.year = get_config_uint16(data, ref index);

                // Log size is 14 bytes
                // Note: From R&D, when this enum is enabled(on its own page), it is used as an index,
                // when setting the event log page 0 'no alarms' was disabled, and these enums were simply used as booleans
                // For this appliction, they are really being used as an index, and currently do not add any exrta information

                alarm.EnabledMask = get_config_byte(data, ref index);
                // The mask bytes are stored unchanged; nothing in this class splits them into
                // bits.
                alarm.ModeMask = get_config_byte(data, ref index);
                alarm.OutputMask = get_config_byte(data, ref index);

                // Added at a later date, Active Mask, fits inside log space, and makes sure the log is same size 
                alarm.Alarm_Active_Mask = get_config_byte(data, ref index);

                // Battery Volatage is 10th of mV
                battery_voltage = get_config_uint16(data, ref index) / 10000.0;
                // type2 must be read before isLogWritten runs below, since that check compares it
                // with type1.
                type2 = (LOG_EVENTS_ENUM)get_config_byte(data, ref index);

                // Make it easier, convert date into a date object
                if (isLogWritten())
                {
                    try
                    {
                        // Out-of-range date parts make the constructor throw. Only type1 is then
                        // set to LOG_EVENTS_CORRUPTED, which is the field isCorrupted and
                        // getLogMsg read, and datetime_parsed keeps its default.
                        datetime_parsed = new DateTime(date.year, date.month, date.day, date.hrs, date.min, date.sec);
                    }
                    catch
                    {
                        type1 = LOG_EVENTS_ENUM.LOG_EVENTS_CORRUPTED;
                    }
                }
            }

            /// <summary>
            /// Already divided by 10000 in addData, so a raw 36000 is returned as 3.6.
            /// </summary>
            public double getBatteryVoltage()
                => battery_voltage;
            /// <summary>
            /// Returns default(DateTime) unless the record passed isLogWritten and its date parsed.
            /// </summary>
            public DateTime getDateTime()
                => datetime_parsed;

            /// <summary>
            /// Accepts a record only when the key equals GOOD_KEY and type1 is below
            /// LOG_EVENTS_ALARM_END (24) or equals LOG_EVENTS_CORRUPTED. If the two type bytes
            /// differ, both are rewritten to corrupted and the method still returns true, so such
            /// records appear as corrupted entries rather than being dropped. For example, key 18
            /// with types 5 and 5 is a valid System Started entry, while type1 30 with key 18
            /// counts as unwritten.
            /// </summary>
            public bool isLogWritten()
            {
                if (key != GOOD_KEY)
                    return false;
                else if (type1 < LOG_EVENTS_ENUM.LOG_EVENTS_ALARM_END || type1 == LOG_EVENTS_ENUM.LOG_EVENTS_CORRUPTED)
                {
                    if (type1 != type2)
                    {
                        type1 = LOG_EVENTS_ENUM.LOG_EVENTS_CORRUPTED;
                        type2 = LOG_EVENTS_ENUM.LOG_EVENTS_CORRUPTED;
                    }
                    return true;
                }
                return false;
            }
            public bool isCorrupted()
                => type1 == LOG_EVENTS_ENUM.LOG_EVENTS_CORRUPTED;
            /// <summary>
            /// Gives the enum member name, or the number when the byte matches no member.
            /// </summary>
            public string getLogName()
                => type1.ToString();

            // Getters
            public string getLogMsg()
            {
                // Every branch, including default, assigns msg. LOG_EVENTS_EVENT_BEGIN (0) passes
                // isLogWritten but has no case, so like value 254 it reads as Log Entry Corrupted.
                string msg = "EMPTY";
                switch (type1)
                {
                    // Codes 1 to 23 each map to exactly one fixed string; no event message
                    // includes mask or voltage values.
                    case LOG_EVENTS_ENUM.LOG_EVENTS_TOTALIZER_RESET:
                        msg = "Totalizer Reset";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_DOU_RESET:
                        msg = "DOU Reset";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_PUMP_COUNT_RESET:
                        msg = "Pump Alarm Count Reset";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_POWERON:
                        msg = "Board Powered On";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_START:
                        msg = "System Started";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_TESTPUMPSTART:
                        msg = "System Started In Test State";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_STOP:
                        msg = "System Stopped";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_INHIBIT_ON:
                        msg = "Remote Inhibit Signal Active/System Paused";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_INHIBIT_OFF:
                        msg = "Remote Inhibit Signal Inactive/System Resuming";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_LOSS_OF_FLOW_SET:
                        msg = "Loss Of Flow Alarm Set";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_LOSS_OF_FLOW_CLEAR:
                        msg = "Loss Of Flow Alarm Cleared";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_LOW_BAT_SET:
                        msg = "Low Battery Alarm Set";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_LOW_BAT_CLEAR:
                        msg = "Low Battery Alarm Cleared";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_SOL_SET:
                        msg = "Solenoid Alarm Set";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_SOL_CLEAR:
                        msg = "Solenoid Alarm Cleared";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_FLOW_DIFF_SET:
                        msg = "Pump Alarm Set";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_FLOW_DIFF_CLEAR:
                        msg = "Pump Alarm Cleared";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_LOW_FLOW_SET:
                        msg = "Low Flow Alarm Set";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_LOW_FLOW_CLEAR:
                        msg = "Low Flow Alarm Cleared";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_ALARM_OUTPUT_SET:
                        msg = "Alarm Output On";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_ALARM_OUTPUT_CLEAR:
                        msg = "Alarm Output Off";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_TIMECHANGING:
                        msg = "Time Changing - Events";
                        break;
                    case LOG_EVENTS_ENUM.LOG_EVENTS_TIMECHANGED:
                        msg = "Time Changed - Events";
                        break;
                    default:
                        msg = "Log Entry Corrupted";
                        break;
                }
                return msg;
            }
            /// <summary>
            /// All event records share one category regardless of their type byte.
            /// </summary>
            public string getLogCategoryString()
                => "Event";
        }
    }
}
