/*
 * Declares the shared types the three log decoders use: the GenericLog interface they implement,
 * the structs their addData methods fill, and the enums that give meaning to the type, model,
 * mode, format and unit bytes in each record. The decoders fill these structs one field at a time,
 * so the byte order of a record is set by the sequence of reads in each addData, not by the struct
 * declarations. Each log-type enum uses 254 for corrupted and 255 for empty, and each isLogWritten
 * bounds valid codes by that enum's END member.
 */
using System;

namespace Z100MemModuleDownload
{
    public partial class LogData
    {
        /// <summary>
        /// Implemented by dou_log, event_log and param_log. getDateTime returns a parsed value only
        /// for records that pass the key and type checks and have a valid date; otherwise it
        /// returns default(DateTime).
        /// </summary>
        public interface GenericLog
        {
            DateTime getDateTime();
            bool isLogWritten();
            bool isCorrupted();
            string getLogName();
            string getLogMsg();
            string getLogCategoryString();
        }

        // Constant bytes in each log; key verifies the log is a written entry, type is 'this class' 
        //    converted into type T.  For Config Logs it is a config change.  For a Event log it is a event log.
        // The rest of the data are common entries shared between all 3 classes: timestamp, units)
        //  Note: The order of these strucs must match how Z100 Code writes logs.  eVision Code's 
        //    ReadLogFromDevice() handles how to count the memory in logpages

        public struct alarm_t
        {
            /// <summary>
            /// This struct is not read by the decoders.
            /// </summary>
            public byte alarm_cfg;
        }
        /// <summary>
        /// Filled from one mask byte in param_log.addData, one field per bit in declaration order,
        /// from bit 0 (output_enabled) to bit 7 (odorant_output_enabled).
        /// </summary>
        public struct alarm_bools_t
        {
            public bool output_enabled;
            public bool normally_closed;
            public bool battery_enabled;
            public bool sol_enabled;
            public bool flow_enabled;
            public bool lossofflow_enabled;
            public bool lowflow_enabled;
            public bool odorant_output_enabled;
        }
        /// <summary>
        /// Holds the timestamp fields in the order they are stored in each record: five single
        /// bytes followed by a 16-bit year. The decoders pass them to the DateTime constructor,
        /// which rejects out-of-range values.
        /// </summary>
        public struct datetime_t
        {
            public byte sec;
            public byte min;
            public byte hrs;
            public byte day;
            public byte month;
            public ushort year;
        };
        public enum enum_date_formats_t
        {
            DATEFMT_YYYYMMDD,
            DATEFMT_DDMMYYYY,
            DATEFMT_MMDDYYYY,
            DATEFMT_END
        };
        public enum enum_eepage_t
        {
            EE_PAGE_INACTIVE,					// eePage different than default/active; reset
            EE_PAGE_ACTIVE = 0xa5,              // eePage is default/active; do nothing
            EE_PAGE_RESET = 0xff                // new controller - erased eePage
        };
        public enum enum_inhibit_cfg_t
        {
            INHIBIT_OFF,                        // remote inhibit disabled; NOT paused and ignore remote inhibit
            INHIBIT_DPS,                        // remote inhibit pause; paused when inhibit is active
            INHIBIT_NBS,                        // NBS Special mode where after start it wont pause 
            INHIBIT_END
        };
        /// <summary>
        /// The caller supplies the model to addData because it is not read from the record;
        /// param_log uses it to decide which columns show NA.
        /// </summary>
        public enum enum_model_t
        {
            MODEL_LVO,                          // Low Vapor Only
            MODEL_DYNAPAK,                      // Dynapak
            MODEL_CYCLONE,                      // Cyclone
            MODEL_LVO_NO_SWITCH,                // Low Vapor Pressure Only - no flow switch
            MODEL_END
        };
        public enum enum_oper_mode_t
        {
            MODE_TIMER,                         // basic operation
            MODE_COUNTER,                       // uses divider to determine injection rate
            MODE_PROPTOFLOW,                    // proportional to flow using mls flow meter
            MODE_END
        };
        public enum enum_time_formats_t
        {
            TIMEFMT_24HR,
            TIMEFMT_12HR,
            TIMEFMT_END
        }
        /// <summary>
        /// The conversion getters test only for METRIC, so any other value, including a stray byte,
        /// takes the English branch.
        /// </summary>
        public enum enum_units_t
        {
            ENGLISH,
            METRIC
        };
        /// <summary>
        /// Stored as one byte in parameter records; param_log.getPumpDisplacementString maps each
        /// member to its display text.
        /// </summary>
        public enum pump_displacement_enum
        {
            SPACER_02,
            SPACER_04,
            SPACER_06,
            SPACER_1,
            SPACER_14,
            SPACER_END
        };
        /// <summary>
        /// Holds the decoded configuration values in the order they are read. The double fields
        /// hold already-scaled values despite their x100-style suffixes, while the ushort and byte
        /// fields hold raw numbers.
        /// </summary>
        public struct z65cfg_t
        {
            public double cycle_time_min_x100;
            public ushort count_divider;
            public double odorant_density_lb_g_x100;
            public pump_displacement_enum pumpdisplacement;
            public ushort back_pressure;
            public double injectionRate_lb_mcf_x100;
            /// <summary>
            /// These two fields are raw ADC readings; param_log judges calibration status against
            /// fixed inclusive ranges.
            /// </summary>
            public ushort flow_zero_adc;
            public ushort flow_max_adc;
            public double max_flow_rate_mcf_hr_x10000;

            public byte low_flow_shutoff_percent;
            public double loss_of_flow_min_x100;
            public ushort alarm_diff_threshold;
            public enum_oper_mode_t oper_mode;

            public enum_date_formats_t date_fmt;
            public enum_time_formats_t time_fmt;
            public enum_inhibit_cfg_t inhibit_cfg;
            public alarm_bools_t alarm_bools;
            public bool count_ActiveHigh_cfg;
            public bool continue_op_onboot;
            public bool running_status;
            public enum_units_t units_cfg;
            public double initial_time_min_x100;
            public ushort totalizer_year;
            public byte totalizer_month;
            public byte totalizer_day;
            public byte loss_of_flow_percent;
            public byte initial_flow_percent;
            public double alarm_output_mass_x100000;
        }

        // Note event log index is too short for all the alarm conditions plus.  for the future, just the active alarms will be available.
        // 14 bytes + 2 byte volatage*10 = 16bytes
        public struct Alarm_Info_s
        {
            /// <summary>
            /// The four mask bytes are copied unchanged from offsets 9 to 12 of an event record.
            /// </summary>
            public byte EnabledMask;
            public byte ModeMask;
            public byte OutputMask;
            public byte Alarm_Active_Mask;
        }
        public enum ALARM_TYPES
        {
            BATTERY_ALARM,
            SOL_ALARM,
            FLOW_ALARM,
            LOSSOFFLOW_ALARM,
            LOWFLOW_ALARM,
            TEST_ALARM,
            END_ALARMS
        }
        /// <summary>
        /// The numeric values are the type bytes written in event records. event_log.isLogWritten
        /// accepts codes below 24 and 254, so a new code needs a value below LOG_EVENTS_ALARM_END
        /// and a case in getLogMsg.
        /// </summary>
        public enum LOG_EVENTS_ENUM
        {
            LOG_EVENTS_EVENT_BEGIN = 0,

            LOG_EVENTS_TOTALIZER_RESET = 1,
            LOG_EVENTS_DOU_RESET = 2,
            LOG_EVENTS_PUMP_COUNT_RESET = 3,

            LOG_EVENTS_POWERON = 4,
            LOG_EVENTS_START = 5,
            LOG_EVENTS_TESTPUMPSTART = 6,

            LOG_EVENTS_STOP = 7,
            LOG_EVENTS_INHIBIT_ON = 8,
            LOG_EVENTS_INHIBIT_OFF = 9,

            LOG_EVENTS_LOSS_OF_FLOW_SET = 10,
            LOG_EVENTS_LOSS_OF_FLOW_CLEAR = 11,
            LOG_EVENTS_LOW_BAT_SET = 12,
            LOG_EVENTS_LOW_BAT_CLEAR = 13,
            LOG_EVENTS_SOL_SET = 14,
            LOG_EVENTS_SOL_CLEAR = 15,
            LOG_EVENTS_FLOW_DIFF_SET = 16,
            LOG_EVENTS_FLOW_DIFF_CLEAR = 17,
            LOG_EVENTS_LOW_FLOW_SET = 18,
            LOG_EVENTS_LOW_FLOW_CLEAR = 19,
            LOG_EVENTS_ALARM_OUTPUT_SET = 20,
            LOG_EVENTS_ALARM_OUTPUT_CLEAR = 21,

            LOG_EVENTS_TIMECHANGING = 22,
            LOG_EVENTS_TIMECHANGED = 23,

            LOG_EVENTS_ALARM_END = 24,
            /// <summary>
            /// Equal to LogData.CORRUPTED_VALUE; the decoders also assign it themselves when the
            /// type bytes disagree or the date fails to parse.
            /// </summary>
            LOG_EVENTS_CORRUPTED = 254,
            LOG_EVENTS_EMPTY = 255
        };
        /// <summary>
        /// The numeric values are the type bytes in parameter records; codes 0 to 62 and 254 pass
        /// param_log.isLogWritten.
        /// </summary>
        public enum LOG_CONFIG_ENUM
        {
            LOG_CONFIG_CONFIG_CHANGE_BEGIN = 0,
            // Model Changes
            LOG_CONFIG_RESET = 1,
            LOG_CONFIG_LVOSET = 2,
            LOG_CONFIG_LVONOSWITCHSET = 3,
            LOG_CONFIG_DYNAPAKSET = 4,
            LOG_CONFIG_CYCLONESET = 5,

            LOG_CONFIG_FLOW_PER_STROKE_CHANGE = 6,
            LOG_CONFIG_INITIAL_STROKE_RATE_CHANGE = 7,
            LOG_CONFIG_INITIAL_FLOW_PERCENT_CHANGE = 8,
            LOG_CONFIG_LOW_FLOW_SHUTOFF_ALARM_ON = 9,
            LOG_CONFIG_LOW_FLOW_SHUTOFF_ALARM_OFF = 10,
            LOG_CONFIG_LOSS_OF_FLOW_ALARM_ON = 11,
            LOG_CONFIG_LOSS_OF_FLOW_ALARM_OFF = 12,
            LOG_CONFIG_SOL_ALARM_ON = 13,
            LOG_CONFIG_SOL_ALARM_OFF = 14,
            LOG_CONFIG_BAT_ALARM_ON = 15,
            LOG_CONFIG_BAT_ALARM_OFF = 16,
            LOG_CONFIG_DIFF_ALARM_ON = 17,
            LOG_CONFIG_DIFF_ALARM_OFF = 18,
            LOG_CONFIG_DIFF_THRESHOLD_CHANGE = 19,
            LOG_CONFIG_ALARM_RELAY_DIR_NOPEN = 20,
            LOG_CONFIG_ALARM_RELAY_DIR_NCLOSED = 21,
            LOG_CONFIG_ALARM_OUTPUT_ENABLED = 22,
            LOG_CONFIG_ALARM_OUTPUT_DISABLED = 23,
            LOG_CONFIG_UNIT_ENGLISH = 24,
            LOG_CONFIG_UNIT_METRIC = 25,
            LOG_CONFIG_CONTINUE_ON_BOOT_ON = 26,
            LOG_CONFIG_CONTINUE_ON_BOOT_OFF = 27,
            LOG_CONFIG_TARGET_INJECTIONRATE_CHANGE = 28,
            LOG_CONFIG_LOSS_OF_FLOW_TIMEOUT_CHANGE = 29,
            LOG_CONFIG_LOSS_OF_FLOW_PERCENT_CHANGE = 30,
            LOG_CONFIG_LOW_FLOW_SHUTOFF_PERCENT_CHANGE = 31,
            LOG_CONFIG_MAXFLOWRATE_CHANGE = 32,
            LOG_CONFIG_FLOWSPAN_CHANGE = 33,
            LOG_CONFIG_FLOWSPAN_CALIBRATED = 34,
            LOG_CONFIG_FLOWSPAN_RESET = 35,
            LOG_CONFIG_FLOWZERO_CHANGE = 36,
            LOG_CONFIG_FLOWZERO_CALIBRATED = 37,
            LOG_CONFIG_FLOWZERO_RESET = 38,
            LOG_CONFIG_CYCLE_TIME_CHANGE = 39,
            LOG_CONFIG_COUNTDIVIDER_CHANGE = 40,
            LOG_CONFIG_DENSITY_CHANGE = 41,
            LOG_CONFIG_COUNTPIN_SSR = 42,
            LOG_CONFIG_COUNTPIN_VOLTAGE = 43,
            LOG_CONFIG_MODE_TIMER = 44,
            LOG_CONFIG_MODE_COUNTER = 45,
            LOG_CONFIG_MODE_ANALOG = 46,
            LOG_CONFIG_ISRUNNING_ON = 47,
            LOG_CONFIG_ISRUNNING_OFF = 48,
            LOG_CONFIG_REMOTEINHIBIT_OFF = 49,
            LOG_CONFIG_REMOTEINHIBIT_ON = 50,
            LOG_CONFIG_DATEFORMAT_CHANGE = 51,
            LOG_CONFIG_TIMEFORMAT_CHANGE = 52,
            LOG_CONFIG_PUMPDISPLACEMENT_CHANGE = 53,
            LOG_CONFIG_BACKPRESSURE_CHANGE = 54,
            LOG_CONFIG_TIMECHANGING = 55,
            LOG_CONFIG_TIMECHANGED = 56,
            LOG_CONFIG_BATTERYHIGH_CHANGE = 57,
            LOG_CONFIG_BATTERYLOW_CHANGE = 58,

            LOG_CONFIG_ODORANT_OUTPUT_PULSE_CHANGE = 59,
            LOG_CONFIG_ODORANT_OUTPUT_PULSE_ENABLED = 60,
            LOG_CONFIG_ODORANT_OUTPUT_PULSE_DISABLED = 61,

            /* new state uses remote inhibit */
            LOG_CONFIG_REMOTEINHIBIT_NBS = 62,

            /// <summary>
            /// This is the exclusive upper bound in param_log.isLogWritten, so adding a code means
            /// raising this value as well.
            /// </summary>
            LOG_CONFIG_CONFIG_CHANGE_END = 63, // Max Value
            LOG_CONFIG_CORRUPTED = 254,
            LOG_CONFIG_EMPTY = 255
        };
        public enum LOG_DOU_ENUM
        {
            LOG_DOU_BEGIN = 0,
            LOG_DOUFS = 1,
            LOG_DOUNOFS = 2,
            LOG_DOUANALOGFS = 3,
            LOG_DOUANALOGNOFS = 4,
            LOG_DOUDYNAPAK = 5,
            LOG_DOUCYCLONE = 6,

            LOG_DOUTIMECHANGING = 7,
            LOG_DOUTIMECHANGED = 8,
            LOG_DOU_CORRUPTED = 254,
            /// <summary>
            /// Declared after LOG_DOU_CORRUPTED, but its value 9 is what dou_log.isLogWritten
            /// compares against, so only codes 0 to 8 and 254 are accepted.
            /// </summary>
            LOG_DOU_END = 9,
            LOG_DOU_EMPTY = 255
        };

        /// <summary>
        /// Passed into param_log.addData and kept with each record rather than decoded from the
        /// record bytes.
        /// </summary>
        public struct BatteryCalibrationConfig_t
        {
            public ushort battery_low_adc;
            public ushort battery_high_adc;
            public ushort production_420_zero;
            public ushort production_420_span;
            public ushort temp_sensor_22C;
        };

        /// <summary>
        /// For ProductSelection dialog
        /// </summary>
        public struct ProductSelectionConfig
        {
            public enum_model_t model;
            public uint SN;
            public enum_eepage_t eepage;
        }

        /// <summary>
        /// DOU Log
        /// </summary>
        public struct DOU_Data
        {
            /// <summary>
            /// Filled by dou_log.addData in declaration order. The volume and mass fields hold
            /// scaled values (divided by 100000 and 1000000), while flow is stored unscaled in
            /// cubic feet.
            /// </summary>
            public uint DailyStrokesSignaled;
            public uint DailyStrokesSensed;
            public double DailyVolume_cc_x100000;
            public double DailyTotal_flow_cf;
            public double DailyMass_lb_x1000000;
        }
    }
}
