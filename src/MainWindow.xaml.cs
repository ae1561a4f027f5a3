/*
 * Provides a WPF window that gets a 0x80000-byte memory image, either by downloading it through a
 * native FTDI wrapper or by loading a .zmod file. It parses the image into event, parameter and
 * daily logs and exports them as CSV files or an Excel workbook. The raw image lives in
 * data_buffer, and parseData decodes its header and refills the three log lists that every
 * exporter and the bound count properties read. Downloads and saves run on one worker thread held
 * in t. The Busy flag, taken by try_claim_thread under busy_lock and dropped by unclaim_thread,
 * keeps downloading, opening and saving from overlapping. Each new worker joins the previous one
 * first, and bound properties raise PropertyChanged so the window shows the current status, file
 * name and counts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using System.Reflection;
using Excel = Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using static Z100MemModuleDownload.LogData;
using System.Drawing;

namespace Z100MemModuleDownload
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region DLLImport
        /// <summary>
        /// Native wrapper imports, bound by P/Invoke when first called, so a missing library shows
        /// up as an exception at the first call rather than at startup.
        /// </summary>
        [DllImport("MMDownloadWrapper.dll", EntryPoint = "testfunc", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int testfunc();

        /// <summary>
        /// download_data treats any result above zero as a failed initialization.
        /// </summary>
        [DllImport("MMDownloadWrapper.dll", EntryPoint = "Init_MM_FTDI", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int Init_MM_FTDI();

        [DllImport("MMDownloadWrapper.dll", EntryPoint = "Cleanup_MM_FTDI", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void Cleanup_MM_FTDI();

        /// <summary>
        /// The array is marshaled as a pointer with no length, so download_data passes a buffer of
        /// exactly MM_data_size bytes, created just before the call; a zero result means success.
        /// </summary>
        [DllImport("MMDownloadWrapper.dll", EntryPoint = "Download_MM", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int Download_MM(byte[] _data);
        #endregion



        #region display data
        /// <summary>
        /// Full path of the image being shown. Setting it also blanks the corrupted marker, so the
        /// marker only shows when it is set after the path, as download_data and SelectFile_Click
        /// do.
        /// </summary>
        public string CurrentModFile
        {
            get { return current_mod_file;  }
            set { current_mod_file = value; CurrentModFileCorrupted = ""; OnPropertyChanged("CurrentModFile"); }
        }
        /// <summary>
        /// Holds "(CORRUPTED)" after a parse that rejects the image, otherwise empty.
        /// </summary>
        public string CurrentModFileCorrupted
        {
            get { return current_mod_file_corrupted; }
            set { current_mod_file_corrupted = value; OnPropertyChanged("CurrentModFileCorrupted"); }
        }
        /// <summary>
        /// Written from both the UI thread and the worker threads, one status string at a time.
        /// </summary>
        public string Status_msg
        {
            get { return status_msg; }
            set { status_msg = value;  OnPropertyChanged("Status_msg");}
        }

        /// <summary>
        /// Writes go through try_claim_thread and unclaim_thread under busy_lock; the save handlers
        /// also read it directly for an early reject.
        /// </summary>
        public bool Busy
        {
            get { return busy; }
            set { busy = value; OnPropertyChanged("Busy"); }
        }
        /// <summary>
        /// The count and calibration properties below are computed and raise no change events
        /// themselves; updateFileLogCountOnScreen announces them after the lists or calibration
        /// values change.
        /// </summary>
        public int EventLogCount
        {
            get { return event_logs.Count; }
        }
        public int ParameterLogCount
        {
            get { return param_logs.Count; }
        }

        public int DOULogCount
        {
            get { return dou_logs.Count; }
        }
        /// <summary>
        /// Calibration values decoded from the image header by parseData; they keep their previous
        /// values when a parse rejects or skips the image.
        /// </summary>
        public int BatHi
        {
            get { return BatteryCalibrationConfig.battery_high_adc; }
        }
        public int BatLo
        {
            get { return BatteryCalibrationConfig.battery_low_adc; }
        }
        public int MA4
        {
            get { return BatteryCalibrationConfig.production_420_zero; }
        }
        public int MA20
        {
            get { return BatteryCalibrationConfig.production_420_span; }
        }
        public int TEMP22C
        {
            get { return BatteryCalibrationConfig.temp_sensor_22C; }
        }
        /// <summary>
        /// Re-announces every computed count and calibration property, since none of them has a
        /// setter that could raise PropertyChanged. parseData calls it once after clearing the
        /// lists and once after refilling them.
        /// </summary>
        private void updateFileLogCountOnScreen()
        {
            OnPropertyChanged("EventLogCount");
            OnPropertyChanged("ParameterLogCount");
            OnPropertyChanged("DOULogCount");
            OnPropertyChanged("BatHi");
            OnPropertyChanged("BatLo");
            OnPropertyChanged("MA4");
            OnPropertyChanged("MA20");
            OnPropertyChanged("TEMP22C");
        }
        #endregion
        #region thread safty
        /// <summary>
        /// Tests and sets Busy as one step under busy_lock. Only the caller that flips it from
        /// false to true gets true, so two racing callers cannot both proceed. Each true result
        /// must be matched by one unclaim_thread call.
        /// </summary>
        private bool try_claim_thread()
        {
            bool ret = false;
            lock (busy_lock)
            {
                if (Busy == false)
                {
                    ret = true;
                    Busy = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Releases the claim. The save workers call it before writing their final status, so Busy
        /// can drop while that thread is still running, which is why the handlers join t before
        /// replacing it.
        /// </summary>
        private void unclaim_thread()
        {
            lock (busy_lock)
            {
                Busy = false;
            }
        }
        #endregion
        #region display data
        private string current_mod_file = "NA";
        private string current_mod_file_corrupted = "";
        private string status_msg = "Ready";
        /// <summary>
        /// Guards the read-and-set of Busy in try_claim_thread and its reset in unclaim_thread.
        /// </summary>
        private readonly System.Object busy_lock = new System.Object();
        /// <summary>
        /// Size of a full memory image: 0x80000 = 524,288 bytes. parseData only decodes buffers of
        /// exactly this length.
        /// </summary>
        private const int MM_data_size = 0x80000;
        #endregion
        #region private data
        private bool busy = false;
        /// <summary>
        /// Log lists cleared and refilled in place by parseData and read by the count properties
        /// and every exporter, so each export sees whatever the last parse produced.
        /// </summary>
        private List<event_log> event_logs = new List<event_log>();
        private List<param_log> param_logs = new List<param_log>();
        private List<dou_log> dou_logs = new List<dou_log>();
        /// <summary>
        /// Calibration values decoded from the image header and passed to each parameter log as it
        /// is parsed.
        /// </summary>
        private LogData.BatteryCalibrationConfig_t BatteryCalibrationConfig;
        private UInt32 SN;
        private enum_model_t model;
        /// <summary>
        /// Slot indexes at which each log walk starts, read from the header and passed through the
        /// check helpers before use.
        /// </summary>
        private UInt32 event_log_start_index, param_log_start_index, dou_log_start_index;
        /// <summary>
        /// Raw image from the last download or opened file; parseData decodes it and download_data
        /// writes it to disk.
        /// </summary>
        byte[] data_buffer;
        #endregion

        #region thread stuff
        /// <summary>
        /// Last worker thread started; each new worker joins it first, so no two workers run at
        /// once.
        /// </summary>
        private Thread t;
        #endregion
        public MainWindow()
        {
            InitializeComponent();
            // The window is its own binding source, so XAML bindings resolve to the properties
            // above.
            DataContext = this;
        }
        /// <summary>
        /// Merges the three lists into one display order. A corrupted entry at the head of any list
        /// is emitted at once, checking events, then parameters, then daily logs. Otherwise the
        /// current heads are sorted by date, and the earliest head not older than the last emitted
        /// date is taken. If every head is older, the earliest head is taken and becomes the new
        /// reference. Example: last date 09:30 with heads at 09:00 and 10:00 emits 10:00, and 09:00
        /// waits.
        /// </summary>
        private List<GenericLog> orderLogs()
        {
            List<GenericLog> logs = new List<GenericLog>();
            UInt32 event_ptr = 0;
            UInt32 param_ptr = 0;
            UInt32 dou_ptr = 0;
            // Starting at the minimum date means the first pick that is not corrupted is simply
            // the earliest head.
            DateTime latest_date = DateTime.MinValue;
            // Runs until every pointer has passed the end of its list; each pass emits exactly one
            // log and advances exactly one pointer.
            while ((event_ptr < event_logs.Count) || (param_ptr < param_logs.Count) || (dou_ptr < dou_logs.Count))
            {
                // Corrupted entries bypass the date comparison and leave in list order, so they
                // never move latest_date.
                if ((event_ptr < event_logs.Count) && (event_logs[(int)event_ptr].isCorrupted() == true))
                {
                    logs.Add(event_logs[(int)event_ptr]);
                    ++event_ptr;
                    continue;
                }
                if ((param_ptr < param_logs.Count) && (param_logs[(int)param_ptr].isCorrupted() == true))
                {
                    logs.Add(param_logs[(int)param_ptr]);
                    ++param_ptr;
                    continue;
                }
                if ((dou_ptr < dou_logs.Count) && (dou_logs[(int)dou_ptr].isCorrupted() == true))
                {
                    logs.Add(dou_logs[(int)dou_ptr]);
                    ++dou_ptr;
                    continue;
                }
                List<GenericLog> choices = new List<GenericLog>();
                if (event_ptr < event_logs.Count)
                {
                    choices.Add(event_logs[(int)event_ptr]);
                }
                if (param_ptr < param_logs.Count)
                {
                    choices.Add(param_logs[(int)param_ptr]);
                }
                if (dou_ptr < dou_logs.Count)
                {
                    choices.Add(dou_logs[(int)dou_ptr]);
                }
                // After sorting, the earliest head comes first, so the first one passing the check
                // below is the earliest date that is not behind latest_date.
                choices.Sort((GenericLog x, GenericLog y) => DateTime.Compare(x.getDateTime(), y.getDateTime()));
                bool found_date = false;
                foreach (GenericLog log in choices)
                {
                    if (DateTime.Compare(log.getDateTime(), latest_date) >= 0)
                    {
                        found_date = true;
                        logs.Add(log);
                        latest_date = log.getDateTime();
                        break;
                    }
                }
                // Reached only when every head is older than latest_date; the oldest head is
                // emitted and latest_date moves back to it.
                if (found_date == false)
                {
                    logs.Add(choices[0]);
                    latest_date = choices[0].getDateTime();
                }
                // The pointer to advance is chosen by the exact runtime type of the log just
                // emitted, which matches the list it came from.
                if (logs.Last().GetType() == typeof(event_log)) { ++event_ptr; }
                if (logs.Last().GetType() == typeof(param_log)) { ++param_ptr; }
                if (logs.Last().GetType() == typeof(dou_log)) { ++dou_ptr; }
            }
            return logs;
        }
        /// <summary>
        /// Runs on a worker thread. An open or write error shows a message and returns false
        /// instead of throwing.
        /// </summary>
        private bool write_csv(string filename)
        {
            // Uses the merged order from orderLogs, so this file lists entries in the same order
            // as the ALL sheet of write_excel.
            List<GenericLog> logs = orderLogs();
            try
            {
                // StreamWriter creates or overwrites the file, and the using block closes it even
                // when a write throws into the catch below.
                using (StreamWriter sw = new StreamWriter(filename))
                {
                    sw.WriteLine("DATE,TIME,TYPE,MESSAGE");
                    foreach (GenericLog log in logs)
                    {
                        // The format string contains a comma, so one value fills both the DATE and
                        // TIME columns; category and message follow unquoted.
                        sw.WriteLine(log.getDateTime().ToString("MM/dd/yyyy,HH:mm:ss") + "," + log.getLogCategoryString() + "," + log.getLogMsg());
                    }
                }
            }
            catch
            {
                MessageBox.Show(string.Format("File Could Not Be Opened"),
                                                "Error Saving",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes only the parameter logs, one row each, with header names and values in the
        /// requested unit system. Runs on a worker thread and reports an open or write error with a
        /// message box and false.
        /// </summary>
        private bool write_parametercsv(string filename, enum_units_t units)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(filename))
                {
                    List<string> header = param_log.getParameterHeader(units);
                    // The trailing comma plus each name's leading comma leave a blank fourth
                    // header cell. The names then line up with rows that carry four cells (date,
                    // time, category, message) before their values.
                    sw.Write("DATE,TIME,MESSAGE,");
                    foreach(string h in header)
                    {
                        sw.Write("," + h);
                    }
                    sw.WriteLine();
                    foreach (param_log p in param_logs)
                    {
                        sw.Write(p.getDateTime().ToString("MM/dd/yyyy,HH:mm:ss") + "," + p.getLogCategoryString() + "," + p.getLogMsg());
                        List<string> parameters = p.getParameters(units);
                        foreach(string ps in parameters)
                        {
                            sw.Write("," + ps);
                        }
                        sw.WriteLine();
                     
                    }
                }
            }
            catch
            {
                MessageBox.Show(string.Format("File Could Not Be Opened"),
                                                "Error Saving",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Writes one row per daily log with header names from dou_log.getHeader. Runs on a worker
        /// thread and reports an open or write error with a message box and false.
        /// </summary>
        private bool write_dailycsv(string filename)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(filename))
                {
                    List<String> header = dou_log.getHeader();
                    // Three header cells come before the names, and each row writes date, time and
                    // category before its values, so the MESSAGE column holds the category.
                    sw.Write("DATE,TIME,MESSAGE");
                    foreach (String s in header)
                    {
                        sw.Write("," + s);
                    }
                    sw.WriteLine();
                    foreach (dou_log l in dou_logs)
                    {
                       
                        // The value list from getDOUList follows in the same order as the header
                        // names.
                        sw.Write(l.getDateTime().ToString("MM/dd/yyyy,HH:mm:ss") + "," + l.getLogCategoryString());
                        List<String> msgs = l.getDOUList();
                        foreach(String msg in msgs)
                        {
                            sw.Write("," + msg);
                        }
                        sw.WriteLine();
                    }
                }
            }
            catch
            {
                MessageBox.Show(string.Format("File Could Not Be Opened"),
                                                "Error Saving",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);
                return false;
            }
            return true;
        }
         /// <summary>
         /// Builds a hidden workbook through Excel COM automation with five sheets, in tab order
         /// ALL, DOU, CONFIG-EN, CONFIG-ME and EVENTS. It fills them from the log lists, saves a
         /// copy to filename and shuts Excel down. Returns false if Excel cannot be started or the
         /// copy cannot be saved, showing a message box in either case.
         /// </summary>
         private bool write_excel(string filename)
        {
            Excel.Application xlApp;
            Excel.Workbooks wbs;
            Excel.Workbook wb;
            Excel.Worksheet sheet_all, sheet_DOU, sheet_param_eng, sheet_param_met, sheet_events;
            try
            {
                // Creating the Application starts an Excel process through COM; a failure to start
                // throws here and is reported in the catch.
                xlApp = new Excel.Application();
                if (xlApp == null)
                {
                    MessageBox.Show(string.Format("Could Not Communicate With Excel"),
                                                "Excel Error",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);
                    return false;
                }
            }
            catch(Exception e)
            {
                MessageBox.Show(string.Format("Could Not Communicate With Excel-"+e.ToString()),
                                                "Excel Error",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);
                return false;
            }
            xlApp.Visible = false;
            wbs = xlApp.Workbooks;
            // The new workbook's active sheet becomes the ALL sheet, and the other four are added
            // after it.
            wb = wbs.Add(Type.Missing);
            sheet_all = wb.ActiveSheet;
            // Each Add with After: places the new sheet right after the one before, which gives
            // the tab order listed above.
            sheet_DOU = xlApp.Worksheets.Add(After: sheet_all);
            sheet_param_eng = xlApp.Worksheets.Add(After: sheet_DOU);
            sheet_param_met = xlApp.Worksheets.Add(After: sheet_param_eng);
            sheet_events = xlApp.Worksheets.Add(After: sheet_param_met);
            sheet_all.Name = "ALL";
            sheet_DOU.Name = "DOU";
            sheet_param_eng.Name = "CONFIG-EN";
            sheet_param_met.Name = "CONFIG-ME";
            sheet_events.Name = "EVENTS";
            #region all sheet
            sheet_all.Cells[1, 1] = "DATE";
            sheet_all.Cells[1, 2] = "TIME";
            sheet_all.Cells[1, 3] = "TYPE";
            sheet_all.Cells[1, 4] = "MESSAGE";
            // Bolds the header row across columns A to AZ, the first 52 columns.
            sheet_all.Range["A1", "AZ1"].Font.Bold = true;
            Int32 idx = 2;
            // Row 1 holds headers, so data starts at row 2, in the same merged order as write_csv;
            // here date and time go in separate cells.
            foreach (GenericLog l in orderLogs())
            {
                sheet_all.Cells[idx, 1] = l.getDateTime().ToString("MM/dd/yyyy") != null ? l.getDateTime().ToString("MM/dd/yyyy") : "";                  
                sheet_all.Cells[idx, 2] = l.getDateTime().ToString("HH:mm:ss") != null ? l.getDateTime().ToString("HH:mm:ss") : "";                  
                sheet_all.Cells[idx, 3] = l.getLogCategoryString() != null ? l.getLogCategoryString() : "";
                sheet_all.Cells[idx, 4] = l.getLogMsg() != null ? l.getLogMsg() : "" ;
                ++idx;
            }
            #endregion
            #region event sheet
            sheet_events.Cells[1, 1] = "DATE";
            sheet_events.Cells[1, 2] = "TIME";
            sheet_events.Cells[1, 3] = "TYPE";
            sheet_events.Cells[1, 4] = "MESSAGE";
            sheet_events.Range["A1", "AZ1"].Font.Bold = true;
            idx = 2;
            foreach(event_log log in event_logs)
            {
                sheet_events.Cells[idx, 1] = log.getDateTime().ToString("MM/dd/yyyy") != null ? log.getDateTime().ToString("MM/dd/yyyy") : "";
                sheet_events.Cells[idx, 2] = log.getDateTime().ToString("HH:mm:ss") != null ? log.getDateTime().ToString("HH:mm:ss") : "";
                sheet_events.Cells[idx, 3] = log.getLogCategoryString() != null ? log.getLogCategoryString() : "";
                sheet_events.Cells[idx, 4] = log.getLogMsg() != null ? log.getLogMsg() : "";
                ++idx;
            }
            #endregion
            #region DOU sheet
            // Header names start at column 3 after DATE and TIME, and each row puts its value list
            // in the same columns.
            List<String> header = dou_log.getHeader();
            sheet_DOU.Cells[1, 1] = "DATE";
            sheet_DOU.Cells[1, 2] = "TIME";
            Int32 col = 3;
            foreach (String s in header)
            {
                sheet_DOU.Cells[1, col] = s;
                ++col;
            }
            sheet_DOU.Range["A1", "AZ1"].Font.Bold = true;
            idx = 2;
            foreach (dou_log l in dou_logs)
            {
                col = 1;
                sheet_DOU.Cells[idx, col] = l.getDateTime().ToString("MM/dd/yyyy") != null ? l.getDateTime().ToString("MM/dd/yyyy") : "";
                ++col;
                sheet_DOU.Cells[idx, col] = l.getDateTime().ToString("HH:mm:ss") != null ? l.getDateTime().ToString("HH:mm:ss") : "";
                ++col;
                List<String> msgs = l.getDOUList();
                foreach (String msg in msgs)
                {
                    sheet_DOU.Cells[idx, col] = msg;
                    ++col;
                }
                ++idx;
            }
            #endregion
            #region English parameter sheet
            // Header names come from param_log in English units and start at column 4, after DATE,
            // TIME and MESSAGE.
            List<string> engheader = param_log.getParameterHeader(enum_units_t.ENGLISH);
            sheet_param_eng.Cells[1, 1] = "DATE";
            sheet_param_eng.Cells[1, 2] = "TIME";
            sheet_param_eng.Cells[1, 3] = "MESSAGE";
            col = 4;
            foreach (String s in engheader)
            {
                sheet_param_eng.Cells[1, col] = s;
                ++col;
            }
            sheet_param_eng.Range["A1", "AZ1"].Font.Bold = true;
            idx = 2;
            // Seeded with the first log's own values, so the first row never turns red; each later
            // row is compared with the row above.
            List<string> eparam_old = new List<string>();
            if (param_logs.Count > 0)
            {
                eparam_old =  param_logs[0].getParameters(enum_units_t.ENGLISH);
            }
            foreach (param_log l in param_logs)
            {
                col = 1;
                sheet_param_eng.Cells[idx, col] = l.getDateTime().ToString("MM/dd/yyyy") != null ? l.getDateTime().ToString("MM/dd/yyyy") : "";
                ++col;
                sheet_param_eng.Cells[idx, col] = l.getDateTime().ToString("HH:mm:ss") != null ? l.getDateTime().ToString("HH:mm:ss") : "";
                ++col;
                // The MESSAGE column holds the log message; unlike the parameter CSV, no category
                // cell is written.
                sheet_param_eng.Cells[idx, col] = l.getLogMsg() != null ? l.getLogMsg() : "";
                ++col;
                List<string> eparam = l.getParameters(enum_units_t.ENGLISH);
                for (int i = 0; i < eparam.Count; ++i)
                {
                    sheet_param_eng.Cells[idx,col] = eparam[i];
                    // A value that differs from the same column in the previous parameter log is
                    // colored red, marking which settings changed between logs.
                    if(eparam[i] != eparam_old[i])
                    {
                        sheet_param_eng.Cells[idx, col].Font.Color = System.Drawing.Color.Red;
                    }
                    ++col;
                }
                eparam_old = eparam;
                ++idx;
            }
            #endregion
            #region Metric parameter sheet
            // Same layout and change marking as the English sheet, with names and values in metric
            // units.
            List<string> metheader = param_log.getParameterHeader(enum_units_t.METRIC);
            sheet_param_met.Cells[1, 1] = "DATE";
            sheet_param_met.Cells[1, 2] = "TIME";
            sheet_param_met.Cells[1, 3] = "MESSAGE";
            col = 4;
            foreach (String s in metheader)
            {
                sheet_param_met.Cells[1, col] = s;
                ++col;
            }
            sheet_param_met.Range["A1", "AZ1"].Font.Bold = true;
            idx = 2;
            List<string> mparam_old = new List<string>();
            if (param_logs.Count > 0)
            {
                mparam_old = param_logs[0].getParameters(enum_units_t.METRIC);
            }
            foreach (param_log l in param_logs)
            {
                col = 1;
                sheet_param_met.Cells[idx, col] = l.getDateTime().ToString("MM/dd/yyyy") != null ? l.getDateTime().ToString("MM/dd/yyyy") : "";
                ++col;
                sheet_param_met.Cells[idx, col] = l.getDateTime().ToString("HH:mm:ss") != null ? l.getDateTime().ToString("HH:mm:ss") : "";
                ++col;
                sheet_param_met.Cells[idx, col] = l.getLogMsg() != null ? l.getLogMsg() : "";
                ++col;
                List<string> mparam = l.getParameters(enum_units_t.METRIC);
                for (int i = 0; i < mparam.Count; ++i)
                {
                    sheet_param_met.Cells[idx, col] = mparam[i];
                    if (mparam[i] != mparam_old[i])
                    {
                        sheet_param_met.Cells[idx, col].Font.Color = System.Drawing.Color.Red;
                    }
                    ++col;
                }
                mparam_old = mparam;
                ++idx;
            }
            #endregion

            //autofit the columns
            sheet_events.Range["A1", "AZ1000"].Columns.AutoFit();
            // Autofit only measures rows 1 to 1000 of columns A to AZ, so widths ignore any later
            // rows.
            sheet_param_met.Range["A1", "AZ1000"].Columns.AutoFit();
            sheet_param_eng.Range["A1", "AZ1000"].Columns.AutoFit();
            sheet_DOU.Range["A1", "AZ1000"].Columns.AutoFit();
            sheet_all.Range["A1", "AZ1000"].Columns.AutoFit();
            //set the first sheet as the default
            wb.Sheets[1].Select();

            // The save result is kept and returned at the end, so the close and release steps
            // below still run after a failed save.
            bool saved = true;
            try
            {
                // SaveCopyAs writes the workbook to filename without making it the open workbook's
                // path, so the Close(false) that follows discards it unsaved.
                xlApp.ActiveWorkbook.SaveCopyAs(filename);
            }
            catch
            {
                saved = false;
                MessageBox.Show(string.Format("File Could Not Be Opened"),
                                                "Error Saving",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);
            }
            ((Excel._Workbook)wb).Close(false, Type.Missing, Type.Missing);
            wbs.Close();
            // Quit asks Excel to exit, but the process stays alive while any runtime callable
            // wrapper still references it.
            xlApp.Quit();
            //httpps://msdn.microsoft.com/EN-US/library/ms177587.aspx
            while (Marshal.ReleaseComObject(sheet_events) != 0) ;
            while (Marshal.ReleaseComObject(sheet_param_met) != 0) ;
            while (Marshal.ReleaseComObject(sheet_param_eng) != 0) ;
            while (Marshal.ReleaseComObject(sheet_DOU) != 0) ;
            while (Marshal.ReleaseComObject(sheet_all) != 0) ;
            while (Marshal.ReleaseComObject(wb) != 0) ;
            while (Marshal.ReleaseComObject(wbs) != 0) ;
            while (Marshal.ReleaseComObject(xlApp) != 0) ;
            // ReleaseComObject returns the remaining reference count, so each loop above drops
            // every reference its wrapper holds. Nulling the variables and then collecting and
            // waiting for finalizers clears wrappers created along the way, such as those for
            // Cells and Range, so the Excel process can exit.
            sheet_events = null;
            sheet_param_met = null;
            sheet_param_eng = null;
            sheet_DOU = null;
            sheet_all = null;
            wb = null;
            wbs = null;
            xlApp = null;
            
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return saved;
        }
        /// <summary>
        /// Runs on the worker thread. It opens the FTDI link, reads the full image into
        /// data_buffer, saves it as a .zmod file in a mod folder beside the executable, parses it
        /// and closes the link. Results reach the user only through Status_msg, CurrentModFile and
        /// message boxes.
        /// </summary>
        private void download_data()
        {
            Status_msg = "Downloading";
            // Any result above zero returns at once, before the Cleanup_MM_FTDI call further down
            // is reached.
            if(Init_MM_FTDI() > 0)
            {
                Status_msg = "FTDI Init Failed";
                return;
            }
            // A fresh buffer is made for each download, so the previous image is no longer held
            // even when this download fails.
            data_buffer = new byte[MM_data_size];
            if(Download_MM(data_buffer) == 0)
            {
                // The first four bytes of the image are the serial number; parseData reads it
                // again from the same offset.
                SN = BitConverter.ToUInt32(data_buffer, 0);
                String savepath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                savepath = System.IO.Path.Combine(savepath, "mod");
                if(Directory.Exists(savepath) == false)
                {
                    Directory.CreateDirectory(savepath);
                }
                // The name is N, the serial padded to six digits, a space, today's date and .zmod.
                // Serial 1234, for example, gives N001234 followed by the date, so a second
                // download of the same unit on the same day hits the overwrite prompt.
                String GENERATEDFILENAME = System.IO.Path.Combine(savepath,String.Format("N{0:D6} {1}.zmod", SN, DateTime.Now.ToString("yyyy_MM_dd")));
                // Set before the overwrite prompt, so the shown path changes even if the user
                // declines.
                CurrentModFile = GENERATEDFILENAME;
                bool save_file = true;
                if (File.Exists(GENERATEDFILENAME) == true)
                {
                    // Yes is the default button; only No skips the write.
                    if (MessageBox.Show("Overwrite Existing File? \n" + GENERATEDFILENAME,
                                                      "File Save Warning",
                                                      MessageBoxButton.YesNo,
                                                      MessageBoxImage.Warning,
                                                      MessageBoxResult.Yes) == MessageBoxResult.No)                    {
                        save_file = false;
                    }
                }
                // Declining skips both the write and parseData, so the log lists keep what they
                // held before.
                if (save_file == true)
                {
                   
                    try
                    {
                        // FileMode.Create truncates an existing file. Parsing runs inside the
                        // using blocks, so the file is still open while parseData shows any
                        // message.
                        using (FileStream fs = File.Open(GENERATEDFILENAME, FileMode.Create))
                        {
                            using (BinaryWriter bw = new BinaryWriter(fs))
                            {
                                bw.Write(data_buffer);
                                if (parseData() == true)
                                {
                                    Status_msg = "Download Complete";
                                }
                                else
                                {
                                    CurrentModFileCorrupted = "(CORRUPTED)";
                                    Status_msg = "Data Corrupted";
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Reports any exception from creating or writing the file, including one
                        // raised inside parseData.
                        MessageBox.Show("Error Saving File",
                                                "File Error",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Error);
                    }
                }
            }
            else
            {
                Status_msg = "DOWNLOAD FAILED";
            }
            // Reached after both a successful and a failed download, closing the link opened
            // above.
            Cleanup_MM_FTDI();
            return;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name when it is omitted; every caller in this window
        /// passes it explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #region Button Handlers
        /// <summary>
        /// Download button. When the claim succeeds, it waits for the previous worker and starts a
        /// new one that downloads and then drops the claim; when the claim fails, the click does
        /// nothing.
        /// </summary>
        private void DownloadMM(object sender, RoutedEventArgs e)
        {
            if (try_claim_thread() == true)
            {
                if (t != null)
                {
                    // The previous worker may still be running after it released Busy, so it is
                    // joined before t is replaced.
                    t.Join();
                }
                t = new Thread(() =>
                {
                    download_data();
                    unclaim_thread();
                }
                );
                t.Start();
            }
        }
        /// <summary>
        /// Decodes data_buffer into the header fields and the three log lists. The lists are
        /// cleared first, so a rejected image leaves them empty. A buffer whose length is not
        /// MM_data_size is not decoded and still returns true with empty lists; only the signature
        /// check returns false.
        /// </summary>
        private bool parseData()
        {
            dou_logs.Clear();
            event_logs.Clear();
            param_logs.Clear();
            updateFileLogCountOnScreen();
            if (data_buffer.Length == MM_data_size)
            {
                // The two bytes at offset 126, read by BitConverter as a UInt16, must equal
                // 0xAA55, or the image is rejected before any field is decoded.
                if(BitConverter.ToUInt16(data_buffer,126) != 0xAA55)
                {
                    MessageBox.Show("Memory Module data is corrupted and cannot be parsed accurately. Re-download the data from the Z100 Controller.",
                        "Data Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return false;
                }
                // Header layout read here: serial at offset 0 (4 bytes), log start indexes at 8,
                // 10 and 12 (2 bytes each), model byte at 16, and five 2-byte calibration values
                // at 18 through 26.
                SN = BitConverter.ToUInt32(data_buffer, 0);
                BatteryCalibrationConfig.battery_low_adc = BitConverter.ToUInt16(data_buffer, 18);
                BatteryCalibrationConfig.battery_high_adc = BitConverter.ToUInt16(data_buffer, 20);
                BatteryCalibrationConfig.production_420_zero = BitConverter.ToUInt16(data_buffer, 22);
                BatteryCalibrationConfig.production_420_span = BitConverter.ToUInt16(data_buffer, 24);
                BatteryCalibrationConfig.temp_sensor_22C = BitConverter.ToUInt16(data_buffer, 26);
                event_log_start_index = BitConverter.ToUInt16(data_buffer, 8);
                param_log_start_index = BitConverter.ToUInt16(data_buffer, 10);
                dou_log_start_index = BitConverter.ToUInt16(data_buffer, 12);
                model = (enum_model_t)data_buffer[16];
                // The start indexes pass through the check helpers by reference before they are
                // used to walk the slots.
                check_event_index(ref event_log_start_index);
                check_param_index(ref param_log_start_index);
                check_dou_index(ref dou_log_start_index);
                // Walks EVENT_LOG_COUNT slots from the start index, advancing with
                // inc_event_index. Only slots whose isLogWritten reports true are kept, so list
                // order follows slot order from the start index; the two loops below work the same
                // way.
                UInt32 event_cnter = event_log_start_index;
                for (int i = 0; i < EVENT_LOG_COUNT; ++i)
                {
                    event_log log = new event_log();
                    log.addData(data_buffer, get_event_address(event_cnter), model);
                    if (log.isLogWritten() == true)
                    {
                        event_logs.Add(log);
                    }
                    event_cnter = inc_event_index(event_cnter);
                }
                UInt32 param_cnter = param_log_start_index;
                for (int i = 0; i < PARAM_LOG_COUNT; ++i)
                {
                    param_log log = new param_log();
                    // Parameter logs also receive the calibration values decoded above.
                    log.addData(data_buffer, get_param_address(param_cnter), model, BatteryCalibrationConfig);
                    if (log.isLogWritten() == true)
                    {
                        param_logs.Add(log);
                    }
                    param_cnter = inc_param_index(param_cnter);
                }
                UInt32 dou_cnter = dou_log_start_index;
                for (int i = 0; i < DOU_LOG_COUNT; ++i)
                {
                    dou_log log = new dou_log();
                    log.addData(data_buffer, get_dou_address(dou_cnter), model);
                    if(log.isLogWritten() == true)
                    {
                        dou_logs.Add(log);
                    }
                    dou_cnter = inc_dou_index(dou_cnter);
                }
            }
            // Announces the refilled counts and any new calibration values.
            updateFileLogCountOnScreen();
            return true;
        }
        /// <summary>
        /// Runs on the UI thread. It holds the claim while the user picks a .zmod file, reads the
        /// file whole into data_buffer and parses it, then releases the claim on both the chosen
        /// and the cancelled path.
        /// </summary>
        private void SelectFile_Click(object sender, RoutedEventArgs e)
        {
            // parseData refills the lists and buffer that the download and save workers read, so
            // no file is opened while one of them holds Busy.
            if (try_claim_thread() == false)
            {
                Status_msg = "Busy";
                return;
            }
            Status_msg = "Selecting .zmod File";
            // The dialog starts in the mod folder beside the executable, where download_data saves
            // its files.
            String runningpath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            runningpath = System.IO.Path.Combine(runningpath, "mod");
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = runningpath;
            openFileDialog.Filter = "mod files (*.zmod)|*.zmod";
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog() == true)
            {
                CurrentModFile = openFileDialog.FileName;
                // A file of any length is read; parseData decodes only one of exactly MM_data_size
                // bytes.
                data_buffer = File.ReadAllBytes(openFileDialog.FileName);
                if (parseData() == true)
                {
                    Status_msg = ".zmod File Opened";
                }
                else
                {
                    CurrentModFileCorrupted = "(CORRUPTED)";
                    Status_msg = "Data Corrupted";
                }
            }
            else
            {
                Status_msg = "File Select Cancelled";
            }
            unclaim_thread();
        }
        /// <summary>
        /// Returns a ModOutput folder inside the folder of _modpath, creating it if needed. When
        /// the path has no directory part, such as the initial NA, GetDirectoryName gives an empty
        /// string and the user's Documents folder is returned instead.
        /// </summary>
        private String create_mod_output_subfolder(String _modpath)
        {
            String ret = System.IO.Path.GetDirectoryName(_modpath);
            if (String.IsNullOrEmpty(ret) == false)
            {
                ret = System.IO.Path.Combine(ret,"ModOutput");
                Directory.CreateDirectory(ret);
                return ret;
            }
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }
        /// <summary>
        /// Save button for the merged CSV. Busy is checked first only to reject early; the real
        /// claim is taken after the dialog closes, and a failed claim shows an error.
        /// </summary>
        private void SaveCsv_click(object sender, RoutedEventArgs e)
        {
            if (Busy == true)
            {
                Status_msg = "Busy";
                return;
            }
            Status_msg = "Select File Name";
            // There is nothing to export when all three lists are empty.
            if (EventLogCount + ParameterLogCount + DOULogCount == 0)
            {
                Status_msg = "No Data To Save";
                MessageBox.Show(string.Format("No Data To Save"),
                                                "No Data",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = create_mod_output_subfolder(CurrentModFile);
            String savefilename = System.IO.Path.GetFileNameWithoutExtension(CurrentModFile);
            saveFileDialog.FileName = savefilename + ".csv";
            saveFileDialog.Filter = "csv files (*.csv)|*.csv";
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() == true)
            {
                if (try_claim_thread() == true)
                {
                    Status_msg = "Saving " + System.IO.Path.GetFileName(saveFileDialog.FileName);
                    if (t != null)
                    {
                        t.Join();
                    }
                    // The worker captures the dialog and reads its FileName off the UI thread; it
                    // drops the claim before writing the final status.
                    t = new Thread(() =>
                    {
                        bool saved = write_csv(saveFileDialog.FileName);
                        unclaim_thread();
                        Status_msg = saved ? "Saving Done" : "Save Error";
                    }
                );
                    t.Start();
                }
                else
                {
                    Status_msg = "Save Error";
                    MessageBox.Show("Busy Error Could Not Save",
                                                "Error Saving",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);
                }
            }
            else
            {
                Status_msg = "File Select Cancelled";
            }
        }
        /// <summary>
        /// Same flow as SaveCsv_click, for the parameter logs in English units. The data check sums
        /// all three lists, so a file with no parameter logs gets only its header line.
        /// </summary>
        private void SaveParamCSV(object sender, RoutedEventArgs e)
        {
            if (Busy == true)
            {
                Status_msg = "Busy";
                return;
            }
            if (EventLogCount + ParameterLogCount + DOULogCount == 0)
            {
                Status_msg = "No Data To Save";
                MessageBox.Show(string.Format("No Data To Save"),
                                                "No Data",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = create_mod_output_subfolder(CurrentModFile);
            String savefilename = System.IO.Path.GetFileNameWithoutExtension(CurrentModFile);
            saveFileDialog.FileName = savefilename + "_parameterEnglish.csv";
            saveFileDialog.Filter = "csv files (*.csv)|*.csv";
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() == true)
            {
                Status_msg = "Saving " + System.IO.Path.GetFileName(saveFileDialog.FileName);
                if (try_claim_thread() == true)
                {
                    if (t != null)
                    {
                        t.Join();
                    }
                    t = new Thread(() =>
                    {
                        bool saved = write_parametercsv(saveFileDialog.FileName, enum_units_t.ENGLISH);
                        unclaim_thread();
                        Status_msg = saved ? "Saving Done" : "Save Error";
                    }
                    );
                    t.Start();
                }
                else
                {
                    Status_msg = "Save Error";
                    MessageBox.Show("Busy Error Could Not Save",
                                                "Error Saving",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);
                }
            }
            else
            {
                Status_msg = "File Select Cancelled";
            }


        }
        /// <summary>
        /// Metric variant of SaveParamCSV; only the suggested file name and the unit system differ.
        /// </summary>
        private void SaveParamCSVMetric(object sender, RoutedEventArgs e)
        {
            if (Busy == true)
            {
                Status_msg = "Busy";
                return;
            }
            if (EventLogCount + ParameterLogCount + DOULogCount == 0)
            {
                Status_msg = "No Data To Save";
                MessageBox.Show(string.Format("No Data To Save"),
                                                "No Data",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = create_mod_output_subfolder(CurrentModFile);
            String savefilename = System.IO.Path.GetFileNameWithoutExtension(CurrentModFile);
            saveFileDialog.FileName = savefilename + "_parameterMetric.csv";
            saveFileDialog.Filter = "csv files (*.csv)|*.csv";
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() == true)
            {
                Status_msg = "Saving " + System.IO.Path.GetFileName(saveFileDialog.FileName);
                if (try_claim_thread() == true)
                {
                    if (t != null)
                    {
                        t.Join();
                    }
                    t = new Thread(() =>
                    {
                        bool saved = write_parametercsv(saveFileDialog.FileName, enum_units_t.METRIC);
                        unclaim_thread();
                        Status_msg = saved ? "Saving Done" : "Save Error";
                    }
                    );
                    t.Start();
                }
                else
                {
                    Status_msg = "Save Error";
                    MessageBox.Show("Busy Error Could Not Save",
                                                "Error Saving",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);
                }
            }
            else
            {
                Status_msg = "File Select Cancelled";
            }
        }
        /// <summary>
        /// Same flow for the daily logs, suggesting a name that ends in _daily.csv.
        /// </summary>
        private void SaveDOU_click(object sender, RoutedEventArgs e)
        {
            if (Busy == true)
            {
                Status_msg = "Busy";
                return;
            }
            if (EventLogCount + ParameterLogCount + DOULogCount == 0)
            {
                Status_msg = "No Data To Save";
                MessageBox.Show(string.Format("No Data To Save"),
                                                "No Data",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = create_mod_output_subfolder(CurrentModFile);
            String savefilename = System.IO.Path.GetFileNameWithoutExtension(CurrentModFile);
            saveFileDialog.FileName = savefilename + "_daily.csv";
            saveFileDialog.Filter = "csv files (*.csv)|*.csv";
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() == true)
            {
                Status_msg = "Saving " + System.IO.Path.GetFileName(saveFileDialog.FileName);
                if (try_claim_thread() == true)
                {
                    if (t != null)
                    {
                        t.Join();
                    }
                    t = new Thread(() =>
                    {
                        bool saved = write_dailycsv(saveFileDialog.FileName);
                        unclaim_thread();
                        Status_msg = saved ? "Saving Done" : "Save Error";
                    }
                    );
                    t.Start();
                }
                else
                {
                    Status_msg = "Save Error";
                    MessageBox.Show("Busy Error Could Not Save",
                                                "Error Saving",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);
                }
            }
            else
            {
                Status_msg = "File Select Cancelled";
            }
        }
        /// <summary>
        /// Same flow for the Excel export; the whole workbook is built and saved on the worker
        /// thread.
        /// </summary>
        private void SaveExcel_Click(object sender, RoutedEventArgs e)
        {
            if (Busy == true)
            {
                Status_msg = "Busy";
                return;
            }
            if (EventLogCount + ParameterLogCount + DOULogCount == 0)
            {
                Status_msg = "No Data To Save";
                MessageBox.Show(string.Format("No Data To Save"),
                                                "No Data",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = create_mod_output_subfolder(CurrentModFile);
            String savefilename = System.IO.Path.GetFileNameWithoutExtension(CurrentModFile);
            saveFileDialog.FileName = savefilename + ".xlsx";
            saveFileDialog.Filter = "excel files (*.xlsx)|*.xlsx";
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() == true)
            {
                Status_msg = "Saving " + System.IO.Path.GetFileName(saveFileDialog.FileName);
                if (try_claim_thread() == true)
                {
                    if (t != null)
                    {
                        t.Join();
                    }
                    t = new Thread(() =>
                    {
                        // write_excel returns the save result after closing the workbook and
                        // releasing Excel.
                        bool saved = write_excel(saveFileDialog.FileName);
                        unclaim_thread();
                        Status_msg = saved ? "Saving Done" : "Save Error";
                    }
                    );
                    t.Start();
                }
                else
                {
                    Status_msg = "Save Error";
                    MessageBox.Show("Busy Error Could Not Save",
                                                "Error Saving",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);
                }
            }
            else
            {
                Status_msg = "File Select Cancelled";
            }
        }

        #endregion
    }
}
