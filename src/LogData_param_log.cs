/*
 * Decodes one 64-byte parameter record, which holds a snapshot of the configuration fields, and
 * renders it as a message or as a table row. addData reads the record field by field into the
 * z65cfg_t struct, scales fixed-point values to doubles and unpacks the alarm bit mask. It then
 * checks the key and type bytes through isLogWritten and parses the timestamp. The formatting
 * getters read cfg and the stored model. getParameters takes the unit system from its caller,
 * while getLogMsg uses the units saved in the record. getParameterHeader and getParameters build
 * matching 29-column lists.
 */
using System;
using System.Collections.Generic;

namespace Z100MemModuleDownload
{
    public partial class LogData
    {
        /// <summary>
        /// Implements GenericLog for parameter records. The model set in addData decides which
        /// displacement and alarm columns show real values, and a new instance reads as unwritten
        /// because its key is 0.
        /// </summary>
        public class param_log : GenericLog
        {
            private enum_model_t model;
            private LOG_CONFIG_ENUM type1;
            private byte key;
            private datetime_t date;
            private z65cfg_t cfg;
            /// <summary>
            /// Holds the calibration values passed to addData exactly as given; they do not come
            /// from the record bytes.
            /// </summary>
            BatteryCalibrationConfig_t production_config;
            private LOG_CONFIG_ENUM type2;
            private DateTime datetime_parsed;

            /// <summary>
            /// The caller supplies the model and calibration data because neither is read from the
            /// record. index is copied, so only the local offset advances through the 64 bytes.
            /// </summary>
            public void addData(byte[] data, uint index, enum_model_t _model, BatteryCalibrationConfig_t _Prod_cfg)
            {
                model = _model;
                type1 = (LOG_CONFIG_ENUM)get_config_byte(data, ref index);
                production_config = _Prod_cfg;
                key = get_config_byte(data, ref index);
                date.sec = get_config_byte(data, ref index);
                date.min = get_config_byte(data, ref index);
                date.hrs = get_config_byte(data, ref index);
                date.day = get_config_byte(data, ref index);
                date.month = get_config_byte(data, ref index);
                // The nine header bytes (type, key, five date bytes and a two-byte year) occupy
                // offsets 0 to 8, so the configuration fields start at offset 9 with the four-byte
                // cycle time.
                date.year = get_config_uint16(data, ref index);

                // Cycle time is .01 min
                cfg.cycle_time_min_x100 = get_config_uint32(data, ref index) / 100.0;

                // But not in the eeprom, so will stay at fixed index.  Due to a oversight from R&D for the eVision Code.
                cfg.count_divider = get_config_uint16(data, ref index);

                //Density is .01 lb/gal
                cfg.odorant_density_lb_g_x100 = get_config_uint16(data, ref index) / 100.0;

                // However, this ended up being close to pretty useful, as it is now a space saver from 88 bytes to 80 bytes
                cfg.pumpdisplacement = (pump_displacement_enum)get_config_byte(data, ref index);

                // Back pressure is 1 psi, not used in method slection
                cfg.back_pressure = get_config_uint16(data, ref index);

                // Target Injection Rate is 0.01 lb/mcf
                cfg.injectionRate_lb_mcf_x100 = get_config_uint16(data, ref index) / 100.0;
                // The ADC calibration readings are kept raw and are judged later against fixed
                // ranges. Fields with _x100-style suffixes above already hold divided values: a
                // raw cycle time of 150 becomes 1.5 minutes, and a raw density of 830 becomes 8.3
                // lb/gal.
                cfg.flow_zero_adc = get_config_uint16(data, ref index);
                cfg.flow_max_adc = get_config_uint16(data, ref index);

                // Flow Rate could be very small - output as 10,000th due to display needing 3 digit precision at very small values
                //   example 3 MMCF/hr - never happens until method 1 is used, they were used to calculated the injection rate
                cfg.max_flow_rate_mcf_hr_x10000 = get_config_uint16(data, ref index) / 10000.0;

                // Just a 0-100 value
                cfg.low_flow_shutoff_percent = get_config_byte(data, ref index);

                // Displayed as 100th of a min
                cfg.loss_of_flow_min_x100 = get_config_uint16(data, ref index) / 100.0;

                // Pump Alarm Threshold, number of misses before alarming.
                cfg.alarm_diff_threshold = get_config_uint16(data, ref index);
                // The enum bytes are cast without range checks; values outside the enum reach the
                // getters' default branches and display as Unknown.
                cfg.oper_mode = (enum_oper_mode_t)get_config_byte(data, ref index);
                cfg.date_fmt = (enum_date_formats_t)get_config_byte(data, ref index);
                cfg.time_fmt = (enum_time_formats_t)get_config_byte(data, ref index);
                cfg.inhibit_cfg = (enum_inhibit_cfg_t)get_config_byte(data, ref index);

                // One byte packs eight alarm flags, bit 0 first, in the declaration order of
                // alarm_bools_t. For example, 0x15 (bits 0, 2 and 4) sets output_enabled,
                // battery_enabled and flow_enabled and clears the other five.
                byte mask = get_config_byte(data, ref index);
                cfg.alarm_bools.output_enabled = (mask & (1 << 0)) != 0 ? true : false;
                cfg.alarm_bools.normally_closed = (mask & (1 << 1)) != 0 ? true : false;
                cfg.alarm_bools.battery_enabled = (mask & (1 << 2)) != 0 ? true : false;
                cfg.alarm_bools.sol_enabled = (mask & (1 << 3)) != 0 ? true : false;
                cfg.alarm_bools.flow_enabled = (mask & (1 << 4)) != 0 ? true : false;
                cfg.alarm_bools.lossofflow_enabled = (mask & (1 << 5)) != 0 ? true : false;
                cfg.alarm_bools.lowflow_enabled = (mask & (1 << 6)) != 0 ? true : false;
                cfg.alarm_bools.odorant_output_enabled = (mask & (1 << 7)) != 0 ? true : false;

                // bools, one byte{
                cfg.count_ActiveHigh_cfg = get_config_byte(data, ref index) != 0 ? true : false;
                // Any nonzero byte counts as true, not just 1.
                cfg.continue_op_onboot = get_config_byte(data, ref index) != 0 ? true : false;
                cfg.running_status = get_config_byte(data, ref index) != 0 ? true : false;
                // Unlike the getters' _u argument, this stored units byte drives the units used by
                // getLogMsg and the Units column.
                cfg.units_cfg = (enum_units_t)get_config_byte(data, ref index);
                // }}
                cfg.initial_time_min_x100 = get_config_uint32(data, ref index) / 100.0;
                // The totalizer date is kept as separate numbers and is not passed through
                // DateTime, so it is not checked.
                cfg.totalizer_year = get_config_uint16(data, ref index);
                cfg.totalizer_month = get_config_byte(data, ref index);
                cfg.totalizer_day = get_config_byte(data, ref index);
                cfg.loss_of_flow_percent = get_config_byte(data, ref index);
                cfg.initial_flow_percent = get_config_byte(data, ref index);
                // The pulse mass is stored in hundred-thousandths of a pound, so a raw 150000
                // becomes 1.5.
                cfg.alarm_output_mass_x100000 = (get_config_uint32(data, ref index) / 100000.0);

                // Skips the seven bytes at offsets 56 to 62 so that the type copy is read from
                // offset 63, the last byte of the PARAM_LOG_SIZE record. Changing the width of any
                // field above shifts this position.
                index += 7;
                type2 = (LOG_CONFIG_ENUM)get_config_byte(data, ref index);
                // type2 must already have been read here, because isLogWritten compares the two
                // type bytes and may rewrite both.
                if (isLogWritten())
                {
                    try
                    {
                        // Impossible date parts make the constructor throw. The catch marks only
                        // type1 as LOG_CONFIG_CORRUPTED and leaves datetime_parsed at its default.
                        datetime_parsed = new DateTime(date.year, date.month, date.day, date.hrs, date.min, date.sec);
                    }
                    catch
                    {
                        type1 = LOG_CONFIG_ENUM.LOG_CONFIG_CORRUPTED;
                    }
                }
            }

            /// <summary>
            /// Returns the initial stroke time in minutes, already divided by 100 in addData; the
            /// header labels it Initial Rate(min).
            /// </summary>
            public double getInitialStrokeRate()
                => cfg.initial_time_min_x100;
            public byte getInitialFlowPercent()
                => cfg.initial_flow_percent;
            /// <summary>
            /// Metric converts lb/MMCF to mg/m3 and rounds to a whole number, so 0.5 becomes 8 (0.5
            /// × 16.018463374 ≈ 8.009). English returns the decoded value unrounded.
            /// </summary>
            public double getInjectionRate(enum_units_t _u)
            {
                if (_u == enum_units_t.METRIC)
                {
                    return Math.Round((cfg.injectionRate_lb_mcf_x100 * 16.018463374), 0);
                }
                else
                {
                    return cfg.injectionRate_lb_mcf_x100;
                }

            }
            public static string getInjectionRateUnits(enum_units_t _u)
            {
                if (_u == enum_units_t.METRIC)
                    return "mg/m3";
                else
                    return "lb/MMCF";
            }
            /// <summary>
            /// Loss-of-flow time in minutes, already divided by 100 in addData.
            /// </summary>
            public double getLossOfFlowTime()
                => cfg.loss_of_flow_min_x100;
            /// <summary>
            /// This percentage fills the Flow No Sig(%) column and the Flow No Signal Input
            /// message.
            /// </summary>
            public byte getLossOfFlowPercent()
                => cfg.loss_of_flow_percent;
            public byte getLowFlowShutoffPercent()
                => cfg.low_flow_shutoff_percent;
            /// <summary>
            /// English returns the decoded MMCF/hr value unrounded; only the metric branch is
            /// rounded.
            /// </summary>
            public double getMaxFlowRate(enum_units_t _u)
            {
                if (_u == enum_units_t.METRIC)
                {
                    // Converts MMCF/hr to m3/hr and rounds to 3 decimals, so 3.0 becomes 84950.54.
                    return Math.Round((cfg.max_flow_rate_mcf_hr_x10000 * 28316.846592), 3);
                }
                else
                {
                    return cfg.max_flow_rate_mcf_hr_x10000;
                }
            }
            public static string getMaxFlowRateUnits(enum_units_t _u)
            {
                if (_u == enum_units_t.METRIC)
                    return "m3/hr";
                else
                    return "MMCF/hr";
            }
            public double getCycleTime()
                => cfg.cycle_time_min_x100;
            public ushort getCountDivider()
                => cfg.count_divider;
            /// <summary>
            /// Metric converts lb/gal to g/cc with 0.1198264215 and rounds to two places, so 8.3
            /// gives 0.99. English returns the decoded value unrounded.
            /// </summary>
            public double getDensity(enum_units_t _u)
            {
                if (_u == enum_units_t.METRIC)
                {
                    return Math.Round((cfg.odorant_density_lb_g_x100 * .1198264215), 2);
                }
                else
                {
                    return cfg.odorant_density_lb_g_x100;
                }
            }

            /// <summary>
            /// Metric converts pounds to grams and rounds to one place, so 1.5 lb gives 680.4. The
            /// labels come from getOdorantMassUnits, which pairs G with metric and LB with English.
            /// </summary>
            public double getOdorantOutputPulseMass(enum_units_t _u)
            {
                if (_u == enum_units_t.METRIC)
                {
                    return Math.Round((cfg.alarm_output_mass_x100000 * 453.59237), 1);
                }
                else
                {
                    return cfg.alarm_output_mass_x100000;
                }
            }
            public static string getDensityUnits(enum_units_t _u)
            {
                if (_u == enum_units_t.METRIC)
                    return "g/cc";
                else
                    return "lb/gal";
            }
            /// <summary>
            /// The count-input flag chooses the label: false shows Dry/SSR and true shows Voltage.
            /// </summary>
            public string getPulseInputTypeString()
            {
                return cfg.count_ActiveHigh_cfg == false ? "Dry/SSR" : "Voltage";
            }
            /// <summary>
            /// INHIBIT_DPS displays as ON and INHIBIT_NBS as N.B.S; INHIBIT_END or any other byte
            /// gives Unknown.
            /// </summary>
            public string getRemoteInhibitType()
            {
                switch (cfg.inhibit_cfg)
                {
                    case enum_inhibit_cfg_t.INHIBIT_OFF:
                        return "OFF";
                    case enum_inhibit_cfg_t.INHIBIT_DPS:
                        return "ON";
                    case enum_inhibit_cfg_t.INHIBIT_NBS:
                        return "N.B.S";
                    default:
                        return "Unknown";
                }
            }
            public string getDateFormatString()
            {
                switch (cfg.date_fmt)
                {
                    case enum_date_formats_t.DATEFMT_YYYYMMDD:
                        return "YYYYMMDD";
                    case enum_date_formats_t.DATEFMT_DDMMYYYY:
                        return "DDMMYYYY";
                    case enum_date_formats_t.DATEFMT_MMDDYYYY:
                        return "MMDDYYYY";
                    default:
                        return "Unknown";
                }
            }
            public string getTimeFormatString()
            {
                switch (cfg.time_fmt)
                {
                    case enum_time_formats_t.TIMEFMT_24HR:
                        return "24 hr";
                    case enum_time_formats_t.TIMEFMT_12HR:
                        return "12 hr";
                    default:
                        return "Unknown";
                }
            }
            /// <summary>
            /// Cyclone and Dynapak models always show NA, whatever displacement was stored. For the
            /// other models each spacer maps to a cc figure, except SPACER_14, which maps to the
            /// text Cyclone.
            /// </summary>
            public string getPumpDisplacementString()
            {
                if (model == enum_model_t.MODEL_CYCLONE || model == enum_model_t.MODEL_DYNAPAK)
                    return "NA";

                switch (cfg.pumpdisplacement)
                {
                    case pump_displacement_enum.SPACER_02:
                        return "0.02";
                    case pump_displacement_enum.SPACER_04:
                        return "0.04";
                    case pump_displacement_enum.SPACER_06:
                        return "0.06";
                    case pump_displacement_enum.SPACER_1:
                        return "0.10";
                    case pump_displacement_enum.SPACER_14:
                        return "Cyclone";
                    default:
                        return "Unknown";
                }
            }
            /// <summary>
            /// Metric converts psi to bar with 0.06894757 and rounds to one place, so 100 psi gives
            /// 6.9. English returns the raw psi count.
            /// </summary>
            public double getBackPressure(enum_units_t _u)
            {
                if (_u == enum_units_t.METRIC)
                {
                    return Math.Round(cfg.back_pressure * 0.06894757, 1);
                }
                else
                {
                    return cfg.back_pressure;
                }
            }
            public static string getBackPressureUnits(enum_units_t _u)
            {
                if (_u == enum_units_t.METRIC)
                    return "Bar";
                else
                    return "PSI";
            }
            public static string getOdorantMassUnits(enum_units_t _u)
            {
                if (_u == enum_units_t.METRIC)
                    return "G";
                else
                    return "LB";
            }
            public string getMode()
            {
                switch (cfg.oper_mode)
                {
                    case enum_oper_mode_t.MODE_TIMER:
                        return "Timer";
                    case enum_oper_mode_t.MODE_COUNTER:
                        return "Counter";
                    case enum_oper_mode_t.MODE_PROPTOFLOW:
                        return "Analog";
                    default:
                        return "Unknown";
                }
            }
            public string getAlarmOutputType()
            {
                // The normally_closed flag picks the text, and getLogMsg reuses it for both
                // relay-direction codes.
                return cfg.alarm_bools.normally_closed == false ? "Normally Open" : "Normally Closed";
            }
            /// <summary>
            /// Only MODEL_LVO reports the pump alarm setting; every other model, including
            /// MODEL_LVO_NO_SWITCH, shows NA.
            /// </summary>
            public string getPumpAlarmEnabled()
            {
                if (model != enum_model_t.MODEL_LVO)
                    return "NA";

                return cfg.alarm_bools.flow_enabled == false ? "Disabled" : "Enabled";
            }
            /// <summary>
            /// The loss-of-flow setting is reported only in MODE_PROPTOFLOW, which getMode displays
            /// as Analog; other modes show NA.
            /// </summary>
            public string getLossOfFlowEnabled()
            {
                if (cfg.oper_mode != enum_oper_mode_t.MODE_PROPTOFLOW)
                    return "NA";

                return cfg.alarm_bools.lossofflow_enabled == false ? "Disabled" : "Enabled";
            }
            /// <summary>
            /// Only MODEL_DYNAPAK reports the low-flow flag; every other model shows NA.
            /// </summary>
            public string getLowFlowEnabled()
            {
                if (model != enum_model_t.MODEL_DYNAPAK)
                    return "NA";

                return cfg.alarm_bools.lowflow_enabled == false ? "Disabled" : "Enabled";
            }
            /// <summary>
            /// Only the two LVO models report the odorant pulse flag; Dynapak and Cyclone show NA.
            /// </summary>
            public string getOdorantPulseEnabled()
            {
                if (model == enum_model_t.MODEL_LVO || model == enum_model_t.MODEL_LVO_NO_SWITCH)
                    return cfg.alarm_bools.odorant_output_enabled == false ? "Disabled" : "Enabled";
                else
                    return "NA";
            }
            public DateTime getDateTime()
                => datetime_parsed;

            /// <summary>
            /// Span readings from 3500 to 4090 inclusive count as calibrated; 4095 and 3499 do not.
            /// </summary>
            public bool getIsFlowSpanCalibrated()
            {
                //convert adc to current
                //4095 currently = 20.01mA
                // 204.825 adc = 1mA
                // 3684 adc = 18mA
                if (cfg.flow_max_adc <= 4090 && cfg.flow_max_adc >= 3500)
                    return true;
                else
                    return false;
            }
            /// <summary>
            /// Zero readings from 750 to 1150 inclusive count as calibrated; for example, 1000
            /// passes and 600 does not.
            /// </summary>
            public bool getIsFlowZeroCalibrated()
            {
                // convert adc to current
                // see conversion above
                if (cfg.flow_zero_adc <= 1150 && cfg.flow_zero_adc >= 750)
                    return true;
                else
                    return false;
            }
            /// <summary>
            /// Accepts the record only when the key equals GOOD_KEY and type1 is below
            /// LOG_CONFIG_CONFIG_CHANGE_END (63) or is LOG_CONFIG_CORRUPTED. A keyed record whose
            /// two type bytes differ is rewritten to corrupted and still returns true, so it is
            /// listed as a corrupted entry rather than skipped. Key 18 with types 28 and 28 passes
            /// unchanged; type1 70 with key 18 counts as unwritten.
            /// </summary>
            public bool isLogWritten()
            {
                if (key != GOOD_KEY)
                    return false;
                else if (type1 < LOG_CONFIG_ENUM.LOG_CONFIG_CONFIG_CHANGE_END || type1 == LOG_CONFIG_ENUM.LOG_CONFIG_CORRUPTED)
                {
                    if (type1 != type2)
                    {
                        type1 = LOG_CONFIG_ENUM.LOG_CONFIG_CORRUPTED;
                        type2 = LOG_CONFIG_ENUM.LOG_CONFIG_CORRUPTED;
                    }
                    return true;

                }
                return false;
            }

            public bool isCorrupted()
                => type1 == LOG_CONFIG_ENUM.LOG_CONFIG_CORRUPTED;
            /// <summary>
            /// Gives the enum member name, or the number when the byte matches no member.
            /// </summary>
            public string getLogName()
                => type1.ToString();

            // Getters

            public static List<string> getParameterHeader(enum_units_t _u)
            {
                // These 29 labels pair one-to-one, in order, with the cells built by
                // getParameters. The units in the labels come from the same _u the caller passes
                // there, so both calls need the same argument for the table to agree.
                List<string> head = new List<string>{
                    "Mode",
                    "Cycle Time(min)",
                    "Pulse Divider",
                    "Odorant Density(" + getDensityUnits(_u) + ")",
                    "Pump Displacement(cc)",
                    "Back Pressure(" + getBackPressureUnits(_u) + ")",
                    "Injection Rate(" + getInjectionRateUnits(_u) + ")",
                    "Flow Span",
                    "Flow Zero",
                    "Max Flow Rate(" + getMaxFlowRateUnits(_u) + ")",
                    "Low Flow Shutoff(%)",
                    "Loss Of Flow(min)",
                    "Flow No Sig(%)",
                    "Initial Rate(min)",
                    "Initial Flow(%)",
                    "Remote Inhbit",
                    "Alarm Count Diff",
                    "Alarm Output",
                    "Alarm Relay",
                    "Alarm Battery",
                    "Alarm Solenoid",
                    "Alarm Pump",
                    "Alarm Loss Of Flow",
                    "Odorant Output Pulse",
                    "Odorant Output Mass(" + getOdorantMassUnits(_u) + ")",
                    "Pulse Type",
                    "Continue On Power",
                    "System",
                    "Units",
                };
                return head;
            }

            /// <summary>
            /// Builds one row in header order. Unit-dependent values use _u, while the pump
            /// displacement, pump alarm, loss-of-flow and odorant pulse cells may read NA depending
            /// on the stored model or mode.
            /// </summary>
            public List<string> getParameters(enum_units_t _u)
            {
                List<string> list = new List<string>
                {
                    getMode() ?? @"",
                    $"{getCycleTime()}",
                    $"{getCountDivider()}",
                    $"{getDensity(_u)}",
                    getPumpDisplacementString() ?? @"",
                    $"{getBackPressure(_u)}",
                    $"{getInjectionRate(_u)}"
                };
                // The calibration cells show Calibrated only when the raw ADC reading lies in its
                // accepted range; otherwise they show NA, not the number.
                list.Add(getIsFlowSpanCalibrated() ? "Calibrated" : "NA");
                list.Add(getIsFlowZeroCalibrated() ? "Calibrated" : "NA");

                list.Add($"{getMaxFlowRate(_u)}");
                list.Add($"{getLowFlowShutoffPercent()}");
                list.Add($"{getLossOfFlowTime()}");
                // This cell sits under Flow No Sig(%) in the header.
                list.Add($"{getLossOfFlowPercent()}");
                list.Add($"{getInitialStrokeRate()}");
                list.Add($"{getInitialFlowPercent()}");
                list.Add(getRemoteInhibitType() ?? @"");
                list.Add($"{cfg.alarm_diff_threshold}");
                list.Add((cfg.alarm_bools.output_enabled ? "Enabled" : "Disabled") ?? "");
                list.Add(getAlarmOutputType() ?? "");
                list.Add((cfg.alarm_bools.battery_enabled ? "Enabled" : "Disabled") ?? "");
                list.Add((cfg.alarm_bools.sol_enabled ? "Enabled" : "Disabled") ?? "");
                // flow_enabled is the flag shown as the pump alarm, here and in getLogMsg.
                list.Add(getPumpAlarmEnabled() ?? "");
                list.Add(getLossOfFlowEnabled() ?? "");
                list.Add(getOdorantPulseEnabled() ?? "");
                list.Add($"{getOdorantOutputPulseMass(_u)}");
                list.Add(getPulseInputTypeString() ?? "");
                list.Add((cfg.continue_op_onboot ? "Enabled" : "Disabled") ?? "");
                list.Add((cfg.running_status ? "On" : "Off") ?? "");
                // The Units column shows the unit system saved in the record, which may differ
                // from the _u used for the other cells.
                list.Add((cfg.units_cfg == enum_units_t.ENGLISH ? "English" : "Metric") ?? "");

                return list;
            }

            public string getLogMsg()
            {
                // Every branch, including default, assigns msg, so EMPTY is never returned.
                // LOG_CONFIG_CONFIG_CHANGE_BEGIN (0) passes isLogWritten but has no case, so like
                // 254 it reads as Corrupted Log Entry. Values with units use cfg.units_cfg from
                // the record.
                string msg = "EMPTY";
                switch (type1)
                {
                    case LOG_CONFIG_ENUM.LOG_CONFIG_RESET:
                        msg = "Configuration Reset To Defaults";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_LVOSET:
                        msg = "Model Changed To LVO-FS";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_LVONOSWITCHSET:
                        msg = "Model Changed To LVO";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_DYNAPAKSET:
                        msg = "Model Changed To Dynapak";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_CYCLONESET:
                        msg = "Model Changed To Cyclone";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_FLOW_PER_STROKE_CHANGE:
                        msg = "NA";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_INITIAL_STROKE_RATE_CHANGE:
                        // Shows the configured value stored in this record, not the change that
                        // was made.
                        msg = string.Format("Initial Stroke Rate {0} min", getInitialStrokeRate());
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_INITIAL_FLOW_PERCENT_CHANGE:
                        msg = string.Format("Initial Flow Percent {0}%", getInitialFlowPercent());
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_LOW_FLOW_SHUTOFF_ALARM_ON:
                    case LOG_CONFIG_ENUM.LOG_CONFIG_LOW_FLOW_SHUTOFF_ALARM_OFF:
                        // Each ON/OFF pair shares one message whose wording comes from the stored
                        // configuration flag rather than from which of the two codes was logged.
                        // For example, LOG_CONFIG_SOL_ALARM_ON with sol_enabled false reads
                        // Solenoid Alarm Disabled.
                        msg = "Low Flow Shutoff Alarm " + (cfg.alarm_bools.lowflow_enabled ? "Enabled" : "Disabled");
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_LOSS_OF_FLOW_ALARM_ON:
                    case LOG_CONFIG_ENUM.LOG_CONFIG_LOSS_OF_FLOW_ALARM_OFF:
                        msg = "Loss Of Flow Alarm " + (cfg.alarm_bools.lossofflow_enabled ? "Enabled" : "Disabled");
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_SOL_ALARM_ON:
                    case LOG_CONFIG_ENUM.LOG_CONFIG_SOL_ALARM_OFF:
                        msg = "Solenoid Alarm " + (cfg.alarm_bools.sol_enabled ? "Enabled" : "Disabled");
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_BAT_ALARM_ON:
                    case LOG_CONFIG_ENUM.LOG_CONFIG_BAT_ALARM_OFF:
                        msg = "Battery Alarm " + (cfg.alarm_bools.battery_enabled ? "Enabled" : "Disabled");
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_DIFF_ALARM_ON:
                    case LOG_CONFIG_ENUM.LOG_CONFIG_DIFF_ALARM_OFF:
                        msg = "Pump Alarm " + (cfg.alarm_bools.flow_enabled ? "Enabled" : "Disabled");
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_DIFF_THRESHOLD_CHANGE:
                        msg = string.Format("Diff Alarm Count {0}", cfg.alarm_diff_threshold);
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_ALARM_RELAY_DIR_NOPEN:
                    case LOG_CONFIG_ENUM.LOG_CONFIG_ALARM_RELAY_DIR_NCLOSED:
                        msg = "Alarm Relay Direction " + getAlarmOutputType();
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_ALARM_OUTPUT_ENABLED:
                    case LOG_CONFIG_ENUM.LOG_CONFIG_ALARM_OUTPUT_DISABLED:
                        msg = "Alarm Relay Output " + (cfg.alarm_bools.output_enabled ? "Enabled" : "Disabled");
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_UNIT_ENGLISH:
                    case LOG_CONFIG_ENUM.LOG_CONFIG_UNIT_METRIC:
                        msg = "Units " + (cfg.units_cfg == enum_units_t.ENGLISH ? "English" : "Metric");
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_CONTINUE_ON_BOOT_ON:
                    case LOG_CONFIG_ENUM.LOG_CONFIG_CONTINUE_ON_BOOT_OFF:
                        msg = "Continue On Power Loss " + (cfg.continue_op_onboot ? "Enabled" : "Disabled");
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_TARGET_INJECTIONRATE_CHANGE:
                        // The rate and its label both follow the record's own units_cfg, so a
                        // metric record shows mg/m3 whatever unit system the caller uses
                        // elsewhere.
                        msg = string.Format("Target Injection Rate {0} {1}", getInjectionRate(cfg.units_cfg), getInjectionRateUnits(cfg.units_cfg));
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_LOSS_OF_FLOW_TIMEOUT_CHANGE:
                        msg = string.Format("Loss Of Flow Signal Cycle Time {0} min", getLossOfFlowTime());
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_LOSS_OF_FLOW_PERCENT_CHANGE:
                        msg = string.Format("Flow No Signal Input {0}%", getLossOfFlowPercent());
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_LOW_FLOW_SHUTOFF_PERCENT_CHANGE:
                        msg = string.Format("Low Flow Shutoff {0}%", getLowFlowShutoffPercent());
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_MAXFLOWRATE_CHANGE:
                        msg = string.Format("Max Flow Rate {0} {1}", getMaxFlowRate(cfg.units_cfg), getMaxFlowRateUnits(cfg.units_cfg));
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_FLOWSPAN_CHANGE:
                        // Prints the raw span ADC reading without the range check applied by
                        // getIsFlowSpanCalibrated.
                        msg = string.Format("Flow Span Calibration Changed {0}", cfg.flow_max_adc);
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_FLOWSPAN_CALIBRATED:
                        msg = "Flow Span Calibrated";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_FLOWSPAN_RESET:
                        msg = "Flow Span Reset To Default";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_FLOWZERO_CHANGE:
                        // Prints the raw zero ADC reading in the same way as the span message.
                        msg = string.Format("Flow Zero Calibration Changed {0}", cfg.flow_zero_adc);
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_FLOWZERO_CALIBRATED:
                        msg = "Flow Zero Calibrated";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_FLOWZERO_RESET:
                        msg = "Flow Zero Reset To Default";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_CYCLE_TIME_CHANGE:
                        msg = string.Format("Cycle Time {0}", getCycleTime());
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_COUNTDIVIDER_CHANGE:
                        msg = string.Format("Pulse Divider {0}", getCountDivider());
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_DENSITY_CHANGE:
                        msg = string.Format("Odorant Density {0} {1}", getDensity(cfg.units_cfg), getDensityUnits(cfg.units_cfg));
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_COUNTPIN_SSR:
                    case LOG_CONFIG_ENUM.LOG_CONFIG_COUNTPIN_VOLTAGE:
                        // The text comes from count_ActiveHigh_cfg, so either code can read
                        // Dry/SSR or Voltage.
                        msg = "Pulse Input Type " + getPulseInputTypeString();
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_MODE_TIMER:
                        msg = "Mode Changed To Timer";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_MODE_COUNTER:
                        msg = "Mode Changed To Counter";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_MODE_ANALOG:
                        msg = "Mode Changed To Analog";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_ISRUNNING_ON:
                    case LOG_CONFIG_ENUM.LOG_CONFIG_ISRUNNING_OFF:
                        // ON or OFF follows the stored running_status flag for both codes.
                        msg = "System Set To " + (cfg.running_status ? "ON" : "OFF");
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_REMOTEINHIBIT_OFF:
                    case LOG_CONFIG_ENUM.LOG_CONFIG_REMOTEINHIBIT_ON:
                        msg = "Remote Inhibit " + getRemoteInhibitType();
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_DATEFORMAT_CHANGE:
                        msg = "Date Format " + getDateFormatString();
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_TIMEFORMAT_CHANGE:
                        msg = "Time Format " + getTimeFormatString();
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_PUMPDISPLACEMENT_CHANGE:
                        // For Cyclone and Dynapak models the displacement text is NA, which gives
                        // Pump Displacement NA cc.
                        msg = "Pump Displacement " + getPumpDisplacementString() + " cc";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_BACKPRESSURE_CHANGE:
                        msg = string.Format("Back Pressure {0} {1}", getBackPressure(cfg.units_cfg), getBackPressureUnits(cfg.units_cfg));
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_TIMECHANGING:
                        msg = "RTC Reset";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_TIMECHANGED:
                        msg = "Time Changed - Parameters";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_BATTERYHIGH_CHANGE:
                        msg = "Battery Calibration High Changed";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_BATTERYLOW_CHANGE:
                        msg = "Battery Calibration Low Changed";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_ODORANT_OUTPUT_PULSE_CHANGE:
                        msg = "Odorant Output Pulse Mass Changed";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_ODORANT_OUTPUT_PULSE_ENABLED:
                        msg = "Odorant Output Pulse Enabled";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_ODORANT_OUTPUT_PULSE_DISABLED:
                        msg = "Odorant Output Pulse Disabled";
                        break;
                    case LOG_CONFIG_ENUM.LOG_CONFIG_REMOTEINHIBIT_NBS:
                        // Shares its wording with the ON/OFF inhibit codes; the displayed mode
                        // comes from the stored inhibit_cfg.
                        msg = "Remote Inhibit " + getRemoteInhibitType();
                        break;
                    default:
                        msg = "Corrupted Log Entry";
                        break;
                }
                return msg;
            }
            /// <summary>
            /// All parameter records share one category regardless of their type byte.
            /// </summary>
            public string getLogCategoryString()
                => "Parameter";

        }
    }
}
