/*
 * Runs a one-shot screen-capture OCR. The user selects an area in ScreenshotForm, the image is
 * saved as a temporary PNG, the native wechat_ocr call hands back JSON through a callback, and the
 * recognised lines are joined and written to a named pipe. Paths come from WeChatPathResolver, and
 * nothing proceeds unless it yields both the OCR binary and the install folder. stop_ocr runs only
 * after wechat_ocr has returned, and the temp file is removed in the same finally block. Program
 * calls RunOcrDirectly statically without ever showing the form.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace wxocr
{
    public partial class Form1 : Form
    {

        private const string MMF_NAME = "Global\\MySharedMemory"; // 共享内存名称
        private const string EVENT_NAME = "Global\\MySharedMemoryEvent"; // 自动重置事件名称
        private const int CAPACITY = 1024; // 缓冲区大小


        public Form1()
        {
            InitializeComponent();
           
        }

        /// <summary>
        /// The OCR binary and install folder are marshalled as UTF-16 strings and the image path as
        /// an ANSI string. The text result comes back only through the callback, and a true return
        /// is what makes the caller read it.
        /// </summary>
        [DllImport("wcocr.dll", EntryPoint = "wechat_ocr", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool wechat_ocr(
            [MarshalAs(UnmanagedType.LPWStr)] string ocr_exe,
            [MarshalAs(UnmanagedType.LPWStr)] string wechat_dir,
            [MarshalAs(UnmanagedType.LPStr)] string imgfn,
            SetResultDelegate set_res
        );

        /// <summary>
        /// Called once wechat_ocr has returned, even when reading its result throws.
        /// </summary>
        [DllImport("wcocr.dll", EntryPoint = "stop_ocr", CallingConvention = CallingConvention.Cdecl)]
        public static extern void stop_ocr();

        // 回调函数的委托类型定义
        public delegate void SetResultDelegate(IntPtr result);

        // 用于存储OCR结果的类
        public class StringResult
        {
            /// <summary>
            /// Starts empty, so if the callback never fires GetResult returns "", which the caller
            /// treats as no result.
            /// </summary>
            public string result_ = "";

            // 回调函数实现
            public void SetResult(IntPtr dt)
            {
                // The native side passes a zero-terminated byte buffer, and its length is found by
                // scanning to the first zero byte. For example, bytes 7B 7D 00 give length 2 and
                // the text "{}".
                int length = 0;
                while (Marshal.ReadByte(dt, length) != 0)
                    length++;

                byte[] data = new byte[length];
                Marshal.Copy(dt, data, 0, length);

                // Each callback replaces any earlier result; nothing is appended.
                result_ = Encoding.UTF8.GetString(data); // 尝试UTF-8编码
            }

            // 获取OCR结果
            public string GetResult()
            {
                return result_;
            }
        }

        /// <summary>
        /// Matches the JSON the callback delivers. Only ocr_response is used here, and each item's
        /// text becomes one line.
        /// </summary>
        public class OcrResponse
        {
            public int errcode { get; set; }
            public string imgpath { get; set; }
            public int width { get; set; }
            public int height { get; set; }
            public OcrItem[] ocr_response { get; set; }
        }

        public class OcrItem
        {
            public double left { get; set; }
            public double top { get; set; }
            public double right { get; set; }
            public double bottom { get; set; }
            public double rate { get; set; }
            public string text { get; set; }
        }
        //静态直接调用微信ocr
        public static void RunOcrDirectly()
        {
            // 获取微信路径
            var paths = WeChatPathResolver.GetWeChatPaths();
            var ocrExePath = paths.OcrExePath;
            var wechatInstallDir = paths.InstallDir;

            // Without both paths there is nothing to run, so the method returns silently and Main,
            // and with it the process, ends.
            if (string.IsNullOrEmpty(ocrExePath) || string.IsNullOrEmpty(wechatInstallDir))
            {
                return;
            }

            using (ScreenshotForm screenshotForm = new ScreenshotForm())
            {
                // If the capture is cancelled or gives no image, OCR is skipped and no temp file
                // is created.
                if (screenshotForm.ShowDialog() == DialogResult.OK && screenshotForm.CapturedImage != null)
                {
                    // The same file name in the temp folder is reused and overwritten on every
                    // run.
                    string imagePath = Path.Combine(Path.GetTempPath(), "temp_screenshot.png");
                    bool ocrCalled = false;

                    try
                    {
                        screenshotForm.CapturedImage.Save(imagePath, System.Drawing.Imaging.ImageFormat.Png);

                        var strResult = new StringResult();
                        SetResultDelegate setResult = strResult.SetResult;


                        bool ocrStarted = wechat_ocr(ocrExePath, wechatInstallDir, imagePath, setResult);
                        // Set only after the native call returns, so the stop_ocr in finally
                        // always follows a completed wechat_ocr. If the call itself throws, this
                        // stays false and stop_ocr is not called.
                        ocrCalled = true;

                        if (ocrStarted)
                        {
                            string jsonResult = strResult.GetResult();
                            if (!string.IsNullOrEmpty(jsonResult))
                            {
                                var ocrResponse = JsonConvert.DeserializeObject<OcrResponse>(jsonResult);
                                // Lines keep response order. A line ending in hyphens has them
                                // trimmed and is joined to the next line without a space, and the
                                // merged line is checked again. All lines are then joined with
                                // spaces, so ["inter-", "national", "law"] becomes "international
                                // law".
                                if (ocrResponse != null && ocrResponse.ocr_response != null)
                                {
                                    // 合并OCR结果文本
                                    var textLines = ocrResponse.ocr_response.Select(item => item.text).ToList();

                                    // 处理分割的英文单词
                                    for (int i = 0; i < textLines.Count - 1; i++)
                                    {
                                        // 检查当前行是否以连字符结尾
                                        if (textLines[i].EndsWith("-"))
                                        {
                                            // 合并连字符结尾和下一行的第一个词
                                            textLines[i] = textLines[i].TrimEnd('-') + textLines[i + 1].Trim();

                                            // 移除原本的下一行（因为已经合并）
                                            textLines.RemoveAt(i + 1);

                                            // 由于批量删除，索引重置
                                            i--;
                                        }
                                    }

                                    // 合并所有文本
                                    string ocrText = string.Join(" ", textLines);
                                    
                                    // Send failures are handled inside sendData and never reach
                                    // the catch below.
                                    sendData(ocrText);


                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures while saving the image, calling OCR or parsing the JSON are
                        // only printed, and the finally block still runs.
                        Console.WriteLine($"错误: {ex.Message}");
                    }
                    finally
                    {
                        // 停止OCR服务
                        if (ocrCalled)
                        {
                            stop_ocr();
                        }

                        // 清理临时文件
                        if (File.Exists(imagePath))
                        {
                            File.Delete(imagePath);
                        }
                    }
                }
            }
        }



        private void btnRunOCR_Click(object sender, EventArgs e)
        {
        }


        private void Form1_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Connects a local pipe client and writes the UTF-8 bytes once, with no length prefix or
        /// terminator. The client is closed when the using block ends.
        /// </summary>
        private  static void sendData(string message)
        {
            try
            {

                using (var pipeClient = new NamedPipeClientStream(".", "MyDataPipezy", PipeDirection.InOut))
                {
                    // 设置连接超时时间
                    pipeClient.Connect(5000); // 5 秒超时

                    // 发送数据
                    byte[] data = Encoding.UTF8.GetBytes(message);
                    pipeClient.Write(data, 0, data.Length);

                    Console.WriteLine("数据已发送");
                }
            }
            catch (Exception ex)
            {
                // A connect timeout when no server is listening, or a broken pipe, is only
                // printed, and the OCR text is then dropped.
                Console.WriteLine($"错误: {ex.Message}");
            }
 
        }

        private   void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
           
        }
    }
}
