/*
 * Starts a separate log-window process and feeds it log entries and color changes. Callers enqueue
 * items with OnLog and OnColorChange into a concurrent queue. A long-running task started by
 * StartUp drains that queue in batches of at most 3000. Each batch becomes a numbered binary temp
 * file in a per-process folder under the user's documents folder. Show-window and clear-log
 * requests are flags that the same task turns into their own command files. The WriteOperationsLog
 * methods send the same kind of records through a NamedPipeClient.
 */
using BabeEx;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;

namespace Win32Player
{
    /// <summary>
    /// Base of the queued items; Type selects the Int32 tag that the writers emit and which payload
    /// follows it.
    /// </summary>
    public abstract class OutputOperationBase
    {
        public abstract EOutputOperationType Type { get; }
    }

    /// <summary>
    /// 日志信息
    /// </summary>
    public class LogInformation : OutputOperationBase
    {
        /// <summary>
        /// 操作类型
        /// </summary>
        public override EOutputOperationType Type
        {
            get { return EOutputOperationType.Log; }
        }

        public DateTime Time { get; set; }

        public string Tag { get; set; }

        public string Message { get; set; }
    }

    public class ChangeColorInformation : OutputOperationBase
    {
        public override EOutputOperationType Type
        {
            get { return EOutputOperationType.ChangeColor; }
        }

        /// <summary>
        /// Console color value; WriteLog sends ConsoleColor.Gray as 0xFFFFFF and every other value
        /// unchanged.
        /// </summary>
        public int Color { get; set; }
    }

    public class LogOperationProxy
    {
		/// <summary>
		/// Int32 command ids; one of these is the first value in each command or batch record
		/// written to a file or the pipe.
		/// </summary>
		const int Pipe_CommandId_ShowWindow = 1;
		const int Pipe_CommandId_ClearLog = 2;
		const int Pipe_CommandId_RunLog = 3;
		const int Pipe_CommandId_StartFrameDecreaseLog = 4;
		const int Pipe_CommandId_StartLuaTimeLog = 5;
		const int Pipe_CommandId_StartFrameTimeLog = 6;
		const int Pipe_CommandId_StartLuaAndImageMemoryLog = 7;
		/// <summary>
		/// 输入输出窗口执行文件名称
		/// </summary>
		const string LogExecuteFileName = "Win32Player.OutputWindow.exe";

		/// <summary>
		/// 输入输出窗口的进程标识
		/// </summary>
		public System.Diagnostics.Process LogProcess { get; private set; }
		const string OutputOperationAddress = "net.pipe://localhost/Process{0}/OutputOperationService";
		const string ConfigureName = "NetNamedPipeBinding_IOutputOperationService";
        /// <summary>
        /// Counter from GetPortNumber, passed to the log window as /PortNumber; it stays 0 until
        /// StartUp runs.
        /// </summary>
        public int PortNumber { get; private set; }
		/// <summary>
		/// {0} is PortNumber and {1} is this process's id.
		/// </summary>
		const string ProcessStartArgument = "/PortNumber:{0} /ParentProcessId:{1}";
		//日志协议封装使用
        private ConcurrentQueue<OutputOperationBase> TaskQueue = new ConcurrentQueue<OutputOperationBase>();
        /// <summary>
        /// Batch buffer reused by Run; it is cleared before each batch, so its contents hold only
        /// until the next pass.
        /// </summary>
        private List<OutputOperationBase> operations = new List<OutputOperationBase>();

		/// <summary>
		/// 一次发送的最大日志的数据
		/// </summary>
		const int SendMaxCount = 3000;
		/// <summary>
		/// Set by StartUp before the worker starts; it names the BabeluaTemp folder and is passed
		/// to the log window.
		/// </summary>
		private int CurrentProcessId;
		private bool IsStart;
		public bool IsRunningDecrease;
		public bool IsRunningFrameTime;
		public bool IsRunningLuaTime;
		public bool IsRunningLuaAndImageMemory;
		/// <summary>
		/// Set by ShowWindow and ClearLog on the caller's thread and consumed by writeLogCommand on
		/// the worker thread.
		/// </summary>
		private bool ShowWindowFlag;
		private bool ClearLogFlag;
		/// <summary>
		/// Number of the next temp file. It wraps from 99999 to 0. Command files and log batches
		/// both use ICount, and each write then advances ICount by one, so no two share a number.
		/// </summary>
		int ICount;
		/// <summary>
		/// Created in StartUp; both WriteOperationsLog overloads also use it as their lock object.
		/// </summary>
		private NamedPipeClient Client;
        /// <summary>
        /// Only the first successful call starts the process and the worker, because later calls
        /// see LogProcess set and do nothing. If Process.Start throws, a message box shows,
        /// LogProcess stays null, and a later call tries again.
        /// </summary>
        public void StartUp()
        {
            try
            {
                if (LogProcess == null)
                {

                    this.PortNumber = this.GetPortNumber();
                    // This must be set before the task starts, because Run builds its folder name
                    // from it.
                    CurrentProcessId = Process.GetCurrentProcess().Id;
                    LogProcess = Process.Start(LogExecuteFileName, string.Format(ProcessStartArgument, PortNumber, CurrentProcessId));
					Client = new NamedPipeClient();
                    IsStart = true;
                    // LongRunning gives the polling loop its own thread instead of tying up a pool
                    // thread.
                    Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("log 通信失败：{0}; port:{1}", e.Message, PortNumber.ToString()));
            }
        }

        /// <summary>
        /// Only sets a flag; the command goes out in a file on Run's next pass.
        /// </summary>
        public void ShowWindow()
        {
            ShowWindowFlag = true;
        }


        public void FrameDecreaseFunc(bool isRun)
        {
        }

        public void LuaTimeFunc(bool isRun)
        {
        }

        public void FrameTimeFunc(bool isRun)
        {
        }

        public void LuaAndImageMemoryFunc(bool isRun)
        {
        }

        public void ClearLog()
        {
			ClearLogFlag = true;
        }

		/// <summary>
		/// Writes one command file when either flag is set, holding the ShowWindow id and then the
		/// ClearLog id as requested. With neither flag set it writes nothing and leaves ICount
		/// unchanged.
		/// </summary>
		void writeLogCommand(string directory)
		{
			if(ShowWindowFlag || ClearLogFlag)
			{
				///临时文件夹
				string tempDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BabeluaTemp" + CurrentProcessId.ToString());

				/// 日志
				if (!Directory.Exists(tempDirectory))
				{
					Directory.CreateDirectory(directory);
				}
				FileStream stream = null;
				// For example, ICount 42 gives temp_42.txt.
				string path = Path.Combine(directory, "temp_" + ICount.ToString() + ".txt");
				//写入本进程对应IO日志的文件对象
				if (!File.Exists(path))
				{
					stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
				}
				else
				{
					stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite);
				}
				BinaryWriter writer = new BinaryWriter(stream);

				// Each flag is read and reset in one step, so a request set meanwhile by the UI
				// thread is kept for the next file.
				if (Interlocked.Exchange(ref ShowWindowFlag, false))
				{
					// Each id is a 4-byte little-endian Int32.
					writer.Write(Pipe_CommandId_ShowWindow);
				}
				if(Interlocked.Exchange(ref ClearLogFlag, false))
				{
					writer.Write(Pipe_CommandId_ClearLog);
				}
				///临时文件编号递加  
				ICount++;
				// After temp_99998 the next number is 0, so file numbers run from 0 to 99998.
				if (ICount == 99999)
				{
					ICount = 0;
				}
				writer.Close();
				stream.Close();
			}
		}
		/// <summary>
		/// File layout: Int32 RunLog id, Int32 item count, then for each item an Int32 type and its
		/// payload. A color is an Int32. A log entry is time, tag and message as length-prefixed
		/// strings. Time uses DateTime.ToString() in the invariant culture, which the log window
		/// parses in the same culture.
		/// </summary>
		void WriteLog(List<OutputOperationBase> operations, string directory)
        {
			///临时文件夹
			string tempDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BabeluaTemp" + CurrentProcessId.ToString());
			
			/// 日志
			if (!Directory.Exists(tempDirectory))
			{
				Directory.CreateDirectory(directory);
			}
			FileStream stream = null;
			string path = Path.Combine(directory, "temp_" + ICount.ToString() + ".txt");
			//写入本进程对应IO日志的文件对象
			if (!File.Exists(path))
			{
				stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
			}
			else
			{
				stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite);
			}
			// The writer closes the stream also when a write throws, so a retry can reopen the file.
			using BinaryWriter writer = new BinaryWriter(stream);
			// Run only calls this with a non-empty batch; an empty list would leave an empty file
			// and keep the same number.
			if (operations.Count > 0)
			{
				///日志进程的一次写日志操作 日志功能调用
				writer.Write(Pipe_CommandId_RunLog);
				writer.Write(operations.Count);
				foreach (OutputOperationBase i in operations)
				{
					writer.Write((int)i.Type);
					if (i.Type == EOutputOperationType.ChangeColor)
					{
						ChangeColorInformation info = i as ChangeColorInformation;
						if (info.Color == (int)ConsoleColor.Gray)
						{
							writer.Write(0xFFFFFF);
						}
						else
						{
							writer.Write(info.Color);
						}
					}
					else if (i.Type == EOutputOperationType.Log)
					{
						LogInformation info = i as LogInformation;
						// Strings use BinaryWriter's default UTF-8 encoding with a 7-bit-encoded
						// length prefix.
						writer.Write(info.Time.ToString(CultureInfo.InvariantCulture));
						// A null tag goes as "", as BinaryWriter throws on null and the retry
						// would never end.
						writer.Write(info.Tag ?? "");
						writer.Write(info.Message);
					}
				}
				///临时文件编号递加  
				ICount++;
				// ICount advances only after the last item is written, so an exception midway
				// keeps the number and the retry writes that file again from its start.
				if (ICount == 99999)
				{
					ICount = 0;
				}
				writer.Close();
				stream.Close();
			}
		}

		/// <summary>
		/// Sends one batch over the pipe in the same record layout, but Color is not mapped and a
		/// null Tag is passed as it is. The lock keeps batches from different threads from
		/// interleaving.
		/// </summary>
		void WriteOperationsLog(List<OutputOperationBase> operations)
		{
			if (this.Client != null)
			{
				lock (this.Client)
				{
					Client.Write(Pipe_CommandId_RunLog);
					Client.Write(operations.Count);
					foreach (OutputOperationBase i in operations)
					{
						Client.Write((int)i.Type);
						if (i.Type == EOutputOperationType.ChangeColor)
						{
							ChangeColorInformation info = i as ChangeColorInformation;
							{
								Client.Write(info.Color);
							}
						}
						else if (i.Type == EOutputOperationType.Log)
						{
							LogInformation info = i as LogInformation;
							Client.Write(info.Time.ToString(CultureInfo.InvariantCulture));
							Client.Write(info.Tag);
							Client.Write(info.Message);
						}
					}
				}
			}

		}
		/// <summary>
		/// Drains the whole queue to the pipe, writing only each item's payload, with no command
		/// id, count or type tag.
		/// </summary>
		void WriteOperationsLog()
		{
			if (this.Client != null)
			{
				lock (this.Client)
				{
					while (TaskQueue.Count > 0)
					{
						OutputOperationBase i;
						TaskQueue.TryDequeue(out i);
						if (i.Type == EOutputOperationType.ChangeColor)
						{
							ChangeColorInformation info = i as ChangeColorInformation;
							{
								Client.Write(info.Color);
							}
						}
						else if (i.Type == EOutputOperationType.Log)
						{
							LogInformation info = i as LogInformation;
							Client.Write(info.Time.ToString(CultureInfo.InvariantCulture));
							Client.Write(info.Tag);
							Client.Write(info.Message);
						}
					}
				}
			}
		}
        /// <summary>
        /// Worker loop that runs while IsStart is true. Each pass either writes pending commands
        /// and then one batch, or, with an empty queue, writes pending commands and sleeps 10 ms.
        /// </summary>
        void Run()
        {
			string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BabeluaTemp" + CurrentProcessId.ToString());
			if (Directory.Exists(directory))
			{
				// Deleting the folder first means numbering starts at temp_0 in an empty folder.
				Directory.Delete(directory, true);
			}
			Directory.CreateDirectory(directory);
			
            while (IsStart)
            {
                // Any exception outside the write retry, such as one from writeLogCommand, is
                // swallowed and the loop goes on.
                try
                {
                    {
                        if (TaskQueue.Count > 0)
                        {
							operations.Clear();
							// Commands are written before the batch, so they get the lower number;
							// for example, with ICount 5 a clear request goes to temp_5 and the
							// batch to temp_6.
							writeLogCommand(directory);
							// For example, 7000 queued items go out as 3000, 3000 and 1000 over
							// three passes.
							while (TaskQueue.Count > 0 && operations.Count < SendMaxCount)
                            {
                                OutputOperationBase task;
								if (TaskQueue.TryDequeue(out task))
                                {
                                    operations.Add(task);
                                }
                            }
                            if (operations.Count > 0)
                            {
                                bool waitWrite = false;
                                do
                                {
                                    // A failed write is tried again after a second, under the
                                    // same file number, so the batch is not lost.
                                    try
                                    {
										WriteLog(operations, directory);
                                        waitWrite = false;
                                    }
                                    catch (Exception)
                                    {
                                        waitWrite = true;
                                    }
                                    if (waitWrite)
                                    {
                                        Thread.Sleep(1000);
                                    }
                                }
                                while (waitWrite);
                            }
                        }
                        else
                        {
							//再发clearLog不好，换标记位，按标记发clearLog或者show
							writeLogCommand(directory);
							Thread.Sleep(10);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// If this is the only running process with its name, the stored counter is reset to 1;
        /// otherwise it is incremented, so 3 becomes 4, and an empty value counts as 0. The result
        /// is read back from the ini file and returned.
        /// </summary>
        int GetPortNumber()
        {
            Process[] ptableAll = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            if (ptableAll.Length <= 1)
            {
                INIClass.IniWriteValue("Win32Player", "CurrentProcessMaxId", "1", INIClass.GetConfigIniPath());
            }
            else
            {
                string intValueStr = INIClass.IniReadValue("Win32Player", "CurrentProcessMaxId", "", INIClass.GetConfigIniPath());
                int intValue = 0;
                if (!String.IsNullOrEmpty(intValueStr))
                {
                    intValue = Convert.ToInt32(intValueStr);
                }
                int value = intValue + 1;
                INIClass.IniWriteValue("Win32Player", "CurrentProcessMaxId", value.ToString(), INIClass.GetConfigIniPath());

            }
            return Convert.ToInt32(INIClass.IniReadValue("Win32Player", "CurrentProcessMaxId", "", INIClass.GetConfigIniPath()));
        }

        /// <summary>
        /// Can be called from any thread because the queue is concurrent. The time stamp is taken
        /// at enqueue, not when the entry is written.
        /// </summary>
        public void OnLog(string tag, byte[] message)
        {
            
            TaskQueue.Enqueue(new LogInformation { Time =  DateTime.Now, Tag =tag, Message =EncodingTranslate.UTF8ToUnicode( message) });
        }

        public void OnColorChange(int color)
        {
            // A color change keeps its place in order among the queued log entries.
            TaskQueue.Enqueue(new ChangeColorInformation { Color = color });
        }
    }
}
