/*
 * Decodes one DOU record from a downloaded memory image into a dou_log and formats it as a message
 * or as a table row. addData reads the bytes in record order through the shared get_config_*
 * helpers. It then calls isLogWritten, which checks the key byte and compares the leading and
 * trailing type bytes, and only after that turns the stored date into a DateTime. The display
 * methods (getLogMsg, getDOUList and the mass and injection-rate getters) branch on type1 and on
 * the units byte carried in the record, so they give meaningful output only after addData.
 * getHeader supplies the seven column names that every getDOUList row lines up with.
 */
using System;
using System.Collections.Generic;

namespace Z100MemModuleDownload
{
    public partial class LogData
    {
        /// <summary>
        /// Implements GenericLog for DOU records. All fields are filled by addData, and a new
        /// instance has key 0, so isLogWritten returns false until data has been added.
        /// </summary>
        public class dou_log : GenericLog
        {
            /// <summary>
            /// Set from the addData argument; no method of this class reads it.
            /// </summary>
            private enum_model_t model;
            private LOG_DOU_ENUM type1;
            private byte key;
            private datetime_t date;
            private DOU_Data dou;
            /// <summary>
            /// Taken from the record itself, so each entry is shown in the unit system it was
            /// logged with, whatever the caller prefers.
            /// </summary>
            private enum_units_t units;
            private LOG_DOU_ENUM type2;
            /// <summary>
            /// Stays at default(DateTime) when the record fails isLogWritten or its date parts are
            /// out of range.
            /// </summary>
            private DateTime datetime_parsed;

            /// <summary>
            /// index is the offset of the record's first byte in data. It is passed by value, so
            /// the helpers advance only this local copy. The method reads 31 bytes in this order:
            /// type, key, five date bytes, a two-byte year, five four-byte counters, the units byte
            /// and the trailing type copy.
            /// </summary>
            public void addData(byte[] data, uint index, enum_model_t _model)
            {
                model = _model;
                // The type byte is cast without a range check; values outside the enum are caught
                // later by isLogWritten or fall to the default branches of the formatters.
                type1 = (LOG_DOU_ENUM)get_config_byte(data, ref index);
                key = get_config_byte(data, ref index);
                date.sec = get_config_byte(data, ref index);
                date.min = get_config_byte(data, ref index);
                date.hrs = get_config_byte(data, ref index);
                date.day = get_config_byte(data, ref index);
                date.month = get_config_byte(data, ref index);
                // Multi-byte fields are read with BitConverter, so they follow the host's byte
                // order.
                date.year = get_config_uint16(data, ref index);

                dou.DailyStrokesSignaled = get_config_uint32(data, ref index);
                dou.DailyStrokesSensed = get_config_uint32(data, ref index);
                // Volume is stored in hundred-thousandths, so a raw 300000 becomes 3.0; the field
                // already holds the divided value despite its suffix.
                dou.DailyVolume_cc_x100000 = get_config_uint32(data, ref index) / 100000.0;
                // Flow is kept unscaled in cubic feet and is the divisor in getInjectionRate.
                dou.DailyTotal_flow_cf = get_config_uint32(data, ref index);
                // Mass is stored in millionths of a pound, so a raw 5000000 becomes 5.0 lb.
                dou.DailyMass_lb_x1000000 = get_config_uint32(data, ref index) / 1000000.0;
                units = (enum_units_t)get_config_byte(data, ref index);
                // type2 must be read before the isLogWritten call below, because that check
                // compares it with type1 and may rewrite both.
                type2 = (LOG_DOU_ENUM)get_config_byte(data, ref index);

                if (isLogWritten())
                {
                    try
                    {
                        // The DateTime constructor throws on impossible parts such as month 0 or
                        // 31 February. The catch then marks the record LOG_DOU_CORRUPTED and
                        // leaves datetime_parsed at its default.
                        datetime_parsed = new DateTime(date.year, date.month, date.day, date.hrs, date.min, date.sec);
                    }
                    catch
                    {
                        type1 = LOG_DOU_ENUM.LOG_DOU_CORRUPTED;
                    }
                }
            }

            /// <summary>
            /// Divides mass in pounds by flow in cubic feet and multiplies by one million to get
            /// lb/MMCF. With mass 5.0 and flow 1000000 this gives 5.0. In metric, 5.0 ×
            /// 16.018463374 rounds to 80.092 mg/m3. A zero flow total returns 0 instead of dividing
            /// by zero.
            /// </summary>
            public double getInjectionRate(enum_units_t _u)
            {
                double ret = 0;
                if (dou.DailyTotal_flow_cf != 0)
                    ret = (dou.DailyMass_lb_x1000000 / (dou.DailyTotal_flow_cf)) * 1000000.0;
                // Metric results are rounded to three places and English results to four.
                if (_u == enum_units_t.METRIC)
                {
                    ret = ret * 16.018463374;
                    return Math.Round(ret, 3);
                }
                else
                    return Math.Round(ret, 4);
            }
            public string getInjectionRateUnits(enum_units_t _u)
            {
                if (_u == enum_units_t.METRIC)
                    return "mg/m3";
                else
                    return "lb/MMCF";
            }
            /// <summary>
            /// Metric converts pounds to kilograms with 0.453592, so 5.0 lb returns 2.268 after
            /// rounding to four places. English returns the decoded pounds rounded the same way.
            /// </summary>
            public double getMass(enum_units_t _u)
            {
                if (_u == enum_units_t.METRIC)
                {
                    return Math.Round((dou.DailyMass_lb_x1000000 * 0.453592), 4);
                }
                else
                {
                    return Math.Round(dou.DailyMass_lb_x1000000, 4);
                }
            }
            public string getMassUnits(enum_units_t _u)
            {
                if (_u == enum_units_t.METRIC)
                    return "kg";
                else
                    return "lb";
            }
            /// <summary>
            /// Returns default(DateTime) unless addData found a written record with a valid date.
            /// </summary>
            public DateTime getDateTime()
                => datetime_parsed;

            /// <summary>
            /// Returns true only when the key byte equals GOOD_KEY and type1 is below LOG_DOU_END
            /// (9) or is already LOG_DOU_CORRUPTED. As a side effect, if type1 and type2 differ,
            /// both are rewritten to LOG_DOU_CORRUPTED and the record still counts as written. Key
            /// 18 with types 3 and 3 returns true unchanged. Key 18 with types 3 and 5 returns true
            /// with both set to 254. Any other key returns false.
            /// </summary>
            public bool isLogWritten()
            {
                if (key != GOOD_KEY)
                    return false;
                else if (type1 < LOG_DOU_ENUM.LOG_DOU_END || type1 == LOG_DOU_ENUM.LOG_DOU_CORRUPTED)
                {
                    if (type1 != type2)
                    {
                        type1 = LOG_DOU_ENUM.LOG_DOU_CORRUPTED;
                        type2 = LOG_DOU_ENUM.LOG_DOU_CORRUPTED;
                    }
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Reads type1 only, which both isLogWritten and the date-parsing catch in addData set.
            /// </summary>
            public bool isCorrupted()
                => type1 == LOG_DOU_ENUM.LOG_DOU_CORRUPTED;
            /// <summary>
            /// Gives the enum member name, such as LOG_DOUFS; a type byte with no named member
            /// prints as its number.
            /// </summary>
            public string getLogName()
                => type1.ToString();

            // Getters
            public string getLogMsg()
            {
                // Every branch, including default, assigns msg, so EMPTY is never returned.
                // LOG_DOU_BEGIN, LOG_DOU_CORRUPTED and any unlisted value all read as a corrupted
                // entry.
                string msg = "EMPTY";
                switch (type1)
                {
                    case LOG_DOU_ENUM.LOG_DOUFS:
                        // Mass and rate are shown in the units stored with the record, not in a
                        // unit system the caller chooses.
                        msg = string.Format("DOU Mass(FlowSwitch) {0} {1}", getMass(units), getMassUnits(units));
                        break;
                    case LOG_DOU_ENUM.LOG_DOUNOFS:
                        msg = string.Format("DOU Mass {0} {1}", getMass(units), getMassUnits(units));
                        break;
                    case LOG_DOU_ENUM.LOG_DOUANALOGFS:
                        msg = string.Format("DOU Injection Rate(FlowSwitch) {0} {1} - Mass {2} {3}", getInjectionRate(units), getInjectionRateUnits(units), getMass(units), getMassUnits(units));
                        break;
                    case LOG_DOU_ENUM.LOG_DOUANALOGNOFS:
                        msg = string.Format("DOU Injection Rate {0} {1} - Mass {2} {3}", getInjectionRate(units), getInjectionRateUnits(units), getMass(units), getMassUnits(units));
                        break;
                    case LOG_DOU_ENUM.LOG_DOUDYNAPAK:
                        // Dynapak and Cyclone records report only the signaled stroke count; their
                        // mass and flow fields are not shown.
                        msg = string.Format("Daily Stroke Count(Dynapak) {0}", dou.DailyStrokesSignaled);
                        break;
                    case LOG_DOU_ENUM.LOG_DOUCYCLONE:
                        msg = string.Format("Daily Stroke Count(Cyclone) {0}", dou.DailyStrokesSignaled);
                        break;
                    case LOG_DOU_ENUM.LOG_DOUTIMECHANGING:
                        msg = "Time Changing - DailyLogs";
                        break;
                    case LOG_DOU_ENUM.LOG_DOUTIMECHANGED:
                        msg = "Time Changed - DailyLogs";
                        break;
                    default:
                        msg = "Corrupted Log Entry";
                        break;
                }
                return msg;
            }
            /// <summary>
            /// The column order here must match every row built by getDOUList; both have seven
            /// entries.
            /// </summary>
            public static List<string> getHeader()
            {
                return new List<string>
                {
                    "Log Message",
                    "Signaled",
                    "Sensed",
                    "Mass",
                    "Units",
                    "Injection Rate",
                    "Units"
                };
            }
            public List<string> getDOUList()
            {
                List<string> list = new List<string>();

                // Each branch adds exactly seven cells so rows stay aligned with getHeader, with
                // NA filling any column a record type does not carry. The sensed count appears
                // only for LOG_DOUFS and LOG_DOUANALOGFS, and injection rate only for the two
                // analog types.
                switch (type1)
                {
                    case LOG_DOU_ENUM.LOG_DOUFS:
                        list.Add(getLogMsg() ?? "");
                        list.Add($"{dou.DailyStrokesSignaled}");
                        list.Add($"{dou.DailyStrokesSensed}");
                        list.Add($"{getMass(units)}");
                        list.Add(getMassUnits(units) ?? "");
                        list.Add($"NA");
                        list.Add($"NA");
                        break;
                    case LOG_DOU_ENUM.LOG_DOUNOFS:
                        list.Add(getLogMsg() ?? "");
                        list.Add($"{dou.DailyStrokesSignaled}");
                        list.Add($"NA");
                        list.Add($"{getMass(units)}");
                        list.Add(getMassUnits(units) ?? "");
                        list.Add($"NA");
                        list.Add($"NA");
                        break;
                    case LOG_DOU_ENUM.LOG_DOUANALOGFS:
                        list.Add(getLogMsg() ?? "");
                        list.Add($"{dou.DailyStrokesSignaled}");
                        list.Add($"{dou.DailyStrokesSensed}");
                        list.Add($"{getMass(units)}");
                        list.Add(getMassUnits(units) ?? "");
                        list.Add($"{getInjectionRate(units)}");
                        list.Add(getInjectionRateUnits(units) ?? "");
                        break;
                    case LOG_DOU_ENUM.LOG_DOUANALOGNOFS:
                        list.Add(getLogMsg() ?? "");
                        list.Add($"{dou.DailyStrokesSignaled}");
                        list.Add($"NA");
                        list.Add($"{getMass(units)}");
                        list.Add(getMassUnits(units) ?? "");
                        list.Add($"{getInjectionRate(units)}");
                        list.Add(getInjectionRateUnits(units) ?? "");
                        break;
                    case LOG_DOU_ENUM.LOG_DOUDYNAPAK:
                        list.Add(getLogMsg() ?? "");
                        list.Add($"{dou.DailyStrokesSignaled}");
                        list.Add($"NA");
                        list.Add($"NA");
                        list.Add($"NA");
                        list.Add($"NA");
                        list.Add($"NA");
                        break;
                    case LOG_DOU_ENUM.LOG_DOUCYCLONE:
                        list.Add(getLogMsg() ?? "");
                        list.Add($"{dou.DailyStrokesSignaled}");
                        list.Add($"NA");
                        list.Add($"NA");
                        list.Add($"NA");
                        list.Add($"NA");
                        list.Add($"NA");
                        break;
                    case LOG_DOU_ENUM.LOG_DOUTIMECHANGING:
                    case LOG_DOU_ENUM.LOG_DOUTIMECHANGED:
                        list.Add(getLogMsg() ?? "");
                        list.Add($"NA");
                        list.Add($"NA");
                        list.Add($"NA");
                        list.Add($"NA");
                        list.Add($"NA");
                        list.Add($"NA");
                        break;
                    // Unknown or corrupted types print CORRUPTED in the message column rather than
                    // calling getLogMsg.
                    default:
                        list.Add($"CORRUPTED");
                        list.Add($"NA");
                        list.Add($"NA");
                        list.Add($"NA");
                        list.Add($"NA");
                        list.Add($"NA");
                        list.Add($"NA");
                        break;
                }

                return list;
            }
            /// <summary>
            /// Dynapak and Cyclone stroke-count records are grouped as Daily. Every other type,
            /// including time-change and corrupted entries, falls under DOU.
            /// </summary>
            public string getLogCategoryString()
            {
                if (type1 == LOG_DOU_ENUM.LOG_DOUDYNAPAK || type1 == LOG_DOU_ENUM.LOG_DOUCYCLONE)
                    return "Daily";
                else
                    return "DOU";
            }
        }
    }
}
