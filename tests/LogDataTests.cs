/*
 * Tests the LogData record classes by building raw records byte by byte, wrapping them with
 * addData at offset 0, and checking parsed timestamps, messages, CSV rows, unit conversions,
 * corruption flags and ring index arithmetic. Record lays out the common header, and ParamRecord
 * and DouRecord fill in their own fields on top of it. Parse follows the same slot walk over a
 * whole memory image, so it also covers how start indices, wrapping and addresses fit together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;
using Z100MemModuleDownload;
using static Z100MemModuleDownload.LogData;

public class LogDataTests
{
    /// <summary>
    /// Each date part fits in one byte except the year, which Record stores as 16 bits.
    /// </summary>
    private static readonly DateTime When = new DateTime(2024, 3, 5, 14, 30, 15);

    public LogDataTests()
    {
        // The constructor runs before each test, so every number formatted into an asserted string
        // such as "0.06" or "84950.54" uses a dot as the decimal separator on any machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
    }

    // A written record: type at its first and last byte (daily: see DouRecord), the good key, then the timestamp.
    private static byte[] Record(int size, int type, DateTime t)
    {
        // Bytes not set here stay 0. Size differs per kind, so the last byte, and with it the type
        // copy, lands at a different offset for each.
        byte[] r = new byte[size];
        r[0] = r[size - 1] = (byte)type;
        r[1] = 18;
        r[2] = (byte)t.Second; r[3] = (byte)t.Minute; r[4] = (byte)t.Hour;
        r[5] = (byte)t.Day; r[6] = (byte)t.Month;
        Put16(r, 7, t.Year);
        return r;
    }
    /// <summary>
    /// BitConverter writes in machine byte order, so 2024 at offset 7 becomes 0xE8 then 0x07 on
    /// little-endian hardware.
    /// </summary>
    private static void Put16(byte[] r, int at, int v) => BitConverter.GetBytes((ushort)v).CopyTo(r, at);
    private static void Put32(byte[] r, int at, uint v) => BitConverter.GetBytes(v).CopyTo(r, at);

    // Parameter record: density 7.00 lb/gal, back pressure 100 PSI, target rate 0.50 lb/MMCF, max flow 3 MMCF/hr.
    private static byte[] ParamRecord(int type, enum_units_t units = enum_units_t.ENGLISH, byte mask = 0,
        enum_oper_mode_t mode = enum_oper_mode_t.MODE_TIMER, DateTime? t = null)
    {
        byte[] r = Record(LogData.PARAM_LOG_SIZE, type, t ?? When);
        // Values are stored scaled: 700 reads back as 7.00 and 50 as 0.50, while 30000 at offset
        // 26 reads back as a max flow of 3.
        Put16(r, 15, 700);
        r[17] = (byte)pump_displacement_enum.SPACER_06;
        Put16(r, 18, 100);
        Put16(r, 20, 50);
        Put16(r, 26, 30000);
        r[33] = (byte)mode;
        r[37] = mask;
        r[41] = (byte)units;
        return r;
    }
    // Daily record: 40 strokes signaled, 38 sensed, 1000000 cf of flow and 2 lb of odorant.
    private static byte[] DouRecord(LOG_DOU_ENUM type, uint flow = 1000000, DateTime? t = null)
    {
        // Byte 29, the units byte, stays 0 here, which the asserts read as English units
        // (lb/MMCF). With 2 lb over 1000000 cf, that is 1 MMCF, the rate is 2 lb/MMCF.
        byte[] r = Record(LogData.DOU_LOG_SIZE, (int)type, t ?? When);
        Put32(r, 9, 40);
        Put32(r, 13, 38);
        Put32(r, 21, flow);
        Put32(r, 25, 2000000);
        r[30] = (byte)type; // the type copy follows the units byte
        return r;
    }

    private static event_log Event(byte[] r)
    {
        event_log log = new event_log();
        log.addData(r, 0, enum_model_t.MODEL_LVO);
        return log;
    }
    /// <summary>
    /// The default model is LVO and the battery calibration is a default instance, since no test
    /// asserts on calibrated values.
    /// </summary>
    private static param_log Param(byte[] r, enum_model_t model = enum_model_t.MODEL_LVO)
    {
        param_log log = new param_log();
        log.addData(r, 0, model, new BatteryCalibrationConfig_t());
        return log;
    }
    private static dou_log Dou(byte[] r)
    {
        dou_log log = new dou_log();
        log.addData(r, 0, enum_model_t.MODEL_LVO);
        return log;
    }

    // The slot walk of MainWindow.parseData: from each stored start index through every slot,
    // keeping the records whose isLogWritten() is true.
    private static List<GenericLog> Parse(byte[] image)
    {
        List<GenericLog> logs = new List<GenericLog>();
        // The model, the three start indices (16-bit) and the records all come from the same
        // image.
        enum_model_t model = (enum_model_t)image[16];
        uint e = BitConverter.ToUInt16(image, 8), p = BitConverter.ToUInt16(image, 10), d = BitConverter.ToUInt16(image, 12);
        // Stored indices can be out of range, and the checks run before any address is computed,
        // which resets them to 0 (see the ring test).
        check_event_index(ref e);
        check_param_index(ref p);
        check_dou_index(ref d);
        // Each loop visits every slot once, starting at the stored index and wrapping at the
        // count, so records come out in ring order from the start. Events come before parameters
        // and parameters before dailies.
        for (int i = 0; i < LogData.EVENT_LOG_COUNT; ++i, e = inc_event_index(e))
        {
            event_log log = new event_log();
            log.addData(image, get_event_address(e), model);
            if (log.isLogWritten()) logs.Add(log);
        }
        for (int i = 0; i < LogData.PARAM_LOG_COUNT; ++i, p = inc_param_index(p))
        {
            param_log log = new param_log();
            log.addData(image, get_param_address(p), model, new BatteryCalibrationConfig_t());
            if (log.isLogWritten()) logs.Add(log);
        }
        for (int i = 0; i < LogData.DOU_LOG_COUNT; ++i, d = inc_dou_index(d))
        {
            dou_log log = new dou_log();
            log.addData(image, get_dou_address(d), model);
            if (log.isLogWritten()) logs.Add(log);
        }
        return logs;
    }

    [Fact]
    public void ParsingAnImageKeepsOnlyTheWrittenRecords()
    {
        byte[] image = new byte[0x80000];
        // Filling with 0xFF leaves every other slot with an erased key, so isLogWritten rejects
        // it.
        for (int i = 0; i < image.Length; ++i) image[i] = 0xFF;
        Put16(image, 126, 0xAA55);
        Put16(image, 8, 5);
        Put16(image, 10, 0);
        Put16(image, 12, 2047);
        image[16] = (byte)enum_model_t.MODEL_LVO;
        // Only one slot of each kind is written. Wherever each walk starts it covers the whole
        // ring, so each record is found exactly once.
        Record(LogData.EVENT_LOG_SIZE, 5, When).CopyTo(image, get_event_address(0));
        ParamRecord(28, t: When.AddHours(1)).CopyTo(image, get_param_address(3071));
        DouRecord(LOG_DOU_ENUM.LOG_DOUANALOGFS, t: When.AddDays(1)).CopyTo(image, get_dou_address(7));

        List<GenericLog> logs = Parse(image);

        // The list order follows the loop order (event, parameter, daily), so the indices map to
        // kinds.
        Assert.Equal(3, logs.Count);
        Assert.IsType<event_log>(logs[0]);
        Assert.Equal(When, logs[0].getDateTime());
        Assert.IsType<param_log>(logs[1]);
        Assert.Equal(When.AddHours(1), logs[1].getDateTime());
        Assert.IsType<dou_log>(logs[2]);
        Assert.Equal(When.AddDays(1), logs[2].getDateTime());
    }

    [Fact]
    public void CsvRowsGiveEachRecordsTypeAndMessage()
    {
        byte[] ev = Record(LogData.EVENT_LOG_SIZE, 5, When);
        // 36000 tenths of mV is 3600 mV, which reads back as 3.6 V.
        Put16(ev, 13, 36000); // battery in tenths of mV
        event_log started = Event(ev);
        // The metric units byte turns the stored 0.50 lb/MMCF into about 8.01 mg/m3, shown as 8.
        param_log rate = Param(ParamRecord(28, enum_units_t.METRIC));
        dou_log daily = Dou(DouRecord(LOG_DOU_ENUM.LOG_DOUANALOGFS));

        Assert.Equal("Event", started.getLogCategoryString());
        Assert.Equal("System Started", started.getLogMsg());
        Assert.Equal(3.6, started.getBatteryVoltage());
        Assert.Equal("Parameter", rate.getLogCategoryString());
        Assert.Equal("Target Injection Rate 8 mg/m3", rate.getLogMsg());
        Assert.Equal("DOU", daily.getLogCategoryString());
        Assert.Equal("DOU Injection Rate(FlowSwitch) 2 lb/MMCF - Mass 2 lb", daily.getLogMsg());
    }

    [Fact]
    public void DailyCsvRowHasACellForEachHeader()
    {
        List<string> row = Dou(DouRecord(LOG_DOU_ENUM.LOG_DOUANALOGFS)).getDOUList();

        Assert.Equal(dou_log.getHeader().Count, row.Count);
        // The cells are the message, strokes signaled and sensed, the mass and its unit, then the
        // rate and its unit.
        Assert.Equal(new[] { "DOU Injection Rate(FlowSwitch) 2 lb/MMCF - Mass 2 lb", "40", "38", "2", "lb", "2", "lb/MMCF" }, row);
    }

    [Fact]
    public void ParameterCsvRowsConvertToTheChosenUnits()
    {
        param_log log = Param(ParamRecord(41));

        List<string> english = log.getParameters(enum_units_t.ENGLISH);
        List<string> metric = log.getParameters(enum_units_t.METRIC);

        // Columns 3 to 6 are density, pump displacement, back pressure and target rate, and column
        // 9 is max flow.
        Assert.Equal(29, param_log.getParameterHeader(enum_units_t.ENGLISH).Count);
        Assert.Equal(29, english.Count);
        Assert.Equal(29, metric.Count);
        Assert.Equal(new[] { "7", "0.06", "100", "0.5" }, new[] { english[3], english[4], english[5], english[6] });
        // The conversions are 7 lb/gal to about 0.839 g/cc, 100 PSI to about 6.89 bar, and 0.5
        // lb/MMCF to about 8.01 mg/m3. Pump displacement reads 0.06 in both unit systems.
        Assert.Equal(new[] { "0.84", "0.06", "6.9", "8" }, new[] { metric[3], metric[4], metric[5], metric[6] });
        // 3 MMCF/hr times 0.0283168 m3 per cf gives 84950.54 m3/hr.
        Assert.Equal(new[] { "3", "84950.54" }, new[] { english[9], metric[9] });
        Assert.Equal("Odorant Density(g/cc)", param_log.getParameterHeader(enum_units_t.METRIC)[3]);
    }

    [Fact]
    public void PartlyWrittenOrMisdatedRecordsAreListedAsCorrupted()
    {
        DateTime bad = new DateTime(2024, 1, 1);
        // Each pair breaks one record two ways: a mismatched type byte, or month 13, which is not
        // a valid date.
        byte[] ev = Record(LogData.EVENT_LOG_SIZE, 12, bad); ev[15] = 13;
        byte[] evDate = Record(LogData.EVENT_LOG_SIZE, 5, bad); evDate[6] = 13;
        byte[] pa = ParamRecord(28, t: bad); pa[63] = 29;
        byte[] paDate = ParamRecord(28, t: bad); paDate[6] = 13;
        // Byte 30 is the type copy after the units byte, so 2 no longer matches LOG_DOUFS.
        byte[] dou = DouRecord(LOG_DOU_ENUM.LOG_DOUFS, t: bad); dou[30] = 2;
        byte[] douDate = DouRecord(LOG_DOU_ENUM.LOG_DOUFS, t: bad); douDate[6] = 13;

        foreach (var (log, msg) in new (GenericLog, string)[] {
            (Event(ev), "Log Entry Corrupted"), (Event(evDate), "Log Entry Corrupted"),
            (Param(pa), "Corrupted Log Entry"), (Param(paDate), "Corrupted Log Entry"),
            (Dou(dou), "Corrupted Log Entry"), (Dou(douDate), "Corrupted Log Entry") })
        {
            // Keys stay intact, so these records still count as written and are reported as
            // corrupted rather than skipped. Event records use a differently worded message from
            // the other two kinds.
            Assert.True(log.isLogWritten());
            Assert.True(log.isCorrupted());
            Assert.Equal(msg, log.getLogMsg());
        }
        // Erasing only the key is enough to make a record count as unwritten.
        byte[] erased = Record(LogData.EVENT_LOG_SIZE, 5, bad); erased[1] = 0xFF;
        Assert.False(Event(erased).isLogWritten());
    }

    [Fact]
    public void RingIndicesWrapToTheFirstSlotAtTheCount()
    {
        Assert.Equal(0u, inc_event_index(LogData.EVENT_LOG_COUNT - 1));
        Assert.Equal(0u, inc_param_index(LogData.PARAM_LOG_COUNT - 1));
        Assert.Equal(0u, inc_dou_index(LogData.DOU_LOG_COUNT - 1));
        Assert.Equal(7u, inc_dou_index(6));
        // The last valid index is kept, while the count itself or anything past it resets to 0.
        uint e = LogData.EVENT_LOG_COUNT, p = LogData.PARAM_LOG_COUNT + 100, d = LogData.DOU_LOG_COUNT - 1;
        check_event_index(ref e);
        check_param_index(ref p);
        check_dou_index(ref d);
        Assert.Equal(new uint[] { 0, 0, LogData.DOU_LOG_COUNT - 1 }, new[] { e, p, d });
        // The address of index COUNT equals the next region's start, so the event region ends
        // exactly where the parameter region begins, and the parameter region likewise ends at the
        // daily region.
        Assert.Equal((uint)LogData.PARAM_LOG_START, get_event_address(LogData.EVENT_LOG_COUNT));
        Assert.Equal((uint)LogData.DOU_LOG_START, get_param_address(LogData.PARAM_LOG_COUNT));
    }

    [Fact]
    public void SettingsShowOnlyForTheModelsAndModeTheyBelongTo()
    {
        // Mask 0xFF sets every alarm bit, so whether a setting shows "NA" depends only on model
        // and operating mode.
        byte all = 0xFF;
        param_log lvo = Param(ParamRecord(41, mask: all, mode: enum_oper_mode_t.MODE_PROPTOFLOW));
        param_log noSwitch = Param(ParamRecord(41, mask: all), enum_model_t.MODEL_LVO_NO_SWITCH);
        param_log dynapak = Param(ParamRecord(41, mask: all, mode: enum_oper_mode_t.MODE_PROPTOFLOW), enum_model_t.MODEL_DYNAPAK);
        param_log cyclone = Param(ParamRecord(41, mask: all), enum_model_t.MODEL_CYCLONE);

        Assert.Equal(new[] { "0.06", "0.06", "NA", "NA" }, new[] { lvo, noSwitch, dynapak, cyclone }.Select(l => l.getPumpDisplacementString()));
        Assert.Equal(new[] { "Enabled", "NA", "NA", "NA" }, new[] { lvo, noSwitch, dynapak, cyclone }.Select(l => l.getPumpAlarmEnabled()));
        Assert.Equal(new[] { "NA", "NA", "Enabled", "NA" }, new[] { lvo, noSwitch, dynapak, cyclone }.Select(l => l.getLowFlowEnabled()));
        Assert.Equal(new[] { "Enabled", "Enabled", "NA", "NA" }, new[] { lvo, noSwitch, dynapak, cyclone }.Select(l => l.getOdorantPulseEnabled()));
        Assert.Equal(new[] { "Enabled", "NA", "Enabled", "NA" }, new[] { lvo, noSwitch, dynapak, cyclone }.Select(l => l.getLossOfFlowEnabled()));
    }

    [Fact]
    public void EachAlarmMaskBitSetsItsOwnFlag()
    {
        // Bits 0 output, 1 normally closed, 2 battery, 3 solenoid, 4 pump, 5 loss of flow,
        // 6 low flow, 7 odorant output: 0xA5 and 0x5A set each bit in exactly one of them.
        param_log a5 = Param(ParamRecord(9, mask: 0xA5, mode: enum_oper_mode_t.MODE_PROPTOFLOW));
        // 0xA5 is 10100101 (bits 0, 2, 5 and 7) and 0x5A is 01011010 (bits 1, 3, 4 and 6).
        param_log x5a = Param(ParamRecord(9, mask: 0x5A, mode: enum_oper_mode_t.MODE_PROPTOFLOW));

        // The seven columns from 17 cover bits 0 to 5 and bit 7. Bit 6, low flow, shows up instead
        // in the type-9 message, Disabled for 0xA5 and Enabled for 0x5A.
        Assert.Equal(new[] { "Enabled", "Normally Open", "Enabled", "Disabled", "Disabled", "Enabled", "Enabled" }, a5.getParameters(enum_units_t.ENGLISH).GetRange(17, 7));
        Assert.Equal("Low Flow Shutoff Alarm Disabled", a5.getLogMsg());
        Assert.Equal(new[] { "Disabled", "Normally Closed", "Disabled", "Enabled", "Enabled", "Disabled", "Disabled" }, x5a.getParameters(enum_units_t.ENGLISH).GetRange(17, 7));
        Assert.Equal("Low Flow Shutoff Alarm Enabled", x5a.getLogMsg());
    }

    [Fact]
    public void StrokeCountDailyRecordsAreDailyWithNoMass()
    {
        // For these two types only the signaled stroke count is kept, and every mass and rate cell
        // is NA.
        dou_log dynapak = Dou(DouRecord(LOG_DOU_ENUM.LOG_DOUDYNAPAK));
        dou_log cyclone = Dou(DouRecord(LOG_DOU_ENUM.LOG_DOUCYCLONE));

        Assert.Equal("Daily", dynapak.getLogCategoryString());
        Assert.Equal("Daily", cyclone.getLogCategoryString());
        Assert.Equal(new[] { "Daily Stroke Count(Dynapak) 40", "40", "NA", "NA", "NA", "NA", "NA" }, dynapak.getDOUList());
        Assert.Equal("Daily Stroke Count(Cyclone) 40", cyclone.getLogMsg());
    }

    [Fact]
    public void DailyInjectionRateIsZeroWithoutFlow()
    {
        // With zero flow the rate is reported as 0 rather than divided out. The metric units byte
        // shows the 2 lb of odorant as 0.9072 kg.
        byte[] r = DouRecord(LOG_DOU_ENUM.LOG_DOUANALOGNOFS, flow: 0);
        r[29] = (byte)enum_units_t.METRIC;
        dou_log log = Dou(r);

        Assert.Equal(0, log.getInjectionRate(enum_units_t.ENGLISH));
        Assert.Equal("DOU Injection Rate 0 mg/m3 - Mass 0.9072 kg", log.getLogMsg());
    }
}
