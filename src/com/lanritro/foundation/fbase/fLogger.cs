/*
 * Provides a process-wide logger: static calls all go to the shared log instance, which writes
 * timestamped lines to the console by default, or to a file after setLogFile, and passes each line
 * to myListener if one is set. A message is written only when its level is at or above myLogLevel,
 * or when debug is on. Before writing a string message, report rotates the file once it has grown
 * past myMaxSize. Errors while writing are swallowed inside report.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
namespace com.lanritro.foundation.fbase {
	
	/// <summary>
	/// Utility class for logging things
	/// </summary>
	public class fLogger {
		/// <summary>
		/// Filtering is purely numeric: with the default threshold sFatal (4), only Fatal,
		/// Security, Audit and Log (4 to 7) pass.
		/// </summary>
		public const int sAudit = 6;
		public const int sFailure = 3;
		public const int sFatal = 4;
		public const int sInformative = 1;
		public const int sLog = 7;
		public const int sSecurity = 5;
		public const int sSuccess = 0;
		public const int sWarning = 2;
		public const int WARNING = sWarning;
		public const int ERROR = sFailure;

		/// <summary> Levels named by what they report: NONE for detail, ERROR for failures</summary>
		public static class Level {
			public const int NONE = sSuccess;
			public const int ERROR = sFailure;
		}
		private const String TIMESTAMP_FORMAT = "dd.MM.yyyy HH:mm:ss:ffffff";
		/// <summary> Write to this stream!!!!</summary>
		protected System.IO.TextWriter myPs;
		protected System.IO.StreamWriter myLogFile;
		protected int myLogFileCount;
		/// <summary> initial log level</summary>
		private int myLogLevel = sFatal;
		
		
		/// <summary>
		/// Size limit in bytes used by report; setLogSize never lets it fall below minLogFileSize.
		/// </summary>
		protected long myMaxSize = 100000000L;

		protected int myMaxLogFileCount = 10;
		protected const long minLogFileSize = 1000000L;
		/// <summary> the name of these messages as strings</summary>
		private System.String[] snames = new System.String[]{"Success", "Informative", "Warning", "Failure", "Fatal", "Security", "Audit", "Log"};
		/// <summary> Constructs a log with the specified output stream</summary>
		/// <param name="con">the output stream to log to
		/// </param>
		public fLogger(TextWriter con) {
			this.myPs = con;
		}
		
		public static void  setLogLevel(int aLevel) {
			log.myLogLevel = aLevel;
		}
		
		public static void setLogFile(String logFile) {
			setLogFile(logFile, true);
		}

		/// <summary>
		/// The fields change only after the writer opens, so a failed open leaves the previous
		/// output in place before rethrowing. rollLogFile passes append false to start an empty
		/// file. The replaced writer is not closed.
		/// </summary>
		private static void setLogFile(String logFile, bool append) {
			try {
				log.myLogFile = new StreamWriter(logFile, append);
				log.myLogFile.AutoFlush = true;
				log.myPs = log.myLogFile;
			} catch (Exception e) {
				System.Console.Out.WriteLine("Exception occurred while creating StreamWriter : " + e.Message);
				throw;
			}
		}

		public static void  setLogSize(long size) {
            if (size < minLogFileSize)
            {
                // For example, setLogSize(500) stores 1000000.
                size = minLogFileSize;
            }
            log.myMaxSize = size;
		}
		
		public static void  setLogFileDept(int dept) {
			// A depth of zero or less makes rollLogFile keep no numbered copies.
			log.myMaxLogFileCount = dept;
		}

       private static bool debug;
        public static void println(System.String msg)
        {
            log.report(sInformative, msg);
        }
        public static void println(System.Exception e)
        {
            log.report(sInformative, e);
        }
        public static void println(int logLevel, System.String msg)
        {
            log.report(logLevel, msg);
        }
        public static void println(int logLevel, System.Exception e)
        {
            log.report(logLevel, e);
        }

        public static fLoggerListener myListener;
        private static String sDateStr;
        public void report(int logLevel, Exception e) {
            // With debug on, every level is written whatever the threshold.
            if (myLogLevel > logLevel && !debug)
            {
                return;
            }
            try
            {
                String sdata;
                DateTime dt = DateTime.Now;
                sDateStr = dt.ToString(TIMESTAMP_FORMAT);
                // Writes the exception type followed directly by its stack trace, without the
                // message, and never checks the file size.
                sdata = "[" + sDateStr + "]," + e.GetType() + e.StackTrace;
                this.myPs.WriteLine(sdata);
                if (myListener != null)
                {
                    myListener.report(sdata);
                }
            }
            catch (Exception)
            {
            }

        }
        public void report(int logLevel, System.String val)
        {
            if (myLogLevel > logLevel && !debug)
            {
                return;
            }
            try
            {
                DateTime dt = DateTime.Now;
                sDateStr = dt.ToString(TIMESTAMP_FORMAT);
                String sdata = "[" + sDateStr + "]," + val;
                // Rotation applies only after setLogFile has swapped in a StreamWriter. The marker
                // line goes into the old file before it is rolled.
                if ((myPs.GetType() == typeof(StreamWriter)) && (myLogFile != null) && (myLogFile.BaseStream.Length > myMaxSize))
                {
                    myPs.WriteLine("<<<<<<<<<< Log has been closed and a new one created >>>>>>>>>>>>");
                    rollLogFile();
                }
                this.myPs.WriteLine(sdata);

                if (myListener != null)
                {
                    myListener.report(sdata);
                }
            }
            catch (Exception)
            {
            }

        }
		/// <summary> Call this function to check if you should call the report function based on the log level</summary>
		public static bool  canLog(int p_logLevel) {
			// Uses the same test as report but ignores the debug flag.
			return (p_logLevel >= log.getLogLevel());
		}
		public int getLogLevel() {
			return log.myLogLevel;
		}


		public static bool isDebugEnabled(){
			return debug;
		}

		public static void setDebugEnabled(bool enable){
			debug = enable;
		}

		private void rollLogFile(){
			String path = ((FileStream)myLogFile.BaseStream).Name;
			if (myMaxLogFileCount>0){
				// The loop counts down so each target name is already free. With depth 10, _9 is
				// deleted, then _8 becomes _9 and so on until _0 becomes _1.
				for (int i=myMaxLogFileCount-1;i>=0;i--){
					String fName = path+"_"+i;
					if (File.Exists(fName)){
						if (i==myMaxLogFileCount-1){
							File.Delete(fName);
						}else{
							String nName = path+"_"+(i+1);
							File.Move(fName,nName);
						}
					}
				}
				// The copy is named with myLogFileCount as its suffix.
				File.Copy(path, (path+"_"+myLogFileCount),true);
			}
			// The stream is closed before deleting, so the path can be removed and reopened as a
			// new empty file.
			myLogFile.BaseStream.Close();
			File.Delete(path);
			setLogFile(path,false);
		}
		public static void  close() {
			if (log.myPs != null) {
				log.myPs.WriteLine("--------- Log File Closed ---------");

				// Closes whichever writer is current, which is Console.Out if no file was set.
				// Later reports then hit a null writer, and the exception is caught, so the
				// message is dropped.
				log.myPs.Close();
				log.myPs = null;
			}
		}
		/// <summary>
		/// Starts on the console so static calls work before any file is configured.
		/// </summary>
		public static fLogger log = new fLogger(System.Console.Out);
	}
}
