/*
 * Scans documents through one of two back ends chosen by OCRClientV3_Global.iSaoMiaoYiType: the
 * AxFiScn control shared from Startup, which is given a PDF file name to write, or a Saraff.Twain
 * session. The TWAIN session delivers pages one at a time; they are saved as numbered JPEGs and
 * JPG2PDF is called when acquisition completes. The expected order is: construct (opens the data
 * source manager), list sources with GetSaoMiaoYi, pick one with SetSelectedIndex, call Acquire,
 * then Dispose. Results leave through globals: ScanCount, PdfFilePath and Guid are written here.
 * The ehPageIndex and ehTabControlIndex events are raised, with tab 2 after a finished scan and
 * tab 0 after a failure.
 */
using System;
using System.Collections.Generic;
using Saraff.Twain;
using System.Windows.Media.Imaging;
using System.Windows;
using AxFiScnLib;
using System.Windows.Forms;

namespace OCRClientV3
{
    class TwainWrapper
    {
        private Twain32 t = new Twain32();
        /// <summary>
        /// -1 matches no valid source, so the first in-range SetSelectedIndex call always assigns
        /// the source.
        /// </summary>
        private int currentIndex = -1;

        /// <summary>
        /// Zero-based number of the next page to save; Acquire resets it.
        /// </summary>
        public int pageIndex = 0;

        AxFiScnLib.AxFiScn fiscan = Startup.fiscan;
        int hwnd = Startup.hwnd;
        bool bopenerror = false;
        /// <summary>
        /// Static, so every wrapper writes to the same entry: Acquire stamps the start time and the
        /// completion handler adds the id and page total.
        /// </summary>
        public static tagLog log = new tagLog();

        public TwainWrapper()
        {
            try
            {
                t.OpenDSM();
            }
            catch (System.Exception ex)
            {
                LocalLog.GetInstance().Info(ex.ToString());
            }
        }

        /// <summary>
        /// Stops at the first source whose name is longer than three characters and starts with
        /// "WIA". Because the loop breaks instead of skipping, any source after it is dropped too:
        /// sources A, WIA-X, B give just A.
        /// </summary>
        public List<string> GetSaoMiaoYi()
        {
            List<string> sourceList = new List<string>();
            for (int i = 0; i < t.SourcesCount; i++)
            {
                string strTemp = t.GetSourceProductName(i);
                //剔除win自带的WIA 
                if (strTemp.Length > 3 && strTemp.Substring(0, 3) == "WIA")
                {
                    break;
                }
                sourceList.Add(strTemp);
            }//end for
            return sourceList;
        }

        /// <summary>
        /// Returns false for an index outside 0..SourcesCount-1. Selecting the current index again
        /// returns true without touching the session. A failure while switching is logged and sends
        /// the UI to tab 0.
        /// </summary>
        public bool SetSelectedIndex(int index)
        {
            try
            {
                if (index < 0 || index > t.SourcesCount - 1)
                {
                    return false;
                }//end if
                if (index == currentIndex)
                {
                    return true;
                }//end if
                t.SourceIndex = index;
                currentIndex = index;
                return true;
            }
            catch (System.Exception ex)
            {
                LocalLog.GetInstance().Info(ex.ToString());

                OCRClientV3_Global.ehTabControlIndex(0, null);
                return false;
            }
        }

        public void Acquire()
        {
            // ScanCount and pageIndex are reset before either back end starts, so pages from an
            // earlier scan are not counted again.
            OCRClientV3_Global.ehPageIndex(this, null);

            OCRClientV3_Global.ScanCount = string.Empty;
            pageIndex = 0;
            try
            {
                // A 14-digit local timestamp running from year down to seconds, kept as the scan's
                // start time.
                string dt = DateTime.Now.ToString("yyyyMMddHHmmss");
                log.begindt = dt;

                if (OCRClientV3_Global.iSaoMiaoYiType == 1)
                {
                    // If no control is available, nothing is scanned and no event follows.
                    if (fiscan != null)
                    {
                        fiscan.TwainDS = OCRClientV3_Global.fiDeviceName;
                        LocalLog.GetInstance().Info(OCRClientV3_Global.fiDeviceName + "to open");
                        // A non-zero return means the scanner did not open; the method stops
                        // before any handler is attached.
                        int ret = fiscan.OpenScanner(hwnd);
                        if (ret != 0)
                        {
                            AcquireError("Failed to open scanner");
                            return;
                        }
                        fiscan.Indicator = false;
                        fiscan.PixelType = 2;
                        fiscan.PaperSupply = 2;

                        // Two settings come from outside. The resolution code follows
                        // ScanthirdParameter.ThirdPageValue. For the rotation code, only the exact
                        // setting string "0" gives 0; any other value, including empty, gives 4.
                        if (ScanthirdParameter.ThirdPageValue)
                        {
                            fiscan.Resolution = 2;
                        }
                        else
                        {
                            fiscan.Resolution = 0;
                        }

                        fiscan.PaperSize = 0;
                        fiscan.AutoBright = true;
                        fiscan.AutoBorderDetection = true;

                        if (OCRClientV3_Setting.GetInstance().strScanAutoRotate == "0")
                        {
                            fiscan.Rotation = 0;
                        }
                        else
                        {
                            fiscan.Rotation = 4;
                        }
                        fiscan.EdgeRepair = true;
                        fiscan.MultiFeed = 2;
                        fiscan.ScanTo = 0;

                        // A fresh 32-character id names the output. The control gets the path
                        // without an extension, and the path published after StartScan is this
                        // same base plus ".pdf".
                        string guid = Guid.NewGuid().ToString().Replace("-", "");

                        fiscan.FileName = GlobalDirectory.GetInstance().pdfDirectory + guid;
                        fiscan.FileCounter = -1;
                        fiscan.FileType = 5;
                        fiscan.ShowSourceUI = false;

                        // Handlers are added on every Acquire and removed again in Dispose, so
                        // repeated scans do not accumulate them on the shared control.
                        fiscan.NegotiateCapabilities += new System.EventHandler(fiscan_NegotiateCapabilities);
                        fiscan.ScanToFile += (fiscan_ScanToFile);

                        // On failure the error code is shown in hex, and Dispose detaches the
                        // handlers just added and closes the scanner.
                        ret = fiscan.StartScan(hwnd);
                        if (ret != 0)
                        {
                            AcquireError("Failed to scan, error code = 0x" + fiscan.ErrorCode.ToString("X"));
                            Dispose();
                            return;
                        }

                        // Reached only when StartScan returned 0; these globals then point at the
                        // PDF file name given to the control.
                        OCRClientV3_Global.PdfFilePath = GlobalDirectory.GetInstance().pdfDirectory + guid + ".pdf";
                        OCRClientV3_Global.Guid = guid;
                        OCRClientV3_Global.ehTabControlIndex(2, null);
                        OCRClientV3_Global.ehPageIndex(this, null);
                    }
                }
                else
                {
                    // Handlers are attached to the shared Twain32 object and duplex is requested
                    // before acquisition starts. EndXfer fires once per page, then
                    // AcquireCompleted or AcquireError ends the run.
                    t.OpenDataSource();
                    t.ShowUI = false;
                    t.DisableAfterAcquire = true;
                    t.EndXfer += new EventHandler<Twain32.EndXferEventArgs>(_twain_EndXfer);
                    t.AcquireCompleted += new EventHandler(_twain_AcquireComplete);
                    t.AcquireError += new EventHandler<Twain32.AcquireErrorEventArgs>(_twain_AcquireError);
                    t.SetCap(TwCap.DuplexEnabled, true);
                    t.Acquire();
                }
            }
            catch (System.Exception ex)
            {
                // An exception from either back end is shown to the user, logged, and sends the UI
                // back to tab 0.
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                LocalLog.GetInstance().Info(ex.ToString());
                OCRClientV3_Global.ehTabControlIndex(0, null);
            }
        }

        /// <summary>
        /// Raised by the control for each file it writes; once bSaoMiaoYiContinue is false, the
        /// next such event cancels the scan.
        /// </summary>
        public void fiscan_ScanToFile(object sender, AxFiScnLib._DFiScnEvents_ScanToFileEvent e)
        {
            if (!OCRClientV3_Global.bSaoMiaoYiContinue)
            {
                fiscan.CancelScan();
            }
        }

        /// <summary>
        /// The capability ids and values are passed through unchanged. The unchecked cast is needed
        /// because 0x80FE is 33022, above short.MaxValue, so its bit pattern is read as a negative
        /// short.
        /// </summary>
        private void fiscan_NegotiateCapabilities(object sender, EventArgs e)
        {
            fiscan.SetCapability(0x1042, 4, 0);

            //WIA_PRIVATE_AUTOCROP(-32514)	TRUE
            fiscan.SetCapability(unchecked((short)0x80FE), 4, 1);
        }

        /// <summary>
        /// Reads iSaoMiaoYiType again to decide which back end to close, so changing that value
        /// between Acquire and Dispose closes the other one. Errors are logged and send the UI to
        /// tab 0 instead of propagating.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (OCRClientV3_Global.iSaoMiaoYiType == 1)
                {
                    fiscan.NegotiateCapabilities -= fiscan_NegotiateCapabilities;
                    fiscan.ScanToFile -= fiscan_ScanToFile;
                    fiscan.CloseScanner(hwnd);
                    t.CloseDSM();
                }
                else
                {
                    t.Dispose();
                    t.CloseDataSource();
                    t.CloseDSM();
                }
            }
            catch (System.Exception ex)
            {
                LocalLog.GetInstance().Info(ex.ToString());

                OCRClientV3_Global.ehTabControlIndex(0, null);
            }
        }

        private void _twain_EndXfer(object sender, Twain32.EndXferEventArgs e)
        {
            try
            {
                // Pages are named by zero-based index padded to five digits: the first page is
                // 00000.jpg and the eleventh is 00010.jpg. FileMode.Create overwrites files with
                // the same name from an earlier scan.
                string jpg_filepath = GlobalDirectory.GetInstance().jpgDirectory + pageIndex.ToString("D5")+".jpg";
                var stream = new System.IO.FileStream(jpg_filepath, System.IO.FileMode.Create);
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.QualityLevel = 80;

                encoder.Frames.Add(BitmapFrame.Create(e.ImageSource as BitmapSource));
                encoder.Save(stream);
                stream.Close();

                // ScanCount holds the number of pages saved so far as text, so after page 0 it is
                // "1".
                OCRClientV3_Global.ScanCount = (pageIndex + 1).ToString();
                OCRClientV3_Global.ehPageIndex(this, null);

                pageIndex++;
                // When continuing is switched off, Dispose closes the session right after the page
                // just saved.
                if (!OCRClientV3_Global.bSaoMiaoYiContinue) Dispose();
            }
            catch (System.Exception ex)
            {
                LocalLog.GetInstance().Info(ex.ToString());

                OCRClientV3_Global.ehTabControlIndex(0, null);
            }
        }

        /// <summary>
        /// Gives the run a new id, copies the page count into the shared log, publishes the PDF
        /// path and switches to tab 2, all before JPG2PDF is called with that path.
        /// </summary>
        private void _twain_AcquireComplete(object sender, EventArgs e)
        {
            string guid = Guid.NewGuid().ToString().Replace("-", "");
            log.guid = guid;
            log.total = OCRClientV3_Global.ScanCount;
            OCRClientV3_Global.PdfFilePath = GlobalDirectory.GetInstance().pdfDirectory + guid + ".pdf";
            OCRClientV3_Global.Guid = guid;
            OCRClientV3_Global.ehTabControlIndex(2, null);
            OCRClientV3_Global.ehPageIndex(this, null);
            GlobalDirectory.GetInstance().JPG2PDF(OCRClientV3_Global.PdfFilePath);
        }

        /// <summary>
        /// Always returns the UI to tab 0. A ScanCount that is null, empty (no page saved yet) or
        /// exactly "0" records nothing more. Any other value means pages were saved, so an
        /// unfinished record is inserted and the user is told the scan is void.
        /// </summary>
        private void _twain_AcquireError(object sender, Twain32.AcquireErrorEventArgs e)
        {
            OCRClientV3_Global.ehTabControlIndex(0, null);
            if (OCRClientV3_Global.ScanCount != null && OCRClientV3_Global.ScanCount != "" && OCRClientV3_Global.ScanCount == "0")
            {
                return;
            }
            else if (OCRClientV3_Global.ScanCount != string.Empty && OCRClientV3_Global.ScanCount != null && OCRClientV3_Global.ScanCount != "")//扫描出错时，对数据库进行录入
            {
                //扫描异常时获数据库赋值得好方法
                if (ScanthirdParameter.ThirdPageValue)
                {
                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType,log.begindt, "扫描答题卡", Guid.NewGuid().ToString().Replace("-", ""), "", OCRClientV3_Global.ScanCount.ToString(), "0", "未扫完", ScanthirdParameter.sendTaskNo, ScanthirdParameter.sendSchoolID, ScanthirdParameter.sendSubjectID);//学科ID                
                }
                else
                {
                    SQLiteWrapper.GetInstance().Insert(ThirdPage.ThirdPageType, log.begindt, "扫描答题卡", Guid.NewGuid().ToString().Replace("-", ""), "", OCRClientV3_Global.ScanCount.ToString(), "0", "未扫完", "0", "0", "0");
                }
                OCRClientV3_Global.ehMessageBox("本次扫描结果将会作废", null);

                LocalLog.GetInstance().Info(e.ToString());
            }
        }//end _twain_AcquireError

        /// <summary>
        /// Logs errorinfo and sends the UI to tab 0. The user message includes errorinfo only when
        /// bopenerror is set.
        /// </summary>
        private void AcquireError(string errorinfo)
        {
            OCRClientV3_Global.ehTabControlIndex(0, null);
            LocalLog.GetInstance().Info(errorinfo);

            if (bopenerror)
            {
                OCRClientV3_Global.ehMessageBox(errorinfo + "本次扫描结果将会作废", null);
            }
            else
            {
                OCRClientV3_Global.ehMessageBox("本次扫描结果将会作废", null);
            }

        }//end AcquireError
    }

}
